/*
 * Parses the "destroy" section of a battle record into lists of block counts grouped by key. Read
 * on the outer reader turns each array element under a key into a BlocksReader, whose Read fills a
 * CountSet with r, b, g and y counts plus heal, bomb, line and thunder counts numbered 1 to 3. The
 * + operator merges two readers' counts into a new reader.
 */
using System.Collections.Generic;
using SimpleJSON;

public class BattleBlocksReader : BattleReader
{
	public Dictionary<string, List<BlocksReader>> round = new Dictionary<string, List<BlocksReader>>();
	
	public BattleBlocksReader()
	{
	}

	public override void Read(JSONNode node)
	{
		base.Read (node);
		JSONNode dClear = node ["destroy"];
		if (dClear != null) {
			foreach (string key in dClear.Keys) {
				// A list is created only for a new key, so a second Read appends to the lists
				// already there instead of replacing them.
				if(!round.ContainsKey( key )){
					round [key] = new List<BlocksReader>();
				}
				foreach (JSONNode record in dClear[ key ].AsArray) {
					BlocksReader blocks = new BlocksReader ();
					blocks.Read (record);
					round [key].Add(blocks);
				}
			}
		}
	}

	public class BlocksReader : BattleReader
	{
		public BlockCounter.CountSet record;
		
		public BlocksReader()
		{
		}

		public override void Read(JSONNode node)
		{
			base.Read (node);
			record = new BlockCounter.CountSet ();
			// Every count passes 0 as the fallback for a field that is not in the record.
			record.r		 = ReadInt (node ["r" ], 0);
			record.b		 = ReadInt (node ["b" ], 0);
			record.g		 = ReadInt (node ["g" ], 0);
			record.y		 = ReadInt (node ["y" ], 0);
			record.heal1	 = ReadInt (node ["h1"], 0);
			record.heal2	 = ReadInt (node ["h2"], 0);
			record.heal3	 = ReadInt (node ["h3"], 0);
			record.bomb1	 = ReadInt (node ["b1"], 0);
			record.bomb2	 = ReadInt (node ["b2"], 0);
			record.bomb3	 = ReadInt (node ["b3"], 0);
			record.line1	 = ReadInt (node ["l1"], 0);
			record.line2	 = ReadInt (node ["l2"], 0);
			record.line3	 = ReadInt (node ["l3"], 0);
			record.thunder1	 = ReadInt (node ["t1"], 0);
			record.thunder2	 = ReadInt (node ["t2"], 0);
			record.thunder3	 = ReadInt (node ["t3"], 0);
		}
		
		/// <summary>
		/// Only record is set on the result, nothing else is copied from a or b, and neither
		/// operand's record object is replaced.
		/// </summary>
		public static BlocksReader operator + (BlocksReader a, BlocksReader b) {
			BlocksReader result = new BlocksReader ();
			result.record = new BlockCounter.CountSet ();
			result.record.Add (a.record);
			result.record.Add (b.record);
			return result;
		}
	}
}

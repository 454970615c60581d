// Stand-in for the DeltaDNA analytics SDK: records events in memory; nothing is sent.
using System.Collections.Generic;

namespace DeltaDNA
{
	public class DDNA
	{
		public static readonly DDNA Instance = new DDNA();

		readonly List<GameEvent> recorded = new List<GameEvent>();

		public void RecordEvent(GameEvent gameEvent) { recorded.Add(gameEvent); }
	}
}

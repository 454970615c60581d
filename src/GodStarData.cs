/*
 * Holds a god's star requirements and id as SecretInt values. The defaults are 99 star soul, a 200
 * level limit and 20 summon spirit.
 */
using System;
using SimpleJSON;

public class GodStarData
{
	protected Int32 id;
	public SecretInt StarSoul_needed = (SecretInt)99;
	public SecretInt LevelLimited = (SecretInt)200;
	public SecretInt Summon_star_spirit_need = (SecretInt)20;
	
	/// <summary>
	/// The body is empty, so the id stays 0 and the field defaults remain.
	/// </summary>
	public GodStarData(JSONNode node)
	{
		
	}
	
	public GodStarData(int id, int starSoul_needed, int summon_star_spirit_need, int level_limit )
	{
		this.id = id;
		StarSoul_needed.Value = starSoul_needed;
		Summon_star_spirit_need.Value = summon_star_spirit_need;
		LevelLimited.Value = level_limit;
	}
	
	public int Id
	{
		get
		{
			return id;
		}
	}
	
	public GodStarData Clone()
	{
		return new GodStarData(id, (int)StarSoul_needed, (int)Summon_star_spirit_need, (int)LevelLimited);
	}	
}

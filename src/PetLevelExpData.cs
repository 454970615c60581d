/*
 * Holds one row of level data: a level, the experience needed for the next level, and the
 * accumulated experience. It is built from a JSON node or from three ints, exposes the values
 * read-only, and Clone makes an independent copy.
 */
using System;
using SimpleJSON;

public class PetLevelExpData{

	protected int level;
	protected int next_level_exp_needed;
	protected int accumulate_exp;
	
	/// <summary>
	/// All three keys must be present or an ArgumentException is thrown before any field is
	/// assigned; once found, each value is read with AsInt.
	/// </summary>
	public PetLevelExpData(JSONNode dateNode){
		if(dateNode["level"] != null && dateNode["next_level_exp"] != null && dateNode["accumulate_exp"] != null){
			level = dateNode["level"].AsInt;
			next_level_exp_needed = dateNode["next_level_exp"].AsInt;
			accumulate_exp = dateNode["accumulate_exp"].AsInt;
		}else{
			throw new ArgumentException("Parameter cannot find", "PetLevelExpData");
		}
	}
	
	public PetLevelExpData(int level, int next_level_exp_needed, int accumulate_exp){
		this.level = level;
		this.next_level_exp_needed = next_level_exp_needed;
		this.accumulate_exp = accumulate_exp;
	}

	public int Level{
		get{return level;}
	}
	
	public int Next_Level_Exp_Needed{
		get{return next_level_exp_needed;}
	}
	
	public int Accumulate_Exp{
		get{return accumulate_exp;}
	}
	
	/// <summary>
	/// The fields are plain ints, so the copy shares no state with the source.
	/// </summary>
	public PetLevelExpData Clone(){
		return new PetLevelExpData(level, next_level_exp_needed, accumulate_exp);
	}
}

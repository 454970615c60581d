/*
 * A cooperation battle record for guild raids, with a raid end time read from JSON and static
 * helpers that map a contribution score to a letter grade and its sprite name.
 */
using System;
using UnityEngine;
using SimpleJSON;

public class GuildCoopBattleObject : CooperationBattleInfo
{
	public const int maxGradePoints = 2600;
	public enum RatingGrade
	{
		None,
		D,
		C,
		B,
		A,
		S,
		SS
	}
	
	/// <summary>
	/// Grades in 650-point steps below maxGradePoints: above 2600 is S, above 1950 A, above 1300 B,
	/// above 650 C, above 0 D, and 0 or less None. For example, 2000 gives A and 650 gives D.
	/// </summary>
	public static RatingGrade RatingGradeFromContribution (int contribution)
	{
		if (contribution > maxGradePoints)
			return RatingGrade.S;
		if (contribution > (maxGradePoints - 650))
			return RatingGrade.A;
		if (contribution > ((maxGradePoints - 650) - 650))
			return RatingGrade.B;
		if (contribution > (((maxGradePoints - 650) - 650) - 650))
			return RatingGrade.C;
		if (contribution > 0)
			return RatingGrade.D;
		return RatingGrade.None;
	}

	/// <summary>
	/// Returns the sprite name for the grade; None falls through to "empty".
	/// </summary>
	public static string SpriteNameFromContribution (int contribution)
	{
		switch (RatingGradeFromContribution(contribution))	
		{
		case RatingGrade.SS:
			return "petdetail_GradeSS";
		case RatingGrade.S:
			return "petdetail_GradeS";
		case RatingGrade.A:
			return "petdetail_GradeA";
		case RatingGrade.B:
			return "petdetail_GradeB";
		case RatingGrade.C:
			return "petdetail_GradeC";
		case RatingGrade.D:
			return "petdetail_GradeD";
		default:
			break;
		}
		return "empty";
	}

	public DateTime raidEndDate;

	internal GuildRaidSkillData boostData;
	
	/// <summary>
	/// raidEndDate keeps its default when battle_end_time is missing or the string "null", and
	/// becomes DateTime.MinValue when the value cannot be parsed.
	/// </summary>
	public GuildCoopBattleObject(SimpleJSON.JSONNode battleJson) : base(battleJson)
	{
		JSONNode battleEndTime = battleJson["battle_end_time"];
		if (battleEndTime != null && !battleEndTime.Value.Equals("null") && !DateTime.TryParse(battleEndTime.Value, out raidEndDate))
			raidEndDate = System.DateTime.MinValue;
	}

}

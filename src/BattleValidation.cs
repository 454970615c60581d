/*
 * Checks battle round JSON against the version, user id, battle id and wave, round and move values
 * set on the instance beforehand, and collects every failure as bits in Code. Code is reset on
 * each call and the four empty-value checks run first. If any of them fails, parsing is skipped;
 * otherwise a BattleRoundReader parses the JSON, its values are compared and its own Validation
 * bits are merged in.
 */
using System;
using SimpleJSON;

public class BattleValidation
{
	public BattleValidation()
	{
	}
	
	[Flags()]
	public enum ErrorCode
	{
		Passed = 0,
		DataMissing = 1,
		VerNotMatch = 2,
		UidNotMatch = 4,
		BattleNotMatch = 8,
		WaveNotMatch = 16,
		RoundNotMatch = 32,
		MoveNotMatch = 64,
		MissingPlayer = 256,
		MissingEnemy = 512,
		GodAdditional = 1024,
		PetAdditional = 2048,
		PlayerHpDoubt = 4096,
		PlayerAtkDoubt = 8192,
		EnemyHpDoubt = 16384,
		EnemyAtkDoubt = 32768,
		ComboError = 65536,
		ChargeError = 131072,
		AttackAliveError = 1048576,
		AttackPetError = 2097152,
		AttackPowerError = 4194304,
		AttackTargetError = 8388608,
		PlayerLeftDoubt = 16777216,
		EnemyLeftDoubt = 33554432
	}
	
	public ErrorCode Code { get; private set; }
	
	public bool Passed {
		get {
			return (Code == ErrorCode.Passed);
		}
	}
	
	/// <summary>
	/// Every flag is a positive value within int range, so this is true exactly when Passed is
	/// false.
	/// </summary>
	public bool Error {
		get {
			return ((int)Code > 0);
		}
	}
	
	/// <summary>
	/// Gives the flag when failed and Passed, which is zero, otherwise, so each Code |= adds a bit
	/// only on failure.
	/// </summary>
	private static ErrorCode OR(bool failed, ErrorCode code) {
		return (failed) ? code : ErrorCode.Passed;
	}
	
	internal int wave;
	
	internal int round;
	
	internal int move;
	
	internal string Ver = string.Empty;
	
	internal string Uid = string.Empty;
	
	internal string Battle = string.Empty;
	
	public bool Validate(string json) {
		Code = ErrorCode.Passed;
		// For example, empty json with an empty Uid gives DataMissing | UidNotMatch, value 5, and
		// Validate returns false without parsing.
		Code |= OR (String.IsNullOrEmpty(json ), ErrorCode.DataMissing);
		Code |= OR (String.IsNullOrEmpty(Ver  ), ErrorCode.VerNotMatch);
		Code |= OR (String.IsNullOrEmpty(Uid  ), ErrorCode.UidNotMatch);
		Code |= OR (String.IsNullOrEmpty(Battle), ErrorCode.BattleNotMatch);
		if (Code == ErrorCode.Passed) {
			JSONNode parsing = JSONNode.Parse (json);
			BattleRoundReader roundReader = new BattleRoundReader ();
			roundReader.Read (parsing);
			Code |= OR (!Ver.Equals(roundReader.build ), ErrorCode.VerNotMatch);
			Code |= OR (!Uid.Equals(roundReader.user  ), ErrorCode.UidNotMatch);
			Code |= OR (!Battle.Equals(roundReader.battle), ErrorCode.BattleNotMatch);
			Code |= OR (!(wave == roundReader.wave), ErrorCode.WaveNotMatch);
			Code |= OR (!(round == roundReader.round), ErrorCode.RoundNotMatch);
			Code |= OR (!(move  == roundReader.move ), ErrorCode.MoveNotMatch);
			Code |= OR ((roundReader.player.before.Count <= 0), ErrorCode.MissingPlayer);
			Code |= OR ((roundReader.enemy .before.Count <= 0), ErrorCode.MissingEnemy);
			Code |= OR ((roundReader.enemy. hpBase.hp   <= 0), ErrorCode.EnemyHpDoubt);
			Code |= roundReader.Validation ();
		}
		return (Code == ErrorCode.Passed);
	}
}

using System.Collections;

/// <summary>
/// A PvP battle: two teams with HP pools, played from a seed so that the same seed and teams give
/// the same result (genResultSeed and genRoundLimit when a result is generated).
/// </summary>
public class BattleMode_PVP : BattleMode_LinkGame
{
	/// <summary>
	/// Key of the seed in a PvP record's pvp_data.
	/// </summary>
	public static string SeedKey { get { return PVP_LinkMatch.SeedKey; } }

	public string genResultSeed = string.Empty;
	public int genRoundLimit = 0;

	public BattleMode_PVP() { }

	public BattleMode_PVP(CoreGameSystem core)
	{
		this.core = core;
	}

	public override bool HasEaster { get { return false; } }
	public override string BGM { get { return "bgm_pvp.mp3"; } }

	public override IEnumerator StartSystem()
	{
		// The battle's own team: the one its start sent, a replay's the one its record stored (else
		// the base takes the normal team).
		if (team == null && battle != null && battle.Meta != null)
			team = battle.Meta.IsReplay ? battle.Meta.Replay_MyTeam : battle.Meta.MyPVPTeam;
		yield return StartCoroutine(base.StartSystem());
		// A generated result plays from its seed, a replay from the one its record stored (pvp_data).
		string seed = genResultSeed;
		if (string.IsNullOrEmpty(seed) && battle != null && battle.Meta != null && battle.Meta.IsReplay && battle.Meta.Replay_PVPActionScript != null)
			seed = battle.Meta.Replay_PVPActionScript[SeedKey].Value;
		if (!string.IsNullOrEmpty(seed))
		{
			core._arcR.RenewTable(seed, 0);
		}
		if (genRoundLimit > 0)
		{
			roundLimit.Value = genRoundLimit;
		}
		else if (battle != null && battle.Meta != null)
		{
			roundLimit.Value = battle.Meta.roundLimit;
		}
	}

	// The teams fight by themselves (no board fills first): the first wave comes on at once, as in
	// the death match.
	public override IEnumerator StartBattle()
	{
		yield return StartCoroutine(base.StartBattle());
		core.changeGameState(GameState.GAME_WORK);
	}
}

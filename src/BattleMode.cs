using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;

/// <summary>
/// The rules of one kind of battle, run by CoreGameSystem. It keeps the battle's counters (wave,
/// round, move, combo, damage), the HP pools of both sides and the unit positions; each virtual
/// member is the plain default that a mode (link game, PvP, death match, guild boss...) refines.
/// </summary>
public abstract class BattleMode : MonoBehaviour
{
	public CoreGameSystem core;
	public BattleObject battle;
	public PlayerData me;
	public PlayerBattleTeam team;
	public BattleUI ui;
	public BattlePrefabs Prefabs;

	// unit positions on the field, by list index
	public Vector3[] plyPos = new Vector3[] { };
	public Vector3[] enyPos = new Vector3[] { };

	// counters
	public SecretInt wave = 0;
	public SecretInt waveTotal = 0;
	public SecretInt round = 0;
	public SecretInt roundTotal = 0;
	public SecretInt roundLimit = 0;
	public SecretInt turn = 0;
	public SecretInt moveRound = 0;
	public SecretInt moveTotal = 0;
	public SecretInt moveLimit = 0;
	public SecretInt moveRemain = 0;
	public SecretInt actionTotal = 0;
	public SecretInt reborn = 0;

	// combo and damage records
	public SecretInt combo = 0;
	public SecretInt comboHighest = 0;
	public List<int> comboInRound = new List<int>();
	public bool keepCombo;
	public SecretInt damageInMove = 0;
	public SecretInt damageInBattle = 0;
	public SecretInt damageHighest = 0;

	// HP pools of the two sides
	protected SecretInt playerHP = 0;
	protected SecretInt playerHPMax = 0;
	protected SecretInt enemyHP = 0;
	protected SecretInt enemyHPMax = 0;

	public bool isEasterRound;
	public bool justBattleIn = true;
	public bool justNextWave;
	public bool skipPetSkillAni;
	public bool skipGodSkillAni;

	/// <summary>
	/// Random table of the map (block drops), seeded per battle.
	/// </summary>
	public RandomTable randMap = new RandomTable(System.Guid.NewGuid().ToString());

	protected BattleMode() { }

	protected BattleMode(CoreGameSystem core)
	{
		this.core = core;
	}

	//
	// Setup
	//
	public virtual bool HasEaster { get { return false; } }
	public virtual string BGM { get { return SoundManger.BattleSceneBackgroundMusicName; } }
	public virtual string Background { get { return battle != null && battle.Meta != null ? battle.Meta.BattleBgId : string.Empty; } }
	public virtual bool Incredible { get { return false; } }
	public virtual bool HasGodAbiliy { get { return true; } }

	public GameState GameState { get { return core._gameState; } }

	public IEnumerable<Pet> pets
	{
		get
		{
			foreach (Pet p in core._playerPets)
				yield return p;
			foreach (Pet p in core._enemyPets)
				yield return p;
		}
	}

	/// <summary>
	/// "wave/total", e.g. "2/3".
	/// </summary>
	public string WaveString { get { return string.Format("{0}/{1}", (int)wave, (int)waveTotal); } }

	/// <summary>
	/// Takes the scene's UI and the battle's team, and starts the counters at the first wave.
	/// </summary>
	public virtual IEnumerator StartSystem()
	{
		if (ui == null)
			ui = core.ui;
		if (team == null)
			team = core._myTeam;
		round.Value = 0;
		roundTotal.Value = 0;
		moveRound.Value = 0;
		moveTotal.Value = 0;
		actionTotal.Value = 0;
		combo.Value = 0;
		comboInRound.Clear();
		justBattleIn = true;
		yield break;
	}

	public virtual IEnumerator LoadBattle()
	{
		yield break;
	}

	public virtual IEnumerator StartBattle()
	{
		justBattleIn = true;
		yield break;
	}

	public void PlayBGM()
	{
		SoundManger.PlayBackgroundMusic(BGM);
	}

	public IEnumerator BossBGM()
	{
		yield return SoundManger.Instance.StartCoroutine(SoundManger.Instance.LoadBGM(SoundManger.BossWaveBackgroundMusicName));
		SoundManger.PlayBackgroundMusic(SoundManger.BossWaveBackgroundMusicName);
	}

	//
	// Wave / Round / Move
	//
	public virtual int SetWave(int wave)
	{
		this.wave.Value = wave;
		enemyHPMax.Value = 0;
		return (int)this.wave;
	}

	/// <summary>
	/// The last wave is beaten: the core's NextWave has counted past it (the battle's cheat win
	/// sets waveTotal + 1 the same way) and no enemy HP is left.
	/// </summary>
	public bool IsAllWaveClear()
	{
		return (int)wave > (int)waveTotal && IsEnemyDead;
	}

	/// <summary>
	/// A round starts (the core's StepPlayRound): the battle's first round sets up the enemies'
	/// targets and the passives (StepFirstRound) and is counted here, a later one, as a new wave's
	/// first, resets the moves, counts the skills down and is counted (nextRound, NextRound). The
	/// round is counted against the limit and shown.
	/// </summary>
	public virtual void StepRound()
	{
		if (justBattleIn)
		{
			core.StepFirstRound();
			round++;
			roundTotal++;
		}
		else
			core.nextRound();
		if (ui != null && ui.roundLimit != null)
			ui.roundLimit.SetRound(roundTotal);
	}

	/// <summary>
	/// A move ended: the core has counted it (MoveUsed); the modes take their next move's state.
	/// </summary>
	public virtual void NextMove()
	{
	}

	/// <summary>
	/// A new round is counted and starts its moves from 0 (justNext: the first round of a new wave).
	/// </summary>
	public virtual void NextRound(bool justNext)
	{
		round++;
		roundTotal++;
		moveRound.Value = 0;
	}

	public virtual void NextWave()
	{
		wave++;
		enemyHPMax.Value = 0;
		round.Value = 0;
		moveRound.Value = 0;
		justNextWave = true;
	}

	public virtual void PlayerEndTurn()
	{
	}

	public virtual void EnemyEndTurn()
	{
	}

	public virtual bool IsOverRoundLimit()
	{
		return (int)roundLimit > 0 && (int)roundTotal > (int)roundLimit;
	}

	/// <summary>
	/// Passing the round limit loses the battle unless the mode says otherwise.
	/// </summary>
	public virtual bool LostIfOverRoundLimit()
	{
		return true;
	}

	//
	// Combo
	//
	/// <summary>
	/// Ends the combo unless keepCombo carries it into the next move (force ends it anyway).
	/// Returns whether it was ended.
	/// </summary>
	public bool ComboReset(bool force = false)
	{
		if (keepCombo && !force)
			return false;
		combo.Value = 0;
		return true;
	}

	public int MaxComboInRound()
	{
		int max = 0;
		foreach (int c in comboInRound)
		{
			if (c > max)
				max = c;
		}
		return max;
	}

	//
	// Blocks and skills
	//
	/// <summary>
	/// Called before blocks are destroyed; returning false stops the destroy.
	/// </summary>
	public virtual bool BeforeBlocksDestroy(List<Block> blocks)
	{
		return true;
	}

	/// <summary>
	/// Called after blocks are destroyed; returning false stops the flow that follows.
	/// </summary>
	public virtual bool AfterBlocksDestroy()
	{
		return true;
	}

	public virtual void SkillCast(Pet pet)
	{
	}

	public virtual void SkillCastEnd(Pet pet)
	{
	}

	public virtual void BossEntry()
	{
	}

	//
	// End of battle
	//
	/// <summary>
	/// The revive: the player's side comes back with full HP and play goes on.
	/// </summary>
	public virtual IEnumerator Easter()
	{
		reborn++;
		isEasterRound = true;
		SetPlayerHP(GetPlayerHPMax());
		core.changeGameState(GameState.GAME_PLAYING);
		yield break;
	}

	public virtual IEnumerator GameClear()
	{
		core.changeGameState(GameState.GAME_END);
		yield break;
	}

	public virtual IEnumerator GameOver(string cause = "")
	{
		core.changeGameState(GameState.GAME_GAMEOVER);
		yield break;
	}

	//
	// HP
	//
	public int PlayerHP { get { return GetPlayerHP(); } }

	public bool IsPlayerDead { get { return GetPlayerHP() <= 0; } }
	public bool IsPlayerAlive { get { return !IsPlayerDead; } }
	public bool IsEnemyDead { get { return GetEnemyHP() <= 0; } }
	public bool IsEnemyAlive { get { return !IsEnemyDead; } }

	public virtual int GetPlayerHP(bool withBuff = true)
	{
		return playerHP;
	}

	public virtual int GetPlayerHPMax(bool withBuff = true)
	{
		return playerHPMax;
	}

	/// <summary>
	/// HP is kept between 0 and the max; setMax makes hp the new max too. The HP bar follows.
	/// </summary>
	public virtual void SetPlayerHP(float hp, bool setMax = false)
	{
		int value = Mathf.FloorToInt(hp);
		if (setMax)
			playerHPMax.Value = value;
		playerHP.Value = Mathf.Clamp(value, 0, (int)playerHPMax);
		if (ui != null && ui.playerHpBar != null)
			ui.playerHpBar.Set(playerHP, playerHPMax);
	}

	public virtual int GetEnemyHP()
	{
		// Outside PvP the core's damageOnPet takes each enemy's own HP: the team's is what they have left.
		if (core != null && !core.IsPVPBattle)
		{
			float hp = 0f;
			foreach (Pet pet in core.GetEnemyTeam(true))
				hp += pet.GetHP();
			return Mathf.FloorToInt(hp);
		}
		return enemyHP;
	}

	public virtual int GetEnemyHPMax(bool withBuff = true)
	{
		return enemyHPMax;
	}

	/// <summary>
	/// As SetPlayerHP; the first HP set in a wave (while the max is 0) is also the max.
	/// </summary>
	public virtual void SetEnemyHP(float hp, bool setMax = false)
	{
		int value = Mathf.FloorToInt(hp);
		if (setMax || (int)enemyHPMax <= 0)
			enemyHPMax.Value = value;
		enemyHP.Value = Mathf.Clamp(value, 0, (int)enemyHPMax);
		if (ui != null && ui.enemyHpBar != null)
			ui.enemyHpBar.Set(enemyHP, enemyHPMax);
	}

	/// <summary>
	/// HP left in percent, 0 when there is no max.
	/// </summary>
	public float GetPlayerPercent()
	{
		int max = GetPlayerHPMax();
		return max > 0 ? GetPlayerHP() * 100f / max : 0f;
	}

	public float GetEnemyPercent()
	{
		int max = GetEnemyHPMax();
		return max > 0 ? GetEnemyHP() * 100f / max : 0f;
	}

	//
	// Positions
	//
	public Vector3 GetPlayerPosition(int index)
	{
		return index >= 0 && index < plyPos.Length ? plyPos[index] : Vector3.zero;
	}

	public Vector3 GetEnemyPosition(int index)
	{
		return index >= 0 && index < enyPos.Length ? enyPos[index] : Vector3.zero;
	}
}

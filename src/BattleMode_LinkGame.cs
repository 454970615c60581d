using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using LitJson;
using System.Linq;
using Debug = UnityEngine.Debug;

// Battle of link game: Bejeweled / Tetris / etc.
public abstract class BattleMode_LinkGame : BattleMode
{
    //
    // Field
    //
    // misc prefab/pool
    protected GameObject panelBlockDestroy;         // holder object of all block destroy effects
    protected ObjectPool poolBlockDestroy;          // pool of block destroy effect

    protected GameObject panelAttackParticle;       // holder object of all attack particles
    protected ObjectPool poolAttackParticle;        // pool of attack particle

    // block counter
    [HideInInspector] public BlockCounter blocksThisMove;    // each move
    [HideInInspector] public BlockCounter blocksThisRound;   // each round
    [HideInInspector] public BlockCounter blocksThisWave;    // each wave
    [HideInInspector] public BlockCounter blocksThisBattle;  // each battle, cross moves, rounds, waves
    protected internal BlockCounter.CountSet destroyCount;  // current battle accu
    protected internal BlockCounter.CountSet destroyRecord; // server side accu, not used yet
    
    protected internal GameObject gameExplain;

    protected BattleMode_LinkGame() { }

    //
    // Setup
    //
    virtual public bool EnableAutoBattle { get { return Config.autoEnable && battle.Meta.allowAuto; } }
    virtual public bool EnablePassRound { get { return Config.passRoundEnable; } }
    virtual public int StartBonusBlocks { get { return Config.bonusBlocks; } }
    virtual public int SpecialPerBlocks { get { return Config.specialPerBlocks; } }
    virtual public int SpecialPerCombo { get { return Config.specialPerCombo; } }

    // given the _highly customized game engine_, all setups must be done here
    public override IEnumerator StartSystem ()
    {
        // Base setup runs first so that battle, core, team and Config are ready before anything
        // below reads them.
        yield return StartCoroutine (base.StartSystem ());

        // team will be different if not battle from team (e.g. explore)
        if (team == null) {
            // A battle launched outside a team, such as explore, arrives with no team, so one is
            // chosen here from the explore team or the player's saved normal team.
            if (battle.IsExplore) {
                team = MainGameController.RunningGame.exploreTeam;
            } else {
                team = me.battleTeams [MainGameController.RunningGame.playerInfo.localSetting.NormalTeamID];
            }
        }
        core._myTeam = team;

        // All four counters hang under the block balancer's transform, so they live and die with
        // it.
        var parent = core.blockBalancer.transform;
        blocksThisMove  = BlockCounter.Create ("Blocks in move", parent);
        blocksThisRound = BlockCounter.Create ("Blocks in round", parent);
        blocksThisWave  = BlockCounter.Create ("Blocks in wave", parent);
        blocksThisBattle = BlockCounter.Create ("Blocks in battle", parent);
        destroyCount = new BlockCounter.CountSet ();
        destroyRecord = new BlockCounter.CountSet ();

        // Limit and remain both start at the configured default, so the first move starts from a
        // full move count.
        core.MoveSetLimit (Config.moveDefault, false);
        core.MoveSetRemain (Config.moveDefault, false);

        // Effects come last because their pools are parented to core panels that the base setup
        // has already created.
        PrepareEffects ();
    }
    public override IEnumerator LoadBattle ()
    {
        var player = MainGameController.RunningGame.playerInfo;
        // The player is read before the base load, but the team is only used after it, since the
        // base load may fill in team data.
        yield return StartCoroutine (base.LoadBattle ());

        // according to player pet number, alloc right amount of player pet position
        int pet_count = team.PetList.Count;
        if (player.selectedTeamateData != null) { 
            // A selected teammate gets a position of its own, so the slot count becomes one more
            // than the team size.
            ++pet_count;
        }
        SetupPetsPosition (pet_count);
    }
    /// <summary>
    /// Counts of zero, or above five, yield an empty player position array. Enemy slots are always
    /// eight, whatever the count.
    /// </summary>
    public void SetupPetsPosition (int team)
    {
        switch (team) {
        case 0:
        default: plyPos = new Vector3[]{ }; break;
        case 1: plyPos = new Vector3[]{ new Vector3 (-190, 265, 100), }; break;
        case 2: plyPos = new Vector3[]{ new Vector3 (-140, 297, 200), new Vector3 (-170, 171, 100), }; break;
        case 3: plyPos = new Vector3[]{ new Vector3 (-130, 250, 200), new Vector3 (-210, 320, 300), new Vector3 (-240, 180, 100), }; break;
        case 4: plyPos = new Vector3[]{ new Vector3 (-100, 285, 300), new Vector3 (-130, 175, 100), new Vector3 (-200, 360, 400), new Vector3 (-230, 250, 200), }; break;
        case 5: plyPos = new Vector3[]{ new Vector3 (-90, 285, 400), new Vector3 (-120, 175, 200), new Vector3 (-200, 360, 500), new Vector3 (-230, 250, 300), new Vector3 (-260, 140, 100), }; break;
        }
        enyPos = new Vector3[] {
            new Vector3 (80, 285, 400),
            new Vector3 (110, 175, 200),
            new Vector3 (200, 360, 500),
            new Vector3 (230, 250, 300),
            new Vector3 (260, 140, 100),
            new Vector3 (190, 265, 300),    // could be the 6th enemy unit
            new Vector3 (185, 320, 400),    // could be the 7th enemy unit
            new Vector3 (215, 160, 200),    // could be the 8th enemy unit
        };
    }

    // all kind of effects require dedicated panel outside main BlockPanel
    void PrepareEffects ()
    {
        panelBlockDestroy = NGUITools.AddChild (core._panel);
        panelBlockDestroy.name = "[Group]BlockDestroyEffects";
        // The z offset of -100 sets the destroy effects apart from the block panel in depth.
        panelBlockDestroy.transform.localPosition = new Vector3 (0, 0, -100);
        // The pool is sized for the frame rate, 70 at 60 FPS and 32 otherwise. The attack particle
        // pool below reuses the same size.
        int pool_size = Config.targetFPS60 ? 70 : 32;
        poolBlockDestroy = Prefabs.gameObject.AddComponent<ObjectPool> ();
        poolBlockDestroy.Prepare (Prefabs.blockDestroy, pool_size);

        panelAttackParticle = NGUITools.AddChild (core._top_UI);
        panelAttackParticle.name = "[Group]PlayerAttackParticles";
        poolAttackParticle = Prefabs.gameObject.AddComponent<ObjectPool> ();
        poolAttackParticle.Prepare (Prefabs.attackParticle, pool_size);
    }

    //
    // misc prefab helper
    //
    public ParticleDot GetAttackParticle ()
    {
        // Pop can return null, presumably when the pool is empty, so callers must check the
        // result.
        var obj = poolAttackParticle.Pop<ParticleDot> ();
        if (obj != null) {
            obj.transform.SetParent (panelAttackParticle.transform);
            // A reused particle is reset after reparenting, so no position left from its last use
            // carries over.
            obj.transform.Reset ();
            obj.core = core;
        }
        return obj;
    }
    public void RecycleAttackParticle (ParticleDot obj)
    {
        poolAttackParticle.Push (obj);
    }

    public GameObject GetBlockDestroyParticle ()
    {
        var obj = poolBlockDestroy.Pop<Transform> ();
        if (obj != null) {
            obj.SetParent (panelBlockDestroy.transform);
            obj.Reset ();
        }
        // Null is passed through to the caller instead of a destroyed or missing object.
        return obj != null ? obj.gameObject : null;
    }
    public void RecycleBlockDestroyParticle (GameObject obj)
    {
        poolBlockDestroy.Push (obj.transform);
    }

    //
    // Wave / Round / Move
    //
    // show current wave to player
    public override int SetWave (int wave)
    {
        base.SetWave (wave);
        ui.battleWave.wave.text = WaveString;
        return (int)this.wave;
    }
    // after round end, reward information is cleared for next round
    public override void StepRound ()
    {
        base.StepRound ();
        // Combo state is per round. Without this clear, the combos of one round would carry into
        // the reward count of the next.
        ComboReset (false);
        comboInRound.Clear ();
    }
    // before a block can be moved by player, see if game allows the action.
    virtual public bool BlockAvailable (Block blk)
    {
        GameState state = GameState;
        bool bReturn = true;
        // Every condition must hold: the game has not ended, it is in the playing state, and at
        // least one move remains.
        bReturn &= !core._gameEnd;
        bReturn &= (state == GameState.GAME_PLAYING);
        bReturn &= (int)moveRemain > 0;
        return bReturn;
    }    
    virtual public List<Block> DestroyThunder (Block blk)
    {
        // This cast yields null if core is a different game system, which makes the call below
        // fail.
        GameSystem_LinkMatch sys = core as GameSystem_LinkMatch;
        int max_count = 0;
        // Thunder levels 1, 2 and 3 destroy up to 4, 8 and 12 blocks. Any other block passes 0.
        if (blk.isThunder1()) {
            max_count = 4;
        } else if (blk.isThunder2()) {
            max_count = 8;
        } else if (blk.isThunder3()) {
            max_count = 12;
        }
        return sys.findBlocksByThunderDestroy (blk, max_count);
    }
    public override void NextMove ()
    {
        base.NextMove ();

        blocksThisMove.Next ();
    }
    public override void NextRound (bool justNext)
    {
        base.NextRound (justNext);

        blocksThisRound.Next ();
        // The true flag appears to reset the lower-level counter, while the counter for this level
        // just advances.
        blocksThisMove.Next (true);
    }
    public override void NextWave ()
    {
        base.NextWave ();

        blocksThisMove.Next (true);
        blocksThisRound.Next (true);

        blocksThisWave.Next ();
    }
    public void ShowGameExplain ()
	{
		GameState _backup_state = core._gameState;
		// The popup opens only while playing, paused or selecting a skill. In every other state
		// nothing happens.
		switch (_backup_state) {
		case GameState.GAME_PLAYING:
		case GameState.GAME_PAUSED:
		case GameState.GAME_SELECTING_SKILL:
			break;
		default:
			return;
		}
		// Play is blocked until HideGameExplain sets it back to true.
		core._canPlay = false;
		gameExplain = GameObject.Instantiate( Prefabs.gameExplain ) as GameObject;
		gameExplain.transform.parent = ui.drawAfter;
		gameExplain.transform.Reset ();
		gameExplain.transform.localPosition = new Vector3 (0, 0, -100);
		GuidePopup script = gameExplain.GetComponent<GuidePopup> ();
		script.core = this;
	}
	public void HideGameExplain ()
	{
		// Play is re-enabled even when no popup exists, so calling this twice is harmless.
		core._canPlay = true;
		if (gameExplain != null) {
			GameObject.Destroy (gameExplain);
			gameExplain = null;
		}
	}

    // in battle mode, when player is interacting with board, sometimes it has to be disabled
    virtual public bool ShouldDisableBoardTouch ()
    {
        return false;
    }
}

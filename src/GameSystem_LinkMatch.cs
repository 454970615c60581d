using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameEngine_Pet.Skill;
using DigitalRuby.ThunderAndLightning;

public partial class GameSystem_LinkMatch : CoreGameSystem {
    /// <summary>
    /// GetNextPlayMode wraps modulo playerModeCnt, so playerModeCnt must stay the last member and
    /// equal the number of real modes; adding a mode after it would break the cycle.
    /// </summary>
    public enum PlayMode {
        manualMode,
        autoMode,
        semiAutoMode,

        playerModeCnt,
    }
    /// <summary>
    /// Set whenever auto or semi-auto is switched on; turnOnAutoMachineAfterDelay waits AI_Delay on
    /// that first auto turn even at fast speed, then clears it so later turns may start at once.
    /// </summary>
    public bool firstAutoFlag = false;
    public bool couldAutoBattle = false;

    [UnityEngine.Header("Auto Battle")]
    public ButtonAuto buttonAuto;
    public ButtonAuto buttonSemiAuto;
    public UIButton btn_autoBattle;
    /// <summary>
    /// updateTouchBoard shows this blocker and the label below every frame while isAutoBattleMode
    /// is on; battleClearCloseAutoBattle hides both at battle end.
    /// </summary>
    public UIWidget autoBattleBlocker;
    public UIWidget autoBattleLabel;
    public UILabel autoBattleLabelMessage;

    /// <summary>
    /// Holds a press that started off the board while no chain is being built; on release during
    /// GAME_PLAYING it is hit-tested against enemy pets to change targets. Vector3.zero means
    /// nothing is stored, and the field is reset to zero after each use and on a long press.
    /// </summary>
    private Vector3 _lastTouchPosOutsideBoard = Vector3.zero;
    List<GameObject> _stackDot = new List<GameObject>();
    List<GameObject> _stackLine = new List<GameObject>();

    /// <summary>
    /// Added in Start for non-PVP battles. AutoThinkAgain runs its Think and callers read
    /// autoPlay.best, both for the auto turn and for CheckAnyMove, where a null best means the
    /// board has no valid link.
    /// </summary>
    protected AutoPlay autoPlay;
    /// <summary>
    /// True while blocksAutoConnect is feeding blocks into the chain; it disables pausing and stops
    /// updateTouchBoard from starting another auto turn, and AutoBattleHandBreak or the coroutine's
    /// end clears it.
    /// </summary>
    protected bool isAutoPlaying;

    protected PlayMode playMode = PlayMode.manualMode;

    /// <summary>
    /// Seconds turnOnAutoMachineAfterDelay waits before thinking, but only on the first auto turn,
    /// at normal speed setting, or in coop.
    /// </summary>
    const Single AI_Delay = 1.5f;
    /// <summary>
    /// A non-null coAutoBattle marks an auto turn in flight, so updateTouchBoard starts no second
    /// one; the other two handles are started inside it, and AutoBattleHandBreak stops and nulls
    /// all three together.
    /// </summary>
    protected UnityEngine.Coroutine coAutoBattle, coAutoBattleResult;
    protected UnityEngine.Coroutine coAutoConnectBlocks;
    public LightningBoltScript lightningBoltPrefab;                 // The bolt drawn from a thunder block to each block it hits
    /// <summary>
    /// Claw effects for line destruction: InitPool pushes four, each lineDestroyEffect pops one or
    /// creates a new one when empty, and RecycleLineEffect pushes it back one second later.
    /// </summary>
    public Stack<GameObject> poolLineEffs = new Stack<GameObject>();

    [UnityEngine.Header("Block Prefab Links")]
    public UnityEngine.GameObject _ColorSwitcher_BlockPrefab;
    public UnityEngine.GameObject _1LineDestroy_BlockPrefab;
    public UnityEngine.GameObject _2LineDestroy_BlockPrefab;
    public UnityEngine.GameObject _3LineDestroy_BlockPrefab;
    public UnityEngine.GameObject _Heal1_BlockPrefab;
    public UnityEngine.GameObject _Bomb1_BlockPrefab;
    public UnityEngine.GameObject _Thunder1_BlockPrefab;

    /// <summary>
    /// _isTounchingBoard is set once a press lands on the board in a playable state and decides
    /// what a release means; _isLongPressed keeps the click that ends a long press from cancelling
    /// the skill alert; _isTouchTerminated lets a swap press act only once. All four are cleared on
    /// release.
    /// </summary>
    protected bool _isTounching, _isTounchingBoard, _isLongPressed, _isTouchTerminated;

    /// <summary>
    /// Latches the touch that opened the pet detail popup: while it is set, updateTouchBoard only
    /// copies the current touch state into it, so the popup is not closed by that same touch, and
    /// it clears once the finger lifts.
    /// </summary>
    public bool infoPopupTouched = false;
    public UnityEngine.Transform storageEffect;

    /// <summary>
    /// Started when the finger leaves the board with a chain built; after its delay it drops the
    /// chain. A return to the board before then stops it and nulls the handle, so the chain
    /// survives brief slips off the edge.
    /// </summary>
    System.Collections.IEnumerator _cancelConnectCoroutine;

    public UIPanel thunderPanel;
    /// <summary>
    /// Both groups hold a 7-by-5 map built in InitPool, one object per cell; Show receives the
    /// current chain and Reset is called whenever the chain is dropped or destroyed.
    /// </summary>
    public GroupDots groupDots;
    public GameObject prefabDot;
    public GroupConnects groupConnects;
    public GameObject prefabConnect;

    /// <summary>
    /// Shown in Start during one tutorial step and hidden as soon as any auto mode is toggled.
    /// </summary>
    public GameObject autoFinger;

    public float lastCheckNoMore;
    /// <summary>
    /// Result of the last CheckAnyMove; while it is true CheckNoMoreMove starts no new check.
    /// </summary>
    public bool noMoreMove;
    /// <summary>
    /// Non-null while CheckAnyMove or performNoMoreMove runs; turnOnAutoMachineAfterDelay waits for
    /// it to clear before thinking.
    /// </summary>
    private UnityEngine.Coroutine coCheckAnyMove;
    /// <summary>
    /// Update runs CheckProcess once more than 3 seconds pass after this time in GAME_PLAYING;
    /// CheckProcess and entry into GAME_PLAYING reset it.
    /// </summary>
    private float lastCheckHole;

    /// <summary>
    /// Waits for the base setup, then hands the strategy ball its callbacks so primary skill, tap
    /// and cancel events come back here. The AutoPlay component is placed on the Mode object and
    /// shares the same blocks board, so its plans refer to the live tiles.
    /// </summary>
    protected override System.Collections.IEnumerator Start() {
        yield return StartCoroutine(base.Start());
        if (godball)
        {
            godball.core = this;
            godball.OnTriggerPrimarySkill = OnTriggerPrimarySkill;
            godball.OnTap = OnTapStrategyBall;
            godball.OnCancelTrigger = OnCancelTriggerStrategyBall;
            godball.CanSelect = StragteyballCanSelect;
        }
        isAutoBattleMode = hasAutoBattleFlag = false;
        couldskip = true;

        if (autoPlay == null && !IsPVP)
        {
            autoPlay = Mode.gameObject.AddComponent<AutoPlay>();
            autoPlay.core = this;
            autoPlay.blocks = blocks;
        }
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.CompanionAnimationUnlocked)
            if (autoFinger != null) autoFinger.SetActive(true);
    }

    /// <summary>
    /// Builds the block pools, the claw effect pool and the per-cell dot and connector objects.
    /// Each pool key is the index in allTheBlocks, and that index is written into Block.pool so a
    /// recycled block finds its queue again.
    /// </summary>
    protected override System.Collections.IEnumerator InitPool() {
        GameObject prefab;
        GameObject BlockPool;
        BlockPool = NGUITools.AddChild(_panel.gameObject);
        BlockPool.name = "[Pool]Blocks";
        // Pooled objects are parented under this inactive object, which keeps them hidden without
        // deactivating each one.
        BlockPool.SetActive(false);
        transBlocks = BlockPool.transform;
        GameObject EffectPool;
        EffectPool = NGUITools.AddChild(_panel.gameObject);
        EffectPool.name = "[Pool]Effects";
        EffectPool.SetActive(false);
        storageEffect = EffectPool.transform;
        if (!IsPVPBattle)
        {
            List<GameObject> allTheBlocks = new List<GameObject>();
            allTheBlocks.AddRange(_blocksPrefab);
            allTheBlocks.Add(this._ColorSwitcher_BlockPrefab);
            allTheBlocks.Add(this._1LineDestroy_BlockPrefab);
            allTheBlocks.Add(this._Bomb1_BlockPrefab);
            allTheBlocks.Add(this._Heal1_BlockPrefab);
            allTheBlocks.Add(this._Thunder1_BlockPrefab);
            int counter = 0;
            while (counter < allTheBlocks.Count) {
                // Every index gets a queue even when pooling is off or the prefab is missing, so
                // later lookups find an empty queue and fall back to Instantiate.
                poolBlocks[counter] = new Queue<GameObject>();
                if (Config.poolBlocks) {
                    if (allTheBlocks[counter] != null) {
                        // Color prefabs get 20 copies each and special prefabs 4; with four color
                        // prefabs that is 4×20 + 5×4 = 100 objects. The frame wait after each
                        // prefab spreads the instantiation over frames.
                        int filloutCounter = (counter < _blocksPrefab.Length) ? 20 : 4;
                        for (int iFillBlocks = 0; iFillBlocks < filloutCounter; iFillBlocks++) {
                            prefab = UnityEngine.Object.Instantiate(allTheBlocks[counter]);
                            prefab.name = prefab.name + counter;
                            prefab.transform.parent = transBlocks;
                            Block b = prefab.AddMissingComponent<Block>();
                            b.pool = counter;
                            poolBlocks[counter].Enqueue(prefab);
                        }
                    }
                    yield return new WaitForEndOfFrame();
                }
                counter++;
            }
            // Four claw effects are prepared up front; lineDestroyEffect creates more only when
            // the stack runs dry.
            for (int i = 0; i < 4; i++) {
                GameObject scratching = this.CreatelineDestroyEffect();
                poolLineEffs.Push(scratching);
            }


            for (int c = 0; c < 7; c++) {
                for (int r = 0; r < 5; r++) {
                    GameObject line = GameObject.Instantiate(prefabDot);
                    // The name is the column digit then the row digit, e.g. "23" for column 2, row
                    // 3; the grid is 7 columns by 5 rows.
                    line.name = c.ToString() + r.ToString();
                    line.SetActive(false);
                    line.transform.parent = groupDots.transform;
                    line.transform.localScale = Vector3.one;
                    line.transform.localPosition = blocks.GetPosition(c, r);
                    groupDots.map[c, r] = line;
                }
            }
            for (int c = 0; c < 7; c++) {
                for (int r = 0; r < 5; r++) {
                    GameObject line = GameObject.Instantiate(prefabConnect);
                    line.name = c.ToString() + r.ToString();
                    line.transform.parent = groupConnects.transform;
                    line.transform.localScale = Vector3.one;
                    line.transform.localPosition = blocks.GetPosition(c, r);
                    ConnectLines cl = line.GetComponent<ConnectLines>();
                    cl.x = c;
                    cl.y = r;
                    groupConnects.map[c, r] = cl;
                }
            }
        }
    }

    /// <summary>
    /// Returns a special block object for the group, reusing a pooled one unless forceNew is set,
    /// and resets its selection and trigger state so an old block behaves like a new one. The tier
    /// within a group only changes the sprite name; a type that matches no tier of its group leaves
    /// the sprite as it was.
    /// </summary>
    public override GameObject specialBlockObject(BlockType type, BlockItemGroup group, bool forceNew = false)
    {
        GameObject obj = null;
        GameObject prefab = null;
        int srcPool = -1;
        string spriteName = "";
        // Color switchers get no sprite name, so their prefab sprite stays in place.
        switch (group)
        {
            case BlockItemGroup.SBG_COLORSWITCHER:
                prefab = _ColorSwitcher_BlockPrefab;
                srcPool = 4;
                break;
            case BlockItemGroup.SBG_LINE:
                prefab = _1LineDestroy_BlockPrefab;
                srcPool = 5;
                switch (type)
                {
                    case BlockType.MATCHED_1LINE:
                        spriteName = "scratch_1";
                        break;
                    case BlockType.MATCHED_2LINES:
                        spriteName = "scratch_2";
                        break;
                    case BlockType.MATCHED_3LINES:
                        spriteName = "scratch_3";
                        break;
                }
                break;
            case BlockItemGroup.SBG_BOMB:
                prefab = _Bomb1_BlockPrefab;
                srcPool = 6;
                switch (type)
                {
                    case BlockType.MATCHED_BOMB1:
                        spriteName = "bomb_1";
                        break;
                    case BlockType.MATCHED_BOMB2:
                        spriteName = "bomb_2";
                        break;
                    case BlockType.MATCHED_BOMB3:
                        spriteName = "bomb_3";
                        break;
                }
                break;
            case BlockItemGroup.SBG_HEAL:
                prefab = _Heal1_BlockPrefab;
                srcPool = 7;
                switch(type)
                {
                    case BlockType.MATCHED_HEAL1:
                        spriteName = "heal_1";
                        break;
                    case BlockType.MATCHED_HEAL2:
                        spriteName = "heal_2";
                        break;
                    case BlockType.MATCHED_HEAL3:
                        spriteName = "heal_3";
                        break;
                }
                break;
            case BlockItemGroup.SBG_THUNDER:
                prefab = _Thunder1_BlockPrefab;
                srcPool = 8;
                switch(type)
                {
                    case BlockType.MATCHED_THUNDER1:
                        spriteName = "bolt_1";
                        break;
                    case BlockType.MATCHED_THUNDER2:
                        spriteName = "bolt_2";
                        break;
                    case BlockType.MATCHED_THUNDER3:
                        spriteName = "bolt_3";
                        break;
                }
                break;
            case BlockItemGroup.SBG_UNKNOWN:
            default:
                // Death and ice blocks are loaded fresh from Resources on every call, are not
                // pooled and skip the reset below; any other type outside the groups returns null.
                if (type == BlockType.DEATH_BLOCK)
                {
                    return GameObject.Instantiate(Resources.Load("Prefabs/PuzzleGame/Blocks/Death") as GameObject);
                }
                else if (type == BlockType.ICE_BLOCK)
                {
                    return GameObject.Instantiate(Resources.Load("Prefabs/PuzzleGame/Blocks/IceBlockLv1") as GameObject);
                }
                return null;
        }

        // A missing or empty queue falls through to Instantiate, so the pools only save
        // allocations and never limit how many blocks exist.
        if (poolBlocks.ContainsKey(srcPool) && poolBlocks[srcPool].Count > 0 && !forceNew)
            obj = poolBlocks[srcPool].Dequeue();
        else if (prefab != null)
            obj = UnityEngine.Object.Instantiate(prefab);
        
        // A reused block keeps its old flags and type, so every field the board reads is
        // overwritten here, including the depth and the stack state.
        if (obj != null)
        {
            Block b = obj.GetComponent<Block>();
            b.pool = srcPool;
            b._type = (int)type;
            b._specialBlockGroup = group;
            b._sprite = b.GetComponent<UISprite>();
            // The name is set on the UISprite, on the block and on its grow sprite so all three
            // stay in step.
            if (!string.IsNullOrEmpty(spriteName))
            {
                obj.GetComponent<UISprite>().spriteName = spriteName;
                b.spriteName = spriteName;
                if (b.grow != null)
                    b.grow.spriteName = spriteName;
            }
            b.isSeleced = false;
            b.CanDestroy = b.CanSelect = true;
            b.isTriggerred = false;
            b._sprite.depth = 1;
            b.StackReset();
        }
        return obj;
    }

    /// <summary>
    /// Any accepted state change stops an auto turn in flight, so an auto chain never carries over
    /// into another state. Entering GAME_PLAYING restarts the hole timer and schedules a dead-board
    /// check.
    /// </summary>
    internal override bool changeGameState(GameState state)
    {
        if (base.changeGameState(state))
        {
            AutoBattleHandBreak();
            if (state == GameState.GAME_PLAYING)
            {
                lastCheckHole = Time.time;
                CheckNoMoreMove();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pausing is refused while the auto player is linking blocks, on top of the base rules.
    /// </summary>
    protected override bool NeedDisablePause()
    {
		if (isAutoPlaying)
			return true;
        return base.NeedDisablePause();
    }

    /// <summary>
    /// Outside PVP the current chain is dropped and tiles refreshed before the base wave change
    /// runs; coNextWave is cleared only after the base coroutine ends.
    /// </summary>
    protected override System.Collections.IEnumerator NextWave() {
        if (!IsPVPBattle)
        {
            PopAll();
            displayAvailableBlocks();
        }
        yield return StartCoroutine(base.NextWave());
        coNextWave = null;
    }

    /// <summary>
    /// Cycles manual, auto, semi-auto: e.g. semiAutoMode is 2, (2 + 1) % 3 = 0, which is
    /// manualMode.
    /// </summary>
    public static PlayMode GetNextPlayMode(PlayMode currentMode) {
        return (PlayMode)(((int)currentMode + 1) % (int)PlayMode.playerModeCnt);
    }

    /// <summary>
    /// Ignored while a message box is open, and outside GAME_PLAYING unless auto is already on, so
    /// auto can still be turned off at any time.
    /// </summary>
    public void OnClick_AutoBattle() {
        if (showMsgBox != null)
            return;
        if (_gameState != GameState.GAME_PLAYING && !isAutoBattleMode)
            return;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        AutoBattleSwitch(PlayMode.autoMode);
    }

    public void OnClick_SemiAutoBattle() {
        if (showMsgBox != null)
            return;
        if (_gameState != GameState.GAME_PLAYING && !isAutoBattleMode)
            return;
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        AutoBattleSwitch(PlayMode.semiAutoMode);
    }

    /// <summary>
    /// Toggles the given auto mode: choosing the mode already active turns auto off. The board is
    /// refreshed only in GAME_PLAYING and, in coop, only on this player's own human turn.
    /// </summary>
    protected void AutoBattleSwitch(PlayMode mode) {
        if (Utility.IsLoading)
            return;
        if (StoryPlayer.isShow)
            return;

        // Pressing the button of the active mode returns to manual.
        if (playMode == mode)
            mode = PlayMode.manualMode;

        // hasAutoBattleFlag changes at once, but isAutoBattleMode is only copied from it at the
        // end, so the checks below still see the old mode.
        hasAutoBattleFlag = mode != PlayMode.manualMode;
        firstAutoFlag = mode != PlayMode.manualMode;
        if (mode == PlayMode.manualMode) {
            isAutoCalculating = false;
            isAutoPlaying = false;
            isAutoBattleMode = false;
        }
        playMode = mode;
        if (_gameState == GameState.GAME_PLAYING)
        {
            bool tryToDisplayPop = true;
            if (IsCoopBattle)
            {
                if (!coopIsMyTurn || coopIsBotTurn)
                {
                    tryToDisplayPop = false;
                }
            }
            if (tryToDisplayPop)
            {
                if (mode == PlayMode.manualMode)
                {
                    AutoBattleHandBreak();
                    PopAll(false);
                }
                // With isAutoBattleMode still holding the old value, this is true only when
                // switching from manual into an auto mode, so a half-built manual chain is dropped
                // before the auto player takes over.
                if (!isAutoBattleMode && mode != PlayMode.manualMode)
                {
                    PopAll(false);
                }
                displayAvailableBlocks();
            }
        }
        isAutoBattleMode = hasAutoBattleFlag;
        buttonAuto.Set(this.playMode);
        buttonSemiAuto.Set(playMode);
        if (autoFinger != null) autoFinger.SetActive(false);
    }

    /// <summary>
    /// Stops the auto turn only if one is in flight; the result and connect coroutines are started
    /// inside it. It leaves _stackBlock alone, so callers that need an empty chain call PopAll.
    /// </summary>
    protected void AutoBattleHandBreak() {
        if (coAutoBattle != null) {
            StopCoroutine(coAutoBattle);
            if (coAutoBattleResult != null)
            {
                StopCoroutine(coAutoBattleResult);
            }
            if (coAutoConnectBlocks != null)
            {
                StopCoroutine(coAutoConnectBlocks);
            }
            coAutoBattle = null;
            coAutoBattleResult = null;
            coAutoConnectBlocks = null;
            isAutoCalculating = false;
            isAutoPlaying = false;
        }
    }

    /// <summary>
    /// Linear scan by reference; pushing uses it to reject blocks already in the chain.
    /// </summary>
    bool existsBlockInStack(Block _b)
    {
        foreach(Block B in _stackBlock)
        {
            if(_b == B)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Drops the chain: each block gets touchUp, and a rollback sound plays when the chain was too
    /// short to destroy (fewer than 3). With withTriggerred the armed specials are disarmed too.
    /// The link type is reset and, in GAME_PLAYING, a dead-board check is queued; callers usually
    /// follow with displayAvailableBlocks.
    /// </summary>
    public override void PopAll(bool withTriggerred = false) {

        base.PopAll(withTriggerred);

        if (_stackBlock.Count > 0) {
            if (_stackBlock.Count < 3)
                SoundManger.PlaySound(SoundManger.SoundEffectType.battle_roll_back_rune);
            foreach (Block block in _stackBlock) {
                if (block != null)
                    block.touchUp();

            }
            _stackBlock.Clear();
        }

        // Disarming clears isTriggerred and the boom state so these blocks can be linked again.
        if (withTriggerred && _triggerredSpecialBlocks.Count > 0) {
            foreach (Block block in _triggerredSpecialBlocks) {
                if (block != null) {
                    block.isTriggerred = false;
                    block.BoomReady(false);
                    block.touchUp();
                }
            }
            _triggerredSpecialBlocks.Clear();
        }
        // Coop_Linking receives the now empty chain, presumably to clear the partner's view of it.
        groupConnects.Reset();
        groupDots.Reset();
        Coop_Linking(_stackBlock);
        FindLinkingType();
        if (_gameState == GameState.GAME_PLAYING)
        {
            CheckNoMoreMove();
        }
    }

    /// <summary>
    /// Removes the newest link when the finger slides back. It needs a non-empty chain, and it does
    /// not recompute the link type; the caller runs FindLinkingType afterwards.
    /// </summary>
    void Pop() {
        Block rem = _stackBlock[_stackBlock.Count - 1];
        _stackBlock.Remove(rem);
        SoundManger.PlaySound(SoundManger.SoundEffectType.battle_roll_back_rune);
        rem.touchUp();
        groupDots.Show(_stackBlock);
        groupConnects.Show(_stackBlock);
        Coop_Linking(_stackBlock);
    }

    /// <summary>
    /// True during every transition where input must wait: entry and work states, no wave yet, a
    /// wave just started, or a boss entry. Touch, skill alerts and tile display all check it.
    /// </summary>
    public bool IsWaveMoving()
    {
        bool result = false;
        result |= Mode.GameState == GameState.GAME_ENTRY;
        result |= Mode.GameState == GameState.GAME_WORK;
        result |= Mode.GameState == GameState.GAME_WORKING;
        result |= Mode.wave <= 0;
        result |= Mode.justNextWave;
        result |= isBossEntry;
        return result;
    }

    /// <summary>
    /// During an attack the bottom buttons are disabled and the hit combo counter is hidden at
    /// once.
    /// </summary>
    public override void AttackStartUI()
    {
        base.AttackStartUI();
        DisableBottomUI(true);
        _hitCombo_UI.Hide(true, 0);
    }
    public override void AttackEndUI()
    {
        base.AttackEndUI();
        DisableBottomUI(false);

    }
    /// <summary>
    /// While auto is on, the auto buttons stay usable even when the rest is disabled, so the player
    /// can still switch auto off; the pass button always follows the flag.
    /// </summary>
    protected void DisableBottomUI(bool disable)
    {
        if (ui != null)
        {
            if (ui.btnSemiAuto != null)
                ui.btnSemiAuto.Disable(disable && !isAutoBattleMode);
            if (ui.btnAuto != null)
                ui.btnAuto.Disable(disable && !isAutoBattleMode);
            if (ui.btnPass != null)
                ui.btnPass.Disable(disable);
        }
    }

    /// <summary>
    /// Runs when the finger has been off the board with a chain for delay seconds; updateTouchBoard
    /// stops it if the finger comes back first.
    /// </summary>
    private IEnumerator cancelConnectAfterDelay(float delay = .3f) {
        yield return new WaitForSeconds(delay);
        PopAll(false);
        displayAvailableBlocks();
    }

    /// <summary>
    /// Per-frame input handler. It runs through guards in a fixed order: refill grace, locked
    /// states, a board integrity check, wave movement, then either the auto branch, which starts
    /// skills or an auto turn, or the manual branch, which turns presses into links and releases
    /// into destruction or enemy targeting. Each early return skips the rest for that frame.
    /// </summary>
    protected void updateTouchBoard() {
        
        if(Utility.IsLoading)
        {
            return;
        }
        if (_gameEnd || isAllEnemyDead() || !_canPlay)
            return;
        if (showMsgBox != null)
            return;
        if (StoryPlayer.isShow)
            return;
        if (IsPVPBattle)
            return;
        if (coAttack != null)
            return;
        if (modeLinkGame != null && modeLinkGame.ShouldDisableBoardTouch())
            return;
        if (!switchToSingle)
        {
            if (_gameState == GameState.GAME_SWAP_BLOCK && coopIsMySwap)
            {
            }
            else if (IsCoopBattle && coopWaitSkill)
            {
                return;
            }
            else if (IsCoopBattle && destroyWaiting)
            {
                return;
            }
        }
        // Seconds since the last refill; for the first 2 seconds input waits while a refill or the
        // drop animation is still running, and the flashing hint is stopped.
        float r = Time.time - this.refillTime;
        if (r.CompareTo(2f) < 0)
        {
            if (refillingBlocks)
            {
                return;
            }
            if (isBlocksMoveToAnim() || !this._onFinishedBlocksDropDown)
            {
                if (blocks.flashing != null)
                    blocks.flashing.StopCycle();
                return;
            }
        }
        else if (!IsCoopBattle)
        {
            // After the grace period a non-coop board still in GAME_DESTROYING_BLOCK is moved on:
            // back to play if moves remain, otherwise into the attack.
            if (this._gameState == GameState.GAME_DESTROYING_BLOCK)
            {
                if (this.MoveGetRemain() > 0) {
                    changeGameState(GameState.GAME_PLAYING);
                }
                else
                {
                    GoAttack();
                }
            }
        }
        // Input is locked in these states; waitDMGBuff stays set until a release, and
        // onPetIconClicked refuses icon clicks outside coop while it is set.
        if (_gameState == GameState.GAME_ENTRY || _gameState == GameState.GAME_PAUSED || _gameState == GameState.GAME_DESTROYING_BLOCK || _gameState == GameState.GAME_ENTRY
            || _gameState == GameState.GAME_WORK || _gameState == GameState.GAME_WORKING || _gameState == GameState.GAME_END)
        {
            waitDMGBuff = true;
            return;
        }
        else if (_gameState == GameState.GAME_ATTACKING)
        {
            // An attack in progress drops any chain every frame.
            PopAll();
            return;
        }
        if (IsCoopBattle || IsGuildBoss)
        {
            if (isHost && coopIsBotTurn || switchToSingle)
            {
            }
            else if (chatMessager != null && chatMessager.IsOpenTemplate)
            {
                return;
            }
            else if (isKickedMe)
            {
                return;
            }
        }
        // While choosing a skill, a touch in the lower half of the screen closes the detail popup;
        // mouse y is measured from the bottom, so h < 0.5 is the lower half. Any touch with the
        // popup open ends the frame here.
        if (_gameState == GameState.GAME_SELECTING_SKILL)
        {
            bool anyTouch = Input.touchCount > 0 || Input.GetMouseButton(0);
            if (infoPopupTouched)
            {
                infoPopupTouched = anyTouch;
            }
            else if (anyTouch && _petBattleDetailPopup != null && _skillAlert == null)
            {
                Vector3 tp = Input.mousePosition;
                float h = tp.y / Screen.height;
                if (h.CompareTo(.5f) < 0)
                {
                    CloseDetailPopup();
                }
                return;
            }
        }
        // A full board has 35 blocks. On any other count, children with no grid position, with no
        // matching tile, or repeating an already seen position are destroyed, and a refill starts
        // if blocks are missing; the frame then ends.
        if (groupBlocks.transform.childCount != 35)
        {
            // remove empty block & unexisted
            Dictionary<int, Block> uniqueCheck = new Dictionary<int, Block>();
            // Maps each tile's position to its block; a child whose position is found here is kept
            // once and its key removed, so a second child at the same position counts as extra.
            foreach (Block block in _tiles)
            {
                if (block != null && block.posGrid != null)
                {
                    uniqueCheck[block.PosValue()] = block;
                }
            }
            Block[] childBlocks = groupBlocks.GetComponentsInChildren<Block>();
            Boolean found = false;
            foreach (Block block in childBlocks)
            {
                // found unexisted blocks
                found = false;
                if (block == null || block.posGrid == null)
                {
                    found = true;
                }
                else if (uniqueCheck.ContainsKey(block.PosValue()))
                {
                    // existed
                    // remove existed block from list
                    uniqueCheck.Remove(block.PosValue());
                }
                else
                {
                    found = true;
                }

                if (found && block != null)
                {
                    block.gameObject.SetActive(false);
                    // Destroy takes effect at the end of the frame; detaching first lowers
                    // childCount at once, so the count check below sees the real number.
                    block.transform.parent = null;
                    UnityEngine.Object.Destroy(block.gameObject);
                }
            }

            // A refill is started unless one is both flagged and still running.
            if (!refillingBlocks || coRefillBlocks == null)
            {
                if (groupBlocks.transform.childCount < 35)
                {
                    refillingBlocks = true;
                    FillBlocks();
                }
            }
            return;
        }
        // During wave movement or an open skill alert the chain is dropped every frame, except
        // while a coop bot is thinking.
        if (IsWaveMoving() || _skillAlert != null || isBossEntry)
        {
            if (coopBotIsThinking)
                return;
            PopAll(false);
            displayAvailableBlocks();
            return;
        }
        if (autoBattleBlocker != null)
        {
            autoBattleBlocker.gameObject.SetActive(isAutoBattleMode);
		}
		if (autoBattleLabel != null) {
			autoBattleLabel.gameObject.SetActive (isAutoBattleMode);
			if (autoBattleLabel.gameObject.activeInHierarchy) {
				if (autoBattleLabelMessage == null) {
					autoBattleLabelMessage = autoBattleLabel.GetComponentInChildren<UILabel> ();
				}
				if (autoBattleLabelMessage != null) {
                    autoBattleLabelMessage.text = Localization.Get("battle_auto");
				}
			}
		}
        // The auto branch runs in auto mode, or on the host while a coop bot has its turn outside
        // a swap.
        if (isAutoBattleMode || (IsCoopBattle && isHost && coopIsBotTurn && _gameState != GameState.GAME_SWAP_BLOCK))
        {
            // 沙漏結束以後再來自動思考
            if (_gameState != GameState.GAME_PLAYING)
            {
                return;
            }
            if (_gameEnd || isAutoCalculating || isAutoPlaying || MoveGetRemain() <= 0)
            {
                return;
            }
            // In coop only this player's own auto turn or the host running a bot turn may link
            // blocks; skills may still be fired below.
            bool passFlag = true;
            if (IsCoopBattle)
            {
                passFlag = (coopIsMyTurn && isAutoBattleMode) || (isHost && coopIsBotTurn);
            }
            // Full auto spends skills before linking; semi-auto skips this block and only links.
            // Each fired skill returns at once, so one action happens per frame.
            if (playMode == PlayMode.autoMode && _petCanCastSkill)
            {
                // The god skill is fired through the strategy ball when the config allows it; in
                // coop only the host does this.
                if (Config.Data.autoGodSkill && godball.isPrimaryActive && godball.primaryBranch.isReady)
                {
                    if (!IsCoopBattle || isHost)
                    {
                        this.OnTriggerPrimarySkill(godball);
                        return;
                    }
                }
                // _godPet's skill is launched when its branch is ready; isAutoCalculating then
                // blocks further auto actions until it is cleared.
                if (_godPet != null)
                {
                    bool can = false;
                    if (IsCoopBattle)
                    {
                        can |= isHost;
                    }
                    else
                    {
                        can = true;
                    }
                    if (can && godball.primaryBranch.isReady)
                    {
                        LaunchGodSkill();
                        isAutoCalculating = true;
                        return;
                    }
                }
                // Pets are tried in order and the first living, ready one that this client may
                // control casts. In coop that means the host for bot seats, or the pet's owner.
                for (int i = 0; i < _playerPets.Count; i++)
                {
                    bool can = false;
                    Pet pet = _playerPets[i];
                    if (pet != null && pet.IsAlive()) {
                        if (IsCoopBattle)
                        {
                            can |= (isHost && coopIsBot[i]);
                            can |= coopOwnedPet.Contains(pet.PetData.SerialId);
                        }
                        else
                        {
                            can = true;
                        }
                    }
                    if (can && pet.GetSkillCD() <= 0)
                    {
                        // coopWaitSkill is set before casting, so the coop guards hold input until
                        // the cast settles.
                        coopWaitSkill = true;
                        if (IsCoopBattle && coopIsBot[i])
                        {
                            StartCoroutine(BotSkill(i, 1.0f));
                            isAutoCalculating = true;
                            return;
                        }
                        else
                        {
                            // When IsNagativeSkillBlockSkill(pet) is true the pet is passed over,
                            // isAutoCalculating is cleared, and the loop moves on to the next pet.
                            bool did = !IsNagativeSkillBlockSkill(pet);
                            if (did)
                            {
                                SkillLaunch(pet);
                                isAutoCalculating = did;
                                return;
                            }
                            else
                            {
                                isAutoCalculating = did;
                            }
                        }
                    }
                }
            }
            // Links are only started once skills may be cast; a bot turn picks its own blocks
            // after a delay of 1 or 2 seconds, since the integer Random.Range excludes its upper
            // bound.
            if (passFlag && _petCanCastSkill)
            {
                if (coopIsBotTurn)
                {
                    if (!coopBotIsThinking)
                    {
                        coopBotThink = StartCoroutine(BotAuto(UnityEngine.Random.Range(1, 3)));
                    }
                }
                else if (coAutoBattle == null)
                {
                    coAutoBattle = StartCoroutine(turnOnAutoMachineAfterDelay(AI_Delay));
                }
                // isAutoCalculating is true while either coroutine handle is held, which keeps the
                // next frames from starting another turn.
                this.isAutoCalculating = (coopBotThink != null || coAutoBattle != null);
            }
        }
        else
        {
            // In coop, input counts only on this player's own swap or own playing turn; a running
            // swap simulation also blocks it.
            if (IsCoopBattle)
            {
                if (_gameState == GameState.GAME_SWAP_BLOCK && !coopIsMySwap)
                {
                    return;
                }
                else if (_gameState == GameState.GAME_PLAYING && !coopIsMyTurn)
                {
                    return;
                }
            }
            if(coSwapSim != null)
            {
                return;
            }
            // While pressed: on the board the press is handled by state, and off the board a
            // pending chain is set to cancel after a delay.
            if (Input.GetMouseButton(0)) {
                _isTounching = true;
                Vector3 p = screenTo2DPoint(Input.mousePosition);
                if (intersectNodeToPoint(_board, p)) {
                    if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SWAP_BLOCK)
                        return;
                    // Coming back onto the board saves the chain from the delayed cancel.
                    if (_cancelConnectCoroutine != null) {
                        StopCoroutine(_cancelConnectCoroutine);
                        _cancelConnectCoroutine = null;
                    }
                    _isTounchingBoard = true;
                    // Swap mode: one press edits one block, and _isTouchTerminated ignores the
                    // rest of that press until release.
                    if (_gameState == GameState.GAME_SWAP_BLOCK) {
                        if (_isTouchTerminated)
                            return;
                        _isTouchTerminated = true;

                        Vector2 blockNumber = findIntersectBlock(p);
                        // findIntersectBlock reports a negative x when the point hits no tile.
                        if (blockNumber.x >= 0) {
                            Block block = _tiles[(int)blockNumber.x, (int)blockNumber.y];
                            if (block.CanEdit && block.EditingIndicator.gameObject.activeInHierarchy) {
                                // Purify uses up one swap; at zero purify mode ends. Example:
                                // swapCount 2, then 1 after the first block, 0 after the second,
                                // and isPurify turns false.
                                if (isPurify) {
                                    purifyBlock(block, true, purifyTarget1, purifyTarget2);
                                    swapCount--;
                                    if (swapCount <= 0) {
                                        swapCount = 0;
                                        isPurify = false;
                                    }
                                    swapTips.GetComponent<SwapTip>().LimitCount = swapCount;
                                    // Counts blocks still showing an editing indicator; when none
                                    // are left the remaining swaps are zeroed so the swap phase
                                    // can end.
                                    int editableBlockCount = 0;
                                    Block itemBlock;
                                    Block[,] targets = _tiles;
                                    int w = targets.GetLength(0);
                                    int h = targets.GetLength(1);

                                    for (int i = 0; i < w; i++)
                                    {
                                        for (int j = 0; j < h; j++)
                                        {
                                            itemBlock = targets[i, j];
                                            if (itemBlock != null && itemBlock.EditingIndicator != null && itemBlock.CanEdit && itemBlock.EditingIndicator.gameObject.activeInHierarchy)
                                            {
                                                editableBlockCount++;
                                            }
                                        }
                                    }
                                    if (editableBlockCount <= 0)
                                    {
                                        swapCount = 0;
                                    }
                                    this.Coop_SkillSwap(swapCount);
                                }
                                else if (swapToBlockType != BlockType.NONE && swapCount > 0) {
                                    replaceWithNewBlockType(swapToBlockType, block, true, 0);
                                    swapCount--;
                                    int editableBlockCount = 0;
                                    Block itemBlock;
                                    Block[,] targets = _tiles;
                                    int w = targets.GetLength(0);
                                    int h = targets.GetLength(1);

                                    for (int i = 0; i < w; i++)
                                    {
                                        for (int j = 0; j < h; j++)
                                        {
                                            itemBlock = targets[i, j];
                                            if (itemBlock != null && itemBlock.EditingIndicator != null && itemBlock.CanEdit && itemBlock.EditingIndicator.gameObject.activeInHierarchy)
                                            {
                                                editableBlockCount++;
                                            }
                                        }
                                    }
                                    if (editableBlockCount <= 0)
                                    {
                                        swapCount = 0;
                                    }
                                    if (swapCount <= 0)
                                        swapCount = 0;
                                    swapTips.GetComponent<SwapTip>().LimitCount = swapCount;
                                    Coop_SkillSwap(swapCount);
                                }
                                if (block != null && block.EditingIndicator != null) {
                                    block.EditingIndicator.gameObject.SetActive(false);
                                }
                            }
                            else {
                                return;
                            }
                        }
                    }
                    else {
                        // Link mode: the tile under the finger must be enabled, selectable and not
                        // held by a lock that refuses connection.
                        Vector2 blockNumber = findIntersectBlock(p);
                        int blockNumberX = (int)blockNumber.x;
                        int blockNumberY = (int)blockNumber.y;
                        if (blockNumber.x >= 0) {
                            Block target = _tiles[blockNumberX, blockNumberY];
                            if (!target.IsEnabled || !target.CanSelect)
                                return;
                            BlockLock lock_ = blocks.appendage.GetLocker(target);
                            if (lock_ != null && !lock_.AbleConnect())
                                return;
                            // The first link is always accepted; later ones must match the chain
                            // and touch the last block.
                            bool still_append = false;
                            if (_stackBlock.Count == 0)
                                still_append = true;
                            else {
                                bool doSelectNext = false;
                                // Sliding back onto the second-to-last block counts as a match so
                                // it can undo the last link.
                                if (_stackBlock.Count > 1 && _stackBlock[_stackBlock.Count - 2]== target)
                                {
                                    doSelectNext = true;
                                } else if (target.isBaseBlock()) {
                                    doSelectNext = (selectedBlockMode == BlockAvailableMode.DisplayAll || selectedBlockType == (BlockType)target._type);
                                } else {
                                    // A base block must match the chain's color, or any color
                                    // while the mode is DisplayAll; a special must share the
                                    // chain's special group, or no group is set yet; a heal block
                                    // passes when Config.healBlockContinueLinks is on.
                                    if(Config.healBlockContinueLinks && target.isHeal())
                                    {
                                        doSelectNext = true;
                                    }
                                    else
                                        doSelectNext = (_currentSpecialBlockGroup == BlockItemGroup.SBG_UNKNOWN || _currentSpecialBlockGroup == target._specialBlockGroup);
                                }
                                Block previousBlock = _stackBlock[_stackBlock.Count - 1];
                                if (doSelectNext && previousBlock != null && target != null) {
                                    // Blocks closer than 98 local units count as neighbors; blocks
                                    // already in the chain are refused, so a chain never loops.
                                    Single d = UnityEngine.Vector2.Distance(previousBlock.transform.localPosition, target.transform.localPosition);
                                    // The backtrack pops the last block; the target is already in
                                    // the chain, so it is not pushed again.
                                    if (_stackBlock.Count > 1 && _stackBlock[_stackBlock.Count - 2] == target) {
                                        Pop();
                                        FindLinkingType();
                                        displayAvailableBlocks();
                                    }
                                    if (!existsBlockInStack(target) && d < 98.0)
                                        still_append = true;
                                }
                            }
                            if (still_append) {
                                // Holes on the target's cell react to the touch before the block
                                // is pushed.
                                if (blocks.appendage.AnyHoldAppend()) {
                                    int bx = blockNumberX;
                                    int by = blockNumberY;
                                    IEnumerable<HoleAppend> holes = blocks.appendage.ForEach<HoleAppend>(bx, by);
                                    foreach (HoleAppend hole in holes) {
                                        hole.TouchOver(this);
                                    }
                                }
                                pushToStack(target);
                                {
                                    // A lock that ShouldDestory after the push destroys the chain
                                    // at once, without waiting for release.
                                    BlockLock lock_2 = blocks.appendage.GetLocker(target);
                                    if (lock_2 != null && lock_2.ShouldDestory()) {
                                        DestoryBlocksAction();
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    // Off the board with a chain, the delayed cancel is started once; with no
                    // chain, the position is kept for enemy targeting, unless this press began on
                    // the board.
                    if (_stackBlock.Count > 0) {
                        if (_cancelConnectCoroutine == null) {
                            _cancelConnectCoroutine = cancelConnectAfterDelay();
                            StartCoroutine(_cancelConnectCoroutine);
                        }
                    }
                    else {
                        if (_isTounchingBoard || _gameState != GameState.GAME_PLAYING)
                        {
                            return;
                        }
                        _lastTouchPosOutsideBoard = p;
                    }
                }
            }
            else {
                // On release in swap state with no swaps left, the swap flag is cleared.
                if (_gameState != GameState.GAME_PLAYING) {
                    if (_gameState == GameState.GAME_SWAP_BLOCK && swapCount <= 0)
                    {
                        isSwapBlock = false;
                    }
                } else if (_isTounchingBoard) {
                    // A release after a board drag settles the chain: a valid chain is destroyed,
                    // and PopAll then clears whatever chain is left.
                    if (_stackBlock.Count > 0) {
                        int destroyCount = 3;
                        int move = MoveGetCount();
                        // A chain needs at least 3 blocks, the guide mode may veto it, and it must
                        // hold at least one non-special block: three specials give bb = 3, and 3 <
                        // 3 fails.
                        bool goodLink =            _stackBlock.Count >= destroyCount;
                        if (Mode as BattleMode_Guide)
                            goodLink &= modeTutorialGuide.BeforeBlocksDestroy(_stackBlock);
                        if(goodLink)
                        {
                            int bb = 0;
                            foreach (Block block in _stackBlock)
                            {
                                if (block.isSpecialBlock())
                                    ++ bb;
                            }
                            goodLink &= bb < _stackBlock.Count;
                        }
                        if (goodLink)
                        {
                            // If a wave change started during destruction, this player's coop turn
                            // ends here.
                            DestroySelectedBlocks();
                            if (IsWaveMoving())
                                coopIsMyTurn = false;
                        }
                        else {
                            FindLinkingType();
                            displayAvailableBlocks();
                        }
                    }
                    PopAll(false);
                    displayAvailableBlocks();
                }
                else {
                    // A release that was not a board drag checks whether the stored press hit an
                    // enemy.
                    if (_petBattleDetailPopup == null)
                    {
                        // A nonzero stored position means the press began off the board.
                        if (Vector3.SqrMagnitude(_lastTouchPosOutsideBoard).CompareTo(0) > 0)
                        {
                            Pet found = null;
                            Pet first = null;
                            int foundIndex = 0;
                            // Enemies are tested from the last to the first, and the first hit is
                            // taken.
                            for (int i = _enemyPets.Count - 1; i >= 0; --i)
                            {
                                Pet _item = _enemyPets[i];
                                if (_item == null)
                                    continue;
                                if (first == null)
                                    first = _item;
                                if (intersectNodeToPoint(_item.gameObject, _lastTouchPosOutsideBoard))
                                {
                                    found = _item;
                                    foundIndex = i;
                                    break;
                                }
                            }
                            // No hit, or a PVP battle, only clears the stored position.
                            if (found == null || (_currentBattle != null && _currentBattle.IsPVPBattle)) {
                                _lastTouchPosOutsideBoard = Vector3.zero;
                                return;
                            }
                            bool canSelect = true;
                            if (IsCoopBattle)
                            {
                                canSelect = coopIsMyTurn || switchToSingle;
                            }
                            if (IsCoopBattle)
                            {
                                if (switchToSingle)
                                    canSelectTarget = true;
                            }
                            // Tapping a targeted enemy removes it; otherwise it is added,
                            // replacing the current targets unless multi-targeting is on.
                            if (canSelect && canSelectTarget)
                            {
                                List<Pet> newTargetList = new List<Pet>(targetedPets);
                                if (newTargetList.Contains(found))
                                    newTargetList.Remove(found);
                                else
                                {
                                    if (!Config.battleMultiTargeting)
                                        newTargetList.Clear();
                                    newTargetList.Add(found);
                                }

                                SelectedTargets(newTargetList);
                                if (IsCoopBattle && !switchToSingle)
                                {
                                    Coop_SelectEnemy();
                                }
                            }
                            _lastTouchPosOutsideBoard = Vector3.zero;
                        }
                    }

                    // After any release the tile display is refreshed and the flashing cycle
                    // stopped during drops is started again.
                    if (selectedBlockMode != BlockAvailableMode.DisplayAll) {
                        FindLinkingType();
                        displayAvailableBlocks();
                    }
                    if (blocks.flashing != null)
                        blocks.flashing.StartCycle();
                }
                // All press flags are cleared together so the next press starts fresh.
                _isTounching = false;
                _isLongPressed = false;
                _isTouchTerminated = false;
                _isTounchingBoard = false;
                waitDMGBuff = false;
            }
        }
    }

    /// <summary>
    /// Derives the link rules from the chain. The color comes from the latest base block seen
    /// before the scan stops, which happens once both a base block and a special group are known;
    /// the group comes from the first special that is not a continuing heal block. Only a chain
    /// with a base block switches the mode to Connecting, so an empty or specials-only chain leaves
    /// all tiles open.
    /// </summary>
    void FindLinkingType() {
        selectedBlockMode = BlockAvailableMode.DisplayAll;
        _currentSpecialBlockGroup = BlockItemGroup.SBG_UNKNOWN;
        selectedBlockType = BlockType.ANY_COLOR;
        bool foundBase = false;
        bool foundSpecial = false;
        foreach (Block block in _stackBlock)
        {
            if (block != null)
            {
                if (block.isBaseBlock())
                {
                    selectedBlockType = (BlockType)block._type;
                    foundBase = true;
                }
                else
                {
                    if (!foundSpecial)
                    {
                        if (Config.healBlockContinueLinks && block.isHeal())
                        {

                        }
                        else
                        {
                            _currentSpecialBlockGroup = block._specialBlockGroup;
                            foundSpecial = true;
                        }
                    }
                }
                if (foundBase)
                {
                    if (foundSpecial)
                        break;
                }
            }
        }
        if (foundBase)
        {
            selectedBlockMode = BlockAvailableMode.Connecting;
        }
    }

    /// <summary>
    /// Ends a swap phase: swap state is cleared, every tile's indicator is hidden and selection
    /// re-enabled. Outside coop the board moves to GAME_WORK if all enemies died during the swap,
    /// else back to play.
    /// </summary>
    protected override void EndSwapBlock() {
        swapToBlockType = BlockType.NONE;
        _isTounchingBoard = false;
        waitDMGBuff = false;
        isSwapBlock = false;

        Block item;
        Block[,] t = _tiles;
        int w = t.GetLength(0);
        int h = t.GetLength(1);
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                item = t[i, j];
                if (item != null)
                {
                    if (item.EditingIndicator != null)
                        item.EditingIndicator.gameObject.SetActive(false);
                    item.CanSelect = true;
                }
            }
        }
        selectedBlockMode = BlockAvailableMode.DisplayAll;
        displayAvailableBlocks();
        if (swapTips != null)
            Destroy(swapTips);
        Coop_ResetTimer();
        if (!IsCoopBattle)
        {
            if (isAllEnemyDead(true))
            {
                changeGameState(GameState.GAME_WORK);
            }
            else
            {
                changeGameState(GameState.GAME_PLAYING);
            }
            displayAvailableBlocks();
        }
    }

    /// <summary>
    /// Cancels an open skill alert and hides the strategy ball parts, then destroys the chain.
    /// Outside GAME_PLAYING single play does nothing, and in coop only a call outside this player's
    /// own human turn goes on. The display is narrowed to the chain first, so nothing else can be
    /// touched meanwhile.
    /// </summary>
    public void DestroySelectedBlocks() {
        if (_skillAlert != null)
        {
            _skillAlert.OnClick_Cancel();
        }
        godball.hideComponents();
        if (_gameState != GameState.GAME_PLAYING)
        {
            if (!IsCoopBattle)
                return;
            else if(coopIsMyTurn && !coopIsBotTurn)
                return;
        }
        selectedBlockMode = BlockAvailableMode.StackedOnly;
        displayAvailableBlocks();
        isAutoCalculating = false;
        isTriggerCombo = false;
        // 聯機
        if (IsCoopBattle && !switchToSingle)
        {
            // Online coop sends the chain to the partner instead of destroying it here;
            // destroyWaiting ignores repeat calls until checkComboDestroyAfterDelay clears it.
            if (coopIsMyTurn || (isHost && coopIsBotTurn))
            {
                if (!destroyWaiting)
                {
                    destroyWaiting = true;
                    Coop_DestroyBlocks(_stackBlock);
                }
            }
        }
        else
        {
            destroyWaiting = false;
            DestoryBlocksAction();
        }
    }

    /// <summary>
    /// Runs the local destruction of the chain and moves the board into GAME_DESTROYING_BLOCK. Its
    /// order matters: the chain is filtered through the locks before the combo and the buffs see
    /// it, and the blocks are destroyed before the enemy block cooldowns tick.
    /// </summary>
    protected void DestoryBlocksAction()
    {
        Mode.justBattleIn = false;
        // Filters locked or moved blocks out before anything counts the chain.
        CheckBlocks();
        displayAvailableBlocks();
        // The combo is zeroed only when the mode asks for it; otherwise it carries over from
        // earlier moves.
        if (Mode.ComboReset())
        {
            Mode.combo.Value = 0;
        }
        _combo.Hide(true, Mode.combo);
        // A non-empty chain adds one combo and may raise the highest combo.
        if (_stackBlock.Count > 0)
        {
            Mode.combo++;
            _combo.Add(1);
            Mode.comboHighest = Mathf.Max(Mode.comboHighest, Mode.combo);
        }
        // Buff hooks get combo step 1 for the linked chain; comboDestroy later passes the running
        // combo number.
        foreach (Pet _p in GetTeam())
        {
            foreach (Status_Buff _buff in _p.GetAllBuffs<Status_Buff>())
            {
                _buff.LetsDestroyBlocks(_stackBlock, 1);
            }
        }
        foreach (BlockDestroyTrigger _trigger in GetAllBlockDestroyBuffs())
        {
            _trigger.LetsDestroyBlocks(_stackBlock, 1);
        }
        destroyBlocks(_stackBlock, null, true);
        groupConnects.Reset();
        groupDots.Reset();
        // 砲台處理
        {
            Block item;
            Block[,] t = _tiles;
            int w = t.GetLength(0);
            int h = t.GetLength(1);
            // Every enemy block on the board lowers its cooldown once per destroy action.
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    item = t[i, j];
                    if (item != null && item is EnemyBlock)
                    {
                        EnemyBlock eb = item as EnemyBlock;
                        eb.DecreaseCD();
                    }
                }
            }
            // Only armed specials stay lit during the destruction phase.
            selectedBlockMode = BlockAvailableMode.TriggeredOnly;
            changeGameState(GameState.GAME_DESTROYING_BLOCK);
            // When this destroy uses the last move (e.g. 1 move left, 1 − 1 = 0), both coop turn
            // flags are cleared.
            if (MoveGetRemain() - 1 <= 0)
            {
                coopIsMyTurn = false;
                coopIsBotTurn = false;
            }
        }
    }

    // Auto battle: links the chosen blocks one by one as a finger would, then destroys them. The
    // link is dropped when the board leaves play or auto mode is turned off meanwhile.
    IEnumerator blocksAutoConnect(List<Block> blockList) {
        // Links are added every 0.1 seconds, so the auto chain is drawn like a finger moving.
        WaitForSeconds step = new WaitForSeconds(0.1f);
        _stackBlock.Clear();
        foreach (Block b in blockList) {
            if (_gameState != GameState.GAME_PLAYING || !isAutoBattleMode) {
                _stackBlock.Clear();
                groupDots.Reset();
                groupConnects.Reset();
                displayAvailableBlocks();
                break;
            }
            pushToStack(b);
            yield return step;
        }
        // The chain is destroyed only if at least 3 blocks were linked before any break.
        if (_stackBlock.Count >= 3) {
            DestroySelectedBlocks();
        }
        isAutoPlaying = false;
        coAutoConnectBlocks = null;
    }

    /// <summary>
    /// Acts only on a plan of three or more blocks while auto is still on; isAutoCalculating is
    /// cleared first so the next turn can begin.
    /// </summary>
    IEnumerator autoBattleResult(List<Block> blockList) {
        isAutoCalculating = false;
        if (blockList != null && blockList.Count >= 3 && isAutoBattleMode) {
            if (_gameState != GameState.GAME_PLAYING)
            {
                // 禁忌小魔女的閃電引導詠唱者，可能讓本層砲台被變成黑洞等等
                AutoBattleSwitch(PlayMode.manualMode);
            }
            else
            {
                isAutoPlaying = true;
                coAutoConnectBlocks = StartCoroutine(blocksAutoConnect(blockList));
                yield return coAutoConnectBlocks;
            }
        }
    }

    /// <summary>
    /// Skips when a Think is already running. Otherwise the plan is recomputed, with needHeal set
    /// when the displayed player HP bar is below 80%.
    /// </summary>
    IEnumerator AutoThinkAgain() {
        if (autoPlay.isThinking) {
            yield break;
        }
        autoPlay.ThinkReset();
        autoPlay.needHeal = Mode.ui.playerHpBar.displayBar < .8f;
        yield return StartCoroutine(autoPlay.Think());
    }
    /// <summary>
    /// Waits for any dead-board check, whose own Think would make AutoThinkAgain return early, then
    /// waits the AI delay where required, thinks, and plays autoPlay.best. With no moves left the
    /// handle is cleared so a later frame can retry.
    /// </summary>
    IEnumerator turnOnAutoMachineAfterDelay(float delay) {
        if (MoveGetRemain() > 0)
        {
            CheckNoMoreMove();
            while (coCheckAnyMove != null)
                yield return null;
            if (firstAutoFlag || Config.Notification_AUTO_NORMAL_SPEED || IsCoopBattle)
            {
                yield return new WaitForSeconds(delay);
            }
            
        }
        else
        {
            // The handle is cleared here because updateTouchBoard only starts a new auto turn when
            // it is null.
            coAutoBattle = null;
            yield break;
        }
        yield return StartCoroutine(AutoThinkAgain());
        firstAutoFlag = false;
        coAutoBattleResult = StartCoroutine(autoBattleResult(autoPlay.best));
        yield return coAutoBattleResult;
    }

    /// <summary>
    /// Turns auto off and hides its blocker and label when the battle is cleared; both battle end
    /// paths below call it before the base runs.
    /// </summary>
    protected override void battleClearCloseAutoBattle()
    {
        base.battleClearCloseAutoBattle();
        this.isAutoBattleMode = false;
        this.hasAutoBattleFlag = false;

        if (autoBattleBlocker != null)
        {
            autoBattleBlocker.gameObject.SetActive(false);
        }
        if (autoBattleLabel != null)
        {
            autoBattleLabel.gameObject.SetActive(false);
        }
    }

    protected override void afterBattleWin(SimpleJSON.JSONNode responseObject)
    {
        battleClearCloseAutoBattle();
        base.afterBattleWin(responseObject);
    }

    protected override void showResultPage(SimpleJSON.JSONNode responseObject, GameObject fromObj, bool isWin)
    {
        battleClearCloseAutoBattle();
        base.showResultPage(responseObject, fromObj, isWin);
    }
    /// <summary>
    /// Returns the first non-special block in the chain, or null when the chain is empty or holds
    /// only specials.
    /// </summary>
    Block findStackedNonSpecialBlock() {
        for(int i=0;i<_stackBlock.Count;i++) {
            if (_stackBlock[i].isSpecialBlock() == false) {
                return _stackBlock[i];
            }
        }
        return null;
    }

    protected void CheckBlocks() {
        List<Block> newList = new List<Block>();
        foreach (Block block in _stackBlock) {
            // A tile that left its cell while the finger held it (an enemy's late rune swap) drops
            // out: destroying it would empty the cell of the block now in it.
            if (block != null && block.posGrid != null && _tiles[block.x, block.y] == block) {
                // Hole touches are skipped during triggered combos, so special explosions do not
                // count as finger touches.
                if (!isTriggerCombo)
                {
                    if (blocks.appendage.AnyHoldAppend())
                    {
                        Int32 x = block.posGrid.x, y = block.posGrid.y;
                        IEnumerable<HoleAppend> holes = blocks.appendage.ForEach<HoleAppend>(x, y);
                        foreach (HoleAppend hole in holes)
                        {
                            hole.TouchOver(this);
                        }
                    }
                }
                // In play a lock that allows connection keeps its block and is connected; in
                // destruction a lock that allows destroying takes a hit and keeps the block only
                // if DestroyWithBlock. A locked block matching neither case leaves the chain;
                // unlocked blocks stay.
                BlockLock _lock = blocks.appendage.GetLocker(block);
                if (_lock != null) {
                    if (_gameState == GameState.GAME_PLAYING && _lock.AbleConnect())
                    {
                        newList.Add(block);
                        _lock.Connect(this);
                    }
                    else if (_gameState == GameState.GAME_DESTROYING_BLOCK && _lock.AbleDestroy())
                    {
                        if (_lock.DestroyWithBlock())
                        {
                            newList.Add(block);
                        }
                        _lock.Hit(this);
                    }
                }
                else {
                    newList.Add(block);
                }
            }
        }
        // The same list object is refilled, since other code keeps references to _stackBlock.
        _stackBlock.Clear();
        _stackBlock.AddRange(newList);
    }

    /// <summary>
    /// Adds one link, shows the touch-down state and draws the chain, then filters and recomputes
    /// the link type. The display refresh is skipped for a single-block chain whose block the
    /// appendage hides.
    /// </summary>
    void pushToStack(Block b,bool touchSelf = true) {
        if (b != null) {
            _stackBlock.Add(b);
            if (touchSelf)
                b.touchDown();
        }
        groupDots.Show(_stackBlock);
        groupConnects.Show(_stackBlock);
        // pushToStack runs the filter after every push, so a block whose lock refuses the link
        // drops out at once.
        CheckBlocks(); // in case holes
        Coop_Linking(_stackBlock);
        FindLinkingType();
        if(_stackBlock.Count > 1 || !blocks.appendage.HasBlockHide(b))
            displayAvailableBlocks();
    }

    /// <summary>
    /// Adds without duplicates and without touch, drawing or filtering; combo code uses it to
    /// gather blast targets.
    /// </summary>
    void pushBlocksToStack(List<Block> blocks) {
        foreach (Block block in blocks) {
            if (!_stackBlock.Contains(block)) {
                _stackBlock.Add(block);
            }
        }
    }

    /// <summary>
    /// Diagonal neighbor on the offset grid, where the row of a diagonal neighbor depends on
    /// whether the column is odd or even. Example: from (1, 2), direction 1 gives (2, 1); from (2,
    /// 2) it gives (3, 2). Returns null past the board edge.
    /// </summary>
    Block findCrossBlock(Block fromBlock, int direction) {
        int x = (int)fromBlock._posInBoard.x;
        int y = (int)fromBlock._posInBoard.y;

        // 1: right down
        // 2: right up
        // 3: left down
        // 4: left up
        if (direction == 1) {
            if (x + 1 < _tiles.GetLength(0)) {
                // Odd columns step down a row going right-down; even columns stay on the same row.
                if (x % 2 == 1) {
                    if (y - 1 >= 0) {
                        return _tiles[x + 1, y - 1];
                    }
                }
                else {
                    return _tiles[x + 1, y];
                }
            }
        }
        else if (direction == 2) {
            if (x + 1 < _tiles.GetLength(0)) {
                if (x % 2 == 1) {
                    return _tiles[x + 1, y];
                }
                else {
                    if (y + 1 < _tiles.GetLength(1)) {
                        return _tiles[x + 1, y + 1];
                    }
                }
            }
        }
        else if (direction == 3) {
            if (x - 1 >= 0) {
                if (x % 2 == 1) {
                    if (y - 1 >= 0) {
                        return _tiles[x - 1, y - 1];
                    }
                }
                else {
                    return _tiles[x - 1, y];
                }
            }
        }
        else if (direction == 4) {
            if (x - 1 >= 0) {
                if (x % 2 == 1) {
                    return _tiles[x - 1, y];
                }
                else {
                    if (y + 1 < _tiles.GetLength(1)) {
                        return _tiles[x - 1, y + 1];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A second tap on the pet whose skill alert is open cancels the alert, or closes both popups
    /// when the detail popup shows that pet. Enemy icons, pets without a runtime skill, and taps
    /// while the detail popup is open go to the long-press path. Otherwise the skill is confirmed
    /// or cast directly.
    /// </summary>
    public override void onPetIconClicked(PetIconController_v2 petIcon) {
        if (_isTounchingBoard)
            return;
        if(Utility.IsLoading)
        {
            return;
        }
        if (StoryPlayer.isShow)
            return;
        if (Utility.lastAlert != null)
            return;
        if(IsPVP)
        {
            return;
        }
        if(isGuide)
        {
            if (modeTutorialGuide.DisablePetIconClick)
            {
                return;
            }
        }
        // The tap that ends a long press sets _isLongPressed, so it does not close the alert the
        // long press just opened.
        if (!_isLongPressed && _skillAlert != null && petIcon.PetData.SerialPetData.SerialId == _skillAlert._pet.PetData.SerialId)
        {
            if (_petBattleDetailPopup == null)
            {
                _skillAlert.OnClick_Cancel();
                return;
            }
            else if (_petBattleDetailPopup != null && petIcon.PetData.SerialPetData.SerialId == _petBattleDetailPopup._pet.PetData.SerialId)
            {
                Destroy(_petBattleDetailPopup.gameObject);
                if (_skillAlert!= null && petIcon.PetData.SerialPetData.SerialId == _skillAlert._pet.PetData.SerialId)
                {
                    _skillAlert.OnClick_Cancel();
                }
                return;
            }
        }
        if (IsCoopBattle && !switchToSingle && isKickedMe)
            return;
        if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SELECTING_SKILL)
            return;
        if (!IsCoopBattle && waitDMGBuff)
            return;
        if (IsCoopBattle && coopWaitSkill)
            return;
        Pet pet = _playerPets.Find(p => p.PetData.SerialId == petIcon.SerializedPetData.SerialId);
        if (pet != null)
        {
            // A tap on an enemy, or one made while the detail popup is open, shows details instead
            // of casting.
            if(_petBattleDetailPopup != null || petIcon.PetData.is_enemy || pet.runtimeSkill == null)
            {
                onPetIconLongpressed(petIcon);
            }
            else
            {
                if (IsCoopBattle && !coopOwnedPet.Contains(petIcon.SerializedPetData.SerialId))
                {
                    return;
                }

                // With skill confirmation off and the skill ready, a tap casts at once; otherwise
                // the alert asks first.
                if (CouldShowSkill(pet))
                {
                    if (Config.Notification_SKILL_CONFIRM || !pet.runtimeSkill.IsSkillReady())
                        ShowSkillAlert(pet);
                    else
                        SkillLaunch(pet);
                }
            }
        }
    }

    /// <summary>
    /// petIcon.Tag is used directly as the index into _playerPets.
    /// </summary>
    public override void onPetIconLongpressed(PetIconController_v2 petIcon) {
        onPetLongpressed(_playerPets[petIcon.Tag]);
    }

    /// <summary>
    /// Opens the skill alert and the detail popup for a pet, under the same guards as a tap plus no
    /// auto mode, no coop skill wait and no wave movement.
    /// </summary>
    public override void onPetLongpressed(Pet pet)
    {
        if (_isTounchingBoard)
            return;
        if (Utility.IsLoading)
        {
            return;
        }
        if (StoryPlayer.isShow)
            return;
        if (Utility.lastAlert != null)
            return;
        if (IsPVP)
        {
            return;
        }
        if (isGuide)
        {
            if (modeTutorialGuide.DisablePetIconClick)
            {
                return;
            }
        }
        if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SELECTING_SKILL)
            return;
        if (isAutoBattleMode || hasAutoBattleFlag)
            return;
        if (IsCoopBattle && coopWaitSkill)
            return;
        if (IsWaveMoving() || isBossEntry)
            return;
        // Marks the press as long and clears any stored enemy tap, so the release neither cancels
        // the alert nor retargets.
        _isLongPressed = true;
        _lastTouchPosOutsideBoard = Vector3.zero;
        GameObject alert = GameObject.Find("SkillAlert");
        ShowSkillAlert(pet);
        // The popup is created once, under _top_UI at y 343; infoPopupTouched keeps the current
        // touch from closing it.
        if (_petBattleDetailPopup == null)
        {
            GameObject popupObject;
            popupObject = Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/PetBattleDetail/PetBattleDetailPopup") as GameObject);
            popupObject.transform.parent = _top_UI.transform;
            popupObject.transform.localPosition = new Vector3(0, 343f, 0);
            popupObject.transform.localScale = Vector3.one;
            this._petBattleDetailPopup = popupObject.GetComponent<PetBattleDetailPopup>();
            this._petBattleDetailPopup.core = this;
            infoPopupTouched = true;
        }
        _petBattleDetailPopup.ImportPet(pet, GetPetsSeat(pet._tag));
    }

    /// <summary>
    /// Masks the board and disables the bottom buttons; in coop the chat button is also greyed and
    /// its collider turned off so it cannot be pressed.
    /// </summary>
    public void ShowBoardMask(bool show)
    {
        if (show)
        {
            _boardMask.gameObject.SetActive(true);
            DisableBottomUI(true);
            if (IsCoopBattle)
            {
                if (ui.btnChat != null)
                {
                    ui.btnChat.GetComponentInChildren<UISprite>().color = new Color32(30, 30, 30, 255);
                    ui.btnChat.GetComponent<BoxCollider>().enabled = false;
                }
            }
        }
        else
        {
            _boardMask.gameObject.SetActive(false);
            DisableBottomUI(false);
            if (IsCoopBattle)
            {
                if (ui.btnChat != null)
                {
                    ui.btnChat.GetComponentInChildren<UISprite>().color = Color.white;
                    ui.btnChat.GetComponent<BoxCollider>().enabled = true;
                }
            }
        }
    }
    /// <summary>
    /// Opens the skill alert for a pet and switches to GAME_SELECTING_SKILL. The alert object is
    /// created once; later calls only point it at another pet and refresh it.
    /// </summary>
    public void ShowSkillAlert(Pet pet) {
        if (IsPVP)
        {
            return;
        }
        if (Utility.IsLoading)
        {
            return;
        }
        if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SELECTING_SKILL)
            return;
        if (isAutoBattleMode || hasAutoBattleFlag)
            return;
        if (IsCoopBattle && destroyWaiting)
            return;
        if (IsWaveMoving() || isBossEntry) {
            return;
        }
        if (IsGuildBoss && modeGuildBoss.raidUi.isShow)
            return;
        if (isAllEnemyDead())
            return;
        // In this guide battle's second wave only the first pet with a ready skill may open the
        // alert.
        if (isGuide)
        {
            if (Mode is BattleMode_Guide990)
            {
                if (Mode.wave == 2)
                {
                    Pet selectable = null;
                    foreach (var p in _playerPets)
                    {
                        if (p.GetSkillCD() <= 0)
                        {
                            selectable = p;
                            break;
                        }
                    }
                    if (selectable != null && selectable == pet)
                    {
                    }
                    else {
                        return;
                    }
                }
            }
        }

        changeGameState(GameState.GAME_SELECTING_SKILL);
        SkillInfo_v2 skill = pet.runtimeSkill.skill;
        if (skill == null || skill.Properties == null || skill.Properties.Count <= 0)
            return;
        bool canSkill = CouldSkill(pet);

        bool[] canUseProperties = new bool[skill.Properties.Count];
        for (int i = 0; i < skill.Properties.Count; i++)
        {
            SkillProperty_v2 sp = skill.Properties[i];
            canUseProperties[i] = true;
            foreach (EffectProperty_v2 ep in sp.Conditions)
            {
            }
        }
        // Instantiate the prefab.
        if (_skillAlert == null)
        {
            // The object is named "SkillAlert" so it can be found with GameObject.Find.
            GameObject alertObj = (GameObject)Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/SkillAlert"));
            alertObj.name = "SkillAlert";
            alertObj.transform.parent = _panel.transform.parent;
            alertObj.transform.localScale = Vector3.one;
            alertObj.transform.localPosition = Vector3.zero;
            _skillAlert = alertObj.GetComponent<SkillAlert>();
            _skillAlert._pet = pet;
            _skillAlert.disableLaunch = !canSkill;
            // Confirmation casts for the alert's current pet rather than the sender, so after the
            // alert is pointed at another pet the later pet casts.
            _skillAlert.onLaunchConfirmed = delegate (Pet sender) {
                Pet senderPet = _skillAlert._pet;
                SkillLaunch(senderPet);
            };
            // Closing the alert also closes the detail popup; a real cancel returns to play if
            // still choosing, and refreshes tiles only on this player's own human turn in coop.
            _skillAlert.onLaunchCancelled = delegate (Boolean isCancelled) {
                if (_petBattleDetailPopup != null)
                {
                    Destroy(_petBattleDetailPopup.gameObject);
                }
                if (isCancelled)
                {
                    if (_gameState == GameState.GAME_SELECTING_SKILL || _gameState == GameState.GAME_PET_DETAIL)
                    {
                        changeGameState(GameState.GAME_PLAYING);
                        if (!IsCoopBattle || (coopIsMyTurn && !coopIsBotTurn))
                        {
                            displayAvailableBlocks();
                        }
                    }
                }
                _skillAlert = null;
                this.ShowBoardMask(false);
            };
        }
        if (_skillAlert != null)
        {
            _skillAlert._pet = pet;
            // Enemies get seat -1; allies are mapped through GetPetsSeat.
            _skillAlert.seat = pet.IsEnemy ? -1 : GetPetsSeat(pet._tag);
            _skillAlert.disableLaunch = !canSkill;
            _skillAlert.UpdateUI();
            this.ShowBoardMask(true);
            if (modeTutorialGuide != null)
            {
                if (_skillAlert.SwapBtn != null)
                {
                    _skillAlert.SwapBtn.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            this.ShowBoardMask(false);
        }
    }
    /// <summary>
    /// True only for a pet with a runtime skill that has properties and HasSkill set.
    /// </summary>
    protected bool CouldShowSkill(Pet pet)
    {
        SkillInfo_v2 skill = pet.runtimeSkill.skill;
        if (skill == null || skill.Properties == null || skill.Properties.Count <= 0)
            return false;
        bool result = true;
        result &= (skill != null && skill.Properties != null && skill.Properties.Count > 0);
        result &= pet.runtimeSkill.HasSkill;
        return result;
    }
    /// <summary>
    /// A skill is castable only for an ally with cooldown 0 and none of the five blocking statuses;
    /// in online coop the pet must also be this player's own.
    /// </summary>
    protected bool CouldSkill(Pet pet)
    {
        if (CouldShowSkill(pet))
        {
            SkillInfo_v2 skill = pet.runtimeSkill.skill;
            bool result = true;
            result &= !pet.IsEnemy;
            result &= pet.GetSkillCD() <= 0;
            result &= !pet.negative.Silenced;
            result &= !pet.negative.Paralysis;
            result &= !pet.negative.Sleep;
            result &= !pet.negative.Restrict;
            result &= !pet.negative.IceSeal;
            if (IsCoopBattle && !switchToSingle)
            {
                // 聯機
                result &= coopOwnedPet.Contains(pet.PetData.SerialId);
            }
            return result;
        }
        return false;
    }
    
    /// <summary>
    /// Closes both popups and unmasks the board before any check, so a refused cast still leaves
    /// the UI closed. Nothing is cast during a boss entry; online coop sends a notice with the
    /// pet's list index instead of casting locally.
    /// </summary>
    private void SkillLaunch(Pet pet) {
        if (_petBattleDetailPopup != null)
        {
            Destroy(_petBattleDetailPopup.gameObject);
        }
        if (_skillAlert != null)
        {
            Destroy(_skillAlert.gameObject);
        }
        _skillAlert = null;
        _petBattleDetailPopup = null;
        ShowBoardMask(false);
        if (_gameState != GameState.GAME_PLAYING && _gameState != GameState.GAME_SELECTING_SKILL)
            return;
        if (!isBossEntry)
        {
            // 聯機
            if (IsCoopBattle && !switchToSingle)
            {
                Coop_SkillNotice(pet.listIndex);
            }
            else
                PetSkillcast(pet);
        }
        if (isGuide)
        {
            if (Mode != null)
                modeTutorialGuide.HideGuideSkill();
        }
    }

    /// <summary>
    /// Identity here; subclasses may map a pet tag to a different UI seat.
    /// </summary>
    protected virtual int GetPetsSeat(int idx)
    {
        return idx;
    }

    /// <summary>
    /// After a successful cast, an ally's ready mask follows its cooldown, so a skill still at
    /// cooldown 0 stays marked as ready.
    /// </summary>
    protected override bool petSkillPlay(Pet sender)
    {
        if (base.petSkillPlay(sender))
        {
            if (!sender.IsEnemy && sender.PetData != null)
            {
                bool can = sender.GetSkillCD() <= 0;
                _petIconControllers[sender.PetData.SerialId]._petSkillReadyMask.gameObject.SetActive(can);
                if (can)
                {
                    PetIconBounce effect = NGUITools.AddMissingComponent<PetIconBounce>(gameObject);
                    effect.hasSkill = false;
                }
            }
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// In online coop only the host casts, after stopping the bot's planning, and sends a notice
    /// with index 0 and the god flag set.
    /// </summary>
    protected void LaunchGodSkill()
    {
        if (IsCoopBattle && !switchToSingle)
        {
            if (isHost)
            {
                BotStopThink();
                Coop_SkillNotice(0, true);
            }
        }
        else
            godPetSkillPlay(_godPet);
    }

    // StrategyBallDelegate (StrategyBall _b)
    // CanSelectDelegate(StrategyBall _b)
    public virtual void OnTriggerPrimarySkill(StrategyBall _b) {
        // Board touch is re-enabled before the checks, so even a missing god pet releases the lock
        // set by a tap.
        _canPlay = true;
        if (_godPet == null) {
            return;
        }
        if(godball.PrimarySkillBranch.CheckReady())
        {
            LaunchGodSkill();
        }
    }
    /// <summary>
    /// A tap locks the board through _canPlay until the trigger or cancel callback runs; outside
    /// the guide nothing happens without a god pet.
    /// </summary>
    public virtual void OnTapStrategyBall(StrategyBall _b)
    {
        if (!isGuide)
        {
            if (_godPet == null)
            {
                return;
            }
        }
        _canPlay = false;
    }
    public virtual void OnCancelTriggerStrategyBall(StrategyBall _b)
    {
        _canPlay = true;
    }
    /// <summary>
    /// The ball is selectable only in GAME_PLAYING and never while a chain is being built; in
    /// online coop only the host may select it, also during the other player's turn.
    /// </summary>
    public virtual bool StragteyballCanSelect(StrategyBall _b)
    {
        if (_gameState == GameState.GAME_PLAYING)
        {
            if (IsCoopBattle && !switchToSingle)
            {
                if (isHost)
                {
                    if (coopIsMyTurn)
                    {
                        if (_stackBlock != null && _stackBlock.Count > 0)
                            return false;
                        else
                            return true;
                    }
                    else
                        return true;
                }
                else
                    return false;
            }
            else
            {
                if (_stackBlock != null && _stackBlock.Count > 0)
                    return false;
                else
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same refresh after delay seconds, for callers that start it as a coroutine.
    /// </summary>
    protected IEnumerator displayAvailableBlocks(Single delay)
    {
        yield return new WaitForSeconds(delay);
        displayAvailableBlocks();
    }
    /// <summary>
    /// Applies the current selectedBlockMode to every tile; outside BattleMode_LinkGame nothing
    /// changes.
    /// </summary>
    protected internal override void displayAvailableBlocks() {
        if (Mode is BattleMode_LinkGame) {
            switch (selectedBlockMode) {
                case BlockAvailableMode.DisplayAll:
                    DisplayAllBlocks();
                    break;
                case BlockAvailableMode.Connecting:
                    DisplayAllBlocks(true);
                    break;
                case BlockAvailableMode.SwapOnly:
                    DisplaySwapBlocks();
                    break;
                case BlockAvailableMode.StackedOnly:
                    DisplayStackedBlocks();
                    DisplayTriggeredBlocks();
                    break;
                case BlockAvailableMode.TriggeredOnly:
                    DisplayTriggeredBlocks();
                    break;
                default:
                    DisplayAllBlocks();
                    break;
            }
        }
    }
    /// <summary>
    /// Enables each tile that may be linked now. Everything is dimmed during wave movement, work
    /// states or a boss entry; otherwise the mode's own rule and coop turn ownership apply, and
    /// while connecting only specials of the chain's group, continuing heal blocks, or base blocks
    /// of the chain's color stay lit.
    /// </summary>
    void DisplayAllBlocks(bool isConnecting = false) {
        bool isMoving = IsWaveMoving();
        Block item;
        Block[,] t = _tiles;
        int w = t.GetLength(0);
        int h = t.GetLength(1);
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                item = t[i, j];
                if (item != null)
                {
                    // f starts true and each rule can only clear it, so a tile stays lit only when
                    // every rule allows it.
                    bool f = true;
                    f &= !isMoving;
                    if (_gameState == GameState.GAME_WORK || _gameState == GameState.GAME_WORKING || isBossEntry)
                        f = false;
                    if (f)
                    {
                        f &= modeLinkGame.BlockAvailable(item);
                        if (IsCoopBattle)
                        {
                            f &= coopIsMyTurn;
                            f &= !coopIsBotTurn;
                        }
                        if (isConnecting)
                        {
                            if (item.isSpecialBlock())
                            {
                                f &= !item.isEnemyBlock();
                                // A special from another group is dimmed, except heal blocks when
                                // Config.healBlockContinueLinks is on.
                                if (_currentSpecialBlockGroup != BlockItemGroup.SBG_UNKNOWN && _currentSpecialBlockGroup != item._specialBlockGroup)
                                {
                                    if (item.isHeal())
                                    {
                                        f &= Config.healBlockContinueLinks;
                                    }
                                    else
                                        f = false;
                                }
                            }
                            else if (selectedBlockMode != BlockAvailableMode.DisplayAll)
                            {
                                f &= item._type == (int)selectedBlockType;
                            }
                        }
                    }
                    item.setEnabled(f);
                }
            }
        }
    }
    /// <summary>
    /// During a swap only tiles showing an editing indicator are lit; in coop the partner's swap
    /// dims every tile.
    /// </summary>
    void DisplaySwapBlocks() {
        Block item;
        Block[,] t = _tiles;
        int w = t.GetLength(0);
        int h = t.GetLength(1);
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                item = t[i, j];
                if (item != null)
                {
                    bool f = true;
                    if (item.EditingIndicator == null)
                    {
                        f = false;
                    }
                    else if (IsCoopBattle)
                    {
                        if (coopIsMySwap)
                        {
                            f &= item.EditingIndicator.gameObject.activeInHierarchy;
                        }
                        else
                        {
                            f = false;
                        }
                    }
                    else
                    {
                        f &= item.EditingIndicator.gameObject.activeInHierarchy;
                    }
                    item.setEnabled(f);
                }
            }
        }
    }
    /// <summary>
    /// Dims every tile, then lights only the chain, so nothing else can be touched while it is
    /// destroyed.
    /// </summary>
    void DisplayStackedBlocks() {
        Block item;
        Block[,] t = _tiles;
        int w = t.GetLength(0);
        int h = t.GetLength(1);
        for (int i = 0; i < w; i++)
        {
            for (int j = 0; j < h; j++)
            {
                item = t[i, j];
                if (item != null)
                {
                    item.setEnabled(false);
                }
            }
        }
        foreach (Block block in _stackBlock) {
            if (block != null) {
                block.setEnabled(true);
            }
        }
    }

    /// <summary>
    /// Lights armed specials on top of the current display; the Unity null check skips destroyed
    /// blocks.
    /// </summary>
    void DisplayTriggeredBlocks() {
        for (int i = 0; i < _triggerredSpecialBlocks.Count; i++) {
            Block b = _triggerredSpecialBlocks[i];
            // Unity's bool operator on the block also treats a destroyed object as missing.
            if (b) {
                b.setEnabled(true);
            }
        }
    }

    /// <summary>
    /// r is either a color index or a block type code. Negative values and out-of-range color
    /// indices up to 200 fall back to color 0; e.g. with four colors r = 4 becomes 0, while r = 211
    /// is cast straight to a type. Without a type code the next queued special is used in first-in,
    /// first-out order; when no special object results, the base class builds the block.
    /// </summary>
    protected override Block pushNewItem(int r,int x, bool checkEmpty = true) {
        if (r < 0 || (r >= _blocksPrefab.Length && r <= 200))
        {
            r = 0;
        }

        BlockType type = BlockType.ANY_COLOR;
        if (r > 200)
        {
            type = (BlockType)r;
        }
        else if(_pushingNewSpeialBlocks.Count > 0)
        {
            type = _pushingNewSpeialBlocks[0];
            _pushingNewSpeialBlocks.RemoveAt(0);
        }
        // When no special object is built, the base class creates the block from r instead.
        GameObject returnObj = pushNewSpecialBlockObjectForType(type);

        Block b = null;


        if (returnObj != null) {
            b = returnObj.GetComponent<Block>();
            b.firstDrop = true;
            PushIntoGroup(b, x);
        }
        else if (b == null) {
            b = base.pushNewItem(r, x, checkEmpty);
        }
        return b;
    }

    /// <summary>
    /// Destroys or reacts to one block. Enemy destructible blocks lose a level instead, and a lock
    /// that absorbs the hit saves its block. Heal specials add healing to the pool and disappear,
    /// other specials are armed for comboDestroy instead of being removed, and type 201 and base
    /// blocks go to the base class.
    /// </summary>
    protected override void destroyBlock(Block b) {
        if (b == null || b.posGrid == null)
        {
            return;
        }
        if (b._type == (int)BlockType.ENEMY_DESTRUCTABE1)
        {
            (b as EnemyBlock).DecreaseDestructionLevel();
            b.isStacked = false;
            return;
        }
        BlockAppendage appendage = blocks.appendage;
        BlockLock lock_ = appendage.GetLocker(b);
        // When Hit returns true, the block stays on the board.
        if (lock_ != null && lock_.Hit(this))
        {
            return;
        }

        if (b.isSpecialBlock() && b._type != 201)
        {
            if (b.isHeal())
            {
                // Example: pets with GetRHP 100 and 50 give 150; with a tier multiple of 2 this
                // adds 300 to _healingPoint, which is spent after the combos end.
                float healing = 0;
                foreach (Pet pet in _playerPets)
                {
                    healing += pet.GetRHP();
                }
                if (b.isHeal1())
                    healing *= Config.blockHeal1Multiple;
                if (b.isHeal2())
                    healing *= Config.blockHeal2Multiple;
                if (b.isHeal3())
                    healing *= Config.blockHeal3Multiple;
                healing += _healingPoint;
                _healingPoint.Value = (Single)healing;
                base.destroyBlock(b);
            }
            else {
                // Armed specials stay on the board until comboDestroy fires them.
                b.isTriggerred = true;
                b.BoomReady(true);
                _triggerredSpecialBlocks.Add(b);
            }
        }
        else {
            base.destroyBlock(b);
        }
    }

    /// <summary>
    /// Fires every armed special once, gathers its targets into _stackBlock and schedules their
    /// destruction; returns false when nothing is armed or the game has ended, which ends the chain
    /// reaction. One call adds one combo however many specials fire.
    /// </summary>
    protected override bool comboDestroy() {
        _stackBlock.Clear();
        // Resetting the link type here leaves the board open for the next manual chain.
        if (_triggerredSpecialBlocks.Count == 0 || _gameEnd) {
            FindLinkingType();
            return false;
        }
        Int32 currentCombo = ++Mode.combo;
        this._combo.Add(1);
        Mode.comboHighest = Mathf.Max(Mode.comboHighest, Mode.combo);
        _combo.selfFadeout = skill_114 <= 0;
        // CheckBlocks sees this flag and skips hole touches for blast targets.
        isTriggerCombo = true;
        int move = MoveGetCount();
        for (int idx = 0; idx < _triggerredSpecialBlocks.Count; idx++) {
            Block block = _triggerredSpecialBlocks[idx];
            bool isLast = idx == _triggerredSpecialBlocks.Count - 1;
            List<Block> searched = new List<Block>();
            if (block._type == (int)BlockType.SPCIAL_LINE1)
            {
                HardCodeDestroyLine(block, isLast);
            }
            else if (block._type == (int)BlockType.SPCIAL_LINE2)
            {
                HardCodeDestroyLine(block, isLast);
            }
            else if (block._type == (int)BlockType.SPCIAL_LINE3)
            {
                // Hits the special's column and both neighbor columns, with a claw drawn down each
                // at row 2; findBlocksInLine skips blocks already marked, so shared cells are not
                // gathered twice.
                pushBlocksToStack(findBlocksInLine((int)block._posInBoard.x, false));
                pushBlocksToStack(findBlocksInLine((int)block._posInBoard.x - 1, false));
                pushBlocksToStack(findBlocksInLine((int)block._posInBoard.x + 1, false));
                StartCoroutine(lineDestroyEffect(block._posInBoard, 0, 5));
                StartCoroutine(lineDestroyEffect(new Vector2((Single)((int)block._posInBoard.x - 1), (Single)2), 0, 5));
                StartCoroutine(lineDestroyEffect(new Vector2((Single)((int)block._posInBoard.x + 1), (Single)2), 0, 5));
            }
            else if (block.isThunder())
            {
                // The mode picks the thunder targets; they join the chain now and the bolts are
                // drawn over the next frames.
                BattleMode_LinkGame linkGame = Mode as BattleMode_LinkGame;
                List<Block> additional = linkGame.DestroyThunder(block);
                StartCoroutine(thunderDestroyEffect(additional, block));
                addNonDuplicatedBlockListToList(_stackBlock, additional);
            }
            else if (block._type == (int)BlockType.SPCIAL_BOMB1)
            {
                // Bomb 1 takes every neighbor within one ring; bomb 3 below takes two rings.
                findAndAddBlocksInExpostionSize(block, 1);
                StartCoroutine(bombDestroyEffect(1, block));
            }
            else if (block._type == (int)BlockType.SPCIAL_BOMB2)
            {
                // Bomb 2 takes three full columns like the line special but uses the bomb effect
                // on each target.
                List<Block> bombedBlocks = new List<Block>();
                bombedBlocks.AddRange(findBlocksInLine((int)block._posInBoard.x, false).ToArray());
                bombedBlocks.AddRange(findBlocksInLine((int)block._posInBoard.x - 1, false).ToArray());
                bombedBlocks.AddRange(findBlocksInLine((int)block._posInBoard.x + 1, false).ToArray());
                pushBlocksToStack(bombedBlocks);
                StartCoroutine(xCrossDestroyEffect(bombedBlocks, block));
            }
            else if (block._type == (int)BlockType.SPCIAL_BOMB3)
            {
                findAndAddBlocksInExpostionSize(block, 2);
                StartCoroutine(bombDestroyEffect(3, block));
            }
            // Each fired special gets its own destruction coroutine; its slot is nulled so the
            // RemoveAll below can drop it.
            if (block != null)
            {
                StartCoroutine(destroyComobBlocks(block, isLast));
                _triggerredSpecialBlocks[idx] = null;
            }
        }
        // Removes the handled entries and leaves any special armed later to the next comboDestroy
        // call.
        _triggerredSpecialBlocks.RemoveAll(x => x == null);
        // Buff hooks get the running combo number and the combo flag, unlike the first link, which
        // passes 1.
        foreach (Pet _p in GetTeam())
        {
            foreach (Status_Buff _buff in _p.GetAllBuffs<Status_Buff>())
            {
                _buff.LetsDestroyBlocks(_stackBlock, currentCombo, true);
            }
        }
        foreach (BlockDestroyTrigger _trigger in GetAllBlockDestroyBuffs())
        {
            _trigger.LetsDestroyBlocks(_stackBlock, currentCombo, true);
        }
        // In normal battles mission flags latch once the combo reaches their thresholds.
        if (Mode is BattleMode_Normal)
        {
            Int32 newCombo = Mode.combo;
            MissionNormal normalMarker = modeNormal.missionMarker;
            normalMarker.mission7 |= newCombo >= 3;
            normalMarker.mission8 |= newCombo >= 5;
            normalMarker.mission9 |= newCombo >= 10;
            normalMarker.mission45 |= newCombo >= 6;
            normalMarker.mission46 |= newCombo >= 7;
            normalMarker.mission47 |= newCombo >= 8;
            normalMarker.mission48 |= newCombo >= 9;
        }
        // Filters the gathered targets through the locks before the destruction coroutines read
        // them.
        CheckBlocks();
        return true;
    }

    /// <summary>
    /// Gathers the blocks on fixed diagonals through the special's cell from per-cell tables: type
    /// 211 covers one diagonal and type 212 two crossing ones, each with a claw effect drawn
    /// between its end cells. Already armed blocks are left out, and duplicates in hits are dropped
    /// when pushed.
    /// </summary>
    void HardCodeDestroyLine(Block triggerredSpecialBlock, bool callRefill = true)
    {
        List<Block> hits = new List<Block>();
        System.Action<int, int> addhit = (_x, _y) =>
        {
            Block block = _tiles[_x, _y];
            if (block != null && !block.isTriggerred)
                hits.Add(block);
        };
        if (triggerredSpecialBlock._type == 211)
        {
            int x = (int)triggerredSpecialBlock._posInBoard.x;
            int y = (int)triggerredSpecialBlock._posInBoard.y;
            // Each listed diagonal runs across the board and changes row every two columns, e.g.
            // (0,0),(1,1),(2,1),(3,2), following the offset grid used by findCrossBlock.
            if (x == 0)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
                    addhit(0, 2); addhit(1, 2); addhit(2, 1); addhit(3, 1); addhit(4, 0); addhit(5, 0);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
            }
            else if (x == 1)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
            }
            else if (x == 2)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
                    addhit(2, 4); addhit(3, 4); addhit(4, 3); addhit(5, 3); addhit(6, 2);
                }
            }
            else if (x == 3)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
                    addhit(3, 0); addhit(4, 0); addhit(5, 1); addhit(6, 1);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
                    addhit(0, 2); addhit(1, 3); addhit(2, 3); addhit(3, 4); addhit(4, 4);
                }
            }
            else if (x == 4)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
                    addhit(0, 2); addhit(1, 2); addhit(2, 1); addhit(3, 1); addhit(4, 0); addhit(5, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
                    addhit(0, 2); addhit(1, 3); addhit(2, 3); addhit(3, 4); addhit(4, 4);
                }
            }
            else if (x == 5)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
                    addhit(0, 2); addhit(1, 2); addhit(2, 1); addhit(3, 1); addhit(4, 0); addhit(5, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                }
            }
            else if (x == 6)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                }
            }
        }
        if (triggerredSpecialBlock._type == 212)
        {
            int x = (int)triggerredSpecialBlock._posInBoard.x;
            int y = (int)triggerredSpecialBlock._posInBoard.y;
            // Each case lists the cells of both diagonals; a cell shared by the two is listed
            // twice but pushed once.
            if (x == 0)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    StartCoroutine(lineDestroyEffect(0, 0, 1, 0, 2));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                    addhit(0, 0); addhit(1, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    StartCoroutine(lineDestroyEffect(0, 1, 3, 0, 4));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                    addhit(0, 1); addhit(1, 1); addhit(2, 0); addhit(3, 0);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
                    StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
                    addhit(0, 2); addhit(1, 3); addhit(2, 3); addhit(3, 4); addhit(4, 4);
                    addhit(0, 2); addhit(1, 2); addhit(2, 1); addhit(3, 1); addhit(4, 0); addhit(5, 0);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 3, 2, 4, 3));
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(0, 3); addhit(1, 4); addhit(2, 4);
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
            }
            else if (x == 1)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    StartCoroutine(lineDestroyEffect(0, 0, 1, 0, 2));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                    addhit(0, 0); addhit(1, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    StartCoroutine(lineDestroyEffect(0, 1, 3, 0, 4));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                    addhit(0, 1); addhit(1, 1); addhit(2, 0); addhit(3, 0);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                    addhit(0, 2); addhit(1, 2); addhit(2, 1); addhit(3, 1); addhit(4, 0); addhit(5, 0);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(0, 2); addhit(1, 3); addhit(2, 3); addhit(3, 4); addhit(4, 4);
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 3, 2, 4, 3));
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 3); addhit(1, 4); addhit(2, 4);
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
            }
            else if (x == 2)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    StartCoroutine(lineDestroyEffect(0, 1, 3, 0, 4));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                    addhit(0, 1); addhit(1, 1); addhit(2, 0); addhit(3, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                    addhit(0, 2); addhit(1, 2); addhit(2, 1); addhit(3, 1); addhit(4, 0); addhit(5, 0);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 2); addhit(1, 3); addhit(2, 3); addhit(3, 4); addhit(4, 4);
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 3, 2, 4, 3));
                    StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
                    addhit(0, 3); addhit(1, 4); addhit(2, 4);
                    addhit(2, 4); addhit(3, 4); addhit(4, 3); addhit(5, 3); addhit(6, 2);
                }
            }
            else if (x == 3)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
                    StartCoroutine(lineDestroyEffect(0, 1, 3, 0, 4));
                    addhit(3, 0); addhit(4, 0); addhit(5, 1); addhit(6, 1);
                    addhit(0, 1); addhit(1, 1); addhit(2, 0); addhit(3, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                    addhit(0, 2); addhit(1, 2); addhit(2, 1); addhit(3, 1); addhit(4, 0); addhit(5, 0);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
                    StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
                    addhit(0, 2); addhit(1, 3); addhit(2, 3); addhit(3, 4); addhit(4, 4);
                    addhit(2, 4); addhit(3, 4); addhit(4, 3); addhit(5, 3); addhit(6, 2);
                }
            }
            else if (x == 4)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
                    StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
                    addhit(3, 0); addhit(4, 0); addhit(5, 1); addhit(6, 1);
                    addhit(0, 2); addhit(1, 2); addhit(2, 1); addhit(3, 1); addhit(4, 0); addhit(5, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                    addhit(2, 4); addhit(3, 4); addhit(4, 3); addhit(5, 3); addhit(6, 2);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 2, 4, 4, 5));
                    StartCoroutine(lineDestroyEffect(4, 4, 6, 3, 3));
                    addhit(0, 2); addhit(1, 3); addhit(2, 3); addhit(3, 4); addhit(4, 4);
                    addhit(4, 4); addhit(5, 4); addhit(6, 3);
                }
            }
            else if (x == 5)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(5, 0, 6, 0, 2));
                    StartCoroutine(lineDestroyEffect(0, 2, 5, 0, 6));
                    addhit(5, 0); addhit(6, 0);
                    addhit(0, 2); addhit(1, 2); addhit(2, 1); addhit(3, 1); addhit(4, 0); addhit(5, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(3, 0); addhit(4, 0); addhit(5, 1); addhit(6, 1);
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                    addhit(2, 4); addhit(3, 4); addhit(4, 3); addhit(5, 3); addhit(6, 2);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    StartCoroutine(lineDestroyEffect(4, 4, 6, 3, 3));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                    addhit(4, 4); addhit(5, 4); addhit(6, 3);
                }
            }
            else if (x == 6)
            {
                if (y == 0)
                {
                    StartCoroutine(lineDestroyEffect(5, 0, 6, 0, 2));
                    StartCoroutine(lineDestroyEffect(0, 3, 6, 0, 7));
                    addhit(5, 0); addhit(6, 0);
                    addhit(0, 3); addhit(1, 3); addhit(2, 2); addhit(3, 2); addhit(4, 1); addhit(5, 1); addhit(6, 0);
                }
                else if (y == 1)
                {
                    StartCoroutine(lineDestroyEffect(3, 0, 6, 1, 4));
                    StartCoroutine(lineDestroyEffect(0, 4, 6, 1, 7));
                    addhit(3, 0); addhit(4, 0); addhit(5, 1); addhit(6, 1);
                    addhit(0, 4); addhit(1, 4); addhit(2, 3); addhit(3, 3); addhit(4, 2); addhit(5, 2); addhit(6, 1);
                }
                else if (y == 2)
                {
                    StartCoroutine(lineDestroyEffect(1, 0, 6, 2, 6));
                    StartCoroutine(lineDestroyEffect(2, 4, 6, 2, 5));
                    addhit(1, 0); addhit(2, 0); addhit(3, 1); addhit(4, 1); addhit(5, 2); addhit(6, 2);
                    addhit(2, 4); addhit(3, 4); addhit(4, 3); addhit(5, 3); addhit(6, 2);
                }
                else if (y == 3)
                {
                    StartCoroutine(lineDestroyEffect(0, 0, 6, 3, 7));
                    StartCoroutine(lineDestroyEffect(4, 4, 6, 3, 3));
                    addhit(0, 0); addhit(1, 1); addhit(2, 1); addhit(3, 2); addhit(4, 2); addhit(5, 3); addhit(6, 3);
                    addhit(4, 4); addhit(5, 4); addhit(6, 3);
                }
                else if (y == 4)
                {
                    StartCoroutine(lineDestroyEffect(0, 1, 6, 4, 7));
                    addhit(0, 1); addhit(1, 2); addhit(2, 2); addhit(3, 3); addhit(4, 3); addhit(5, 4); addhit(6, 4);
                }
            }
        }
        pushBlocksToStack(hits);
    }

    /// <summary>
    /// Returns the unarmed, not yet stacked blocks of one row (ori true, 7 cells) or one column (5
    /// cells), marking each as stacked. An out-of-range line returns an empty list, so callers may
    /// pass x − 1 or x + 1 at the edges.
    /// </summary>
    List<Block> findBlocksInLine(int line, bool ori) {
        // true和Y相同
        List<Block> retBlocks = new List<Block>();
        if (ori) {
            if (line >= 0 && line < 5) {
                for (int i = 0; i < 7; i++) {
                    Block b = _tiles[i, line];
                    // isStacked keeps overlapping sweeps, such as neighboring columns, from
                    // returning the same block twice.
                    if (b != null && !b.isTriggerred && !b.isStacked) {
                        b.isStacked = true;
                        retBlocks.Add(b);
                    }
                }
            }
        }
        else {
            if (line >= 0 && line < 7) {
                for (int i = 0; i < 5; i++) {
                    Block b = _tiles[line, i];
                    if (b && !b.isTriggerred && !b.isStacked) {
                        b.isStacked = true;
                        retBlocks.Add(b);
                    }
                }
            }
        }
        return retBlocks;
    }

    /// <summary>
    /// Walks all four diagonals from the special to the board edge through findCrossBlock, leaving
    /// out armed blocks.
    /// </summary>
    List<Block> findBlocksInXCross(Block speicalBlock)
    {
        List<Block> blocks = new List<Block>();
        Block block = speicalBlock;
        // right down
        while ((block = findCrossBlock(block, 1)) != null)
        {
            if(!block.isTriggerred)
                blocks.Add(block);
        }
        // right up
        block = speicalBlock;
        while ((block = findCrossBlock(block, 2)) != null)
        {
            if (!block.isTriggerred)
                blocks.Add(block);
        }
        // left down
        block = speicalBlock;
        while ((block = findCrossBlock(block, 3)) != null)
        {
            if (!block.isTriggerred)
                blocks.Add(block);
        }
        // left up
        block = speicalBlock;
        while ((block = findCrossBlock(block, 4)) != null)
        {
            if (!block.isTriggerred)
                blocks.Add(block);
        }
        return blocks;
    }

    /// <summary>
    /// Picks thunder targets: first one special within range that is not a heal block, then basic
    /// blocks until count is reached. The basic picks come from a pre-generated table and are
    /// seeded by the special's cell and the move total, so the same board and move give the same
    /// picks.
    /// </summary>
    public List<Block> findBlocksByThunderDestroy(Block triggerredBlock, int count)
    {
        List<Block> result = new List<Block>();
        // Type 241 searches a range of 2; every other type searches 3.
        int thunderID = triggerredBlock._type == 241 ? 2 : 3;
        List<Block> rainbowBlocks = new List<Block>(findSpecialBlocksInExpostionSize(triggerredBlock, thunderID, BlockItemGroup.SBG_HEAL));

        // The range search may also return the thunder block itself, so a special is taken only
        // when more than one is found, and never the trigger or an armed block.
        if (rainbowBlocks.Count > 1)
        {
            foreach (Block block1 in rainbowBlocks)
            {
                if (block1 != triggerredBlock && !block1.isTriggerred)
                {
                    result.Add(block1);
                    break;
                }
            }
        }

        List<Block> normalBlocks = new List<Block>(blocks.GetBasic(7 * 5, false));
        // Example: a block at x 2, y 3 with moveTotal 10 gives seed 2 × 7 + 3 + 10 = 27.
        int seed = triggerredBlock.x * 7 + triggerredBlock.y + (int)Mode.moveTotal;
        _arcR.CheckKey(RandomTable.RT_KEY_STORM);
        int[] RT = _arcR.preRand[RandomTable.RT_KEY_STORM];
        while (result.Count < count && normalBlocks.Count > 0)
        {
            // The seed is wrapped before each lookup, and each pick is removed from the list so no
            // block is chosen twice.
            seed %= 2048;
            int nextIndex = RT[seed++] % normalBlocks.Count;
            result.Add(normalBlocks[nextIndex]);
            normalBlocks.RemoveAt(nextIndex);
        }
        return result;
    }

    /// <summary>
    /// Collects special blocks within size rings around the center, skipping exclusiveGroup. The
    /// six neighbors are left, right, up, down and two diagonals whose row is y + 1 on even columns
    /// and y − 1 on odd ones; for center (2, 1) the diagonals are (3, 2) and (1, 2). The recursive
    /// calls pass no group, so the filter applies to the first ring only.
    /// </summary>
    List<Block> findSpecialBlocksInExpostionSize(Block centerBlock, int size, BlockItemGroup exclusiveGroup = BlockItemGroup.SBG_UNKNOWN) {
        Vector2 posInBoard = centerBlock._posInBoard;
        List<Block> blocks = new List<Block>();
        List<Block> retBlocks = new List<Block>();
        if (size >= 1) {
            if (posInBoard.x + 1 < 7) {
                Block found = _tiles[(int)posInBoard.x + 1, (int)posInBoard.y];
                if (found != null) {
                    blocks.Add(found);
                    if (found.isSpecialBlock())
                    {
                        if(exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || found._specialBlockGroup != exclusiveGroup)
                            retBlocks.AddUnqiue(found);
                    }
                }
            }

            if (posInBoard.y + 1 < 5) {
                Block found = _tiles[(int)posInBoard.x, (int)posInBoard.y + 1];
                if (found != null) {
                    blocks.Add(found);
                    if (found.isSpecialBlock())
                    {
                        if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || found._specialBlockGroup != exclusiveGroup)
                            retBlocks.AddUnqiue(found);
                    }
                }
            }

            if (posInBoard.x - 1 >= 0) {
                Block found = _tiles[(int)posInBoard.x - 1, (int)posInBoard.y];
                if (found != null) {
                    blocks.Add(found);
                    if (found.isSpecialBlock())
                    {
                        if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || found._specialBlockGroup != exclusiveGroup)
                            retBlocks.AddUnqiue(found);
                    }
                }
            }

            if (posInBoard.y - 1 >= 0) {
                Block found = _tiles[(int)posInBoard.x, (int)posInBoard.y - 1];
                if (found != null) {
                    blocks.Add(found);
                    if (found.isSpecialBlock())
                    {
                        if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || found._specialBlockGroup != exclusiveGroup)
                            retBlocks.AddUnqiue(found);
                    }
                }
            }

            // The diagonal row depends on column parity, matching the offset layout.
            int y = 0;
            if (posInBoard.x % 2 == 0) {
                y = (int)posInBoard.y + 1;
            }
            else {
                y = (int)posInBoard.y - 1;
            }

            if (y >= 0 && y < 5) {
                if (posInBoard.x + 1 < 7) {
                    Block found = _tiles[(int)posInBoard.x + 1, y];
                    if (found != null) {
                        blocks.Add(found);
                        if (found.isSpecialBlock())
                        {
                            if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || found._specialBlockGroup != exclusiveGroup)
                                retBlocks.AddUnqiue(found);
                        }
                    }
                }

                if (posInBoard.x - 1 >= 0) {
                    Block found = _tiles[(int)posInBoard.x - 1, y];
                    if (found != null) {
                        blocks.Add(found);
                        if (found.isSpecialBlock())
                        {
                            if (exclusiveGroup == BlockItemGroup.SBG_UNKNOWN || found._specialBlockGroup != exclusiveGroup)
                                retBlocks.AddUnqiue(found);
                        }
                    }
                }
            }

            // Each neighbor recurses with one ring less; AddUnqiue removes repeats, including the
            // center found again from its neighbors.
            foreach (Block block in blocks) {
                retBlocks.AddUnqiue(findSpecialBlocksInExpostionSize(block, size - 1));
            }
        }

        return retBlocks;
    }

    /// <summary>
    /// Adds every block within size rings of the special straight into _stackBlock, using the same
    /// six-neighbor pattern as the search above; e.g. size 2 covers the neighbors and their
    /// neighbors.
    /// </summary>
    void findAndAddBlocksInExpostionSize(Block speicalBlock, int size) {
        Vector2 posInBoard = speicalBlock._posInBoard;
        List<Block> blocks = new List<Block>();
        if (size >= 1) {
            if (posInBoard.x + 1 < 7) {
                Block found = _tiles[(int)posInBoard.x + 1, (int)posInBoard.y];
                blocks.Add(found);
                addNonDuplicatedBlockToList(ref _stackBlock, found);
            }

            if (posInBoard.y + 1 < 5) {
                Block found = _tiles[(int)posInBoard.x, (int)posInBoard.y + 1];
                blocks.Add(found);
                addNonDuplicatedBlockToList(ref _stackBlock, found);
            }

            if (posInBoard.x - 1 >= 0) {
                Block found = _tiles[(int)posInBoard.x - 1, (int)posInBoard.y];
                blocks.Add(found);
                addNonDuplicatedBlockToList(ref _stackBlock, found);
            }

            if (posInBoard.y - 1 >= 0) {
                Block found = _tiles[(int)posInBoard.x, (int)posInBoard.y - 1];
                blocks.Add(found);
                addNonDuplicatedBlockToList(ref _stackBlock, found);
            }

            int y = 0;
            if (posInBoard.x % 2 == 0) {
                y = (int)posInBoard.y + 1;
            }
            else {
                y = (int)posInBoard.y - 1;
            }

            if (y >= 0 && y < 5) {
                if (posInBoard.x + 1 < 7) {
                    Block found = _tiles[(int)posInBoard.x + 1, y];
                    blocks.Add(found);
                    addNonDuplicatedBlockToList(ref _stackBlock, found);
                }

                if (posInBoard.x - 1 >= 0) {
                    Block found = _tiles[(int)posInBoard.x - 1, y];
                    blocks.Add(found);
                    addNonDuplicatedBlockToList(ref _stackBlock, found);
                }
            }

            // Recursion stops at size 0.
            foreach (Block block in blocks) {
                findAndAddBlocksInExpostionSize(block, size - 1);
            }
        }
    }

    /// <summary>
    /// Adds each item through addNonDuplicatedBlockToList, so blocks already in the chain or armed
    /// are skipped.
    /// </summary>
    void addNonDuplicatedBlockListToList(List<Block> list, List<Block> itemlist) {
        foreach (Block item in itemlist) {
            addNonDuplicatedBlockToList(ref list, item);
        }
    }

    /// <summary>
    /// Returns false only when the item was added. An item already in _stackBlock is skipped
    /// whatever list is given, as are null and armed blocks.
    /// </summary>
    bool addNonDuplicatedBlockToList(ref List<Block> list, Block item) {

        if(_stackBlock.Contains(item))
        {
            return true;
        }

        if (item != null && !item.isTriggerred && !list.Contains(item)) {
            list.Add(item);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Destroys one fired special and the gathered chain after short waits, so the blast effects
    /// play first. The chain is refiltered and made the only lit set before removal, and then
    /// cleared.
    /// </summary>
    IEnumerator destroyComobBlocks(Block triggerredSpecialBlock, bool callRefill = true) {
        if (triggerredSpecialBlock != null) {
            int combo = (int)Mode.combo;
            // The combo display appears from the second combo on if it is not already shown.
            if (combo >= 2 && !_combo.gameObject.activeSelf)
            {
                _combo.Show(combo);
            }
            yield return new WaitForSeconds(.1f);
            CheckBlocks();
            selectedBlockMode = BlockAvailableMode.StackedOnly;
            displayAvailableBlocks();
            triggerredSpecialBlock.setEnabled(true);
            yield return new WaitForSeconds(.15f);
            // The base destroyBlock is used because the override would arm this special again
            // instead of removing it.
            base.destroyBlock(triggerredSpecialBlock);
            destroyBlocks(_stackBlock, triggerredSpecialBlock, callRefill);
            _stackBlock.Clear();
        }
    }

    /// <summary>
    /// New effects are parked under the inactive storage object, so they stay hidden until popped.
    /// </summary>
    GameObject CreatelineDestroyEffect() {
        GameObject scratching = UnityEngine.Object.Instantiate(_lineDestroyEffectPrefab);
        scratching.transform.parent = storageEffect;
        return scratching;
    }

    /// <summary>
    /// Plays one claw effect along a column or a 62° diagonal at a cell. The wait lets the effect
    /// start one step after the hits are gathered, and columns outside the board or a negative
    /// tileCount skip it.
    /// </summary>
    IEnumerator lineDestroyEffect(Vector2 posOnBoard, int roationMode = 0, int tileCount = -1) {
        yield return new WaitForSeconds(0.01f);
        if (posOnBoard.x >= 0 && posOnBoard.x < _tiles.GetLength(0) && tileCount > -1)
        {
            _fShakeRange = 18;
            GameObject scratching = null;
            if (poolLineEffs.Count > 0)
            {
                scratching = poolLineEffs.Pop();
            }
            else
            {
                scratching = CreatelineDestroyEffect();
            }
            scratching.transform.parent = _panel.transform;
            // Mode 0 centers a vertical claw on row 2, the middle of the five rows; modes 1 and 2
            // tilt it by +62° and −62° at the given cell.
            if (roationMode == 0)
            {
                scratching.transform.localPosition = blocks.GetPosition(Mathf.FloorToInt(posOnBoard.x), 2);
                scratching.transform.localEulerAngles = new Vector3(0, 0, 0);
            }
            else if (roationMode == 1)
            {
                scratching.transform.localPosition = blocks.GetPosition(Mathf.FloorToInt(posOnBoard.x), Mathf.FloorToInt(posOnBoard.y));
                scratching.transform.localEulerAngles = new Vector3(0, 0, 62);
            }
            else if (roationMode == 2)
            {
                scratching.transform.localPosition = blocks.GetPosition(Mathf.FloorToInt(posOnBoard.x), Mathf.FloorToInt(posOnBoard.y));
                scratching.transform.localEulerAngles = new Vector3(0, 0, -62);
            }
            scratching.transform.localScale = Vector3.one;

            SkeletonAnimation skeletonAnimation = scratching.GetComponentInChildren<SkeletonAnimation>();
            if (skeletonAnimation != null) {

                skeletonAnimation.state.TimeScale = 1f;
                // Longer lines use longer clips; e.g. tileCount 5 gives "Claw6", and the clip
                // number never drops below 2.
                skeletonAnimation.AnimationName = "Claw" + Math.Max(2, tileCount + 1);
                // The recycle coroutine runs on the effect's own skeleton and returns it to the
                // pool after one second.
                skeletonAnimation.StartCoroutine(RecycleLineEffect(scratching));
            }
            AudioSource SE = scratching.GetComponentInChildren<AudioSource>();
            if (SE != null)
            {
                SE.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
            }
            SoundManger.PlaySound(SoundManger.SoundEffectType.battle_rune_line);
        }
    }

    /// <summary>
    /// Plays a claw between two cells, placed at their midpoint at z −10. The tilt follows the
    /// direction of the rows: down to the right gives −62°, up to the right +62°; on a single row
    /// only sx 0 or 5 sets a tilt, and any other start keeps the current rotation.
    /// </summary>
    IEnumerator lineDestroyEffect(int sx, int sy, int ex, int ey, int tileCount = -1) {
        yield return new WaitForSeconds(0.01f);
        _fShakeRange = 18;
        GameObject scratching = null;
        if (poolLineEffs.Count > 0)
        {
            scratching = poolLineEffs.Pop();
        }
        else
        {
            scratching = CreatelineDestroyEffect();
        }
        scratching.transform.parent = _panel.transform;
        if (sy > ey)
        {
            scratching.transform.localEulerAngles = new Vector3(0, 0, -62);
        }
        else if (sy == ey)
        {
            if (sx == 0)
            {
                scratching.transform.localEulerAngles = new Vector3(0, 0, -62);
            }
            else if (sx == 5)
            {
                scratching.transform.localEulerAngles = new Vector3(0, 0, 62);
            }
        }
        else
        {
            scratching.transform.localEulerAngles = new Vector3(0, 0, 62);
        }
        Vector3 startPos = blocks.GetPosition(sx, sy);
        Vector3 endPos = blocks.GetPosition(ex, ey);
        // Example: from (0,0) to (6,3) the claw sits halfway between those two cell positions and
        // plays "Claw7" when tileCount is 7.
        Vector3 mixPos = Vector3.Lerp(startPos, endPos, .5f);
        mixPos.z = -10;
        scratching.transform.localPosition = mixPos;
        scratching.transform.localScale = Vector3.one;

        SkeletonAnimation skeletonAnimation = scratching.GetComponentInChildren<SkeletonAnimation>();
        if (skeletonAnimation != null)
        {

            skeletonAnimation.state.TimeScale = 1f;
            skeletonAnimation.AnimationName = "Claw" + tileCount;
            skeletonAnimation.StartCoroutine(RecycleLineEffect(scratching));
        }
        AudioSource SE = scratching.GetComponentInChildren<AudioSource>();
        if (SE != null && SE.clip != null)
        {
            SE.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        }
        SoundManger.PlaySound(SoundManger.SoundEffectType.battle_rune_line);
    }

    /// <summary>
    /// Returns the effect to storage and the pool after delay; a later lineDestroyEffect may pop it
    /// again.
    /// </summary>
    IEnumerator RecycleLineEffect(GameObject scratching, float delay = 1f) {
        yield return new WaitForSeconds(delay);
        scratching.transform.parent = storageEffect;
        poolLineEffs.Push(scratching);
    }

    /// <summary>
    /// Plays a level-2 bomb effect on every target and one more on the special itself, which must
    /// not be null. Target effects are destroyed after 3 seconds; the special's effect is destroyed
    /// when its animation ends.
    /// </summary>
    IEnumerator xCrossDestroyEffect(List<Block> blocks, Block triggerredSpecialBlock = null) {
        yield return new WaitForSeconds(0.15f);
        _fShakeRange = 20;
        // Each target's animation goes on its own track, starting at 2 and counting up.
        int count = 2;
        foreach (Block block in blocks) {
            {
                GameObject obj = UnityEngine.Object.Instantiate(_bombDestroyEffectPrefab_lv2);
                obj.transform.parent = _panel.transform;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = new Vector3(block.transform.localPosition.x, block.transform.localPosition.y, -1000);
                SkeletonAnimation skeletonAnimation = obj.GetComponentInChildren<SkeletonAnimation>();
                if (skeletonAnimation)
                {
                    skeletonAnimation.state.SetAnimation(count, "Play", false);
                }
                AudioSource SE = obj.GetComponentInChildren<AudioSource>();
                if (SE != null)
                {
                    SE.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
                }
                UnityEngine.Object.Destroy(obj, 3f);
            }
            count++;
        }
        {
            GameObject obj = UnityEngine.Object.Instantiate(_bombDestroyEffectPrefab_lv2);
            obj.transform.parent = _panel.transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = new Vector3(triggerredSpecialBlock.transform.localPosition.x, triggerredSpecialBlock.transform.localPosition.y, -1000);
            SkeletonAnimation skeletonAnimation = obj.GetComponentInChildren<SkeletonAnimation>();
            if (skeletonAnimation)
            {
                skeletonAnimation.state.SetAnimation(2, "Play", false);
                // The special's effect removes itself when its track ends, not on a timer.
                skeletonAnimation.state.End += delegate (Spine.AnimationState state, int trackIndex) {
                    UnityEngine.Object.Destroy(obj);
                };
            }
            AudioSource SE = obj.GetComponentInChildren<AudioSource>();
            if (SE != null)
            {
                SE.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
            }
            SoundManger.PlaySound(SoundManger.SoundEffectType.battle_rune_line);
        }
    }

    /// <summary>
    /// Plays the bomb effect at the special, using the level-3 prefab for level 3 and the normal
    /// one otherwise; the special must not be null.
    /// </summary>
    IEnumerator bombDestroyEffect(int level, Block triggerredSpecialBlock = null) {
        yield return new WaitForSeconds(0.05f);
        _fShakeRange = 20;
        // Level 1 and every other level except 3 share the normal bomb prefab.
        GameObject obj = UnityEngine.Object.Instantiate(level == 3 ? _bombDestroyEffectPrefab_lv3 : _bombDestroyEffectPrefab);
        obj.transform.parent = _panel.transform;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = new Vector3(triggerredSpecialBlock.transform.localPosition.x, triggerredSpecialBlock.transform.localPosition.y, -20f);
        AudioSource SE = obj.GetComponentInChildren<AudioSource>();
        if (SE != null)
        {
            SE.volume = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
        }
        SoundManger.PlaySound(SoundManger.SoundEffectType.battle_rune_bomb);
    }

    /// <summary>
    /// Draws one lightning bolt from the thunder special to each target, with a random delay of
    /// 0.01 to 0.3 seconds between bolts, then refilters the chain.
    /// </summary>
    IEnumerator thunderDestroyEffect(List<Block> randomedBlocks, Block triggerredSpecialBlock = null) {
        yield return new WaitForEndOfFrame();
        // The targets were already added in comboDestroy; this repeat adds only those since
        // dropped, and blocks still in the chain are skipped.
        addNonDuplicatedBlockListToList(_stackBlock, randomedBlocks);
        for (int i = 0; i < randomedBlocks.Count; i++) {            LightningBoltScript c = UnityEngine.Object.Instantiate(lightningBoltPrefab);
            c.gameObject.transform.parent = _panel.transform;
            c.gameObject.transform.localScale = new Vector3(1f 
                                                            , 1f, 1f);
            c.StartPosition = triggerredSpecialBlock.transform.position;

            // A random fraction along the way places the bolt's middle point, so each bolt bends
            // differently.
            float ramdDist = UnityEngine.Random.Range(0.1f, 0.9f);

            // mx lies between the two x positions at the chosen fraction; my steps down from the
            // higher y by the same fraction, plus up to 2 units of random jitter.
            float mx = Mathf.Min(c.transform.position.x, randomedBlocks[i].transform.position.x)
                + Mathf.Abs(c.transform.position.x - randomedBlocks[i].transform.position.x)
                * ramdDist;
            float my = Mathf.Max(c.transform.position.y, randomedBlocks[i].transform.position.y)
                - Mathf.Abs(c.transform.position.y - randomedBlocks[i].transform.position.y)
                * ramdDist
                + UnityEngine.Random.Range(-2f, 2f); ;

            float mz = randomedBlocks[i].transform.position.z;

            c.MiddlePointTransform.position = new Vector3(mx, my, mz);


            c.EndObject = randomedBlocks[i].gameObject;
            c.gameObject.SetActive(true);
            c.Secs = 0;
            // Bolts are staggered so they appear one after another rather than all at once.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.3f));
        }
        // Filtering at the end keeps locks in charge of blocks the bolts reached.
        CheckBlocks();
    }

    /// <summary>
    /// Once blocks finish dropping, the combo check runs, except during entry, where only the last
    /// dropped block is forgotten.
    /// </summary>
    protected override void onBlockDropDownFinished() {
        base.onBlockDropDownFinished();
        if (_gameState == GameState.GAME_ENTRY) {
            _lastDropDownBlock = null;
        }
        else {
            StartCoroutine(checkComboDestroyAfterDelay());
        }
        lastDropFinish = Time.time;
    }

    /// <summary>
    /// Waits out the combo period, then fires armed specials; when none remain, it ends the move.
    /// Ending a move adds the healing pool, runs the finish hooks, folds the block counters, uses a
    /// move and lets the mode decide what follows. A true comboDestroy instead restarts the attack
    /// particle flow for another round.
    /// </summary>
    protected IEnumerator checkComboDestroyAfterDelay() {
        yield return null;
        {
            // Example: with comboPeriod 1.0 and a refill 0.4 seconds ago, v is 0.6 seconds still
            // to wait.
            float v = Config.Data.comboPeriod - (Time.time - this.refillTime);
            // The && binds tighter than ||, so the wait is skipped in single play without the
            // normal-speed setting, or when nothing is left to wait.
            if (!IsCoopBattle && !Config.Notification_AUTO_NORMAL_SPEED || v.CompareTo(0) <= 0)
            {
            }
            else
            {
                yield return new WaitForSeconds(v);
            }
        }
        yield return new WaitForSeconds(0.1f);
        // Combo processing holds while the game is paused.
        while (_gameState == GameState.GAME_PAUSED)
            yield return null;
        if (!comboDestroy()) {
            // Queued specials are placed on the board first, and the move ends later.
            if (_specialBlockToPush.Count > 0) {
                fillSpecialItems(_specialBlockToPush);
                StartCoroutine(OnAttackParticleArrived());
            }
            else
            {
                // Marks the drop as finished, which lets updateTouchBoard accept input again after
                // the refill grace period.
                _onFinishedBlocksDropDown = true;
                Mode.comboInRound.Add(Mode.combo);
                if (_gameState == GameState.GAME_PLAYING || _gameState == GameState.GAME_DESTROYING_BLOCK)
                {
                    if (!_gameEnd)
                    {
                        // Pooled healing grows with the combo: e.g. 300 points, combo 3 and a
                        // comboHealMultiple of 0.1 give 300 × 1.2 = 360.
                        float healing = (Single)this._healingPoint;
                        if (healing.CompareTo(0) > 0)
                        {
                            Int32 combo = Mode.combo;
                            if (combo > 1)
                            {
                                healing *= (1.0f + (combo - 1) * Config.comboHealMultiple);
                            }
                            healOnPlayer(healing);
                            WillDeadThisRound();
                        }
                        // The pool is emptied even when the game has ended during the combos.
                        this._healingPoint.Value = 0;
                    }
                    yield return new WaitForSeconds(0.1f);
					foreach (Pet _p in GetTeam(true, true, true))
                    {
                        foreach (Status_Buff _buff in _p.GetAllBuffs<Status_Buff>(true, true, false))
                        {
                            _buff.DestroyBlocksFinished();
                        }
                    }
                    foreach (BlockDestroyTrigger _trigger in this.blockDestroyPassive)
                    {
                        _trigger.DestroyBlocksFinished();
                    }
                    foreach (BlockDestroyTrigger _trigger in this.blockDestroyActives)
                    {
                        _trigger.DestroyBlocksFinished();
                    }
                    // This move's block counts are added to the round, wave and battle totals.
                    if (_enemyPets.Count > 0)
                    {
                        int move = MoveGetCount();
                        BlockCounter thisMove = (Mode as BattleMode_LinkGame).blocksThisMove;
                        BlockCounter thisRound = (Mode as BattleMode_LinkGame).blocksThisRound;
                        BlockCounter thisWave = (Mode as BattleMode_LinkGame).blocksThisWave;
                        BlockCounter thisBattle = (Mode as BattleMode_LinkGame).blocksThisBattle;
                        thisRound.Add(thisMove);
                        thisWave.Add(thisMove);
                        thisBattle.Add(thisMove);
                        Coop_ResetTimer();
                    }
                    // A move is used only after the whole combo chain has resolved.
                    MoveUsed();
                    // When the mode accepts the end of the destruction, enemy blocks act; in coop
                    // the partner is told, and destroyWaiting is cleared so the next destroy can
                    // be sent.
                    if (!Mode.AfterBlocksDestroy())
                    {
                        _lastDropDownBlock = null;
                    }
                    else
                    {
                        checkEnemyBlocks();
                        if (IsCoopBattle)
                        {
                            Coop_DestroyFinish();
                            destroyWaiting = false;
                        }
                        if (!IsCoopBattle || MoveGetRemain() <= 0)
                        {
                            this.showMoveCountDownAnimation(delegate {
                            });
                        }
                    }
                }
            }
        }
        else {
            _onFinishedBlocksDropDown = false;
            StartCoroutine(OnAttackParticleArrived());
        }
        _lastDropDownBlock = null;
    }

    /// <summary>
    /// A hole means fewer or more than 35 blocks, before or after ReassignTiles, or an empty tile
    /// slot. PVP and running refills never report one.
    /// </summary>
    protected bool CheckExistHole() {
        if (!IsPVP && !refillingBlocks)
        {
            if (groupBlocks.transform.childCount != 35)
            {
                return true;
            }
            // Reassigning may fix a tile map that is out of step with the children, so the count
            // is checked again.
            ReassignTiles();
            if (groupBlocks.transform.childCount != 35)
            {
                return true;
            }
            for (int r = 0; r < 5; r++)
            {
                for (int c = 0; c < 7; c++)
                {
                    if (_tiles[c, r] == null)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Starts one dead-board check if none runs and the last one found a move; the time is stamped
    /// even when nothing starts.
    /// </summary>
    protected override void CheckNoMoreMove(bool force = false) {
        if (!IsPVP && !noMoreMove && _gameState == GameState.GAME_PLAYING && coCheckAnyMove == null)
        {
            coCheckAnyMove = StartCoroutine(CheckAnyMove(force));
        }
        lastCheckNoMore = Time.time;
    }

    /// <summary>
    /// After a short wait, looks for a valid link when the board is playing, ready and changed (or
    /// force is set). With none found it runs NoMoreMove and checks again; the handle is cleared
    /// only after the nested checks end.
    /// </summary>
    public IEnumerator CheckAnyMove(bool force = false)
    {
        yield return new WaitForSeconds(0.1f);
        if (_gameState != GameState.GAME_PLAYING)
        {

        }
        else if (!blocks.IsReady())
        {

        }
        else if (!force && !blocks.AnyChange())
        {

        }
        else
        {
            // The blocks are grouped before Think, which plans on the grouped board.
            blocks.Grouping();
            yield return StartCoroutine(AutoThinkAgain());
            // A null best plan means no link of three or more exists.
            noMoreMove = autoPlay.best == null;
            if (!noMoreMove)
            {

            }
            else
            {
                yield return StartCoroutine(NoMoreMove());
                noMoreMove = false;
                // The recheck runs without force, so it only proceeds when the reload or bonus
                // blocks changed the board.
                yield return StartCoroutine(CheckAnyMove());
            }
        }
        coCheckAnyMove = null;
    }

    /// <summary>
    /// Handles a board with no moves. In coop with switchSingle it switches to single play;
    /// otherwise it shows a notice that closes itself after 3 seconds, then reloads the board or
    /// places bonus specials as configured.
    /// </summary>
    public IEnumerator NoMoreMove(bool switchSingle = false)
    {
        yield return null;
        if (_gameState != GameState.GAME_PLAYING)
        {

        }
        else if (this.IsCoopBattle && switchSingle)
        {
            SwitchToCoopSingle();
        }
        else
        {
            string title = string.Empty;
            string msg = string.Empty;
            // Localization failures are swallowed, and the English fallbacks below fill any empty
            // text.
            try
            {
                title = Localization.Get("notice");
                if (Config.Data.reloadBlocksIfNoMoreMove || Config.Data.bonusBlocksIfNoMoreMove <= 0)
                    msg = Localization.Get("noMoveReload");
                else
                    msg = Localization.Format("noMoveBonus", Config.Data.bonusBlocksIfNoMoreMove);
            }
            catch
            {
            }
            if (string.IsNullOrEmpty(title))
                title = "Notice";
            if (string.IsNullOrEmpty(msg))
                msg = "No More Move";
            showMsgBox = Utility.ShowAlertMessageBox(title, msg, string.Empty, null, NGUIText.Alignment.Center, 0);
            if (showMsgBox != null)
            {
                // The box is destroyed after 3 seconds, so the wait below does not depend on a
                // player tap.
                Destroy(showMsgBox.panel.gameObject, 3f);
            }
            //如沒戲時是否要自動重新佈陣
            while (showMsgBox != null)
                yield return null;
            // Reload wins whenever it is enabled; otherwise bonus specials are placed, and the
            // message above names their count when it is positive.
            if (Config.Data.reloadBlocksIfNoMoreMove)
            {
                yield return ReloadBlocksCoroutine();
            }
            else
            {
                generateBonusSpecialItems(Config.Data.bonusBlocksIfNoMoreMove);
            }
        }
    }

    /// <summary>
    /// Recycles every tile, removes all locks and holes, and refills the board from scratch.
    /// </summary>
    public override void ReloadBlocks() {
        base.ReloadBlocks();
        Block item;
        Block[,] t = _tiles;
        int w = t.GetLength(0);
        int h = t.GetLength(1);
        int i, j;
        for (i = 0; i < w; i++)
        {
            for (j = 0; j < h; j++)
            {
                item = t[i, j];
                if (item != null)
                {
                    RecycleBlock(item);
                }
            }
        }
        BlockAppendage appendage = blocks.appendage;
        foreach (KeyValuePair<int, BlockLock> kvp in appendage.dict)
        {
            if (kvp.Value != null)
            {
                kvp.Value.SelfDestroy();
            }
        }
        foreach (HoleAppend item2 in appendage.hole)
        {
            if (item2 != null)
            {
                item2.SelfDestroy();
            }
        }
        FillBlocks();
    }

    /// <summary>
    /// Recycles every tile and waits for the refill; locks and holes are kept, unlike in
    /// ReloadBlocks.
    /// </summary>
    public IEnumerator ReloadBlocksCoroutine()
    {
        Block item;
        Block[,] t = _tiles;
        int w = t.GetLength(0);
        int h = t.GetLength(1);
        int i, j;
        for (i = 0; i < w; i++)
        {
            for (j = 0; j < h; j++)
            {
                item = t[i, j];
                if (item != null)
                {
                    RecycleBlock(item);
                }
            }
        }
        yield return FillBlocksCoroutine(false);
    }

    /// <summary>
    /// The first round of a link battle begins with the mode's bonus specials on the board.
    /// </summary>
    protected internal override void StepFirstRound() {
        base.StepFirstRound();
        if (Mode is BattleMode_LinkGame) {
            generateBonusSpecialItems((Mode as BattleMode_LinkGame).StartBonusBlocks);
        }
    }

    /// <summary>
    /// Turns bonusCount random inner blocks into specials. Candidates are basic blocks in columns 1
    /// to 5 and rows 1 to 3 with no appendage. The random table is seeded from the destroy total,
    /// so the picks repeat for the same game history.
    /// </summary>
    protected virtual void generateBonusSpecialItems(int bonusCount = 2) {
        if (_tiles == null || _tiles.Length == 0)
        {
            return;
        }
        List<Block> blockList = new List<Block>();
        foreach (Block b in blocks.GetBasic(7 * 5, false))
        {
            // Edge cells are never chosen: x must be 1 to 5 and y 1 to 3.
            if (b.x > 0 && b.x < 6 && b.y > 0 && b.y < 4)
            {
                if (blocks.appendage.HasBlock(b))
                    continue;
                blockList.Add(b);
            }
        }
        if (blockList.Count > 0) {
            _arcR.CheckKey(RandomTable.RT_KEY_SWAPBLOCK);
            _arcR.map[RandomTable.RT_KEY_SWAPBLOCK] = (modeLinkGame.destroyRecord.total % 2048);
            for (int i = 0; i < bonusCount; i++)
            {
                // The index is wrapped to the candidate count, and each pick is removed so no
                // block is changed twice.
                int index = _arcR.Next(RandomTable.RT_KEY_SWAPBLOCK, (int)totalSpecial) % blockList.Count;
                Block b = blockList.At(index);
                if (b != null)
                {
                    blockList.Remove(b);
                    BlockType type = (BlockType)blockBalancer.NextSpecial();
                    replaceWithSpecialBlockType(type, b, true, 0);
                }
            }
        }
        _skillOnBoard = false;
    }

    /// <summary>
    /// Replaces one basic block with the given special; nothing happens when no basic block is
    /// available.
    /// </summary>
    internal virtual void generateBonusBlock(BlockType type) {
        Block b = blocks.GetBasic();
        if (b != null)
        {
            replaceWithSpecialBlockType(type, b, true, 0);
        }
    }

    /// <summary>
    /// Skips everything during setup and after the game ends. Outside PVP it leaves GAME_ATTACKING
    /// once the attack and any skill have finished, runs the hole and dead-board check every 3
    /// seconds of play, and then handles input.
    /// </summary>
    public override void Update() {
        if (isInitBattle)
        {
            return;
        }
        if (_gameEnd) {
            return;
        }
        base.Update();
        {
            if (!IsPVP)
            {
                // An attack is over once its coroutine is gone and no skill is playing; the board
                // then returns to play and is checked.
                if (_gameState == GameState.GAME_ATTACKING && coAttack == null && !playingSkill)
                {
                    changeGameState(GameState.GAME_PLAYING);
                    CheckProcess();
                    displayAvailableBlocks();
                }
                if (_gameState == GameState.GAME_PLAYING)
                {
                    if ((Time.time - lastCheckHole).CompareTo(3.0F) > 0)
                    {
                        CheckProcess();
                        displayAvailableBlocks();
                    }
                }
            }
            updateTouchBoard();
        }
    }

    /// <summary>
    /// Replaces any running dead-board check with the no-moves handling, where coop switches to
    /// single play; nothing happens during a refill.
    /// </summary>
    IEnumerator performNoMoreMove() {
        yield return null;
        if (refillingBlocks) {
            yield break;
        }
        if (coCheckAnyMove != null)
            StopCoroutine(coCheckAnyMove);
        // The handle is held for the whole run so other checks wait for it.
        yield return coCheckAnyMove = StartCoroutine(NoMoreMove(true));
        coCheckAnyMove = null;
    }

    /// <summary>
    /// A board with holes goes straight to the no-moves handling; a whole board gets a forced
    /// dead-board check. Both paths reset the hole timer and refresh the tiles.
    /// </summary>
    void CheckProcess() {
        if (CheckExistHole())
        {
            if (coCheckAnyMove != null)
            {
                StopCoroutine(coCheckAnyMove);
                coCheckAnyMove = null;
            }
            StartCoroutine(performNoMoreMove());
        }
        else
        {
            CheckNoMoreMove(true);
        }
        lastCheckHole = Time.time;
        displayAvailableBlocks();
    }

    /// <summary>
    /// Plans a coop bot turn. After the initial delay it polls every 0.1 seconds while input is
    /// blocked, and leaves the loop when the game ends, all enemies die, or an attack or
    /// destruction starts; it then thinks and hands the plan to BotAutoBlocks unless the socket is
    /// disconnected.
    /// </summary>
    protected IEnumerator BotAuto(float delay)
    {
        coopBotIsThinking = true;
        yield return new WaitForSeconds(delay);
        bool _delay0 = false;
        bool _delay1 = true;
        WaitForSeconds _waiter = new WaitForSeconds(.1f);
        while (true)
        {
            if (_gameEnd || isAllEnemyDead())
                break;
            if (_gameState == GameState.GAME_ATTACKING || _gameState == GameState.GAME_DESTROYING_BLOCK)
                break;
            _delay1 = true;
            // In coop, on a shared turn where this player also runs the bot, an open skill alert
            // or a shown strategy ball does not count as blocked.
            if (IsCoopBattle)
            {
                _delay0 = false;
                if (!_canPlay)
                {
                    if(coopIsMyTurn && coopIsBotTurn)
                    {
                        if (_skillAlert != null)
                        {
                            _delay1 = false;
                        }
                        else if (godball != null && godball.isShow)
                        {
                            _delay1 = false;
                        }
                    }
                }
            }

            if (_delay1)
                _delay0 = !_canPlay;

            _delay0 |= StoryPlayer.isShow;
            _delay0 |= IsPVPBattle;
            _delay0 |= _gameState == GameState.GAME_SWAP_BLOCK;
            _delay0 |= modeLinkGame != null && modeLinkGame.ShouldDisableBoardTouch();
            _delay0 |= IsCoopBattle && coopWaitSkill;
            _delay0 |= IsCoopBattle && destroyWaiting;
            // Each of these conditions postpones the bot until it clears.
            _delay0 |= refillingBlocks;
            if (_delay0)
            {
                yield return _waiter;
                continue;
            }

            break;
        }
        if(!IsSocketDisconnected)
            yield return StartCoroutine(AutoThinkAgain());
        if (!IsSocketDisconnected)
        {
            BotAutoBlocks(autoPlay.best);
        }
    }

    /// <summary>
    /// Replaces the chain with the planned blocks and filters it; the dots and lines are cleared
    /// rather than drawn. Subclasses may override it to destroy the chain.
    /// </summary>
    protected virtual void BotAutoBlocks(List<Block> blockList)
    {
        if (!IsSocketDisconnected)
        {
            _stackBlock.Clear();
            _stackBlock.AddRange(blockList);
            groupDots.Reset();
            groupConnects.Reset();
            CheckBlocks();
        }
    }
    /// <summary>
    /// Stops the bot planning coroutine and clears both thinking flags, so the host can cast in its
    /// place.
    /// </summary>
    protected virtual void BotStopThink()
    {
        if (this.coopBotThink != null)
            StopCoroutine(this.coopBotThink);
        this.coopBotIsThinking = false;
        this.isAutoCalculating = false;
    }

    /// <summary>
    /// Casts the skill of the pet at index who after delay seconds; an out-of-range index does
    /// nothing.
    /// </summary>
    IEnumerator BotSkill(int who,float delay)
    {
        Pet pet = null;
        if (who >= 0 && who < _playerPets.Count)
        {
            pet = _playerPets[who];
        }
        if (pet != null)
        {
            yield return new WaitForSeconds(delay);
            if (!IsSocketDisconnected)
            {
                SkillLaunch(pet);
                this.coopWaitSkill = true;
            }
        }
    }

    /// <summary>
    /// Returns false here; subclasses may decide coop skills.
    /// </summary>
    protected virtual Boolean Coop_SkillDecide(Pet pet)
    {
        return false;
    }

    /// <summary>
    /// A win jumps the wave past the last one and clears the waves and enemies before running the
    /// clear; a loss sets player HP to 0 and quits.
    /// </summary>
    void OnClick_Win(bool win) {
        if (win) {
            Mode.wave.Value = (int)Mode.waveTotal + 1;
            _waves.Clear();
            _enemyPets.Clear();
            StartCoroutine(GameClear(true));
        }
        else {
            currentMode.SetPlayerHP(0f);
            ManualQuit(currentMode.HasEaster);
        }
    }

    /// <summary>
    /// Uses up all remaining moves and deals five times each living enemy's max HP; debugKill is
    /// set only for the duration of this damage.
    /// </summary>
    public void OnClick_KillEnemy() {
        MoveUsed(MoveGetRemain());
        debugKill = true;
        foreach (Pet _p in _enemyPets)
        {
            if (_p != null && _p.IsAlive())
            {
                float dmg = _p.GetMaxHP() * 5;
                damageOnPet(null, _p, dmg);
                damageOnPetFromOthers((Int32)dmg, _p, "外星死光");
            }
        }
        debugKill = false;
    }

    /// <summary>
    /// Ends the turn at once: the chain is dropped, remaining moves set to 0, and the destroy path
    /// runs with an empty chain. It is refused during refills, boss entries, when skipping is not
    /// allowed, or with auto on.
    /// </summary>
    public void OnClick_EndRound() {
        if (Utility.IsLoading)
        {
            return;
        }
        if (StoryPlayer.isShow)
            return;
        if (_gameState == GameState.GAME_PLAYING && coRefillBlocks == null && !isBossEntry && couldskip && !hasAutoBattleFlag)
        {
            PopAll(false);
            MoveSetRemain(0);
            DestroySelectedBlocks();
            displayAvailableBlocks();
        }
    }

    /// <summary>
    /// Keeps a second skip dialog from opening while one is already asking; cancelling clears it.
    /// </summary>
    private Boolean isSkipTurtorial = false;

    /// <summary>
    /// Only offered in play, pause or skill selection, and only in a tutorial battle.
    /// </summary>
    public void SkipTutorial()
    {
        switch (_gameState)
        {
            case GameState.GAME_PLAYING:
            case GameState.GAME_PAUSED:
            case GameState.GAME_SELECTING_SKILL:
                if (modeTutorialGuide != null && !isSkipTurtorial)
                {
                    isSkipTurtorial = true;
                    Utility.ShowConfirmDialog(Localization.Get("notice"), "你要跳过教学吗?", new System.Action(() =>
                    {
                        StartCoroutine(modeTutorialGuide.GoToRegisterScene());
                    }), new System.Action(() =>
                    {
                        isSkipTurtorial = false;
                    }));
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the player HP percentage, then reruns the death check for this round.
    /// </summary>
    void OnClick_HP(float percent) {
        currentMode.SetPlayerHP(percent);
        WillDeadThisRound();
    }

    /// <summary>
    /// Clears a pet's skill cooldown by its full max, e.g. a cooldown of 3 with a max of 5 is
    /// lowered by 5, and updates its icon and the ready checks; guild boss battles ignore index 4
    /// and above.
    /// </summary>
    void OnClick_SkillDec(int idx) {
        if (IsGuildBoss && idx >= 4)
            return;
        Pet pet = _playerPets.Count <= idx ? null : _playerPets[idx];
        if (pet != null && pet.GetSkillCD() > 0) {
            Int32 skillMax = pet.GetSkillMaxCD();
            int cd = pet.IncSkillCD(-skillMax);
            _petIconControllers[pet.PetData.SerialId].SetSkillCDValue(cd, skillMax);
            checkPlayerPetsSkillReady();
        }
    }

    /// <summary>
    /// Activates the god pet's primary skill, fills its cooldown and marks it ready.
    /// </summary>
    void OnClick_GodSkillDec() {
        if (_godPet != null) {
            godball.SetPrimarySkillActive(true);
            godball.primaryBranch.FullCD();
            godball.primaryBranch.isReady = true;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameEngine_Pet;
using SimpleJSON;
using SocketIO;
using UnityEngine;

public partial class CoreGameSystem : MonoBehaviour
{
    #region oldcoop
    protected void checkCoopBattle(JSONNode responseObject)
    {
        if (responseObject["coop_battle"] != null)
        {
            // The co-op battle replaces the current one before the trigger panel opens.
            var coopBattle = new GameEngine_Battle.BattleObject(responseObject["coop_battle"]);
            GameEngine_Battle.BattleManager.EndCurrentBattle();
            GameEngine_Battle.BattleManager.PrepareBattle(coopBattle, MainGameController.RunningGame.RestorePageAction.Info);

            var obj_ = Instantiate(Resources.Load("Prefabs/Pages UI/Event/Cooperation/CoopTriggerPanel") as GameObject);
            // The panel is parented next to _panel, which is destroyed below.
            obj_.transform.parent = _panel.transform.parent;
            obj_.transform.localScale = Vector3.one;
            obj_.transform.localPosition = Vector3.zero;

            var coopTriggerPanel_ = obj_.GetComponent<CoopTriggerPanel>();
            coopTriggerPanel_.OnPetAnimFinished = OnFinishedPetAnim;
            coopTriggerPanel_.ImportEventTriggerData(responseObject["coop_battle"]);

            Destroy(_panel);
            Destroy(_drawAfter);
            Destroy(_top_UI);
            unloadCaches();
        }
        else
        {
            initMainSceneAndUnloadCaches();
        }
    }

    protected void initMainSceneAndUnloadCaches()
    {
        if (me.selectedTeamateData != null)
        {
            me.selectedTeamateData = null;
        }

        if (_PetHoldPanel)
        {
            // Pet panel children are paused before the scene changes.
            pauseAllChildrenOnGameObject(_PetHoldPanel, true);
        }

        SoundManger.Instance.UnloadBGM();

        MainGameController.initMainGameScene(true);
        Destroy(_top_UI);
        Destroy(_panel);
    }
    #endregion

    #region refill
    public void FillBlocks(bool willEndMove = true)
    {
        if (null == coRefillBlocks && !IsPVP) {
            coRefillBlocks = StartCoroutine(updateEmptyFill(willEndMove));
        }
    }

    // Where a new block of a column starts its drop: one block above the column's top cell.
    protected Vector3 getDropStartPosByX(List<Pet> pets, Vector3 topCellPos) {
        return new Vector3(topCellPos.x, topCellPos.y + Block.Height, topCellPos.z);
    }

    protected IEnumerator FillBlocksCoroutine(bool willEndMove = true) {
        Block newBlock = null;

        yield return new WaitForSeconds(0.5f);
        Debug.Log("RefillBlocks:" + _gameState);

        // Polls every 0.5 seconds until the state returns to GAME_PLAYING. GAME_GAMEOVER ends the
        // coroutine without touching the board, and the working states simply keep waiting.
        while (_gameState != GameState.GAME_PLAYING) {
            switch (_gameState) {
                case GameState.GAME_WORKING:
                    break;
                case GameState.GAME_WORK:
                    break;
                case GameState.GAME_GAMEOVER:
                    yield break;
            }
            yield return new WaitForSeconds(0.5f);
        }
            
        for (var x = 0; x < blocks.Cols; ++x) {
            for (var y = 0; y < blocks.Rows; ++y) {
                if (blocks[x, y] == null) {
                    newBlock = blocks.createBlock(x, y, -1);
                    if (newBlock == null) {
                        Debug.LogWarning("[FillBlocksCoroutine] WARNING! newBlock is null!! (x:" + x + " y:" + y + ")");
                        continue;
                    }
                    newBlock.EventOwner = blocks.gameObject;
                    // New blocks start from the drop position above column x, taken from row 0,
                    // and then tween down into their cell.
                    newBlock.transform.localPosition = getDropStartPosByX(currentMode.pets.ToList(), blocks.getPosition(x, 0));
                    newBlock.transform.localScale = blocks.scale();
                    newBlock.name = "block" + x + "_" + y;

                    var dir = -1;
                    var block = blocks.startBlock(newBlock, x, y);
                    // The cell position is its corner, so half a block is added on each axis to
                    // aim at the centre.
                    var dest = blocks.getPosition(block.x, block.y) + new Vector3(Block.Width / 2, Block.Height / 2, 0);
                    dest.z = 0;
                    // A held block stays where startBlock placed it and gets no tween or drop.
                    if (block.DownHold) {
                        // do nothing if held
                    } else {
                        if (blocks.appendage.CheckDropBlockLevelRequired(block) != null) {
                            blocks.appendage.dropdownBlocks.Add(block);
                        }
                        block.State = dir == 0 ? BlockState.DROPPING_DOWN : BlockState.DROPPING_LEFT;
                        TweenPosition.Begin(block.gameObject, 1, dest).method = UITweener.Method.Linear;

                        block.StartDrop();
                    }

                    SoundManger.PlaySound(SoundManger.SoundEffectType.block_refill);
                }
            }
        }

        // coRefillBlocks is cleared only after this last wait, so FillBlocks calls made during the
        // wait are ignored.
        yield return new WaitForSeconds(0.5f);
        coRefillBlocks = null;
    }
    #endregion refill

    #region DropBlocks
    private IEnumerator DoReassignTiles() {
        // Waits one frame so blocks destroyed or moved this frame are settled before tiles are
        // reassigned.
        yield return null;

        blocks.ReassignTiles();
        displayAvailableBlocks();

        coReassignTiles = null;
    }

    protected void ReassignTilesNoWait() {
        lock(coReassignLock) {
            blocks.ReassignTiles();
            displayAvailableBlocks();
        }
    }

    /// <summary>
    /// The lock and the null check let only one reassign coroutine be pending. DoReassignTiles
    /// clears the handle after it finishes, which opens the way for the next request.
    /// </summary>
    protected void ReassignTiles() {
        lock(coReassignLock) {
            if(coReassignTiles == null) {
                coReassignTiles = StartCoroutine(DoReassignTiles());
            }
        }
    }

    /// <summary>
    /// FillBlocks starts this routine and stores its handle in coRefillBlocks, so at most one
    /// refill runs at a time and none runs in PVP. A zombie count on NORMAL blocks adds a 2.7
    /// second hold after the reassign is queued.
    /// </summary>
    // Repeat kept out of the build: the kept copy of updateEmptyFill is in CoreGameSystem.GameClearAndRefill.cs.
#if REPEAT_KEPT_OUT
    protected virtual IEnumerator updateEmptyFill(bool willEndMove = true) {
        if (blocks.appendage.counterZombie.ContainsKey(BlockAttribute.NORMAL)) {
            ReassignTiles();
            yield return new WaitForSeconds(2.7f);
        } else {
            ReassignTiles();
        }

        yield break;
    }
#endif

    /// <summary>
    /// Combo tiers: a combo of 0 or 1 uses Lv1, 2 to 4 uses Lv2, and 5 or more uses Lv3.
    /// </summary>
    protected virtual float drowDownSpeedMultiple() {
        var comboIndex = (int)Mode.combo;
        if (comboIndex < 2) {
            return Config.Data.comboSpeedLv1;
        } else if (comboIndex < 5) {
            return Config.Data.comboSpeedLv2;
        }
        return Config.Data.comboSpeedLv3;
    }

    internal protected virtual void displayAvailableBlocks() { }
    #endregion

    protected virtual bool comboDestroy() {
        return false;
    }


    #region updateWorking
    protected virtual void updateWorking() {
        // coNextWave guards against starting NextWave again while one is still running.
        if(_gameState == GameState.GAME_WORK && coNextWave == null) {
            // A wave of 0 or less means no wave has begun, so the next wave starts without
            // checking enemies. Otherwise the next wave starts only once every enemy is dead.
            var isWin = Mode.wave > 0 && isAllEnemyDead(true);
            if(Mode.wave <= 0 || isWin) {
                coNextWave = StartCoroutine(NextWave());
            } else if (!IsCoopBattle) {
                changeGameState(GameState.GAME_PLAYING);
            }
        }
    }

    // Repeat kept out of the build: the kept copy of NextWave is in CoreGameSystem.NextWaveAndPurify.cs.
#if REPEAT_KEPT_OUT
    protected virtual IEnumerator NextWave() { yield break; }
#endif

    private IEnumerator onBackgroundTransitionFinished() {
        ui.SecondBackground.bf_BackTexture.CrossFadeAlpha(0.0f, ui.SecondBackground.BgTransformationAlphaSpeed, false);
        yield return new WaitForSeconds(ui.SecondBackground.BgTransformationAlphaSpeed);
        ui.SecondBackground.bf_BackTexture.enabled = false; 
        ui.SecondBackground.retriveCacheTexture2d();
        ui.SecondBackground.bf_BackTexture.alpha = 1f;
        ui.SecondBackground.bf_BackTexture2.enabled = false;
        ui.locationCacheCurrent.Reset();
    }
    #endregion

    #region ShakingScreen && ResetShake
    protected void updateShakingScreen() {
        if (IsGenPVPResult) {
            return;
        }
        // Each timer loses 0.1 per Update call, so a value of 1 shakes for about ten frames.
        // Offsets are Random(0, range) - range/2, which is centred: a range of 10 gives -5 to 5.
        if (_fShakingScreen > 0f)
        {
            _fShakingScreen -= 0.1f;
            _panel.transform.localPosition = new Vector3(UnityEngine.Random.Range(0f, _fShakeRange) - _fShakeRange * 0.5f
                                                       , UnityEngine.Random.Range(0f, _fShakeRange) - _fShakeRange * 0.5f, 0f);
            _drawAfter.transform.localPosition = new Vector3(UnityEngine.Random.Range(0f, _fShakeRange) - _fShakeRange * 0.5f
                                                           , UnityEngine.Random.Range(0f, _fShakeRange) - _fShakeRange * 0.5f, 0f);
            if (_fShakingScreen < 0f)
            {
                _panel.transform.localPosition = Vector3.zero;
            }
        }
        if (_pShakingScreen > 0f)
        {
            _pShakingScreen -= 0.1f;
            // A range above 18 shakes evenly around zero. A range of 18 or less shakes only toward
            // the negative side, for example 0 to -10 for a range of 10. The direction setting
            // zeroes whichever axis it excludes.
            _PetHoldPanel.transform.localPosition = new Vector3(_pShakeDirection == ShakeDirection.All || _pShakeDirection == ShakeDirection.Horisonal
                                                            ? _pShakeRange > 18 ? UnityEngine.Random.Range(-_pShakeRange * 0.5f, _pShakeRange * 0.5f) : UnityEngine.Random.Range(0f, -_pShakeRange)
                                                            : 0f
                                                        , _pShakeDirection == ShakeDirection.All || _pShakeDirection == ShakeDirection.Vertical
                                                            ? _pShakeRange > 18 ? UnityEngine.Random.Range(-_pShakeRange * 0.5f, _pShakeRange * 0.5f) : UnityEngine.Random.Range(0f, -_pShakeRange)
                                                            : 0f, 0f);
            if (_pShakingScreen < 0f)
            {
                // Large shakes snap back to the origin. Small one-sided shakes ease back over 0.1
                // seconds.
                if (_pShakeRange > 18)
                {
                    _PetHoldPanel.transform.localPosition = Vector3.zero;
                }
                else
                {
                    TweenPosition.Begin(_PetHoldPanel, 0.1f, new Vector3(0f, 0f, 0f));
                }
            }
        }
    }

    protected void ResetShake() {
        // Quick PVP mode leaves the panel positions as they are.
        if (m_IsQuickPVPMode) {
            return;
        }
        _fShakingScreen = 0;
        _pShakingScreen = 0;
        _PetHoldPanel.transform.localPosition = Vector3.zero;
        _panel.transform.localPosition = Vector3.zero;
    }
    #endregion

    #region checkReady
    protected internal void checkPlayerPetsSkillReady() {
        foreach (var pet in _playerPets) {
            checkPlayerPetsSkillReady(pet);
        }
    }

    protected internal void checkPlayerPetsSkillReady(Pet pet) {
        var skillReady = false;
        // A skill counts as ready only when the pet has a skill, its cooldown is 0 or less, and it
        // is not silenced.
        if (pet.runtimeSkill.HasSkill && pet.GetSkillCD() <= 0) {
            if (pet.negative.Silenced) { } else {
                skillReady = true;
            }
        }
        pet.superAttackReadyPlay(skillReady);
    }
    #endregion


    protected virtual void onBlockDropDownFinished() { }

    #region AnimationSymbols
    internal virtual void showMoveCountDownAnimation(EventDelegate.Callback onAnimationEnd = null) {
        // On the first entry into battle the countdown animation is skipped. The callback runs at
        // once, before BuffMoveStart.
        if(Mode.justBattleIn) {
            if(onAnimationEnd != null) {
                onAnimationEnd();
            }
            BuffMoveStart();
            return;
        }
        var remainMove = MoveGetRemain();

        SoundManger.PlaySound(SoundManger.SoundEffectType.battle_turn_end);

        var obj = Instantiate(prefabTapEffect);
        obj.transform.parent = _panel.transform;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;
        
        // Move buffs start only while moves remain. The "fight" animation marks the turn with no
        // moves left.
        if(remainMove > 0) {
            BuffMoveStart();
        }
        var anim = obj.GetComponentInChildren<SkeletonAnimation>();
        if(anim) {
            try {
                // Skipping stays blocked until the animation's End event fires.
                couldskip = false;
                // The Spine animation is named after the remaining move count, so 3 moves plays
                // "3". A missing animation throws, and the catch below removes the effect and
                // still runs the callback.
                var defaultAnim = remainMove > 0 ? remainMove.ToString() : "fight";
                anim.state.SetAnimation(0, defaultAnim, false);
                if(onAnimationEnd != null) {
                    anim.state.End += (Spine.AnimationState state, int trackIndex) => {
                        couldskip = true;
                        onAnimationEnd();
                    };
                }
            } catch {
                couldskip = true;
                DestroyImmediate(obj);
                if(onAnimationEnd != null) {
                    onAnimationEnd();
                }
                return;
            }
        }
        // The effect object is removed after 2 seconds even if its animation is still running.
        Destroy(obj, 2);
    }
    #endregion

    #region nextRound
    
    protected internal virtual void nextRound() {
        // During a boss entry the round does not advance; BossEntryFinished resumes play.
        if(_isBossWave && isBossEntry) {
            return;
        }

        if (IsCoopBattle) {
            // In co-op the mode advances its round only outside the three working or playing
            // states, or while reviving.
            if(_gameState != GameState.GAME_WORKING && _gameState != GameState.GAME_WORK && _gameState != GameState.GAME_PLAYING || isRevive) {
                // NextRound reads justNextWave, which is cleared further down, so this call must
                // come first.
                Mode.NextRound(Mode.justNextWave);
            }
        } else if(GameState.GAME_WORKING != _gameState) {
            Mode.NextRound(Mode.justNextWave);
        }

        #region reset all pets
        var curTeam = GetTeam(true, true, true);
        foreach (var pet in curTeam) {
            resetPetDmgContainer(pet);
            pet.charger = 0;
        }
        #endregion

        // Moves are reset twice. The first reset clears state before moveEnd and the buff round
        // end, and the second sets the new round's limit and label before the move buffs start.
        MoveReset(false);

        if(_moveCountLabel != null) {
            _moveCountLabel.text = MoveGetLimit().ToString();
        }
        

        #region end move
        moveEnd();
        #endregion

        nextRoundAllPetsReset();
        if (!IsPVP) {
            blocks.appendage.NextRound();
        }


        #region endTurn of currentbuffs
        BuffRoundEnd();
        #endregion

        Mode.justNextWave = false;

        MoveReset(true);
        if (_moveCountLabel != null) {
            _moveCountLabel.text = MoveGetLimit().ToString();
        }
        BuffMoveStart();
        // Skill turns do not count down on the first round after entering battle. In PVP the turn
        // counter and the enemy skill turns count down as well.
        if (!Mode.justBattleIn) {
            if(IsPVP) {
                decreaseTurn();
                descreaseEnemyPetsSkillTurn();
            }
            descreasePlayerPetsSkillTurn();
        }
        if(IsPVP) {
            updateTurnUI();
        }
        if(IsCoopBattle && switchToSingle) {
            Coop_NextMember();
        }
            
        _isSwitchingFromPlayerToEnemyAttack = true;

        _pushingNewSpeialBlocks.Clear();
        if(!IsCoopBattle || switchToSingle) {
            displayAvailableBlocks();
            checkPlayerPetsSkillReady();
            
            // In a normal battle with no moves left, any blocks still selected are cleared.
            if(IsNormalBattle && MoveGetRemain() <= 0) {
                (this as GameSystem_LinkMatch).DestroySelectedBlocks();
            }
        }
        Mode.isEasterRound = false;
    }
		
	/// <summary>
	/// Every buff gets WhenRoundEnd before the ended ones are removed, so a buff in its last round
	/// still has its end-of-round effect. The shown property is refreshed afterwards because
	/// removing buffs can change it.
	/// </summary>
	protected void BuffRoundEnd() {
        var cur = GetTeam(true, true, true);
        foreach (var pet in cur) {
            foreach (var buff in pet.GetAllBuffs<GameEngine_Pet.Skill.Status_Buff>(true, true, false)) {
                buff.WhenRoundEnd();
            }
            pet.RemoveEndedBuffs();
            pet.CheckBuffStatus();

            var curProp = pet.GetProperty(true);
            if (pet.battleIcon != null) {
                pet.battleIcon.SetProperty(curProp);
            }
            if (pet.hpBarProperty != null) {
                pet.hpBarProperty.spriteName = Pet.GetPropertySpriteName(curProp);
            }
        }

        foreach (var buff in GetAllBlockDestroyBuffs()) {
            buff.WhenRoundEnd();
        }

        foreach(var mstatus in moveStatus) {
            mstatus.WhenRoundEnd();
        }

        // Block-destroy buffs and move statuses are removed only after all of them have run their
        // round-end step.
        BlockDestroyEndRemove();
        MoveBuffEndRemove();
    }

    #endregion

    #region Boss Entry

    public virtual void WillDeadThisRound() {
        if(Config.showWarningIfWillDead && deadWarning != null) {
            
            var damage = WillDamageInThisRound();
            var playerHP = currentMode.GetPlayerHP();
            // The warning is shown when the predicted damage is at least the player's HP. The base
            // prediction is 0, so it appears only when HP is 0 or less.
            deadWarning.gameObject.SetActive(damage >= playerHP);

            var animation = deadWarning.GetComponent<Animation>();
            animation.Rewind();
            animation.wrapMode = WrapMode.Loop;
            animation.Play(PlayMode.StopAll);
        }
    }

    protected virtual int WillDamageInThisRound() {
        return 0;
    }

    public virtual void BossEntryFinished() {
        Action outAction = () => {
            // Straight after battle entry or a wave change, the round is stepped; otherwise input
            // is re-enabled.
            if(Mode.justBattleIn || Mode.justNextWave) {
                StepPlayRound();
            } else {
                _canPlay = true;
            }
            Mode.BossEntry();
            Mode.justNextWave = false;
            isBossEntry = false;
            foreach(var enemy in GetEnemyTeam(true)) {
                enemy._skillTurnLabel.transform.parent.gameObject.SetActive(enemy.runtimeSkill.HasSkill);
            }
            if(IsCoopBattle && !switchToSingle) {
                if(Mode.wave > 1) {
                    Coop_ChangeWaveFinish();
                }
            }
            if(!IsCoopBattle || switchToSingle) {
                displayAvailableBlocks();
            }
        };
        // Runs only once for each boss entry, because the flag is cleared before anything else.
        if(isBossEntry) {
            isBossEntry = false;
            // The pre-boss story plays only on the last wave. Open detail and skill popups are
            // closed first, and outAction runs when the story ends.
            if(preBossStory != null && Mode.wave >= _waves.Count) {
                if(_petBattleDetailPopup != null) {
                    Destroy(_petBattleDetailPopup.gameObject);
                }
                if (_skillAlert != null) {
                    _skillAlert.OnClick_Cancel();
                }
                ui.Story.Show(preBossStory, true, outAction);
            } else {
                outAction();
            }
        }
    }
    #endregion

    #region new Pet skill cast InputSkill
    protected virtual void PetSkillcast(Pet pet) {
        Mode.justBattleIn = false;
        Utility.hideHalfLoadingIndicator();
        _skillOnBoard = false;
        
        // The log entry is added to battleLog before it is filled. affectLog is replaced so that
        // effects recorded during the skill go into this entry.
        var tempLog = AttackTurnLogStart(pet);
        battleLog.Add(tempLog);
        tempLog["action"] = new JSONData("skill");
        affectLog = new JSONArray();
        
        if(petSkillPlay(pet)) {
            #region show toggle Attack button if it's not open
            AttackStartUI();
            #endregion

            if (IsCoopBattle) {
                Coop_ResetTimer();
            } else if (Mode is BattleMode_Normal && !pet.IsEnemy) {
                modeNormal.missionMarker.hasUsePetSkill = true;
            }

            var left = pet.GetSkillCD();
            var total = pet.GetSkillMaxCD();
            if (_petIconControllers != null && _petIconControllers.ContainsKey(pet.PetData.SerialId)) {
                if (!m_IsQuickPVPMode) {
                    _petIconControllers[pet.PetData.SerialId].SetSkillCDValue(left, total);
                }
            }
            checkPlayerPetsSkillReady();
        }
        
        tempLog["affect"] = affectLog;
        AttackTurnLogEnd(tempLog);
    }
    #endregion

    public virtual void onPetClicked(Pet pet) {
    }

    public virtual void onPetLongpressed(Pet pet) {

    }

    public virtual void onPetIconClicked(PetIconController_v2 petIcon) {
    }

    public virtual void onPetIconLongpressed(PetIconController_v2 petIcon) {
    }

    protected virtual void EndSwapBlock() {
    }

    #region co-op communication
        protected virtual void Coop_Alive() {}

        protected virtual void Coop_RandomTable() {}

        protected virtual void Coop_InitReady() {}
    #endregion

    #region Exception Handler
        protected virtual void Coop_Timer(int remain) { }

        protected virtual void Coop_RenewGameBoard() {}

        protected virtual void Coop_ReplaceBlock(int x, int y, int type, bool effect, float delay) {}

        protected virtual void Coop_PurifyBlock(int x, int y, int b1, int b2) {}

        protected virtual void Coop_DestroyBlocks(List<Block> dBlocks) {}

        protected virtual void Coop_DestroyFinish() {}

        protected virtual void Coop_AttackFinish() {}

        protected virtual void Coop_SkillFinish() {}

        protected virtual void Coop_Revive(bool yes) {}
    #endregion

    #region skill peep
        protected virtual void Coop_ChangeWaveFinish() {}

        protected virtual void Coop_HostDone() {}
    #endregion

    #region round log and update syntax
        protected virtual void Coop_RoundLogSent() {}

        protected virtual void Coop_BattleEndSent() {}

        protected virtual void Coop_ClientDone() {}
    #endregion

    #region turn and block processing
        protected virtual void Coop_PlayTurn() {}

        protected virtual void Coop_Linking(List<Block> list) {}
        
        protected virtual void Coop_SelectEnemy() {}
    #endregion        

        protected virtual void Coop_SkillNotice(int seat, bool isGod = false) {}

        protected virtual void Coop_SkillCancel(string who) {}

        protected virtual void Coop_SkillCast(string pet) {}

        protected virtual void Coop_SkillSwap(int remain) {}

        protected virtual void Coop_GodNotice(bool firstSkill) {}

        protected virtual void Coop_GodCancel() {}

        protected virtual void Coop_GodCast(bool firstSkill) {}

        protected virtual void Coop_Kick(string who, string takeover) {}

        protected virtual void Coop_TouchWait(List<Block> tBlock) {}

        public virtual void Coop_ResetTimer() {}

        public virtual void Coop_NextMember() {}

        protected virtual void TakeOver(string who, string take) {}

    protected virtual IEnumerator Coop_PlayTurn_WaitMembersDoneProcess() {
        yield break;
    }

    protected virtual IEnumerator WaitHostDoneAndNoticeImDone() {
        yield break;
    }

    public virtual void SwitchToCoopSingle(bool slient = false) {}

    #region Update
    public virtual void Update() {
        if(isInitBattle) {
            return;
        }

        if (!CoreGameHelper.CanUpdate(_gameState)) {
            return;
        }

        // Escape is ignored during stories and loading screens. In a guide it toggles the game
        // explanation, and in co-op it does nothing.
        if (Input.GetKeyDown(KeyCode.Escape) && !StoryPlayer.isShow && !Utility.IsLoading) {
            if(isGuide) {
                if(!GuideDialog.IsShowing) {
                    if(modeTutorialGuide.gameExplain == null) {
                        modeTutorialGuide.ShowGameExplain();
                    } else {
                        modeTutorialGuide.HideGameExplain();
                    }
                }
            } else {
                if(IsCoopBattle) {
                    // do nothing
                } else {
                    // Priority order: close the last alert, otherwise pause, otherwise resume from
                    // the pause page.
                    var currentAlert = Utility.lastAlert;
                    if(currentAlert != null) {
                        Utility.CloseLastAlert();
                    } else if (GameState.GAME_PAUSED != _gameState) {
                        OnPauseTapped();
                    } else {
                        if (_pausePageObj != null) {
                            var pausePage = _pausePageObj.GetComponent<PausePage>();
                            if (pausePage != null) {
                                pausePage.OnResumeTapped();
                            }
                        }
                    }
                }
            }
        }

        // Shaking and wave checks wait for a team, waves and the start flag, and they stop while
        // paused.
        if (_myTeam != null && _waves != null && shouldStart && _gameState != GameState.GAME_PAUSED) {
            updateShakingScreen();
            updateWorking();
        }
    }

    protected virtual void ActivatePetPanels(bool activate) {
        foreach(var pet in _playerPets) {
            var petPanel = pet.transform.parent.gameObject;
            if(petPanel.activeSelf != activate) {
                petPanel.SetActive(activate);
            }
        }
    }
    #endregion

    // Pet Action Reset
    protected void resetPetDmgContainer(Pet pet, bool chase = false) {
        // A chase keeps the pet's current normal attack. A pet that is playing a skill loses only
        // its skill attack.
        if (pet != null) {
            if (pet.IsSkillPlaying) {
                pet.CurrentSkillAttack = null;
            } else if(!chase) {
                pet.CurrentNormalAttack = null;
            }
            pet.AttackOnTarget.Clear();
            pet.AttackFinished = false;
        }
    }

    #region set NormalAttack stateus
    private void nextRoundAllPetsReset() {
        resetPetListRound(_playerPets);
        resetPetListRound(_enemyPets);
    }

    private void resetPetListRound(List<Pet> petList) {
        if (petList != null) {
            foreach (var pet in petList) {
                resetPetRound(pet);
                if(pet != null) {
                    pet.AttackFinished = false;
                    pet.hadReflect = false;
                }
            }
        }
    }

    

    protected virtual void resetPetRound(Pet pet) {
        if (pet != null) {

            var fullReset = true;
            // A full reset happens only when no moves remain in normal or co-op battles, and
            // always in other battle types. A partial reset keeps the normal attack.
            fullReset = checkPetMoveClear();
            if (fullReset) {
                pet.DestroyedRune = 0;
                pet.CurrentNormalAttack = null;
                pet.CurrentSkillAttack = null;
                pet.AttackOnTarget.Clear();
                // Attack charge is cleared only for living player pets that have data.
                if (!pet.IsEnemy && pet.PetData != null && pet.IsAlive()) {
                    SetPlayerAttackCharge(pet.PetData.SerialId, 0, true);
                }
            } else {
                pet.DestroyedRune = 0;
                pet.CurrentSkillAttack = null;
                pet.AttackOnTarget.Clear();
            }
        }
    }

    protected virtual bool checkPetMoveClear() {
        var fullReset = true;
        if (IsPVPBattle) {
            fullReset = true;
        }

        if(IsNormalBattle || IsCoopBattle) {
            fullReset = MoveGetRemain() <= 0;
        }
        return fullReset;
    }

    #region UpdatePlayerInfo
    public void SetPlayerAttackCharge(string SerialID, int Value = 0, bool animation = true) {
        if (_petIconControllers != null)
        {
            if (_petIconControllers.ContainsKey(SerialID))
            {
                _petIconControllers[SerialID].SetAttackChargeValue(Value, animation);
            }
        }
    }
    #endregion

    #region HpBar Display
    private void activatePlayerHPBar(bool Activate) {
        foreach (var pet in _playerPets) {
            if (pet.HPBarObject != null) {
                pet.HPBarObject.SetActive(Activate);
            }
            if (pet.BuffIconConainer != null) {
                pet.BuffIconConainer.gameObject.SetActive(Activate);
            }
        }
    }

    private void activateEnemyHPBar(bool Activate) {
        foreach (var pet in _enemyPets) {
            if (pet != null && pet.HPBarObject != null) {
                pet.HPBarObject.SetActive(Activate && !IsPVPBattle);
            }
            if (pet != null && pet.BuffIconConainer != null) {
                pet.BuffIconConainer.gameObject.SetActive(Activate);
            }
        }
    }
    #endregion
    #endregion

    #region Player Attacking
    #region TagetChanging
    public void SelectedTargets(List<Pet> whichs = null) {
        if (whichs == null) {
            // The list is copied before the clear below, because by default the current targets
            // are passed in.
            whichs = new List<Pet>(targetedPets);
        }
        targetedPets.Clear();

        foreach (var eachEnemy in GetEnemyTeam(true)) {
            if (eachEnemy != null) {
                eachEnemy.targetMarker.Off();
                // Enemies with taunt are added first, so they win when only one target is allowed.
                if (eachEnemy.InBattle() && eachEnemy.negative.Taunt) {
                    targetedPets.AddUnqiue(eachEnemy);
                }
            }
        }

        foreach (var which in whichs) {
            if (which != null && which.InBattle() && which.IsEnemy) {
                targetedPets.AddUnqiue(which);
            }
        }

        // With multi-targeting off, only the first entry is kept.
        if (targetedPets.Count > 1 && !Config.battleMultiTargeting) {
            targetedPets.RemoveRange(1, targetedPets.Count - 1);
        }
        
        for (var i = 0; i < targetedPets.Count; i++) {
            var marker = targetedPets[i].targetMarker;
            // Each marker's order follows the list position, so 0 is the primary target.
            marker.SetOrder(i);
            marker.On();
        }
        
    }
    #endregion

    #region OnClick
    public void OnClick_SkipAni() {
        if (godCutScene && godSkill != null) {
            skipCutScene = true;
            godSkill.skipCutScene = true;

            Spine.Event TrackEntryEvent = new Spine.Event(new Spine.EventData("Hit"));
            TrackEntryEvent.Float = 1;

            var trackEntry = godSkill.SkeletonAnim.state.GetCurrent(godSkill._skillCastAnimatinTrackIndex);
            // Moving the track to its end time finishes the cast animation at once.
            trackEntry.Time = trackEntry.EndTime;
            if (_godPet != null && _godPet.soundManager != null) {
                _godPet.soundManager.StopAll();
            }
            
            ui.btnSkipAni.gameObject.SetActive(false);
            SoundManger.Instance.StopSource();
        }
    }

    public void CloseDetailPopup() {
        if (_skillAlert != null) {
            _skillAlert.OnClick_Cancel();
            _skillAlert = null;
        } else if (_petBattleDetailPopup != null) {
            Destroy(_petBattleDetailPopup.gameObject);
            changeGameState(GameState.GAME_PLAYING);
            _petBattleDetailPopup = null;
        }
    }
    #endregion
    #endregion
    
    #region Trigger Story
    [ContextMenu("ShowPreStory")]
    public void ShowPreStory() {
        ui.Story.Show(preStoryNode, true, null);
    }

    [ContextMenu("ShowPostStory")]
    public void ShowPostStory() {
        ui.Story.Show(postStoryNode, true, null);
    }

    [ContextMenu("ShowBossStory")]
    public void ShowBossStory() {
        ui.Story.Show(preBossStory, true, null);
    }
    #endregion


    #region boss damage
    // Function override point.
    public virtual void Boss_Damage(Pet pet) {
    }

    public void Boss_Damage(params JSONNode[] subs) {
        // An empty or null call sends nothing.
        if(subs == null || subs.Length <= 0) {
            return;
        }

        var payload = JSON.Parse("{}");

        var ary = new JSONArray();
        for(var i = 0; i < subs.Length; ++i) {
            ary.Add(subs[i]);
        }

        // wave_id is zero-based: wave 3 is sent as "2".
        payload["wave_id"] = (Mode.wave - 1).ToString();
        payload["boss_damage"] = ary;
        GlobalSocket.Socket.Emit("boss_damage_detail", payload);
    }

    public JSONNode Boss_DamageJson(Pet target, int damage, bool isHeal = false) {
        // All values are sent as strings, with isheal given as "1" or "0".
        var ret_ = JSON.Parse("{}");
        ret_["index"] = target.listIndex.ToString();
        ret_["petid"] = target.PetData.pet_id;
        ret_["isheal"] = isHeal ? "1" : "0";
        ret_["damage"] = damage.ToString();
        return ret_;
    }

    protected void OnBossDamageResponse(SocketIOEvent e) {
        // Do nothing now.
    }

    /// <summary>
    /// Applies a game state sent by the server; the co-op core also restores lost packages and
    /// handles each state.
    /// </summary>
    public virtual IEnumerator OnGameState(JSONObject json, bool shouldRestore = true) {
        if (json["gameState"] != null) {
            changeGameState((GameState)(int)json["gameState"].f);
        }
        yield break;
    }

    protected void OnBossDamageBroadcast(SocketIOEvent e) {
        try {
            var json = e.data;
            // Broadcasts that arrive while not playing are cached for BossDamageFromCache. Any
            // error in handling is swallowed.
            if (_gameState == GameState.GAME_PLAYING) {
                OnBossDamageBroadcast(json, true, true);
            } else {
                bossDamageCache.Add(json);
            }
        } catch { }
    }
    
    public void BossDamageFromCache() {
        if (bossDamageCache.Count > 0) {
            // The cache is copied and cleared before replay, so entries added during replay are
            // kept for the next call.
            var cached = new List<JSONObject>(bossDamageCache);
            bossDamageCache.Clear();
            foreach (var data in cached) {
                OnBossDamageBroadcast(data, true, true);
            }
        }
    }
    #endregion

    #region mini damage effect
    public void damageOnPetFromOthers(int damage, Pet pet, string nickname, Spine.Event hitEvent = null, int fromBlockTypeInt = 0
                        , bool isCritical = false) {
        // The popup sits half a sprite width to the left of the pet, 10% of its height above, and
        // one unit nearer on z.
        var envelopPosition = new Vector3(pet._standbyPosition.x - pet.gameObject.GetComponent<UISprite>().width * 0.5f
            , pet._standbyPosition.y + pet.gameObject.GetComponent<UISprite>().height * 0.1f
            , pet._standbyPosition.z - 1f);

        var showDamageMessage = string.Format(Localization.Get("inflictDamagePoint"), nickname, damage);

        displayMiniDamage(showDamageMessage, envelopPosition);
    }

    public void healOnPetFromOthers(int healingPoint, Pet pet) {
        // effect part
        var envelopPosition = new Vector3(pet._standbyPosition.x - pet.gameObject.GetComponent<UISprite>().width * 0.5f
            , pet._standbyPosition.y + pet.gameObject.GetComponent<UISprite>().height * 0.1f
            , pet._standbyPosition.z - 1f);

        var showDamageMessage = String.Format(Localization.Get("healHP"), pet.PetData.Name, healingPoint);
        displayMiniDamage(showDamageMessage, envelopPosition);
    }

    public void displayMiniDamage(string value, Vector3 fromPos) {
        var miniDamageObj = Instantiate(prefabMiniDamage);
        miniDamageObj.transform.parent = _panel.transform;
        // The font is set to 25 before Pop so the label has that size from the start.
        miniDamageObj.GetComponent<UILabel>().fontSize = 25;
        var damageLabel = miniDamageObj.AddMissingComponent<DamageLabel>();
        damageLabel.Pop(value, _panel, fromPos);
    }
    #endregion
}

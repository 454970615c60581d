/*
 * Brings a battle from scene start to the first board fill. Start wires the game mode and the UI,
 * reads the mission list recorded for this stage, loads battle data and reports the start.
 * StartBattle runs once and relies on state Start set up, such as _currentBattle, me and _arcR. It
 * settles co-op admission or a fall-back to single play, seeds the random table, builds pools and
 * the player's pets, starts the mode and may play an opening story. StartBattle2 then moves the
 * pets in and fills the board; the helpers at the end time frame waits, chain attacks and particle
 * recycling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameEngine_Battle;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UniRx;
using UniRx.Diagnostics;
using UniRx.Triggers;
using UnityEngine.AI;
using SimpleJSON;

public partial class CoreGameSystem : MonoBehaviour {

    // The engine's Start: the core start work. Subclasses extend it and wait on base.Start().
    protected virtual IEnumerator Start()
	{

        // Quick PVP mode skips this prefab load, and later also skips the field's Finish hook and
        // the mode's LoadBattle.
        if (!m_IsQuickPVPMode)
        {
            prefabPassivefEffect = Resources.Load("Prefabs/Buff/Spine/PassiveEffect") as GameObject;
        }

        // Stays true until StartBattle has started the mode and closed the loading screen.
        isInitBattle = true;

        // A battle assigned beforehand is kept; only a null one is fetched from BattleManager.
        if ( _currentBattle == null )
            _currentBattle = BattleManager.GetCurrentBattle();

        me = _currentBattle.playerData;
		if( DamageDoneGroup != null && ! IsGenPVPResult && IsDeathMatch)
		{
			// Only death-match types ordered after SludgeMatch in the enum show the damage panel;
			// each value from either stream sets that side's number and recomputes the percent,
			// and AddTo(this) ties both subscriptions to this component's lifetime.
			if (_currentBattle.deathMatchInfo.deathMatchType > BattleManager.DeathMatchType.SludgeMatch)
			{

				DamageDoneGroup.gameObject.SetActive(true);
				playerDamageDeal.Subscribe(x => {
													UI_playerDamageDeal.SetTargetNumber(x);
													UpdateDamageDealPercent();}).AddTo(this);

				enemyDamageDeal.Subscribe(x => {
													   UI_enemyDamageDeal.SetTargetNumber(x);
													   UpdateDamageDealPercent();}).AddTo(this);
			}
			else
			{
                DamageDoneGroup.gameObject.SetActive(false);
			}
		}
        if ( IsDeathMatch && battleNameLabel != null)
        {
            battleNameLabel.SetActive(true);

            // The label follows how many challenge results are already recorded: 0 gives
            // FirstBattle, 1 SecondBattle, 2 ThirdBattle; any larger count falls back to
            // FirstBattle.
            switch(_currentBattle.deathMatchInfo.challengeResult.Count)
            {
                case 0:
                    battleName_Label.text = Localization.Get("FirstBattle");
                    break;
                case 1:
                    battleName_Label.text = Localization.Get("SecondBattle");
                    break;
                case 2:
                    battleName_Label.text = Localization.Get("ThirdBattle");
                    break;
                default:
                    battleName_Label.text = Localization.Get("FirstBattle");
                    break;
            }
        }
        // SetGameMode picks currentMode; core, battle and player are injected before the mode
        // object is activated and StartSystem runs.
        SetGameMode();
        currentMode.core = this;
        currentMode.battle = _currentBattle;
        currentMode.me = _currentBattle.playerData;
        currentMode.gameObject.SetActive(true);

        if (Mode.ui != null && Mode.ui.dropCoins != null)
        {
            CoinRewardType c = _currentBattle.Meta.coinType;

            if (c == CoinRewardType.GACHA)
                Mode.ui.dropCoins.SetDropIcon("SystemIcon_Energy");

        }

        // Co-op always plays pet and god skill animations; elsewhere the two notification settings
        // decide whether they are skipped.
        if ( IsCoopBattle )
		{
			currentMode.skipPetSkillAni = false;
			currentMode.skipGodSkillAni = false;
		}
		else
		{
			currentMode.skipPetSkillAni = !Config.Notification_SHOW_PET_SKILL_ANI;
			currentMode.skipGodSkillAni = !Config.Notification_SHOW_GOD_SKILL_ANI;
		}

        // Start waits for the mode's StartSystem; if the battle carried no player data, the mode's
        // player is taken afterwards.
        yield return StartCoroutine(currentMode.StartSystem());

        if (me == null)
            me = currentMode.me;

	    // The draw helper is built over _arcR, the same object StartBattle later reseeds for
	    // co-op.
	    m_DrawHelper = new CoreGameDrawHelper(_arcR);

        if ( _pausePageObj != null )
		{
            _pausePageObj.SetActive(false);
			// The pause page starts hidden; its resume and quit callbacks route back here.
			_pausePageObj.GetComponent<PausePage>().OnResume = this.onPauseResume;
			_pausePageObj.GetComponent<PausePage>().OnQuit = this.onPlayerQuit;
		}

        // Only LinkGame mode has a block grid; other modes get an empty 0x0 array so _tiles is
        // never null.
        if (Mode is BattleMode_LinkGame)
        {
            _tiles = blocks.blocks;
        }
        else
        {
            _tiles = new Block[0, 0];
        }

		// A co-op battle enters the game state later, after lobby admission in StartBattle. Only
		// solo play, or co-op switched to single, enters it here.
		if ( ! IsCoopBattle || switchToSingle )
			changeGameState(GameState.GAME_ENTRY);

		// The cipher value is the SHA-1 hash of the bytes of a random float; all members count as
		// entered when at most one co-op member is tracked.
		coopCipher.Value = Utility.sha1Hashed(BitConverter.GetBytes(UnityEngine.Random.value));
		coopAllEntered = coopMembers.Count <= 1;

        if (!m_IsQuickPVPMode)
        {
            _top_field.GetComponent<Field>().Finish = OnFinishedWorking;
        }

		_onFinishedBlocksDropDown = false;

        // Chapters 997 and 998, stage 25 and subspace stages read the event_battle_mission node;
        // other battles read battle_mission, skipped while generating a PVP result. Both look up
        // chapter ID, then battle ID, and copy the first match into missionBefore as strings; with
        // no match missionBefore keeps its earlier value.
        if (_currentBattle.ChapterId == "997" || _currentBattle.ChapterId == "998" || _currentBattle.StageId == "25" || _currentBattle.IsSubspaceStage == true)
        {
            // Without braces, this null check guards only the foreach that follows.
            if (me.MetaNode != null && me.MetaNode["event_battle_mission"] != null)
            foreach (KeyValuePair<string, JToken> chapter in (JObject)me.MetaNode["event_battle_mission"])
            {
                if (chapter.Key == _currentBattle.ChapterId)
                {
                    foreach (KeyValuePair<string, JToken> stage in ((JObject)chapter.Value))
                    {
                        if (stage.Key == _currentBattle.BattleId)
                        {
                            missionBefore = ((stage.Value).ToObject<JArray>()).Select(x => x.ToString()).ToArray();
                            break;
                        }
                    }
                    // The inner break ends the stage search; this one stops scanning further
                    // chapters once the chapter matched.
                    break;
                }

            }
        }
        else if (!IsGenPVPResult && me.MetaNode != null && me.MetaNode["battle_mission"] != null)
        {
            foreach (KeyValuePair<string, JToken> chapter in (JObject)me.MetaNode["battle_mission"])
            {
                if (chapter.Key == _currentBattle.ChapterId)
                {
                    foreach (KeyValuePair<string, JToken> stage in ((JObject)chapter.Value))
                    {
                        if (stage.Key == _currentBattle.BattleId)
                        {
                            missionBefore = ((stage.Value).ToObject<JArray>()).Select(y => y.ToString()).ToArray();
                            break;
                        }
                    }
                    break;
                }

            }
        }
		
	
		// Battle data is loaded before the mode's LoadBattle coroutine, which quick PVP skips.
		loadBattleData();

        if (m_IsQuickPVPMode == false)
        {
            yield return StartCoroutine(currentMode.LoadBattle());
        }

        // Start ends here; the battle itself begins only when StartBattle is run.
        UserActivityStream.Instance.BattleStart(_currentBattle);
        // core work finished, waiting for ready
    }

    IEnumerator WaitFrame()
    {
        yield return 0;
    }

    // Starts the battle once its data is loaded (co-op admission, pools, the player's pets, the
    // opening story).
    protected virtual IEnumerator StartBattle(float delay = 1.0f)
    {
        // The flag makes every later call a no-op, so the setup below runs once per battle.
        if (!alreadyInitBattle)
        {
            alreadyInitBattle = true;
            firstDrop = true;
            WaitForEndOfFrame wfeof = new WaitForEndOfFrame(); // one common usable obj.
            if (!m_IsQuickPVPMode)
            {
                // Waits the given delay, 1 second by default, except in quick PVP.
                yield return new WaitForSeconds(delay);
            }
            if (IsCoopBattle)
            {
                // Waits up to 3 seconds for a connected socket; on timeout, or once the player has
                // left, the room falls back to single play.
                double coopTime = Time.time;
                while ((_socket == null || ! _socket.IsConnected) && !hadLeave)
                {
                    var diff = Time.time - coopTime;
                    if (diff >= 3.0f)
                    {
                        CoopRoomSocket.Instance.singlePlay = true;
                        break;
                    }
                    yield return wfeof;
                }

                // Single-play path: switch to co-op single, wait until any message box closes,
                // then enter the game state and start as host.
                if (CoopRoomSocket.Instance.singlePlay || hadLeave)
                {
                    CoopRoomSocket.Instance.singlePlay = true;
                    SwitchToCoopSingle(false);
                    while (showMsgBox != null)
                    {
                        yield return wfeof;
                    }
                    changeGameState(GameState.GAME_ENTRY);
                    HostStart(true);
                }
                else
                {
                    ui.AdmissionUI.gameObject.SetActive(true);
                    ui.AdmissionUI.Set(_currentBattle.coopPets);
                    // Four admission slots: slot i is filled when member i has a name; the player
                    // and bots show as ready and bots are marked JOINED at once, others show as
                    // connecting. Unfilled slots are hidden and the grid repositioned.
                    for (int i = 0; i < 4; i++)
                    {
                        bool shown = false;
                        if (i < _currentBattle.coopMembers.Count)
                        {
                            string who = _currentBattle.coopMembers[i];
                            if (_currentBattle.coopNames.ContainsKey(who))
                            {
                                ui.AdmissionUI.pets[i].who = who;
                                ui.AdmissionUI.pets[i].Set(_currentBattle.coopNames[who]);
                                if (who.Equals(me.UserID) || _currentBattle.coopBot[i])
                                    ui.AdmissionUI.pets[i].Ready();
                                else
                                    ui.AdmissionUI.pets[i].Connecting();
                                if (_currentBattle.coopBot[i])
                                    coopMembers[who] = BattleUserState.JOINED;
                                shown = true;
                            }
                        }
                        if (!shown)
                        {
                            ui.AdmissionUI.pets[i].gameObject.SetActive(false);
                            ui.AdmissionUI.grid.repositionNow = true;
                        }
                    }
                    yield return wfeof;

                    SceneLoading.Close();
                    JoinBattle();
                    // Closes loading, joins, then waits on Utility.WaitForSomething with 5 seconds
                    // and the condition that a socket exists and the join completed.
                    yield return Utility.WaitForSomething(5f, () => hasSocket && isJoined);

                    if (shouldShareGameBoard)
                    {
                        // Countdown of Config.coopStartWait seconds, restarted whenever coopEnter
                        // rises. With a 10 s wait and an entry at t=4, the deadline moves to 14.
                        // It also ends on GAME_READY, disconnect, leaving, being kicked or
                        // switching to single.
                        bool coopEntering = false;
                        float coopEnterTime = Time.time + Config.coopStartWait;
                        int currentCoopEnter = coopEnter;
                        while (_gameState != GameState.GAME_READY)
                        {
                            if (coopEnter > currentCoopEnter)
                            {
                                currentCoopEnter = coopEnter;
                                coopEnterTime = Time.time + Config.coopStartWait;
                            }
                            coopEntering = Time.time >= coopEnterTime;
                            ui.AdmissionUI.SetTime(coopEnterTime - Time.time);
                            coopEntering |= IsSocketDisconnected || hadLeave;
                            coopEntering |= isKickedMe || switchToSingle;
                            if (coopEntering) break;
                            yield return null;
                        }

                        // After the countdown the timer shows 0, then 1.5 s pass before the
                        // admission UI fades out.
                        ui.AdmissionUI.SetTime(0);
                        yield return new WaitForSeconds(1.5f);
                        yield return StartCoroutine(ui.AdmissionUI.FadeOut());

                        ui.AdmissionUI.gameObject.SetActive(false);
                        CheckAllEntered();
                        changeGameState(GameState.GAME_ENTRY);
                        List<string> members = new List<string>();
                        // Members are de-duplicated; one or fewer unique members turns the battle
                        // into co-op single play.
                        members.AddUnqiue(_currentBattle.coopMembers);
                        if (members.Count <= 1)
                            SwitchToCoopSingle(true);

                        // Host or single play starts the game; a guest not recorded as JOINED ends
                        // with EnterFail, destroys the global socket and stops this coroutine.
                        if (isHost || switchToSingle)
                        {
                            HostStart(coopEntering);
                        }
                        else if (!(coopMembers.ContainsKey(me.UserID) && coopMembers[me.UserID] == BattleUserState.JOINED))
                        {
                            StartCoroutine(GameOver(SocketReason.EnterFail, false, false));
                            GlobalSocket.Instance.SelfDestroy();
                            yield break;
                        }
                    }
                }

                // Single play uses the local real table; otherwise the room's base64 seed is
                // decoded and its bytes renew the table, with the ASCII text and base64 kept on
                // _arcR.
                if (switchToSingle)
                    _arcR.RealTable();
                else
                {
                    string randomSeed = CoopRoomSocket.Instance.randomSeed;
                    {
                        var b64e = Convert.FromBase64String(randomSeed);
                        var asciiDecode = System.Text.Encoding.ASCII.GetString(b64e);
                        _arcR.source = asciiDecode;
                        _arcR.base64 = randomSeed;
                        _arcR.RenewTable(b64e);
                    }
                }
                // The random table and the block balancer's draws (8192, 1024) are prepared before
                // coopReceiveRandom is set.
                _arcR.PreRandom();
                blockBalancer.PreDraw(8192, 1024);
                coopReceiveRandom = true;
            }

            if (!m_IsQuickPVPMode)
            {
                yield return StartCoroutine(InitPool());
            }

            yield return wfeof;
            shouldStart = true;
            // Buff149's counters are static, so they are reset for each battle here.
            GameEngine_Pet.Skill.Buff149.remain_player = 0;
            GameEngine_Pet.Skill.Buff149.remain_enemy = 0;

            if (_myTeam != null && _myTeam.GodList != null)
            {
                // When the team has a first god, startup waits until _godPet is set before
                // creating pets.
                GameEngine_Pet.GodSerializedData godItem = Extensions.First(_myTeam.GodList, null);
                if (godItem != null)
                {
                    while ( _godPet == null)
                    {
                        yield return wfeof;
                    }
                }
            }

            yield return StartCoroutine (createPlayerPets ());

            BattleObject battle = _currentBattle;
            // The stage's DryPlayStart callback runs, if present, after the pets exist and before
            // the mode starts.
            if (battle != null && battle.Meta != null && battle.Meta.DryPlayStart != null)
                battle.Meta.DryPlayStart.Invoke();

            yield return StartCoroutine ( Mode.StartBattle () );

            // Unused assets are unloaded one frame after start, except while generating a PVP
            // result.
            if ( !IsGenPVPResult) {
                yield return wfeof;
                Resources.UnloadUnusedAssets();
            }

            if (!m_IsQuickPVPMode)
            {
                yield return new WaitForSeconds(0.15f);
                // After a short pause the loading screen waits for frame rate to settle before
                // closing.
                yield return StartCoroutine(WaitNormalFPS());
                SceneLoading.Close();
                Utility.hideHalfLoadingIndicator();
            }

            ChapterMap_UserGuide.RemoveBlackTutorialMask();

            isInitBattle = false;

            // The opening story plays only outside co-op or in co-op single play; its callback
            // restores play, starts the music and runs StartBattle2, and yield break keeps
            // StartBattle2 from starting twice.
            if (!IsCoopBattle || _currentBattle.coopSinglePlay)
            {
                // If not into pk or pass the pk -> Show Story
                if (preStoryNode != null)
                {
                    yield return new WaitForSeconds(0.5f);
                    _canPlay = false;
                    ui.Story.Show(preStoryNode, true, () =>
                    {
                        _canPlay = true;
                        Mode.PlayBGM();
                        StartCoroutine(StartBattle2());
                    });
                    displayAvailableBlocks();
                    yield break;
                }
            }

            StartCoroutine(StartBattle2());
        }
    }

    #region tempEffectsDrop
    /// <summary>
    /// Five end-of-frame waits, then more while a frame takes 0.05 s or longer (under 20 fps),
    /// capped at 179 extra frames since frames is pre-incremented against 180.
    /// </summary>
    IEnumerator WaitNormalFPS()
    {
        WaitForEndOfFrame wfeof = new WaitForEndOfFrame();
        yield return wfeof;
        yield return wfeof;
        yield return wfeof;
        yield return wfeof;
        yield return wfeof;

        int frames = 0;
        while (Time.deltaTime >= 0.05f && ++frames < 180)
        {
            yield return wfeof;
        }
    }

    // The fight begins once the opening story is over: the stage's reward list starts empty and
    // the pets move in over a filling board; the first wave comes on from updateWorking once the
    // board has filled (GAME_WORK at wave 0).
    protected IEnumerator StartBattle2()
    {
        ui.StageRewards.Clear();
        yield return StartCoroutine(MovePetsInAndFillBlocks());
    }

    IEnumerator MovePetsInAndFillBlocks()
    {
        yield return new WaitForEndOfFrame();
        // Pets move in and the board fill starts in the same frame; isBattleStarted is set before
        // the closing 1 second wait.
        PetGridMoveIn();
        FillBlocks(true);
        isBattleStarted = true;
        yield return new WaitForSeconds(1f);
    }
    #endregion
    #region BlockDestroy Effect
    IEnumerator WaitChainAttack(float delay)
    {
        // Waits 0.01 s, then polls every 0.1 s while paused, so the charge never fires during a
        // pause.
        yield return new WaitForSeconds(0.01f);

        while (_gameState == GameState.GAME_PAUSED)
        {
            yield return new WaitForSeconds(0.1f);
        }

        chargePlayerPetsAttack();
    }
    /// <summary>
    /// Assumes Mode is BattleMode_LinkGame; any other mode makes the cast throw when the delay
    /// ends.
    /// </summary>
    IEnumerator delayRecycleObj(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);
        ((BattleMode_LinkGame)Mode).RecycleBlockDestroyParticle(obj);
    }

    #endregion

}

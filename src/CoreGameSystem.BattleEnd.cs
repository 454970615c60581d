/*
 * Finishes a battle and reports its outcome in each battle mode. DeathMatchBattleEnd submits a
 * death-match round and shows the round page or the final page. battleEnd settles the win flag and
 * builds a JSON post node, which setBattleEndApi extends with mode-specific fields and an
 * endpoint. It then sends the node, or handles the outcome locally, and hands a result to the
 * caller's callback. afterBattleWin and afterGameLost play a banner and then start the delayed
 * result flow, and showResultPage fills a ResultPage from the server response. These methods share
 * _currentBattle, battleLog, gameLog, Mode and _newCompletionMissions.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;

using UnityEngine;


using UniRx;

using Newtonsoft.Json.Linq;
using GameEngine_Battle;

using LitJson;
using Spine;

public partial class CoreGameSystem : MonoBehaviour {
    /// <summary>
    /// Runs once per battle. It does nothing when IsGenPVPResult is set or when it has already
    /// started. The outcome goes to deathMatchInfo, and then either the next match loads or the
    /// final summary appears.
    /// </summary>
    protected virtual void DeathMatchBattleEnd() {
        if (IsGenPVPResult || deathMatchEndStarted) {
            return;
        }

        // Set before any asynchronous page work, so a second call that arrives while a page is
        // showing cannot submit the result again.
        deathMatchEndStarted = true;

        bool win = isDeathMatchWin();

        DeathMatchGameInfo deathMatchInfo = _currentBattle.deathMatchInfo;
        // isDeathMatchWin judges the outcome from the player side. When the local user is stored
        // as the enemy profile, the flag is flipped so that win always refers to the local user.
        if (MainGameController.RunningGame.playerInfo.UserID == deathMatchInfo.enemyProfile.UserID) {
            win = !win;
        }

        // The last argument is an empty log string. The generated-PVP path in battleEnd fills that
        // slot with the serialized result node instead.
        PVPMatchResult result = new PVPMatchResult(win, Mode.GetPlayerHP(), Mode.GetPlayerHPMax(true), 
            Mode.GetEnemyHP(), Mode.GetEnemyHPMax(true), (int)Mode.roundTotal, playerDamageDeal.Value, enemyDamageDeal.Value, string.Empty);
        deathMatchInfo.submitGameResult(result);

        if (deathMatchInfo.hasNextMatch()) {
            // In quick PVP mode, or without a page prefab, this branch shows no page and does not
            // reload the scene.
            if (prefabDeathMatchResultPage != null && !m_IsQuickPVPMode) {
                DeathMatchResultPage page = Instantiate<DeathMatchResultPage>(prefabDeathMatchResultPage, _top_UI.transform);
                page.Show(win, false, 0, 0)
                    .DoOnCompleted(() => {
                        // PrepareNextBattle rewrites _currentBattle by reference before the PVP
                        // scene is loaded again.
                        deathMatchInfo.PrepareNextBattle(ref _currentBattle);

                        SceneLoading.Show();
                        MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_PVP); // Reload Scene
                    }).Subscribe().AddTo(this);
            }
        } else {
            if (prefabDeathMatchResultPage != null && !IsGenPVPResult) {
                // Restores normal time scale before the final page is shown.
                Time.timeScale = 1;

                DeathMatchResultPage page = Instantiate<DeathMatchResultPage>(prefabDeathMatchResultPage, _top_UI.transform);
                // A win shows winScore and winCurrency. A loss shows a score of 0 and
                // loseCurrency.
                page.Show(win, true, win? deathMatchInfo.winScore : 0, win? deathMatchInfo.winCurrency : deathMatchInfo.loseCurrency)
                    .DoOnCompleted(() => {
                        SceneLoading.Show();
                        SetupRestorePageID();
                        initMainSceneAndUnloadCaches();
                    }).Subscribe().AddTo(this);

                // Always builds exactly three entries, so the chosen team array must hold at least
                // three teams. Matches without a recorded result are marked Pending. For example,
                // results [win, loss] give Victory, Defeat, Pending.
                DeathMatchBattle[] battles = new DeathMatchBattle[3];
                // Teams are taken from whichever side the local user played.
                PlayerBattleTeam[] battleTeams = deathMatchInfo.PlayerTeams;
                if (deathMatchInfo.enemyProfile.UserID == MainGameController.RunningGame.playerInfo.UserID) {
                    battleTeams = deathMatchInfo.EnemyTeams;
                }

                for (int i = 0; i < 3; i++) {
                    if (i < deathMatchInfo.challengeResult.Count) {
                        battles[i] = new DeathMatchBattle(i, battleTeams[i], 
                            deathMatchInfo.challengeResult[i].isWin ? BattleResultStatus.Victory : BattleResultStatus.Defeat);
                    } else {
                        battles[i] = new DeathMatchBattle(i, battleTeams[i], BattleResultStatus.Pending);
                    }
                }

                page.setBattleResults(battles);
            }
        }
    }


    /// <summary>
    /// The callback can receive null (tutorial or replay), a locally stored result (PVP without
    /// server verification) or the server response. It is never called on the generated-PVP,
    /// death-match or dry-play paths.
    /// </summary>
    protected virtual void battleEnd(Action<SimpleJSON.JSONNode> callback, string cause = "") {
        if (battleLog.Count > 0) {
            // Closes the last turn entry so it is complete before the log is serialized.
            AttackTurnLogEnd(battleLog[battleLog.Count - 1]);
        }

        string logFilename = Application.persistentDataPath + "/GameLog.txt";

        // Quick PVP mode leaves the current time scale as it is.
        if (!m_IsQuickPVPMode) {
            Time.timeScale = 1;
        }

        // Tutorial path. It records how many beginning-story battles are finished (1 to 3), saves
        // that to user data, posts a guide log step and returns without posting a battle end.
        if (isGuide) {
            if (_currentBattle.BattleId == ETutorial.TUTORIAL_BEGINNING_STORY_1) {
                UserGuideManager.CurrentGuideManager.FinishedBattleCount = 1;
            } else if (_currentBattle.BattleId == ETutorial.TUTORIAL_BEGINNING_STORY_2) {
                UserGuideManager.CurrentGuideManager.FinishedBattleCount = 2;
            } else if (_currentBattle.BattleId == ETutorial.TUTORIAL_BEGINNING_STORY_3) {
                UserGuideManager.CurrentGuideManager.FinishedBattleCount = 3;
            }

            Config.CurrentUserData[ConfigKey.kTutorialStoryStage] = UserGuideManager.CurrentGuideManager.FinishedBattleCount.ToString();
            Config.UpdateCurrentUserData();

            Hashtable h = new Hashtable();
            h["action"] = "tutorial-step";
            // The step data is the battle id followed by "-end".
            h["data"] = string.Format("{0}-end", _currentBattle.BattleId);

            APIRequest.APICall(APIPath.GuideLog, NetworkHandler.HTTP_METHOD_POST, h, null);

            if (_currentBattle.BattleId == ETutorial.TUTORIAL_BEGINNING_STORY_3) {
                modeTutorialGuide.PlayVoice("guide_msg_3.02");
                // After the third story battle, the callback waits until the player dismisses the
                // guide dialog.
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_3.02"), GuideDialogPosition.Bottom, () => {
                    SoundManger.Instance.StopVoice();
                    GuideDialog.DismissGuideText();

                    callback(null);
                });
            } else {
                callback(null);
            }

            return;
        }
        else if (IsGenPVPResult) {
            if (IsDeathMatch) {
                bool win = isDeathMatchWin();
                PVPResult.OnNext(new PVPMatchResult(win, Mode.GetPlayerHP(), Mode.GetPlayerHPMax(true),
                    Mode.GetEnemyHP(), Mode.GetEnemyHPMax(true), (int)Mode.roundTotal, playerDamageDeal.Value, enemyDamageDeal.Value, string.Empty));
            } else {
                if (IsPVP) {
                    // A win needs positive player HP, strictly more HP than the enemy, and no
                    // round-limit overrun. An equal HP of 100 to 100 therefore counts as a loss.
                    bool win = (modePVP.GetPlayerHP() > 0 && modePVP.GetPlayerHP() > modePVP.GetEnemyHP() && !currentMode.IsOverRoundLimit());

                    SimpleJSON.JSONNode pvpNode = SimpleJSON.JSON.Parse("{}");
                    pvpNode["battle_log_id"] = _currentBattle.Meta.BattleLogId; // Battle ID
                    pvpNode.Add("win", new SimpleJSON.JSONData(win));
                    SimpleJSON.JSONArray innerGameLog = new SimpleJSON.JSONArray();
                    // Only the first five log entries go into this result. The normal post path
                    // sends the whole battleLog.
                    foreach (var l in battleLog.Childs.Take(5)) {
                        innerGameLog.Add(l);
                    }

                    gameLog["log"] = innerGameLog;
                    pvpNode["action_log"] = gameLog;
                    pvpNode.Add("pvp_data", new SimpleJSON.JSONData(_actionSheet.ToString()));

                    var resultJson = ThreadSave.SetValue(pvpNode.ToString());

                    PVPResult.OnNext(new PVPMatchResult(win, Mode.GetPlayerHP(), Mode.GetPlayerHPMax(true),
                    Mode.GetEnemyHP(), Mode.GetEnemyHPMax(true), (int)Mode.roundTotal, playerDamageDeal.Value, enemyDamageDeal.Value, resultJson));
                }
            }

            return;
        }
        else if (IsDeathMatch) {
            return;
        }

        if (_currentBattle != null) {
            // Replays report null and post nothing. Dry plays finish through their meta object and
            // never call the callback.
            if (_currentBattle.Meta.IsReplay) {
                callback(null);
                return;
            }
            else {
                if (_currentBattle.Meta.DryPlay) {
                    _currentBattle.Meta.DryPlayFinish();
                    return;
                }
            }
        }
        

        bool isWin = false;

        if (_combo != null) {
            _combo.Hide(true, 0);
        }

        SendBattleSocket();

        // The checks are ordered. A pause-quit forces a loss, PVP tower and PVP use the HP rule,
        // and any other mode wins only when all enemies are dead and all waves are clear.
        if (pauseQuit) {
            isWin = false;
        }
        else if (IsPVPTower) {
            isWin = (modePVPTower.GetPlayerHP() > 0 && modePVPTower.GetPlayerHP() > modePVPTower.GetEnemyHP() && !currentMode.IsOverRoundLimit());
        }
        else if(IsPVP) {
            isWin = (modePVP.GetPlayerHP() > 0 && modePVP.GetPlayerHP() > modePVP.GetEnemyHP() && !currentMode.IsOverRoundLimit());
        }
        else if (isAllEnemyDead(true) && Mode.IsAllWaveClear()) {
            isWin = true;
        }

        if (isWin) {
            // The finishing blow counts as a skill when the last animation was SkillCastEnd or a
            // skill is still playing.
            var skillEnd = _lastAnimationName == "SkillCastEnd" || playingSkill;

            //只有正常的任務建立資訊
            if (currentMode is BattleMode_Normal) {
                // The round is counted from zero here. For example, roundTotal 7 gives round 6,
                // which sets mission16 to false and mission17 and mission18 to true.
                var round = (int)Mode.roundTotal - 1;
                var marker = modeNormal.missionMarker;
                marker.mission3 = skillEnd;
                // Mission 4 holds only if neither a pet skill nor a god skill was used.
                marker.mission4 = !(marker.hasUsePetSkill || marker.hasUseGodSkill);
                marker.mission15 = true;
                marker.mission16 = round <= 5;
                marker.mission17 = round <= 6;
                marker.mission18 = round <= 7;
            }
        }

        SimpleJSON.JSONNode postNode = SimpleJSON.JSON.Parse("{}");
        postNode["battle_log_id"] = _currentBattle.Meta.BattleLogId; // Battle ID
        postNode.Add("win", new SimpleJSON.JSONData(isWin));

        // Helper fields are sent only for normal battles that have a selected teammate.
        if (IsNormalBattle && me.selectedTeamateData != null) {
            var teamate = me.selectedTeamateData;
            postNode.Add("helper", teamate.UserID);
            postNode.Add("helper_serial", teamate.LeaderPetData.SerialId);
        }

        gameLog["log"] = battleLog;
        postNode["action_log"] = gameLog;

        PlayerPrefs.DeleteKey("StartedBattle");

        if (!isWin) {
            // The cause string is recorded only on a loss.
            postNode["reason_lose"] = new SimpleJSON.JSONData(cause);
        }

        if (IsCoopBattle) {
            postNode["room_id"] = GlobalSocket.Room.lobbyId.ToString();
        }

        // Mission results are keyed by SerialId, but completion is checked by MissionId.
        if (isWin && currentMode is BattleMode_Normal) {
            var node = SimpleJSON.JSON.Parse("{}");
            var marker = modeNormal.missionMarker;
            foreach (var m in _currentBattle.Meta.Missions) {
                var complete = marker.IsComplete(m.MissionId);
                node[m.SerialId] = new SimpleJSON.JSONData(complete);
            }

            postNode.Add("mission", node);
        }

        if (IsNormalBattle) {
            // Send some meta data to server for having further confirmation
            if (modeNormal.IsStageGold() || modeNormal.IsStageItem()) {
                // On a loss the current round did not finish, so roundTotal 4 is reported as 3.
                var round = (int)modeNormal.roundTotal;
                if (!isWin) {
                    round--;
                }

                postNode.Add("round", round.ToString());
                postNode.Add("total_damage", (modeNormal.damageInBattle).ToString());
            }
        }

        // Adds mode-specific fields to postNode and picks the endpoint, so it must run before the
        // node is serialized below.
        string endUrl = setBattleEndApi(postNode);

        Utility.Log("Before encryption: " + postNode.ToString());

        // Only the output of ThreadSave.SetValue for the whole node is sent, under the key "e".
        var jsonStr = ThreadSave.SetValue(postNode.ToString());
        {
            Hashtable h = new Hashtable();
            h["e"] = jsonStr;

            Utility.showLoadingIndicator(false, 0.5f);

            // Personal bests are updated before the end request is sent, for normal battles and
            // single-play coop.
            if (IsNormalBattle || _currentBattle.coopSinglePlay) {
                UpdateHighestComboAndDamage();
            }

            if (IsPVPTower || IsDeathMatch) { //pvp tower
            } else if (IsPVP) { //正常pvp/coop
                // Without PVP verification nothing is posted. The stored battleEndResult is parsed
                // again and passed to the callback, and if it is null the callback is never
                // called.
                if (ServerSettingManager.Instance.usePVPVerify == false) {
                    Utility.hideHalfLoadingIndicator();

                    //no verify, 用戶端計算結果
                    if (_currentBattle.Meta.battleEndResult != null) {
                        callback(SimpleJSON.JSON.Parse(_currentBattle.Meta.battleEndResult.ToString()));
                    }
                    return;
                }
            }

            // Success handler. It marks newly completed missions, refreshes pet data, updates the
            // subspace boss record, calls the callback and then deletes the saved BattleLogId. The
            // failure handler only hides the loading indicator.
            APIRequest.APICall(endUrl, NetworkHandler.HTTP_METHOD_POST, h, delegate(SimpleJSON.JSONNode responseObject) {
                Utility.hideHalfLoadingIndicator();

                List<String> missionBeforeList = new List<String>();

                if (missionBefore != null) {
                    foreach (var m in missionBefore) {
                        missionBeforeList.Add(m);
                    }
                }

                // A mission counts as newly completed when its SerialId was not in missionBefore.
                // It is stored under its MissionId with the value 1.
                foreach (var m in _currentBattle.Meta.Missions) {
                    if (!missionBeforeList.Contains(m.SerialId)) {
                        _newCompletionMissions[m.MissionId] = 1;
                    }
                }

                if (responseObject["pet_serial_list"]!=null) {
                    foreach (SimpleJSON.JSONNode node in responseObject["pet_serial_list"].AsArray) {
                        GameEngine_Pet.PetSerializedData_v2 p = new GameEngine_Pet.PetSerializedData_v2(node);
                        PlayerData pd = me;
        
                        // Shared base info is refreshed only for pets owned by the local user.
                        // Entries in the player's own PetList are refreshed by serial id.
                        if (pd.UserID == p.UserID) {
                            ServerSettingManager.Instance.dict_AllPetBaseInfo[p.pet_id].setupData(node);

                        }

                        if (pd.PetList.ContainsKey(p.SerialId)) {
                            pd.PetList[p.SerialId].setupData(node);
                        }
                    }
                }

                if (IsSubspaceBoss && responseObject["user_boss_record"] != null) {
                    SubspaceManager.Instance.UpdateUserBossRecord(responseObject["user_boss_record"]);
                }

                if (callback != null) {
                    callback(responseObject);
                }

                PlayerPrefs.DeleteKey("BattleLogId");
                PlayerPrefs.Save();

            }, delegate() {
                Utility.hideHalfLoadingIndicator();
            }, 30, false, true);

            // This runs right after the request starts, not in its response, so stage completion
            // and preferences are written before the server answers.
            if (isWin && _currentBattle != null) {
                var stageObj = MainGameController.RunningGame.FindStage(_currentBattle.StageId);
                if (IsNormalBattle && stageObj != null) {
                    // IsFirstCompleted is 1 on a stage's first clear and 0 on any later clear.
                    if (stageObj.Completed == false) {
                        stageObj.Completed = true;
                        PlayerPrefs.SetInt("IsFirstCompleted", 1);
                    }
                    else {
                        PlayerPrefs.SetInt("IsFirstCompleted", 0);
                    }
                }

                // Coop guests and PVP battles skip saving the last story chapter.
                if (IsCoopBattle && isOwner == false) {
                    return;
                }

                if (IsPVP) {
                    return;
                }

                if (_currentBattle.SType == StageType.Story) {
                    PlayerPrefs.SetString("LastBattleChapter", _currentBattle.groupId.ToString());
                    // Difficulty is saved as 0 (Normal), 1 (Hard) or 2 (Expert). Any other
                    // difficulty leaves the previous value in place.
                    if (_currentBattle.difficulty == ChapterDifficulty.Normal) {
                        PlayerPrefs.SetInt("LastBattleDifficulty", 0);
                    } else if (_currentBattle.difficulty == ChapterDifficulty.Hard) {
                        PlayerPrefs.SetInt("LastBattleDifficulty", 1);
                    } else if (_currentBattle.difficulty == ChapterDifficulty.Expert) {
                        PlayerPrefs.SetInt("LastBattleDifficulty", 2);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mutates postNode and returns the endpoint. The checks are ordered, so PVP tower is tested
    /// before PVP battle, then coop and then subspace, and anything else uses the plain battle-end
    /// path.
    /// </summary>
    protected virtual string setBattleEndApi(SimpleJSON.JSONNode postNode) {
        string endUrl;

        if (IsPVPTower) {
            endUrl = APIPath.PVPTower_BattleEnd;

            postNode.Add("enemy_hp", modePVPTower.GetEnemyHP().ToString());
            postNode.Add("client_full_hp", modePVPTower.GetEnemyHPMax(true).ToString());

            // Resets action_log to gameLog, which battleEnd has already assigned.
            postNode["action_log"] = gameLog;
        }
        else if (IsPVPBattle) {
            endUrl = APIPath.PVP_BattleEnd.Replace("%BATTLE_ID%", _currentBattle.BattleId);

            // A forfeited PVP battle sends empty action data.
            postNode.Add("pvp_data", new SimpleJSON.JSONData(_forfeitPvP ? string.Empty : _actionSheet.ToString()));

            postNode["action_log"] = gameLog;
        }
        else if (_isCoopMode) {
            // Stamps the request with the server-adjusted Unix time.
            postNode["t"] = new SimpleJSON.JSONData(GameTime.Instance.ServerUnixForCountDown);

            postNode["battle_coop_id"] = _currentBattle.Meta.BattleCoopId;
            postNode["single_play"] = switchToSingle.ToString();

            List<string> userIds = new List<string>();

            // Counts unique user ids that do not start with "BOT", with a minimum of 1. A queue of
            // [A, BOT1, A, B] gives 2. A kicked player or a switch to single play reports 1.
            if (!isKickedMe && !switchToSingle) {
                foreach (string userId in coopQueue) {
                    if (!userId.StartsWith("BOT")) {
                        userIds.AddUnqiue(userId);
                    }
                }
            }

            postNode["player_count"] = Mathf.Max(1, userIds.Count).ToString();
            postNode.Add("is_guild_battle", "0");

            endUrl = APIPath.CoopBattleEnd.Replace("%BATTLE_COOP_ID%", _currentBattle.Meta.BattleCoopId);

        } else if (IsSubspaceBoss || IsSubspaceStage) {
            endUrl = APIPath.SubspaceBossBattleEnd;
            postNode.Add("event_id", SubspaceManager.CurrentSubspaceId().ToString());
            // Sends the first enemy's remaining HP, or "0" when there is no first enemy.
            postNode.Add("enemy_hp", GetEnemy(0) != null ? GetEnemy(0).Ability.hp.ToString() : "0");
        } else {
            endUrl = APIPath.BattleEnd.Replace("%BATTLE_ID%", _currentBattle.BattleId);
        }

        return endUrl;
    }


    /// <summary>
    /// Plays the win music and grows the win banner from scale zero to full size over 0.3 s. The
    /// result flow starts once the Entry animation ends, or at once if the banner has no skeleton.
    /// Nothing happens in quick PVP mode.
    /// </summary>
    protected virtual void afterBattleWin(SimpleJSON.JSONNode responseObject) {
        if (!m_IsQuickPVPMode) {
            SoundManger.PlayBackgroundMusic(SoundManger.SoundEffectType.battle_success, false);

            GameObject winObj = Instantiate(prefabWin);
            winObj.transform.parent = _panel.transform;
            winObj.transform.localScale = Vector3.zero;
            winObj.transform.localPosition = Vector2.zero;

            SkeletonAnimation winAnim = winObj.GetComponentInChildren<SkeletonAnimation>();
            TweenScale.Begin(winObj, 0.3f, Vector3.one);
            if (winAnim) {
                winAnim.state.SetAnimation(0, "Entry", false);
                winAnim.state.AddAnimation(0, "Idle", true, 0);
                // Only the end of the Entry animation starts the result page. Ends of other
                // animations on this state are ignored.
                winAnim.state.End += delegate (Spine.AnimationState state1, int trackIndex1) {
                    if (state1.GetCurrent(trackIndex1).Animation.Name == "Entry") {
                        StartCoroutine(showResultPageAfterDelay(responseObject, winObj, true));
                    }
                };
            } else {
                StartCoroutine(showResultPageAfterDelay(responseObject, winObj, true));
            }
        }
    }

    /// <summary>
    /// Mirrors afterBattleWin with the lose banner. PVP and coop battles use one failure track and
    /// all other battles use the other.
    /// </summary>
    private void afterGameLost(SimpleJSON.JSONNode responseNode = null) {
        if (!m_IsQuickPVPMode) {
            if (_currentBattle.IsPVPBattle || _currentBattle.IsCoopBattle) {
                SoundManger.PlayBackgroundMusic(SoundManger.SoundEffectType.battle_fail_01, false);
            } else {
                SoundManger.PlayBackgroundMusic(SoundManger.SoundEffectType.battle_fail_02, false);
            }

            GameObject loseObj = Instantiate(prefabLose);
            loseObj.transform.parent = _panel.transform;
            loseObj.transform.localScale = Vector3.zero;
            loseObj.transform.localPosition = Vector2.zero;

            SkeletonAnimation loseAnim = loseObj.GetComponentInChildren<SkeletonAnimation>();
            TweenScale.Begin(loseObj, 0.3f, Vector3.one);
            if (loseAnim) {
                loseAnim.state.SetAnimation(0, ECoreGameComp.ANI_NAME_KEY_ENTRY, false);
                loseAnim.state.AddAnimation(0, ECoreGameComp.ANI_NAME_KEY_IDLE, true, 0f);
                loseAnim.state.End += delegate (Spine.AnimationState state1, int trackIndex1) {
                    if (state1.GetCurrent(trackIndex1).Animation.Name == ECoreGameComp.ANI_NAME_KEY_ENTRY) {
                        StartCoroutine(showResultPageAfterDelay(responseNode, loseObj, false));
                    }
                };
            } else {
                StartCoroutine(showResultPageAfterDelay(responseNode, loseObj, false));
            }
        }
    }

    /// <summary>
    /// Waits 1.5 seconds and then waits for the showResult coroutine to finish.
    /// </summary>
    IEnumerator showResultPageAfterDelay(SimpleJSON.JSONNode responseObject, GameObject obj, bool isWin = false) {
        yield return new WaitForSeconds(1.5f); // Delay for the dust effect

        yield return StartCoroutine(showResult(responseObject, obj, isWin));
    }

    /// <summary>
    /// Creates game_meta, max_combo and highest_dmg with 0 where they are missing, and raises them
    /// when this battle beats them. Both keys are always posted. A value that was not beaten is
    /// sent as 0, so a stored 30 with comboHighest 25 sends 0.
    /// </summary>
    public void UpdateHighestComboAndDamage() {
        var gameMeta = me.MetaNode["game_meta"];

        if (gameMeta == null) {
            JToken obj = JObject.Parse("{}");
            me.MetaNode["game_meta"] = obj;
            gameMeta = obj;
        }

        if (gameMeta["max_combo"] == null) {
            gameMeta["max_combo"] = new JValue(0);
        }

        if (gameMeta["highest_dmg"] == null) {
            gameMeta["highest_dmg"] = new JValue(0);
        }

        var val1 = 0;
        var val2 = 0L;

        if (Mode.comboHighest > gameMeta["max_combo"].ToObject<int>()) {
            val1 = Mode.comboHighest;
            gameMeta["max_combo"] = JToken.Parse(val1.ToString());
        }

        if (Mode.damageHighest > gameMeta["highest_dmg"].ToObject<long>()) {
            val2 = Mode.damageHighest;
            gameMeta["highest_dmg"] = JToken.Parse(val2.ToString());
        }

        var param1 = new Hashtable();
        param1.Add("key", "max_combo");
        param1.Add("value", val1);

        var param2 = new Hashtable();
        param2.Add("key", "highest_dmg");
        param2.Add("value", val2);

        APIRequest.APICall(APIPath.UpdateGameMeta, NetworkHandler.HTTP_METHOD_POST, param1, null, null, 10, false, true);
        APIRequest.APICall(APIPath.UpdateGameMeta, NetworkHandler.HTTP_METHOD_POST, param2, null, null, 10, false, true);
    }

    /// <summary>
    /// Builds the result page from the server response. It sets the labels, the reward lists and
    /// the mode-specific gains, wires the confirm and retry handlers, and fills in where the main
    /// scene should return to.
    /// </summary>
    protected virtual void showResultPage(SimpleJSON.JSONNode responseObject, GameObject fromObj, bool isWin) {
        // Clears the recorded chapter-map ids before the result page is built.
        ChapterMap.recordedIdList.Clear();

        GameObject resultObj = Instantiate(prefabResultPage);
        resultObj.transform.parent = _panel.transform;
        resultObj.transform.localScale = Vector3.one;
        resultObj.transform.localPosition = new Vector3(0, 0, -60);

        List<RewardData> rewards = new List<RewardData>();
        // Assumes the response always contains a rewards array.
        foreach (SimpleJSON.JSONNode node in responseObject["rewards"].AsArray) {
            RewardData r = new RewardData(node);

            rewards.Add(r);
        }

        ResultPage result = resultObj.GetComponent<ResultPage>();
        result.IsWin = isWin;
        result.NewCompletedMissionIds = _newCompletionMissions;

        // Only non-PVP story battles show a stage number.
        if (!_currentBattle.IsPVPBattle && _currentBattle.ssType == "story") {
            result.StageNumberLabel.text = _currentBattle.BattleNumber;
        } else {
            result.StageNumberLabel.text = string.Empty;
        }

        var battleName = ServerSettingManager.Instance.battleName;
        // Uses the localized server-defined name when one exists for this battle id, and otherwise
        // the battle's own name.
        if (battleName.ContainsKey(_currentBattle.BattleId)) {
            result.StageNameLabel.text = Localization.Get(battleName[_currentBattle.BattleId]);
        }
        else {
            result.StageNameLabel.text = _currentBattle.BattleName;
        }
        
        result.rewards = rewards;

        //pvp tower v2, use different rewards here
        if (_currentBattle.IsPVPTower && responseObject["special_reward_list"] != null) {
            List<RewardData> drawRewards = new List<RewardData>();
            foreach (SimpleJSON.JSONNode node in responseObject["special_reward_list"]["full_items_list"].AsArray) {
                RewardData r = new RewardData(node);

                drawRewards.Add(r);
            }

            //draw prices
            List<int> drawPrices = new List<int>();
            foreach (SimpleJSON.JSONNode node in responseObject["special_reward_list"]["draw_cost_list"].AsArray) {
                drawPrices.Add(node.AsInt);
            }


            result.pvptowerCardRewards = drawRewards;
            result.pvptowerCardCost = drawPrices;
        }

        if (responseObject["event_currency_reward"] != null) {
            var obj = responseObject["event_currency_reward"];
            var val = 0;
            // Sums every event currency entry, so values 10 and 5 give 15.
            foreach(var n in obj.JSONDict) {
                val += n.Value.AsInt;
            }

            result.addEventPoint = val;
            result.stageID = _currentBattle.StageId;
        }

        if (IsPVPTower) {
            result.addPVPTowerPoint = responseObject["pvp_tower_reward_currency"].AsInt;

            // Tower energy is the total value of the Coin rewards.
            var energy = result.rewards
                .Where(x => x.RewardType == RewardType.Coin)
                .Sum(x => x.Value);

            result.addPVPTowerEnergy = energy;
        }
        else if (IsPVPBattle) {
            // The score gain is the new score minus the previous Elo score. The ranking gain is
            // the previous ranking minus the current one, so moving from 120 to 100 gives 20.
            result.AddPVPScoreValue = responseObject["my_new_score"].AsFloat - responseObject["my_pvp_detail"]["elo_score"].AsFloat;
            result.AddRankingValue = (int)responseObject["my_pvp_detail"]["ranking"].AsFloat -
                                     (int)responseObject["my_current_ranking"].AsFloat;
            result.AddHonorValue = responseObject["exploits_add"].AsInt;
        }
        else {
            result.AddExpValue = responseObject["reward_exp"].AsInt;
            result.AddPetExpValue = responseObject["pet_reward_exp"].AsInt;
            result.AddCoinValue = responseObject["reward_coin"].AsInt;

            if (responseObject["reward_coin_extra"] != null) {
                result.AddCoinExtra = responseObject["reward_coin_extra"].AsInt;
            } else {
                result.AddCoinExtra = 0;
            }
        }

        result.UserRankUpNode = responseObject["user_add_exp"];

        // Updates the store's expiry and triggers the shop only for store ids that are already
        // known.
        if(responseObject["secret_store_record"] != null) {
            string storeID = responseObject["secret_store_record"]["store_id"].Value;
            if(ServerSettingManager.Instance.dict_StoreSetting.ContainsKey(storeID)) {
                ServerSettingManager.Instance.dict_StoreSetting[storeID].expireTime = responseObject["secret_store_record"]["expire_time"].AsLong;
                result.triggerShop = true;
            }
        }

        // On confirm, shows loading, hides the battle camera, runs the coop check with the
        // response and destroys both the banner and the page.
        result.OnConfirmed = delegate() {
            SceneLoading.Show();
            _camera.gameObject.SetActive(false);

            checkCoopBattle(responseObject);

            Destroy(fromObj);
            Destroy(resultObj);
        };

        SetupRestorePageID();

        // After SetupRestorePageID, an explicit page_id sets the page, an explore entry overrides
        // it with Explore, and subspace stages also store their difficulty.
        if (MainGameController.RunningGame.RestorePageAction.Info != null) {
            if (MainGameController.RunningGame.RestorePageAction.Info["page_id"] != null) {
                MainGameController.RunningGame.RestorePageAction.PageId = (RestorePageId)MainGameController.RunningGame.RestorePageAction.Info["page_id"];
            }
            MainGameController.RunningGame.RestorePageAction.Info["chapter_id"] = _currentBattle.ChapterId;
            MainGameController.RunningGame.RestorePageAction.Info["group_id"] = _currentBattle.groupId;
            MainGameController.RunningGame.RestorePageAction.Info["difficulty"] = _currentBattle.difficulty;
            MainGameController.RunningGame.RestorePageAction.Info["battle"] = _currentBattle;
            if (MainGameController.RunningGame.RestorePageAction.Info["explore"] != null) {
                MainGameController.RunningGame.RestorePageAction.PageId = RestorePageId.Explore;
            }

            if (MainGameController.RunningGame.RestorePageAction.PageId == RestorePageId.SubspaceStage) {
                MainGameController.RunningGame.RestorePageAction.Info["subspaceDifficulty"] = (int)_currentBattle.subspaceDifficulty;
            }
        }

        // On retry, checks AP. Only when the player has enough does it count another failed
        // attempt, flag the restore info as a retry and reload the main scene.
        result.OnRetry = delegate () {
            // Need Battle
            var needAP = _currentBattle.Meta.ApCost;
          
            var ap = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
            ap.CheckAP(needAP, new UnityEngine.Events.UnityAction(() => {
                if (me.APAmount >= needAP) {
                    SceneLoading.Show();

                    _currentBattle.failAttempts++;

                    MainGameController.RunningGame.RestorePageAction.Info["isRetry"] = true;
                    initMainSceneAndUnloadCaches();
                }
            }));
        };
    }
}

/*
 * On a player loss, GameOver first stops the attack coroutine and waits for the pets' attack and
 * death animations, unless a PVP result is being generated. It may then offer a gem-paid revive
 * through AskEaster. Last, it maps the SocketReason to a text, runs the mode's own GameOver, saves
 * story progress and calls battleEnd with a win or loss callback. AskEaster loops its confirm
 * dialog, routing the player to a gem shop or a short-of-gems notice. It posts the revive to the
 * server and, on success, enters GAME_EASTER and runs the mode's Easter or the co-op revive.
 * OnMoveEnd resumes play after a revive from stateBeforeDead, clearing _gameEnd and the wait flags
 * that GameOver left set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using GameEngine_Pet.Skill;
using UnityEngine;
using SimpleJSON;
using LitJson;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;

#pragma warning disable 0618

public partial class CoreGameSystem : MonoBehaviour {
	/// <summary>
	/// Ends the round after the player's team falls, runs death animations, offers a paid revive
	/// where allowed, then reports the loss. A second call is ignored once _gameEnd is set, unless
	/// force is true. couldReborn false (a quit, a disconnect) offers no revive.
	/// </summary>
	public virtual IEnumerator GameOver(SocketReason reason, bool couldReborn = true, bool force = false) {
		// _gameEnd stays set until OnMoveEnd clears it after a revive, so repeated loss signals in
		// one death do nothing unless force is passed.
		if (_gameEnd && !force)
			yield break;
		_gameEnd = true;
		_gameWin = false;
		GlobalSocket.Reason = reason;
		// Saved so OnMoveEnd can return to the interrupted state if the team is revived.
		stateBeforeDead = _gameState;
		changeGameState (GameState.GAME_WORKING);
		// Zero HP makes Mode.IsPlayerAlive false, so the check after AskEaster tells whether the
		// revive brought the team back.
		Mode.SetPlayerHP (0);
		if (coAttack != null) {
			StopCoroutine (coAttack);
			coAttack = null;
		}
		displayAvailableBlocks ();
		
		// When IsGenPVPResult is set, every animation wait is skipped and the result goes straight
		// on.
		if (!IsGenPVPResult) {
			WaitForEndOfFrame waitFrame = new WaitForEndOfFrame ();
			if (!pauseQuit) {
				bool attackDone = false;
				// Polls once per frame until no player pet is attacking; unlike the dying loop
				// below, this wait has no timeout.
				while (!attackDone) {
					attackDone = true;
					foreach (Pet pet in _playerPets) {
						attackDone &= !pet.isAttacking;
					}
					yield return waitFrame;
				}
			} // skip attacking animation if player quit battle.
			yield return new WaitForSeconds (0.2f);

			if (IsPVP && !m_IsQuickPVPMode) {
				yield return new WaitForSeconds (1f);
			}

			foreach (Pet pet in _playerPets) {
				pet.ImDead ();
			}
			
			bool dyingDone = false;
			// Caps the death animation wait at 3 seconds; the deadline is checked after the frame
			// yield, so the loop ends on the first frame at or past it.
			float dyingTimeout = Time.time + 3f;
			while (!dyingDone) {
				dyingDone = true;
				foreach (Pet pet in _playerPets) {
					dyingDone &= !pet.isDyingAnimating;							
				}
				
				yield return waitFrame;
				if (Time.time>=dyingTimeout)
					break;
			}

			ResetShake ();
		}
		
		// PVP never revives, and co-op revives only when coopCanRevive allows it; otherwise the
		// caller's value stands. For example, co-op with Config.coopHasEaster false gives false.
		couldReborn = couldReborn && (IsPVPBattle ? false : (IsCoopBattle ? coopCanRevive : true));
		
		// && binds tighter than ||, so this reads (IsPVPBattle && IsPVPReplay) || IsDeathMatch.
		if (IsPVPBattle && IsPVPReplay || IsDeathMatch) {
			//Arenamatch replay or Deathmatch Attack case, don't Revive.
		} else {
			if (Config.hasEaster && couldReborn && !IsGuildBoss) {
				// An infinite limit makes AskEaster show no countdown and wait for the player's
				// choice.
				yield return StartCoroutine (AskEaster (float.PositiveInfinity));
				// On a revive, the loss is not reported: the count rises, the normal-mode mission2
				// marker is lost, and the coroutine exits here.
				if (Mode.IsPlayerAlive) {
					_playerRebornCount++;
					if (!IsCoopBattle && IsNormalBattle && modeNormal != null) {
						modeNormal.missionMarker.mission2 = false;
					}
					yield break;
				}
			} // do not ask Easter at GuildBoss.
			yield return new WaitForSeconds (1f);
			// The round-end log is sent only when no revive happened.
			sendRoundEndLogData();
		}
		
		// The text goes to both Mode.GameOver and battleEnd; GameWin and GameLose give an empty
		// string.
		string str = string.Empty;
		switch (reason) {
		case SocketReason.EnterFail:		str = "Coop Fail connect";		break;
		case SocketReason.PauseQuit:		str = "Pause Quit";				break;
		case SocketReason.GameWin:			str = string.Empty;				break;
		case SocketReason.GameLose:			str = string.Empty;				break;
		case SocketReason.LoseZero:			str = "Lose:Zero HP";			break;
		case SocketReason.LoseIce:			str = "Lose:Ice Block";			break;
		case SocketReason.LoseDeath:		str = "Lose:Death Block";		break;
		case SocketReason.LoseDisconnect:	str = "Coop Disconnected";		break;
		case SocketReason.MissControl:		str = "TimeOver Kicked";		break;
		case SocketReason.TimeOver:			str = "Timeout";	            break;
		case SocketReason.RoundOver:		str = "Over Round Limit";	    break;
		default:							str = string.Empty;				break;
		}
		yield return StartCoroutine (Mode.GameOver (str));
		
		// Only story stages record the chapter and a difficulty code; any other difficulty leaves
		// the stored code unchanged.
		if (_currentBattle.SType == StageType.Story) {
			PlayerPrefs.SetString ("LastBattleChapter", _currentBattle.groupId.ToString ());
			if (_currentBattle.difficulty == ChapterDifficulty.Normal) {
				PlayerPrefs.SetInt ("LastBattleDifficulty", 0);		
			} else if (_currentBattle.difficulty == ChapterDifficulty.Hard) {
				PlayerPrefs.SetInt ("LastBattleDifficulty", 1);		
			} else if (_currentBattle.difficulty == ChapterDifficulty.Expert) {
				PlayerPrefs.SetInt ("LastBattleDifficulty", 2);		
			} // 0,1,2 indicates Chapter.Type.Normal, Chapter.Type.Hard, Chapter.Type.Expert, in PlayerPrefs.
		}
		
		if (IsGenPVPResult) {
			battleEnd (null, string.Empty);
		} else if (IsDeathMatch) {
			DeathMatchBattleEnd();
		} else if (IsPVPBattle && IsPVPReplay) {
			// When the recorded opponent is the current player, the replay ends through
			// afterBattleWin.
			if (_currentBattle.Meta.OpponentData.UserID != null && _currentBattle.Meta.OpponentData.UserID.Equals(MainGameController.RunningGame.playerInfo.UserID)) {
				battleEnd (afterBattleWin, string.Empty);
			} else {
				battleEnd (afterGameLost, string.Empty);
			}
		} else {
			if (IsNormalBattle) {
				// Gold and item stages end through afterBattleWin even on a loss; the yield break
				// keeps afterGameLost from also running.
				if (modeNormal.IsStageGold() || modeNormal.IsStageItem())   {
					battleEnd(this.afterBattleWin, string.Empty);
					yield break;
				}
			}
			battleEnd(this.afterGameLost, str);
		}
	} // GameOver.


	protected virtual IEnumerator AskEaster (float limitTime) {
		bool reborn = false;
		// The cost is read once, and every pass of the loop below compares it to the current gems.
		int cost = GetReviveCost();
		
		bool wait, reborn_conti;
		bool enoughMoney = false;
		WaitForEndOfFrame wor = new WaitForEndOfFrame ();

		do {
			reborn_conti = false;

			enoughMoney = me.GemsAmount >= cost;
			// Short of gems while the shop is blocked by the guide, the loop exits without a
			// dialog and reborn stays false.
			if (!enoughMoney && MainGameController.RunningGame.dict_blockSysGuide.ContainsKey(GameSystemBlocker.BlockedSystemType.Shop)) {
				reborn = false;
				break;
			}

			bool askTimer = (!float.IsInfinity(limitTime));
			float timerEnd = (!askTimer) ? 0 : Time.time + limitTime;
			UILabel labelConfirm = null;
			string labelConfirmOri = string.Empty;
			
			wait = true;
			UIAlert alert = Utility.ShowConfirmPurchaseDialog(Localization.Get ("battle_lose"),
				Localization.Get ("battle_reborn_alert"),
				RewardType.Gem,
				cost,
				string.Empty,
				delegate {
				wait = false;
				reborn = true;
			},
			delegate {
				wait = false;
				reborn = false;
				if (IsCoopBattle) {
					Utility.CloseLastAlert ();
				}
			}, false, string.Empty);
			
			if (alert.buttonConfirm != null) {
				// The UILocalize component is destroyed so it does not replace the text set here.
				UILabel title = alert.buttonConfirm.transform.FindHiddenComponent<UILabel> ("Label");
				labelConfirm = title;
				if (title != null) {
					UILocalize loc = title.GetComponent<UILocalize> ();
					if (loc != null) {
						Destroy (loc);
					}
					labelConfirmOri = (title.text = Localization.Get ("battle_reborn"));
				}
			}

			if (alert.buttonCancel != null) {
				UILabel title = alert.buttonCancel.transform.FindHiddenComponent<UILabel> ("Label");
				if (title != null) {
					UILocalize loc = title.GetComponent<UILocalize> ();
					if (loc != null) {
						Destroy (loc);
					}
					title.text = Localization.Get ("battle_giveup");
				}
			}
			
			yield return wor;
			// One frame is awaited so the alert exists before it is moved forward and made to
			// block touches.
			alert.panel.transform.localPosition = new Vector3 (0, 0, -120);
			alert.transform.Reset ();
			alert.TouchBlocker (true);

			while (wait) {
				
				// A lost co-op socket (when not switched to single) closes the dialog and leaves
				// the wait.
				if (IsCoopBattle && !switchToSingle && IsSocketDisconnected) {
					Utility.CloseAlert (alert, true, false);
					alert = null;
					break;
				}
				if (askTimer && labelConfirm != null) {
					// Appends the seconds left, rounded up: with 4.2 s remaining the label shows 5
					// in the colour markup.
					labelConfirm.text = labelConfirmOri + "([FF4d4d]" + Mathf.CeilToInt (timerEnd - Time.time) + "[-])";
				}
				
				// A disabled alert panel is re-enabled each frame, keeping the choice on screen.
				if (alert && !alert.panel.enabled) {
					alert.gameObject.SetActive (true);
					alert.panel.enabled = true;
					alert.panelBox.enabled = true;
				}
				
				yield return wor;

				if (askTimer && Time.time >= timerEnd) {
					Utility.CloseAlert (alert, true, true);
					alert = null;
					Utility.CloseLastAlert ();
					break;
				}
			}
			
			yield return new WaitForSeconds (0.5f);
			
			// Confirmed without enough gems: the revive cannot go ahead until gems are bought.
			if (reborn && !enoughMoney) {
				if (_currentBattle != null) {
					_currentBattle.reviveGems += cost;
				}
				wait = true;

				// Co-op only shows the shortfall and cancels the revive; no shop is offered
				// mid-match.
				if (IsCoopBattle) {
					showMsgBox = Utility.ShowAlertMessageBox (Localization.Get ("battle_lose"),
						Localization.Get ("GemNoEnoughTitle") + Environment.NewLine + Localization.Format ("battle_reborn_require", me.GemsAmount, cost),
						string.Empty, delegate {
						wait = false;
					}, NGUIText.Alignment.Center, 0);
					
					yield return new WaitForEndOfFrame ();
					showMsgBox.panel.transform.localPosition = new Vector3 (0, 0, -120);
					showMsgBox.transform.Reset ();
					showMsgBox.TouchBlocker (true);
					reborn = false;
				} else {
					// Single play offers the gem shop; waitBuy clears when the shop closes or the
					// offer is refused.
					bool waitBuy = true;
					showMsgBox = Utility.ShowConfirmDialog(Localization.Get ("GemNoEnoughTitle"),
						Localization.Get ("GemNoEnoughAndAskMessage"), delegate {
						Utility.ShowGemShopDialog(true, delegate { waitBuy = false; });
					}, delegate {
						Utility.CloseLastAlert();
						showMsgBox = null;
						reborn = false;
						waitBuy = false;
					}, true, false);
					
					yield return new WaitForEndOfFrame ();
					showMsgBox.panel.transform.localPosition = new Vector3 (0, 0, -120);
					showMsgBox.transform.Reset ();
					showMsgBox.TouchBlocker (true);

					// Leaves only once showMsgBox is null and waitBuy is false.
					while (showMsgBox != null || waitBuy) {
						yield return wor;
					}
					
					wait = false;
					// Gems are re-read after the shop so a purchase can make the revive
					// affordable.
					enoughMoney = me.GemsAmount >= cost;
				}
				
				while (wait) {
					yield return null;
				}
				
				yield return new WaitForSeconds(0.5f);
				
				// Still confirmed but still short, so the dialog is shown again.
				if (reborn && !enoughMoney) {
					reborn_conti = true;
				}
			}

		} while (reborn_conti);
		
		if (reborn) {
			string error = string.Empty;
			wait = true;
			
			Hashtable data = new Hashtable ();
			data ["battle_log_id"] = BattleManager.GetCurrentBattle ().Meta.BattleLogId;
			data ["is_coop"] = (IsCoopBattle) ? "1" : "0";
			if (IsCoopBattle) {
				data ["room_id"] = GlobalSocket.Room.lobbyId.ToString ();
			}
			
			// The revive is confirmed with the server; in co-op the room id is sent as well.
			APIRequest request = new APIRequest (APIPath.BattleReborn, NetworkHandler.HTTP_METHOD_POST, data);
			Utility.showLoadingIndicator(false, 0.5f);
			APIRequester.Instance.SendAPIRequestWithResponse (request,
				delegate( SimpleJSON.JSONNode node) {
				wait = false;
				if (IsCoopBattle) {
					Utility.CloseLastAlert ();
				}
			}, delegate( WWW www, APIError apiError) {
				wait = false;
				error = apiError.message;
			}, null, 10f, true
			);
			
			while (wait) {
				yield return null;
			}
			Utility.hideHalfLoadingIndicator();

			// Any error message from the request cancels the revive and is shown to the player.
			reborn = reborn & string.IsNullOrEmpty (error);

			if (!reborn) {
				Utility.ShowAlertMessageBox (Localization.Get ("notice"), error, string.Empty, null, NGUIText.Alignment.Center, 0);
			}
		}
		
		if (reborn) {
			UserActivityStream.Instance.UseGemOnFeature ("Revive_" + Mode.ToString(), cost);
			
			// GAME_EASTER marks the revive in progress, and the attack coroutine is stopped again
			// before play resumes.
			changeGameState(GameState.GAME_EASTER);
			
			if (coAttack != null) {
				StopCoroutine (coAttack);
				coAttack = null;
			}
			
			if (IsCoopBattle) {
				// A co-op player who is disconnected, has left, or is already switched continues
				// as single play via Coop_LinkMatch.
				if (switchToSingle || IsSocketDisconnected || hadLeave ) {
					coopWaitEaster = true;
					Coop_LinkMatch linkmatch = this as Coop_LinkMatch;
					linkmatch.SwitchToCoopSingle(true);
				}
			}
			
			// In live co-op the revive is announced and this waits until coopWaitEaster is
			// cleared, then coopShouldReborn is set.
			if (IsCoopBattle  && !switchToSingle) {
				coopWaitEaster = true;
				Coop_Revive(true);
				while (coopWaitEaster) {
					yield return null;
				}
				coopShouldReborn = true;
			} else {
				yield return StartCoroutine (currentMode.Easter ());
			}
		} else {
			if (IsCoopBattle  && !switchToSingle) {
				// Declining in live co-op is still reported so the other side can go on.
				Coop_Revive(false);
			}
		}
	} // AskEaster
	
	// A revive is offered in co-op only where the co-op settings allow it.
	protected bool coopCanRevive {
		get { return Config.coopHasEaster; }
	}

	// One end-of-frame wait, kept to be yielded again.
	protected readonly WaitForEndOfFrame WFT_WaitEnd = new WaitForEndOfFrame();

	/// <summary>
	/// Runs with isRevive set and resumes from stateBeforeDead once the revived team is back in
	/// place.
	/// </summary>
	private IEnumerator OnMoveEnd (bool force = false) {
		GameState beforeState = stateBeforeDead;
		isRevive = true;
		
		yield return WFT_WaitEnd;
		
		Field field = _top_field.GetComponent <Field> ();
		if (field != null) {
			field.resumeDarkPlay();
		}
		ResetShake ();

		// to remove con't play/reward buff after reborn
		foreach (Pet allyPet in _playerPets) {
			// The removed buffs are copied, and ended buffs are purged only when at least one
			// negative buff was removed.
			List<Status_Buff> rmlst = new List<Status_Buff> (allyPet.RemoveNegativeBuffs ()); // clear negative buffs only
			if (rmlst.Count > 0)
				allyPet.RemoveEndedBuffs ();
		}
		
		if (Config.battlePetMoveIn) {
			// The holder is placed off to the side, then tweened to the origin; the wait adds 0.2
			// s to the move-in time before the pets are repositioned.
			_PetHoldPlayers.transform.localPosition = new Vector3 (-ECoreGameComp.PET_HOLDER_ORI_LOCATION, 0, 0);
			foreach (Pet pet in _playerPets) {
				pet.transform.localPosition = pet._standbyPosition;
				pet.ImNotHollowMan ();
			}
			PlayWalkingAnimation (_playerPets , true);
			var tween = TweenPosition.Begin (_PetHoldPlayers, Config.battlePetMoveInTime, Vector3.zero);
			tween.SetOnFinished (delegate {
				Destroy (tween);
			});
			yield return new WaitForSeconds (Config.battlePetMoveInTime + 0.2f);
			foreach (Pet pet in _playerPets) {
				pet.ImNotHollowMan ();
				pet.StartCoroutine(pet.resetPostionAfterDelay(0f));
			}
			yield return new WaitForSeconds (0.5f);
		}
		
		// A death during block destruction, or with no moves left, resumes as an attack phase.
		if (beforeState == GameState.GAME_DESTROYING_BLOCK || MoveGetRemain () <= 0) {
			beforeState = GameState.GAME_ATTACKING;
		}
		// These flags are cleared so the turn logic does not wait on work left over from before
		// the death, and a later GameOver can run.
		_gameEnd = false;
		destroyWaiting = false;
		waitAttackNormal = false;
		waitAttackSkill = false;
		attackWaiting = false;
		_onFinishedBlocksDropDown = true;
		
		// When a block swap is in progress it is ended, and in single play the earlier state is
		// then not restored.
		bool swapping = isSwapBlock;
		if (swapping) {
			EndSwapBlock ();
		}
		
		if (IsCoopBattle) {
			if (beforeState == GameState.GAME_ATTACKING) {
				yield return new WaitForSeconds (0.3f);
			}
			// A co-op revive mid-turn rebuilds the board, and finishes the drop-down if blocks
			// were being destroyed.
			if (beforeState == GameState.GAME_PLAYING || beforeState == GameState.GAME_DESTROYING_BLOCK) {
				PopAll (true);
				displayAvailableBlocks ();
			}
			
			if (beforeState == GameState.GAME_DESTROYING_BLOCK) {
				onBlockDropDownFinished ();
			}
			
			if (beforeState == GameState.GAME_SKILL_PLAYING && isAllEnemyDead (true)) {
				changeGameState (GameState.GAME_WORK);
			}

			// The co-op round advances, and the move counter is refreshed from the move limit.
			Mode.StepRound ();
			_moveCountLabel.text = MoveGetLimit (true).ToString ();
			
			if (rebornIOEvent != null) {
				StartCoroutine (OnGameState (rebornIOEvent, false));
			}
		} else {
			if (!swapping) {
				// Single play restores the earlier state, then redraws the board, moves to
				// GAME_WORK if all enemies are dead, or ends the round.
				changeGameState (beforeState);
				if (beforeState == GameState.GAME_PLAYING) {
					PopAll (true);
					displayAvailableBlocks ();
				} else if (isAllEnemyDead (true)) {
					changeGameState (GameState.GAME_WORK);
				} else {
					roundEnd ((int) Mode.round);
				}
			}
		}
			                
		// Returning to play with no moves left would leave no turn, so the moves are reset.
		if (_gameState == GameState.GAME_PLAYING && MoveGetRemain () <= 0) {
			MoveReset (true);
		}
		isRevive = false;
	}
}

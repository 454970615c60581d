/*
 * Runs the finals match tab of a death-match screen. Setup builds two player cells, opens the
 * match or schedule tab and calls StatusUpdate. StatusUpdate either shows the pre-finals notice or
 * hands off to GetBattleContent. GetBattleContent refreshes season info when a phase was loaded
 * before, then lays out the UI for the current phase, loads the two finalists' battle data into
 * the cells and keeps them in targetFinalPlayers. While enabled, Update ticks once a second to
 * refresh the countdown, re-run StatusUpdate when the phase ends, and call Replay when a lock
 * phase reaches zero. The tab handlers swap the match, bet and schedule panels and turn Update on
 * or off.
 */
using GameEngine_Battle;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DeathMatchFinalMatchPage : MonoBehaviour
{
	public DeathMatchManager manager;

	public TabBar tabBar;

	public UILabel m_LabeRemainTime;

	[Header("Match")]
	public UIWidget matchWidget;

	public UILabel titleLabel;

	public UILabel timeLabel;

	public UILabel autoStartLabel;

	public GameObject versusGo;

	public UIButton replayCurrectButton;

	public GameObject battleProcessIcon;

	public UIButton teamEditButton;

	public UILabel finalsNoticeLabel;

	public GameObject finalsNotice;

	public GameObject playerPrefab;

	public DeathMatchPlayerCell[] playerCells = new DeathMatchPlayerCell[2];

	/// <summary>
	/// Format key for the countdown label, set per phase in GetBattleContent; it stays empty until
	/// the first load.
	/// </summary>
	private string _timeRemainText = string.Empty;

	/// <summary>
	/// End of the current phase in server time. It starts at MaxValue so the "phase is over" checks
	/// stay false until it is computed.
	/// </summary>
	private DateTime _phaseEndTime = DateTime.MaxValue;

	/// <summary>
	/// The two finalists shown in the cells, filled by the battle data callback. OnClick_EditTeam,
	/// Replay and WillBeBack read them.
	/// </summary>
	private DeathMatchFinalPlayerInfo[] targetFinalPlayers = new DeathMatchFinalPlayerInfo[2];

	/// <summary>
	/// Time.time of the last Update tick, used to limit Update to one tick per second.
	/// OnClick_Match resets it to 0 so the next tick runs at once.
	/// </summary>
	private float _time;

	/// <summary>
	/// Phase recorded at the last load. It stays 0 until a load finishes, which keeps Update idle
	/// and makes GetBattleContent skip the season-info refresh.
	/// </summary>
	private DeathMatchType lastPhaseType;

	[Header("Betting")]
	public UIWidget betWidget;

	public GameObject betNotStartNotice;

	[Header("Schedule")]
	public UIWidget scheduleWidget;

	public DeathMatchFinalsSchedulePage schedulePage;

	public DeathMatchBattlePage battlePage;

	public void Update()
	{
		if (manager != null && lastPhaseType != 0 && Time.time - _time > 1f)
		{
			DateTime serverTime = GameTime.Instance.ServerTime;
			// When the phase has ended, state is refreshed, but not while the schedule panel is
			// showing.
			if (serverTime > _phaseEndTime && !scheduleWidget.isActiveAndEnabled)
			{
				StatusUpdate(forceUpdate: false);
			}
			TimeSpan timeSpan = _phaseEndTime - serverTime;
			int remainSeconds = (int)timeSpan.TotalSeconds;
			// Remove(8) keeps the hh:mm:ss part of the TimeSpan text, so "00:05:30.4000000"
			// becomes "00:05:30".
			m_LabeRemainTime.text = Localization.Format(_timeRemainText, timeSpan.ToString().Remove(8));
			// With under ten seconds left in a lock phase, the versus marker gives way to an
			// auto-start countdown. Once the time goes negative, the countdown is hidden.
			if (remainSeconds < 10)
			{
				if (remainSeconds >= 0)
				{
					switch (manager.PhaseStatus)
					{
					case DeathMatchType.FINAL_32_LOCK:
					case DeathMatchType.FINAL_16_LOCK:
					case DeathMatchType.FINAL_8_LOCK:
					case DeathMatchType.FINAL_4_LOCK:
					case DeathMatchType.FINAL_LOCK:
						if (!autoStartLabel.gameObject.activeSelf)
						{
							autoStartLabel.gameObject.SetActive(true);
						}
						if (versusGo.activeSelf)
						{
							versusGo.gameObject.SetActive(false);
						}
						// Replay disables this component, so the zero tick starts the replay only
						// once.
						if (remainSeconds == 0)
						{
							Replay();
						}
						autoStartLabel.text = Localization.Format("autoMatchWaitting", remainSeconds);
						break;
					}
				}
				else
				{
					autoStartLabel.gameObject.SetActive(false);
				}
			}
			else if (autoStartLabel.gameObject.activeSelf)
			{
				autoStartLabel.gameObject.SetActive(false);
			}
			_time = Time.time;
		}
	}

	public void Setup()
	{
		manager = DeathMatchManager.instance;
		for (int i = 0; i < 2; i++)
		{
			if (playerCells[i] == null)
			{
				// Cells are created only when missing, so Setup can run again without duplicating
				// them. The first cell sits at y 58, above the second at y -158.
				playerCells[i] = UnityEngine.Object.Instantiate(playerPrefab, matchWidget.transform).GetComponent<DeathMatchPlayerCell>();
				if (i == 0)
				{
					playerCells[i].transform.localPosition = new Vector3(0f, 58f, 0f);
				}
				else
				{
					playerCells[i].transform.localPosition = new Vector3(0f, -158f, 0f);
				}
			}
		}
		StatusUpdate();
		// After the final result, the match tab is grayed and the schedule opens instead. Default
		// index 2 is the schedule tab in OnTabBarClicked.
		if (manager.PhaseStatus > DeathMatchType.FINAL_RESULT)
		{
			OnClick_Schedule();
			schedulePage.tabBar.defaultClickIndex = 1;
			tabBar.defaultClickIndex = 2;
			tabBar.TabBtns[0].Button.defaultColor = Color.gray;
		}
		else
		{
			OnClick_Match();
		}
		tabBar.OnTabBarSelected = OnTabBarClicked;
		tabBar.OnTabBarSelectedChecking = OnTabBarSelectedChecking;
	}

	public void StatusUpdate(bool forceUpdate = false)
	{
		// Each of the three checks toggles only on a mismatch. The match panel hides and the
		// finals notice shows only during GEN_FINAL_32. The countdown shows only before
		// FINAL_RESULT.
		if (matchWidget.gameObject.activeSelf != (manager.PhaseStatus != DeathMatchType.GEN_FINAL_32))
		{
			matchWidget.gameObject.SetActive(!matchWidget.gameObject.activeSelf);
		}
		if (finalsNotice.gameObject.activeSelf != (manager.PhaseStatus == DeathMatchType.GEN_FINAL_32))
		{
			finalsNotice.SetActive(manager.PhaseStatus == DeathMatchType.GEN_FINAL_32);
		}
		if (m_LabeRemainTime.gameObject.activeSelf != (manager.PhaseStatus < DeathMatchType.FINAL_RESULT))
		{
			m_LabeRemainTime.gameObject.SetActive(manager.PhaseStatus < DeathMatchType.FINAL_RESULT);
		}
		// Any other phase, or GEN_FINAL_32 past its end, turns Update off until the asynchronous
		// load in GetBattleContent turns it back on.
		if (manager.PhaseStatus != DeathMatchType.GEN_FINAL_32 || GameTime.Instance.ServerTime > _phaseEndTime)
		{
			base.enabled = false;
			GetBattleContent(forceUpdate);
			return;
		}
		if (!manager.IsUnLock)
		{
			finalsNoticeLabel.text = "[362E2BFF]" + Localization.Format("unlock_require_18", manager.unlockRank) + "[-]";
		}
		else if (manager.IsJoinFinals())
		{
			finalsNoticeLabel.text = Localization.Format("JoinFinalsMessage", manager.ownPlayer.lastQualifieRank);
		}
		else
		{
			finalsNoticeLabel.text = Localization.Format("NotJoinFinalsMessage", manager.ownPlayer.lastQualifieRank);
		}
		lastPhaseType = DeathMatchType.GEN_FINAL_32;
		// Phases are treated as equal slots of final32UpdateSecond counted from enum value 6. With
		// a 60 s slot, a phase of value 8 ends 60 × 3 = 180 s after final32PrepareTime.
		// GetBattleContent uses the same formula.
		_phaseEndTime = manager.final32PrepareTime.AddSeconds(manager.final32UpdateSecond * ((int)(manager.PhaseStatus - 6) + 1));
		base.enabled = true;
	}

	public void GetBattleContent(bool forceUpdate)
	{
		// Lays out the panel for the current phase and loads the pair's battle data. It runs
		// directly on the first load, or after a season-info refresh.
		System.Action GetBattleData = delegate
		{
			bool canEditTeam = false;
			if (battlePage != null)
			{
				battlePage.enabled = true;
			}
			switch (manager.PhaseStatus)
			{
			case DeathMatchType.FINAL_32_PREP:
			case DeathMatchType.FINAL_16_PREP:
			case DeathMatchType.FINAL_8_PREP:
			case DeathMatchType.FINAL_4_PREP:
			case DeathMatchType.FINAL_PREP:
				if (!matchWidget.gameObject.activeSelf)
				{
					matchWidget.gameObject.SetActive(true);
				}
				if (finalsNotice.gameObject.activeSelf)
				{
					finalsNotice.SetActive(false);
				}
				_timeRemainText = "BeforeEditTeamEnd";
				versusGo.SetActive(true);
				replayCurrectButton.gameObject.SetActive(false);
				battleProcessIcon.gameObject.SetActive(false);
				// Team editing is possible only in the PREP phases; canEditTeam drives both the
				// button sprite and isEnabled below.
				canEditTeam = true;
				break;
			case DeathMatchType.FINAL_32_LOCK:
			case DeathMatchType.FINAL_16_LOCK:
			case DeathMatchType.FINAL_8_LOCK:
			case DeathMatchType.FINAL_4_LOCK:
			case DeathMatchType.FINAL_LOCK:
				_timeRemainText = "BeforeBattleStart";
				versusGo.SetActive(true);
				replayCurrectButton.gameObject.SetActive(false);
				battleProcessIcon.gameObject.SetActive(false);
				break;
			case DeathMatchType.FINAL_32_START:
			case DeathMatchType.FINAL_16_START:
			case DeathMatchType.FINAL_8_START:
			case DeathMatchType.FINAL_4_START:
			case DeathMatchType.FINAL_START:
				_timeRemainText = "InBattleProcess";
				versusGo.SetActive(false);
				replayCurrectButton.gameObject.SetActive(false);
				battleProcessIcon.gameObject.SetActive(true);
				Utility.ResetRenderOrder(battleProcessIcon.gameObject, 5);
				break;
			case DeathMatchType.FINAL_32_RESULT:
			case DeathMatchType.FINAL_16_RESULT:
			case DeathMatchType.FINAL_8_RESULT:
			case DeathMatchType.FINAL_4_RESULT:
				_timeRemainText = "WaitNextBattle";
				versusGo.SetActive(false);
				replayCurrectButton.gameObject.SetActive(true);
				battleProcessIcon.gameObject.SetActive(false);
				break;
			// FINAL_RESULT leaves _timeRemainText unchanged and hides the countdown.
			case DeathMatchType.FINAL_RESULT:
				autoStartLabel.gameObject.SetActive(false);
				m_LabeRemainTime.gameObject.SetActive(false);
				battleProcessIcon.gameObject.SetActive(false);
				replayCurrectButton.gameObject.SetActive(true);
				break;
			default:
				m_LabeRemainTime.text = Localization.Get("ended");
				autoStartLabel.gameObject.SetActive(false);
				break;
			}
			teamEditButton.normalSprite = (canEditTeam ? "Common Button_Circle2" : "Common Button_Circle3");
			teamEditButton.isEnabled = canEditTeam;
			_phaseEndTime = manager.final32PrepareTime.AddSeconds(manager.final32UpdateSecond * ((int)(manager.PhaseStatus - 6) + 1));
			List<DeathMatchFinalPlayerInfo> playerInfos = manager.TargetFinalsPlayerInfos();
			// Fewer than two entries leaves the cells and targetFinalPlayers untouched.
			if (playerInfos.Count > 1)
			{
				titleLabel.text = manager.GetCureentFinalsTitle(playerInfos[0], playerInfos[1]);
				int refreshGroupID = playerInfos[0].groupId;
				// status is the larger of the two entries' status values; the result phases below
				// compare each entry against it.
				int status = (playerInfos[0].status <= playerInfos[1].status) ? playerInfos[1].status : playerInfos[0].status;
				// The edit-team button shows only when the local user is one of the pair.
				bool active = playerInfos[0].userId == MainGameController.RunningGame.playerInfo.UserID || playerInfos[1].userId == MainGameController.RunningGame.playerInfo.UserID;
				teamEditButton.gameObject.SetActive(active);
				manager.GetFinalBattleData(refreshGroupID, playerInfos, delegate(List<DeathMatchPlayer> players)
				{
					// Update stays off in REWARD. Recording lastPhaseType here starts Update and
					// makes later loads refresh season info first.
					base.enabled = (manager.PhaseStatus != DeathMatchType.REWARD);
					lastPhaseType = manager.PhaseStatus;
					for (int i = 0; i < players.Count; i++)
					{
						if (playerCells.Length > i)
						{
							DeathMatchPlayerCell cell = playerCells[i];
							DeathMatchPlayer player = players[i];
							// For the local user, the manager's own-player object replaces the
							// fetched one.
							if (player.uid == DeathMatchManager.instance.ownPlayer.uid)
							{
								player = DeathMatchManager.instance.ownPlayer;
							}
							switch (manager.PhaseStatus)
							{
							case DeathMatchType.FINAL_RESULT:
							case DeathMatchType.SEASON_END:
							case DeathMatchType.REWARD:
							case DeathMatchType.FINAL_32_RESULT:
							case DeathMatchType.FINAL_16_RESULT:
							case DeathMatchType.FINAL_8_RESULT:
							case DeathMatchType.FINAL_4_RESULT:
								// In result phases the entry with the lower status wins and the
								// other loses. For example, statuses 1 and 2 give Win and Lose,
								// while equal statuses leave both Pending.
								if (playerInfos[i].status < status)
								{
									player.battleStauts = BattleResultStatus.Win;
								}
								else if (playerInfos[0].status != playerInfos[1].status)
								{
									player.battleStauts = BattleResultStatus.Lose;
								}
								else
								{
									player.battleStauts = BattleResultStatus.Pending;
								}
								break;
							default:
								player.battleStauts = BattleResultStatus.Pending;
								break;
							}
							cell.SetupPlayerData(player);
							cell.onClickCell = delegate
							{
								// Clicking a cell fetches that player's detail, then opens the
								// team detail of the captured player, which is the own-player
								// object for the local user.
								manager.GetFinal32playerDetail(refreshGroupID, player, delegate(DeathMatchPlayer opponentDetail)
								{
									if (player.uid == DeathMatchManager.instance.ownPlayer.uid)
									{
										player = DeathMatchManager.instance.ownPlayer;
									}
									manager.ShowPlayerTeamDetail(player);
								});
							};
							targetFinalPlayers[i] = playerInfos[i];
						}
					}
				}, delegate
				{
					Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("download_error_unknown"), string.Empty, delegate
					{
						MainSceneController.Instance.OnClick_PageMain();
					});
				});
			}
		};
		if (lastPhaseType != 0)
		{
			// Season info is refreshed first. If the phase hasn't moved and no forced refresh was
			// asked for, an error is shown and the user returns to the main page.
			manager.GetSeasonInfo(delegate(SimpleJSON.JSONNode respone)
			{
				if (lastPhaseType != manager.PhaseStatus || forceUpdate)
				{
					GetBattleData();
				}
				else
				{
					Utility.ShowAlertMessageBox(Localization.Get("notice"), Localization.Get("DeathMatchPhaseError"), string.Empty, delegate
					{
						MainSceneController.Instance.OnClick_PageMain();
					});
				}
			});
		}
		else
		{
			GetBattleData();
		}
	}

	public void OnClick_EditTeam()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		DeathMatchFinalPlayerInfo targetFinal = null;
		DeathMatchPlayerCell oppenentcell = null;
		// The opponent is the stored entry whose userId differs from the local user, and its cell
		// supplies the player data. This needs targetFinalPlayers filled by an earlier battle data
		// load.
		for (int i = 0; i < targetFinalPlayers.Length; i++)
		{
			if (targetFinalPlayers[i].userId != MainGameController.RunningGame.playerInfo.UserID)
			{
				targetFinal = targetFinalPlayers[i];
				oppenentcell = playerCells[i];
			}
		}
		manager.GetFinal32playerDetail(targetFinal.groupId, oppenentcell.playerData, delegate(DeathMatchPlayer opponentDetail)
		{
			manager.SwtichToSetTeam(oppenentcell.playerData);
		});
	}

	public void Replay()
	{
		// Skipped while the bet panel is open, or when both entries are the same reference,
		// including both null before any load. Update stays off during the replay; its callback
		// turns it back on and forces a refresh.
		if (!betWidget.gameObject.activeSelf && targetFinalPlayers[0] != targetFinalPlayers[1])
		{
			base.enabled = false;
			manager.CurrentFinalBattleStart(targetFinalPlayers[0], targetFinalPlayers[1], delegate
			{
				base.enabled = true;
				StatusUpdate(forceUpdate: true);
			});
		}
	}

	public void WillBeBack()
	{
		// On return, a forced refresh runs only when the schedule isn't showing and the local user
		// is in the current pair.
		if (!scheduleWidget.isActiveAndEnabled)
		{
			for (int i = 0; i < targetFinalPlayers.Length; i++)
			{
				if (targetFinalPlayers[i] != null && targetFinalPlayers[i].userId == MainGameController.RunningGame.playerInfo.UserID)
				{
					StatusUpdate(forceUpdate: true);
				}
			}
		}
	}

	public bool OnTabBarSelectedChecking(int index)
	{
		switch (index)
		{
		// The match tab is blocked after FINAL_RESULT. The bet tab is always blocked with a
		// "locked" popup. The schedule tab is always allowed, and other indices are rejected.
		case 0:
			if (manager.PhaseStatus > DeathMatchType.FINAL_RESULT)
			{
				PopupAlert.ShowAlertMessage(Localization.Get("DeathMatchSeasonEnd_2"), 2f);
				return false;
			}
			return true;
		case 1:
			PopupAlert.ShowAlertMessage(Localization.Get("locked"), 2f);
			return false;
		case 2:
			return true;
		default:
			return false;
		}
	}

	public void OnTabBarClicked(int index)
	{
		switch (index)
		{
		case 0:
			OnClick_Match();
			break;
		case 1:
			OnClick_Bet();
			break;
		case 2:
			OnClick_Schedule();
			break;
		}
	}

	public void OnClick_Match()
	{
		// Resetting _time makes the next Update tick at once. Update runs only before FINAL_ENTER.
		_time = 0f;
		base.enabled = (manager.PhaseStatus < DeathMatchType.FINAL_ENTER);
		matchWidget.gameObject.SetActive(manager.PhaseStatus != DeathMatchType.GEN_FINAL_32);
		scheduleWidget.gameObject.SetActive(value: false);
		betWidget.gameObject.SetActive(value: false);
		finalsNotice.SetActive(manager.PhaseStatus == DeathMatchType.GEN_FINAL_32);
	}

	public void OnClick_Bet()
	{
		betWidget.gameObject.SetActive(value: true);
		matchWidget.gameObject.SetActive(value: false);
		scheduleWidget.gameObject.SetActive(value: false);
		finalsNotice.SetActive(value: false);
		// The bet and schedule panels stop Update, so the countdown and auto replay run only on
		// the match panel.
		base.enabled = false;
	}

	public void OnClick_Schedule()
	{
		matchWidget.gameObject.SetActive(value: false);
		betWidget.gameObject.SetActive(value: false);
		scheduleWidget.gameObject.SetActive(value: true);
		schedulePage.Setup();
		finalsNotice.SetActive(value: false);
		base.enabled = false;
	}
}

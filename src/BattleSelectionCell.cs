/*
 * Fills one battle-stage cell from its BattleObject and the running player's data. It lets the
 * player cycle between detail, mission and restriction views, unlock the stage with key items, and
 * raid it using item 9004004. Start does all setup in one pass (icon, try counts, rewards, mission
 * crowns, New/Clear badge, lock overlay, pet restrictions), and it draws nothing when BattleObj is
 * null. The completed-mission count Start leaves in numOfCown decides raid eligibility in
 * UpdateRaidButtonStatus, so raid state is only meaningful after Start has run. Unlock and raid go
 * through a confirm dialog, then an API call; on success the callback updates local player data
 * and calls the owner's updateKeyDisplay or updateRaidTicketDisplay hook. RefreshBattleData adds a
 * given count to the stage's event battle record and redraws the remaining label and lock overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Battle;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class BattleSelectionCell : MonoBehaviour
{
    /// <summary>
    /// Order of the view cycle driven by SwitchDisplayMode: Detail goes to Mission, Mission to
    /// Restriction, and Restriction back to Detail.
    /// </summary>
    public enum DisplayMode
    {
        Detail = 0,
        Mission = 1,
        Restriction = 2
    }

    public delegate void OnSelectedDelgate(GameObject sender);
    public delegate void UpdateRaidTicketDisplay();
    public delegate void UupdateKeyDisplay();
    /// <summary>
    /// Invoked by OnCellSelected with this cell's GameObject; when it is unassigned, clicks play no
    /// sound and do nothing.
    /// </summary>
    public OnSelectedDelgate OnSelected;

    public UILabel NumberLabel;
    public UILabel NameLabel;
    public UILabel ApCostLabel;
    public UILabel WavesLabel;
    public UILabel CountLabel;
    public UILabel CountTitleLabel;
    public UIGrid TreasureBoxesGrid;
    public UI2DSprite IconSprite;
    public UILabel StageType;
    public UIGrid StagePetRestrictionGroup;
    public PetRestrictionIcon PetRestrictionIcon;
    public PetRestrictionDescription PetRestrictionDescriptionPrefeb;
    public UIGrid PetRestrictionDescriptionGrid;
    public GameObject PetRestrictionContainer;
    public UIGrid rewardGrid;
    public UIButton AddCountButton;
    public GameObject DetailContainerObj;
    public GameObject MissionContainerObj;
    public List<UISprite> Crowns = new List<UISprite>();
    public List<RewardIconController> rewardIcons = new List<RewardIconController>();
    public List<UISprite> MissionCrowns = new List<UISprite>();
    public List<UILabel> MissionDescLabels = new List<UILabel>();
    public BattleObject BattleObj;
    public UISprite m_LockSprite;
    public UILabel m_KeyLabel;
    public UILabel m_LevelUnlockLabel;
    public UI2DSprite keyIcon;
    public UIButton battleButton;
    public UIButton raidOneButton;
    public UIButton raidTenButton;
    public UI2DSprite ticketSprite1;
    public UI2DSprite ticketSprite2;
    public UILabel challengeLabel;
    public GameObject raidResultPopupPrefab;
    /// <summary>
    /// Gates UpdateRaidButtonStatus; while false, canRaid and canRaid10 stay false, so both raid
    /// clicks only show the warning alert.
    /// </summary>
    public bool hasRaidFunction = false;

    /// <summary>
    /// Called after a successful raid, and updateKeyDisplay after a successful unlock, so the owner
    /// can refresh its own counters; either may be left null.
    /// </summary>
    public UpdateRaidTicketDisplay updateRaidTicketDisplay;
    public UupdateKeyDisplay updateKeyDisplay;

    /// <summary>
    /// The player's event battle record for this stage, looked up in Start; null when the player
    /// has none, in which case remaining counts show the full limit.
    /// </summary>
    private DataEventBattle _dEBattle;

    /// <summary>
    /// Current view; always set by the switchTo methods, even when switchToRestriction has no
    /// container to show.
    /// </summary>
    public DisplayMode _mode = DisplayMode.Detail;

    /// <summary>
    /// Cached by UpdateRaidButtonStatus and read by the raid click handlers, so they reflect item
    /// counts as of the last refresh rather than the live count.
    /// </summary>
    private bool canRaid = false;
    private bool canRaid10 = false;

    public UISprite stageSprite;
    /// <summary>
    /// Kept so a later Start can disable the New badge's ping-pong tween before deciding the badge
    /// again.
    /// </summary>
    private TweenScale ts;
    /// <summary>
    /// Number of this stage's missions found completed in the player's mission data, counted in
    /// Start and compared with the mission count for the Clear badge and raid eligibility.
    /// </summary>
    private int numOfCown = 0;
    /// <summary>
    /// True while an unlock request is in flight, so OnLockedCellClicked ignores repeat clicks
    /// until either API callback clears it.
    /// </summary>
    private bool dailyUnlocking;

    private int raidTicketCost = 0;

    /// <summary>
    /// Resets to the detail view with the lock overlay hidden, then, when a BattleObj is assigned,
    /// builds every part of the cell in order; UpdateRaidButtonStatus must come after the crown
    /// count.
    /// </summary>
    public void Start()
    {
        DetailContainerObj.SetActive(true);
        MissionContainerObj.SetActive(false);

        if (PetRestrictionContainer != null) {
            PetRestrictionContainer.SetActive(false);
        }

        m_LockSprite.transform.parent.gameObject.SetActive(false);

        if (ticketSprite1 != null) {
            ticketSprite1.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(ServerSettingManager.Instance.dict_AllItemBaseInfo["9004004"].ItemIconPath, true);
        }

        if (ticketSprite2 != null) {
            // Copies the first ticket sprite, so a cell that assigns ticketSprite2 needs
            // ticketSprite1 assigned too.
            ticketSprite2.sprite2D = ticketSprite1.sprite2D;
        }

        if (BattleObj != null) {
            Utility.Log("Icon file Path: " + BattleObj.Meta.iconPath);
            NameLabel.text = Localization.Get(BattleObj.BattleName);
            ApCostLabel.text = BattleObj.Meta.ApCost.ToString();
            WavesLabel.text = BattleObj.WaveCount.ToString();
            NumberLabel.text = BattleObj.BattleNumber;


            // An icon already assigned in the prefab is kept; the type switch only fills an empty
            // one. Coop types fall back to the elite icon when Config.coopEnable is off.
            if (IconSprite.sprite2D == null) {
                string path = string.Empty;
                string label = string.Empty;
                switch (BattleObj.ssType) {
                    case "story":
                        path = "/battle/StoryIcon.png";
                        label = "stage_story";
                        break;
                    case "coop":
                    case "guild_coop":
                        if (Config.coopEnable) {
                            path = "/battle/CoopIcon.png";
                            label = "stage_coop";
                        } else {
                            path = "/battle/EliteIcon.png";
                            label = "stage_elite";
                        }
                        break;
                    case "normal":
                    case "elite":
                        // Within normal and elite stages, the listed stage ids get their own icon
                        // and an empty type label; any other id gets the elite icon.
                        switch (BattleObj.StageId) {		
                            case "34":
                                path = "/battle/Icon_QuestClub.png";
                                label = string.Empty;
                                break;
                            case "1069":
                                path = "/battle/Icon_QuestElemental.png";
                                label = string.Empty;
                                break;
                            case "40003":
                                path = "/battle/Icon_QuestEnergy.png";
                                label = string.Empty;
                                break;
                            case "40004":
                                path = "/battle/Icon_QuestCoin.png";
                                label = string.Empty;
                                break;
                            case "40005":
                                path = "/battle/Icon_QuestGift.png";
                                label = string.Empty;
                                break;
                            default:
                                path = "/battle/EliteIcon.png";
                                label = Localization.Get("elite");
                                break;
                        }
                        break;
                    case "evo":
                        path = "/battle/EvoIcon.png";
                        label = "stage_evo";
                        break;
                    case "coin":
                        path = "/battle/Coin.png";
                        label = "stage_coin";
                        break;
                    default:
                        path = "/battle/StoryIcon.png";
                        label = "stage_story";
                        break;
                }
                IconSprite.sprite2D = AssetsManager.CreateSpriteFromDocumentPath(path, true);
                UILocalize.Set(StageType, label);
            }
            // DailyEntering 0 means no daily cap: the tries line reads "no limit", or stays blank
            // for stages that need a key to unlock.
            if (BattleObj.Meta.DailyEntering == 0) {
                if (BattleObj.Meta.NeedUnlock) {
                    CountTitleLabel.text = string.Empty;
                    CountLabel.text = string.Empty;
                } else {
                    CountTitleLabel.text = Localization.Get("numberOfTries") + ":";
                    CountLabel.text = Localization.Get("noLimit");
                }
            } else {
                CountTitleLabel.text = Localization.Get("numberOfTries") + ":";
                // Shows the tries left in the current cycle of DailyEntering. With DailyEntering
                // 3, BattleCount 4 gives remain 1 and shows 2/3, while BattleCount 0, 3 or 6 give
                // remain 0 and show 3/3 through either branch.
                var remain = BattleObj.BattleCount % BattleObj.Meta.DailyEntering;
                if (BattleObj.BattleCount >= BattleObj.Meta.DailyEntering && remain == 0) {
                    CountLabel.text = BattleObj.Meta.DailyEntering + "/" + BattleObj.Meta.DailyEntering;
                } else {
                    CountLabel.text = (BattleObj.Meta.DailyEntering - remain) + "/" + BattleObj.Meta.DailyEntering;
                }
            }
            var idx = 0;

            var rewardPool = BattleObj.Meta.RewardsPool;

            // Stage 1003 with a null or empty reward pool gets a single coin reward of amount 1,
            // so its reward grid is not left empty.
            if (BattleObj.StageId == "1003") {
                if (rewardPool == null || rewardPool.Count == 0) {
                    rewardPool = new Dictionary<string, RewardData>();
                    var coin = new RewardData(RewardType.Coin, "coin", 1);
                    rewardPool.Add(coin.AssetId, coin);
                }
            }

            rewardGrid.RemoveAllChild();

            foreach (var reward in rewardPool) {
                // Each reward gets a fresh icon at 0.6 scale, drawn five depth steps above
                // NumberLabel with its amount label hidden, and is appended to rewardIcons.
                var rewardIcon = (Instantiate(Resources.Load("Prefabs/Common/RewardIconPrefab")) as GameObject).GetComponent<RewardIconController>();
                rewardIcon.SetupRewardData(reward.Value);
                rewardIcon.transform.parent = rewardGrid.transform;
                rewardIcon.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);

                rewardIcon.name = "RewardIcon_" + idx;
                rewardIcon.setDepth(NumberLabel.depth + 5);
                rewardIcon.CommonAmountLabel.gameObject.SetActive(false);
                rewardIcons.Add(rewardIcon);
                idx++;
            }
            rewardGrid.Reposition();

            var crownIndex = 0;
            numOfCown = 0;
            PlayerData me = MainGameController.RunningGame.playerInfo;
            for (int i = 0; i < Crowns.Count; i++) {
                // One crown is shown per mission; crowns beyond the stage's mission count are
                // hidden.
                Crowns[i].gameObject.SetActive(BattleObj.Meta.Missions.Count > i);
            }

            JArray currMissions = null;

            // Chapters 997 and 998 read mission progress from the event_battle_mission node, all
            // others from battle_mission; both are keyed by chapter id, then battle id, holding an
            // array of mission serial ids.
            if (BattleObj.ChapterId == "997" || BattleObj.ChapterId == "998") {
                foreach (var chpater in (JObject)me.MetaNode["event_battle_mission"]) {
                    if (chpater.Key != BattleObj.ChapterId) {
                        continue;
                    }

                    foreach (var stage in (JObject)chpater.Value) {
                        if (stage.Key != BattleObj.BattleId) {
                            continue;
                        }

                        currMissions = stage.Value.ToObject<JArray>();
                        break;
                    }
                }
            } else {
                foreach (var chpater in (JObject)me.MetaNode["battle_mission"]) {
                    if (chpater.Key != BattleObj.ChapterId) {
                        continue;
                    }
                    
                    foreach (var stage in (JObject)chpater.Value) {
                        if (stage.Key != BattleObj.BattleId) {
                            continue;
                        }
                        
                        currMissions = stage.Value.ToObject<JArray>();
                        break;
                    }
                }
            }

            // Resets every description and crown to the empty state first, so a re-run of Start
            // does not leave stale crowns lit. MissionCrowns must be at least as long as Crowns.
            foreach (var label in MissionDescLabels) {
                label.text = Localization.Get("none");
            }
            for (int i = 0; i < Crowns.Count; i++) {
                Crowns[i].spriteName = "Map_stage_starsx0";
                MissionCrowns[i].spriteName = "Map_stage_starsx0";
            }
            // Missions are laid out in order by crownIndex, so Crowns, MissionCrowns and
            // MissionDescLabels each need at least as many entries as the stage has missions. A
            // mission counts as done when any entry in the player's array has the same string form
            // as its SerialId.
            foreach (var m in BattleObj.Meta.Missions) {
                if (currMissions != null) {
                    foreach (var kw in currMissions) {
                        if (kw.ToString() == m.SerialId) {
                            Crowns[crownIndex].spriteName = "Map_stage_starsx1";
                            MissionCrowns[crownIndex].spriteName = "Map_stage_starsx1";
                            numOfCown++;
                            break;
                        }
                    }
                }
                // The description text comes from the system config's battle_mission_setting entry
                // for the mission id and is then localized.
                MissionDescLabels[crownIndex].text = Localization.Get(Config.CurrentSetting[ConfigKey.kSysConfig]
                                                                      ["battle_mission_setting"][m.MissionId]
                                                                      ["description"].Value);
                
                crownIndex++;
            }

            // Resets the badge and stops any earlier tween before the Clear and New checks; scale
            // is restored to one because the tween may have left it mid-pulse.
            stageSprite.gameObject.SetActive(false);
            if (ts != null) {
                ts.enabled = false;
            }
            stageSprite.transform.localScale = Vector3.one;

            // Clear needs every mission done and at least one mission, so a stage with no missions
            // never shows it.
            if (numOfCown == BattleObj.Meta.Missions.Count && BattleObj.Meta.Missions.Count > 0) {
                stageSprite.gameObject.SetActive(true);
                stageSprite.spriteName = "Clear";
            }

            // Checked after Clear, so an unplayed stage shows the pulsing New badge even if Clear
            // was set.
            if (!me.IsPlayedBattle(BattleObj.BattleId)) {
                stageSprite.gameObject.SetActive(true);
                stageSprite.spriteName = "New";
                ts = CommonMethod.scaleTo(stageSprite.gameObject, 
                                          EAnimation.BATTLE_SELECTION_NEW_ICON_SCALE,
                                          EAnimation.BATTLE_SELECTION_NEW_ICON_SCALE_TWEEN_DURATION, 0f,
                                          UITweener.Style.PingPong, UITweener.Method.EaseOut);
                ts.enabled = true;
            }

            UpdateRaidButtonStatus();

            if (MainGameController.RunningGame.playerInfo.DataEventBattleList.ContainsKey(BattleObj.BattleId)) {
                _dEBattle = MainGameController.RunningGame.playerInfo.DataEventBattleList[BattleObj.BattleId];
                // The record is checked against the stage's meta version before its counts are
                // used below.
                _dEBattle.CheckVersion(BattleObj.Meta.version);
            }
            // Only one remaining count is shown, picked in priority order: unlock amount, then
            // completion limit, then daily entries. For example, UnlockAmount 5 with UnlockCount 2
            // shows 3, and 5 when there is no record.
            if (BattleObj.Meta.UnlockAmount > 0) {
                challengeLabel.text = Localization.Get("unlockRemain") + ":" 
                    + (BattleObj.Meta.UnlockAmount - (_dEBattle == null ? 0 : _dEBattle.UnlockCount));
            } else if (BattleObj.Meta.CompleteLimit > 0) {
                challengeLabel.text = Localization.Get("challengeRemain") + ":" 
                    + (BattleObj.Meta.CompleteLimit - (_dEBattle == null ? 0 : _dEBattle.CompleteCount));
            } else if (BattleObj.Meta.DailyEntering > 0) {
                challengeLabel.text = Localization.Get("dailyChallengeRemain") + ":" 
                    + (BattleObj.Meta.DailyEntering - (_dEBattle == null ? 0 : _dEBattle.DailyCompleteCount));
            } 
            // Level lock wins over every other state: the overlay shows the lock and the required
            // level, with the key cost hidden.
            if (MainGameController.RunningGame.playerInfo.Level < BattleObj.Meta.UnlockLevel) { //check level
                m_LockSprite.enabled = true;
                m_LockSprite.transform.parent.gameObject.SetActive(true);
                keyIcon.gameObject.SetActive(false);
                m_KeyLabel.gameObject.SetActive(false);
                m_LevelUnlockLabel.gameObject.SetActive(true);
                m_LevelUnlockLabel.text = Localization.Format("levelLimitUnlock", BattleObj.Meta.UnlockLevel);
            } else { 
				// Key-unlock stages show the overlay until a record exists that is no longer
				// locked, with the key item's icon and amount as the unlock price.
				if (BattleObj.Meta.NeedUnlock) {
					m_LockSprite.enabled = true;
					m_LockSprite.transform.parent.gameObject.SetActive(_dEBattle == null || _dEBattle.IsLocked);

					RewardData reward = new RewardData();
                    reward.RewardType = RewardType.Item;
					reward.AssetId = BattleObj.Meta.KeyID;
					reward.Value = BattleObj.Meta.KeyAmount;
					ItemData item = RewardData.FindItemDataByRewardData(reward);
					if (item != null) {
						Sprite bg = AssetsManager.CreateSpriteFromDocumentPath(item.ItemIconPath, true);
						if (bg != null) {
							keyIcon.sprite2D = bg;
						}
					}

					m_KeyLabel.text = "x " + BattleObj.Meta.KeyAmount.ToString();
					m_LevelUnlockLabel.gameObject.SetActive(false);
				} else {
					// Once any positive limit is reached, the overlay is shown with the lock
					// sprite and all labels hidden. OnLockedCellClicked applies the same checks,
					// so such a cell does not open the unlock dialog.
					if (_dEBattle != null
						&& ((BattleObj.Meta.CompleteLimit > 0 
								&& _dEBattle.CompleteCount >= BattleObj.Meta.CompleteLimit)
							|| (_dEBattle.IsLocked
								&& BattleObj.Meta.UnlockAmount > 0 
								&& _dEBattle.UnlockCount >= BattleObj.Meta.UnlockAmount)
							|| (BattleObj.Meta.DailyEntering > 0 
								&& _dEBattle.DailyCompleteCount >= BattleObj.Meta.DailyEntering))) {
						m_LockSprite.transform.parent.gameObject.SetActive(true);
						m_LockSprite.enabled = false;
						keyIcon.gameObject.SetActive(false);
						m_KeyLabel.gameObject.SetActive(false);
						m_LevelUnlockLabel.gameObject.SetActive(false);
					} else {
						m_LockSprite.transform.parent.gameObject.SetActive(false);
					}
				}
            }

            StagePetRestrictionGroup.RemoveAllChild();
            PetRestrictionDescriptionGrid.RemoveAllChild();
            // Each pet restriction gets an icon and a description. All team restrictions share one
            // icon but get one description per type. A stage with neither gets a single
            // no-restriction description.
            if (this.PetRestrictionIcon != null && StagePetRestrictionGroup != null) {
                var restrictions = BattleObj.getPetRestrictions();
                foreach (PetRestriction preset in restrictions) {
                    var prestrictionIcon = Instantiate<PetRestrictionIcon>
                        (this.PetRestrictionIcon, StagePetRestrictionGroup.transform);
                    prestrictionIcon.transform.localScale = Vector3.one;
                    prestrictionIcon.setRestriction(preset);

                    if (PetRestrictionDescriptionPrefeb != null && PetRestrictionDescriptionGrid != null) {
                        var prdescription = Instantiate<PetRestrictionDescription>
                            (PetRestrictionDescriptionPrefeb, PetRestrictionDescriptionGrid.transform);
                        prdescription.setRestriction(preset);
                    }
                }
                var wholeteamRestriction = BattleObj.getTeamRestriction();
                if (wholeteamRestriction.Count > 0) {
                    var teamRestrictionIcon = Instantiate<PetRestrictionIcon>
                        (this.PetRestrictionIcon, StagePetRestrictionGroup.transform);
                    teamRestrictionIcon.setTeamRestriction();
                    foreach (string type in wholeteamRestriction) {
                        if (PetRestrictionDescriptionPrefeb != null && PetRestrictionDescriptionGrid != null) {
                            var prdescription = Instantiate<PetRestrictionDescription>
                                (PetRestrictionDescriptionPrefeb, PetRestrictionDescriptionGrid.transform);
                            prdescription.setTeamRestriction(type);
                        }
                    }
                }
                if (wholeteamRestriction.Count == 0 && restrictions.Count == 0) {
                    var prdescription = Instantiate<PetRestrictionDescription>
                        (PetRestrictionDescriptionPrefeb, PetRestrictionDescriptionGrid.transform);
                    prdescription.setRestriction(new PetRestriction(PetRestrictionType.NoRestriction));
                }
                StagePetRestrictionGroup.Reposition();
                if (PetRestrictionDescriptionGrid != null) {
                    PetRestrictionDescriptionGrid.Reposition();
                }
            }
        }
            
    }
    /// <summary>
    /// Recomputes raid eligibility from the current count of item 9004004 and the crown count. One
    /// raid needs at least one item and ten raids at least ten, and both need every mission done.
    /// Disabled buttons are tinted half grey in both the default and current sprite color.
    /// </summary>
    public void UpdateRaidButtonStatus()
    {
        if (hasRaidFunction)
        {
            int ticketCount = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey("9004004") ?
                MainGameController.RunningGame.playerInfo.itemDict["9004004"].ItemQTY : 0;

			canRaid = ticketCount > 0 && numOfCown == BattleObj.Meta.Missions.Count;
			canRaid10 = ticketCount > 9 && numOfCown == BattleObj.Meta.Missions.Count;

            raidOneButton.defaultColor = raidOneButton.GetComponent<UISprite>().color =
                canRaid ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);
            raidTenButton.defaultColor = raidTenButton.GetComponent<UISprite>().color =
                canRaid10 ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1.0f);

        }
    }

    /// <summary>
    /// Waits 0.2 s, tweens the badge back to scale one over 0.3 s, then waits a further 1.2 s.
    /// </summary>
    private IEnumerator stageSpriteAnimation()
    {
        yield return new WaitForSeconds(0.2f);
        CommonMethod.scaleTo(stageSprite.gameObject, Vector3.one, 0.3f, 0f, UITweener.Style.Once, UITweener.Method.Linear);
        yield return new WaitForSeconds(1.2f);
        
    }

	/// <summary>
	/// Advances one step around the DisplayMode cycle from the current _mode.
	/// </summary>
	public void SwitchDisplayMode()
	{
        switch (_mode)
        {
            case DisplayMode.Detail:
                switchToMission();
                break;
            case DisplayMode.Mission:
                switchToRestriction();
                break;
            case DisplayMode.Restriction:
                switchToDetail();
                break;
        }
        
	}
	/// <summary>
	/// The battle button is hidden in the mission and restriction views. switchToDetail shows it
	/// again.
	/// </summary>
	public void switchToMission()
    {
        _mode = DisplayMode.Mission;
        DetailContainerObj.SetActive(false);
        MissionContainerObj.SetActive(true);
        if (PetRestrictionContainer != null) {
            PetRestrictionContainer.SetActive(false);
        }
        battleButton.gameObject.SetActive(false);
    }
    /// <summary>
    /// The mode becomes Restriction even without a container. In that case the mission view stays
    /// on screen and the next SwitchDisplayMode goes straight to Detail.
    /// </summary>
    public void switchToRestriction()
    {
        _mode = DisplayMode.Restriction;
        if (PetRestrictionContainer != null)
        {
            _mode = DisplayMode.Restriction;
            DetailContainerObj.SetActive(false);
            MissionContainerObj.SetActive(false);
            battleButton.gameObject.SetActive(false);
            PetRestrictionContainer.SetActive(true);
        }
    }
    public void switchToDetail()
    {
		_mode = DisplayMode.Detail;
        DetailContainerObj.SetActive(true);
        battleButton.gameObject.SetActive(true);
        MissionContainerObj.SetActive(false);
        if (PetRestrictionContainer != null) {
            PetRestrictionContainer.SetActive(false);
        }
    }

    public void OnCellSelected()
    {
        if (OnSelected != null) {
            SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
            OnSelected(gameObject);
        }
    }

    /// <summary>
    /// Does nothing while an unlock request is pending, while the player's level is below
    /// UnlockLevel, or once any positive limit is used up. Otherwise it asks to confirm spending
    /// KeyAmount of the KeyID item.
    /// </summary>
    public void OnLockedCellClicked()
    {
		if (dailyUnlocking
			|| MainGameController.RunningGame.playerInfo.Level < BattleObj.Meta.UnlockLevel
			|| (_dEBattle != null && BattleObj.Meta.UnlockAmount > 0 
				&& _dEBattle.UnlockCount >= BattleObj.Meta.UnlockAmount)
			|| (_dEBattle != null && BattleObj.Meta.CompleteLimit > 0 
				&& _dEBattle.CompleteCount >= BattleObj.Meta.CompleteLimit)
			|| (_dEBattle != null && BattleObj.Meta.DailyEntering > 0 
				&& _dEBattle.DailyCompleteCount >= BattleObj.Meta.DailyEntering)) {
			return;
		}

        RewardData reward = new RewardData();
        reward.RewardType = RewardType.Item;
		reward.AssetId = BattleObj.Meta.KeyID;
		reward.Value = BattleObj.Meta.KeyAmount;

        Utility.ShowConfirmUnlockDialog(Localization.Get("unlockMsg"), Localization.Get("unlock"), reward,
			                            OnConfirmUnlockClicked);
    }

    /// <summary>
    /// The pending flag is set before the request and cleared in both the success and failure
    /// callbacks, so a failed request leaves the cell clickable again.
    /// </summary>
    private void OnConfirmUnlockClicked()
    {
		dailyUnlocking = true;

        Hashtable postVars = new Hashtable();
        postVars.Add("battle_id", BattleObj.BattleId);

        Utility.showLoadingIndicator(false, 0.5f);
        APIRequest.APICall(APIPath.UnlockBattle, NetworkHandler.HTTP_METHOD_POST, 
            postVars, OnUnlockSuccessCallback, () => {
				dailyUnlocking = false;
                Utility.hideHalfLoadingIndicator();
            });
    }

    /// <summary>
    /// Hides the lock overlay and deducts the keys from local player data here, before the owner's
    /// key display is refreshed.
    /// </summary>
    private void OnUnlockSuccessCallback(SimpleJSON.JSONNode response)
    {
	
		dailyUnlocking = false;
        m_LockSprite.transform.parent.gameObject.SetActive(false);
        MainGameController.RunningGame.playerInfo.ReduceAsset(RewardType.Item, BattleObj.Meta.KeyID, BattleObj.Meta.KeyAmount);

        SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
        StartCoroutine(AnimationManager.PlayLevelUpAnimation(gameObject.transform, 0.1f, Vector3.zero, 2000));

        if (updateKeyDisplay != null)
        {
            updateKeyDisplay();
        }
        Utility.hideHalfLoadingIndicator();
    }

    /// <summary>
    /// canRaid comes from the last UpdateRaidButtonStatus. The AP check component is added only if
    /// missing and reused, and its callback checks AP again before opening the confirm popup.
    /// </summary>
    public void OnRaidOneTimeClick()
    {
        var me = MainGameController.RunningGame.playerInfo;
        if (!canRaid)
        {
            PopupAlert.ShowAlertMessage(Localization.Get("raidWarnig"), 2f, "eb3b1e", 10002);
            return;
        }

        var needAP = BattleObj.Meta.ApCost;
        var checkAPComponnet = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
        checkAPComponnet.CheckAP(needAP, () => {
            if (me.APAmount >= needAP) {
                ShowRaidComfirmPopup();
            }
        });
    }

    public void OnRaidTenTimeClick()
    {
        var me = MainGameController.RunningGame.playerInfo;
        if (!canRaid10)
        {
            PopupAlert.ShowAlertMessage(Localization.Get("raidWarnig"), 2f, "eb3b1e", 10002);
            return;
        }
        // Ten raids need ten times the stage cost; ApCost 6 asks the AP check for 60.
        var needAP = BattleObj.Meta.ApCost * 10;
        var checkAPComponnet = NGUITools.AddMissingComponent<CheckAPBeforeBattle>(gameObject);
        checkAPComponnet.CheckAP(needAP, () => {
            if (me.APAmount >= needAP) {
                ShowRaidComfirmPopup(true);
            }
        });
    }

    public void ShowRaidComfirmPopup(bool isMulti = false)
    {
        RewardData reward = new RewardData();
        reward.RewardType = RewardType.Item;
        reward.AssetId = "9004004";
        raidTicketCost = reward.Value = isMulti ? 10 : 1;

        Utility.ShowConfirmUnlockDialog(Localization.Get("raidMsg").Replace("@num", raidTicketCost.ToString()), Localization.Get("raid"), reward,
            delegate 
                {
                    OnConfirmRaidClicked(isMulti);
                });
    }

    /// <summary>
    /// The multi flag is sent as 1 or 0; no failure callback is passed to the API call.
    /// </summary>
    private void OnConfirmRaidClicked(bool isMulti = false)
    {
        Hashtable postVars = new Hashtable();
        postVars.Add("battle_id", BattleObj.BattleId);
        postVars.Add("multi", isMulti ? 1 : 0);

        APIRequest.APICall(APIPath.BattleRaid, NetworkHandler.HTTP_METHOD_POST,
            postVars, OnRaidSuccessCallback);
    }

    /// <summary>
    /// Fills the result popup when it has a RaidResultPopup. It then recomputes the raid buttons
    /// from the player's current item count, refreshes an open PetQualityPage, and notifies the
    /// owner.
    /// </summary>
    private void OnRaidSuccessCallback(SimpleJSON.JSONNode response)
    {

        var popupObj = CommonMethod.ShowPopUpPage(raidResultPopupPrefab);
        if (popupObj.GetComponent<RaidResultPopup>() != null) {
            popupObj.GetComponent<RaidResultPopup>().InitPage();
            popupObj.GetComponent<RaidResultPopup>().SetData(response);
        }

        UpdateRaidButtonStatus();

        if (PetQualityPage.instance != null && PetQualityPage.instance.PetData != null)
        {
            PetQualityPage.instance.setupPetData(PetQualityPage.instance.PetData);
        }
        if (updateRaidTicketDisplay != null)
        {
            updateRaidTicketDisplay();
        }
    }

    /// <summary>
    /// Mirrors Start's lock logic after play. Key-unlock stages are relocked and show the overlay
    /// again. Otherwise sweepCount is added to the counter of the first positive limit, in the same
    /// priority order Start uses.
    /// </summary>
    public void RefreshBattleData(int sweepCount)
    {
        if (BattleObj.Meta.NeedUnlock) {
            // When an event battle record exists, it marks the stage locked again after use.
            if (_dEBattle != null) {
                _dEBattle.IsLocked = true;
            }
            m_LockSprite.transform.parent.gameObject.SetActive(true);
        } else {
            if (_dEBattle != null
                && (BattleObj.Meta.CompleteLimit > 0
                    || BattleObj.Meta.UnlockAmount > 0
                    || BattleObj.Meta.DailyEntering > 0)) {
                // The remaining count is not clamped. With CompleteLimit 10, a CompleteCount of 7
                // plus 3 shows 0 and marks the stage finished, while 8 plus 3 shows -1.
                bool isFinished = false;
                if (BattleObj.Meta.UnlockAmount > 0) {
                    _dEBattle.UnlockCount += sweepCount;
                    challengeLabel.text = Localization.Get("unlockRemain") + ":" 
                        + (BattleObj.Meta.UnlockAmount - _dEBattle.UnlockCount);
                    isFinished = _dEBattle.UnlockCount >= BattleObj.Meta.UnlockAmount;
                } else if (BattleObj.Meta.CompleteLimit > 0) {
                    _dEBattle.CompleteCount += sweepCount;
                    challengeLabel.text = Localization.Get("challengeRemain") + ":" 
                        + (BattleObj.Meta.CompleteLimit - _dEBattle.CompleteCount);
                    isFinished = _dEBattle.CompleteCount >= BattleObj.Meta.CompleteLimit;
                } else if (BattleObj.Meta.DailyEntering > 0) {
                    _dEBattle.DailyCompleteCount += sweepCount;
                    challengeLabel.text = Localization.Get("dailyChallengeRemain") + ":" 
                        + (BattleObj.Meta.DailyEntering - _dEBattle.DailyCompleteCount);
                    isFinished = _dEBattle.DailyCompleteCount >= BattleObj.Meta.DailyEntering;
                }
                // A finished stage gets the same limit-reached overlay Start draws: overlay shown
                // with the lock sprite and all labels hidden.
                if (isFinished) {
                    m_LockSprite.transform.parent.gameObject.SetActive(true);
                    m_LockSprite.enabled = false;
                    keyIcon.gameObject.SetActive(false);
                    m_KeyLabel.gameObject.SetActive(false);
                    m_LevelUnlockLabel.gameObject.SetActive(false);
                }
            }
        }
    }
}

/*
 * Maps filter choices to element and clan IDs, and handles the pet backpack's list display and
 * icon interactions. Long press and click open a PetDetailPage_v2 whose close callback refreshes
 * the tapped icon through petDetailEnded, while selection taps go through addSelectedIcon and
 * removeSelectedIcon so that selectedPetList and each icon's IsSelected stay in step. Clicking a
 * not-yet-summoned pet in the summoned backpack posts a summon request, animates the icon, and one
 * second later rebuilds the list through AfterStarUp with the fade suppressed. When the page
 * leaves, willDisappear writes selectedPetList into the team or pool being edited, and sends an
 * update request only for a plain battle team whose ordered members changed. Branches throughout
 * depend on mode and the team flags, so these must be set before any handler runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameEngine_Pet;
using SimpleJSON;
using UnityEngine;

public partial class CharacterBackpackPage : SharedPreloadPageLayer
{
    /// <summary>
    /// Converts an element filter into its property ID: fire 1, water 2, wind 3, thunder 4,
    /// nihility 5. Any other filter value, such as a clan filter, yields -1, so callers can test
    /// for -1 to tell that the filter is not an element.
    /// </summary>
    public int getPropertyIDByFilterType(SummonedPetFilterPopup.FilterEnum type)
    {
        int propertyID = -1;

        switch (type)
        {
            case SummonedPetFilterPopup.FilterEnum.fire:
                propertyID = 1;
                break;
            case SummonedPetFilterPopup.FilterEnum.water:
                propertyID = 2;
                break;
            case SummonedPetFilterPopup.FilterEnum.wind:
                propertyID = 3;
                break;
            case SummonedPetFilterPopup.FilterEnum.thunder:
                propertyID = 4;
                break;
            case SummonedPetFilterPopup.FilterEnum.nihility:
                propertyID = 5;
                break;
            default:
                propertyID = -1;
                break;
        }

        return propertyID;
    }

    /// <summary>
    /// Inverse of getPropertyIDByFilterType for IDs 1 to 5, so a round trip such as thunder to 4
    /// and back returns thunder. Any other ID, including -1 and 0, matches no case and keeps the
    /// initial fire value.
    /// </summary>
    public SummonedPetFilterPopup.FilterEnum getFilterEnumByPeopertyID(int propertyID)
    {
        SummonedPetFilterPopup.FilterEnum result = SummonedPetFilterPopup.FilterEnum.fire;

        switch (propertyID)
        {
            case 1:
                result = SummonedPetFilterPopup.FilterEnum.fire;
                break;
            case 2:
                result = SummonedPetFilterPopup.FilterEnum.water;
                break;
            case 3:
                result = SummonedPetFilterPopup.FilterEnum.wind;
                break;
            case 4:
                result = SummonedPetFilterPopup.FilterEnum.thunder;
                break;
            case 5:
                result = SummonedPetFilterPopup.FilterEnum.nihility;
                break;
        }

        return result;
    }

    /// <summary>
    /// Maps a clan ID to its clan filter: 1 human, 2 nature, 3 god, 4 machine. Because the default
    /// branch shares the case for 5, every other value, such as 0 or 9, becomes unknown, and the
    /// initial fire value is always overwritten.
    /// </summary>
    public SummonedPetFilterPopup.FilterEnum getFilterEnumByClanID(int clanID)
    {
        SummonedPetFilterPopup.FilterEnum result = SummonedPetFilterPopup.FilterEnum.fire;

        switch (clanID)
        {
            case 1:
                result = SummonedPetFilterPopup.FilterEnum.human;
                break;
            case 2:
                result = SummonedPetFilterPopup.FilterEnum.nature;
                break;
            case 3:
                result = SummonedPetFilterPopup.FilterEnum.god;
                break;
            case 4:
                result = SummonedPetFilterPopup.FilterEnum.machine;
                break;
            case 5:
            default:
                result = SummonedPetFilterPopup.FilterEnum.unknown;
                break;
        }

        return result;
    }

    /// <summary>
    /// Coroutine that prepares the pet and god scroll views after the list data is built; a null
    /// dictionary skips all of it. It hides the panels, waits 0.05 seconds, then fades in and
    /// resets only the view that the current mode shows.
    /// </summary>
    protected virtual IEnumerator setupPetListAppearance(Dictionary<string, GameEngine_Pet.CharacterBaseInfo_v2> tempDict)
    {
        if (tempDict != null)
        {
            // The non-summoned backpack uses taller rows (132) than the other modes (122).
            if (this.mode == CharacterBackpackMode.PetBackpack_nonSummoned)
            {
                petTable.cellHeight = 132;
            }
            else
            {
                petTable.cellHeight = 122;
            }

            // Panels are set to alpha 0 here so the later faldInOut call can fade them in from
            // invisible; when skipFadeAnimation is set they keep their current alpha and the list
            // refreshes without a flash.
            if (!skipFadeAnimation)
            {
                godScrollView.GetComponent<UIPanel>().alpha = 0;
                petScrollView.GetComponent<UIPanel>().alpha = 0;
            }
            // Moves the table back to a fixed local origin, so a rebuilt list does not keep the
            // offset of the previous scroll.
            petTable.transform.localPosition = new Vector3(-248, 328, 0);

            // In the selection modes every icon is switched into select mode, and selectedPetList
            // is created lazily so later add and remove calls have a list to work on.
            if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
            {
                unlockAllIcon(true);
                if(selectedPetList == null)
                {
                    selectedPetList = new List<PetIconController_v2>();
                }
            }

            Utility.hideHalfLoadingIndicator();

            // The short wait gives the grid a frame to lay out its cells before ResetPosition
            // measures the content.
            yield return new WaitForSeconds(0.05f);
            // God modes show godScrollView and all other modes show petScrollView; only the
            // visible view is faded in and reset.
            if (mode == CharacterBackpackMode.AllGodBackpack || mode == CharacterBackpackMode.GodOneShootSelection)
            {
                if (!skipFadeAnimation)
                {
                    CommonMethod.faldInOut(godScrollView.gameObject, 1, 0.3f, 0.0f, UITweener.Style.Once, UITweener.Method.Linear);
                }
                godScrollView.ResetPosition();
            }
            else
            {
                if (!skipFadeAnimation)
                {
                    CommonMethod.faldInOut(petScrollView.gameObject, 1, 0.3f, 0.0f, UITweener.Style.Once, UITweener.Method.Linear);
                }
                petScrollView.ResetPosition();
            }

            // skipFadeAnimation applies to a single rebuild and is cleared here, so the next
            // normal rebuild fades again.
            if (skipFadeAnimation)
            {
                skipFadeAnimation = false;
            }
        }
    }

    ////////////////
    // Touch Event
    ////////////////

    protected virtual void unlockAllIcon(bool canSelect)
    {
        // Visits every cell of the grid and skips cells without a PetIconController_v2, passing
        // canSelect to each icon.
        foreach (Transform trans in petTable.GetComponent<UIBetterGrid>().AllCells)
        {
            PetIconController_v2 icon = trans.GetComponent<PetIconController_v2>();
            if (icon != null)
            {
                icon.unlockSelectMode(canSelect);
            }
        }
    }

    /// <summary>
    /// Long press opens the pet detail page, but only in the two selection modes; in other modes
    /// the press only plays the sound.
    /// </summary>
    private void petIconLongPressed(PetIconController_v2 sender)
    {
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
        // The click sound still plays, but the detail page is blocked during the TeamEdit tutorial
        // step so the tutorial flow is not interrupted.
        if (TutorialManager.CurrentTutorial.CurrentTutorialStep() == TutorialStepID.TeamEdit)
        {
            return;
        }

        Utility.Trace("Get Icon [" + sender.name + "] long press and open pet detail");
        if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
        {
            // A long press that fires while the list is being dragged past 0.08 of its drag range
            // is treated as part of the scroll and ignored.
            if (petScrollView.isDragging && petScrollView.maxDragRange > 0.08f)
            {
                return;
            }

            // Skips opening when this backpack already sits inside a PetDetailPage_v2, which
            // prevents a detail page from being stacked over its own child.
            if (GetComponentInParent<PetDetailPage_v2>() == null)
            {
                bool isPetExploreReserved = sender.PetData.SerialPetData.IsExplorePet;

                GameObject petDetail = MainSceneController.Instance.GetPetDetail(true);
                PetDetailPage_v2 thePage = petDetail.GetComponent<PetDetailPage_v2>();
                // Explore-reserved pets open in Explore display mode and all others in SummonedPet
                // mode.
                thePage.changeMode(isPetExploreReserved ? PetDetailPage_v2.DisplayMode.Explore : PetDetailPage_v2.DisplayMode.SummonedPet);
                thePage.importData(sender.PetData, true, true,0);
                // On close, the icon is refreshed only when the page still holds the same pet
                // object and reports a change; petDetailEnded updates the icon in place and
                // CheckPrompt recomputes prompt badges.
                thePage.onPetDetailClose = delegate (GameEngine_Pet.CharacterBaseInfo_v2 petDetailData, bool HadUpdate)
                {
                    if (sender.PetData == petDetailData)
                    {
                        if (HadUpdate)
                        {
                            petDetailEnded(sender, petDetailData);

                            CheckPrompt();
                        }
                    }
                };   
                MainGameController.RunningGame.pageManager.PushNewNavPageLayer(thePage, null, true);

                // Hides the button's pressed-state objects, since the page push means the release
                // that would normally hide them may never reach this button.
                if (sender.GetComponent<UIButton>() != null)
                {
                    UIButton btn = sender.GetComponent<UIButton>();
                    if (btn.onWhenPress != null && btn.onWhenPress.Length > 0)
                    {
                        for (int i = 0; i < btn.onWhenPress.Length; i ++)
                        {
                            btn.onWhenPress[i].SetActive(false);
                        }
                    }
                }
            }
        }
    }

    //create a function to update icon detail, because destroy a icon will cause performance issue
    protected void petDetailEnded(PetIconController_v2 sender, GameEngine_Pet.CharacterBaseInfo_v2 petDetailData)
    {
        if (sender.PetData == petDetailData)
        {
            sender.setupIcon(petDetailData, sender.DisplayMode, false, true, false);

            if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
            {
                // Calling unlockSelectMode again reapplies select-mode colouring after setupIcon
                // has redrawn the icon.
                sender.unlockSelectMode(true); //change to call this function to refresh colour status               
            }

            // If the pet is also in selectedPetList, that selected entry is redrawn with the new
            // data and the grid icon is marked selected again, because setupIcon may have cleared
            // that state.
            if (selectedPetList != null)
            {
                foreach (PetIconController_v2 selectedIcon in selectedPetList)
                {
                    if (selectedIcon.PetData == petDetailData)
                    {
                        selectedIcon.setupIcon(petDetailData, sender.DisplayMode, false, true, false);
                        sender.IsSelected = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles a select or deselect tap. It first applies blocking rules, then either picks a
    /// single pet (PetSelectOne) or adds or removes the pet through addSelectedIcon and
    /// removeSelectedIcon, whose boolean result decides the icon's final IsSelected state.
    /// </summary>
    protected virtual void iconPetSelected(PetIconController_v2 sender, bool isSelected, bool isFirstTeamSetting = false)
    {
        // In death match, tapping an icon flagged as a death-match team pet proceeds only if its
        // serial ID is already in selectedPetList, which in effect allows only deselecting it; any
        // other tap on such an icon plays the blocked sound and stops.
        if (this.isDeathMatchMode)
        {
            if (sender.isDeathMatchTeamPet)
            {
                bool isDoubleClick = false;
                foreach (var pet in this.selectedPetList)
                {
                    if (pet.SerializedPetData.SerialId.Equals(sender.SerializedPetData.SerialId))
                    {
                        isDoubleClick = true;
                        break;
                    }
                }

                if (!isDoubleClick)
                {
                    SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                    return;
                }
            }
        }
        else if (mode != CharacterBackpackMode.PVPTowerPetPoolSelection
                && !isPVPTowerTeam)
        {
            // Outside the PVP tower flows, an explore team may not take a pet already in the
            // battle team at index 7; such taps play the blocked sound and stop.
            PlayerBattleTeam compareTeam = MainGameController.RunningGame.playerInfo.battleTeams.At(7);
            if (isExploreTeam && compareTeam != null && compareTeam.PetList.Contains(sender.SerializedPetData))
            {
                SoundManger.PlaySound(SoundManger.SoundEffectType.btn_blocked);
                return;
            }
        }

        // PetSelectOne stores the tapped pet as the team's selectPet and, when a profile is
        // present, sets it as leader. Navigation back happens in the SetLeader callback for
        // profiles and directly otherwise, and never during the leader tutorial.
        if (mode == CharacterBackpackMode.PetSelectOne)
        {
            if (teaminfo != null)
            {
                teaminfo.selectPet = sender.SerializedPetData.SerialId;
            }

            if(profile != null)
            {
                profile.parent.SetLeader(sender.SerializedPetData.SerialId, () => 
                {
                    if (!isLeaderTut)
                        MainGameController.RunningGame.pageManager.OnBackButtonTapped();
                });
            }            
            isSelectLeader = false;

            if (!isLeaderTut && profile == null)
            {
                MainGameController.RunningGame.pageManager.OnBackButtonTapped();
            }
        }
        else
        {
            Utility.Trace("Get Icon [" + sender.name + "] selected: " + isSelected);
            if (isSelected)
            {
                // When adding is refused, the icon is forced back to unselected and its black mask
                // hidden, so a full or invalid team never shows an extra selected icon.
                if (addSelectedIcon(sender.SerializedPetData, isFirstTeamSetting))
                {
                    Utility.Trace("Get Icon [" + sender.name + " - " + sender.IsSelected + "] set to true");
                    sender.IsSelected = true;
                }
                else
                {
                    Utility.Trace("Get Icon [" + sender.name + " - " + sender.IsSelected + "] set to false");
                    sender.IsSelected = sender.isDeathMatchTeamPet = false;
                    if (sender.blackMask != null)
                    {
                        sender.blackMask.SetActive(false);
                    }
                }
            }
            else
            {
                // When removal fails, the icon stays selected so it still matches selectedPetList.
                if (removeSelectedIcon(sender.SerializedPetData))
                {
                    sender.IsSelected = sender.isDeathMatchTeamPet = false;
                    if (sender.blackMask != null)
                    {
                        sender.blackMask.SetActive(false);
                    }
                }
                else
                {
                    sender.IsSelected = true;
                }
            }
        }
    }    

    /// <summary>
    /// Refreshes prompt badges on every icon in dict_tableIcons, then on the shared character
    /// prompt root.
    /// </summary>
    public void CheckPrompt()
    {
        foreach (KeyValuePair<string, PetIconController_v2> item in dict_tableIcons)
        {
            item.Value.CheckPrompt();
        }

        MainSceneController.Instance.charPromptRoot.checkPrompt(true);
    }

    /// <summary>
    /// Handles a plain click, with behaviour chosen by mode: selection modes deselect, the summoned
    /// backpack opens details or summons, and the non-summoned backpack opens a read-only detail
    /// view.
    /// </summary>
    protected virtual void petClicked(PetIconController_v2 sender)
    {
        Utility.Trace("[Pet: " + sender.PetData.Name + " - " + sender.PetData.pet_id + "] is clicked in " + mode.ToString() + " mode");
        if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
        {
            // After a successful removal, every grid cell holding the same pet_id is cleared,
            // because more than one icon can show the same pet.
            if (sender.SerializedPetData != null && removeSelectedIcon(sender.SerializedPetData))
            {
                foreach (Transform trans in petTable.GetComponent<UIBetterGrid>().AllCells)
                {
                    PetIconController_v2 icon = trans.GetComponent<PetIconController_v2>();
                    if (icon.PetData.pet_id.Equals(sender.PetData.pet_id))
                    {
                        icon.IsSelected = icon.isDeathMatchTeamPet = false;
                    }
                }
            }
        }
        else if (mode == CharacterBackpackMode.PetBackpack_summoned)
        {
            if (sender.SerializedPetData != null)
            {
                // A starData.ID of -1 marks a pet that has not been summoned yet; those pets go to
                // the summon request below instead of the detail page.
                if (sender.SerializedPetData.starData.ID != -1)
                {
                    bool isPetExploreReserved = sender.PetData.SerialPetData.IsExplorePet;

                    GameObject petDetail = MainSceneController.Instance.GetPetDetail(true);
                    PetDetailPage_v2 thePage = petDetail.GetComponent<PetDetailPage_v2>();
                    thePage.changeMode(isPetExploreReserved ? PetDetailPage_v2.DisplayMode.Explore : PetDetailPage_v2.DisplayMode.SummonedPet);
                    thePage.importData(sender.PetData, true, true,0);
                    thePage.onPetDetailClose = delegate (GameEngine_Pet.CharacterBaseInfo_v2 petData, bool hadUpdate)
                    {
                        if (hadUpdate)
                        {
                            petDetailEnded(sender, petData);

                            CheckPrompt();
                        }
                    };
                    MainGameController.RunningGame.pageManager.PushNewNavPageLayer(thePage, transform, true);

                    // Records the detail view with the pet's name, numeric pet_id, level, quality
                    // and rarity. int.Parse throws if pet_id is not a whole number.
                    UserActivityStream.Instance.ViewPetDetail(sender.PetData.Name,
                        int.Parse(sender.PetData.pet_id),
                        sender.PetData.SerialPetData.currentLv,
                        sender.PetData.SerialPetData.qualityId,
                        (int)sender.PetData.SerialPetData.rarity);
                }
                else
                {
                    Utility.Trace("Try to summon [" + sender.SerializedPetData.pet_id + ". " + sender.PetData.Name + "]");
                    // Builds the summon request. The nav bar blocker stays on until
                    // AfterStarUpProcess or the error callback turns it off, which prevents
                    // navigation while the request is pending.
                    Hashtable passData = new Hashtable();
                    passData.Add("pet_id", sender.PetData.pet_id);
                    passData.Add("user_id", MainGameController.RunningGame.playerInfo.UserID);
                    passData.Add("from", 0);
                    APIRequest request = new APIRequest(APIPath.SummonPetNormal, NetworkHandler.HTTP_METHOD_POST, passData);
                    Utility.showLoadingIndicator(false, 0.5f);
                    NavBar.Instance.EnableBlocker();
                    APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (JSONNode responseJSONNode)
                        {
                            Utility.hideHalfLoadingIndicator();
                            PlayerData playerInfo = MainGameController.RunningGame.playerInfo;

                            // The server's pet_serial node updates the existing PlayerData entry
                            // in place and replaces the shared base-info entry for this pet_id, so
                            // other screens see the summoned data.
                            if (responseJSONNode["pet_serial"] != null)
                            {
                                PetSerializedData_v2 newPet = new PetSerializedData_v2(responseJSONNode["pet_serial"]);

                                playerInfo.PetList[newPet.SerialId].setupData(responseJSONNode["pet_serial"]);
                                ServerSettingManager.Instance.dict_AllPetBaseInfo[newPet.pet_id] = playerInfo.PetList[newPet.SerialId];

                                Utility.Trace("************************************************************" + newPet.SerialId);
                                MainGameController.RunningGame.petInspector.checkSpecifyPrompt(newPet.pet_id);
                            
                                // The icon is redrawn in Normal mode with the updated player entry
                                // rather than rebuilt, which avoids destroying and recreating the
                                // cell.
                                sender.setupIcon(playerInfo.PetList[newPet.SerialId], PetIconController_v2.Mode.Normal, false, true, false);

                                SoundManger.PlaySound(SoundManger.SoundEffectType.func_summon_backpack);

                                // Bounce effect: scales to 1.3 over 0.2 seconds, and its
                                // completion callback scales back to 1 over 0.05 seconds.
                                CommonMethod.scaleTo(sender.gameObject, new Vector3(1.3f, 1.3f, 1.3f), 0.2f, 0, UITweener.Style.Once, UITweener.Method.Linear, delegate () {
                                    CommonMethod.scaleTo(sender.gameObject, new Vector3(1, 1, 1), 0.05f, 0, UITweener.Style.Once, UITweener.Method.Linear, null);
                                });

                                // The level-up effect is parented to the icon at its centre with
                                // render order 205. It is destroyed after 4 seconds only when it
                                // contains a SkeletonAnimation to play.
                                GameObject iconEffect = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Other/LvUp"));
                                iconEffect.transform.parent = sender.transform;
                                iconEffect.transform.localScale = Vector3.one;
                                iconEffect.transform.localPosition = Vector3.zero;
                                Utility.ResetRenderOrder(iconEffect, 205, true);

                                SkeletonAnimation ske = iconEffect.GetComponentInChildren<SkeletonAnimation>();
                                if (ske != null)
                                {
                                    ske.state.SetAnimation(0, "play", false);
                                    Destroy(iconEffect, 4);
                                }

                                // AfterStarUp is called by name after one second, letting the
                                // animation play before the list is rebuilt; renaming that method
                                // would silently break this delayed call.
                                Invoke("AfterStarUp", 1f);
                            }
                        },
                        delegate (WWW www, APIError apiError)
                        {
                            Utility.Trace("[Star Up fail]!!!!!");
                            Utility.hideHalfLoadingIndicator();
                            NavBar.Instance.DisableBlocker();
                        }, null, 10, false);
                }
            }
        }
        else if (mode == CharacterBackpackMode.PetBackpack_nonSummoned)
        {
            // Non-summoned pets open in NonSummonPet mode. On close the icon is redrawn whenever
            // the returned pet has the same pet_id, whether or not the page reports an update.
            GameObject petDetail = MainSceneController.Instance.GetPetDetail(true);
            PetDetailPage_v2 thePage = petDetail.GetComponent<PetDetailPage_v2>();
            thePage.changeMode(PetDetailPage_v2.DisplayMode.NonSummonPet);
            thePage.importData(sender.PetData, true, true, 0);
            thePage.onPetDetailClose = delegate (GameEngine_Pet.CharacterBaseInfo_v2 petData, bool hadUpdate)
            {
                if (sender.PetData.pet_id == petData.pet_id)
                {
                    sender.setupIcon(petData, PetIconController_v2.Mode.PetNonSummon, false, true, false);
                }
            }; 
            MainGameController.RunningGame.pageManager.PushNewNavPageLayer(thePage, transform, true);
        }
    }

    /// <summary>
    /// Target of the one-second Invoke in petClicked; it only starts AfterStarUpProcess.
    /// </summary>
    [Beebyte.Obfuscator.SkipRename]
    public void AfterStarUp()
    {
        StartCoroutine(AfterStarUpProcess());
    }

    /// <summary>
    /// Finishes a summon: releases the nav blocker, refreshes global prompts, completes the
    /// PetSummon tutorial step on first use, and rebuilds the list with the current filter and
    /// sort. It contains no wait, so the whole body runs within the StartCoroutine call.
    /// </summary>
    public IEnumerator AfterStarUpProcess()
    {
        NavBar.Instance.DisableBlocker();
        MainSceneController.Instance.charPromptRoot.checkPrompt(false);

        // The guide text appears only the first time; once PetSummon is stored as true this block
        // is skipped.
        if (!TutorialManager.CurrentTutorial.GetTutorialStep(TutorialStepID.PetSummon).AsBool())
        {
            Utility.showLoadingIndicator(false, 0.5f);

            TutorialManager.CurrentTutorial.SetTutorialStep(TutorialStepID.PetSummon, true.ToString(), delegate (bool success)
                {
                    Utility.hideHalfLoadingIndicator();
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_903.2"), GuideDialogPosition.Center, delegate ()
                        {
                            GuideDialog.DismissGuideText();
                        });
                });
        }

        // skipFadeAnimation must be set before the rebuild so setupPetListAppearance skips the
        // fade; it clears the flag afterwards.
        skipFadeAnimation = true;
        setupPlayerPetList(true);
        setupPetListWithSortFilter(current_filterList, current_sortList);

        PlayerData.UploadPvpDefKizuna();

        yield break;
    }

    //////////////////////
    // Pet List Scroll Module
    //////////////////////
    public void PetScrollModuleSetDataList(List<object> dataList)
    {
        if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
        {
            petScrollView.disableDragIfFits = dataList.Count < 26;
        }
        else
        {
            petScrollView.disableDragIfFits = dataList.Count < 31;
        }

        //Bug fix #31039 Pet list alignment (left)
        if (mode == CharacterBackpackMode.BattleTeamSelection || mode == CharacterBackpackMode.PVPTowerPetPoolSelection)
        {
            // With more than 25 entries in a selection mode, the list gets an offset of itemSize
            // times the number of full rows before the last entry, minus 100, minus itemSize times
            // the count. For example, with itemSize 120, columnLimit 5 and 30 entries: (29 / 5) is
            // 5 in integer division, 600 - 100 - 3600 gives -3100.
            if(dataList.Count > 25)
                _petScrollModule.SetDataList(dataList, true, _petScrollModule._listGrid.itemSize * ((dataList.Count - 1)/ _petScrollModule._listGrid.columnLimit) - 100 - (_petScrollModule._listGrid.itemSize * dataList.Count));
            else
                _petScrollModule.SetDataList(dataList, false, 0);
        }
        else
        {
            _petScrollModule.SetDataList(dataList, false, 0);
        }
    }

    //////////////////////
    // Other function
    //////////////////////
    public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
    {
        // Saving happens only when the page is leaving (isPageIn false), and only for the two
        // selection modes; every other mode saves nothing.
        base.willDisappear(isPageIn, nextPage);

        if (!isPageIn)
        {
            switch (mode)
            {
                case CharacterBackpackMode.BattleTeamSelection:
                    {
                        // Explore, PVP tower and death match teams are overwritten locally from
                        // selectedPetList in selection order, and confirmSelection receives the
                        // same list; none of these branches sends a request here.
                        if (isExploreTeam)
                        {
                            ExploreTeamArrangementPage.instance.exploreTeam.PetList = new List<PetSerializedData_v2>();

                            List<CharacterBaseInfo_v2> list = new List<CharacterBaseInfo_v2>();
                            foreach (PetIconController_v2 selectedIcon in selectedPetList)
                            {
                                ExploreTeamArrangementPage.instance.exploreTeam.PetList.Add(selectedIcon.SerializedPetData);
                                list.Add(selectedIcon.SerializedPetData);
                            }
                            confirmSelection(list);
                        }
                        else if(isPVPTowerTeam)
                        {
                            PVPTowerManager.instance.playerTeam.PetList.Clear();
                            var list = new List<CharacterBaseInfo_v2>();
                            for (int i = 0; i < selectedPetList.Count; ++i)
                            {
                                PVPTowerManager.instance.playerTeam.PetList.Add(selectedPetList[i].SerializedPetData);
                                list.Add(selectedPetList[i].SerializedPetData);
                            }
                                
                            confirmSelection(list);
                        }
                        else if (this.isDeathMatchMode)
                        {
                            DeathMatchManager.instance.ownPlayer.teams[this.teamID].PetList.Clear();
                            var list = new List<CharacterBaseInfo_v2>();
                            for (int i = 0; i < this.selectedPetList.Count; ++i)
                            {
                                DeathMatchManager.instance.ownPlayer.teams[this.teamID].PetList.Add(this.selectedPetList[i].SerializedPetData);
                                list.Add(this.selectedPetList[i].SerializedPetData);
                            }

                            this.confirmSelection(list);
                        }
                        else
                        {
                            // A plain battle team is compared in order with initialPets, so the
                            // same pets in a new order also count as a change. For example,
                            // initial [a, b] and selected [b, a] have equal counts but differ at
                            // index 0, so an update is sent.
                            List<string> selectedIds = new List<string>();
                            foreach (PetIconController_v2 selectedIcon in selectedPetList)
                            {
                                selectedIds.Add(selectedIcon.SerializedPetData.SerialId);
                            }

                            bool isChanged = !(initialPets.Count == selectedIds.Count);
                            if (!isChanged)
                            {
                                for (int i = 0; i < initialPets.Count; i++)
                                {
                                    isChanged |= !initialPets[i].Equals(selectedIds[i]);
                                }
                            }

                            // Without a change the method returns before any request, so
                            // confirmSelection is not called either.
                            if (!isChanged)
                            {
                                return;
                            }

                            Hashtable passData = new Hashtable();
                            // teamID is a zero-based local index and the request sends it plus
                            // one, so team 0 goes out as 1.
                            passData.Add("team_id", teamID + 1);                            

                            List<string> petTeamIds = new List<string>();
                            foreach (PetIconController_v2 selectedIcon in selectedPetList)
                            {
                                if (selectedIcon.SerializedPetData != null)
                                {
                                    petTeamIds.Add(selectedIcon.SerializedPetData.SerialId);
                                }
                            }
                            passData.Add("pet_team", petTeamIds);

                            APIRequest request = new APIRequest(APIPath.UpdateTeam, NetworkHandler.HTTP_METHOD_POST, passData);
                            Utility.showLoadingIndicator(false, 0f);                            
                            // On success the old members lose their TeamData link before the team
                            // is cleared and refilled, so pets dropped from the team no longer
                            // point at it while each new member points at it.
                            APIRequester.Instance.SendAPIRequestWithResponse(request, delegate (SimpleJSON.JSONNode responseJSONNode)
                            {
                                PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
                                PlayerBattleTeam theTeam = playerInfo.battleTeams[teamID];

                                foreach (PetSerializedData_v2 petSerialData in theTeam.PetList)
                                {
                                    petSerialData.TeamData = null;
                                }
                                theTeam.PetList.Clear();

                                foreach (PetIconController_v2 selectedIcon in selectedPetList)
                                {
                                    if (selectedIcon.SerializedPetData != null)
                                    {
                                        theTeam.PetList.Add(selectedIcon.SerializedPetData);
                                        selectedIcon.SerializedPetData.TeamData = theTeam;
                                    }
                                }

                                List<CharacterBaseInfo_v2> list = new List<CharacterBaseInfo_v2>();
                                foreach (PetIconController_v2 pet in selectedPetList)
                                {
                                    list.Add((CharacterBaseInfo_v2)pet.SerializedPetData);
                                }
                                // PVP teams also refresh their defence data; confirmSelection is
                                // null-checked in this branch before it is called.
                                if (isPVPTeam)
                                {
                                    PlayerData.UpdatePVPTeamDefKizuma(null);
                                }
                                if (confirmSelection != null)
                                {
                                    confirmSelection(list);
                                }

                                Utility.hideHalfLoadingIndicator();
                                
                            },
                            delegate (WWW www, APIError apiError)
                            {
                                Utility.Trace("Update team fail!!!!!");
                                Utility.hideHalfLoadingIndicator();                               
                            }, null, 10, true);
                        }
                    }
                    break;
                case CharacterBackpackMode.PVPTowerPetPoolSelection:
                    {
                        // The tower pet pool is rebuilt from selectedPetList keyed by SerialId, so
                        // a pet selected twice ends up as one entry.
                        PVPTowerManager.instance.playerPetPool.Clear();
                        for (int i = 0; i < selectedPetList.Count; ++i)
                            PVPTowerManager.instance.playerPetPool[selectedPetList[i].SerializedPetData.SerialId] = selectedPetList[i].SerializedPetData;
                    }
                    break;
            }
        }
    }
}

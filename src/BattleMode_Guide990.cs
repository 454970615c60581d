/*
 * Scripts a guided tutorial battle by overriding the battle mode's hooks, and nearly every
 * decision is keyed on the current wave, round and moveRound. For each scripted step, FakeBlocks
 * queues fixed drops. ShowGuides locks play, chains voiced dialogs and then sets ShowGuideBlocks,
 * so that BlockAvailable limits input to the cells that step expects. BeforeBlocksDestroy,
 * AfterBlocksDestroy, DestroyThunder and SkillCastEnd keep particular steps on the script by
 * demanding four-block clears, pausing for extra dialogs or fixing thunder targets. done1 links
 * AfterBlocksDestroy to ShowGuides, and prologStory, filled by APIStory during AnaysisBattle,
 * supplies the story shown at wave 2, round 2.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public sealed class BattleMode_Guide990 : BattleMode_Guide 
{
    /// <summary>
    /// Set when the dialog opened by AfterBlocksDestroy at wave 1, round 1, moveRound 1 is closed.
    /// ShowGuides runs that step's guide only once this is true; until then the step falls to its
    /// final branch.
    /// </summary>
    public bool done1;
    /// <summary>
    /// Story nodes keyed by the key passed to APIStory. A failed request stores null under the key.
    /// ShowGuides indexes the "275" entry directly, so it must be stored before the wave 2, round 2
    /// step.
    /// </summary>
    public Dictionary<string, SimpleJSON.JSONNode> prologStory = new Dictionary<string, SimpleJSON.JSONNode>();

    /// <summary>
    /// The tutorial battle starts with no bonus blocks.
    /// </summary>
    public override int StartBonusBlocks
    {
        get
        {
            return 0;
        }
    }

    public override bool DisablePetIconClick
    {
        get
        {
            // Pet icon clicks are disabled during waves 0 and 1. From wave 2 on they are allowed,
            // which the skill step at wave 2, round 2 relies on.
            return this.wave < 2;
        }
    }

    /// <summary>
    /// Waits for the base setup to finish. Then it puts each player pet that has a battle icon into
    /// guide mode and hides its skill cooldown display. ShowGuides reverses this for the first pet
    /// at wave 2, round 2.
    /// </summary>
    public override IEnumerator StartBattle()
    {
        yield return StartCoroutine(base.StartBattle());
        
        foreach(Pet pet in core.GetPlayerTeam(false))
        {
            if (pet != null && pet.battleIcon != null)
            {
                pet.battleIcon.IsUserGuideMode = true;
                pet.battleIcon.BattleSkillCDObj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Queues scripted drops for the current step so the guided moves have fixed outcomes. Wave 0
    /// ignores round and moveRound and queues five groups of seven. Each scripted wave 1 and wave 2
    /// step queues its own groups, and any other step queues nothing. The cell lists in the
    /// comments above the branches match the cells BlockAvailable frees for the same step.
    /// </summary>
    internal override void FakeBlocks(int wave, int round, int moveRound)
    {
        // Short aliases, used only by the wave 0 groups.
        BlockType r = BlockType.COLOR_RED;
        BlockType b = BlockType.COLOR_BLUE;
        BlockType g = BlockType.COLOR_GREEN;
        BlockType y = BlockType.COLOR_YELLOW;

        if (wave == 0)
        {
            drops.Enqueue(y, y, BlockType.MATCHED_THUNDER1, r, 
                BlockType.MATCHED_BOMB1, BlockType.MATCHED_THUNDER1, r);

            drops.Enqueue(b, BlockType.MATCHED_BOMB1, g, y, g, b, g);

            drops.Enqueue(r, g, b, y, g, g, y);

            drops.Enqueue(b, b, r, g, r, g, BlockType.MATCHED_1LINE);

            drops.Enqueue(y, y, b, y, r, r, y);
        }
        //(1,1,0)
        //X,Y
        //0,1 1,1 2,0
        else if (wave == 1 && round == 1 && moveRound == 0)
        {
            drops.Enqueue(BlockType.COLOR_YELLOW, 
                BlockType.COLOR_GREEN, 
                BlockType.COLOR_BLUE);
        }
        //(1,1,1)
        //5,1 5,2 4,2 4,3
        else if (wave == 1 && round == 1 && moveRound == 1)
        {
            drops.Enqueue(BlockType.MATCHED_BOMB1, 
                BlockType.COLOR_BLUE, 
                BlockType.COLOR_YELLOW, 
                BlockType.COLOR_BLUE);
        }
        //(1,1,2)
        //4,1 3,2 3,3
        else if (wave == 1 && round == 1 && moveRound == 2)
        {
            drops.Enqueue(BlockType.COLOR_RED, 
                BlockType.COLOR_BLUE, 
                BlockType.COLOR_RED, 
                BlockType.COLOR_YELLOW, 
                BlockType.COLOR_RED,
                BlockType.COLOR_YELLOW, 
                BlockType.COLOR_GREEN, 
                BlockType.COLOR_RED, 
                BlockType.COLOR_YELLOW);
        }
        //(2,1,0)
        //5,0 5,1 6,1
        else if (wave == 2 && round == 1 && moveRound == 0)
        {
            drops.Enqueue(BlockType.COLOR_RED, 
                BlockType.COLOR_GREEN);

            drops.Enqueue(BlockType.COLOR_GREEN,
                BlockType.COLOR_BLUE, 
                BlockType.COLOR_RED,
                BlockType.COLOR_BLUE,
                BlockType.COLOR_BLUE, 
                BlockType.COLOR_GREEN,
                BlockType.MATCHED_1LINE);
        }
        //(2,1,1)
        //3,4 4,3 5,4 6,4
        else if (wave == 2 && round == 1 && moveRound == 1)
        {
            drops.Enqueue(BlockType.COLOR_YELLOW,
                BlockType.COLOR_YELLOW, 
                BlockType.COLOR_GREEN);

            drops.Enqueue(BlockType.COLOR_RED, 
                BlockType.COLOR_GREEN,
                BlockType.COLOR_BLUE,
                BlockType.COLOR_BLUE);

            drops.Enqueue(BlockType.COLOR_RED,
                BlockType.COLOR_YELLOW, 
                BlockType.COLOR_GREEN, 
                BlockType.COLOR_BLUE);
        }
        //(2,1,2)
        //4,0 5,1 6,1 5,2
        else if (wave == 2 && round == 1 && moveRound == 2)
        {
            drops.Enqueue(BlockType.COLOR_GREEN, 
                BlockType.COLOR_RED, 
                BlockType.COLOR_GREEN);

            drops.Enqueue(BlockType.COLOR_GREEN, 
                BlockType.COLOR_GREEN, 
                BlockType.COLOR_YELLOW, 
                BlockType.COLOR_RED, 
                BlockType.COLOR_BLUE, 
                BlockType.COLOR_BLUE);

            drops.Enqueue(BlockType.COLOR_RED, 
                BlockType.COLOR_RED, 
                BlockType.COLOR_YELLOW);

            drops.Enqueue(BlockType.COLOR_YELLOW, 
                BlockType.COLOR_YELLOW);

            drops.Enqueue(BlockType.COLOR_GREEN, 
                BlockType.COLOR_GREEN, 
                BlockType.COLOR_RED, 
                BlockType.COLOR_RED, 
                BlockType.COLOR_BLUE);
        }        
    }

    /// <summary>
    /// Sends a GET for the story and yields one frame at a time until either callback clears wait.
    /// On success the response's story field is kept; on error story stays null. In both cases the
    /// result is written to prologStory under key, replacing any earlier entry.
    /// </summary>
    IEnumerator APIStory(string key)
    {
        string path = string.Format("{0}/Assets/Prologue/story{1}", Application.persistentDataPath, key);

		SimpleJSON.JSONNode story = null;
		
		if( story == null)
		{
			bool wait = true;
			APIRequest request = new APIRequest("story/" + key, NetworkHandler.HTTP_METHOD_GET);
			APIRequester.Instance.SendAPIRequestWithResponse(request,
            (SimpleJSON.JSONNode response) =>
			{
				story = response["story"];
				wait = false;
			}, (WWW www, APIError apiError) =>
			{
				wait = false;
			});
			
			// The loop ends only when one of the two callbacks has run.
			while( wait)
				yield return null;
		}
        prologStory[key] = story;
    }

    /// <summary>
    /// Runs the base analysis of the response to completion, then fetches story "275", the entry
    /// ShowGuides reads at wave 2, round 2.
    /// </summary>
    protected override IEnumerator AnaysisBattle(SimpleJSON.JSONNode response)
    {
        yield return StartCoroutine(base.AnaysisBattle(response));
        
        yield return StartCoroutine(APIStory("275"));
    }

    /// <summary>
    /// Every scripted step follows one pattern. Play is locked and the blocks are redrawn. Then a
    /// chain of voiced dialogs runs, with each close callback opening the next. The last callback
    /// dismisses the dialog, shows the step's finger, sets ShowGuideBlocks so BlockAvailable
    /// restricts cells, redraws and unlocks play.
    /// </summary>
    internal override void ShowGuides(int wave, int round, int moveRound)
    {
        if (wave == 1 && round == 1 && moveRound == 0)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();
            PlayVoice("guide_msg_1.01.1");
            // The tips panel created here is captured by the nested callbacks and destroyed when
            // the third dialog closes.
            GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.01.1"), GuideDialogPosition.Bottom, () => {
                GameObject obj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/PuzzleGame/UI/NGUI Pro/TipsPanel_Userguide"));
                // Assigning transform.parent keeps the world transform, so scale and local
                // position are reset afterwards to place the panel at the parent's origin at unit
                // scale.
                obj.transform.parent = core._panel.transform;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
                SoundManger.Instance.StopVoice();
                PlayVoice("guide_msg_1.01.2");
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.01.2"), GuideDialogPosition.Bottom, delegate ()
                {
                    SoundManger.Instance.StopVoice();
                    PlayVoice("guide_msg_1.02");
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.02"), GuideDialogPosition.Bottom, () =>
                    {
                        Object.Destroy(obj);
                        SoundManger.Instance.StopVoice();
                        PlayVoice("guide_msg_1.021");
                        GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.021"), GuideDialogPosition.Bottom, () =>
                        {
                            GuideDialog.DismissGuideText();
                            ShowFinger("Wave1Round1");
                            ShowGuideBlocks = true;
                            core.displayAvailableBlocks();
                            core._canPlay = true;
                            SoundManger.Instance.StopVoice();
                        });
                    });
                });
            });
        }
        else if (wave == 1 && round == 1 && moveRound == 1 && done1)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();
            PlayVoice("guide_msg_1.04");
            GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.04"), GuideDialogPosition.Top, () => {
                GuideDialog.DismissGuideText();
                ShowFinger("Wave1Round2");
                ShowGuideBlocks = true;
                core.displayAvailableBlocks();
                core._canPlay = true;
                SoundManger.Instance.StopVoice();
            });
        }
        else if (wave == 1 && round == 1 && moveRound == 2)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();

            // The shared mask is positioned before the first dialog and destroyed only in the
            // second dialog's callback, so it stays up through both.
            TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(84, -247);
            PlayVoice("guide_msg_1.06.0");
            GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.06.0"), GuideDialogPosition.Top, () => {
                SoundManger.Instance.StopVoice();
                PlayVoice("guide_msg_1.06.1");
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.06.1"), GuideDialogPosition.Top, () => {
                    GuideDialog.DismissGuideText();
                    Destroy(TipsHoleMask.SharedHoleMask().gameObject);
                    ShowFinger("Wave1Round3");
                    ShowGuideBlocks = true;
                    core.displayAvailableBlocks();
                    core._canPlay = true;
                    SoundManger.Instance.StopVoice();
                });
            });
        }
        else if (wave == 2 && round == 1 && moveRound == 0)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();
            TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(254, -247);
            PlayVoice("guide_msg_1.07");
            GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.07"), GuideDialogPosition.Top, () => {
                GuideDialog.DismissGuideText();
                Destroy(TipsHoleMask.SharedHoleMask().gameObject);
                ShowFinger("Wave2Round1");
                ShowGuideBlocks = true;
                core.displayAvailableBlocks();
                core._canPlay = true;
                SoundManger.Instance.StopVoice();
            });
        }
        else if (wave == 2 && round == 1 && moveRound == 1)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();
            TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(172, -468);
            PlayVoice("guide_msg_1.09.1");
            GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.09.1"), GuideDialogPosition.Top, () => {

                SoundManger.Instance.StopVoice();
                PlayVoice("guide_msg_1.09.2");
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.09.2"), GuideDialogPosition.Top, () => {
                    GuideDialog.DismissGuideText();
                    Destroy(TipsHoleMask.SharedHoleMask().gameObject);
                    ShowFinger("Wave2Round2");
                    ShowGuideBlocks = true;
                    core.displayAvailableBlocks();
                    core._canPlay = true;
                    SoundManger.Instance.StopVoice();
                });
            });
        }
        else if (wave == 2 && round == 1 && moveRound == 2)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();
            PlayVoice("guide_msg_1.11.1");
            GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.11.1"), GuideDialogPosition.Bottom, () => {

                SoundManger.Instance.StopVoice();
                PlayVoice("guide_msg_1.11.2");
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.11.2"), GuideDialogPosition.Bottom, () => {
                    GuideDialog.DismissGuideText();
                    ShowFinger("Wave2Round3");
                    ShowGuideBlocks = true;
                    core.displayAvailableBlocks();
                    core._canPlay = true;
                    SoundManger.Instance.StopVoice();
                });
            });

            // This runs as soon as the step starts, not in a dialog callback, so the enemies
            // already hold this HP while the dialogs show. The story callback at wave 2, round 2
            // later sets them to 100.
            foreach (Pet pet in core.GetEnemyTeam(true))
            {
                pet.setHP(40000f);
            }
        }
        else if (wave == 2 && round == 2 && moveRound == 0)
        {
            core._canPlay = false;
            core.displayAvailableBlocks();

            // Any open skill alert is cancelled before the story is shown over the board.
            if (core._skillAlert != null)
            {
                core._skillAlert.OnClick_Cancel();
            }
            
            // When the story closes, ShowGuideBlocks is set, but BlockAvailable refuses every cell
            // in this step, so the redraw leaves no block usable. Play also stays locked until
            // both dialogs close.
            ui.Story.Show(prologStory["275"], true, ()=>
            {
                foreach (Pet pet in core.GetEnemyTeam(true))
                {
                    pet.setHP(100f);
                }

                ShowGuideBlocks = true;
                core.displayAvailableBlocks();
                core._canPlay = false;

                PlayVoice("guide_msg_2.01.1");
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_2.01.1"), GuideDialogPosition.Bottom, () => 
                {
                    SoundManger.Instance.StopVoice();
                    PlayVoice("guide_msg_2.01.2");
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_2.01.2"), GuideDialogPosition.Bottom, () =>{
                        SoundManger.Instance.StopVoice();
                        GuideDialog.DismissGuideText();
                        
                        // Only the first pet is handled, because the loop breaks after one pass.
                        // That pet alone gets its cooldown cleared and its icon taken out of guide
                        // mode. With an empty team, firstPet stays null and no finger coroutine
                        // starts.
                        Pet firstPet = null;
                        foreach (Pet pet in core.GetPlayerTeam(false))
                        {
                            pet.SetSkillCD(0);
                            PetIconController_v2 icon = pet.battleIcon;
                            icon.IsUserGuideMode = false;
                            icon.SetSkillCDValue(0, 0);
                            icon.BattleSkillCDObj.SetActive(true);
                            icon.skillCdGroup.SetActive(false);
                            firstPet = pet;
                            break;
                        }
                        
                        // Called after the cooldown reset, so the check sees the zeroed cooldown.
                        core.checkPlayerPetsSkillReady();
                        if (firstPet != null)
                        {
                            StartCoroutine(this.SetToFireFinger());
                        }

                        core._canPlay = true;
                    });
                });
            });
        }
        else
        {
            // Unscripted steps free the board and unlock play with no dialog. This includes wave
            // 1, round 1, moveRound 1 while done1 is still false, where BlockAvailable still
            // limits the board to that step's four cells.
            ShowGuideBlocks = true;
            core.displayAvailableBlocks();
            core._canPlay = true;
        }
    }

    /// <summary>
    /// Shows the finger and sets its local position to the target's local position. The parent's is
    /// added when addParentPos is true, and the grandparent's as well when addGrandParentPos is
    /// also true. For example, a target at (10, 0) under a parent at (100, 50) puts the finger at
    /// (110, 50). addGrandParentPos does nothing without addParentPos, and a null parent falls back
    /// to the target's own position.
    /// </summary>
    public void GuildSkillFingerSetPosition(Transform trans, bool addParentPos, bool addGrandParentPos = false)
    {
        this.fingerTap.SetActive(true);
        
        if (addParentPos && trans.parent != null)
        {
            this.fingerTap.transform.localPosition = trans.localPosition + trans.parent.localPosition;
            if (addGrandParentPos && trans.parent.parent != null)
            {
                this.fingerTap.transform.localPosition = this.fingerTap.transform.localPosition + trans.parent.parent.localPosition;
                
            }
        }
        else
        {
            this.fingerTap.transform.localPosition = trans.localPosition;
        }
    }

    /// <summary>
    /// Points the finger at the battle icon of the first player pet whose skill cooldown is zero or
    /// less, adding the icon's parent offset. If no pet is ready, the finger stays where it was.
    /// </summary>
    void TapFingerOnPetSkillIcon()
    {
        Pet firstPet = null;
        foreach (Pet pet in core.GetPlayerTeam(false))
        {
            if (pet.GetSkillCD() <= 0)
            {
                firstPet = pet;
                break;
            }    
        }
        if (firstPet != null)
        {
            this.GuildSkillFingerSetPosition(firstPet.battleIcon.transform, true);
        }
    }

    /// <summary>
    /// Puts the finger on the object named "Fire Button" with parent and grandparent offsets, or on
    /// a ready pet's icon when the button is not found. GameObject.Find returns only active
    /// objects, so an inactive button counts as absent.
    /// </summary>
    private IEnumerator SetToFireFinger()
    {
        GameObject gameObject = GameObject.Find("Fire Button");
        if (gameObject != null)
        {
            this.GuildSkillFingerSetPosition(gameObject.transform, true, true);
        }
        else
        {
            this.TapFingerOnPetSkillIcon();
        }
        yield return null;
        // The condition is re-read on every pass, so the coroutine stops at the first check after
        // the step changes. While the button exists it only rechecks every half second. While the
        // button is absent, the finger is re-pointed at a ready pet icon each frame.
        while (this.wave == 2 && this.round == 2 && this.moveRound == 0)
        {
            gameObject = GameObject.Find("Fire Button");
            if (gameObject)
            {
                yield return new WaitForSeconds(0.5f);
                continue;
            }
            this.TapFingerOnPetSkillIcon();
            yield return null;
        }
    }

    /// <summary>
    /// The result is ANDed with the base check, so the guide can only take cells away, never add
    /// them. With ShowGuideBlocks set, each scripted step allows just its listed cells. At wave 2,
    /// round 1, moveRound 0 only (5,0), (5,1) and (6,1) pass, and at wave 2, round 2, moveRound 0
    /// none do. Otherwise the base decides alone.
    /// </summary>
    public override bool BlockAvailable(Block blk)
    {
        bool result = true;

        if (ShowGuideBlocks)
        {
            if (wave == 1 && round == 1 && moveRound == 0)
            {
                result = false;

                if (blk.x == 0 && blk.y == 1)
                    result = true;

                if (blk.x == 1 && blk.y == 1)
                    result = true;

                if (blk.x == 2 && blk.y == 0)
                    result = true;

            }
            else if (wave == 1 && round == 1 && moveRound == 1)
            {
                result = false;

                if (blk.x == 5 && blk.y == 1)
                    result = true;

                if (blk.x == 5 && blk.y == 2)
                    result = true;

                if (blk.x == 4 && blk.y == 2)
                    result = true;

                if (blk.x == 4 && blk.y == 3)
                    result = true;

            }
            else if (wave == 1 && round == 1 && moveRound == 2)
            {
                result = false;

                if (blk.x == 4 && blk.y == 1)
                    result = true;

                if (blk.x == 3 && blk.y == 2)
                    result = true;

                if (blk.x == 3 && blk.y == 3)
                    result = true;
            }
            else if (wave == 2 && round == 1 && moveRound == 0)
            {
                result = false;

                if (blk.x == 5 && blk.y == 0)
                    result = true;

                if (blk.x == 5 && blk.y == 1)
                    result = true;

                if (blk.x == 6 && blk.y == 1)
                    result = true;
            }
            else if (wave == 2 && round == 1 && moveRound == 1)
            {
                result = false;

                if (blk.x == 3 && blk.y == 4)
                    result = true;

                if (blk.x == 4 && blk.y == 3)
                    result = true;

                if (blk.x == 5 && blk.y == 4)
                    result = true;

                if (blk.x == 6 && blk.y == 4)
                    result = true;
            }
            else if (wave == 2 && round == 1 && moveRound == 2)
            {
                result = false;

                if (blk.x == 4 && blk.y == 0)
                    result = true;

                if (blk.x == 5 && blk.y == 1)
                    result = true;

                if (blk.x == 6 && blk.y == 1)
                    result = true;

                if (blk.x == 5 && blk.y == 2)
                    result = true;
            }
            else if (wave == 2 && round == 2 && moveRound == 0)
            {
                result = false;
            }
        }

        return result && base.BlockAvailable(blk);
    }

    /// <summary>
    /// At wave 1, round 1, moveRound 1 and at wave 2, round 1, moveRounds 1 and 2, a clear goes
    /// ahead only with exactly four blocks; any other step accepts any count. Tracing the last
    /// line: at wave 2, round 1, moveRound 2 with three blocks, every inequality is false and Count
    /// == 4 is false, so it returns false. At wave 1, wave != 2 alone makes it true.
    /// </summary>
    public override bool BeforeBlocksDestroy(List<Block> blocks)
    {
        if (this.wave == 1 && this.round == 1 && this.moveRound == 1)
        {
            return blocks.Count == 4;
        }
        if (this.wave == 2 && this.round == 1 && this.moveRound == 1)
        {
            return blocks.Count == 4;
        }
        return this.wave != 2 || this.round != 1 || this.moveRound != 2 || blocks.Count == 4;
    }

    /// <summary>
    /// At wave 1, round 1, moveRound 1, the player pets' attack is charged and play locked while a
    /// masked dialog shows. The base is not called in that step. Closing the dialog removes the
    /// mask, unlocks play, sets done1 and starts the countdown animation. The countdown's callback
    /// starts OnFinishedChargingPlayerPetsAttack with 0.5f and the round as it is when the callback
    /// runs.
    /// </summary>
    public override bool AfterBlocksDestroy()
    {
        if (this.wave == 1 && this.round == 1 && this.moveRound == 1)
        {
            this.core.chargePlayerPetsAttack();
            this.core._canPlay = false;
            TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(-244f, -105f);

            PlayVoice("guide_msg_1.03");
            GuideDialog.ShowGuideText(Localization.Get("guide_msg_1.03"), GuideDialogPosition.Bottom, () =>
            {
                SoundManger.Instance.StopVoice();
                GuideDialog.DismissGuideText();
                UnityEngine.Object.Destroy(TipsHoleMask.SharedHoleMask().gameObject);
                this.core._canPlay = true;
                this.done1 = true;
                this.core.showMoveCountDownAnimation(new EventDelegate.Callback(delegate ()
                {
                    this.core.StartCoroutine(this.core.OnFinishedChargingPlayerPetsAttack(0.5f, this.round));
                }));
            });
            return false;
        }
        return base.AfterBlocksDestroy();
    }

    public override void StepRound()
    {
        base.StepRound();
    }

    /// <summary>
    /// Acts only after the base handling, and only at wave 2, round 2, moveRound 2.
    /// </summary>
    public override void SkillCastEnd(Pet pet)
    {
        base.SkillCastEnd(pet);
        if (this.wave == 2 && this.round == 2 && this.moveRound == 2)
        {
            // A cast by the pet with pet_id "1051" locks play, sets the shared mask's hole and
            // runs two dialogs, destroying the mask after the first. Play unlocks and the skill
            // finger appears only when the second dialog closes. A cast by any other pet shows the
            // finger at once.
            if (pet.PetData.pet_id == "1051")
            {
                this.core._canPlay = false;
                TipsHoleMask.SharedHoleMask().HolePosition = new Vector2(-240f, 50f);
                TipsHoleMask.SharedHoleMask().HoleSize = new Vector2(90f, 90f);

                PlayVoice("guide_msg_2.02.1");
                GuideDialog.ShowGuideText(Localization.Get("guide_msg_2.02.1"), GuideDialogPosition.Bottom, () =>
                {
                    SoundManger.Instance.StopVoice();
                    UnityEngine.Object.Destroy(TipsHoleMask.SharedHoleMask().gameObject);
                    PlayVoice("guide_msg_2.02.2");
                    GuideDialog.ShowGuideText(Localization.Get("guide_msg_2.02.2"), GuideDialogPosition.Bottom, () =>
                    {
                        SoundManger.Instance.StopVoice();
                        GuideDialog.DismissGuideText();
                        core._canPlay = true;
                        this.core.showTapFingerForSkillUserGuide();
                    });
                });
            }
            else
            {
                this.core.showTapFingerForSkillUserGuide();
            }
        }
    }

    /// <summary>
    /// At wave 2, round 1, moveRounds 1 and 2, the targets are a fixed list of four tiles from
    /// _tiles, whatever blk is. In other steps the list stays empty and the base picks the targets.
    /// The local core shadows the field and needs the field to be a GameSystem_LinkMatch, since a
    /// direct cast throws otherwise.
    /// </summary>
    public override List<Block> DestroyThunder(Block blk)
    {
        GameSystem_LinkMatch core = (GameSystem_LinkMatch)this.core;
        Block[,] _tiles = core._tiles;
        List<Block> blocks = new List<Block>();
        if (this.wave == 2 && this.round == 1 && this.moveRound == 1)
        {
            blocks.Add(_tiles[4, 4]);
            blocks.Add(_tiles[3, 3]);
            blocks.Add(_tiles[5, 1]);
            blocks.Add(_tiles[2, 0]);
        }
        else if (this.wave == 2 && this.round == 1 && this.moveRound == 2)
        {
            blocks.Add(_tiles[1, 2]);
            blocks.Add(_tiles[3, 3]);
            blocks.Add(_tiles[4, 1]);
            blocks.Add(_tiles[6, 1]);
        }
        if (blocks.Count > 0)
        {
            return blocks;
        }
        return base.DestroyThunder(blk);
    }

    public override IEnumerator GameClear()
    {
        // base.GameClear() is advanced once by hand instead of being started as a coroutine, so only
        // the code before its first yield runs. The registration scene is then awaited.
        base.GameClear().MoveNext();
        
        yield return StartCoroutine(base.GoToRegisterScene(string.Empty));
    }
}

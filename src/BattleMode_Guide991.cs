/*
 * Scripts a guided tutorial battle. It queues fixed block drops, limits which tiles can be linked
 * and which link lengths count, and pauses play for voiced guide dialogs at set wave, round and
 * moveRound steps. Each guided step clears core._canPlay before its dialog. Its last dialog
 * callback then sets ShowGuideBlocks, redraws the tiles and sets core._canPlay back to true. In
 * wave 2 round 1 the player's pet skills are unlocked, and casting the skill of pet id "1051"
 * brings up extra dialogs.
 */
using System;
using System.Collections.Generic;
using Spine;
using Newtonsoft.Json;
using SimpleJSON;

public class BattleMode_Guide991 : BattleMode_Guide
{
	/// <summary>
	/// Counts every DestroyThunder call in any wave; the values 0 and 1 select the two scripted
	/// thunder target lists.
	/// </summary>
	int boomThunder;

	public BattleMode_Guide991()
		: base()
	{
	}

	public override int StartBonusBlocks
	{
		get {
			return 0;
		}
	}

	/// <summary>
	/// Pet icons can't be clicked in waves 0 and 1; from wave 2, where StepRound unlocks the
	/// skills, they can.
	/// </summary>
	public override bool DisablePetIconClick
	{
		get { return wave < 2; }
	}

	/// <summary>
	/// Each Enqueue adds one scripted drop row, so the board is fixed for the guided moves. Wave 0
	/// queues its rows at once, special blocks included. In wave 1 round 1, moves 0 and 1 queue
	/// three-block rows, matching the three-tile links those moves accept. Move 2 queues ten
	/// further rows in one go.
	/// </summary>
	internal override void FakeBlocks (int wave, int round, int moveRound)
	{
		BlockType RED = BlockType.COLOR_RED;
		BlockType BLUE = BlockType.COLOR_BLUE;
		BlockType GREEN = BlockType.COLOR_GREEN;
		BlockType YELLOW = BlockType.COLOR_YELLOW;

		if (wave == 0) {
			drops.Enqueue (new[]{ BlockType.MATCHED_THUNDER2, BLUE, GREEN, YELLOW, RED, BlockType.MATCHED_3LINES, YELLOW });
			drops.Enqueue (new[]{ RED, YELLOW, BlockType.MATCHED_3LINES, GREEN, BlockType.MATCHED_THUNDER1, YELLOW, RED });
			drops.Enqueue (new[]{ GREEN, YELLOW, GREEN, BlockType.MATCHED_2LINES, BLUE, YELLOW, RED });
			drops.Enqueue (new[]{ RED, YELLOW, BLUE, RED, GREEN, GREEN, RED });
			drops.Enqueue (new[]{ GREEN, BlockType.MATCHED_BOMB1, GREEN, GREEN, RED, BLUE, BlockType.MATCHED_BOMB1 });
		} else if (wave == 1 && round == 1 && moveRound == 0) {
			drops.Enqueue (new[]{ YELLOW, BLUE, BLUE});
		} else if (wave == 1 && round == 1 && moveRound == 1) {
			drops.Enqueue (new[]{ YELLOW, RED, RED});
		} else if (wave == 1 && round == 1 && moveRound == 2) {
			drops.Enqueue (new[]{ BLUE, GREEN, RED, BlockType.MATCHED_BOMB1 });
			drops.Enqueue (new[]{ BLUE, BLUE, GREEN, BLUE, YELLOW, GREEN, RED, GREEN, BLUE, RED, RED });
			drops.Enqueue (new[]{ GREEN, GREEN, RED, BLUE, YELLOW, RED, BLUE, BLUE, YELLOW, RED });
			drops.Enqueue (new[]{ RED, RED, YELLOW, GREEN, GREEN, YELLOW });
			drops.Enqueue (new[]{ BLUE, GREEN, YELLOW, BLUE, GREEN, YELLOW });
			drops.Enqueue (new[]{ BLUE, YELLOW, RED, YELLOW, YELLOW, GREEN });
			drops.Enqueue (new[]{ RED, RED, YELLOW, RED, RED, YELLOW });
			drops.Enqueue (new[]{ BLUE, GREEN, RED, RED });
			drops.Enqueue (new[]{ GREEN, GREEN, RED, BLUE, RED, RED, YELLOW, YELLOW, BLUE, GREEN });
			drops.Enqueue (new[]{ YELLOW, GREEN, GREEN, BLUE, RED, BLUE, BLUE, BLUE, BLUE });
		}
	}

	/// <summary>
	/// Accepts a link only if it has the length the script expects: three blocks in moves 0 and 1
	/// of wave 1 round 1 and five in move 2, matching the tiles BlockAvailable leaves open. Outside
	/// those steps every link passes.
	/// </summary>
	public override bool BeforeBlocksDestroy (List<Block> blocks)
	{
		if (wave == 1 && round == 1 && moveRound == 0)
			return blocks.Count == 3;
		if (wave == 1 && round == 1 && moveRound == 1)
			return blocks.Count == 3;
		if (wave == 1 && round == 1 && moveRound == 2)
			return blocks.Count == 5;
		return true;
	}

	/// <summary>
	/// In wave 1 round 1, input stays off while the dialogs play. Then a finger hint for the move
	/// is shown, ShowGuideBlocks is set and the board is redrawn so only the tiles BlockAvailable
	/// allows stand out. Only after that is _canPlay restored.
	/// </summary>
	internal override void ShowGuides (int wave, int round, int moveRound)
	{
		if (wave == 1 && round == 1 && moveRound == 0) {
			core._canPlay = false;
			core.displayAvailableBlocks ();
			PlayVoice("guide_msg_2.00.0");
			GuideDialog.ShowGuideText (Localization.Get ("guide_msg_2.00.0"), GuideDialogPosition.Bottom, () => {
               SoundManger.Instance.StopVoice();
				PlayVoice("guide_msg_2.00.1");
				GuideDialog.ShowGuideText (Localization.Get ("guide_msg_2.00.1"), GuideDialogPosition.Bottom, () => {
					GuideDialog.DismissGuideText ();
					ShowFinger ("Battle2Wave1Round1Move1");
					ShowGuideBlocks = true;
					core.displayAvailableBlocks ();
					core._canPlay = true;
                    SoundManger.Instance.StopVoice();
				});
			});
		} else if (wave == 1 && round == 1 && moveRound == 1) {
			ShowFinger ("Battle2Wave1Round1Move2");
			ShowGuideBlocks = true;
			core.displayAvailableBlocks ();
			core._canPlay = true;
		} else if (wave == 1 && round == 1 && moveRound == 2) {
			core._canPlay = false;
			core.displayAvailableBlocks ();
			PlayVoice("guide_msg_2.00.2");
			GuideDialog.ShowGuideText (Localization.Get ("guide_msg_2.00.2"), GuideDialogPosition.Bottom, () => {
				GuideDialog.DismissGuideText ();
				ShowFinger ("Battle2Wave1Round1Move3");
				ShowGuideBlocks = true;
				core.displayAvailableBlocks ();
				core._canPlay = true;
                SoundManger.Instance.StopVoice();
			});
		} else {
			// Outside the scripted steps, the guide highlight stays on only before wave 2, and
			// this override leaves input disabled.
			ShowGuideBlocks = wave < 2;
			core.displayAvailableBlocks();
			core._canPlay = false;
		}
	}

	/// <summary>
	/// In wave 2 round 1, two chained dialogs play first. Then every player pet's skill cooldown is
	/// set to zero and its icon is taken out of guide mode with the cooldown counter hidden, so all
	/// skills read as ready before the tap finger appears.
	/// </summary>
	public override void StepRound ()
	{
		base.StepRound ();
		if (wave == 2 && round == 1) {
			ShowGuideBlocks = true;
			core.displayAvailableBlocks ();
			core._canPlay = false;
			PlayVoice("guide_msg_2.01.1");
			GuideDialog.ShowGuideText (Localization.Get ("guide_msg_2.01.1"), GuideDialogPosition.Bottom, () => {
                SoundManger.Instance.StopVoice();
				PlayVoice("guide_msg_2.01.2");
				GuideDialog.ShowGuideText (Localization.Get ("guide_msg_2.01.2"), GuideDialogPosition.Bottom, () => {
                    SoundManger.Instance.StopVoice();
					GuideDialog.DismissGuideText ();
					foreach (Pet pet in core.GetPlayerTeam(false)) {
						pet.SetSkillCD (0);
						var icon = pet.battleIcon;
						icon.SetSkillCDValue (0, 0);
						icon.IsUserGuideMode = false;
						icon.BattleSkillCDObj.SetActive (true);
						icon.skillCdGroup.SetActive (false);
					}
					core.checkPlayerPetsSkillReady ();
					core.showTapFingerForSkillUserGuide();
					core._canPlay = true;
				});
			});

		}
	}

	/// <summary>
	/// While ShowGuideBlocks is set, only the tiles of the scripted link stay open. For example,
	/// move 0 leaves the column (1,1), (1,2), (1,3), and move 2 leaves the five tiles that
	/// BeforeBlocksDestroy requires. In wave 2 every tile is closed, so only skills remain. The
	/// result is ANDed with the base check, so a tile open here can still be refused by it.
	/// </summary>
	public override bool BlockAvailable (Block blk)
	{
		var available = true;
		if (ShowGuideBlocks) {
			if (wave == 1 && round == 1 && moveRound == 0) {
				available = false;
				if (blk.x == 1 && blk.y == 1)
					available = true;
				if (blk.x == 1 && blk.y == 2)
					available = true;
				if (blk.x == 1 && blk.y == 3)
					available = true;
			}
			if (wave == 1 && round == 1 && moveRound == 1) {
				available = false;
				if (blk.x == 6 && blk.y == 1)
					available = true;
				if (blk.x == 6 && blk.y == 2)
					available = true;
				if (blk.x == 6 && blk.y == 3)
					available = true;
			}
			if (wave == 1 && round == 1 && moveRound == 2) {
				available = false;
				if (blk.x == 1 && blk.y == 0)
					available = true;
				if (blk.x == 1 && blk.y == 1)
					available = true;
				if (blk.x == 2 && blk.y == 1)
					available = true;
				if (blk.x == 3 && blk.y == 2)
					available = true;
				if (blk.x == 4 && blk.y == 2)
					available = true;
			}
			if (wave == 2) {
				available = false;
			}
		}
		return available && base.BlockAvailable (blk);
	}

	/// <summary>
	/// At move 3 of wave 1 round 1, the pets' attack is charged but held back. A hole mask frames
	/// part of the screen while the dialog plays. OnFinishedChargingPlayerPetsAttack runs with 0.5f
	/// and the current round only after the dialog closes and the move countdown animation ends.
	/// Returning false skips base.AfterBlocksDestroy for that step.
	/// </summary>
	public override bool AfterBlocksDestroy ()
	{
		if (wave == 1 && round == 1 && moveRound == 3) {
			core.chargePlayerPetsAttack ();
			core._canPlay = false;
			TipsHoleMask.SharedHoleMask().HolePosition = new UnityEngine.Vector2(-116,22);
			TipsHoleMask.SharedHoleMask().HoleSize = new UnityEngine.Vector2(600, 400);
			PlayVoice("guide_msg_2.00.3");
			GuideDialog.ShowGuideText (Localization.Get ("guide_msg_2.00.3"), GuideDialogPosition.Bottom, () => {
                SoundManger.Instance.StopVoice();
				GuideDialog.DismissGuideText();
				UnityEngine.Object.Destroy(TipsHoleMask.SharedHoleMask().gameObject);
				core._canPlay = true;
				core.showMoveCountDownAnimation(new EventDelegate.Callback(() => {
						core.StartCoroutine(core.OnFinishedChargingPlayerPetsAttack (0.5f, (int)round));
				}));
			});
			return false;
		}
		return base.AfterBlocksDestroy ();
	}

	/// <summary>
	/// During move 2 of wave 1 round 1, a thunder block hits fixed tiles instead of the base
	/// targets. The first counted call (boomThunder 0) returns four tiles and the second returns
	/// eight. Any other call gets an empty list and falls back to base.DestroyThunder.
	/// </summary>
	public override List<Block> DestroyThunder (Block blk)
	{
		GameSystem_LinkMatch lc = core as GameSystem_LinkMatch;
		Block[,] tile = lc._tiles;
		var blks = new List<Block> ();
		if (wave == 1 && round == 1 && moveRound == 2) {
			if (boomThunder == 0) {
				blks.Add (tile [2, 0]);
				blks.Add (tile [6, 4]);
				blks.Add (tile [0, 0]);
				blks.Add (tile [5, 1]);
			}
			if (boomThunder == 1) {
				blks.Add (tile [6, 4]);
				blks.Add (tile [1, 0]);
				blks.Add (tile [4, 0]);
				blks.Add (tile [5, 1]);
				blks.Add (tile [1, 4]);
				blks.Add (tile [0, 0]);
				blks.Add (tile [2, 2]);
				blks.Add (tile [0, 1]);
			}
		}
		boomThunder += 1;
		if (blks.Count > 0)
			return blks;
		else
			return base.DestroyThunder (blk);
	}

    /// <summary>
    /// In wave 2 round 1, casting pet "1051"'s skill pauses play for a hole-mask dialog and a
    /// second message, and the skill finger is shown after those; any other pet's cast just shows
    /// the finger again.
    /// </summary>
    public override void SkillCastEnd(Pet pet)
	{
		base.SkillCastEnd(pet);
		if (wave == 2 && round == 1) {
			if (pet.PetData.pet_id == "1051") {
				core._canPlay = false;
				TipsHoleMask.SharedHoleMask ().HolePosition = new UnityEngine.Vector2 (-240, 50);
				TipsHoleMask.SharedHoleMask ().HoleSize = new UnityEngine.Vector2 (90, 90);
				PlayVoice ("guide_msg_2.02.1");
				GuideDialog.ShowGuideText (Localization.Get ("guide_msg_2.02.1"), GuideDialogPosition.Bottom, () => {
                    SoundManger.Instance.StopVoice();
					UnityEngine.Object.Destroy (TipsHoleMask.SharedHoleMask ().gameObject);
					PlayVoice ("guide_msg_2.02.2");
					GuideDialog.ShowGuideText (Localization.Get ("guide_msg_2.02.2"), GuideDialogPosition.Bottom, () => {
						SoundManger.Instance.StopVoice();
						GuideDialog.DismissGuideText ();
						core._canPlay = true;
                        core.showTapFingerForSkillUserGuide();
					});
				});
			} else {
                core.showTapFingerForSkillUserGuide();
			}
		}
	}
}

/*
 * Scripts a tutorial battle around a god pet. The battle response supplies the god's data,
 * LoadBattle builds the god object and keeps the god ball disabled, and the wave 2 guide turns on
 * the god's primary skill with a level-up effect and a finger hint. From wave 2 round 1 every tile
 * is closed, leaving the god skill as the way to act. Pet icon clicks stay disabled once the god
 * step has begun.
 */
using System;
using System.Collections;
using Spine;
using Newtonsoft.Json;
using SimpleJSON;
using GameEngine_Pet;

public class BattleMode_Guide992 : BattleMode_Guide
{
	protected GodSerializedData godData;
	/// <summary>
	/// Set when the wave 2 god step starts and never cleared in this class; DisablePetIconClick
	/// returns it.
	/// </summary>
	bool godAppear;

	public override int SpecialPerBlocks
	{
		get { return Config.specialPerBlocks; }
	}

	public override int SpecialPerCombo
	{
		get { return Config.specialPerCombo; }
	}

	public override bool DisablePetIconClick
	{
		get { return godAppear; }
	}

    /// <summary>
    /// Only the first entry of battle_pet_god_list is read. If the list is missing or empty,
    /// godData stays null and the god setup is skipped.
    /// </summary>
    protected override IEnumerator AnaysisBattle(JSONNode response)
	{
		yield return StartCoroutine(base.AnaysisBattle(response));
		if (response["battle_pet_god_list"] != null && response["battle_pet_god_list"].Count > 0) {
			godData = ReadGodData(response["battle_pet_god_list"][0]);
		}
	}

	/// <summary>
	/// The god object is created through a callback, so the coroutine yields one frame at a time
	/// until the callback clears waitCreateGod, then stores the pet in core._godPet. The god ball
	/// is disabled in every case until the wave 2 guide enables it.
	/// </summary>
	public override IEnumerator LoadBattle()
	{
		yield return StartCoroutine(base.LoadBattle());
		if (godData != null) {
			var waitCreateGod = true;
			Pet god = null;
			core.createGodPanelObject(godData, true, (value)=>{
				value.gameObject.SetActive (false);
				value.setStandByPostion(new UnityEngine.Vector3(0, 0, 50));
				god = value._petObject.GetComponent<Pet>();
				Utility.ResetRenderOrder(god.gameObject, 10, true);
				waitCreateGod = false;
			});
			while (waitCreateGod) {
				yield return null;
			}
			core._godPet = god;
		}
		var godball = core.godball;
		godball.IsEnabled = false;
	}

	internal override void FakeBlocks (int wave, int round, int moveRound)
	{
	}

	internal override void ShowGuides (int wave, int round, int moveRound)
	{
		if (wave == 1 && round == 1 && moveRound == 0) {
			core._canPlay = false;
			PlayVoice("guide_msg_3.00");
			GuideDialog.ShowGuideText (Localization.Get ("guide_msg_3.00"), GuideDialogPosition.Bottom, () => {
				SoundManger.Instance.StopVoice();
				GuideDialog.DismissGuideText ();
				core._canPlay = true;
				core.displayAvailableBlocks();
			});
		} else if (wave == 2 && round >= 1 && moveRound == 0) {
			// From wave 2, at move 0 of any round, the god's skill is introduced. If no god was
			// loaded, the dialog callback just restores input and returns.
			core._canPlay = false;
			godAppear = true;
			PlayVoice("guide_msg_3.01.2");
			HideGameExplain();
			GuideDialog.ShowGuideText (Localization.Get ("guide_msg_3.01.2"), GuideDialogPosition.Bottom, () => {
				HideGameExplain();
				SoundManger.Instance.StopVoice();
				GuideDialog.DismissGuideText ();
				var godPet = core._godPet;
				if (godData == null || godPet == null) {
					core._canPlay = true;
					core.displayAvailableBlocks();
					return;
				}
				var godball = core.godball;
				godball.godLoader.LoadTex(string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", godData.pet_id));
				godball.PrimarySkillBranch.SetupSkill (godPet.runtimeSkill);
				godball.IsEnabled = true;
				godball.PrimarySkillBranch.FullCD ();
				godball.SetPrimarySkillActive (true);
				godPet.SetSkillCD(0);
				// Attaches a one-shot level-up effect to the god icon. The finger hint and input
				// come back only when its "play" animation ends, and the effect is destroyed at
				// that point.
				var go = (UnityEngine.GameObject)UnityEngine.Object.Instantiate (UnityEngine.Resources.Load ("Prefabs/Other/LvUp"));
				go.transform.parent = godball.godIcon.gameObject.transform;
				go.transform.Reset ();
				Utility.ResetRenderOrder (go, 5, true);
				var skeletonAnimation = go.GetComponentInChildren<SkeletonAnimation> ();
				if (skeletonAnimation != null) {
					SoundManger.PlaySound (SoundManger.SoundEffectType.func_guild_buildingLevelUp);
					skeletonAnimation.state.SetAnimation (0, "play", false);
					skeletonAnimation.state.End += (AnimationState state, int trackIndex) => {
						ShowFinger("GodPetPrimarySkill");
						core._canPlay = true;
						UnityEngine.Object.Destroy(go);
					};
				}
			});
		} else {
			ShowGuideBlocks = false;
			core._canPlay = true;
			core.displayAvailableBlocks();
		}
	}

	public override bool BlockAvailable (Block blk)
	{
		var available = true;
		if (wave == 2 && round >= 1) {
			available = false;
		}
		return available && base.BlockAvailable (blk);
	}

	public override void BossEntry ()
	{
		base.BossEntry();
		core._canPlay = false;
		PlayVoice("guide_msg_3.01.1");
		GuideDialog.ShowGuideText (Localization.Get ("guide_msg_3.01.1"), GuideDialogPosition.Bottom, () => {
			SoundManger.Instance.StopVoice();
			GuideDialog.DismissGuideText ();
			core._canPlay = true;
			core.displayAvailableBlocks();
		});
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using GameEngine_Pet.Skill;
using GameEngine_Pet;


public class BattleMode_Guide993 : BattleMode_Guide
{

#region member variable

	protected GodSerializedData godData1;
	protected GodSerializedData godData2;
	protected GodSerializedData enemyGod;

	protected Pet god1;
	protected Pet god2;
	protected Pet god3;
	public bool afterBossSkill = false;
	public bool toBeContinue = false;
	public Dictionary<string,JSONNode> extraStory = new Dictionary<string, JSONNode>();

#endregion member variable

#region Properties

	public override int SpecialPerBlocks
	{
		get { return Config.specialPerBlocks; }
	}

	public override int SpecialPerCombo
	{
		get { return Config.specialPerCombo; }
	}

	public override bool Incredible
	{
		get
		{
			// 993 does not display Incredible button.
			return false;
		}
	}

	public override bool DisablePetIconClick
	{
		get
		{
			return afterBossSkill;
		}
	}

#endregion Properties

#region coroutine

	// Override base function AnaysisBattle
	// Get extra GodSerializedData and deserializes it
	protected override IEnumerator AnaysisBattle(JSONNode response)
	{
		yield return StartCoroutine(base.AnaysisBattle(response));

		if(response["battle_pet_god_list"] != null)
		{
			if(response["battle_pet_god_list"].Count > 0)
			{
				// Player God 1
				godData1 = ReadGodData(response["battle_pet_god_list"][0]);
			}
			if(response["battle_pet_god_list"].Count > 1)
			{
				// Player God 2
				godData2 = ReadGodData(response["battle_pet_god_list"][1]);
			}
			if(response["battle_pet_god_list"].Count > 2)
			{
				// Enemy God
				enemyGod = ReadGodData(response["battle_pet_god_list"][2]);
			}
		}

		// Predownload story
		yield return StartCoroutine(APIStory("53"));
		yield return StartCoroutine(APIStory("57"));
		yield return StartCoroutine(APIStory("52"));
	}

	// Load an extra story
	IEnumerator APIStory(string key)
	{
		// story starts null here, so the request is always sent; each call costs one network round
		// trip.
		JSONNode story = null;
		if(story == null)
		{
			//wait call API event
			bool wait = true;
			APIRequest request = new APIRequest("story/" + key, NetworkHandler.HTTP_METHOD_GET);

			APIRequester.Instance.SendAPIRequestWithResponse(request, delegate(JSONNode response)
			{
				story = response["story"];
				wait = false;
			}, delegate(WWW www, APIError apiError)
			{
				wait = false;
			});

			//wait API response
			while(wait == true)
				yield return null;
		}
		// Runs whether the request succeeded or failed, so a failed load stores a null story under
		// the key; callers index extraStory by key and will find the entry present but empty.
		extraStory[key] = story;
	}

	// Override base function LoadBattle
	// God God God~~~
	public override IEnumerator LoadBattle()
	{
		yield return StartCoroutine(base.LoadBattle());

		if(godData1 != null)
		{
			bool waitCreateGod = true;

			// Player God
			core.createGodPanelObject(godData1, true, (value) =>
			{
				PetPanel godPanel = value;
				godPanel.gameObject.SetActive(false);
				godPanel.setStandByPostion(new Vector3(0, 0, 50));
				god1 = godPanel._petObject.GetComponent<Pet>();
				
				Utility.ResetRenderOrder(god1.gameObject, 10, true);

				waitCreateGod = false;
			});

			while(waitCreateGod)
			{
				yield return null;
			}
			// Set only after the creation callback has assigned god1, otherwise the core would
			// receive null.
			core._godPet = god1;
		}

		if(godData2 != null)
		{
			bool waitCreateGod2 = true;
			core.createGodPanelObject(godData2, true, (value) =>
			{
				PetPanel godPanel = value;
				godPanel.gameObject.SetActive(false);
				godPanel.setStandByPostion(new Vector3(0, 0, 50));
				god2 = godPanel._petObject.GetComponent<Pet>();
				
				Utility.ResetRenderOrder(god2.gameObject, 10, true);

				waitCreateGod2 = false;
			});
			while(waitCreateGod2)
			{
				yield return null;
			}
		}

		if(enemyGod != null)
		{
			bool waitCreateGod3 = true;
			core.createGodPanelObject(enemyGod, true, (value) =>
			{
				PetPanel godPanel = value;
				godPanel.gameObject.SetActive(false);
				godPanel.setStandByPostion(new Vector3(0, 0, 50));
				god3 = godPanel._petObject.GetComponent<Pet>();
				// Only the third god is marked as enemy; the first two stay on the player's side.
				god3.setIsEnemy(true);

				Utility.ResetRenderOrder(god3.gameObject, 10, true);
				
				waitCreateGod3 = false;
			});
			while(waitCreateGod3)
			{
				yield return null;
			}
		}

		StrategyBall god = core.godball;
		// Assumes godData1 and god1 were set above; if the god list was missing or empty, this
		// dereferences null and the god ball is never enabled.
		god.godLoader.LoadTex(string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", godData1.pet_id));
		god.PrimarySkillBranch.SetupSkill((SkillInfo_v2)god1.runtimeSkill);
		god.IsEnabled = true;
	}

#endregion coroutine

#region public method

	// No need this part, cause we already prepared all files in this guide battle.
	internal override void FakeBlocks (int wave, int round, int moveRound)
	{

	}

	// Override base function ShowGuides
	internal override void ShowGuides (int wave, int round, int moveRound)
	{
		// Because this battle has extra story,
		// So prevent ShowGuides being invoked by StoryComplete.

		// Active this flag, won't call ShowGuides
		if(toBeContinue)
			return;

		// Show an alert to notice user to move a Fire blocks
		if(wave == 1 &&
		   round <= 1 && moveRound == 0)
		{
			core._canPlay = false;
			core.displayAvailableBlocks();

			// Lock player
			PlayVoice("guide_msg_4.00");

			GuideDialog.ShowGuideText(Localization.Get("guide_msg_4.00"), GuideDialogPosition.Bottom, () => {

				// unLock player
				SoundManger.Instance.StopVoice();
				GuideDialog.DismissGuideText();
				core._canPlay = true;
				core.displayAvailableBlocks();
			});
		}
		// show story intro god skill and play cste
		else if(wave == 2 && round >= 1 && afterBossSkill)
		{
			core._canPlay = false;
			core.displayAvailableBlocks();

			if(core._skillAlert != null)
				core._skillAlert.OnClick_Cancel ();

			// Lock player and player can not close dialog until he touch screen
			ui.Story.Show (extraStory["53"], true, () =>{

				// Control of the god ball moves from the first player god to the second here,
				// after story 53 is dismissed.
				god2.RenewTargets(8);
				core._godPet = god2;

				StrategyBall god = core.godball;
				god.godLoader.LoadTex(string.Format("/pet_gods/PetGod{0}/Battle_Icon.png", godData2.pet_id));
				god.PrimarySkillBranch.SetupSkill((SkillInfo_v2)god2.runtimeSkill);
				god.IsEnabled = true;
				// The cooldown is filled so the second god's skill can be cast at once, and the
				// finger prompt points to it.
				god.PrimarySkillBranch.FullCD();

				god.SetPrimarySkillActive(true);
				GameObject sample = (GameObject)Instantiate(Resources.Load("Prefabs/Other/LvUp"));
				sample.transform.parent = god.godIcon.gameObject.transform;
				sample.transform.Reset();
				Utility.ResetRenderOrder(sample, 5);

				SkeletonAnimation skeletonAnimation = sample.GetComponentInChildren<SkeletonAnimation>();
				if(skeletonAnimation != null)
				{
					SoundManger.PlaySound(SoundManger.SoundEffectType.func_guild_buildingLevelUp);
					skeletonAnimation.state.SetAnimation(0, "play" ,false);
					skeletonAnimation.state.End += delegate 
					{
						this.ShowFinger("GodPetPrimarySkill");
						// Set only after the level-up animation ends, so ShowGuides keeps running
						// until the skill prompt has been shown; after this, every later
						// ShowGuides call returns at once.
						toBeContinue = true;
						core._canPlay = true;
						Destroy(sample);
					};
				}
			});
		}
		else
		{
			core.displayAvailableBlocks();
			core._canPlay = true;
		}
	}

	public override bool BlockAvailable(Block blk)
	{
		// Disable move
		bool available = true;
		// These two conditions overlap: from wave 2 round 2 on, moves are blocked even if
		// afterBossSkill is false, so the round must be ended by the scripted skills.
		if(wave == 2 && round >= 1 && afterBossSkill)
		{
			available = false;
		}

		if(wave == 2 && round >= 2)
		{
			available = false;
		}
		
		return available && base.BlockAvailable(blk);
	}

	// Override base function BossEntry
	// Fake one enemy is death,
	// In this way, second Enemy god can be create, and he wouldn't attack before player.
	public override void BossEntry()
	{
		base.BossEntry();

		// We make enemy TS by turn to focusing main boss, so fake boss2 death
		Pet boss2 = core._enemyPets.First();
		BuffPositive.Death deathBuff = new BuffPositive.Death();
		// The death buff makes this boss count as dead for the timing given here, so turn order
		// centres on the main boss and the enemy god can appear without attacking first.
		deathBuff.SetTiming(1, 11);
		deathBuff.showOnDetail = false;
		deathBuff.isEffect = true;
		boss2.AddBuff(deathBuff, showBuff: true, couldCancel: false);

		// Lock player
		core._canPlay = false;
		core.displayAvailableBlocks();
		
		if(core._skillAlert != null)
			core._skillAlert.OnClick_Cancel ();
		
		if(core.modeTutorialGuide.gameExplain != null)
		{
			core.modeTutorialGuide.HideGameExplain();
		}
		
		// Lock player and player can not close dialog until he touch screen
		ui.Story.Show (extraStory["52"], true, () =>{

			PlayVoice("guide_msg_4.01");
			GuideDialog.ShowGuideText(Localization.Get("guide_msg_4.01"), GuideDialogPosition.Bottom, SecondBossFuture );
		});

		// Assigned after the story is queued, but before the player can act, since the story
		// callback runs only when the player touches the screen.
		core._enemyGodPet = god3;
	}

	public override void SkillCastEnd(Pet pet)
	{
		base.SkillCastEnd (pet);

		// Boss skill 9080 arms afterBossSkill, which locks blocks, hides pet icon clicks and lets
		// the wave 2 branch of ShowGuides run.
		if(wave == 2 && pet.PetData != null && pet.PetData.pet_id == "9080")
		{
			afterBossSkill = true;
		}
		// When the player's god 8005 finishes its cast, story 57 plays and then the enemy god
		// casts straight away with zero cooldown.
		if(wave == 2 && round >= 1 && pet.GodData != null && pet.GodData.pet_id == "8005")
		{
			// Lock player
			core._canPlay = false;

			if(core._skillAlert != null)
				core._skillAlert.OnClick_Cancel ();
			
			// Lock player and player can not close dialog until he touch screen
			ui.Story.Show (extraStory["57"], true, () =>{

				god3.RenewTargets(8);
				core._enemyGodPet = god3;
				god3.SetSkillCD(0);
				core.godPetSkillPlay(god3);
			});
		}
	}

	public override IEnumerator GameOver(string cause = "")
	{
		// Core data statistic
		if(core != null && core._currentBattle != null)
		{
			UserActivityStream.Instance.CompleteBattle(core._currentBattle);
		}

		// Unlike other battles, ending this tutorial always leads to registration, whatever the
		// cause.
		yield return StartCoroutine(GoToRegisterScene());
	}

#endregion public method

#region private method

	void SecondBossFuture()
	{
		// unLock player
		SoundManger.Instance.StopVoice();
		GuideDialog.DismissGuideText();
		core._canPlay = true;
		core.displayAvailableBlocks();

		// Fully moveCounter1, because player move blocks
		core.MoveReset(false);
		core._moveCountLabel.text = core.MoveGetLimit(true).ToString();
	}

#endregion private method
}

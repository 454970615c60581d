using System.Reflection;
using GameEngine_Pet;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The pet level-up popup (LevelUpPageController_v2): the target level the player picks, what it
	// costs in coins by the pet level table, and whether confirming is allowed.
	public class PetLevelUpTests
	{
		static T Field<T>(object page, string name)
		{
			return (T)typeof(LevelUpPageController_v2).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
		}

		[Fact]
		public void Each_level_costs_the_exp_still_needed_and_the_target_stops_at_the_players_level()
		{
			var settings = ServerSettingManager.Instance;
			var player = MainGameController.RunningGame.playerInfo;
			// The settings and player the host tests share get back what this test changes.
			var levels = new System.Collections.Generic.Dictionary<int, PetLevelExpData>(settings.dict_AllPetLevelExpinfo);
			var extras = new System.Collections.Generic.Dictionary<Rarity, int[]>(ServerSetingDefaultValue.PetQualityExtraValueMapping);
			settings.PetStarDataDict.TryGetValue(1, out PetStarData star);
			var (limit, playerLevel, coins) = (settings.pet_level_limit, player.Level, player.CoinsAmount);
			try
			{
				settings.pet_level_limit = 50;
				settings.dict_AllPetLevelExpinfo.Clear();
				int[] accumulated = { 0, 100, 250, 450, 700 };
				for (int level = 1; level <= accumulated.Length; level++)
					settings.dict_AllPetLevelExpinfo[level] = new PetLevelExpData(level, 0, accumulated[level - 1]);
				settings.PetStarDataDict[1] = new PetStarData(1, 0, 0, 0f);
				ServerSetingDefaultValue.PetQualityExtraValueMapping[Rarity.N] = new int[0];
				player.Level = 4;
				player.CoinsAmount = 300;
				var pet = new PetSerializedData_v2 { EXP = 130, starData = new PetStarData(1, 0, 0, 0f), QualityData = new PetQualityData(0, 0f) };
				pet.currentLv = 2;

				var page = new GameObject("LevelUp").AddComponent<LevelUpPageController_v2>();
				// The popup's prefab gives the pet icon and the recovery bar widgets.
				Field<PetIconController_v2>(page, "targetPet").gameObject.AddComponent<UIWidget>();
				Field<LevelUpAbilityBar>(page, "RHPBar").gameObject.AddComponent<UIWidget>();
				page.setUpTargetPetInfo(pet);
				var add = Field<UISprite>(page, "btn_add");
				var cost = Field<UILabel>(page, "lb_cost");
				var confirm = Field<UISprite>(page, "btn_confirm");
				Assert.Equal(Color.grey, confirm.color);

				// Level 3 needs 250 exp in all: 120 coins for a pet holding 130.
				page.targetLevelBtnClicked(add);
				Assert.Equal("[" + EColor.WHITE + "]120[-]", cost.text);
				Assert.Equal(Color.white, confirm.color);

				// Level 4 costs 320, more than the player's 300 coins; level 5 is above the player's level.
				page.targetLevelBtnClicked(add);
				page.targetLevelBtnClicked(add);
				Assert.Equal("[" + EColor.RED + "]320[-]", cost.text);
				Assert.Equal(Color.grey, confirm.color);
				Object.Destroy(page.gameObject);
			}
			finally
			{
				settings.dict_AllPetLevelExpinfo.Clear();
				foreach (var pair in levels) settings.dict_AllPetLevelExpinfo[pair.Key] = pair.Value;
				ServerSetingDefaultValue.PetQualityExtraValueMapping.Clear();
				foreach (var pair in extras) ServerSetingDefaultValue.PetQualityExtraValueMapping[pair.Key] = pair.Value;
				settings.pet_level_limit = limit;
				if (star != null) settings.PetStarDataDict[1] = star;
				player.Level = playerLevel;
				player.CoinsAmount = coins;
			}
		}
	}
}

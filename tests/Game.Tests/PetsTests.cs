using System.Linq;
using Xunit;

// Pets, gods, glyphs, items and spirit recycle, each from the main page as the player reaches it.
[Collection("Host")]
public class PetsTests : System.IDisposable
{
	readonly HostFixture host;

	public PetsTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void The_bag_lists_the_items_uses_a_potion_and_five_chests_at_once()
	{
		host.MainPage();
		Host.Run("wait 3");
		Host.Run("call MainSceneController OnClick_PageBag");
		HostFixture.WaitFor("label lb_QTY: 7", 5f);
		// Back on the main page and in the bag again: items (AP potions 3, chests 7, rune dust 300,
		// rune shards 4) and materials (crystals 12, god essence 5), from init_game.
		Host.Run("call MainSceneController OnClick_PageMain");
		Host.Run("wait 2");
		Host.Run("call MainSceneController OnClick_PageBag");
		string bag = HostFixture.WaitFor("label lb_QTY: 7", 5f);
		Assert.Contains("label lb_QTY: 3\nlabel lb_QTY: 7\nlabel lb_QTY: 300\nlabel lb_QTY: 4\nlabel lb_QTY: 12\nlabel lb_QTY: 5\n", bag);

		// A potion is used one at a time, after the game's confirm dialog (its cost held: not red).
		Host.Run("call ItemIcon(Clone)#1 iconClicked");
		string confirm = HostFixture.WaitFor("UIAlert-Button-Confirm", 3f);
		Assert.Contains("label titleLabel: itemUse", confirm);
		Assert.Contains("label costLabel: [4E3D33]1[-]", confirm);
		Host.Run("click UIAlert-Button-Confirm");
		Assert.Contains("label lb_QTY: 2\nlabel lb_QTY: 7\n", HostFixture.WaitFor("label lb_QTY: 2", 5f));
		var potion = HostFixture.LastSent("/api/user/use_item");
		Assert.Equal("9001002", potion.Parameters["itemID"]);
		Assert.Equal("1", potion.Parameters["amount"]);

		// A chest opens the count popup; its larger button uses the limit (5 of the 7 held).
		Host.Run("call ItemIcon(Clone)#2 iconClicked");
		Assert.Contains("button useLimitButton", HostFixture.WaitFor("button useLimitButton", 3f));
		Host.Run("call MultiItemUsePopup OnClick_ItemUse useLimitButton");
		string opened = HostFixture.WaitFor("label CommonAmountLabel: 20", 5f);

		var use = HostFixture.LastSent("/api/user/use_item");
		Assert.NotNull(use);
		Assert.Equal("7001001", use.Parameters["itemID"]);
		Assert.Equal("5", use.Parameters["amount"]);
		// The answer's rewards (20 gems, 2 crystals, a raid ticket: a new kind) and the counts it
		// leaves (2 chests, 1 ticket, 14 crystals).
		Assert.Contains("label CommonAmountLabel: 20\nlabel CommonAmountLabel: 2\nlabel CommonAmountLabel: 1\n", opened);
		Assert.Contains("label lb_QTY: 2\nlabel lb_QTY: 2\nlabel lb_QTY: 300\nlabel lb_QTY: 4\nlabel lb_QTY: 1\nlabel lb_QTY: 14\n", opened);
	}

	[Fact]
	public void Spirit_recycle_shows_the_return_of_the_top_star_pets_and_sends_it()
	{
		host.MainPage();
		Host.Run("wait 3");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 2");
		Host.Run("call pageTeam OnClick_SpiritShop");
		// The pets at the top star with spirit left: 40 spirit of an SR (15 points each), 12 of an R (10).
		string list = HostFixture.WaitFor("label shopprice: 10", 5f);
		Assert.Contains("label shopfragmentAmount: 40\nlabel shopprice: 15\nlabel shopfragmentAmount: 12\nlabel shopprice: 10\n", list);

		Host.Run("call petListLayer ShowExchangePopUp");
		string popup = HostFixture.WaitFor("label totalLabel:", 3f);
		Assert.Contains("label totalLabel: 720", popup);
		Host.Run("call SpiritRecycleResultPopup ExchangeConfirm");
		string after = HostFixture.WaitFor("label pointLabel: 870", 5f);

		var recycle = HostFixture.LastSent("/api/pet/recycle_pet_spirit");
		Assert.NotNull(recycle);
		Assert.Equal("720", recycle.Parameters["target_pet_spirit_point"]);
		// The answer leaves the pets no spirit (the list empties) and the player 870 points.
		Assert.Contains("label pointLabel: 870", after);
		Assert.DoesNotContain("shopfragmentAmount", after);
	}

	[Fact]
	public void The_pet_list_sorts_by_level_and_filters_by_element()
	{
		// The player's three pets, oldest first (the default sort, by creation time), each in use in team 1.
		string list = OpenListOfFirstPets("label lb_level: 8");
		Assert.Contains("label lb_level: 12\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\nlabel lb_level: 5\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\nlabel lb_level: 8\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\n", list);

		Host.Run("call sortFilter clicked");
		Host.Run("wait 1");
		Host.Run("call sortingFilterController sortButtonClicked sortLevel");
		Host.Run("call sortFilterPrefab OnClose");
		Host.Run("wait 1");
		Assert.Contains("label lb_level: 12\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\nlabel lb_level: 8\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\nlabel lb_level: 5\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\n", HostFixture.WaitFor("label lb_text: level", 3f));

		// Fire and water only: the leaf sprite (wind) goes.
		Host.Run("call sortFilter clicked");
		Host.Run("wait 1");
		Host.Run("call filter_fire OnClick_Toggle");
		Host.Run("call filter_water OnClick_Toggle");
		Host.Run("call sortFilterPrefab OnClose");
		Host.Run("wait 1");
		string filtered = Host.Show();
		Assert.Contains("label lb_level: 12\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\nlabel lb_level: 5\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\n", filtered);
		Assert.DoesNotContain("label lb_level: 8", filtered);
		// The list the next tests open is in its first order again.
		UnityEngine.PlayerPrefs.DeleteKey("PetBackSort");
	}

	// The pet list of the pets init_game gives (the summon tests' pets leave: the list shows one pet
	// per kind), opened from the main page.
	string OpenListOfFirstPets(string shown)
	{
		var pets = MainGameController.RunningGame.playerInfo.PetList;
		foreach (string serial in pets.Keys.Where(serial => serial != "1" && serial != "2" && serial != "3").ToList())
			pets.Remove(serial);
		host.MainPage();
		Host.Run("wait 3");
		return OpenList(shown);
	}

	static string OpenList(string shown)
	{
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 2");
		Host.Run("call pageTeam OnClick_Summon");
		return HostFixture.WaitFor(shown, 5f);
	}

	// The pet list's levels, in its order.
	static string[] Levels(string screen)
	{
		return screen.Split('\n').Where(line => line.StartsWith("label lb_level:")).ToArray();
	}

	[Fact]
	public void The_pet_list_opened_again_after_a_summon_lists_the_new_pet_which_opens_its_detail()
	{
		Assert.Equal(3, Levels(OpenListOfFirstPets("label title: summonedPet")).Length);

		// The free draw gives pet 4, which the player doesn't own.
		Host.Run("call MainSceneController OnClick_PageSummon");
		HostFixture.WaitFor("label m_CostLabel: x270", 10f);
		Host.Run("call pageSummon OnBtnSingleDrawClicked");
		HostFixture.WaitFor("button tapObject", 20f);
		Host.Run("call SummonResultController(Clone) OnTap");
		HostFixture.WaitFor("button confirmBtn", 10f);
		Host.Run("call SummonResultController(Clone) OnConfirm");
		Host.Run("wait 3");

		// The list again (its menu background downloaded, as the first time): the new pet, the
		// newest, at level 1 after the three, under the list's title, the team page's buttons gone.
		string list = OpenList("label title: summonedPet");
		Assert.Contains("label title: summonedPet", list);
		Assert.Equal("label lb_level: 1", Levels(list).Last());
		Assert.Equal(4, Levels(list).Length);
		Assert.DoesNotContain("button _teamBtn", list);
		// Its icon (the login downloaded one for each pet a player can own) opens its detail.
		Host.Run("call PetIcon(Clone)#4 iconClicked");
		const string detail = "label title: pet_name_4\n(.*\n)*label levelCur: 1\nlabel levelMax: 12\n";
		Assert.Matches(detail, HostFixture.WaitForMatch(detail, 5f));
		Host.Run("call MainSceneController OnClick_PageMain");
		Host.Run("wait 2");
	}

	[Fact]
	public void A_pet_in_the_list_opens_its_detail_with_the_stats_its_level_gives()
	{
		host.MainPage();
		Host.Run("wait 3");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 2");
		Host.Run("call pageTeam OnClick_Summon");
		HostFixture.WaitFor("label lb_level: 12", 5f);
		// The flame fox (its icon the login downloaded): level 12 of the settings' curve.
		Host.Run("call PetIcon(Clone)#1 iconClicked");
		string detail = HostFixture.WaitFor("label title: Flame fox", 5f);
		Assert.Contains("label title: Flame fox", detail);
		Assert.Contains("label levelCur: 12\nlabel levelMax: 12\n", detail);
		// Quality 1 (+5%, the SR's extra 90 shared by its clan 1:1:1) and star 6 (+50%).
		Assert.Contains("label atk: 640\nlabel hp: 3013\nlabel rhp: 342\n", detail);
	}

	[Fact]
	public void Level_up_shows_the_gain_and_cost_of_the_picked_level_and_sends_it()
	{
		ResetPets();
		host.MainPage();
		Host.Run("wait 3");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 2");
		Host.Run("call pageTeam OnClick_Summon");
		HostFixture.WaitFor("label lb_level: 12", 5f);
		// The tide turtle: level 5, 1050 exp; the player's 12,500 coins.
		Host.Run("call PetIcon(Clone)#2 iconClicked");
		HostFixture.WaitFor("label title: Tide turtle", 5f);
		Host.Run("call prefabPetDetail(Clone) OnClick_Right");
		Assert.Contains("label lb_cost: [FFFFFF]0[-]\nlabel lb_level: [FFFFFF]5[-]/12\n", HostFixture.WaitFor("label cointLabel: 12500", 3f));
		// Two levels up: level 7 needs 2100 exp in all, 1050 coins, and gives the stats of level 7.
		Host.Run("call PetLevelUpPopup targetLevelBtnClicked btn_add");
		Host.Run("call PetLevelUpPopup targetLevelBtnClicked btn_add");
		string picked = Host.Show();
		Assert.Contains("label lb_current_ability: 337\nlabel lb_addition_ability: +37\nlabel lb_current_ability: 2700\nlabel lb_addition_ability: +300\n", picked);
		Assert.Contains("label lb_cost: [FFFFFF]1050[-]\nlabel lb_level: [FACC2E]7[-]/12\nlabel lb_AddLevel: +2\n", picked);

		Host.Run("call PetLevelUpPopup btnConfirmClicked");
		string after = HostFixture.WaitFor("label levelCur: 7", 5f);
		var sent = HostFixture.LastSent("/api/pet/pet_level_up");
		Assert.NotNull(sent);
		Assert.Equal("2", sent.Parameters["pet_serial_id"]);
		Assert.Equal("7", sent.Parameters["target_level"]);
		Assert.Equal("1050", sent.Parameters["coins_used"]);
		Assert.Equal("1050", sent.Parameters["exp_add"]);
		Assert.Equal("2100", sent.Parameters["total_exp"]);
		// The answer's pet (level 7) on the detail, the coins it leaves on the top bar.
		Assert.Contains("label levelCur: 7\n", after);
		Assert.Contains("label atk: 337\nlabel hp: 2700\nlabel rhp: 270\n", after);
		Assert.Contains("label coins: 11,450", after);
		ResetPets();
	}

	// The player's pets list, opened from the main page's team menu.
	static void OpenPetList()
	{
		Host.Run("wait 3");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 2");
		Host.Run("call pageTeam OnClick_Summon");
		HostFixture.WaitFor("label lb_level: 12", 5f);
	}

	// The player's pets as init_game gives them (a new init_game keeps the pets the player holds,
	// with what other tests made of them).
	static void ResetPets()
	{
		string file = System.IO.Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "api", "user", "init_game.json");
		var pets = MainGameController.RunningGame.playerInfo.PetList;
		foreach (SimpleJSON.JSONNode pet in SimpleJSON.JSON.Parse(System.IO.File.ReadAllText(file))["response"]["pet_list_v2"].AsArray)
			if (pets.ContainsKey(pet["pet_serial_id"].Value)) pets[pet["pet_serial_id"].Value].setupData(pet);
	}

	static int Count(string path)
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Count(r => r.Path == path);
		}
	}

	[Fact]
	public void Quality_up_asks_the_pets_level_then_shows_the_materials_and_cost_and_sends_it()
	{
		// The tide turtle (level 5) is below quality 1's level 10: the code's own toast, nothing sent.
		ResetPets();
		host.MainPage();
		OpenPetList();
		Host.Run("call PetIcon(Clone)#2 iconClicked");
		HostFixture.WaitFor("label title: Tide turtle", 5f);
		Host.Run("call prefabPetDetail(Clone) OnClick_Middle");
		string popup = HostFixture.WaitFor("label lb_AfterQuality: quality1", 3f);
		// Level 10 and 1000 coins; 3 crystals and 2 god essences, the bag holding enough.
		Assert.Contains("label lb_cost: 1000\nlabel lb_petLevel: [EB1310]Lv.10[-]\n", popup);
		Assert.Matches("label lb_owmQty: \\[AEFF00FF\\]1[0-9]\\[-\\]/3\n", popup);
		Assert.Matches("label lb_owmQty: \\[AEFF00FF\\][3-5]\\[-\\]/2\n", popup);
		int sent = Count("/api/pet/pet_quality_up");
		Host.Run("call PetQualityPopup btn_confirmClicked");
		Assert.Contains("label TextLabel: [ff0000]levelNotEnough[-]", HostFixture.WaitFor("levelNotEnough", 2f));
		Assert.Equal(sent, Count("/api/pet/pet_quality_up"));

		// Up to level 10 (3450 coins), then the quality.
		Host.Run("call PetQualityPopup OnClose");
		Host.Run("wait 1");
		Host.Run("call prefabPetDetail(Clone) OnClick_Right");
		HostFixture.WaitFor("label cointLabel: 12500", 3f);
		for (int i = 0; i < 5; i++)
			Host.Run("call PetLevelUpPopup targetLevelBtnClicked btn_add");
		Host.Run("call PetLevelUpPopup btnConfirmClicked");
		HostFixture.WaitFor("label levelCur: 10", 5f);
		Host.Run("call PetLevelUpPopup OnClose");
		Host.Run("wait 1");
		Host.Run("call prefabPetDetail(Clone) OnClick_Middle");
		Assert.Contains("label lb_petLevel: [4DBF31]Lv.10[-]", HostFixture.WaitFor("[4DBF31]Lv.10", 3f));
		Host.Run("call PetQualityPopup btn_confirmClicked");
		string after = HostFixture.WaitFor("label TitleLabel: qualityUpSuccess", 5f);
		var request = HostFixture.LastSent("/api/pet/pet_quality_up");
		Assert.Equal("2", request.Parameters["target_pet"]);
		Assert.Equal("0", request.Parameters["quality"]);
		// The answer's pet at quality 1 (+5%, the R's extra 45) against its stats before.
		Assert.Contains("label beforeAttackLabel: 394\nlabel beforeHpLabel: 3150\nlabel beforeRecoverLabel: 315\n", after);
		Assert.Contains("label attackLabel: [F3D140]430[-][B0FF00](+36)[-]\nlabel hpLabel: [F3D140]3278[-][B0FF00](+128)[-]\n", after);
		Assert.Contains("label atk: 430\nlabel hp: 3278\nlabel rhp: 348\n", after);
		Assert.Contains("label coins: 8,050", after);
		ResetPets();
	}

	[Fact]
	public void Glyphs_of_a_pet_come_off_go_on_level_up_and_sell()
	{
		// The pets init_game gives (a summoned fox would come first).
		var pets = MainGameController.RunningGame.playerInfo.PetList;
		foreach (string serial in pets.Keys.Where(serial => serial != "1" && serial != "2" && serial != "3").ToList())
			pets.Remove(serial);
		host.MainPage();
		OpenPetList();
		// The flame fox wears a circle glyph (level 3: attack 20 + 3 x 5).
		Host.Run("call PetIcon(Clone)#1 iconClicked");
		HostFixture.WaitFor("label title: Flame fox", 5f);
		Host.Run("call prefabPetDetail(Clone) OnClick_Glyph");
		string popup = HostFixture.WaitFor("label TitleLabel: Glyph_PVE_Title", 3f);
		Assert.Contains("label atkLabel: +35\n", popup);
		Assert.Contains("label nameLabel: Circle of might\nlabel effectLabel: attack +35\n", popup);

		// Taken off for the disarm item (one rune shard).
		Host.Run("call glyphDetail OnClickUnequip");
		Assert.Contains("label atkLabel: +0\n", HostFixture.WaitFor("label atkLabel: +0", 3f));
		var off = HostFixture.LastSent("/api/glyph/equip_glyph");
		Assert.Equal("5001", off.Parameters["glyph_id"]);
		Assert.Equal("0", off.Parameters["is_equiped"]);
		Assert.Equal("1", off.Parameters["slot_id"]);
		Assert.Equal("{\"asset_type\":\"5\",\"asset_id\":\"6001002\",\"value\":\"1\"}", off.Parameters["cost"]);

		// The two-star glyph first in the list (star order): attack 20 + 5 + 5 x 10, on for free.
		Host.Run("call GlyphIcon(Clone)#1 OnClick");
		Assert.Contains("label compareEffectLabel: attack +75", Host.Show());
		Host.Run("call glyphDetail OnClickEquip");
		Assert.Contains("label effectLabel: attack +75", HostFixture.WaitFor("label atkLabel: +75", 3f));
		var on = HostFixture.LastSent("/api/glyph/equip_glyph");
		Assert.Equal("5002", on.Parameters["glyph_id"]);
		Assert.Equal("1", on.Parameters["is_equiped"]);
		Assert.Equal("", on.Parameters["cost"]);

		// Level 1 to 2 costs 40 rune dust of the 300 held (and 3 shards: the disarm took one); the
		// answer's glyph gives attack 80.
		Host.Run("call glyphDetail OnClickLevelUp");
		Assert.Contains("label pointLabel1: 300\nlabel pointLabel2: 3\nlabel levelLabel: 1\nlabel levelLabel: 2\nlabel costLabel1: 40\n", HostFixture.WaitFor("GlyphLevelUp_Title", 3f));
		Host.Run("call GlyphLevelUpPopup LevelUpClicked");
		string raised = HostFixture.WaitFor("label atkLabel: +80", 3f);
		var levelUp = HostFixture.LastSent("/api/glyph/level_up_glyph");
		Assert.Equal("5002", levelUp.Parameters["glyph_id"]);
		Assert.Equal("2", levelUp.Parameters["target_level"]);
		Assert.Equal("[{\"asset_type\":\"5\",\"asset_id\":\"6001001\",\"value\":\"40\"}]", levelUp.Parameters["cost"]);
		Assert.Contains("label pointLabel1: 260\n", raised);
		Host.Run("call GlyphLevelUpPopup OnClose");
		Host.Run("wait 1");
		// A mistake: a star up before level 10, the code's own note.
		Host.Run("call glyphDetail OnClickStarUp");
		Assert.Contains("label maxLabel: GlyphStarUp_NotEnough", HostFixture.WaitFor("GlyphStarUp_Title", 3f));
		Host.Run("call GlyphLevelUpPopup OnClose");
		Host.Run("wait 1");

		// Selling: with nothing picked the sell button stays grey and asks nothing.
		Host.Run("call GlyphMainPagePopup OpenSellPage");
		Assert.Contains("label sellCountLabel: 0 / 10", HostFixture.WaitFor("sellCountLabel", 3f));
		Host.Run("click confirmSellButton");
		Assert.DoesNotContain("GlyphSell_Title", Host.Show());
		// The two left (levels 3 and 0, one star): 35 and 20 rune dust.
		Host.Run("call GlyphIcon(Clone)#1 OnClick");
		Host.Run("call GlyphIcon(Clone)#2 OnClick");
		Assert.Contains("label sellCountLabel: 2 / 10\nlabel numLabel: 55\n", Host.Show());
		Host.Run("click confirmSellButton");
		HostFixture.WaitFor("label titleLabel: GlyphSell_Title", 3f);
		Host.Run("click UIAlert-Button-Confirm");
		HostFixture.WaitFor("label sellCountLabel: 0", 3f);
		var sell = HostFixture.LastSent("/api/glyph/decompose_glyph");
		Assert.Equal("[\"5001\",\"5003\"]", sell.Parameters["glyph_id"]);
		Assert.Equal("[{\"asset_type\":\"5\",\"asset_id\":\"6001001\",\"value\":\"55\"}]", sell.Parameters["target_reward_list"]);
		// The answer's dust, on the sell page opened again: 260 + 55.
		Host.Run("call GlyphMainPagePopup OpenSellPage");
		Assert.Contains("label pointLabel1: 315\n", HostFixture.WaitFor("label pointLabel1: 315", 3f));
	}

	[Fact]
	public void The_god_list_opens_a_gods_detail_with_its_level_and_stats()
	{
		host.MainPage();
		Host.Run("wait 3");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 2");
		Host.Run("call pageTeam OnClick_God");
		// The player's god (init_game's pet_god_list): level 5 of its star's 20, the star soul its
		// rarity needs for the next star (20, as its detail reads).
		string list = HostFixture.WaitFor("label lb_name: Sun goddess", 5f);
		Assert.Contains("label lb_name: Sun goddess\nlabel lb_starSoul: 0/20\nlabel lb_level: 5\nlabel lb_levelMax: 20\n", list);
		Host.Run("wait 1");  // the list shows before the page ends its opening (its preload layer's lock)
		Host.Run("call GodBanner(Clone)#1 onClicked");
		string detail = HostFixture.WaitFor("label lvCur: 5", 5f);
		// Its stats from the settings' level areas, and the star soul its rarity needs for star 2.
		Assert.Contains("label lvCur: 5\nlabel lvMax: 20\nlabel fragment: 0 / 20\nlabel atk: 400\nlabel hp: 2000\nlabel rhp: 200\n", detail);
	}

	[Fact]
	public void Limit_break_spends_the_pets_spirit_shows_its_stats_and_skills_before_and_after()
	{
		// The pets init_game gives (a summoned pet would join the list).
		ResetPets();
		var pets = MainGameController.RunningGame.playerInfo.PetList;
		foreach (string serial in pets.Keys.Where(serial => serial != "1" && serial != "2" && serial != "3").ToList())
			pets.Remove(serial);
		host.MainPage();
		OpenPetList();
		// The leaf sprite at star 1 holds 15 spirit; its rarity asks 10 and 1000 coins for star 2.
		Host.Run("call PetIcon(Clone)#3 iconClicked");
		Assert.Contains("label fragmentCount: 15/10", HostFixture.WaitFor("label title: Leaf sprite", 5f));
		Host.Run("call prefabPetDetail(Clone) OnClick_StarUp");
		Assert.Contains("label costLabel: [4E3D33]1000[-]", HostFixture.WaitFor("label titleLabel: star_up", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		string stats = HostFixture.WaitFor("label beforeAttackLabel:", 5f);
		var sent = HostFixture.LastSent("/api/pet/pet_star_up");
		Assert.Equal("3", sent.Parameters["pet_serial_id"]);
		Assert.Equal("1", sent.Parameters["star"]);
		// The answer's pet at star 2 (+10%) against its stats before.
		Assert.Contains("label beforeAttackLabel: 190\nlabel beforeHpLabel: 1265\nlabel beforeRecoverLabel: 238\nlabel attackLabel: [F3D140]209[-][B0FF00](+19)[-]\nlabel hpLabel: [F3D140]1391[-][B0FF00](+126)[-]\n", stats);
		// Then its battle and PvP skills before and after, the spirit left on the detail, the coins on the top bar.
		Host.Run("call PopupPetQualityResultPanel OnClose");
		string skills = HostFixture.WaitFor("label titleLabel: pvpSkill", 3f);
		Assert.Contains("label titleLabel: normalActiveSkill\nlabel nameLabel: Leaf blade\nlabel beforeLevelLabel: 2\nlabel currentLevelLabel: 3\n", skills);
		Assert.Contains("label titleLabel: pvpSkill\nlabel nameLabel: Leaf blade\n", skills);
		Assert.Contains("label atk: 209\nlabel hp: 1391\nlabel rhp: 261\nlabel fragmentCount: 5/20\n", skills);
		Assert.Contains("label coins: 11,500", skills);
		Host.Run("call PetLimitBreakResultPopup OnClose");
		Host.Run("wait 1");

		// A mistake: star 3 asks 20 spirit, the pet holds 5: where its spirit is found, nothing sent.
		int count = Count("/api/pet/pet_star_up");
		Host.Run("call prefabPetDetail(Clone) OnClick_StarUp");
		Assert.Contains("label rewardName: Leaf sprite\nlabel rewardQuantity: 5\n", HostFixture.WaitFor("label rewardName: Leaf sprite", 3f));
		Assert.Equal(count, Count("/api/pet/pet_star_up"));
		Host.Run("call ItemRedirectPopup OnClose");
		Host.Run("wait 1");
		ResetPets();
	}
}

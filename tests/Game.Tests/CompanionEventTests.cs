using System.Linq;
using Xunit;

// The companion play room and the events' screens behind it: the subspace's boosted pets, exchange
// and guide.
[Collection("Host")]
public class CompanionEventTests : System.IDisposable
{
	readonly HostFixture host;

	public CompanionEventTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void Subspace_guide_pages_boosted_pets_and_an_exchange_roll_from_the_gacha_setting()
	{
		host.MainPage();
		lock (GameServerStandIn.Requests)  // the sign-in asks the event's gacha setting after its settings
			Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/subspace/subspace_gacha_setting" && r.Parameters["event_id"] == "7");
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_Subspace");
		string page = HostFixture.WaitFor("label title: SubspaceTitle\n", 10f);
		if (page.Contains("label TitleLabel: SubspaceInfoTitle")) Host.Run("call SubspaceGuidePopup OnClose");  // the first visit's guide
		Host.Run("wait 1");

		// The guide's two pages (the downloaded art): a dot each, paged by its buttons.
		Host.Run("call SubspaceMainPage(Clone) OnClickInfoBtn");
		Assert.Contains("button btnPrev (disabled)\nlabel labelNext: battle_guide_next\nbutton btnNext\n", HostFixture.WaitFor("label TitleLabel: SubspaceInfoTitle", 3f));
		Host.Run("call SubspaceGuidePopup OnClick_Next");
		Assert.Contains("button btnPrev\nlabel labelNext: battle_guide_next\nbutton btnNext (disabled)\n", Host.Show());
		Host.Run("call SubspaceGuidePopup OnClose");
		Host.Run("wait 1");

		// A boosted pet's icon: a bar a pet, its attack and token bonus at 1, 3 and 5 stars.
		Host.Run("call PetIconPrefab(Clone) iconClicked");
		string boosted = HostFixture.WaitFor("label TitleLabel: SubspaceBoostedPetTitle", 3f);
		Assert.Contains("label attackUpLabel0: +5%\nlabel tokenUpLabel0: ---\nlabel attackUpLabel1: +10%\nlabel tokenUpLabel1: ---\nlabel attackUpLabel2: +20%\n", boosted);
		Assert.Contains("label attackUpLabel2: ---\nlabel tokenUpLabel2: +30%\n", boosted);
		Host.Run("call SubspaceBoostedPetPopup OnClose");
		Host.Run("wait 1");

		// The exchange: 12 tokens, the pool's stock left (a coin drawn of 5), a draw for one token.
		int mark = HostFixture.Mark();
		Host.Run("call SubspaceMainPage(Clone) OnClickExchangeBtn");
		string exchange = HostFixture.WaitFor("label title: SubspaceExchageTitle", 5f);
		Assert.Contains("label tokenQtyLabel: 12\n", exchange);
		Assert.Contains("label remainQtyLabel: 1[FDD152FF]/1[-]\nlabel remainQtyLabel: 4[FDD152FF]/5[-]\nlabel CommonAmountLabel: 1\nlabel remainQtyLabel: 6[FDD152FF]/6[-]\n", exchange);
		Host.Run("call SubspaceExchangePage(Clone) OnClickRollOneBtn");
		Assert.Contains("label costLabel: [4E3D33]1[-]", HostFixture.WaitFor("label titleLabel: popup_summon_confirm", 3f));
		Host.Run("click UIAlert-Button-Confirm");
		HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 5f);
		var roll = HostFixture.Sent(mark, "/api/subspace/subspace_draw_gachapon").Single();
		Assert.Equal(new[] { "once", "7", "1", "{\"asset_id\":\"804\",\"asset_type\":5,\"value\":1}" }, new[] { "type", "id", "step_id", "cost" }.Select(p => roll.Parameters[p]));
		Host.Run("call GachaBoxPopup OnClose");
		Host.Run("wait 1");
		// The answer's record and tokens: a key drawn of 6.
		string after = Host.Show();
		Assert.Contains("label tokenQtyLabel: 11\n", after);
		Assert.Contains("label remainQtyLabel: 5[FDD152FF]/6[-]\n", after);
		// Its shop, for the token.
		Host.Run("call SubspaceExchangePage(Clone) OnClickShopBtn");
		Assert.Contains("label packageTitle: EventPackageShop", HostFixture.WaitFor("label TitleLabel: shop", 3f));
		Host.Run("call SubspaceShopPopup OnClose");
		Host.Run("wait 1");
	}

	[Fact]
	public void Tap_event_guide_pages_intimacy_levels_with_an_upgrade_and_the_shops_packages_with_a_purchase()
	{
		host.MainPage();
		HostFixture.WaitFor("label timeLeftLabel:", 20f);
		Host.Run("click eventbutton(Clone)");
		string page = HostFixture.WaitFor("label pleasureExpLabel:", 10f);
		if (page.Contains("label TitleLabel: EventDescriptionTitle")) Host.Run("call EventGuidePopup OnClose");  // the first visit's guide
		Host.Run("wait 1");
		// The guide's two pages (the downloaded art).
		Host.Run("call EventMainPage(Clone) OnClickInfoButton");
		Assert.Contains("button btnPrev (disabled)\nlabel labelNext: battle_guide_next\nbutton btnNext\n", HostFixture.WaitFor("label TitleLabel: EventDescriptionTitle", 3f));
		Host.Run("call EventGuidePopup OnClick_Next");
		Assert.Contains("button btnPrev\nlabel labelNext: battle_guide_next\nbutton btnNext (disabled)\n", Host.Show());
		Host.Run("call EventGuidePopup OnClose");
		Host.Run("wait 1");

		// The shop: its gem package's cell and its money package's row; the gem package bought.
		int mark = HostFixture.Mark();
		Host.Run("call EventMainPage(Clone) OnClickShopButton");
		string shop = HostFixture.WaitFor("label TitleLabel: shop", 3f);
		Assert.Contains("label packageNameLabel: Heart chest\nlabel priceLabel: 50\nlabel limitLabel: Limit: 0/2\n", shop);
		Assert.Contains("label CommonAmountLabel: 100\nlabel vipExpLabel:  +50\nlabel buyLimitLabel: purchaseLimitLeft\nlabel priceLabel: 4.99\nbutton purchaseButton\n", shop);
		Host.Run("call EventShopCell(Clone) OnCellClick");
		Host.Run("wait 1");
		Host.Run("call MultiPurchasePopup OnBtnConfirmClicked");
		HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 5f);
		Assert.Equal(new[] { "411", "1" }, new[] { "id", "amount" }.Select(p => HostFixture.Sent(mark, "/api/store/purchase_package").Single().Parameters[p]));
		Host.Run("call MailClaimAllPopup OnClose");
		Host.Run("wait 1");
		// Both lists again from the answer's record: the money package's row too.
		string bought = Host.Show();
		Assert.Contains("label gemQtyLabel: 290\n", bought);
		Assert.Contains("label limitLabel: Limit: 1/2\n", bought);
		Assert.Contains("label priceLabel: 4.99\nbutton purchaseButton\n", bought);
		Host.Run("call EventShopPopup OnClose");
		Host.Run("wait 1");
		MainGameController.RunningGame.packageNormal.Remove("411");

		// The intimacy levels below the last: the next (2) with its upgrade for tier 1's 100 gems, 1 done.
		Host.Run("call EventMainPage(Clone) OnClickCharacterIcon");
		string levels = HostFixture.WaitFor("label TitleLabel: intimacytitle", 3f);
		Assert.Contains("label levelLabel: IntimacyLevel2\nlabel xpLabel: +8\nlabel energyLabel: -3\nbutton upgradeButton\nlabel needGiftLabel: 100\nlabel levelLabel: IntimacyLevel1\nlabel xpLabel: +5\nlabel energyLabel: -4\nlabel TitleLabel", levels);
		Host.Run("call IntimacyLevelBar(Clone) OnClickUpgradeButton");
		Assert.Contains("label tapPowerLabel: +8", HostFixture.WaitFor("label tapPowerLabel: +8", 5f));
		var upgrade = HostFixture.Sent(mark, "/api/user/upgrade_booster").Single();
		Assert.Equal(new[] { "41", "2", "[{\"asset_id\":\"0\",\"asset_type\":1,\"value\":100}]" }, new[] { "eventId", "level", "cost" }.Select(p => upgrade.Parameters[p]));
		Host.Run("wait 3");  // the new pose plays
		MainGameController.GetUserEventData();  // the player's event data as the server keeps it
		Host.Run("wait 1");
	}

	[Fact]
	public void Subspace_story_map_shows_a_difficultys_stages_and_enters_one()
	{
		host.MainPage();
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("call pageMain OnClick_Subspace");
		string page = HostFixture.WaitFor("label title: SubspaceTitle\n", 10f);
		if (page.Contains("label TitleLabel: SubspaceInfoTitle")) Host.Run("call SubspaceGuidePopup OnClose");  // the first visit's guide
		Host.Run("wait 1");
		// The story banner: the normal map (hard waits for the normal boss), its one stage open.
		Host.Run("call SubspaceMainPage(Clone) OnClickStoryBtn");
		string map = HostFixture.WaitFor("label title: SubspaceStageTitle", 5f);
		Assert.Contains("button baseIcon\nlabel stageLabel: 1\nbutton normalBtn (disabled)\nbutton hardBtn\nbutton infernoBtn\n", map);
		Host.Run("call SubspaceStoryMapPage(Clone) OnClickHardBtn");
		Assert.Contains("SubspaceHardIsLock", HostFixture.WaitFor("SubspaceHardIsLock", 3f));
		// Its stage's icon (the battle's boss) opens the battle, which goes on to the helpers.
		Host.Run("call PetIconPrefab(Clone) iconClicked");
		string stage = HostFixture.WaitFor("label nameLabel: battle_92011", 3f);
		Assert.Contains("label modeLabel: NORMAL\n", stage);
		Host.Run("call StageDetailPopup BattleButtonClick");
		Assert.Contains("label lb_petName: Helper Aki", HostFixture.WaitFor("label title: chooseAlly", 10f));
		Assert.Empty(HostFixture.Sent(mark, "/api/battle/unlock_battle"));  // a stage needs no unlock
	}

	// The subspace's stage battle (its start and end the subspace's, the start's answer encrypted)
	// played on auto to its result; then, the pool's main reward drawn (the state file
	// subspace_main_drawn.json, read by the next sign-in), the exchange moves to its next pool and
	// claims step 1's reward, which before the move was not claimable and sent nothing.
	[Fact]
	public void Subspace_stage_battle_plays_to_its_result_and_the_exchange_moves_to_its_next_pool_and_claims_a_step()
	{
		host.MainPage();
		Host.Run("wait 2");
		Host.Run("call pageMain OnClick_Subspace");
		if (HostFixture.WaitFor("label title: SubspaceTitle\n", 10f).Contains("label TitleLabel: SubspaceInfoTitle")) Host.Run("call SubspaceGuidePopup OnClose");
		Host.Run("wait 1");
		Host.Run("call SubspaceMainPage(Clone) OnClickStoryBtn");
		HostFixture.WaitFor("label title: SubspaceStageTitle", 5f);
		Host.Run("call PetIconPrefab(Clone) iconClicked");
		HostFixture.WaitFor("label nameLabel: battle_92011", 3f);
		Host.Run("call StageDetailPopup BattleButtonClick");
		HostFixture.WaitFor("label lb_petName: Helper Aki", 10f);
		Host.Run("call Friend_0 FriendSelected");
		HostFixture.WaitFor("label lb_battle: team_battle", 10f);
		Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
		Assert.Contains("label label: 1449/1449", HostFixture.WaitFor("label turnLabel: 2", 20f));  // the answer's boss
		Host.Run("wait 2");
		var start = SimpleJSON.JSON.Parse(ThreadSave.GetValue(HostFixture.LastSent("/api/subspace/subspace_boss_battle_start").Parameters["e"]));
		Assert.Equal(("92011", "7"), (start["battle_id"].Value, start["event_id"].Value));
		Host.Run("call GameSystem OnClick_AutoBattle");
		string result = HostFixture.WaitFor("label CommonAmountLabel: 1\nlabel StageNameLabel: battle_92011", 60f);  // its rewards come in
		Assert.Contains("label CommonAmountLabel: 50\nlabel CommonAmountLabel: 1\nlabel StageNameLabel: battle_92011\nlabel StageNumberLabel: S-1\n", result);
		Assert.NotNull(HostFixture.LastSent("/api/subspace/subspace_boss_battle_end"));
		Host.Run("wait 3");
		Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
		HostFixture.WaitFor("label title: SubspaceStageTitle", 30f);

		var state = Newtonsoft.Json.Linq.JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "GameServer", "data", "state", "subspace_main_drawn.json")));
		lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Merge(state["kept"]);
		(SubspaceGachaSetting, UserSubspaceGachaRecord) before = (SubspaceManager.Instance.gachaSetting, SubspaceManager.Instance.userGachaRecord);
		try
		{
			host.Relogin("1_en");
			Host.Run("wait 2");
			Host.Run("call pageMain OnClick_Subspace");
			HostFixture.WaitFor("label title: SubspaceTitle\n", 10f);
			Host.Run("call SubspaceMainPage(Clone) OnClickExchangeBtn");
			Assert.Contains("label CommonAmountLabel: 300\nlabel remainQtyLabel: 0[FDD152FF]/1[-]\n", HostFixture.WaitFor("label title: SubspaceExchageTitle", 5f));
			int mark = HostFixture.Mark();
			Host.Run("call RewardIconPrefab(Clone) iconClicked");  // step 1's reward, not claimable yet
			Host.Run("call SubspaceExchangePage(Clone) OnClickResetBtn");
			HostFixture.WaitFor("label messageLabel: SubspaceNextPoolConfirm", 3f);
			Host.Run("click UIAlert-Button-Confirm");
			string next = HostFixture.WaitFor("label CommonAmountLabel: 500", 5f);
			Assert.Contains("label CommonAmountLabel: 500\nlabel remainQtyLabel: 1[FDD152FF]/1[-]\nlabel remainQtyLabel: 4[FDD152FF]/4[-]\n", next);
			Assert.Contains("button resetButton (disabled)", next);
			Assert.Equal(("7", "1"), (HostFixture.LastSent("/api/subspace/subspace_next_gachapon_step").Parameters["id"], HostFixture.LastSent("/api/subspace/subspace_next_gachapon_step").Parameters["step_id"]));
			Assert.Empty(HostFixture.Sent(mark, "/api/subspace/subspace_claim_gachapon_step_reward"));
			Host.Run("call RewardIconPrefab(Clone) iconClicked");
			Assert.Contains("label CommonAmountLabel: 50\nlabel m_LabClose: close", HostFixture.WaitFor("label CommonAmountLabel: 50\nlabel m_LabClose: close", 5f));  // the step's reward
			Assert.Contains("label gems: 390", Host.Show());
			Assert.Equal("1", HostFixture.Sent(mark, "/api/subspace/subspace_claim_gachapon_step_reward").Single().Parameters["step_id"]);
			Host.Run("call GachaBoxPopup OnClose");
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Remove("api/subspace/subspace_gacha_setting");
			(SubspaceManager.Instance.gachaSetting, SubspaceManager.Instance.userGachaRecord) = before;
		}
	}

	// A subspace boss's battle (after its unlock) starts at the boss's remaining HP (the start's
	// answer's remain_hp, the boss record's 500 of 1449), is played on auto to the win and sends its log.
	[Fact]
	public void Subspace_boss_battle_starts_at_the_bosss_remaining_hp_and_plays_to_its_result()
	{
		host.MainPage();
		Host.Run("wait 2");
		Host.Run("call pageMain OnClick_Subspace");
		if (HostFixture.WaitFor("label title: SubspaceTitle\n", 10f).Contains("label TitleLabel: SubspaceInfoTitle")) Host.Run("call SubspaceGuidePopup OnClose");
		Host.Run("wait 1");
		Host.Run("call normalBossCell OnClickBossBtn");
		HostFixture.WaitFor("label difficultyLabel: NORMAL", 5f);
		Host.Run("call SubspaceBossPopup OnClickEnterBtn");
		HostFixture.WaitFor("label messageLabel: unlockMsg", 5f);
		Host.Run("click UIAlert-Button-Confirm");
		HostFixture.WaitFor("label lb_petName: Helper Aki", 10f);
		Host.Run("call Friend_0 FriendSelected");
		HostFixture.WaitFor("label lb_battle: team_battle", 10f);
		Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
		HostFixture.WaitFor("label turnLabel: 2", 20f);
		Assert.Equal(500f, UnityEngine.Object.FindObjectOfType<CoreGameSystem>().GetEnemy(0)?.Ability.hp);  // the boss record's HP
		Host.Run("wait 2");
		Host.Run("call GameSystem OnClick_AutoBattle");
		string result = HostFixture.WaitFor("label CommonAmountLabel: 1\nlabel StageNameLabel: battle_91011", 60f);  // its rewards come in
		Assert.Contains("label CommonAmountLabel: 50\nlabel CommonAmountLabel: 1\nlabel StageNameLabel: battle_91011\nlabel StageNumberLabel: S-1\n", result);
		var end = SimpleJSON.JSON.Parse(ThreadSave.GetValue(HostFixture.LastSent("/api/subspace/subspace_boss_battle_end").Parameters["e"]));
		var log = end["action_log"]["log"].AsArray;
		Assert.Equal(("true", "0", "0"), (end["win"].Value, end["enemy_hp"].Value, log[log.Count - 1]["enemy_hp"][0].Value));  // the log's last attack beat it
		Host.Run("wait 3");
		Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
		HostFixture.WaitFor("label title: SubspaceTitle\n", 30f);
	}

	// The play room opens the code's offer of an episode with no criteria (Luna's ep1_2) where it checks.
	static string WithoutOffer(string screen)
	{
		if (!screen.Contains("label messageLabel: companion_animation_unlocked")) return screen;
		Host.Run("click UIAlert-Button-Cancel");
		Host.Run("wait 1");
		return Host.Show();
	}

	[Fact]
	public void Play_room_lists_the_companions_gives_a_gift_and_upgrades_a_skill()
	{
		host.MainPage();
		Newtonsoft.Json.Linq.JToken steps;
		lock (GameServerStandIn.Meta) steps = GameServerStandIn.Meta["tutorial_step"]?.DeepClone();  // the page's visit stores CompanionStart
		int mark = HostFixture.Mark();
		Host.Run("wait 2");  // the main page settles
		Host.Run("click playRoomBtn");
		string room = WithoutOffer(HostFixture.WaitFor("label title: PlayRoom_Title", 5f));
		// Luna owned (level, skill points, her buttons); Rook, whose criteria (none) are met, to unlock.
		Assert.Contains("label nameLB: Luna\nlabel levellLB: 1\nlabel skillPointLB: 2\nbutton vedioBtn\nbutton skillUpBtn\nbutton giftBtn\nbutton trainBtn\nlabel nameLB: Rook\nbutton unlockBtn\n", room);

		// A gift: a row an item of the award settings; the Moon Tea (1 held) given.
		Host.Run("call CompanionBanner(Clone) OnGivingButtonClick");
		string gift = HostFixture.WaitFor("label TitleLabel: SentGiftToLuna", 3f);
		Assert.Contains("label levelLabel: LV1\nlabel expLabel: 45/50\nlabel skillPointLabel: 2\nlabel itemNameLabel: Training Apple\n", gift);
		Assert.Contains("label itemNameLabel: Moon Tea\nlabel itemDesc: loyaltyReward 25\nskillPointReward 1\nlabel quantityLabel: 1\n", gift);
		Host.Run("call CompanionGiftItem(Clone)#2 OnGiveClick");
		Host.Run("wait 1");
		Host.Run("call CompanionGiveMultiItemPopupPage SliderChange");  // what the slider's change runs
		string several = Host.Show();
		Assert.Contains("label itemNumLabel: 01 / 01\n", several);
		Assert.Contains("label AddPointLabel: +1\n", several);
		Host.Run("call CompanionGiveMultiItemPopupPage OnSendGiftClick");
		gift = HostFixture.WaitFor("skillPointReward 1\nlabel quantityLabel: 0\n", 5f);
		Assert.Equal(new[] { "101", "802", "1" }, new[] { "c_id", "item_id", "count" }.Select(p => HostFixture.Sent(mark, "/api/companion/send_companion_gift").Single().Parameters[p]));
		// The answer's record: level 2, 20 of its 100, 3 skill points; no tea left.
		Assert.Contains("label levellLB: 2\nlabel skillPointLB: 3\n", gift);
		Assert.Contains("label levelLabel: LV2\nlabel expLabel: 20/100\nlabel skillPointLabel: 3\n", gift);
		Assert.Contains("skillPointReward 1\nlabel quantityLabel: 0\n", gift);
		Host.Run("call CompanionGiveItemPopup OnClose");
		Host.Run("wait 1");

		// The skills (companion_skill_settings): level 1's cost; the upgrade to level 2.
		Host.Run("call CompanionBanner(Clone) OnSkillButtonClick");
		string skills = HostFixture.WaitFor("label TitleLabel: UpgradeSkillOfLuna", 3f);
		Assert.Contains("label maxSkillDesc: MaxSkillLevel5\nlabel skillPointLabel: 3\nlabel skillNameLabel: 1.Moon ward (Lv.1)\nlabel skillDescriptionLabel: Science clan pets' HP +50\nlabel skillPointLabel: 1\nlabel goldLabel: 500\nbutton levelUpBtn\n", skills);
		Host.Run("call CompanionSkillBar(Clone) OnLevelUpClick");
		skills = WithoutOffer(HostFixture.WaitFor("(Lv.2)", 5f));
		var upgrade = HostFixture.Sent(mark, "/api/companion/companion_level_up_skill").Single();
		Assert.Equal(new[] { "101", "1", "500", "1", "2" }, new[] { "c_id", "skill_id", "gold_cost", "skill_point_cost", "target_level" }.Select(p => upgrade.Parameters[p]));
		Assert.Contains("label skillNameLabel: 1.Moon ward (Lv.2)\nlabel skillDescriptionLabel: Science clan pets' HP +80\nlabel skillPointLabel: 2\nlabel goldLabel: 1K\n", skills);
		Host.Run("wait 2");
		WithoutOffer(Host.Show());
		Host.Run("call CompanionUpgradeSkillPopup OnClose");
		Host.Run("wait 1");
		// The locked tab: none, Luna owned and Rook's criteria met.
		Host.Run("click btnLocked");
		string locked = HostFixture.WaitFor("button btnLocked (disabled)", 3f);
		Assert.Contains("button RightBarBtn\nbutton btnCollected\nbutton btnLocked (disabled)\n", locked);
		// The player's companions and tutorial record as the server keeps them.
		MainGameController.GetUserCompanionList();
		lock (GameServerStandIn.Meta) GameServerStandIn.Meta["tutorial_step"] = steps;
		Host.Run("wait 1");
	}

	// The parameters of the one request to /api/<path> since the mark.
	static string[] Sent(int mark, string path, params string[] keys)
	{
		var sent = Assert.Single(HostFixture.Sent(mark, "/api/" + path));
		return keys.Select(k => sent.Parameters[k]).ToArray();
	}

	// Energy bought for gems: the training room's at 0 energy, the tap event's, the messages' and the
	// wheel's tokens, each shown from its answer; then, with 5 gems, the tokens' purchase refused.
	[Fact]
	public void Energy_purchases_of_training_tap_event_messages_and_wheel_tokens_and_a_refusal_without_gems()
	{
		lock (GameServerStandIn.Meta) GameServerStandIn.Me["companion_training_energy"] = 0;
		try
		{
			host.MainPage();
			int mark = HostFixture.Mark();
			Host.Run("wait 2");
			Host.Run("call pageMain SwitchBossTrainingViewPage");
			Host.Run("wait 2");
			Host.Run("click Companion_101");
			Assert.Contains("button topupBtn\n", HostFixture.WaitFor("label trainingPoint: 0/10", 5f));
			Host.Run("click topupBtn");
			Assert.Contains("label costLabel: [4E3D33]20[-]", HostFixture.WaitFor("label titleLabel: PurchaseTrainPoint", 3f));
			Host.Run("click UIAlert-Button-Confirm");
			string room = HostFixture.WaitFor("label trainingPoint: 5/10", 5f);
			Assert.Contains("label gems: 320\n", room);
			Assert.Contains("button topupBtn (disabled)\n", room);
			Assert.Equal(new[] { "0", "20" }, Sent(mark, "companion/purchase_train_energy", "count", "gem_cost"));

			host.MainPage();
			HostFixture.WaitFor("label timeLeftLabel:", 20f);
			Host.Run("click eventbutton(Clone)");
			if (HostFixture.WaitFor("label pleasureExpLabel:", 10f).Contains("label TitleLabel: EventDescriptionTitle")) Host.Run("call EventGuidePopup OnClose");
			Host.Run("call EventMainPage(Clone) OnClickAddEnergyButton");
			HostFixture.WaitFor("label titleLabel: PurchaseEnergy", 3f);
			Host.Run("click UIAlert-Button-Confirm");
			Assert.Contains("label energyAmountLabel: 15 / 25", HostFixture.WaitFor("label energyAmountLabel: 15 / 25", 5f));
			Assert.Equal(new[] { "41", "[{\"asset_id\":0,\"asset_type\":1,\"value\":20}]" }, Sent(mark, "event/purchase_event_energy", "eventId", "cost"));

			host.MainPage();
			Host.Run("wait 2");
			Host.Run("call pageMain OnClick_WhatSex");
			if (HostFixture.WaitFor("label energyLable: 5/10", 8f).Contains("EventDescriptionTitle")) Host.Run("call EventGuidePopup OnClose");
			Host.Run("call SubThread1_1 OnClick");
			Host.Run("wait 3");
			Host.Run("call WhatSexPage(Clone) OnClickAddEnergyButton");
			HostFixture.WaitFor("label titleLabel: WhatSexPurchaseEnergy", 3f);
			Host.Run("click UIAlert-Button-Confirm");
			Assert.Contains("label energyLable: 10/10", HostFixture.WaitFor("label energyLable: 10/10", 5f));
			Assert.Equal(new[] { "1", "20" }, Sent(mark, "event/what_sex_purchase_energy", "count", "cost"));

			host.MainPage();
			Host.Run("wait 2");
			Host.Run("call pageMain OnClick_WheelPageBtn");
			HostFixture.WaitFor("label chipLabel: 25", 5f);
			Host.Run("call WheelPage(Clone) OnTopupTokenClicked");
			HostFixture.WaitFor("label m_LabelItemName: wheel_chip_title", 3f);
			Host.Run("click m_BtnConfirm");
			Assert.Contains("label gems: 330\n", HostFixture.WaitFor("label chipLabel: 26", 5f));
			Assert.Equal(new[] { "0", "1", "10" }, Sent(mark, "event/purchase_wheel_token", "type", "amount", "cost"));

			// 5 gems: the tokens' price shows red and its confirm is disabled; nothing is sent.
			lock (GameServerStandIn.Meta) GameServerStandIn.Me["gems"] = 5;
			host.MainPage();
			mark = HostFixture.Mark();
			Host.Run("wait 2");
			Host.Run("call pageMain OnClick_WheelPageBtn");
			HostFixture.WaitFor("label chipLabel: 25", 5f);
			Host.Run("call WheelPage(Clone) OnTopupTokenClicked");
			string refused = HostFixture.WaitFor("label m_LabelItemName: wheel_chip_title", 3f);
			Assert.Contains("button m_BtnConfirm (disabled)\n", refused);
			Assert.Contains("label m_LabelPrice: [EB1310]10[-]\n", refused);
			Host.Run("click m_BtnConfirm");
			Host.Run("wait 2");
			Assert.Empty(HostFixture.Sent(mark, "/api/event/purchase_wheel_token"));
			Host.Run("click m_BtnCancel");
		}
		finally
		{
			lock (GameServerStandIn.Meta) GameServerStandIn.Me.RemoveAll();
		}
	}
}

using System.Linq;
using Xunit;

// Screens of pets, gods, glyphs and items that the host builds the parts of: a skill's levels, a
// glyph set's bonuses, the glyphs a level up gives up, an item's tooltip, the PvP tower's pet list.
[Collection("Host")]
public class PetScreensTests : System.IDisposable
{
	readonly HostFixture host;

	public PetScreensTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	// The detail of one of init_game's three pets (a summoned pet left by another test goes).
	void PetDetail(int n, string shown)
	{
		var pets = MainGameController.RunningGame.playerInfo.PetList;
		foreach (string serial in pets.Keys.Where(serial => serial != "1" && serial != "2" && serial != "3").ToList())
			pets.Remove(serial);
		host.MainPage();
		Host.Run("wait 2");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 1");
		Host.Run("call pageTeam OnClick_Summon");
		HostFixture.WaitFor("label lb_level: 8", 5f);
		Host.Run("call PetIcon(Clone)#" + n + " iconClicked");
		HostFixture.WaitFor(shown, 5f);
	}

	[Fact]
	public void A_skills_levels_open_from_the_pet_detail_and_the_god_detail_one_a_star_level()
	{
		PetDetail(3, "label title: Leaf sprite");
		// The leaf sprite (star 1): its skills at the level of star 2, between stars 1 and 3.
		Host.Run("call info ShowPetAllSkillLevel");
		string levels = HostFixture.WaitFor("label preLabel: 1", 3f);
		Assert.Contains("label m_LabelSkillName: Leaf blade\nlabel m_LabelSkillType: normalActiveSkill\nlabel m_LabelSkillDescription: Deals 250% of attack to one enemy.\nlabel skillLevelLabel: 1\nlabel skillCDReduceType: pet_cooldown\nlabel skillCDLabel: 3\nlabel m_SkillLvl: Lv 1\n", levels);
		Assert.Contains("label m_LabelSkillType: pvpSkill\n", levels);
		Assert.Contains("label skillLevelLabel: 0\n", levels);
		Assert.Contains("label preLabel: 1\nlabel nextLabel: 3\n", levels);
		// Its next button slides on a level.
		Host.Run("call SkillDetailPopup moveToNextTeam");
		levels = HostFixture.WaitFor("label preLabel: 2", 2f);
		Assert.Contains("label preLabel: 2\nlabel nextLabel: 4\n", levels);
		Assert.Contains("label skillLevelLabel: 3\n", levels);
		Host.Run("call SkillDetailPopup OnClose");
		Host.Run("wait 1");
		Assert.DoesNotContain("preLabel", Host.Show());

		// The god detail's skill button: the god's star levels with the runes a skill level asks
		// (the god has no skill cost: 100 of its element's, fire).
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 1");
		Host.Run("call pageTeam OnClick_God");
		HostFixture.WaitFor("label lb_name: Sun goddess", 5f);
		Host.Run("wait 1");
		Host.Run("call GodBanner(Clone)#1 onClicked");
		HostFixture.WaitFor("label lvCur: 5", 5f);
		Host.Run("call prefabGodDetail(Clone) OnClick_Skill");
		levels = HostFixture.WaitFor("label preLabel:", 3f);
		Assert.Contains("label needR: 100\nlabel needB: 0\nlabel needG: 0\nlabel needY: 0\n", levels);
		Assert.Contains("label preLabel: 1\nlabel nextLabel: 3\n", levels);
		Host.Run("call SkillDetailPopup OnClose");
		Host.Run("wait 1");
		Assert.DoesNotContain("preLabel", Host.Show());
	}

	[Fact]
	public void A_glyph_sets_bonuses_show_and_a_level_up_gives_up_a_picked_glyph()
	{
		PetDetail(1, "label title: Flame fox");
		// The detail's glyph skill button: the fox's two PVE sets (pet_glyph_settings), each its skill
		// and an icon a slot's shape with the level it asks.
		Host.Run("call glyphEffect ShowSkillPopup");
		string sets = HostFixture.WaitFor("attack +25%", 3f);
		Assert.Contains("label levelLabel: GlyphSetBonus\nlabel descriptionLabel: The team's attack +10%.\nlabel levelLabel: 1\nlabel levelLabel: 1\nlabel levelLabel: 1\nlabel levelLabel: 1\n"
			+ "label levelLabel: GlyphSetBonus\nlabel descriptionLabel: The team's attack +25%.\nlabel levelLabel: 5\nlabel levelLabel: 5\nlabel levelLabel: 5\nlabel levelLabel: 5\n", sets);
		Host.Run("call GlyphSetSkillPopup OnClose");
		Host.Run("wait 1");
		Assert.DoesNotContain("descriptionLabel", Host.Show());
		Host.Run("call prefabPetDetail(Clone) OnClick_Glyph");
		HostFixture.WaitFor("label TitleLabel: Glyph_PVE_Title", 3f);
		// The glyph page's skill button lists them too.
		Host.Run("call GlyphMainPagePopup ShowSkillPopup");
		Assert.Contains("label descriptionLabel: The team's attack +10%.\n", HostFixture.WaitFor("attack +25%", 3f));
		Host.Run("call GlyphSetSkillPopup OnClose");
		Host.Run("wait 1");

		// The worn glyph's level 3 to 4 asks a one-star circle glyph besides the dust: the picker
		// offers the two unworn (levels 0 and 1, star order); the level 0 one is given up.
		Host.Run("call glyphDetail OnClickLevelUp");
		Assert.Contains("button confirmButton (disabled)\n", HostFixture.WaitFor("GlyphLevelUp_Title", 3f));
		Host.Run("call glyphIconPrefab(Clone) OnClick");
		Assert.Contains("label emptyLabel: Circle of might\nlabel levelLabel: 0\nlabel levelLabel: 1\nbutton confirmButton\n", HostFixture.WaitFor("costNameLabel", 3f));
		Host.Run("call GlyphIcon(Clone)#3 OnClick");
		Assert.Contains("label costNameLabel: Glyph_CostName\nlabel levelLabel: 0\nlabel nameLabel: Circle of might\nlabel effectLabel: attack +20\n", Host.Show());
		Host.Run("call GlyphSelectCostPopup OnClickConfirm");
		Host.Run("wait 1");
		Host.Run("call GlyphLevelUpPopup LevelUpClicked");
		Assert.Contains("label effectLabel: attack +40\n", HostFixture.WaitFor("label atkLabel: +40", 3f));
		var levelUp = HostFixture.LastSent("/api/glyph/level_up_glyph");
		Assert.Equal("5001", levelUp.Parameters["glyph_id"]);
		Assert.Equal("4", levelUp.Parameters["target_level"]);
		Assert.Equal("[\"5003\"]", levelUp.Parameters["glyph_cost_id_list"]);
		// The next level (4 to 5) asks no glyph: the one given up is not sent again.
		int mark = HostFixture.Mark();
		Host.Run("call GlyphLevelUpPopup LevelUpClicked");
		Host.Run("wait 1");
		Assert.DoesNotContain("glyph_cost_id_list", Assert.Single(HostFixture.Sent(mark, "/api/glyph/level_up_glyph")).Parameters.Keys);
		Host.Run("call GlyphLevelUpPopup OnClose");
		Host.Run("wait 1");
		Host.Run("call GlyphMainPagePopup OnClose");
		Host.Run("wait 1");
	}

	[Fact]
	public void The_tower_teams_pet_list_shows_the_pool_and_a_pet_out_of_action_points_is_blocked()
	{
		host.MainPage();
		Host.Run("wait 2");
		bool pooled = false;
		try
		{
			// A run of the normal tower with the three pets as its pool (as in PvpTests).
			Host.Run("call pageMain ToPVPTowerPage");
			HostFixture.WaitFor("label _lb_title: PVPTower\n", 10f);
			Host.Run("call PVPTowerDifficluty(Clone) OnNormalSelected");
			Host.Run("wait 1");
			// The member page shows the pool of an earlier run in this process (the game keeps it).
			pooled = HostFixture.WaitFor("label _lb_title: PVPTower_memberSelection", 5f).Contains("label lb_level: 8");
			if (!pooled)
			{
				Host.Run("call PVPTowerMemberSelectionPage(Clone) OpenTeamEdit");
				HostFixture.WaitFor("label title: selectPet", 5f);
				for (int i = 1; i <= 3; i++) Host.Run("call PetIcon(Clone)#" + i + " iconClicked");
				Host.Run("call PagesManager OnBackButtonTapped");
				HostFixture.WaitFor("label title: PVPTower_memberSelection", 5f);
			}
			Host.Run("call PVPTowerMemberSelectionPage(Clone) OnEnterGame");
			HostFixture.WaitFor("label levelLabel: 6", 10f);
			Host.Run("call Floor1 OnIconClicked");
			HostFixture.WaitFor("label label: 1500/1500", 5f);
			Host.Run("call PVPTowerEnemyDetailPopup ConfirmClick");
			HostFixture.WaitFor("label lb_battle: team_no_member", 5f);
			// The leaf sprite has fought its action points away (5 to 0, as a battle's end sets them).
			PVPTowerManager.instance.UpdatePlayerPetPoint("3", 0);

			// A team slot opens the pool: each pet with its action bar, the leaf sprite blocked.
			Host.Run("call TeamPet1 iconClicked");
			string list = HostFixture.WaitFor("label title: selectPet", 5f);
			Assert.Contains("label lb_level: 12\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\nlabel lb_level: 5\nlabel _isInUseLabel: [AEFF00FF]inUse[-]\nlabel lb_level: 8\n", list);
			Assert.Equal(3, Shown("PVPTowerActionBar(Clone)"));
			Assert.Equal(1, Shown("PVPTowerPetBlockLayer(Clone)"));
			// The blocked pet is not taken: the team gets the fox only.
			Host.Run("call PetIcon(Clone)#3 iconClicked");
			Host.Run("call PetIcon(Clone)#1 iconClicked");
			Host.Run("call PagesManager OnBackButtonTapped");
			string team = HostFixture.WaitFor("label lb_property1: 640", 5f);  // the sums count up
			Assert.Contains("label lb_property1: 640\nlabel lb_property2: 0\nlabel lb_property3: 0\n", team);
			Assert.DoesNotContain("label lb_ATK: 190", team);
		}
		finally
		{
			PVPTowerManager.instance.UpdatePlayerPetPoint("3", 5);
			if (!pooled)
			{
				PVPTowerManager.instance.playerPetPool.Clear();
				PVPTowerManager.instance.playerTeam.PetList.Clear();
			}
			lock (GameServerStandIn.Meta) GameServerStandIn.Kept.Remove("api/pvp_tower/pvp_tower_get_detail");
		}
		Host.Run("call MainSceneController OnClick_PageMain");
		Host.Run("wait 2");
	}

	// The active objects of that name.
	static int Shown(string name)
	{
		return UnityEngine.Object.FindObjectsOfType<UnityEngine.Transform>().Count(t => t.name == name && t.gameObject.activeInHierarchy);
	}

	[Fact]
	public void A_held_item_shows_its_name_and_text_and_the_tip_goes_when_it_is_let_go()
	{
		host.MainPage();
		Host.Run("wait 2");
		Host.Run("call MainSceneController OnClick_PageBag");
		HostFixture.WaitFor("label lb_QTY: 7", 5f);
		// A second's hold: the tip of item_settings' name and description, and no tap (no use).
		Host.Run("press ItemIcon(Clone)#1 1");
		string held = Host.Show();
		Assert.Contains("label lb_title: AP potion\nlabel lb_message: Restores 30 AP\n", held);
		Assert.DoesNotContain("itemUse", held);
		// Held again while the tip still closes: the same tip shows again and is not destroyed by that close.
		Host.Run("press ItemIcon(Clone)#1 1");
		Assert.Contains("label lb_title: AP potion\n", Host.Show());
		Host.Run("wait 1");
		Assert.DoesNotContain("lb_message", Host.Show());
		Host.Run("call MainSceneController OnClick_PageMain");
		Host.Run("wait 1");
	}
}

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

	[Fact]
	public void A_skills_levels_open_from_the_pet_detail_and_the_god_detail_one_a_star_level()
	{
		host.MainPage();
		Host.Run("wait 2");
		Host.Run("call MainSceneController OnClick_PageTeam");
		Host.Run("wait 1");
		Host.Run("call pageTeam OnClick_Summon");
		HostFixture.WaitFor("label lb_level: 8", 5f);
		Host.Run("call PetIcon(Clone)#3 iconClicked");
		HostFixture.WaitFor("label fragmentCount:", 5f);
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
		Host.Run("wait 1");
		Assert.DoesNotContain("lb_message", Host.Show());
		Host.Run("call MainSceneController OnClick_PageMain");
		Host.Run("wait 1");
	}
}

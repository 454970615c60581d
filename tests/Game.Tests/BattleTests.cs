using System.Linq;
using Xunit;

namespace Game.Tests
{
	// The block battle (job 5, as far as it runs): from a chapter's stage, its helper and the team
	// editor, the battle scene starts the stage's battle and brings on its first wave.
	[Collection("Host")]
	public class BattleTests
	{
		readonly HostFixture host;

		public BattleTests(HostFixture host)
		{
			this.host = host;
		}

		[Fact]
		public void A_stage_battle_starts_and_brings_on_its_first_wave()
		{
			host.MainPage();
			Host.Run("wait 3");
			Host.Run("call pageMain OnChapterClicked");
			HostFixture.WaitFor("label stageNumber: 1 - 1", 10f);
			Host.Run("wait 3");  // the map's page move ends
			Host.Run("click NewStageSelectionIcon(Clone)");
			HostFixture.WaitFor("label needAPLabel: 6", 10f);
			Host.Run("call StageDetailPopup BattleButtonClick");
			HostFixture.WaitFor("label lb_petName: Helper Aki", 10f);
			Host.Run("call Friend_1 FriendSelected");
			HostFixture.WaitFor("label lb_battle: team_battle", 10f);
			Host.Run("call prefabTeamEditor(Clone) btnBattleClicked");
			// The first wave's two enemies of the stage's battle data (battle_start/1001): their HP
			// summed, and their turns to attack.
			string battle = HostFixture.WaitFor("label turnLabel: 3", 20f);
			Assert.StartsWith("scene Game_LinkMatch", battle);
			Assert.Contains("label label: 849/849", battle);
			Assert.Contains("label _stageLabel: WAVE 1/2", battle);
			Assert.Contains("label turnLabel: 2\nlabel turnLabel: 3\n", battle);
			lock (GameServerStandIn.Requests)
				Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/api/battle/battle_start/1001" && r.Parameters.ContainsKey("e"));
			Host.Run("call GameSystem OnClick_AutoBattle");
			Assert.Contains("label autoBattleLabelMessage: battle_auto", HostFixture.WaitFor("battle_auto", 5f));
		}
	}
}

using System.Linq;
using Xunit;

namespace Game.Tests
{
	// The block battle (job 5): from a chapter's stage, its helper and the team editor, the battle
	// scene plays the stage's two waves on auto to the win, sends battle_end, shows the result
	// page's rewards from the answer and goes back to the main scene.
	[Collection("Host")]
	public class BattleTests : System.IDisposable
	{
		readonly HostFixture host;

		public BattleTests(HostFixture host)
		{
			this.host = host;
		}

		public void Dispose()
		{
			host.CheckNoExceptions();
		}

		[Fact]
		public void A_stage_battle_plays_on_auto_to_the_win_and_its_result()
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
			Host.Run("call GameSystem OnClick_AutoBattle");
			// The pets' links and skills beat wave 1; the boss wave comes on with its HP.
			Assert.Contains("label label: 1449/1449", HostFixture.WaitFor("label label: 1449/1449", 40f));
			// The win sends battle_end; the result page shows the answer's rewards.
			string result = HostFixture.WaitFor("label CommonAmountLabel: 5", 60f);  // the gems
			Assert.Contains("label addCoinsLabel: + 420", result);
			Assert.Contains("label addExpLabel: + 60", result);
			Assert.Contains("label StageNameLabel: battle_1001", result);
			lock (GameServerStandIn.Requests)
			{
				GameServerStandIn.Request end = GameServerStandIn.Requests.Last(r => r.Path == "/api/battle/battle_end/1001");
				var record = SimpleJSON.JSON.Parse(ThreadSave.GetValue(end.Parameters["e"]));
				Assert.Equal("BL1001", record["battle_log_id"].Value);
				Assert.True(record["win"].AsBool);
				Assert.Equal("20001", record["helper"].Value);
			}
			Host.Run("wait 3");
			Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
			Assert.StartsWith("scene MainGameScene", HostFixture.WaitFor("label playerName:", 30f));
		}

		// A pet's attack in a round: its attack scaled by the runes it took (a full share at 3,
		// more past 3) and by the round's combo.
		[Fact]
		public void A_pets_damage_follows_its_runes_and_the_combo()
		{
			Assert.Equal(400f, BattleFormula.CalculatePetDamage(2, 600f, 1, 0.1f), 3);
			Assert.Equal(600f, BattleFormula.CalculatePetDamage(3, 600f, 1, 0.1f), 3);
			Assert.Equal(600f * (1 + 2 * Config.blockDamageOver3), BattleFormula.CalculatePetDamage(5, 600f, 1, 0.1f), 3);
			Assert.Equal(600f * 1.2f, BattleFormula.CalculatePetDamage(3, 600f, 3, 0.1f), 3);
		}
	}
}

using System.Linq;
using Xunit;

namespace Game.Tests
{
	// The co-op battle, from the main page through the host: a room made, started, played to its result.
	[Collection("Host")]
	public class CoopTests
	{
		readonly HostFixture host;

		public CoopTests(HostFixture host)
		{
			this.host = host;
		}

		[Fact]
		public void A_started_coop_battle_plays_alone_to_its_end_and_result_and_back_to_the_main_page()
		{
			host.MainPage();
			Host.Run("wait 4");
			Host.Run("call pageMain coopBattleClicked");
			HostFixture.WaitFor("label NameLabel: Storm drake", 20f);
			Host.Run("call Tab1 ButtonDiClick");
			HostFixture.WaitFor("roomOwner：Ren", 10f);
			Host.Run("call CoopBattleRoomCell(Clone) OnPlayButtonClicked");
			HostFixture.WaitFor("rankRangeLabel", 5f);
			Host.Run("call CoopCreateRoomPopup(Clone) CreateRoom");
			HostFixture.WaitFor("label name: Noa", 15f);
			Host.Run("call CoopRoomWaitingNavPage(Clone) GetRoomStatus");
			HostFixture.WaitFor("readyMark", 5f);
			try
			{
				Host.Run("call CoopRoomWaitingNavPage(Clone) EnterBattle");
				// The battle's co-op link (CoreGameSystem._socket) is null: after its wait the code
				// plays on alone, the player taking every seat (Noa's too).
				string alone = HostFixture.WaitFor("messageLabel: coop_tosingle", 20f);
				Assert.StartsWith("scene Game_LinkMatch", alone);
				Assert.Contains("label coopName: Tester\nlabel coopName: Tester\nlabel coopName: Tester\nlabel coopName: Tester", alone);
				Host.Run("click UIAlert-Button-Confirm");
				HostFixture.WaitFor("label turnLabel:", 20f);
				for (int i = 0; i < 20 && !UnityEngine.Object.FindObjectOfType<Coop_LinkMatch>().isAutoBattleMode; i++)
				{
					Host.Run("call GameSystem OnClick_AutoBattle");  // taken once the board is in play
					Host.Run("wait 1");
				}
				// The boss's fall ends the battle: its end goes to the game server, the result shows its answer.
				string result = HostFixture.WaitFor("label CommonAmountLabel: 50", 120f);  // the gems
				Assert.Contains("label addExpLabel: + 80\nlabel addCoinsLabel: + 1200", result);
				Assert.Contains("label StageNameLabel: Coral golem", result);
				lock (GameServerStandIn.Requests)
				{
					var record = SimpleJSON.JSON.Parse(ThreadSave.GetValue(GameServerStandIn.Requests.Last(r => r.Path == "/api/coop_battle/coop_battle_end").Parameters["e"]));
					Assert.Equal("9101", record["battle_log_id"].Value);
					Assert.Equal("7701", record["battle_coop_id"].Value);
					Assert.True(record["win"].AsBool);
					Assert.Equal("True", record["single_play"].Value);
					Assert.Equal("1", record["player_count"].Value);
					Assert.Equal("0", record["is_guild_battle"].Value);
				}
				Host.Run("wait 3");
				Host.Run("call prefabResultPage(Clone) OnConfirmClicked");
				Assert.StartsWith("scene MainGameScene", HostFixture.WaitFor("label playerName:", 30f));
			}
			finally
			{
				// The battle's start took the room's socket handlers: the next test gets a new socket.
				UnityEngine.Object.Destroy(GlobalSocket.Instance.gameObject);
				Host.Run("wait 1");
			}
		}
	}
}

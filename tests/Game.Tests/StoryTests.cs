using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Story chapters: the map of chapter 1 from the main page and a stage's popup.
	[Collection("Host")]
	public class StoryTests
	{
		readonly HostFixture host;

		public StoryTests(HostFixture host)
		{
			this.host = host;
		}

		static bool Requested(string path)
		{
			lock (GameServerStandIn.Requests)
				return GameServerStandIn.Requests.Any(r => r.Path == path);
		}

		[Fact]
		public void The_chapter_map_lists_its_stages_and_a_stage_shows_its_battle_and_cost()
		{
			host.MainPage();
			Host.Run("wait 3");
			Host.Run("call pageMain OnChapterClicked");
			string map = HostFixture.WaitFor("label stageNumber: 1 - 3", 10f);
			// Chapter 1 of the player's progress (completed_chapter 0), its three stages numbered by the map.
			Assert.Contains("label _lb_title: chapter_1", map);
			Assert.Contains("label stageNumber: 1 - 1", map);
			Assert.Contains("label stageNumber: 1 - 2", map);
			Assert.True(Requested("/api/battle/map_group/1/0"));

			Host.Run("click NewStageSelectionIcon(Clone)");
			string popup = HostFixture.WaitFor("label needAPLabel:", 10f);
			Assert.True(Requested("/api/battle/stage/101"));
			Assert.Contains("label nameLabel: battle_1001", popup);
			Assert.Contains("label needAPLabel: 6", popup);
			Assert.Contains("label completeLimitLabel: ∞", popup);
			Host.Run("call StageDetailPopup CloseButtonClick");
		}
	}
}

using System.Linq;
using Xunit;

// The friend page's AP and limit actions, from the main page, on the server stand-in's answers
// (stubs/GameServer/data/api/user/collect_*_ap.json, friend/*.json).
[Collection("Host")]
public class FriendActionsTests : System.IDisposable
{
	readonly HostFixture host;

	public FriendActionsTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void Friends_give_all_collect_one_and_all_raise_the_limit_and_pin_a_chat()
	{
		host.MainPage();
		// The main page's first calls put up the loading overlay, under which a click is not taken.
		for (int i = 0; i < 40 && Utility.IsLoading; i++) Host.Run("wait 0.5");
		Host.Run("wait 1");
		int mark = HostFixture.Mark();
		try
		{
			Host.Run("call MainSceneController OnClick_PageFriend");
			Assert.Contains("button giveAPAllBtn", HostFixture.WaitFor("label lb_petName: Bob", 10f));
			// AP given to all: the list asked again, nobody left to give to, so collect all shows.
			Host.Run("call _fdListPanelObj GiveAPAll");
			Assert.Contains("button collectAllAPBtn\n", HostFixture.WaitFor("button collectAllAPBtn", 6f));
			// Bob's AP collected: 5 more; collected again, the code's own refusal and nothing sent.
			Host.Run("call FriendSelectionBase(Clone)#2 onBtnCollectAPClicked");
			Assert.Contains("label CommonAmountLabel: 5", HostFixture.WaitFor("label ap: [00ff00]65[-]/60", 5f));
			Host.Run("call GachaBoxPopup OnClose");
			Host.Run("wait 1");
			Host.Run("call FriendSelectionBase(Clone)#2 onBtnCollectAPClicked");
			HostFixture.WaitFor("label messageLabel: 60001_GIFT_ALREADY_CLAIMED", 2f);
			Host.Run("click UIAlert-Button-Confirm");
			Assert.Single(HostFixture.Sent(mark, "/api/user/collect_one_ap"));
			// The rest (Alice's) collected: the button disabled.
			Host.Run("call _fdListPanelObj CollectAllAP");
			Assert.Contains("button collectAllAPBtn (disabled)", HostFixture.WaitFor("label ap: [00ff00]70[-]/60", 5f));
			Host.Run("call GachaBoxPopup OnClose");
			Host.Run("wait 1");
			// Five more friends for 50 gems.
			Host.Run("call _fdListPanelObj OnIncreaseFrdLimitClick");
			HostFixture.WaitFor("label messageLabel: friendLimit", 2f);
			Host.Run("click UIAlert-Button-Confirm");
			Assert.Contains("label gems: 290", HostFixture.WaitFor("label _fdLimitLabel: 0/55", 5f));
			// Alice (second since the collect's sort: oldest login first) pinned on top.
			Host.Run("call FriendSelectionBase(Clone)#2 DelayFriendSelected");
			HostFixture.WaitFor("label TextLabel: setChatTop", 3f);
			Host.Run("call FdDetailAction(Clone)#1 OnButtonClicked");
			Host.Run("wait 2");
			string pinned = Host.Show();
			Assert.True(pinned.IndexOf("lb_petName: Alice") < pinned.IndexOf("lb_petName: Bob"));

			Assert.True(HostFixture.Sent("friend/give_all_friend_ap", "target_coins", "30"));
			Assert.True(HostFixture.Sent("user/collect_one_ap", "fd_user_id", "20002"));
			Assert.Single(HostFixture.Sent(mark, "/api/user/collect_all_ap"));
			GameServerStandIn.Request limit = HostFixture.LastSent("/api/friend/add_friend_limit");
			Assert.Equal(new[] { "50", "50" }, new[] { limit.Parameters["gem_cost"], limit.Parameters["current_limit"] });
			GameServerStandIn.Request top = HostFixture.LastSent("/api/friend/set_friend_chat_top");
			Assert.Equal(new[] { "20001", "1" }, new[] { top.Parameters["user_id"], top.Parameters["enable"] });
		}
		finally
		{
			FdListPanel.normalSort = true;  // each collect all turns the list's order
			lock (GameServerStandIn.Meta)
				foreach (string read in new[] { "api/friend/added_fd_list", "api/user/collect_one_ap", "api/user/collect_all_ap", "api/friend/add_friend_limit" })
					GameServerStandIn.Kept.Remove(read);
		}
	}
}

using System.Linq;
using Xunit;

// The welfare centre's daily top-up tab (a consecutive event), from the main page as the player opens it.
[Collection("Host")]
public class WelfareTopupTests : System.IDisposable
{
	readonly HostFixture host;

	public WelfareTopupTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	[Fact]
	public void The_daily_top_up_tab_shows_the_days_against_the_record_and_claims_a_reached_day()
	{
		host.MainPage();
		int before = HostFixture.Mark();
		Host.Run("wait 2");
		Host.Run("call pageMain OnClick_Welfare");
		HostFixture.WaitFor("label title: welfare_levelreward", 10f);
		// Event 81's tab (after the nine others): its three days, day 1 claimed, day 2 topped up
		// today (consecutive-event/user-record), so it opens on day 3, shut for today; the total
		// quest's row at 40/100.
		Host.Run("click JBtn");
		string tab = HostFixture.WaitFor("label selectedQuestTitle:", 10f);
		Assert.Contains("label _lb_title: welfare_dailyTopup", tab);
		Assert.Contains("label m_UILabel: dailyTopup_day1\nbutton m_Button\nlabel m_UILabel: dailyTopup_day2\nbutton m_Button\nlabel m_UILabel: dailyTopup_day3\n", tab);
		Assert.Contains("label m_Description: dailyTopup_total\nlabel m_ProgressLabel: 40/100\n", tab);
		Assert.Contains("label CommonAmountLabel: 50\nlabel topPointBarLabel: 0/1\nlabel selectedQuestTitle: dailyTopup_today\n", tab);
		Assert.Contains("label redirectLabel: locked", tab);
		Assert.DoesNotContain("button claimBtn", tab);

		// Day 2: reached, its rewards and its claim button; the claim sends the event and quest and
		// shows the answer's rewards, and the day is claimed.
		Host.Run("call Day1 OnBoxClicked");
		string day = Host.Show();
		Assert.Contains("label CommonAmountLabel: 30\nlabel CommonAmountLabel: 3000\nlabel topPointBarLabel: 1/1\nlabel selectedQuestTitle: dailyTopup_theDay\nbutton claimBtn\n", day);
		Host.Run("call Welfare_DailyTopup ClaimBtnClick");
		HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 10f);
		Host.Run("wait 1");  // the page rebuilds once the claim's coroutine ends
		string claimed = Host.Show();
		Assert.DoesNotContain("button claimBtn", claimed);
		Assert.Contains("label CommonAmountLabel: 30\nlabel CommonAmountLabel: 3000\nlabel m_LabClose: close", claimed);
		lock (GameServerStandIn.Requests)
		{
			GameServerStandIn.Request[] sent = GameServerStandIn.Requests.Skip(before).ToArray();
			Assert.Contains(sent, r => r.Path == "/api/consecutive-event/user-record");
			Assert.Contains(sent, r => r.Path == "/api/quest/claim_consecutive_quest_reward" && r.Parameters["event_id"] == "81" && r.Parameters["quest_id"] == "2");
		}
		Host.Run("call GachaBoxPopup OnClose");
	}
}

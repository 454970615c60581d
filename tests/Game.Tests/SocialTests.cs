using System.Linq;
using Xunit;

// Mail, missions, friends, messages, leaderboard, settings and profile, each run from the main page
// as a player runs it, on the server stand-in's data (stubs/GameServer/data/api/...).
[Collection("Host")]
public class SocialTests
{
	readonly HostFixture host;

	public SocialTests(HostFixture host)
	{
		this.host = host;
	}

	static string[] Calls(int from)
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Skip(from).Select(r => r.Method + " " + r.Path + " " + string.Join(",", r.Parameters.Select(p => p.Key + "=" + p.Value))).ToArray();
		}
	}

	static int CallCount()
	{
		lock (GameServerStandIn.Requests)
		{
			return GameServerStandIn.Requests.Count;
		}
	}

	// The main page anew, once its loading is over (a click meanwhile is not taken).
	void MainPage()
	{
		host.MainPage();
		for (int i = 0; i < 40 && (Utility.IsLoading || MainPageController.instance == null); i++) Host.Run("wait 0.5");
		Host.Run("wait 1");
	}

	[Fact]
	public void Mail_lists_opens_claims_one_and_claims_all()
	{
		MainPage();
		// The main page's new-mail sign: init_game's mails are new and unread.
		Assert.True(MainPageController.instance.m_NewMailSign.gameObject.activeSelf);
		int from = CallCount();
		Host.Run("call pageMain onMailClick");
		string box = HostFixture.WaitFor("label m_LabelTitle: Compensation", 5f);
		// Pinned first, then the newest; get_new_mails brought the last one.
		string[] titles = box.Split('\n').Where(l => l.StartsWith("label m_LabelTitle: ")).ToArray();
		Assert.Equal(new[] { "Event calendar", "Welcome gift", "Maintenance notice", "Compensation" }, titles.Select(l => l.Substring(20)));
		Assert.Contains("label m_LabelSender: mailSender: GameSystem_GM", box);

		Host.Run("call MailSelect(Clone)#2 onMailClick");
		string mail = HostFixture.WaitFor("label m_Title: Welcome gift", 2f);
		Assert.Contains("label m_Content: Thank you for playing, Tester!", mail);
		Assert.Contains("label CommonAmountLabel: 100", mail);
		Assert.Contains("label CommonAmountLabel: 5000", mail);
		Assert.Contains("button m_BtnClaim", mail);
		Host.Run("call MailPopupPage OnClaim");
		Assert.Contains("label gems: 440", HostFixture.WaitFor("label gems: 440", 3f));

		Host.Run("call MailBoxPage(Clone) OnClaimAllMailsClick");
		string all = HostFixture.WaitFor("label TitleLabel: claimAllPopupTitle", 3f);
		Assert.Contains("label gems: 490", all);
		Assert.Contains("label CommonAmountLabel: 50", all);
		// The server took the new flags off (mark_mail_un_new), so the sign has no new mail left to show.
		Assert.DoesNotContain(MainGameController.RunningGame.playerInfo.MailList.Values, m => m.NewMailCheck());

		string[] calls = Calls(from);
		Assert.Contains("GET /api/mail/get_new_mails ", calls);
		Assert.Contains("GET /api/mail/mark_mail_un_new ", calls);
		Assert.Contains("POST /api/mail/claim_mail_reward mail_id=301", calls);
		Assert.Contains("GET /api/mail/claim_all ", calls);
	}

	[Fact]
	public void Missions_list_daily_quests_claim_one_and_list_achievements()
	{
		MainPage();
		int from = CallCount();
		Host.Run("call pageMain OnRewardClick");
		string daily = HostFixture.WaitFor("label m_Description: Win 3 battles", 6f);
		// The claimable quest first, with its progress, reward and activity points.
		Assert.Contains("label m_Description: Log in today\nlabel m_RewardTitle: reward: \nbutton m_Button\nlabel m_UILabel: claimReward\nlabel m_ProgressLabel: 1/1\nlabel CommonAmountLabel: 20\nlabel activityLabel: +20", daily);
		Assert.Contains("label m_ProgressLabel: 1/3", daily);
		Assert.Contains("label m_UILabel: 120", daily);  // the last activity reward box

		Host.Run("call QuestElement(Clone)#1 OnClaimRewardClick");
		HostFixture.WaitFor("label gems: 360", 4f);
		Host.Run("wait 1.5");  // the list is sorted again after the reward's animation
		string claimed = Host.Show();
		Assert.Contains("label m_CurrentDonatePoint: 20", claimed);
		// Collected sinks below the open quest.
		Assert.True(claimed.IndexOf("Win 3 battles") < claimed.IndexOf("Log in today"));

		Host.Run("click tabAchievements");
		string achievements = HostFixture.WaitFor("label m_Description: Own 5 pets", 4f);
		Assert.Contains("label m_Description: Reach player level 10", achievements);
		Assert.Contains("label m_ProgressLabel: 12/10", achievements);
		Assert.Contains("label m_ProgressLabel: 2/5", achievements);

		string[] calls = Calls(from);
		Assert.Contains("GET /api/quest/daily_quest_data ", calls);
		Assert.Contains("GET /api/quest/achievement_data ", calls);
		Assert.Contains("POST /api/quest/claim_quest_reward reward_id=1001", calls);
	}
}

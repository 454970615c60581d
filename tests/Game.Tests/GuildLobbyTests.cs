/*
 * Drives the running game through Host.Run commands, reads the screen back as label text from
 * HostFixture.WaitFor or Host.Show, and checks the game's requests with HostFixture.Sent. Each
 * test loads a guild player state with MakeGuildMember, opens the guild page and walks its route,
 * each step waiting for the label the previous step should produce. The finally blocks clear
 * GameServerStandIn.Me and the kept answers under the Meta lock, so later tests in the Host
 * collection, which share one HostFixture and run one at a time, start without this guild state.
 */
using Xunit;

// The guild's lobby and the leader's tools, from the main page as a member or the leader opens them.
[Collection("Host")]
public class GuildLobbyTests : System.IDisposable
{
	/// <summary>
	/// The collection's one fixture, shared with every other test class marked Host.
	/// </summary>
	readonly HostFixture host;

	public GuildLobbyTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		// xUnit disposes the class after each test, so this check runs once per test, after its
		// last step.
		host.CheckNoExceptions();
	}

	// A member's detail (the lobby's Nth cell) and the Nth button of its menu.
	static void Act(int member, int button)
	{
		Host.Run("call FriendSelection(Clone)#" + member + " DelayFriendSelected");
		// Waiting for the detail's close label makes sure the popup's buttons exist before one of
		// them is called.
		HostFixture.WaitFor("label TextLabel: close", 3f);
		Host.Run("call FdDetailAction(Clone)#" + button + " OnButtonClicked");
		// Gives the button's request time to be answered and the lobby time to redraw before the
		// caller asserts.
		Host.Run("wait 2");
	}

	// Back to the guild page, whose detail and requests are answered before the state is undone.
	static void Back()
	{
		Host.Run("call PagesManager OnBackButtonTapped");
		HostFixture.WaitFor("label _nameLabel: Star Forge", 5f);
		Host.Run("wait 1");
	}

	[Fact]
	public void The_leader_edits_the_bulletin_resets_the_shop_manages_members_takes_an_applicant_and_passes_the_lead()
	{
		HostFixture.MakeGuildMember("guild_leader.json");
		try
		{
			host.GuildMemberPage();
			// Sent(mark, path) lists only requests made after this mark, so the Empty and Single
			// checks below ignore what earlier steps or tests sent.
			int mark = HostFixture.Mark();
			Host.Run("call prefabGuild(Clone) OnChangeGuildBulletin");
			HostFixture.WaitFor("label TitleLabel: editBulletin", 3f);
			Host.Run("type editorInput Raid at nine");
			Host.Run("click editorConfirm");
			Assert.Contains("label _bulletinLabel: Raid at nine", HostFixture.WaitFor("_bulletinLabel: Raid at nine", 3f));
			// The three-argument Sent checks that some request to the path carried that parameter
			// with that value.
			Assert.True(HostFixture.Sent("guild/guild_update_bulletin", "guild_bulletin", "Raid at nine"));
			// An empty description: the code's own toast, nothing sent.
			Host.Run("wait 1");  // the bulletin's editor closes
			Host.Run("call prefabGuild(Clone) OnChangeGuildDesc");
			HostFixture.WaitFor("label TitleLabel: editDesc", 3f);
			Host.Run("type editorInput");
			Host.Run("click editorConfirm");
			Assert.Contains("input_default_text", HostFixture.WaitFor("input_default_text", 2f));
			Assert.Empty(HostFixture.Sent(mark, "/api/guild/guild_update_desc"));
			Host.Run("wait 1");  // the button takes one click at a time
			Host.Run("type editorInput Forgers of the north");
			Host.Run("click editorConfirm");
			Host.Run("wait 1");
			Assert.True(HostFixture.Sent("guild/guild_update_desc", "guild_description", "Forgers of the north"));

			// The shop's reset for 20 of the 100 points: the answer's goods.
			Host.Run("call prefabGuild(Clone) OnGuildShopClicked");
			// Waiting for the 100 points makes sure the shop data is loaded before the reset is
			// asked for.
			HostFixture.WaitFor("label m_GuildPoint: 100", 5f);
			Host.Run("call GuildShopNavPage(Clone) OnBtnRefreshClicked");
			HostFixture.WaitFor("costLabel: [4E3D33]20[-]", 3f);
			Host.Run("click UIAlert-Button-Confirm");
			string shop = HostFixture.WaitFor("label itemNameLabel: Rune dust", 5f);
			// The reset's 20 points come off the 100, leaving 80, and the goods are the answer's:
			// the two new items are shown and the potion is gone.
			Assert.Contains("label m_GuildPoint: 80", shop);
			Assert.Contains("label itemNameLabel: Fire crystal", shop);
			Assert.DoesNotContain("AP potion", shop);
			Assert.Single(HostFixture.Sent(mark, "/api/guild/guild_shop_reset"));
			Host.Run("call PagesManager OnBackButtonTapped");
			HostFixture.WaitFor("label _nameLabel: Star Forge", 5f);

			// Mira: promoted, demoted, removed.
			Host.Run("call prefabGuild(Clone) OnGuildLobbyClicked");
			HostFixture.WaitFor("label lb_petName: Mira", 5f);
			// Button 2 on an ordinary member promotes to position 2, shown as co-leader; button 3
			// on a co-leader demotes to position 5, and button 3 on a member asks to remove them.
			Act(2, 2);
			Assert.Contains("label m_LabelGuildRank: GuildPos_CoLeader", Host.Show());
			Assert.True(HostFixture.Sent("guild/guild_member_position", "position_id", "2"));
			Act(2, 3);
			Assert.Contains("label m_LabelGuildRank: GuildPos_Member", Host.Show());
			Assert.True(HostFixture.Sent("guild/guild_member_position", "position_id", "5"));
			Act(2, 3);
			Host.Run("click UIAlert-Button-Confirm");
			// Once the removal is confirmed, the count drops to 1/20.
			string kicked = HostFixture.WaitFor("label _memberCountLabel: 1/20", 3f);
			Assert.DoesNotContain("Mira", kicked);
			Assert.True(HostFixture.Sent("guild/guild_member_kick", "request_user_id", "10002"));

			// Ren's request: accepted, he joins.
			Host.Run("call Tab1 ButtonDiClick");
			HostFixture.WaitFor("label lb_petName: Ren", 3f);
			// Button 1 on the first applicant accepts them, and the emptied list then shows the
			// no_application text.
			Act(1, 1);
			Assert.Contains("no_application", HostFixture.WaitFor("no_application", 3f));
			Assert.True(HostFixture.Sent("guild/accept_guild_request", "request_user_id", "20031"));
			Host.Run("call Tab0 ButtonDiClick");
			Assert.Contains("label lb_petName: Ren", HostFixture.WaitFor("label _memberCountLabel: 2/20", 3f));

			// The lead passes to Ren, once a co-leader.
			Act(1, 2);
			Act(1, 2);
			Host.Run("click UIAlert-Button-Confirm");
			string passed = HostFixture.WaitFor("label m_LabelGuildRank: GuildPos_Leader", 3f);
			// Rows list the name before the rank, so finding the new member's name before the
			// first leader rank shows the lead is theirs; the player's own row now reads member.
			Assert.Contains("label lb_petName: Ren", passed.Substring(0, passed.IndexOf("GuildPos_Leader")));
			Assert.Contains("label m_LabelGuildRank: GuildPos_Member", passed);
			Assert.True(HostFixture.Sent("guild/guild_member_position", "position_id", "1"));
			Back();
		}
		finally
		{
			// Runs even when an assertion fails, so the next test reads none of this guild's
			// members, applicants, detail or shop.
			lock (GameServerStandIn.Meta)
			{
				GameServerStandIn.Me.RemoveAll();
				foreach (string read in new[] { "api/guild/applying_list", "api/guild/get_guild_detail", "api/guild/guild_shop_data" })
					GameServerStandIn.Kept.Remove(read);
			}
		}
	}

	[Fact]
	public void A_member_leaves_the_guild_and_takes_the_post_of_a_leader_away_for_a_week()
	{
		HostFixture.MakeGuildMember("guild_plain_member.json");
		try
		{
			host.GuildMemberPage();
			int mark = HostFixture.Mark();
			Host.Run("call prefabGuild(Clone) OnGuildLobbyClicked");
			string lobby = HostFixture.WaitFor("label lb_petName: Mira", 5f);
			// The rank label follows the name label in the screen text, so searching from the name
			// finds that member's rank.
			Assert.Contains("GuildPos_Leader", lobby.Substring(lobby.IndexOf("lb_petName: Mira")));
			// Mira signed in today: no takeover offered.
			Host.Run("wait 1");
			Assert.DoesNotContain("askAcceptGuildMasterPosition", Host.Show());
			Host.Run("call navTitleBar OnClick_LeftBtn");
			HostFixture.WaitFor("label messageLabel: confirmQuitAlert", 3f);
			Host.Run("click UIAlert-Button-Confirm");
			Assert.Contains("guildQuited", HostFixture.WaitFor("guildQuited", 3f));
			Assert.Contains("label NameLabel: Sun Keepers", HostFixture.WaitFor("label NameLabel: Sun Keepers", 5f));
			// Exactly one quit request has gone out since the mark.
			Assert.Single(HostFixture.Sent(mark, "/api/guild/quite_guild"));

			// Mira away since November: the lobby offers her post.
			HostFixture.MakeGuildMember("guild_absent_leader.json");
			host.GuildMemberPage();
			Host.Run("call prefabGuild(Clone) OnGuildLobbyClicked");
			HostFixture.WaitFor("askAcceptGuildMasterPosition", 5f);
			Host.Run("click UIAlert-Button-Confirm");
			string taken = HostFixture.WaitFor("transferToGuildMaster", 5f);
			Assert.Contains("GuildPos_Member", taken.Substring(taken.IndexOf("lb_petName: Mira")));
			// After the takeover, the former leader's row reads member, and a leader rank appears
			// above that row.
			Assert.Contains("GuildPos_Leader", taken.Substring(0, taken.IndexOf("lb_petName: Mira")));
			Assert.Single(HostFixture.Sent(mark, "/api/guild/accpet_guild_master_position_mission"));
			Host.Run("click UIAlert-Button-Confirm");
			// Now the leader of two: the code's refusal, nothing sent.
			Host.Run("call navTitleBar OnClick_LeftBtn");
			Assert.Contains("label messageLabel: leaderCannotQuit", HostFixture.WaitFor("leaderCannotQuit", 3f));
			Host.Run("click UIAlert-Button-Confirm");
			// Still one quit request: the refused attempt added nothing to the earlier one.
			Assert.Single(HostFixture.Sent(mark, "/api/guild/quite_guild"));
			Back();
		}
		finally
		{
			lock (GameServerStandIn.Meta)
			{
				GameServerStandIn.Me.RemoveAll();
				GameServerStandIn.Kept.Remove("api/guild/get_guild_detail");
			}
		}
	}
}

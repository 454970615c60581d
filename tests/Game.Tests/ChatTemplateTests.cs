using System.Linq;
using Xunit;

// The chat's preset templates: the language table that the assets bring (Localization.zip), shown in
// the picked language in the chat's template panel, and edited on the settings' template page.
[Collection("Host")]
public class ChatTemplateTests : System.IDisposable
{
	readonly HostFixture host;

	public ChatTemplateTests(HostFixture host)
	{
		this.host = host;
	}

	public void Dispose()
	{
		host.CheckNoExceptions();
	}

	static string TemplatePanel(string last)
	{
		Host.Run("call NavBar chatButtonClicked");
		HostFixture.WaitFor("global_chatroom", 5f);
		Host.Run("wait 3");  // the template buttons' cool-down after a message
		Host.Run("call messageControl OnClick_TemplateMsg");
		return HostFixture.WaitFor(last, 3f);
	}

	[Fact]
	public void The_assets_language_table_gives_the_chat_templates_in_the_picked_language_and_the_settings_edit_them()
	{
		lock (GameServerStandIn.Requests)
			Assert.Contains(GameServerStandIn.Requests, r => r.Path == "/assets/Localization.zip" && r.Status == 200);
		// Chinese picked through the settings' language change: the login reads the table anew.
		host.Relogin("0_zh");
		Host.Run("wait 4");

		string panel = TemplatePanel("label lb_text: 明天見！");
		Assert.Contains("button TemplateCell 00\nlabel lb_text: 你好！\nbutton TemplateCell 01\nlabel lb_text: 有人一起合作嗎？\n", panel);
		Assert.Contains("button TemplateCell 05\nlabel lb_text: 明天見！\n", panel);
		Assert.DoesNotContain("TemplateCell 06", panel);
		// A click sends the template as a message.
		Host.Run("click TemplateCell 03");
		Assert.Contains("label lb_msg: 打得好！", HostFixture.WaitFor("label lb_msg: 打得好！", 5f));
		lock (SocketServerStandIn.Events)
			Assert.Contains(SocketServerStandIn.Events, e => e.Name == "chat_message" && e.Data.Contains("\"m\":\"打得好！\""));
		Host.Run("call PagesManager OnBackButtonTapped");
		Host.Run("wait 2");

		// The settings' template page lists them; an edit is cut at 36 and saved.
		Host.Run("call MainSceneController ShowSettingPage");
		HostFixture.WaitFor("button chatTemplateButton", 4f);
		Host.Run("click chatTemplateButton");
		string page = HostFixture.WaitFor("input inputField: 明天見！", 3f);
		Assert.Contains("input inputField: 你好！\ninput inputField: 有人一起合作嗎？\n", page);
		Host.Run("type inputField#2 Anyone for the guild raid tonight at nine?");
		Assert.Contains("input inputField: 你好！\ninput inputField: Anyone for the guild raid tonight at\n", Host.Show());
		Host.Run("call PagesManager OnBackButtonTapped");
		Host.Run("wait 2");
		Host.Run("call PagesManager OnBackButtonTapped");
		Host.Run("wait 2");

		// The chat's panel shows the edit.
		panel = TemplatePanel("label lb_text: Anyone for");
		Assert.Contains("button TemplateCell 01\nlabel lb_text: Anyone for the guild raid tonight at\n", panel);
		// The table's text again for the next run (an emptied template is the table's).
		ChatSystemConfig.saveTemplateString(1, "");
	}
}

using System.Linq;
using Xunit;

namespace Game.Tests
{
	// Chat, guild, guild raid and co-op, each from the main page through the host.
	[Collection("Host")]
	public class GuildTests
	{
		readonly HostFixture host;

		public GuildTests(HostFixture host)
		{
			this.host = host;
		}

		[Fact]
		public void A_world_chat_message_goes_through_the_chat_server_and_comes_back_to_the_room()
		{
			host.MainPage();
			// The main page settles (its opening pages) before the player opens the chat.
			Host.Run("wait 4");
			Host.Run("call NavBar chatButtonClicked");
			Assert.Contains("label title: global_chatroom", HostFixture.WaitFor("global_chatroom", 5f));
			// The chat socket registers with the player's id.
			for (int i = 0; i < 40 && !ChatSocket.Instance.isRegistered; i++) Host.Run("wait 0.5");
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "register" && e.Data.Contains("\"user_id\":\"10001\""));

			Host.Run("type inputField Hello guild world");
			Host.Run("call messageControl onSubmit");
			string room = HostFixture.WaitFor("label lb_msg: Hello guild world", 5f);

			Assert.Contains("label lb_msg: Hello guild world", room);
			lock (SocketServerStandIn.Events)
				Assert.Contains(SocketServerStandIn.Events, e => e.Name == "chat_message"
					&& e.Data.Contains("\"m\":\"Hello guild world\"") && e.Data.Contains("\"n\":\"Tester\"") && e.Data.Contains("\"c\":0"));
		}
	}
}

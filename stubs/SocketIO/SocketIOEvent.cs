// Stand-in for the socket.io client: SocketIOEvent, a received event's name and data.
namespace SocketIO
{
	public class SocketIOEvent
	{
		public string name;
		public JSONObject data;

		public SocketIOEvent(string name, JSONObject data)
		{
			this.name = name;
			this.data = data;
		}

		public override string ToString() { return string.Format("[SocketIOEvent: name={0}, data={1}]", name, data); }
	}
}

// Stand-in for the Unity engine: Network.player, this machine's network address
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine
{
	public struct NetworkPlayer
	{
		// The first IPv4 address of this machine, else empty.
		public string ipAddress
		{
			get
			{
				try
				{
					IPAddress a = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
					return a != null ? a.ToString() : "";
				}
				catch (SocketException)
				{
					return "";
				}
			}
		}
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}
}

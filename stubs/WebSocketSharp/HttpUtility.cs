// Stand-in for websocket-sharp's WebSocketSharp.Net.HttpUtility, which the WebSocketSharp-netstandard package keeps internal: the query-string parser src/ calls.
using System.Collections.Specialized;

namespace WebSocketSharp.Net
{
	public static class HttpUtility
	{
		public static NameValueCollection ParseQueryString(string query)
		{
			return System.Web.HttpUtility.ParseQueryString(query ?? "");
		}
	}
}

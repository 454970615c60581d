// Stand-in for the Nutaku SDK: WebViewEvent, what the payment view answered.
namespace Nutaku.Unity
{
	public class WebViewEvent
	{
		public WebViewEventKind kind;
	}
}

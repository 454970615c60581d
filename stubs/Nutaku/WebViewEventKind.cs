// Stand-in for the Nutaku SDK: WebViewEventKind, the outcomes of the payment view.
namespace Nutaku.Unity
{
	public enum WebViewEventKind
	{
		Succeeded,
		Failed,
		Cancelled
	}
}

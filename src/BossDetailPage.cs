/// <summary>
/// Companion (boss) detail page, kept in the main scene's page store; the play room music goes on
/// while it is shown.
/// </summary>
public class BossDetailPage : PageControllerBase
{
	public override void pageSignature()
	{
		signature = PageSignature.BossDetailPage;
	}
}

/*
 * Page controller with a join tab and a create tab: index 0 shows the join page and 1 the create
 * page, each also setting the title. While guide mode is on and the guild intro has not run,
 * loading shows a first tip that reveals a tap finger, and opening the create tab hides the finger
 * and shows a second tip whose dismissal marks the intro done.
 */
using UnityEngine;
using System.Collections;

public class CreateGuildPanel : PageControllerBase {
	[SerializeField]
	protected TabBar _tabBar;
	[SerializeField]
	protected UIPanel _joinGuildPage;
	[SerializeField]
	protected UIPanel _createGuildPage;
	[SerializeField]
	protected GameObject _tapFinger;

	public override void pageSignature ()
	{
		signature = PageSignature.CreateGuildPanel;
	}

	public override void didAppear ()
	{
		base.didAppear ();
	}

	public override void TitleBarBeforeIn ()
	{
		base.TitleBarBeforeIn ();

		NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
		
		// Hides the title bar's left and sort buttons while this page is shown.
		navTitleBar.leftBtn.button.gameObject.SetActive(false);
		navTitleBar.sortBtn.button.gameObject.SetActive (false);
	}

	protected override IEnumerator loading ()
	{
		// The tab handler is wired before the guide tip and base loading run.
		_tabBar.OnTabBarSelected = onTabbarClicked;
		
		if(Config.isGuideMode && !Config.GuildIntroduced)
		{
			GuideDialog.ShowGuideText(Localization.Get("guide_tips_131"), GuideDialogPosition.Center, ()=>
			{
				GuideDialog.DismissGuideText();
				_tapFinger.SetActive(true);
			});
		}

		return base.loading ();
	}
	
	[SerializeField]
	private UILabel _tabLabel1;
	[SerializeField]
	private UILabel _tabLabel2;
	[SerializeField]
	private UILabel _searchLabel;
	private void onTabbarClicked(int index)
	{
		if(index == 0)
		{
			Title = Localization.Get("joinGuild");
			
			_joinGuildPage.gameObject.SetActive(true);
			
			_createGuildPage.gameObject.SetActive(false);
			
		}else if(index == 1)
		{
			Title = Localization.Get("createGuild");
			if(Config.isGuideMode && !Config.GuildIntroduced)
			{
				_tapFinger.gameObject.SetActive(false);
				GuideDialog.ShowGuideText(Localization.Get("guide_tips_132"), GuideDialogPosition.Center, ()=>
				{
					GuideDialog.DismissGuideText();
					
					// Set only when the second tip is dismissed, so leaving before that shows both
					// tips again on the next visit.
					Config.GuildIntroduced = true;
				});
			}
			_joinGuildPage.gameObject.SetActive(false);
			
			_createGuildPage.gameObject.SetActive(true);
		}
	}
}

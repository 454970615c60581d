/*
 * Guild lobby page with a members tab and an applications tab. Awake registers the static instance
 * and the tab handler. Loading shows the new-application badge, points the title bar left button
 * at quitting the guild, and selects tab 0. Tab switches toggle the member and manage panels and
 * the title. Title bar buttons are only changed once TitleBarAfterIn has set isTitleBarIn; that
 * method also re-applies button visibility for whichPage.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class GuildLobbyNavPage : GuildSubPage
{
	/// <summary>
	/// Read by GuildManagePage to update the member count after an application is accepted.
	/// </summary>
	public static GuildLobbyNavPage innstance;

	public TabBar TabBar;
	public UILabel _tabBarLabel1;
	public UILabel _tabBarLabel2;

	public GuildPageCotorller guildPage;
	public GuildData guildData;
	public GuildMemberPage MembersPanel;
    public GuildManagePage ManagePanel;

	[SerializeField]
	private UISprite _newApplySprite;

	public int whichPage;
	/// <summary>
	/// Stays false until the title bar has come in, so tab switches before then leave the title bar
	/// buttons alone.
	/// </summary>
	bool isTitleBarIn = false;
	
	public override void pageSignature ()
	{
		signature = PageSignature.GuildLobbyNavPage;
	}
	
	public void Awake ()
	{
		base.Awake ();
		innstance = this;
		TabBar.OnTabBarSelected = onTabbarClicked;
		_tabBarLabel1.text = Localization.Get ("guildMember");
		_tabBarLabel2.text = Localization.Get ("guildApply");
		startupTitleUIMode = NavBar.TtileBarUIMode._0HiddenAllFunButton;
		startupUIMode = NavBar.NavBarMode._0Normal;
	}
	
	protected override IEnumerator loading ()
	{
		_newApplySprite.gameObject.SetActive (guildData.NewApplyCount > 0);
		
		startupTitleUIMode = NavBar.TtileBarUIMode.LeftBtn;
		NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
		navTitleBar.leftBtn.onClick.RemoveAllListeners ();
		// Listeners are cleared first so that repeated loading does not stack quit handlers.
		navTitleBar.leftBtn.onClick.AddListener (guildPage.OnQuiteBtnClicked);
		
		// Goes through the same handler as a user tap, so whichPage and the panels start
		// consistent.
		onTabbarClicked (0);
		
		yield break;
	}
	
	private void onTabbarClicked (int index)
	{
		NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
		
		if (index == (int)GuildTabSwitcher.SubPageSelect.GuildMember)
		{
			Title = Localization.Get ("guildMember");
			MembersPanel.gameObject.SetActive (true);
            ManagePanel.gameObject.SetActive(false);
			
			if (isTitleBarIn)
			{
				navTitleBar.leftBtn.button.gameObject.SetActive (true);
				navTitleBar.sortBtn.button.gameObject.SetActive (true);
				RefreshLists ();
			}
		}
		else if (index == (int)GuildTabSwitcher.SubPageSelect.GuildApply)
		{
            // Opening the applications tab clears the new-application badge.
            _newApplySprite.gameObject.SetActive(false);

			Title = Localization.Get ("guildApply");
            MembersPanel.gameObject.SetActive(false);
            ManagePanel.gameObject.SetActive(true);

            // After an accepted application, the manage page calls RefreshLists, which refreshes
            // the members panel.
            ManagePanel.NotifyController = RefreshLists;

			if (isTitleBarIn)
			{
				navTitleBar.leftBtn.button.gameObject.SetActive (false);
				navTitleBar.sortBtn.button.gameObject.SetActive (false);
			}
		}
		
		whichPage = index;
	}
	
	public override void TitleBarAfterIn ()
	{
		base.TitleBarAfterIn ();
		
		NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
		navTitleBar.leftBtn.btnLabel.text = Localization.Get ("quitGuild");
		
		if (whichPage == (int)GuildTabSwitcher.SubPageSelect.GuildMember)
		{
			navTitleBar.leftBtn.button.gameObject.SetActive (true);
			navTitleBar.sortBtn.button.gameObject.SetActive (true);
			List<SummonedPetFilterPopup.SortingEnum> list = MembersPanel.current_sortList;
			// An empty sort list gets JoinDate added so that list[0] exists; this changes the
			// members panel's own list.
			if (list.Count <= 0)
				list.Add (SummonedPetFilterPopup.SortingEnum.JoinDate);
			string str = SummonedPetFilterPopup.StringBySortingEnum (list [0]);
			navTitleBar.StartCoroutine (navTitleBar.playSortFilter (str));
		}
		else if (whichPage == (int)GuildTabSwitcher.SubPageSelect.GuildApply)
		{
			navTitleBar.leftBtn.button.gameObject.SetActive (false);
			navTitleBar.sortBtn.button.gameObject.SetActive (false);
		}
		
		navTitleBar.instructionBtn.onClick.RemoveAllListeners ();
		navTitleBar.instructionBtn.onClick.AddListener (ShowSystemInstruction);
		navTitleBar.instructionBtn.button.gameObject.SetActive (true);
		// From now on, tab switches toggle the title bar buttons directly.
		isTitleBarIn = true;
	}
	
	public override void TitleBarAfterOut ()
	{
		base.TitleBarAfterOut ();
		
		NavTitleBar navTitleBar = NavBar.Instance.navTitleBar;
		// Leaving hides the left and sort buttons that this page showed.
		navTitleBar.leftBtn.button.gameObject.SetActive (false);
		navTitleBar.sortBtn.button.gameObject.SetActive (false);
	}
	
	void RefreshLists()
	{
		MembersPanel.RefreshUI();
	}
	
	void ShowSystemInstruction()
	{
		Utility.ShowScrollAlertMessageBox (Localization.Get ("guild"), Localization.Get ("guildLobbyInstruction"), string.Empty);
	}
}

/*
 * A popup page with a status label and four service icons; after the base Start runs it calls
 * Setup, and it exposes one public bind method per service.
 */
using UnityEngine;

public class AccountBindingPopupPage : PopupPageContainer
{
	public UILabel status;

	public UISprite googleGamesIcon;

	public UISprite facebookIcon;

	public UISprite gameCenterIcon;

	public UISprite twitterIcon;

	private bool isGuest = true;

	protected override void Start()
	{
		base.Start();
		Setup();
	}

	public void Setup()
	{
	}

	public void BindGoogleGames()
	{
	}

	public void BindFacebook()
	{
	}

	public void BingGameCenter()
	{
	}

	public void BindTwitter()
	{
	}
}

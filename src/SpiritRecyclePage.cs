/*
 * Hosts two tabs, an exchange pet list and a shop, and two currencies, spirit and god spirit. mode
 * tracks the tab and shopType tracks the currency. The nav bar's left button calls SwitchShopType,
 * which relabels the tabs, the title and the button itself, then pushes the new type to both child
 * layers. Start wires the tab bar, the filter button and the balance label; setting redirectToGod
 * before Start opens the page in the god type. The shop layer raises refreshPetList after some
 * purchases, and this page rebuilds the pet list when the exchange tab is next shown.
 */
using UnityEngine;

public class SpiritRecyclePage : PageControllerBase
{
	public SpiritRecycleListPage petListLayer;
	public SpiritRecycleShopPage shopLayer;
	public TabBar tabBar;

	public GameObject petPrompt;
	public GameObject sortFilterPrefab;

	public UISprite pointSprite;
	public UILabel pointLabel;


	/// <summary>
	/// The values match tab indices, and onTabBarSelected compares the selected index with
	/// (int)mode.
	/// </summary>
	public enum SpiritRecycleMode
	{
		PetList = 0,
		Shop ,
	}

	public SpiritRecycleMode mode = SpiritRecycleMode.PetList;

	public SpiritRecycleMode Mode
	{
		get{return mode;}
		protected set
		{
			mode = value;
			switch(mode)
			{
			case SpiritRecycleMode.PetList:
				break;
			case SpiritRecycleMode.Shop:
				break;
			}
		}
	}

	public enum SpiritShopType
	{
		Pet = 0,
		God,
	}

	public SpiritShopType shopType = SpiritShopType.Pet;

	/// <summary>
	/// When true, Start flips the page from the default Pet type to God, and SwitchShopType sets
	/// the labels.
	/// </summary>
	public bool redirectToGod;

	public SpiritShopType ShopType
	{
		get{return shopType;}
		protected set
		{
			shopType = value;
			switch(shopType)
			{
			case SpiritShopType.Pet:
				break;
			case SpiritShopType.God:
				break;
			}
		}
	}


	public override void pageSignature ()
	{
		signature = PageSignature.SpiritRecyclePage;
	}

	void Start ()
	{
		tabBar.OnTabBarSelected = onTabBarSelected;

		ShowFilterBtn();
		UpdateCurrentPoint();

		if (redirectToGod)
		{
			SwitchShopType ();
		}
		else
		{
			// The left button is labelled with the other currency's shop, the one a click would
			// switch to.
			tabBar.TabBtns[0].TitleLabel.text = Localization.Get("SpiritExchange");
			tabBar.TabBtns[1].TitleLabel.text = Localization.Get("SpiritShop");
			NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("GodSpiritShop");
		}
	}

	public override void TitleBarAfterIn ()
	{
		base.TitleBarAfterIn ();

		// Listeners are cleared before adding, so repeated calls leave one handler on each button.
		NavBar.Instance.navTitleBar.leftBtn.onClick.RemoveAllListeners();
		NavBar.Instance.navTitleBar.leftBtn.onClick.AddListener(SwitchShopType);

		NavBar.Instance.navTitleBar.instructionBtn.onClick.RemoveAllListeners();
		NavBar.Instance.navTitleBar.instructionBtn.onClick.AddListener(OnClickInfoBtn);
		// The info button stays hidden until the exchange tab is selected.
		NavBar.Instance.navTitleBar.instructionBtn.SetActive(false);
	}

	public void ShowPetListPrompt(bool show)
	{
		petPrompt.SetActive(show);
	}

	public void ShowChangeButtonPrompt(bool show)
	{
		NavBar.Instance.navTitleBar.leftBtn.ShowNotice(show);
	}

	protected void onTabBarSelected(int selectedIndex)
	{
		// Re-selecting the current tab does nothing. The switch below writes the field directly
		// rather than the Mode property.
		if(selectedIndex == (int)mode)
			return;

		switch(selectedIndex)
		{
		case 0:
			mode = SpiritRecycleMode.PetList;
			Title = tabBar.TabBtns[0].TitleLabel.text;

			// The button names the opposite type for this tab. For example, on the God type tab 0
			// shows "SpiritExchange".
			if(ShopType == SpiritShopType.God)
			{
				NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("SpiritExchange");
			}
			else
			{
				NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("GodSpiritExchange");
			}

			petListLayer.gameObject.SetActive(true);
			shopLayer.gameObject.SetActive(false);
			NavBar.Instance.navTitleBar.sortBtn.SetActive(false);

			NavBar.Instance.navTitleBar.instructionBtn.SetActive(true);
			// The pet list is rebuilt only after it has been entered once and a shop purchase has
			// set the refresh flag. Clearing the flag here keeps the rebuild from repeating.
			if(!petListLayer.firstIn && shopLayer.refreshPetList)
			{
				petListLayer.Setup(ShopType);
				shopLayer.refreshPetList = false;
			}
			break;

		case 1:
			mode = SpiritRecycleMode.Shop;
			Title = tabBar.TabBtns[1].TitleLabel.text;

			if(ShopType == SpiritShopType.God)
			{
				NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("SpiritShop");
			}
			else
			{
				NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = Localization.Get("GodSpiritShop");
			}

			petListLayer.gameObject.SetActive(false);
			shopLayer.gameObject.SetActive(true);
			// Store data is requested on every shop-tab visit; the shop layer serves cached data
			// after the first load for each type.
			shopLayer.GetStoreData(ShopType);
			NavBar.Instance.navTitleBar.sortBtn.SetActive(true);

			NavBar.Instance.navTitleBar.instructionBtn.SetActive(false);
			NavBar.Instance.navTitleBar.rightBtn.button.gameObject.SetActive(false);

			ShowChangeButtonPrompt(false);
			break;
		}
	}



	/// <summary>
	/// Toggles between the two types. Tab titles, the page title and the button label all follow
	/// the new type, and the title and button also depend on which tab is open.
	/// </summary>
	public void SwitchShopType()
	{
		if(shopType == SpiritShopType.Pet)
		{
			ShopType = SpiritShopType.God;
			tabBar.TabBtns[0].TitleLabel.text = Localization.Get("GodSpiritExchange");
			tabBar.TabBtns[1].TitleLabel.text = Localization.Get("GodSpiritShop");
			NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = (mode == SpiritRecycleMode.PetList)?Localization.Get("SpiritExchange"):Localization.Get("SpiritShop");
			Title = (mode == SpiritRecycleMode.PetList)?Localization.Get("GodSpiritExchange"):Localization.Get("GodSpiritShop");

			pointSprite.spriteName = "UI_SHOP_celestials";
		}
		else if(shopType == SpiritShopType.God)
		{
			ShopType = SpiritShopType.Pet;
			tabBar.TabBtns[0].TitleLabel.text = Localization.Get("SpiritExchange");
			tabBar.TabBtns[1].TitleLabel.text = Localization.Get("SpiritShop");
			NavBar.Instance.navTitleBar.leftBtn.btnLabel.text = (mode == SpiritRecycleMode.PetList)?Localization.Get("GodSpiritExchange"):Localization.Get("GodSpiritShop");
			Title = (mode == SpiritRecycleMode.PetList)?Localization.Get("SpiritExchange"):Localization.Get("SpiritShop");
			pointSprite.spriteName = "UI_SHOP_charsoul";
		}

		// The balance and both layers are refreshed, including the layer that is hidden.
		UpdateCurrentPoint ();
		petListLayer.switchList(ShopType);
		shopLayer.GetStoreData(ShopType);
	}

	/// <summary>
	/// Shows the player's balance for the current type. The shop layer also calls this after a
	/// successful purchase.
	/// </summary>
	public void UpdateCurrentPoint()
	{
		switch (shopType)
		{
			case SpiritShopType.Pet:
				pointLabel.text = MainGameController.RunningGame.playerInfo.SpiritPoint.ToString();
			break;

			case SpiritShopType.God:
				pointLabel.text = MainGameController.RunningGame.playerInfo.GodSpiritPoint.ToString();
				break;
		}
	}


	void ShowFilterBtn()
	{
		NavBar.Instance.setupTitleBarMode(NavBar.TtileBarUIMode._1SortFilterButton,sortFilterPrefab, Localization.Get("Filter"),false);
		// Records the sort/filter title mode as this page's startup mode and routes the filter
		// button to the shop layer's popup handler.
		startupTitleUIMode = NavBar.TtileBarUIMode._1SortFilterButton;

		NavBar.Instance.sortFilterButton.openSortFilter = shopLayer.OpenSortFilterPopup;
	}

	public void OnClickInfoBtn()
	{
		Utility.ShowScrollAlertMessageBox(Localization.Get("SpiritShopInfo_Title"),Localization.Get("SpiritShopInfo_context"),Localization.Get("cancel"),null,NGUIText.Alignment.Left);
	}


}

/*
 * Lets the player pick how many units of a product to buy and hands that count to
 * OnConfirmPurchase. One of three SetupPageData overloads chooses how the price is paid: a
 * RewardType asset, an event point total passed in, or a game currency balance looked up by id.
 * Each overload fills the labels and ends in RefreshSum. RefreshSum prices the chosen amount,
 * lowers it until the player can afford it, and sets the button states. The add and minus clicks,
 * the held-button streams and player-info updates all lead back to it. Confirm and cancel restore
 * the product's Value and close through the base class.
 */
using UnityEngine;
using System;
using UniRx;

public class MultiPurchasePopup : PopupPageContainer{
	
	/// <summary>
	/// Called once on confirm with the final unit count; it is not called on cancel.
	/// </summary>
	public OnConfirmPurchaseDelegate OnConfirmPurchase;

	[SerializeField]protected UIButton m_BtnConfirm;
	[SerializeField]protected UIButton m_BtnCancel;
	[SerializeField]protected UILabel m_LabelConfirm;
	[SerializeField]protected UILabel m_LabelCancel;
	[SerializeField]protected UIButton m_BtnAdd;
	[SerializeField]protected UIButton m_BtnMinus;
	[SerializeField]public RewardIconController m_RewardIcon;
	[SerializeField]protected UILabel m_LabelConsume;
	[SerializeField]protected UILabel m_LabelMessage;
	[SerializeField]protected UILabel m_LabelItemName;
	[SerializeField]protected UILabel m_LabelPrice;//積分/水晶顯示
	[SerializeField]protected AssetIconModule m_AssetIcon;
	[SerializeField]protected AssetIconModule m_currencyAssetIcon;

    public UI2DSprite pointIcon;
    public UI2DSprite currencyPointIcon;
    public UILabel currencyLabel;

    public ImageFromFile imageFromFile;
	public UILabel descriptionLabel;
	public UILabel playerItemAmountLabel;
	public UILabel purchaseAmountLabel;
	public ImageFromFile bannerIcon;

	/// <summary>
	/// Chosen unit count. It starts at 1, and the minus paths clamp it to at least 1.
	/// </summary>
	private int _amount = 1; 
	/// <summary>
	/// Maximum unit count; 0 means no cap. RefreshSum also treats any value of 0 or less as
	/// uncapped in the amount label.
	/// </summary>
	private int _limit = 0;
	private int _cost = 0;
    /// <summary>
    /// -1 means affordability is checked against the player's asset of _costType. Any other value
    /// is a point balance snapshot taken at setup that the total is compared with.
    /// </summary>
    private int _currentPoint = -1;
	private RewardType _costType;
	private RewardData _productData;
	/// <summary>
	/// Product Value captured at setup; confirm and cancel write it back to _productData.
	/// </summary>
	private int _oriValue;
    /// <summary>
    /// Units already bought before this popup opened; the escalating price starts counting after
    /// them.
    /// </summary>
    private int _monthlyCount = 0;
    /// <summary>
    /// Per-step price increase. When it is nonzero it replaces the flat _cost pricing.
    /// </summary>
    private int _extraCost = 0;

    /// <summary>
    /// Asset count seen by the last RefreshSum, so OnUserUpdate can skip updates that did not
    /// change the balance.
    /// </summary>
    private int lastAssetAmount = 0;

    /// <summary>
    /// Sums value*_extraCost + (value-1)*_extraCost + ... + 1*_extraCost, which is
    /// _extraCost*value*(value+1)/2. For example, with _extraCost 10, MonthlyCost(3) = 30+20+10 =
    /// 60. A value of 0 returns 0.
    /// </summary>
    int MonthlyCost(int value)
    {
        if (value > 1)
        {
            return value * _extraCost + MonthlyCost(value - 1);
        }
        else
        {
            return value * _extraCost;
        }       
    }
    
    private void Awake() {
    
        base.Awake();
    }
    public void RefreshSum(){
		
		// Flat pricing: for example, _cost 50 and _amount 3 gives 150.
		int cal = _cost*_amount;
       
        if (_extraCost != 0)
        {
            // Escalating pricing charges only the new units. For example, with _extraCost 10,
            // _monthlyCount 2 and _amount 3, the result is MonthlyCost(5) - MonthlyCost(2) = 150 -
            // 30 = 120, which is 30+40+50.
            cal = MonthlyCost(_monthlyCount + _amount) - MonthlyCost(_monthlyCount);
        }

        lastAssetAmount = MainGameController.RunningGame.playerInfo.GetAssetCount(_costType, "");
        // With _currentPoint at -1 the player-info check decides. Otherwise the fixed balance from
        // setup is compared with the total.
        if ((_currentPoint == -1 && MainGameController.RunningGame.playerInfo.HasEnoughAsset(_costType, "", cal))|| _currentPoint>=cal)
        {
            m_LabelPrice.text = Converter.ColorString(cal.ToString(), EColor.WHITE);
            m_BtnConfirm.SetState(UIButtonColor.State.Normal, true);
            m_BtnConfirm.isEnabled = true;
        }
        else
        {
            // Clearing the flag ends any held-add stream, because its TakeWhile stops once the
            // amount can no longer be afforded.
            btnAddPress = false;
            // Steps the amount down one at a time and re-prices it until it is affordable. The
            // confirm button is disabled only when even 1 unit is too expensive.
            if (_amount > 1)
            {
                _amount--;
                RefreshSum();
                return;
            }
            m_BtnConfirm.SetState(UIButtonColor.State.Disabled, true);
            m_BtnConfirm.isEnabled = false;
            m_LabelPrice.text = Converter.ColorString(cal.ToString(), EColor.LIGHT_RED);

        }
        // The add button is disabled only at exactly the cap. The add paths clamp with Mathf.Min,
        // so the amount does not go past it.
        if (_limit != 0 && _amount == _limit)
        {
            m_BtnAdd.SetState(UIButtonColor.State.Disabled, true);
            m_BtnAdd.isEnabled = false;
        }
        else
        {
            m_BtnAdd.SetState(UIButtonColor.State.Normal, true);
            m_BtnAdd.isEnabled = true;
        }
		
		// Shows "3" with no cap, or "3/5" with a cap of 5.
		purchaseAmountLabel.text = _limit <=0? _amount.ToString() : _amount+"/"+_limit;
		
		Utility.AddRenderOrder(m_RewardIcon.gameObject, 300);
	}

	// Use this for initialization
	protected void Start () {
		// Runs the base Start, which starts the open animation, then sets the fixed localized
		// texts.
		base.Start();
		TitleLabel.text = Localization.Get("popup_purchase_confirm");
		m_LabelMessage.text = Localization.Get("choosePurchaseAmount");
        m_LabelCancel.text = Localization.Get("cancel");
        // Subscribes to player updates; OnClose removes this handler.
        MainGameController.RunningGame.playerInfo.OnUpdateInfo += OnUserUpdate;
	}
    public override void OnClose()
    {
        base.OnClose();
        MainGameController.RunningGame.playerInfo.OnUpdateInfo -= OnUserUpdate;
    }
    /// <summary>
    /// Refreshes the balance label. RefreshSum runs only when the asset count for _costType has
    /// changed since it was last recorded.
    /// </summary>
    private void OnUserUpdate()
    {
       
        UpdateCurrencyLabel(_costType);

        if (lastAssetAmount != MainGameController.RunningGame.playerInfo.GetAssetCount(_costType, ""))
        {
            lastAssetAmount = MainGameController.RunningGame.playerInfo.GetAssetCount(_costType, "");
            RefreshSum();
        }
    }

    /// <summary>
    /// Cost types not listed in the switch leave currencyLabel unchanged. The point and
    /// game-currency overloads rely on this, because they set the label themselves.
    /// </summary>
    public void UpdateCurrencyLabel(RewardType costType)
    {
        var playerInfo = MainGameController.RunningGame.playerInfo;
        switch (costType)
        {
            case RewardType.Coin:
                currencyLabel.text = playerInfo.CoinsAmount.ToString();
                break;
            case RewardType.Gem:
                currencyLabel.text = playerInfo.GemsAmount.ToString();
                break;
            case RewardType.Honor:
                currencyLabel.text = playerInfo.HonorCrystalAmout.ToString();
                break;
            case RewardType.GuildCoin:
                currencyLabel.text = playerInfo.GuildCoin.ToString();
                break;
			case RewardType.SpiritPoint:
				currencyLabel.text = playerInfo.SpiritPoint.ToString();
				break;
			case RewardType.GodSpiritPoint:
				currencyLabel.text = playerInfo.GodSpiritPoint.ToString();
				break;
			case RewardType.PVPTowerPoint:
				currencyLabel.text = playerInfo.PVPTowerPoint.ToString();
				break;
            case RewardType.Wheel_Coin:
                currencyLabel.text = playerInfo.WheelRecord.coin.Value.ToString();
                break;
            case RewardType.DeathMatchPoint:
                currencyLabel.text = playerInfo.DeathMatchPoint.ToString();
                break;
            case RewardType.Gold:
                currencyLabel.text = playerInfo.Gold.Value.ToString();
                break;
        }
    }
	/// <summary>
	/// Sets up payment with a player asset of CostType. It shows the asset icons, hides the point
	/// icons and sets _currentPoint to -1 so RefreshSum checks player info. The branch chain below
	/// chooses what playerItemAmountLabel shows for the product type.
	/// </summary>
	public void SetupPageData(RewardType CostType, int BaseCost, RewardData Product, int Limit = 0,int extraCost=0,int monthlyCount=0) 
	{
		_costType = CostType;
		_cost = BaseCost;
		_productData = Product;
		_limit = Limit;
		_oriValue = _productData.Value;
        _extraCost = extraCost;
        _monthlyCount = monthlyCount;

        m_AssetIcon.gameObject.SetActive(true);
        m_currencyAssetIcon.gameObject.SetActive(true);

        pointIcon.gameObject.SetActive(false);
        currencyPointIcon.gameObject.SetActive(false);

		m_LabelItemName.text = Converter.GetAssetName( _productData.RewardType , _productData.AssetId  );
        m_AssetIcon.AssetType = _costType;
        m_currencyAssetIcon.AssetType = _costType;
		
		UpdateCurrencyLabel(CostType);
        _currentPoint = -1;

		// The pet fragment count comes from the server pet table, and "0" is shown when the id is
		// missing.
		if (Product.RewardType == RewardType.PetFragment)
		{
		    playerItemAmountLabel.text = ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(Product.AssetId)?
                ServerSettingManager.Instance.dict_AllPetBaseInfo[Product.AssetId].starSoul.ToString():"0";
		}
        else if (Product.RewardType == RewardType.GodFragment)
        {
            // Shows the owned god's starSoul if the god is in GodPetList, otherwise the server
            // table's entry. The server table is indexed without a key check, so the id must be
            // present there.
            playerItemAmountLabel.text = !MainGameController.RunningGame.playerInfo.GodPetList.ContainsKey(Product.AssetId) ? 
                ServerSettingManager.Instance.dict_AllGodBaseInfo[Product.AssetId].starSoul.ToString() : 
                MainGameController.RunningGame.playerInfo.GodPetList[Product.AssetId].starSoul.ToString();

        }
        else if (Product.RewardType == RewardType.Coin ||
                Product.RewardType == RewardType.Gem||
                Product.RewardType==RewardType.Gold)
        {
            // For coins, gems and gold the "choose amount" message is hidden and
            // playerItemAmountLabel is left unchanged.
            m_LabelMessage.gameObject.SetActive(false);
        }
        else if (Product.RewardType == RewardType.Glyph)
        {
            m_LabelMessage.gameObject.SetActive(false);
        }
        else if (Product.RewardType == RewardType.Wheel_Chip)
        {
            playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.WheelRecord.chip.Value.ToString();
        }
        else if (Product.RewardType == RewardType.GameCurrency &&
                MainGameController.RunningGame.playerInfo.gameCurrency.ContainsKey(Product.AssetId))
        {
            playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.gameCurrency[Product.AssetId].ToString();
        }
        else 
		{
		    // Any other product shows the owned item quantity, or "0" if the item is not in
		    // itemDict.
		    playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(Product.AssetId) ? 
                MainGameController.RunningGame.playerInfo.itemDict[Product.AssetId].ItemQTY.ToString() : "0";
		}
		
		descriptionLabel.text = GetDescription(Product);
		
		m_RewardIcon.SetupRewardData(_productData);
		RefreshSum();
	}

   

    /// <summary>
    /// Sets up payment with event points. The balance is passed in and fixed for this popup.
    /// _costType is set to EventCurrecny, so UpdateCurrencyLabel and the asset-count checks from
    /// player updates do not match this balance.
    /// </summary>
    public void SetupPageData(string pointID, int currentPoint, int BaseCost, RewardData Product, int Limit = 0, int extraCost = 0, int monthlyCount = 0)
    {
        this._currentPoint = currentPoint;
        _cost = BaseCost;
        _productData = Product;
        _limit = Limit;
        _oriValue = _productData.Value;
        _extraCost = extraCost;
        _monthlyCount = monthlyCount;
        _costType = RewardType.EventCurrecny;
        m_LabelItemName.text = Converter.GetAssetName(_productData.RewardType, _productData.AssetId);

        m_AssetIcon.gameObject.SetActive(false);
        m_currencyAssetIcon.gameObject.SetActive(false);

        pointIcon.gameObject.SetActive(true);
        currencyPointIcon.gameObject.SetActive(true);

        // The same sprite is used for the price icon and the balance icon.
        pointIcon.sprite2D = Converter.GetEventPointIcon(pointID);
        currencyPointIcon.sprite2D = pointIcon.sprite2D;

        currencyLabel.text = _currentPoint.ToString();

        if (Product.RewardType == RewardType.PetFragment)
        {
            playerItemAmountLabel.text = ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(Product.AssetId) ?
                ServerSettingManager.Instance.dict_AllPetBaseInfo[Product.AssetId].starSoul.ToString() : "0";
        }
        else if (Product.RewardType == RewardType.GodFragment)
        {
            playerItemAmountLabel.text = !MainGameController.RunningGame.playerInfo.GodPetList.ContainsKey(Product.AssetId) ? 
                ServerSettingManager.Instance.dict_AllGodBaseInfo[Product.AssetId].starSoul.ToString() : 
                MainGameController.RunningGame.playerInfo.GodPetList[Product.AssetId].starSoul.ToString();
        }
        else if (Product.RewardType == RewardType.Coin ||
                Product.RewardType == RewardType.Gem||
                Product.RewardType==RewardType.Gold)
        {
            m_LabelMessage.gameObject.SetActive(false);
        }
        else if (Product.RewardType == RewardType.Wheel_Chip)
        {
            playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.WheelRecord.chip.Value.ToString();
        }
        else if (Product.RewardType == RewardType.GameCurrency &&
                MainGameController.RunningGame.playerInfo.gameCurrency.ContainsKey(Product.AssetId))
        {
            playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.gameCurrency[Product.AssetId].ToString();
        }
        else
        {
            playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(Product.AssetId) ?
                MainGameController.RunningGame.playerInfo.itemDict[Product.AssetId].ItemQTY.ToString() : "0";
        }

        descriptionLabel.text = GetDescription(Product);

        m_RewardIcon.SetupRewardData(_productData);
        RefreshSum();
    }



    /// <summary>
    /// Sets up payment with a game currency. The balance is read once from gameCurrency, and 0 is
    /// used when the id is missing. The icon path is looked up in dict_GameCurrencySetting without
    /// a key check, so currencyId must be present there.
    /// </summary>
    public void SetupPageData(string currencyId, int BaseCost, RewardData Product, int Limit = 0, int extraCost = 0, int monthlyCount = 0)
    {
        _currentPoint = MainGameController.RunningGame.playerInfo.gameCurrency.ContainsKey(currencyId)?
            MainGameController.RunningGame.playerInfo.gameCurrency[currencyId]:0;
        _cost = BaseCost;
        _costType = RewardType.GameCurrency;
        
        _productData = Product;
        _limit = Limit;
        _oriValue = _productData.Value;
        _extraCost = extraCost;
        _monthlyCount = monthlyCount;
        m_LabelItemName.text = Converter.GetAssetName(_productData.RewardType, _productData.AssetId);

        m_AssetIcon.gameObject.SetActive(false);
        m_currencyAssetIcon.gameObject.SetActive(false);

        pointIcon.gameObject.SetActive(true);
        currencyPointIcon.gameObject.SetActive(true);

        pointIcon.sprite2D =
            AssetsManager.CreateSpriteFromDocumentPath(
                ServerSettingManager.Instance.dict_GameCurrencySetting[currencyId].iconPath, true);
        currencyPointIcon.sprite2D = pointIcon.sprite2D;

        currencyLabel.text = _currentPoint.ToString();

        if (Product.RewardType == RewardType.PetFragment)
        {
            playerItemAmountLabel.text = ServerSettingManager.Instance.dict_AllPetBaseInfo.ContainsKey(Product.AssetId) ?
                ServerSettingManager.Instance.dict_AllPetBaseInfo[Product.AssetId].starSoul.ToString() : "0";
        }
        else if (Product.RewardType == RewardType.GodFragment)
        {
            playerItemAmountLabel.text = !MainGameController.RunningGame.playerInfo.GodPetList.ContainsKey(Product.AssetId) ?
                ServerSettingManager.Instance.dict_AllGodBaseInfo[Product.AssetId].starSoul.ToString() :
                MainGameController.RunningGame.playerInfo.GodPetList[Product.AssetId].starSoul.ToString();
        }
        else if (Product.RewardType == RewardType.Coin ||
                Product.RewardType == RewardType.Gem||
                Product.RewardType==RewardType.Gold)
        {
            m_LabelMessage.gameObject.SetActive(false);
        }
        else if (Product.RewardType == RewardType.Wheel_Chip)
        {
            playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.WheelRecord.chip.Value.ToString();
        }
        else if (Product.RewardType == RewardType.GameCurrency &&
                MainGameController.RunningGame.playerInfo.gameCurrency.ContainsKey(currencyId))
        {
            playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.gameCurrency[currencyId].ToString();
        }
        else
        {
            playerItemAmountLabel.text = MainGameController.RunningGame.playerInfo.itemDict.ContainsKey(Product.AssetId) ?
                MainGameController.RunningGame.playerInfo.itemDict[Product.AssetId].ItemQTY.ToString() : "0";
        }

        descriptionLabel.text = GetDescription(Product);

        m_RewardIcon.SetupRewardData(_productData);
        RefreshSum();
    }
    
	/// <summary>
	/// Returns only the description string for the reward type; the title it builds in text is not
	/// returned. Pet rewards and types not listed return an empty string.
	/// </summary>
	public string GetDescription(RewardData rewardData)
	{
		string text = string.Empty;
		string description = string.Empty;

		switch(rewardData.RewardType)
		{
			case RewardType.Coin:
			case RewardType.Gem:
			case RewardType.AP:
			case RewardType.BP:
			case RewardType.SuccinctStone:
			case RewardType.Honor:
			case RewardType.OblationPoint:
			case RewardType.GuildExp:
			case RewardType.GuildCoin:
            case RewardType.Gold:
				text = Localization.Get(rewardData.RewardType.ToString() + "_title");
				description = Localization.Get(rewardData.RewardType.ToString() + "_description");
				break;
			case RewardType.PetFragment:
			case RewardType.Pet:
                GameEngine_Pet.CharacterBaseInfo_v2 description_Level = RewardData.FindPetDataByRewardData(rewardData);
				if(rewardData.RewardType == RewardType.Pet)
				{
                    text = description_Level.Name;
					description = string.Empty;
				}
				else
				{
                    text = string.Format(Localization.Get(rewardData.RewardType.ToString() + "_title"),description_Level.Name);
					description = Localization.Get(rewardData.RewardType.ToString() + "_description");
				}
				break;
			case RewardType.GodPet:
                GameEngine_Pet.GodBaseInfo description_BaseInfo = RewardData.FindGodDataByRewardData(rewardData);
                text = string.Format(description_BaseInfo.Name);
				description = Localization.Get(rewardData.RewardType.ToString() + "_description");
				break;
			case RewardType.GodFragment:
                GameEngine_Pet.GodBaseInfo godTemp = RewardData.FindGodDataByRewardData(rewardData);
                text = string.Format(Localization.Get(rewardData.RewardType.ToString() + "_title"), godTemp.Name);
				description = Localization.Get(rewardData.RewardType.ToString() + "_description");
				break;
			case RewardType.AccExp:
				text = Localization.Get(rewardData.RewardType.ToString() + "_title");
				description = string.Format(Localization.Get(rewardData.RewardType.ToString() + "_description"),MainGameController.RunningGame.playerInfo.CurrentLevelBaseExp, MainGameController.RunningGame.playerInfo.NextLevelBaseExp);
				break;
			case RewardType.Item:
				ItemData itemData = RewardData.FindItemDataByRewardData(rewardData);
				text = itemData.ItemName;
				// Turns literal backslash-n sequences in the stored item text into real line
				// breaks.
				description = itemData.Description.Replace("\\n","\n");
				break;
			case RewardType.Glyph:
				GlyphInfo glyphData = InfoManagerOf<GlyphInfo>.instance.Get(rewardData.AssetId);
				text = glyphData.name;
				description = glyphData.description;
				break;
            case RewardType.Wheel_Chip:
                description = Localization.Get("wheel_chip");
                break;
			default:
				text = string.Empty;
				description = string.Empty;
				break;

		}

		return description;
	}
	
	public int TotalPurchaseAmount
	{
		get { return _amount; }
	}

    public bool btnAddPress = false;
    public bool btnMinusPress = false;
    /// <summary>
    /// Starts a stream that runs every frame while the button is held. x counts frames from the
    /// start of the stream, and AddTo disposes the stream with this component.
    /// </summary>
    public void OnBtnAddPress()
    {
        btnAddPress = true;
        Observable.EveryUpdate()
                    .TakeWhile(x => btnAddPress == true)
                    .Subscribe(x =>
                    {
                        // Ignores about the first 31 frames so that a short press does not repeat.
                        if (x <= 30)
                        {
                            return;
                        }

                        // Increments and then clamps. For example, with _limit 5 and _amount 5, ++
                        // gives 6 and Mathf.Min brings it back to 5.
                        _amount = _limit != 0 ? Mathf.Min(_limit, ++_amount) : ++_amount;

                        RefreshSum();

                    }).AddTo(this);
    }
	/// <summary>
	/// Clearing the flag makes TakeWhile complete the repeat stream on its next frame.
	/// </summary>
	public void OnBtnAddRelease()
	{
        btnAddPress = false;
       
	}

    public void OnBtnAddClicked() {
    	SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
		
		_amount = _limit!=0?Mathf.Min(_limit,++_amount):++_amount;
		
		RefreshSum();
	}
    /// <summary>
    /// Decrements and then clamps, so 1 stays at 1.
    /// </summary>
    public void OnBtnMinusClicked(){
    	SoundManger.PlaySound(SoundManger.SoundEffectType.btn_valueChange);
		
		_amount = Mathf.Max(1,--_amount);
		
		RefreshSum();
	}
    /// <summary>
    /// Same hold-to-repeat scheme as OnBtnAddPress, stepping down. The stream stops when
    /// OnBtnMinusRelease clears the flag.
    /// </summary>
    public void OnBtnMinusPress()
    {
        btnMinusPress = true;
        Observable.EveryUpdate()
                    .TakeWhile(x => btnMinusPress == true)
                    .Subscribe(x =>
                    {
                        if (x <= 30)
                        {
                            return;
                        }

                        _amount = Mathf.Max(1, --_amount);

                        RefreshSum();

                    }).AddTo(this);
    }
	public void OnBtnMinusRelease()
	{
        btnMinusPress = false;
		
	}
	
	
	/// <summary>
	/// Restores the product Value, reports the amount, then closes. The callback runs before the
	/// close animation starts.
	/// </summary>
	public void OnBtnConfirmClicked()
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_confirm);

		if (_productData != null) {
			_productData.Value = _oriValue;
		}
		
		if( OnConfirmPurchase != null )
		{
			OnConfirmPurchase(TotalPurchaseAmount);
		}

		OnClose();
	}
	
	public void OnBtnCancelClicked()
	{
        SoundManger.PlaySound(SoundManger.SoundEffectType.btn_cancel);

		if (_productData != null) {
			_productData.Value = _oriValue;
		}
		OnClose();
	}


	public delegate void OnConfirmPurchaseDelegate(int totalAmount);
	
	
}

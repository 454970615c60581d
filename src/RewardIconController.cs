/*
 * Drives one reward slot in the UI. SetupRewardData, SetPetIcon, SetGodIcon, or SetupIconByKind
 * followed by SetupIconByItemId, switches the child sprites and labels to match a reward and fills
 * in the amount label. Further setters add status overlays such as claim masks, order badges and
 * remaining stock. Start attaches press and release triggers to both this object and the pet icon,
 * so a press on either calls onPressed. onPressed records the pointer and starts a coroutine,
 * which opens the shared tooltip with a localized title and description from rewardData if the
 * pointer is still down near where it went down. onReleased stops that coroutine and hides the
 * tooltip, and enabling or destroying the slot hides it too; rewardData is the state shared by
 * setup and tooltip code.
 */
using UnityEngine;
using System.Collections;

public class RewardIconController : MonoBehaviour {

	/// <summary>
	/// Callback signature for iconClicked; the handler receives the clicked slot, so one handler
	/// can serve many slots.
	/// </summary>
	public delegate void IconClickedDelegate(RewardIconController itemIcon);
	/// <summary>
	/// Invoked by iconClicked only when non-null; left null, clicks are ignored.
	/// </summary>
	public IconClickedDelegate 	_iconClicked;
	/// <summary>
	/// The last reward passed to SetupRewardData; showToolTip reads it, and a null value suppresses
	/// the tooltip.
	/// </summary>
	public RewardData 			rewardData;
	public UISprite 			BGSprite;
	public UISprite 			itemBound;
	public UISprite 			petGodBound;
	public UISprite 			petGodFrag;
	public UILabel 				lb_QTY;
	public PetIconController_v2 petIcon;
	public GlyphIcon 			glyphIcon;
	public UISprite 			CommonIconSprite;
	public UILabel 				CommonAmountLabel;
	public UISprite 			PVPTowerIconSprite;
	public UISprite 			DeathMatchIconSprite;
	public UISprite 			Mask;
	public UI2DSprite 			petGodSprite;
	public UISprite 			petGodProperty;
	public UISprite 			petGodRarity;
    public GameObject           bgSprite;
    public GameObject           extraIcon;      // extra sweep reward
    public UISprite             WheelSprite;   // Lottery Wheel sweep reward

    /// <summary>
    /// Set only by SetRewardOrderIcon and read back by GetRewardOrder; it stays zero until then.
    /// </summary>
    int             rewardOrder;
    public UISprite rewardOrderIcon;

    public GameObject getIcon;          //胜利后显示的领取标志

    public GameObject mainIcon;         //dream island：幸运大奖
    public GameObject soldOutIcon;      //dream island：已卖完
	public GameObject canGetMask;       //已完成但未领取时，显示遮罩
	public UILabel remainQtyLabel;
	/// <summary>
	/// When true, onPressed returns before starting the tooltip coroutine.
	/// </summary>
	public bool disablePopupTips;
    public bool closePopupFirst;
    public bool canShowToolTip;
    public float pressTime;
    /// <summary>
    /// Pointer position captured at press time, later compared with the position seen when the
    /// coroutine runs.
    /// </summary>
    public Vector2 mousePosition = Vector2.zero;
    /// <summary>
    /// Pointer position seen by the coroutine, or a far-off placeholder when the left button is up.
    /// </summary>
    public Vector2 currentInputPos = Vector2.zero;
    /// <summary>
    /// Touch captured at press time; the tooltip is later anchored to the widget on its current
    /// object.
    /// </summary>
    private UICamera.MouseOrTouch touch;
    /// <summary>
    /// Handle of the running tooltip coroutine, kept so onReleased can stop that exact instance.
    /// </summary>
    private Coroutine   showToolTips;

	/// <summary>
	/// Read-only access to rewardData; null until SetupRewardData runs.
	/// </summary>
	public RewardData MyRewardData
	{
		get { 
			return rewardData;
		}
	}

    /// <summary>
    /// Loads an item icon from a document path; SetupRewardData assigns the result only when it is
    /// not null, so a failed load keeps the previous sprite.
    /// </summary>
    Sprite getIconSprite(string key)
    {
        return AssetsManager.CreateSpriteFromDocumentPath(key);
    }


    #region Unity Function

    /// <summary>
    /// Ensures this object and the pet icon each have an event trigger and a collider, then hooks
    /// both to the same press and release handlers. Collider auto-resize is turned on only when the
    /// collider is created here, which needs a UIWidget on that object, and petIcon must be
    /// assigned for the calls below.
    /// </summary>
    void Start()
    {
		if (gameObject.GetComponent<UIEventTrigger>() == null)
		{
			gameObject.AddComponent<UIEventTrigger>();
		}

		if (gameObject.GetComponent<BoxCollider>() == null)
		{
			gameObject.AddComponent<BoxCollider>();
			gameObject.GetComponent<UIWidget>().autoResizeBoxCollider = true;
		}	

		if (this.petIcon.GetComponent<UIEventTrigger>() == null)
		{
			this.petIcon.gameObject.AddComponent<UIEventTrigger>();
		}

		if (this.petIcon.GetComponent<BoxCollider>() == null)
		{
			this.petIcon.gameObject.AddComponent<BoxCollider>();
			this.petIcon.GetComponent<UIWidget>().autoResizeBoxCollider = true;
		}

        // Both triggers feed the same handlers, so pressing the pet portrait behaves like pressing
        // the slot itself.
        EventDelegate.Add(GetComponent<UIEventTrigger>().onPress, onPressed);
        EventDelegate.Add(GetComponent<UIEventTrigger>().onRelease, onReleased);

        EventDelegate.Add(this.petIcon.GetComponent<UIEventTrigger>().onPress, onPressed);
        EventDelegate.Add(this.petIcon.GetComponent<UIEventTrigger>().onRelease, onReleased);
    }

	void Update () {
	}

    /// <summary>
    /// Hides any shared tooltip when this slot is shown, and OnDestroy does the same on removal, so
    /// a tooltip from an earlier press does not stay open.
    /// </summary>
    void OnEnable()
    {
        ToolTip.hiddenToolTip();
    }

    void OnDestroy()
    {
        ToolTip.hiddenToolTip();
    }

    #endregion


	/// <summary>
	/// Shows a pet directly without storing rewardData, so the tooltip keeps describing the
	/// previous reward, or none. Fragments use the fragment-reward icon mode and a count label, and
	/// the rarity badge is hidden for fragments only.
	/// </summary>
	public void SetPetIcon( GameEngine_Pet.CharacterBaseInfo_v2 pet , bool isFragment , int fragment = 1)
	{
		CommonIconSprite.gameObject.SetActive( false );
		petIcon.gameObject.SetActive( true );
		petGodBound.gameObject.SetActive( false );
		itemBound.gameObject.SetActive( false );

        if (bgSprite)
        {
            bgSprite.SetActive(false);
        }

		if( glyphIcon != null)
		{
			glyphIcon.gameObject.SetActive( false );
		}

		if( isFragment )
		{
			// Counts below one are clamped. A fragment of 0 becomes 1, and because the label needs
			// more than one it stays hidden; a fragment of 5 shows "5".
			if(fragment < 1)
			{
				fragment = 1;
			}

			petIcon.setupIcon(pet, PetIconController_v2.Mode.PetFragmentReward,false,true,false);
			CommonAmountLabel.gameObject.SetActive( fragment > 1 );
			CommonAmountLabel.text = fragment.ToString();
		}
		else
		{
			petIcon.setupIcon(pet, PetIconController_v2.Mode.Normal,false,true,false);
			CommonAmountLabel.gameObject.SetActive( false );
		}

		if( petIcon.rarity != null)
		{
			petIcon.rarity.gameObject.SetActive( !isFragment );
		}

		petIcon.activateInUseLabel( false );
	}

	/// <summary>
	/// Shows a god from its base info, also without touching rewardData. The amount label is first
	/// shown for any fragment, then overridden below by the count check.
	/// </summary>
	public void SetGodIcon( GameEngine_Pet.GodBaseInfo god , bool isFragment = true , int fragment = 1 , bool forceShowFrag = false )
	{
		CommonIconSprite.gameObject.SetActive( false );
		CommonAmountLabel.gameObject.SetActive( isFragment );
		petIcon.gameObject.SetActive( false );
		petGodBound.gameObject.SetActive( true );
		itemBound.gameObject.SetActive( false );

		if( glyphIcon != null)
		{
			glyphIcon.gameObject.SetActive( false );
		}

		if (bgSprite)
		{
			bgSprite.SetActive(false);
		}

		// Without properties the element stays ANY_COLOR; otherwise the first property ID is cast
		// to a BlockType that picks the element sprite.
		BlockType type = BlockType.ANY_COLOR;
		if( god.PropertyList != null && god.PropertyList.Count > 0)
		{
			type = (BlockType)god.PropertyList[0].ID;
		}

		petGodSprite.sprite2D = AssetsManager.CreateGodIconSpriteWithPetId(god.pet_id);
		petGodProperty.spriteName = Utility.getPropertySpriteName(type);

		if (BGSprite != null)
		{
			BGSprite.gameObject.SetActive(false);
		}

		if( isFragment )
		{
			// forceShowFrag keeps the fragment badge on even for a single fragment, while the
			// count label still needs more than one. A fragment of 1 with forceShowFrag shows the
			// badge and no number.
			petGodFrag.gameObject.SetActive( forceShowFrag || fragment > 1 );
			CommonAmountLabel.gameObject.SetActive( fragment > 1);
			CommonAmountLabel.text = fragment.ToString();
		}
		else
		{
			petGodFrag.gameObject.SetActive( false );
		}
	}

    /// <summary>
    /// Switches the slot to the layout for rewardData.RewardType and stores the reward for the
    /// tooltip. Shared overlays are reset first, then one branch shows its own widgets; widgets a
    /// branch does not mention keep whatever state an earlier setup left. A type with no branch
    /// changes only the reset overlays, and the component must carry a UI2DSprite because most
    /// branches clear or set its sprite.
    /// </summary>
    public void SetupRewardData(RewardData rewardData)
    {
        this.rewardData = rewardData;

        //          item default border
        this.itemBound.spriteName = "CharacterIcon_Border_Lv1";

        if( glyphIcon != null)
        {
            glyphIcon.gameObject.SetActive( false );
        }

		if( PVPTowerIconSprite != null)
		{
			PVPTowerIconSprite.gameObject.SetActive( false );
		}

		if (DeathMatchIconSprite != null)
		{
			DeathMatchIconSprite.gameObject.SetActive(false);
		}

		if (WheelSprite != null)
		{
			WheelSprite.gameObject.SetActive(false);
		}

		if (bgSprite)
		{
			bgSprite.SetActive(true);
		}

		// The extra-sweep marker follows isExtra for every reward type, before any branch runs.
		if (extraIcon != null)
		{
			extraIcon.SetActive(rewardData.isExtra);
		}

        // Pets and pet fragments draw through petIcon, so the background, common sprite and item
        // border are hidden and the slot's own sprite is cleared.
        if (rewardData.RewardType == RewardType.Pet || rewardData.RewardType == RewardType.PetFragment )
        {
            if (bgSprite)
            {
                bgSprite.SetActive(false);
            }

            this.CommonIconSprite.gameObject.SetActive(false);
            this.CommonAmountLabel.gameObject.SetActive(false);

            this.petIcon.gameObject.SetActive(true);
            this.itemBound.gameObject.SetActive(false);

        	this.GetComponent<UI2DSprite>().sprite2D = null;

			if( rewardData.RewardType == RewardType.Pet)
			{
				this.petIcon.setupIcon(RewardData.FindPetDataByRewardData(rewardData),PetIconController_v2.Mode.Normal,false,true,false);
				this.petIcon.activateInUseLabel(false);
                // Star sprites are switched off for whole-pet rewards.
                this.petIcon.starList.ForEach(x=>x.enabled=false);

			}
			else
			{
				this.petIcon.setupIcon(RewardData.FindPetDataByRewardData(rewardData),PetIconController_v2.Mode.PetFragmentReward,false,true,false);
                this.CommonAmountLabel.gameObject.SetActive(true);
                this.CommonAmountLabel.text = rewardData.Value.ToString();

				if( this.petIcon.rarity != null)
				{
					this.petIcon.rarity.gameObject.SetActive( false );
				}

				// The count label is placed 100 depth units above the pet icon so it draws on top;
				// an icon depth of 12 gives a label depth of 112.
				int iconDepth = petIcon.GetComponent<UIWidget>().depth;
				this.CommonAmountLabel.depth = iconDepth + 100;
			}

            if (this.petGodBound != null)
            {
                this.petGodBound.gameObject.SetActive(false);
            }
            if (this.petGodSprite != null)
            {
                this.petGodSprite.gameObject.SetActive(false);
            }
        }
        else if (rewardData.RewardType == RewardType.Gem ||
			   rewardData.RewardType == RewardType.Stamina ||
			   rewardData.RewardType == RewardType.AP ||
			   rewardData.RewardType == RewardType.BP ||
			   rewardData.RewardType == RewardType.AccExp ||
			   rewardData.RewardType == RewardType.SuccinctStone ||
			   rewardData.RewardType == RewardType.GuildCoin ||
			   rewardData.RewardType == RewardType.Honor ||
			   rewardData.RewardType == RewardType.SpiritPoint ||
			   rewardData.RewardType == RewardType.GodSpiritPoint ||
			   rewardData.RewardType == RewardType.PVPTowerPoint ||
			   rewardData.RewardType == RewardType.DeathMatchPoint ||
               rewardData.RewardType == RewardType.Gold ||
               rewardData.RewardType == RewardType.WhatSex_Energy)

        {
            // Currency-like rewards share CommonIconSprite and the item border, and the chain
            // below picks a sprite name for each type.
            this.petIcon.gameObject.SetActive(false);
			this.CommonIconSprite.gameObject.SetActive(true);
            this.itemBound.gameObject.SetActive(true);

			if( rewardData.RewardType == RewardType.Gem)
			{
				CommonIconSprite.spriteName = "UI_PVP_Diamond_Big";
			}
			else if( rewardData.RewardType == RewardType.Stamina)
			{
				CommonIconSprite.spriteName = "SystemIcon_Energy_big";
			}
			else if (rewardData.RewardType == RewardType.SuccinctStone)
			{
		        CommonIconSprite.spriteName = "Icon_WakeStone";
			}
			else if (rewardData.RewardType == RewardType.Honor)
			{
				CommonIconSprite.spriteName = "UI_PVP_HonorCrystal";
			}
			else if (rewardData.RewardType == RewardType.AccExp)
			{
				CommonIconSprite.spriteName = "XP";
			}
			else if (rewardData.RewardType == RewardType.AP)
			{
				CommonIconSprite.spriteName = "AP_Big";
			}
			else if (rewardData.RewardType == RewardType.GuildCoin)
			{
				CommonIconSprite.spriteName = "Icon_Guild_coin";
			}
			else if (rewardData.RewardType == RewardType.SpiritPoint)
            {
                CommonIconSprite.spriteName = "UI_SHOP_charsoul";
            }
            else if (rewardData.RewardType == RewardType.GodSpiritPoint)
            {
                CommonIconSprite.spriteName = "UI_SHOP_celestials";
            }
            else if (rewardData.RewardType == RewardType.PVPTowerPoint)
			{
				// The point types use their own dedicated sprite, so the common sprite shown above
				// is hidden again; if the dedicated sprite is not assigned, no icon appears.
				CommonIconSprite.gameObject.SetActive (false);
				if( PVPTowerIconSprite != null)
				{
					PVPTowerIconSprite.gameObject.SetActive (true);
				}
			}
			else if (rewardData.RewardType == RewardType.DeathMatchPoint)
			{
				CommonIconSprite.gameObject.SetActive(false);
				if( DeathMatchIconSprite != null)
				{
					DeathMatchIconSprite.gameObject.SetActive(true);
				}
			}
            else if (rewardData.RewardType == RewardType.Gold)
            {
                CommonIconSprite.spriteName = "SystemIcon_Coin_big";
            }
            else if (rewardData.RewardType == RewardType.WhatSex_Energy)
            {
                CommonIconSprite.spriteName = "M_coin_item";
            }

            // Every type in this group shows its Value, including zero.
            this.CommonAmountLabel.gameObject.SetActive(true);
            this.CommonAmountLabel.text = rewardData.Value.ToString();

			this.GetComponent<UI2DSprite>().sprite2D = null;

            if (this.petGodBound != null)
            {
                this.petGodBound.gameObject.SetActive(false);
            }
            if (this.petGodSprite != null)
            {
                this.petGodSprite.gameObject.SetActive(false);
            }
        }
		else if (rewardData.RewardType == RewardType.EventCurrecny)
        {
            this.petIcon.gameObject.SetActive(false);
            this.itemBound.gameObject.SetActive(true);

			// The icon comes from Converter rather than from an atlas sprite name, and it is drawn
			// on the slot's own sprite.
			this.GetComponent<UI2DSprite>().sprite2D = Converter.GetEventPointIcon(string.Empty);

			this.CommonIconSprite.gameObject.SetActive(false);
			this.CommonAmountLabel.gameObject.SetActive(true);
			this.CommonAmountLabel.text = rewardData.Value.ToString();

            if (this.petGodBound != null)
            {
                this.petGodBound.gameObject.SetActive(false);
            }
            if (this.petGodSprite != null)
            {
                this.petGodSprite.gameObject.SetActive(false);
            }
        }
        else if ( rewardData.RewardType == RewardType.Item)
        {
            this.petIcon.gameObject.SetActive(false);
            this.itemBound.gameObject.SetActive(true);

			// If no item data is found, the slot sprite keeps its earlier image and the border
			// keeps the default set at the top. A null loaded sprite likewise leaves the old
			// image.
			ItemData info = RewardData.FindItemDataByRewardData( rewardData );
			if( info != null)
			{
				Sprite sprite = getIconSprite(info.ItemIconPath);
				if(sprite != null)
				{
					this.GetComponent<UI2DSprite>().sprite2D = sprite;
				}

                // Quality selects the border: quality 3 gives "CharacterIcon_Border_Lv3", while 0
                // or below falls back to level 1.
                if (info.ItemQuality > 0)
                    itemBound.spriteName = "CharacterIcon_Border_Lv" + info.ItemQuality;
                else
                    itemBound.spriteName = "CharacterIcon_Border_Lv1";

			}


			this.CommonIconSprite.gameObject.SetActive(false);
			this.CommonAmountLabel.gameObject.SetActive(true);
			this.CommonAmountLabel.text = rewardData.Value.ToString();

            if (this.petGodBound != null)
            {
                this.petGodBound.gameObject.SetActive(false);
            }
            if (this.petGodSprite != null)
            {
                this.petGodSprite.gameObject.SetActive(false);
            }
        }
		else if( rewardData.RewardType == RewardType.GodPet||
					rewardData.RewardType == RewardType.GodFragment)
		{
			if (BGSprite != null)
			{
				BGSprite.gameObject.SetActive(false);
			}

			if (bgSprite)
			{
				bgSprite.SetActive(false);
			}

			petGodBound.gameObject.SetActive( true );
			petGodSprite.gameObject.SetActive( true );

			// For god rewards, AssetId serves as the pet id for the icon lookup.
			petGodSprite.sprite2D = AssetsManager.CreateGodIconSpriteWithPetId(rewardData.AssetId);

			if( petGodProperty != null)
			{
				var godInfo = RewardData.FindGodDataByRewardData(rewardData);

				// The element sprite changes only when god data has at least one property;
				// otherwise it keeps its previous name.
				if(godInfo != null && godInfo.PropertyList != null && godInfo.PropertyList.Count > 0)
				{
					petGodProperty.spriteName = selectPetPropertySpriteName(godInfo.PropertyList[0].ID);
				}
			}

			if( petGodRarity != null)
			{
				// The rarity overlay is set only for gods present in the server table. A rarity
				// with no case goes to the default branch and assigns an empty sprite name.
				if( ServerSettingManager.Instance.dict_AllGodBaseInfo.ContainsKey(rewardData.AssetId))
				{
					string overlayPath = string.Empty;
					switch (ServerSettingManager.Instance.dict_AllGodBaseInfo[rewardData.AssetId].rarity) {
					case GameEngine_Pet.Rarity.N:
						{
							overlayPath = "CharacterIcon_N";
						}
						break;
					case GameEngine_Pet.Rarity.R:
						{
							overlayPath = "CharacterIcon_R";
						}
						break;
					case GameEngine_Pet.Rarity.SR:
						{
							overlayPath = "CharacterIcon_SR";
						}
						break;
					case GameEngine_Pet.Rarity.SSR:
						{
							overlayPath = "CharacterIcon_SSR";
						}
						break;
					case GameEngine_Pet.Rarity.SSR_Plus:
						{
							overlayPath = "CharacterIcon_SSR+";
						}
						break;
					case GameEngine_Pet.Rarity.Event:
						{
							overlayPath = "CharacterIcon_Event";
						}
						break;
					default:
						break;
					}
                    // Free aspect lets the width be set on its own: SSR_Plus overlays get a width
                    // of 51 and all others 40.
                    petGodRarity.keepAspectRatio = UIWidget.AspectRatioSource.Free;
                    petGodRarity.width = ServerSettingManager.Instance.dict_AllGodBaseInfo[rewardData.AssetId].rarity != GameEngine_Pet.Rarity.SSR_Plus ? 40 : 51;
					petGodRarity.spriteName = overlayPath;
				}
			}


			// The fragment badge and the count label appear only for GodFragment; a whole god
			// shows neither.
			petGodFrag.gameObject.SetActive( rewardData.RewardType == RewardType.GodFragment );

			itemBound.gameObject.SetActive( false );
			petIcon.gameObject.SetActive( false );
			CommonIconSprite.gameObject.SetActive( false );

			if( rewardData.RewardType == RewardType.GodPet )
			{
				CommonAmountLabel.gameObject.SetActive( false );
			}
			else
			{
				CommonAmountLabel.gameObject.SetActive( true );
				CommonAmountLabel.text = rewardData.Value.ToString();
			}
            this.GetComponent<UI2DSprite>().sprite2D = null;
        }else if( rewardData.RewardType == RewardType.Glyph)
		{
			this.petIcon.gameObject.SetActive(false);
			this.petGodBound.gameObject.SetActive(false);
			this.GetComponent<UI2DSprite>().sprite2D = null;
			itemBound.gameObject.SetActive(false);

			if( glyphIcon != null)
			{
                glyphIcon.gameObject.SetActive(true);

                // Glyph data is fetched by AssetId. The glyph's own collider is then disabled, so
                // presses are not caught by the glyph.
                var glyph = InfoManagerOf<GlyphInfo>.instance.Get (rewardData.AssetId);

                glyphIcon.Setup(glyph);
                glyphIcon.GetComponent<BoxCollider>().enabled = false;
                
			}

			this.CommonAmountLabel.gameObject.SetActive(true);
			this.CommonAmountLabel.text = rewardData.Value.ToString();
		}else if( rewardData.RewardType == RewardType.GameCurrency)
		{
			this.petIcon.gameObject.SetActive(false);
			this.itemBound.gameObject.SetActive(true);

			// Without a currency entry for AssetId the slot sprite is left as it was, while the
			// amount still shows.
			if( ServerSettingManager.Instance.dict_GameCurrencySetting.ContainsKey( rewardData.AssetId))
			{
				this.GetComponent<UI2DSprite>().sprite2D = AssetsManager.CreateSpriteFromDocumentPath(ServerSettingManager.Instance.dict_GameCurrencySetting[rewardData.AssetId].iconPath);
			}
				
			this.CommonIconSprite.gameObject.SetActive(false);
			this.CommonAmountLabel.gameObject.SetActive(true);
			this.CommonAmountLabel.text = rewardData.Value.ToString();

            if (this.petGodBound != null)
            {
                this.petGodBound.gameObject.SetActive(false);
            }
            if (this.petGodSprite != null)
            {
                this.petGodSprite.gameObject.SetActive(false);
            }
		}else if( rewardData.RewardType == RewardType.Wheel_Chip)
        {
            this.petIcon.gameObject.SetActive(false);
            this.itemBound.gameObject.SetActive(true);

            // hide default slot icon
			this.CommonIconSprite.gameObject.SetActive(false);

            // show or hide common icon amount
            if (rewardData.Value > 0)
            {
                // Only a positive chip count is shown; zero or less hides the label in the else
                // branch.
                this.CommonAmountLabel.gameObject.SetActive(true);
                this.CommonAmountLabel.text = rewardData.Value.ToString();
            }
            else
            {
                this.CommonAmountLabel.gameObject.SetActive(false);
            }

            // show lottery sweep icon
            this.WheelSprite.gameObject.SetActive(true);
            WheelSprite.spriteName = "CasinoCoin";

            if (this.petGodBound != null)
            {
                this.petGodBound.gameObject.SetActive(false);
            }

            if (this.petGodSprite != null)
            {
                this.petGodSprite.gameObject.SetActive(false);
            }
		}
        else if (rewardData.RewardType == RewardType.WhatSex)
        {
            // This type reuses CommonIconSprite with no amount. It leaves petIcon, itemBound and
            // the slot sprite as an earlier setup left them.
            CommonIconSprite.spriteName = "LoveMSG_icon01";
            CommonIconSprite.gameObject.SetActive(true);
            CommonAmountLabel.gameObject.SetActive(false);

            if (this.petGodBound != null)
            {
                this.petGodBound.gameObject.SetActive(false);
            }
            if (this.petGodSprite != null)
            {
                this.petGodSprite.gameObject.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Shows or hides the dimming mask and does nothing when Mask is unassigned; SetGetIcon and
	/// setRemainQty drive it from claim and stock state.
	/// </summary>
	public void SetMaskEnable( bool bEnabled)
	{
		if( Mask != null)
		{
			Mask.gameObject.SetActive( bEnabled );
		}
	}

	/// <summary>
	/// Maps property IDs 1 to 5 to element sprite names; 3 gives "Icon_Earth", and any other ID
	/// returns an empty string.
	/// </summary>
	public string selectPetPropertySpriteName(int propertyID)
	{
		string spriteName = string.Empty;
		switch (propertyID) {
		case 1:
			spriteName = "Icon_Fire";
			break;
		case 2:
			spriteName = "Icon_Aqua";
			break;
		case 3:
			spriteName = "Icon_Earth";
			break;
		case 4:
			spriteName = "Icon_Electric";
			break;
		case 5:
			spriteName = "Icon_Dark";
			break;
		default:
			break;
		}

		return spriteName;
	}

	/// <summary>
	/// Kind and label flag stored by SetupIconByKind and consumed by SetupIconByItemId; before the
	/// first call they are 0 and true.
	/// </summary>
	int kindOfReward;
	bool showKindQty = true;

	/// <summary>
	/// Starts an online reward icon: its reward is of the given kind (an ItemCategory) and shows
	/// the amount label only with showQty. SetupIconByItemId then draws the item.
	/// </summary>
	public void SetupIconByKind(int kind, bool showQty)
	{
		kindOfReward = kind;
		showKindQty = showQty;
	}

	/// <summary>
	/// Shows the item of the given id as an Item reward of the kind set by SetupIconByKind.
	/// </summary>
	public void SetupIconByItemId(int itemId)
	{
		// The id becomes the asset string of a new Item reward, and the stored kind is attached
		// before layout.
		RewardData data = new RewardData(RewardType.Item, itemId.ToString());
		data.kind = kindOfReward;
		SetupRewardData(data);
		// Runs after SetupRewardData because the Item branch always shows the amount label; this
		// line applies the caller's choice instead.
		CommonAmountLabel.gameObject.SetActive(showKindQty);
	}

	public void showQty()
	{
		// The quantity label stays active and only changes opacity.
		lb_QTY.alpha = 1;
	}

	public void hideQty()
	{
		lb_QTY.alpha = 0;
	}

    /// <summary>
    /// Forwards a click to _iconClicked with this slot as the argument; it does nothing when no
    /// handler is set.
    /// </summary>
    public void iconClicked()
    {
        if (this._iconClicked != null)
            this._iconClicked(this);
    }

	/// <summary>
	/// Moves this slot and its children toward targetDepth by passing the difference from the
	/// current UI2DSprite depth. A current depth of 10 and a target of 25 pass 15; equal depths do
	/// nothing.
	/// </summary>
	public void setDepth( int targetDepth)
	{
		if (targetDepth != this.GetComponent<UI2DSprite>().depth) {
            int depthRange = targetDepth - this.GetComponent<UI2DSprite>().depth;
            CommonMethod.resetDepthOfAllChild (depthRange, this.transform);
		}
	}

    /// <summary>
    /// Skipped when popup tips are disabled. Stores the press position and current touch, then
    /// starts the delayed tooltip check and keeps its handle for onReleased.
    /// </summary>
    public void onPressed()
    {
        if (disablePopupTips)
        {
            return;
        }

        mousePosition = Input.mousePosition;
        touch = UICamera.currentTouch;
        showToolTips = StartCoroutine(showToolTip());
    }

    IEnumerator showToolTip()
    {
        // Waiting moves the check past the press frame, so a release handled in between stops this
        // coroutine before any tooltip shows.
        yield return new WaitForSeconds(0f);

        this.enabled = true;

        bool mouseFlag = Input.GetMouseButton(0);

        // When the left button is up, a far-off position makes the distance test fail.
        currentInputPos = mouseFlag ? (Vector2)Input.mousePosition : new Vector2(10000f, 10000f);

        // The tooltip needs the pointer within 30 pixels of the press point. A press at (100,100)
        // with the pointer now at (120,110) is about 22.4 away and passes; (140,100) is 40 away
        // and fails.
        mouseFlag &= Vector2.Distance(mousePosition, currentInputPos).CompareTo(30f) <= 0;

        // Nothing shows without rewardData, so slots set up only through SetPetIcon or SetGodIcon
        // give no tooltip unless a reward was set earlier.
        if ( mouseFlag && rewardData != null)
        {
            string title = string.Empty;
            string description = string.Empty;

            int value = -1;

            // Most types build localization keys from the type name plus "_title" and
            // "_description". Types without a case leave both strings empty.
            switch (rewardData.RewardType)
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
				case RewardType.EventCurrecny:
				case RewardType.PVPTowerPoint:
				case RewardType.DeathMatchPoint:  
                    title = Localization.Get(rewardData.RewardType.ToString() + "_title");
                    description = Localization.Get(rewardData.RewardType.ToString() + "_description");
                    break;

				case RewardType.PetFragment:
				case RewardType.Pet:
				{	
					var petData = RewardData.FindPetDataByRewardData(rewardData);

					if(rewardData.RewardType == RewardType.Pet)
					{
						title = petData.Name;
						description = string.Empty;
					}else{
						
						// For fragments the localized title is a format string that receives the
						// pet name.
						title = string.Format(Localization.Get(rewardData.RewardType.ToString() + "_title"),petData.Name);
						description = Localization.Get(rewardData.RewardType.ToString() + "_description");
					}

				}break;

				case RewardType.GodPet:
				case RewardType.GodFragment:
				{
					// When no god data is found, the title and description stay empty.
					var godInfo = RewardData.FindGodDataByRewardData(rewardData);

					if( godInfo != null)
					{
						if( rewardData.RewardType == RewardType.GodPet)
						{
							title = string.Format(godInfo.Name);
							description = Localization.Get(rewardData.RewardType.ToString() + "_description");
						}else{
							
							title = string.Format(Localization.Get(rewardData.RewardType.ToString() + "_title"),godInfo.Name);
							description = Localization.Get(rewardData.RewardType.ToString() + "_description");
						}
					}

				}break;

                case RewardType.AccExp:
                    // Reads experience from the running game's player; the description is
                    // formatted with the current experience and the next level's base experience.
                    PlayerData player_info = MainGameController.RunningGame.playerInfo;

                    float per = Mathf.InverseLerp(player_info.CurrentLevelBaseExp, player_info.NextLevelBaseExp, player_info.ExpAmount);
                    title = Localization.Get(rewardData.RewardType.ToString() + "_title");
                    
					description = Localization.Format(rewardData.RewardType.ToString() + "_description", new System.Object[] {
                        player_info.ExpAmount,
						player_info.NextLevelBaseExp
                    });
                    break;

                case RewardType.Item:
					ItemData info = RewardData.FindItemDataByRewardData(rewardData);
					if( info != null)
					{
						title = info.ItemName;
						// Item descriptions store line breaks as a backslash followed by n, which
						// are turned into real newlines here.
						description = info.Description.Replace("\\n","\n");
					}
                    break;

				case RewardType.Glyph:
					var glyph = InfoManagerOf<GlyphInfo>.instance.Get (rewardData.AssetId);
					title =	glyph.name;
					description = glyph.description;
					break;


				case RewardType.GameCurrency:
					
					GameCurrencySetting currencyInfo = null;

					// An unknown currency id leaves both strings empty.
					if (ServerSettingManager.Instance.dict_GameCurrencySetting.ContainsKey(rewardData.AssetId))
					{
						currencyInfo = ServerSettingManager.Instance.dict_GameCurrencySetting[rewardData.AssetId];
					}

					if( currencyInfo != null)
					{	
						title = currencyInfo.name;
						description = currencyInfo.description;
					}

				break;

                case RewardType.Wheel_Chip:
                    title = Localization.Get("wheel_chip_title");
					description = Localization.Get("wheel_chip");
                    break;
				case RewardType.Wheel_Coin:
					title = Localization.Get("wheel_coin_title");
					description = Localization.Get("wheel_coin");
					break;
                case RewardType.Gold:
                    title = Localization.Get("Gold");
                    description = Localization.Get("Gold_message");
                    break;

				case RewardType.SpiritPoint:
                    title = Localization.Get(rewardData.RewardType.ToString() + "_title");
                    description = Localization.Get(rewardData.RewardType.ToString() + "_description");
                    break;
                case RewardType.WhatSex:
                    title = Localization.Format("WhatSex_Reward_title", rewardData.AssetId, rewardData.Value);
                    description = Localization.Format("WhatSex_Reward_message", rewardData.AssetId, rewardData.Value);
                    break;
                case RewardType.WhatSex_Energy:
                    title = Localization.Get("WhatSex_EnergyItem_title");
                    description = Localization.Get("WhatSex_EnergyItem__message");
                    break;

                default :
                    break;
            }

            // Only a positive Value is passed; otherwise -1 goes to the tooltip. WhatSex always
            // passes -1, as its formatted title and message already include Value.
            if (rewardData.Value > 0)
            {
                value = rewardData.Value;
            }

            if (rewardData.RewardType == RewardType.WhatSex)
            {
                value = -1;
            }

            // The tooltip is anchored to the widget under the touch captured at press time.
            ToolTip.showToolTip(this.touch.current.GetComponent<UIWidget>(), this.touch, title, value, description, 410);
        }
    }

    /// <summary>
    /// canClaim shows the claim mask only, and claimed shows the claimed mark and dims the slot.
    /// Any other status hides all three.
    /// </summary>
    public void SetGetIcon(SubspaceStepRewardStatus status)
    {
		canGetMask.SetActive(status == SubspaceStepRewardStatus.canClaim);
        getIcon.SetActive(status == SubspaceStepRewardStatus.claimed);
		SetMaskEnable(status == SubspaceStepRewardStatus.claimed);
    }


    public int GetRewardOrder()
    {
        return rewardOrder;
    }

    /// <summary>
    /// Stores the order and shows its badge, whose sprite name ends with the order; order 2 uses
    /// "subspace_reward_2".
    /// </summary>
    public void SetRewardOrderIcon(int order)
    {
        rewardOrder = order;

        rewardOrderIcon.gameObject.SetActive(true);
        rewardOrderIcon.spriteName = "subspace_reward_" + order;
    }

    /// <summary>
    /// A remainQty of 0 or below dims the slot, shows the sold-out mark and hides the main-prize
    /// mark. mainReward shows that mark only while stock remains.
    /// </summary>
    public void setRemainQty(int remainQty, int totalQty, bool mainReward = false)
    {
        remainQtyLabel.gameObject.SetActive(true);

        SetMaskEnable(remainQty <= 0);
        mainIcon.SetActive(mainReward && remainQty > 0);
        soldOutIcon.SetActive(remainQty <= 0);

        // Built as the remaining count, then the slash and total inside color markup; 3 of 10
        // gives 3 followed by a colored "/10".
        remainQtyLabel.text = remainQty + "[FDD152FF]/" + totalQty + "[-]";
    }

    /// <summary>
    /// Stops the pending tooltip check if one was started, and hides the shared tooltip if it
    /// exists.
    /// </summary>
    public void onReleased()
    {
        if(showToolTips != null)
            StopCoroutine(showToolTips);

        StopCoroutine(showToolTip());

        if (ToolTip.sharedToolTip != null)
        {
            ToolTip.hiddenToolTip();

        }
    }


}

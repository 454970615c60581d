/*
 * Drives one companion banner across several list screens. importBossData stores a
 * CompanionSetting and the PVP-tower flag, then setupMode shows or hides containers, labels and
 * overlays for the chosen DisplayMode and records that mode in displayMode. Reimport replays the
 * stored data, mode and flag through the same path, so setupMode first resets the PVP-tower and
 * death-match overlays before applying a mode. Taps and long presses go to the iconClicked and
 * longPressed delegates, except on the coop page for a god that is not the player's own. The
 * button handlers pass the stored data to MainPageController.instance, and CheckPrompt refreshes
 * an optional PromptRoot keyed by bannerId.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossBannerController : MonoBehaviour {
	public delegate void ClickedDelegate(BossBannerController petIcon);
	public delegate void LongPressDelegate(BossBannerController petIcon);
	public enum DisplayMode{
		TeamArrange_Add,
		TeamArrange_Locked,
		TeamArrange_ShowInfo,
		Summoned,
		NonSummoned,
		Coop,
		Remove,
		SpiritExchange,
		DeathMatch,
	};
	/// <summary>
	/// Does nothing unless a PromptRoot is assigned and hasData is true; otherwise it rebinds the
	/// prompt to the current bannerId with PromptType.None before checking, so the prompt follows
	/// whatever data was imported last.
	/// </summary>
	public void CheckPrompt (bool isForceUpdate = false)
	{
		if (promptRoot != null && hasData) {
			promptRoot.setupProperty (bannerId, PromptInspector.PromptType.None);
			promptRoot.checkPrompt (isForceUpdate);
		}
	}
	/// <summary>
	/// Called with this banner from onClicked; while null, a tap does nothing.
	/// </summary>
	public ClickedDelegate iconClicked = null;
	/// <summary>
	/// Called from onLongPressed; like iconClicked, it is skipped by the coop guard.
	/// </summary>
	public LongPressDelegate longPressed = null;
	// Attribute
	[SerializeField]protected UILabel lb_name = null; //寵物名字
	[SerializeField]protected UILabel lb_starSoul = null; //寵物星魂
	[SerializeField]protected UILabel lb_level = null; //寵物等級
	[SerializeField]protected UILabel lb_levelMax = null; //寵物最大等級
	[SerializeField]protected UILabel lb_DeathMatchTeam = null; //隊伍標示用Label
	[SerializeField]protected UIWidget godBanner = null; //寵物頭像
	[SerializeField]protected UISprite property = null; //地水火圖示
	[SerializeField]protected UISprite canSommon = null; //可否放入隊伍
	[SerializeField]protected UISprite levelIcon = null;
	[SerializeField]protected UISprite btn_detail = null;//進入寵物詳細
	[SerializeField]protected List<UISprite> starList = null;//寵物星數
	[SerializeField]protected List<UISprite> qualityList = null;//寵物稀有度列表
	[SerializeField]protected UIProgressBar starSoulProgressBar = null; //寵物星魂條
	//Wrapper
	[SerializeField]protected UIWidget nonSummonContainer = null;
	[SerializeField]protected UIWidget lockContainer = null;
	[SerializeField]protected UIWidget infoContainer = null;
	[SerializeField]protected UIWidget addContainer = null;
	[SerializeField]protected UIWidget removeContainer = null;
	[SerializeField]protected UIWidget spiritExchangeContainer = null;
	public UISprite raritySprite = null;
	public UISprite addIcon = null;
	public ImageFromFile godLoader = null;
	public ImageFromFile skillIcon = null;
	public UISprite magnifier = null;
	
	/// <summary>
	/// Set only by importBossData; bannerId, Reimport and every button handler read it.
	/// </summary>
	protected CompanionSetting bossData;
	/// <summary>
	/// Written as the last step of setupMode, so it always holds the mode most recently applied;
	/// Reimport reuses it.
	/// </summary>
	public DisplayMode displayMode = DisplayMode.NonSummoned;

	public GameObject exploringUI = null;
	public TeamPropertyIcon propertyIcon1 = null;
	public UILabel spiritAmountLabel = null;
	public UILabel spiritPriceLabel = null;
	public PVPTowerActionBar pvpTowerActionBar = null;
	public GameObject pvpTowerBlockObj = null;
	
	#region UI_Attribute

	/// <summary>
	/// When true and coopIsMyGod is false, onClicked and onLongPressed ignore the input.
	/// </summary>
	public bool inCoopPage = false;
	public bool coopIsMyGod = false;
	public bool blockShowDetail = false;

	public bool isDeathMatchTeamGod = false;

	[SerializeField]private PromptRoot promptRoot = null;

	/// <summary>
	/// setupMode reads this to decide whether to build the PVP-tower action bar and block layer, so
	/// importBossData sets it before calling setupMode.
	/// </summary>
	public bool isPVPTowerTeam = false;

	#endregion
	// Logic
	/// <summary>The id and presence of the shown data, which setupMode and CheckPrompt read.</summary>
	protected virtual string bannerId { get { return bossData.id; } }
	/// <summary>
	/// Returns true in this class, so CheckPrompt and the PVP-tower branch of setupMode depend only
	/// on their other conditions.
	/// </summary>
	protected virtual bool hasData { get { return true; } }
	public CompanionSetting BossData
	{
		get
		{
			return bossData;
		}
	}
	/// <summary>
	/// Order matters: the PVP flag is stored before setupMode reads it. In Remove mode the method
	/// returns before writing lb_name, so the label keeps its previous text while setupMode hides
	/// it.
	/// </summary>
	public void importBossData(CompanionSetting bossData, DisplayMode mode  = DisplayMode.NonSummoned, bool isPVPTowerTeam = false)
	{
		this.bossData = bossData;
		this.isPVPTowerTeam = isPVPTowerTeam;
		setupMode (mode);

		if (mode == DisplayMode.Remove)
			return;

		lb_name.text = bossData.name;
	}
	
	/// <summary>
	/// These four handlers open the matching MainPageController page for the banner's stored
	/// CompanionSetting.
	/// </summary>
	public void OnTrainButtonClick()
	{
		MainPageController.instance.OpenCompanionTrain(BossData);
	}

	public void OnGivingButtonClick()
	{
		MainPageController.instance.OpenGiveGiftPage(BossData);
	}
	
	public void OnSkillButtonClick()
	{
		MainPageController.instance.OpenCompanionSkillPage(BossData);
	}

	public void OnVideoButtonClick()
	{
		MainPageController.instance.SwitchEpisodeGalleryViewPage(bossData);
	}

	/// <summary>
	/// Reapplies the stored data, displayMode and PVP flag through importBossData, which also
	/// rewrites the name label.
	/// </summary>
	public void Reimport()
	{
		importBossData(bossData, displayMode, isPVPTowerTeam);
	}

	/// <summary>
	/// Releases the textures of the two image loaders, each only when it is assigned.
	/// </summary>
	public void Unload()
	{
		if (godLoader != null) {
			godLoader.Unload();
		}

		if (skillIcon != null) {
			skillIcon.Unload();
		}
	}

	/// <summary>
	/// Common resets come first. The prompt is shown in every mode but Remove and SpiritExchange.
	/// The PVP-tower overlays, death-match label and property icon are hidden and
	/// isDeathMatchTeamGod is cleared, so nothing from a previous mode stays visible.
	/// </summary>
	protected void setupMode(DisplayMode mode)
	{
		if (promptRoot != null) {
			promptRoot.gameObject.SetActive(mode != DisplayMode.Remove && mode != DisplayMode.SpiritExchange);
		}

		if (pvpTowerActionBar != null) {
			pvpTowerActionBar.gameObject.SetActive(false);
		}

		if (pvpTowerBlockObj != null) {
			pvpTowerBlockObj.SetActive(false);
		}

		isDeathMatchTeamGod = false;
		if (lb_DeathMatchTeam != null) {
			lb_DeathMatchTeam.gameObject.SetActive(false);
		}

		// Overlays are rebuilt only for a PVP-tower team banner with data, in any mode other than
		// Remove. The first time, each prefab is loaded from Resources and instantiated under this
		// transform; later calls reuse the existing objects.
		if (isPVPTowerTeam && mode != DisplayMode.Remove && hasData) {
			if (pvpTowerActionBar == null) {
				GameObject actionBarObj = Instantiate (Resources.Load ("Prefabs/PVPTower/PVPTowerActionBar"), transform) as GameObject;
				pvpTowerActionBar = actionBarObj.GetComponent<PVPTowerActionBar> ();
				pvpTowerActionBar.transform.localPosition = new Vector3 (-233f, 12f, 0f);
			} else {
				pvpTowerActionBar.gameObject.SetActive (true);
			}

			// The bar shows this god's current action points against PVPTowerManager's maximum for
			// pets.
			int godActionPoint = PVPTowerManager.instance.GetTargetGodActionPoint (bannerId);
			pvpTowerActionBar.Setup (godActionPoint, PVPTowerManager.instance.petMaxActionPoint);
			if (pvpTowerBlockObj == null) {
				pvpTowerBlockObj = Instantiate (Resources.Load ("Prefabs/PVPTower/PVPTowerGodBlockLayer"), transform) as GameObject;
			}
			pvpTowerBlockObj.transform.localPosition = new Vector3 (0f, -50f, 0f);
			// The block layer is shown when PVPTowerManager reports that this god cannot join the
			// team, and hidden otherwise.
			pvpTowerBlockObj.SetActive (!PVPTowerManager.instance.GodCanJoinTeam (bannerId));
		}

		if (propertyIcon1 != null) {
			propertyIcon1.gameObject.SetActive (false);
		}

		// nonSummonContainer is hidden in every case. addContainer, lockContainer and
		// removeContainer are each shown only in their own mode, and infoContainer in all the
		// remaining ones.
		switch (mode)
		{
		case DisplayMode.TeamArrange_Add:

			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(false);
			lockContainer.gameObject.SetActive(false);
			if (exploringUI != null)
				exploringUI.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(true);
			lb_name.gameObject.SetActive(false);
			if (removeContainer != null)
			{
				removeContainer.gameObject.SetActive(false);
			}

			break;
		case DisplayMode.TeamArrange_Locked:

			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(false);
			lockContainer.gameObject.SetActive(true);
			addContainer.gameObject.SetActive(false);
			if (exploringUI != null)
				exploringUI.gameObject.SetActive(false);
			lb_name.gameObject.SetActive(false);
			if (removeContainer != null)
			{
				removeContainer.gameObject.SetActive(false);
			}

			break;
		case DisplayMode.TeamArrange_ShowInfo:
			
			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(true);
			lockContainer.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(false);
			if (exploringUI != null)
				exploringUI.gameObject.SetActive(false);
			lb_name.gameObject.SetActive(false);
			// ShowInfo hides the name but keeps the level icon and a white banner.
			levelIcon.gameObject.SetActive(true);
			godBanner.color = Color.white;

			if (removeContainer != null)
			{
				removeContainer.gameObject.SetActive(false);
			}

			break;
        case DisplayMode.Summoned:
		case DisplayMode.DeathMatch:
			
			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(true);
			lockContainer.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(false);

			if(exploringUI != null)
			{
				bool isOnTeam = false;
				PlayerBattleTeam expTeam = null;
				// The exploring badge is shown only when this banner's id is in the GodList of
				// battleTeams[7]. With 7 or fewer teams, or no GodList, it stays hidden. Example:
				// with 8 teams and a matching pet_id in team 7, isOnTeam becomes true.
				if(MainGameController.RunningGame.playerInfo.battleTeams.Count > 7)
				{
					expTeam = MainGameController.RunningGame.playerInfo.battleTeams[7];
				}
				if(expTeam != null && expTeam.GodList != null)
				{
					foreach(GameEngine_Pet.GodSerializedData godData in expTeam.GodList)
					{
						if(godData.pet_id == bannerId)
						{
							isOnTeam = true;
							break;
						}
					}
				}
				exploringUI.gameObject.SetActive(isOnTeam);
			}

			lb_name.gameObject.SetActive(true);
			levelIcon.gameObject.SetActive(true);

			// DeathMatch leaves godBanner.color unchanged, while Summoned resets it to white.
			if (mode != DisplayMode.DeathMatch) {
				godBanner.color = Color.white;
			}

			if (removeContainer != null)
			{
				removeContainer.gameObject.SetActive(false);
			}
			
			break;
		case DisplayMode.NonSummoned:
			
			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(true);
			lockContainer.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(false);
			if (exploringUI != null)
				exploringUI.gameObject.SetActive(false);
			lb_name.gameObject.SetActive(true);
			levelIcon.gameObject.SetActive(true);
			// Gray here sets this mode apart from the white banner of ShowInfo, Summoned and Coop.
			godBanner.color = Color.gray;

			if (removeContainer != null)
			{
				removeContainer.gameObject.SetActive(false);
			}

			break;
        case DisplayMode.Coop:

			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(true);
			lockContainer.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(false);
			if (exploringUI != null)
				exploringUI.gameObject.SetActive(false);
			lb_name.gameObject.SetActive(true);
			levelIcon.gameObject.SetActive(true);
			godBanner.color = Color.white;

			if (removeContainer != null)
			{
				removeContainer.gameObject.SetActive(false);
			}
			
			break;
		// Remove does not touch levelIcon or godBanner.color, and importBossData skips the name
		// for this mode.
		case DisplayMode.Remove:
			
			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(false);
			lockContainer.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(false);
			if (exploringUI != null)
				exploringUI.gameObject.SetActive(false);
			lb_name.gameObject.SetActive(false);

			if (removeContainer != null)
			{
				removeContainer.gameObject.SetActive(true);
			}
			
			break;
		case DisplayMode.SpiritExchange:

			nonSummonContainer.gameObject.SetActive(false);
			infoContainer.gameObject.SetActive(true);
			lockContainer.gameObject.SetActive(false);
			addContainer.gameObject.SetActive(false);
			if (exploringUI != null)
			exploringUI.gameObject.SetActive(false);
			lb_name.gameObject.SetActive(true);
			levelIcon.gameObject.SetActive(false);
			
			if (removeContainer != null)
			{
				removeContainer.gameObject.SetActive(false);
			}
			// Only this case changes starSoulProgressBar and spiritExchangeContainer; the other
			// cases leave both as they are.
			starSoulProgressBar.gameObject.SetActive(false);
			if (spiritExchangeContainer != null)
				spiritExchangeContainer.gameObject.SetActive(true);
			
			break;
		}
		this.displayMode = mode;
	}
	
	/// <summary>
	/// Exceptions thrown by the iconClicked handler are caught here and only their message is
	/// logged, so they do not propagate out of the tap.
	/// </summary>
	public void onClicked()
	{
		if (inCoopPage && !coopIsMyGod)
			return;
		
		try {
			if (iconClicked != null)
			{
				iconClicked(this);
			}
		}
		catch(System.Exception e)
		{
			Debug.Log(e.Message);
		}
	}
	
	/// <summary>
	/// Uses the same coop guard as onClicked, but exceptions from the handler are not caught.
	/// </summary>
	public void onLongPressed()
	{
		if (inCoopPage && !coopIsMyGod)
			return;
		
		if (longPressed != null)
		{
			longPressed(this);
		}
	}

	/// <summary>
	/// Maps property ids 1 to 5 to sprite names. Any other id, including 0 or a negative, returns
	/// string.Empty. Example: 4 gives PetDetail_ThunderIcon.
	/// </summary>
	public string selectPetPropertySpriteName(int propertyID)
	{
		
		string result = string.Empty;
		
		switch (propertyID) {
		case 1:
			result = "PetDetail_FireIcon";
			break;
		case 2:
			result = "PetDetail_WaterIcon";
			break;
		case 3:
			result = "PetDetail_WoodIcon";
			break;
		case 4:
			result = "PetDetail_ThunderIcon";
			break;
		case 5:
			result = "PetDetail_DarkIcon";
			break;
		}
		return result;
	}
}

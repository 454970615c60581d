using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Banner for one god; importGodData sets the data and mode, setupMode then shows one wrapper
/// container per DisplayMode. The team slots pass no god for the add, locked and co-op modes.
/// </summary>
public class GodBannerController : BossBannerController {
	public new delegate void ClickedDelegate(GodBannerController petIcon);
	public new delegate void LongPressDelegate(GodBannerController petIcon);
	public new ClickedDelegate iconClicked = null;
	public new LongPressDelegate longPressed = null;
	
	protected GameEngine_Pet.GodBaseInfo godData = null;
	protected override string bannerId { get { return godData.pet_id; } }
	protected override bool hasData { get { return godData != null; } }

	// Logic
	public GameEngine_Pet.GodBaseInfo GodData
	{
		get
		{
			return godData;
		}
	}
	/// <summary>
	/// Mode is applied before the data is written; Remove mode and the slots without a god leave
	/// the labels untouched.
	/// </summary>
	public void importGodData(GameEngine_Pet.GodBaseInfo godData, DisplayMode mode  = DisplayMode.NonSummoned, bool isPVPTowerTeam = false)
	{
		this.godData = godData;
		this.isPVPTowerTeam = isPVPTowerTeam;
		setupMode (mode);

		if (mode == DisplayMode.Remove || godData == null)
			return;

		lb_name.text = godData.Name;
		((UI2DSprite)godBanner).sprite2D = AssetsManager.CreateGodBannerSpriteWithPetId(godData.pet_id);
		if (godData.PropertyList != null && godData.PropertyList.Count > 0)
			property.spriteName = Utility.getPropertySpriteName((BlockType)godData.PropertyList[0].ID);

		// The same rarity sprites as the pet icons, e.g. "CharacterIcon_SSR+".
		raritySprite.spriteName = "CharacterIcon_" + (godData.rarity == GameEngine_Pet.Rarity.SSR_Plus ? "SSR+" : godData.rarity.ToString());

		// Owned gods show their level and stars; the others show no stars and their star soul.
		GameEngine_Pet.GodSerializedData serialGod = godData.SerialGodData;
		bool owned = serialGod != null && serialGod.starData != null && serialGod.starData.Id >= 0;
		int stars = owned ? serialGod.starData.Id + 1 : 0;
		for (int i = 0; i < starList.Count; i++)
			starList[i].gameObject.SetActive(i < stars);
		if (owned)
		{
			lb_level.text = serialGod.currentLv.ToString();
			lb_levelMax.text = serialGod.maxLv.ToString();
		}
		else
		{
			lb_level.text = string.Empty;
			lb_levelMax.text = string.Empty;
		}
		canSommon.gameObject.SetActive(owned);
		SetFragmentData();
		CheckPrompt();
	}

	/// <summary>
	/// Shows the god's star soul against what its rarity asks at its star for the next star (star
	/// -1, a god not owned: the summon), as the god's detail and its star up read it.
	/// </summary>
	public void SetFragmentData()
	{
		if (godData == null)
			return;
		GameEngine_Pet.GodSerializedData serialGod = godData.SerialGodData;
		int star = serialGod != null && serialGod.starData != null ? serialGod.starData.Id : -1;
		if (star >= ServerSettingManager.Instance.god_star_limit)
		{
			lb_starSoul.text = Localization.Get("pet_starmax_tips");
			starSoulProgressBar.value = 1f;
			return;
		}
		int need = ServerSettingManager.Instance.dict_AllPetRaritySettings[godData.rarity][star].PetGodSpiritNeeded;
		lb_starSoul.text = godData.starSoul + "/" + need;
		starSoulProgressBar.value = need > 0 ? Mathf.Clamp01((float)godData.starSoul / need) : 1f;
	}

	/// <summary>
	/// Re-runs import with the stored data, mode and PVP flag, e.g. after the god's state changes.
	/// </summary>
	public new void Reimport()
	{
		importGodData(godData, displayMode, isPVPTowerTeam);
	}
	
	public new void onClicked()
	{
		// In the co-op page only the player's own god reacts to a tap or long press.
		if (inCoopPage && !coopIsMyGod)
			return;
		
		// Errors thrown by the click handler are logged and swallowed so a tap never breaks the UI
		// loop.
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
	
	public new void onLongPressed()
	{
		if (inCoopPage && !coopIsMyGod)
			return;
		
		if (longPressed != null)
		{
			longPressed(this);
		}
	}
}

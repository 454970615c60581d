/*
 * Popup announcing that a game system has been unlocked. ShowUnlockPopup loads it from a prefab,
 * waits a frame and calls SetupReceiveResult. That sets the banner texture and the texts for the
 * system and runs a timed Spine effect over the banner. OnClose forwards to an optional callback.
 */
using UnityEngine;
using System.Collections;

public class SystemUnlockedPopup : PopupPageContainer
{
	#region Type & Delegate
	public delegate void OnCloseDelegate();
	#endregion
	
	public OnCloseDelegate OnCloseCallback;
	
	#region SerializeField
	[SerializeField]
	private UILabel m_LabConfirm;
	[SerializeField]
	private UILabel m_LabelSysMsg;
	[SerializeField]
	private UILabel m_LabelSysName;
	[SerializeField]
	private UISprite m_IconSystem;

    /// <summary>
    /// Banner loader; its path is chosen per system, and the unlock effect is parented to it.
    /// </summary>
    public ImageFromFile textureLoader;

    public UILabel m_labelSystemName;
    public UILabel m_labelSystemDesc1;
    public UILabel m_labelSystemDesc2;

    /// <summary>
    /// prefabEffect is instantiated into goEffect when none exists, and goEffect is destroyed at
    /// the end of each AddEffect run.
    /// </summary>
    public GameObject prefabEffect;
    public GameObject goEffect;
	#endregion
	
	public override void OnClose()
	{
		base.OnClose();
		
		if (OnCloseCallback != null)
			OnCloseCallback();
	}
	
	public void SetupReceiveResult(GameSystem System)
	{
        m_LabConfirm.text = Localization.Get("confirm");
		ChangeSystemBannerTexture(System);

        StartCoroutine(AddEffect());
	}

    /// <summary>
    /// Places the effect over the banner at 6x scale, waits a frame before looking up its
    /// SkeletonAnimation, plays "play" once and keeps it up for 4 s. If the coroutine stops early,
    /// for example because the popup is deactivated, the Destroy scheduled at 4.2 s still removes
    /// it. Without a SkeletonAnimation it is removed after one frame. Unity reports destroyed
    /// objects as null, so the next run creates a fresh copy.
    /// </summary>
    IEnumerator AddEffect()
    {
        WaitForEndOfFrame wEnd = new WaitForEndOfFrame();

        if (this.goEffect == null) 
        {
            this.goEffect = Instantiate(this.prefabEffect);
        }

        this.goEffect.transform.parent = this.textureLoader.transform;
        this.goEffect.transform.localScale = new Vector3(6f, 6f, 1f);
        this.goEffect.transform.localPosition = Vector3.zero;
        this.goEffect.SetActive (true);
        Utility.ResetRenderOrder(this.goEffect, 1000, true);

        yield return wEnd;

        SkeletonAnimation targetAni = this.goEffect.GetComponentInChildren<SkeletonAnimation>();
        if (targetAni != null)
        {
            targetAni.state.SetAnimation(0, "play", false);

            Destroy(this.goEffect, 4.2f);

            yield return new WaitForSeconds(4f);
        }

        this.goEffect.SetActive (false);
        DestroyImmediate(this.goEffect);

        yield break;
    }

	/// <summary>
	/// A system without a case passes an empty path to LoadTex and leaves the three labels
	/// unchanged. God has a single description line, so the second label is cleared.
	/// </summary>
	void ChangeSystemBannerTexture(GameSystem System) {
		string bannerPath = string.Empty;
		
		switch (System) {
		case GameSystem.GUILD:
			bannerPath = "/menu/Unlock_Guild.png";
			
            m_labelSystemName.text    = Localization.Get("guild");
            m_labelSystemDesc1.text   = Localization.Get("unlockGuild1");
            m_labelSystemDesc2.text   = Localization.Get("unlockGuild2");
            
            break;
            
		case GameSystem.PvP:
			bannerPath = "/menu/Unlock_PVP.png";

            m_labelSystemName.text    = Localization.Get("battleStage");
            m_labelSystemDesc1.text   = Localization.Get("unlockPvP1");
            m_labelSystemDesc2.text   = Localization.Get("unlockPvP2");

			break;
			
		case GameSystem.ClockTower:
			bannerPath = "/menu/Unlock_ClockTower.png";

            m_labelSystemName.text    = Localization.Get("clockTower");
            m_labelSystemDesc1.text   = Localization.Get("unlockClockTower1");
            m_labelSystemDesc2.text   = Localization.Get("unlockClockTower2");
			
			break;
			
		case GameSystem.Explore:
			bannerPath = "/menu/Unlock_Explore.png";
			
            m_labelSystemName.text    = Localization.Get("explore");
            m_labelSystemDesc1.text   = Localization.Get("unlockExplore1");
            m_labelSystemDesc2.text   = Localization.Get("unlockExplore2");
			
			break;
            
        case GameSystem.God:
			bannerPath = "/menu/Unlock_God.png";
			
            m_labelSystemName.text    = Localization.Get("petGod");
            m_labelSystemDesc1.text   = Localization.Get("unlockGod");
            m_labelSystemDesc2.text   = string.Empty;
			
			break;
            
        case GameSystem.Kizuna:
            bannerPath = "/menu/Unlock_Fate.png";

            m_labelSystemName.text    = Localization.Get("Kizuna");
            m_labelSystemDesc1.text   = Localization.Get("unlockKizuna1");
            m_labelSystemDesc2.text   = Localization.Get("unlockKizuna2");
			
			break;
           
  		}		
		
        this.textureLoader.LoadTex(bannerPath);

    }

    /// <summary>
    /// Only GUILD, PvP and ClockTower map to sprite names; any other system sets an empty sprite
    /// name.
    /// </summary>
    void ChangeSystemIcon(GameSystem System)
    {
        string iconName = string.Empty;

        switch (System)
        {
            case GameSystem.GUILD:
                iconName = "menubar_guild_icon";
                break;
            case GameSystem.PvP:
                iconName = "Icon_PVP";
                break;
            case GameSystem.ClockTower:
                iconName = "Icon_ClockTower";
                break;
        }

        m_IconSystem.spriteName = iconName;
    }

    /// <summary>
    /// Yielding the GameObject resumes the coroutine on the next frame, so the popup gets one frame
    /// before setup.
    /// </summary>
    public static IEnumerator ShowUnlockPopup(GameSystem System)
    {
        GameObject RewardPopup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Tutorial/SystemUnlockedPopup") as GameObject, false);

        yield return RewardPopup;

        if (RewardPopup.GetComponent<SystemUnlockedPopup>() != null)
            RewardPopup.GetComponent<SystemUnlockedPopup>().SetupReceiveResult(System);
    }

    /// <summary>
    /// Assigns the close callback before setup, so it is in place whenever the popup closes.
    /// </summary>
    public static IEnumerator ShowUnlockPopup(GameSystem System, OnCloseDelegate CallbackFunction)
    {
        GameObject RewardPopup = CommonMethod.ShowPopUpPage(Resources.Load("Prefabs/Pages UI/Tutorial/SystemUnlockedPopup") as GameObject, false);

        yield return RewardPopup;

        if (RewardPopup.GetComponent<SystemUnlockedPopup>() != null)
        {
            RewardPopup.GetComponent<SystemUnlockedPopup>().OnCloseCallback = CallbackFunction;
            RewardPopup.GetComponent<SystemUnlockedPopup>().SetupReceiveResult(System);
        }
    }
}

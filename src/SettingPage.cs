/*
 * Drives the settings page: volume sliders, a 30/60 frame-rate toggle, buttons that open sub-pages
 * and popups, a language reset and account deletion. Slider and toggle changes go straight into
 * Config.CurrentSetting and the live audio sources. saveSetting then writes them to storage after
 * a one-second quiet period. Navigation hooks flag MainSceneController while the page is shown,
 * and show or hide the chat button and the drawer menu button depending on the next page. A server
 * time label, if present, refreshes every second for the life of the component.
 */
using System;
using System.Collections;
using Nutaku.Unity;
using SimpleJSON;
using UnityEngine;
using UniRx;

public class SettingPage : PageControllerBase
{
	public UISlider MusicVolumeSlider;

	public UISlider SoundVolumeSlider;

	public UISlider voiceVolumeSlider;

	public UIButton PerformanceBtn;

	[SerializeField]
	private GameObject _battleConfigPrefab;

	[SerializeField]
	private GameObject _notificationSettingPrefab;

	[SerializeField]
	private GameObject itemBackpackPrefab;

	[SerializeField]
	private GameObject chatTemplateSettingPrefab;

	[SerializeField]
	private GameObject _socialMediaPrefab;

	public UIButton giftCodeButton;

	public UIButton creditButton;

	public UIButton facebookGameRequestButton;

	public UIButton accountBindingButton;

	public UIButton csButton;

	public UIButton userCenterButton;

	public GameObject accountBindingPrefab;

	public UIButton languageButton;

	/// <summary>
	/// Handle of the pending delayed save; saveSetting stops it before starting a new one.
	/// </summary>
	private IEnumerator _saveSettingCorouting;

	/// <summary>
	/// Time the last popup was opened by the battle, notification or social media buttons. All
	/// three share it, so opening one blocks the others for two seconds.
	/// </summary>
	private float popupTime;

	public UILabel serverTimeLabel, versionLabel;

	public override void pageSignature()
	{
		signature = PageSignature.StageSelectionLayer;
	}

	public override void Start()
	{
		base.Start();
		// The gift code button shows only if server settings allow it, and the language button
		// only if Config allows changing.
		giftCodeButton.gameObject.SetActive(ServerSettingManager.Instance.showGiftCodeInput);
		languageButton.gameObject.SetActive(Config.LangAbleChange);
		// The zone suffix is picked once here, so a daylight saving change while the page is open
		// isn't reflected in the label.
		string timeZoneStirng = ((!GameTime.Instance.IsDaylightSavingTime()) ? "EST" : "EDT");
		if (serverTimeLabel != null)
		{
			Observable.Timer(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds(1.0)).Subscribe(delegate
			{
				serverTimeLabel.text = "Server Time: " + GameTime.Instance.ServerTime.ToString("dd-MM-yyyy HH:mm:ss") + " " + timeZoneStirng;
			}).AddTo(this);
		}
		if (versionLabel != null)
		{
			versionLabel.text = "v" + Config.BuildVersion;
		}
		base.Title = Localization.Get("menu_title");
		// Sliders start from the stored volume values.
		MusicVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingBGM].AsFloat;
		SoundVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingSFX].AsFloat;
		voiceVolumeSlider.value = Config.CurrentSetting[ConfigKey.kLocalSettingVoice].AsFloat;
		updateSwitchBtn();
	}

	public override void didAppear()
	{
		base.didAppear();
		MainSceneController instance = MainSceneController.Instance;
		if (instance != null)
		{
			instance.isShowingSetting = true;
		}
		NavBar.Instance.navChatButton.Visible(true);
		if (NavigationDrawer.Instance.menuButton != null)
		{
			NavigationDrawer.Instance.HideDrawer();
			NavigationDrawer.Instance.menuButton.gameObject.SetActive(true);
		}
	}

	public override void willDisappear(bool isPageIn = false, PageControllerBase nextPage = null)
	{
		base.willDisappear(isPageIn, nextPage);
		// Going to WelfarePage hides the chat button that didAppear showed.
		if (nextPage is WelfarePage)
		{
			NavBar.Instance.navChatButton.Visible(false);
		}
		// The menu button stays visible only when going to the main page; leaving for any other
		// page, or for none, hides it.
		if (NavigationDrawer.Instance.menuButton != null && (nextPage == null || !(nextPage is MainPageController)))
		{
			NavigationDrawer.Instance.HideDrawer();
			NavigationDrawer.Instance.menuButton.gameObject.SetActive(false);
		}
	}

	public override void didDisappear()
	{
		base.didDisappear();
		MainSceneController instance = MainSceneController.Instance;
		if (instance != null)
		{
			instance.isShowingSetting = false;
		}
	}

	private void updateSwitchBtn()
	{
		// A stored FPS value of 1 means 60 fps and shows the right-hand switch sprite; any other
		// value shows the left one.
		if (Config.CurrentSetting[ConfigKey.kLocalSettingFPS].AsInt == 1)
		{
			PerformanceBtn.normalSprite = "Switch_R";
		}
		else
		{
			PerformanceBtn.normalSprite = "Switch_L";
		}
	}

	/// <summary>
	/// Waits one second before writing Config to storage.
	/// </summary>
	private IEnumerator saveSettingAfterDelay()
	{
		yield return new WaitForSeconds(1f);
		Config.saveCurrentSetting();
	}

	/// <summary>
	/// Calls at 0.0, 0.4 and 0.9 seconds each restart the wait, so a single save runs at about 1.9
	/// seconds.
	/// </summary>
	private void saveSetting()
	{
		if (_saveSettingCorouting != null)
		{
			StopCoroutine(_saveSettingCorouting);
			_saveSettingCorouting = null;
		}
		_saveSettingCorouting = saveSettingAfterDelay();
		StartCoroutine(_saveSettingCorouting);
	}

	public void OnBGMChanged()
	{
		// Clamped to 0..1 before being stored and applied to the BGM source.
		float volume = Mathf.Clamp01(MusicVolumeSlider.value);
		Config.CurrentSetting[ConfigKey.kLocalSettingBGM] = new JSONData(volume);
		Utility.Log("BGM: " + volume);
		SoundManger.Instance._bgmAudioSource.volume = volume;
		saveSetting();
	}

	public void OnSFXChanged()
	{
		float volume = Mathf.Clamp01(SoundVolumeSlider.value);
		Config.CurrentSetting[ConfigKey.kLocalSettingSFX] = new JSONData(volume);
		Utility.Log("SFX: " + volume);
		SoundManger.Instance._sfxAudioSource.volume = volume;
		saveSetting();
	}

	public void OnChange_Voice()
	{
		float volume = Mathf.Clamp01(voiceVolumeSlider.value);
		Config.CurrentSetting[ConfigKey.kLocalSettingVoice] = new JSONData(volume);
		Utility.Log("Voice: " + volume);
		SoundManger.Instance.voiceSource.volume = volume;
		saveSetting();
	}

	public void OnClick_ResetVolumn()
	{
		// Reset also restores the 60 fps choice and saves it through the same delayed save.
		JSONNode jSONNode = Config.ResetVolumn();
		MusicVolumeSlider.value = (SoundManger.Instance._bgmAudioSource.volume = jSONNode[ConfigKey.kLocalSettingBGM].AsFloat);
		SoundVolumeSlider.value = (SoundManger.Instance._sfxAudioSource.volume = jSONNode[ConfigKey.kLocalSettingSFX].AsFloat);
		voiceVolumeSlider.value = (SoundManger.Instance.voiceSource.volume = jSONNode[ConfigKey.kLocalSettingVoice].AsFloat);
		Config.CurrentSetting[ConfigKey.kLocalSettingFPS] = new JSONData(1);
		Config.targetFPS60 = true;
		Application.targetFrameRate = ((!Config.targetFPS60) ? 30 : 60);
		saveSetting();
		updateSwitchBtn();
	}

	public void OnPerformanceChanged()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		// Toggles between 1 with 60 fps and 0 with 30 fps; any value other than 1 switches to 1
		// and 60 fps.
		if (Config.CurrentSetting[ConfigKey.kLocalSettingFPS].AsInt == 1)
		{
			Config.CurrentSetting[ConfigKey.kLocalSettingFPS] = new JSONData(0);
			Config.targetFPS60 = false;
		}
		else
		{
			Config.CurrentSetting[ConfigKey.kLocalSettingFPS] = new JSONData(1);
			Config.targetFPS60 = true;
		}
		Application.targetFrameRate = ((!Config.targetFPS60) ? 30 : 60);
		saveSetting();
		updateSwitchBtn();
	}

	public void OnBattleConfig()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		// Opens only if more than two seconds have passed since the last popup from this page; a
		// click at 10.5 after one at 9.0 only plays the sound.
		if (Time.time - popupTime > 2f)
		{
			CommonMethod.ShowPopUpPage(_battleConfigPrefab);
			popupTime = Time.time;
		}
	}

	public void OnNotificationSetting()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (Time.time - popupTime > 2f)
		{
			CommonMethod.ShowPopUpPage(_notificationSettingPrefab);
			popupTime = Time.time;
		}
	}

	public void onAnnouncementClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
	}

	public void onGameWebPageClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
	}

	public void onCSClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		NavigationDrawer.Instance.ShowDrawer();
	}

	public void onUserCenterClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
	}

	public void onItemBackpackClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (itemBackpackPrefab != null)
		{
			// The backpack page is set up before it is pushed onto the navigation stack.
			GameObject obj = UnityEngine.Object.Instantiate(itemBackpackPrefab);
			ItemBackpackPage component = obj.GetComponent<ItemBackpackPage>();
			component.setupItemBackPack();
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(component);
		}
	}

	public void onChatTemplateClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (chatTemplateSettingPrefab != null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(chatTemplateSettingPrefab);
			ChatTemplatePage component = gameObject.GetComponent<ChatTemplatePage>();
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(component);
		}
	}

	public void OnClick_ChangeLanguage()
	{
		// Runs only on confirm: the stored language is cleared in both Config and PlayerPrefs
		// before re-login, so the next login starts without a saved language.
		Utility.ShowAlertWithCancel(Localization.Get("notice"), Localization.Get("Language_Change_Message"), delegate
		{
			Config.Language = string.Empty;
			PlayerPrefs.DeleteKey("Language");
			MainGameController.ReloginUser(false);
		});
	}

	public void onCreditClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		// The credit page is parented under this page and plays its own fade; it destroys itself
		// when closed.
		UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Pages UI/Setting/CreditPage") as GameObject, base.transform);
	}

	public void onAccountBindingClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		CommonMethod.ShowPopUpPage(accountBindingPrefab);
	}

	public void FacebookSendGameRequest()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
	}

	public void GiftCodeInput()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		GameObject gameObject = Resources.Load("Prefabs/Pages UI/Setting/GiftCodeInput") as GameObject;
		if (gameObject != null)
		{
			GameObject obj = UnityEngine.Object.Instantiate(gameObject);
			GiftCodeInputPage component = obj.GetComponent<GiftCodeInputPage>();
			MainGameController.RunningGame.pageManager.PushNewNavPageLayer(component);
		}
	}

	public void onSocialMediaClicked()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		if (Time.time - popupTime > 2f)
		{
			CommonMethod.ShowPopUpPage(_socialMediaPrefab);
			popupTime = Time.time;
		}
	}

	public void DeleteAccount()
	{
		SoundManger.PlaySound(SoundManger.SoundEffectType.btn_nonFooter);
		GameObject doubleConfirmPopup = Resources.Load("Prefabs/Pages UI/LoginRegister/DoubleConfirmPopup") as GameObject;
		string title = Localization.Get("delete_account_confirm");
		string description = Localization.Get("delete_account_Message");
		string buttonLabel = Localization.Get("delete_account_select");
		// Confirming sends the delete request, and success shows an alert. Local state is cleared
		// only when that alert is confirmed; failure just hides the indicator.
		Utility.ShowDoubleConfirmPopup(doubleConfirmPopup, buttonLabel, description, buttonLabel, delegate
		{
			Utility.showHalfLoadingIndicatorNow(true);
			Hashtable extraData = new Hashtable();
			APIRequest.APICall(APIPath.UserDeleteAccount, NetworkHandler.HTTP_METHOD_GET, extraData, delegate
			{
				Utility.hideHalfLoadingIndicator();
				Utility.ShowAlertMessageBox(title, Localization.Get("delete_account_success"), Localization.Get("confirm"), delegate
				{
					// Local state is cleared in this order: server settings singleton, scheduled
					// notifications, stored account config, player meta, queued API requests. Then
					// the login scene loads behind the loading screen.
					ServerSettingManager.Instance = null;
					UTNotifications.Manager.Instance.CancelAllNotifications();
					Config.ResetAccount(true);
					MainGameController.RunningGame.playerInfo.ResetMeta();
					APIRequester.Instance.RemoveAllRequest();
					SceneLoading.Show();
					MainGameController.RunningGame.SwitchToLevelAsyncly(GameSceneLevel.Game_Login);
				});
			}, delegate
			{
				Utility.hideHalfLoadingIndicator();
			});
		});
	}
}

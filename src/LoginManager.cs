using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Runs the login scene: checks the server version and reads the server list, asks for the game's
/// language when none is stored, updates the assets, then signs in with the account stored on the
/// device (automatically unless a relogin asked not to) or shows the login buttons; a new player
/// registers with a name and a first pet. On sign-in the main game is loaded.
/// </summary>
public class LoginManager : MonoBehaviour
{
	public static LoginManager instance;
	// Sign in by itself with the stored account; a relogin sets it for the next login scene.
	public static bool AUTO_LOGIN = true;

	public UIPanel LoginPanel;
	public GameObject LoginButtons;
	public GameObject ResetObj;
	public UILabel messageLabel;
	public DownloadDisplay downloadDisplay;
	public LanguageSelect languageSelect;

	public bool clickedLogin;
	public bool foundAccount;
	public bool isMaintenance;
	// Leader pet of the player's account on each server (by server prefix), as the server list
	// shows it: pet id, level, star, quality and the two further icon values.
	public Dictionary<string, int[]> accountAllLeaderPets = new Dictionary<string, int[]>();

	private AssetsDownloader downloader;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	IEnumerator Start()
	{
		LoginButtons.SetActive(false);
		ResetObj.SetActive(false);

		SetMessage("Checking server...");
		yield return StartCoroutine(CheckServer());
		yield return StartCoroutine(QueryServerList());
		if (isMaintenance)
		{
			yield break;
		}

		// No language stored (a new player's first start, or the settings' change of language, which
		// clears it): the player picks one of the server list's languages before the assets, which
		// are asked in it.
		if (string.IsNullOrEmpty(Config.Language) && Config.LangAbleChange && Config.Languages.Count > 0)
		{
			yield return StartCoroutine(PickLanguage());
		}

		SetMessage("Updating...");
		downloader = NGUITools.AddMissingComponent<AssetsDownloader>(gameObject);
		yield return StartCoroutine(downloader.CheckDownload(false));
		yield return StartCoroutine(downloader.StartDowload());
		yield return StartCoroutine(downloader.UnZip(downloadDisplay, downloadDisplay != null));
		// The language table that the assets' Localization.zip unzips (a header of the languages; a
		// later login reads it anew), shown in the picked or stored language (config.data's).
		Localization.Share.Clear();
		Localization.Share.LoadCSV(Config.PersistentAssetsDirectory + "/Localization.csv", true);
		Localization.language = string.IsNullOrEmpty(Config.Language) ? Config.LangDefault : Config.Language;
		SetMessage(string.Empty);

		JSONNode username = Config.CurrentUserData[ConfigKey.kUsername];
		JSONNode password = Config.CurrentUserData[ConfigKey.kPassword];
		foundAccount = username != null && !string.IsNullOrEmpty(username.Value)
			&& password != null && !string.IsNullOrEmpty(password.Value);

		if (foundAccount && AUTO_LOGIN)
		{
			PrepareLoginFlow();
		}
		else
		{
			ShowButtons();
		}
	}

	private void SetMessage(string text)
	{
		if (messageLabel != null)
		{
			messageLabel.text = text;
		}
	}

	/// <summary>
	/// Asks the version server where the system property server of this build is, retrying each
	/// second until it answers.
	/// </summary>
	IEnumerator CheckServer()
	{
		string platform = Utility.IsAndroidDevice() ? "Android" : "iOS";
		string url = string.Format("{0}{1}/api/?version={2}&platform={3}", APIPath.API_PROTO, APIPath.VERSION_DOMAIN, Config.BuildVersion, platform);
		while (true)
		{
			WWW checkVersion = new WWW(url);
			yield return checkVersion;
			if (string.IsNullOrEmpty(checkVersion.error))
			{
				if (!string.IsNullOrEmpty(checkVersion.text))
				{
					APIPath.API_SYS_PROPERTY = checkVersion.text.Trim();
				}
				if (!APIPath.API_SYS_PROPERTY.EndsWith("/"))
				{
					APIPath.API_SYS_PROPERTY += "/";
				}
				yield break;
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Reads the servers (API, co-op and chat) and the languages from the system property call.
	/// </summary>
	IEnumerator QueryServerList()
	{
		Hashtable param = new Hashtable();
		param.Add("app", Config.AppVersion);
		param.Add("build", Config.BuildVersion);
		param.Add("lang", Config.Language);

		bool wait = true;
		APIRequest.APICall(APIPath.SystemProperty, NetworkHandler.HTTP_METHOD_GET, param,
			(JSONNode json) =>
			{
				ServerSettingManager.Instance.announcementLink = (string)json["announcement_url"];
				APIRequester.Instance.SetServers(json);
				if (json["languages"] != null)
				{
					Config.Languages.Clear();
					foreach (var key in json["languages"].Keys)
					{
						Config.Languages[key] = json["languages"][key].Value;
					}
				}
				wait = false;
			}, () =>
			{
				wait = false;
			});

		while (wait)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Shows the language list and waits for a pick: it becomes the game's language, stored in the
	/// settings (config.data), where Config.CurrentSetting reads it back on a later start.
	/// </summary>
	IEnumerator PickLanguage()
	{
		string picked = null;
		languageSelect.Show((string lang) => picked = lang);
		while (picked == null)
		{
			yield return null;
		}
		Config.Language = picked;
		Localization.language = picked;
		Config.CurrentSetting[ConfigKey.kLanguage] = picked;
		Config.saveCurrentSetting();
	}

	/// <summary>
	/// Shows the login choices again: the login buttons when no account was found, else the
	/// account reset button.
	/// </summary>
	public void ShowButtons()
	{
		clickedLogin = false;
		LoginButtons.SetActive(!foundAccount);
		ResetObj.SetActive(foundAccount);
	}

	/// <summary>
	/// Signs in with the account stored on the device.
	/// </summary>
	public void PrepareLoginFlow()
	{
		if (clickedLogin)
		{
			return;
		}
		clickedLogin = true;
		LoginButtons.SetActive(false);
		ResetObj.SetActive(false);

		Hashtable param = new Hashtable();
		param["username"] = Config.CurrentUserData[ConfigKey.kUsername].Value;
		param["password"] = Config.CurrentUserData[ConfigKey.kPassword].Value;
		SendLogin(APIPath.UserLogin, param);
	}

	/// <summary>
	/// Creates the account of a new player with the chosen name and first pet, then signs in.
	/// </summary>
	public void RegisterUser(string petId, string displayName, PagesManager pageManager)
	{
		if (clickedLogin)
		{
			return;
		}
		clickedLogin = true;

		Hashtable param = new Hashtable();
		param["display_name"] = displayName;
		param["pet_id"] = petId;
		SendLogin(APIPath.UserRegister, param, pageManager);
	}

	private void SendLogin(string path, Hashtable param, PagesManager pageManager = null)
	{
		APIRequest.FillInfo(param);
		if (Nutaku.Unity.SdkPlugin.loginInfo.userId != null)
		{
			param["nutaku_id"] = Nutaku.Unity.SdkPlugin.loginInfo.userId;
		}

		Utility.showLoadingIndicator();
		APIRequest.APICall(path, NetworkHandler.HTTP_METHOD_POST, param, (JSONNode json) =>
		{
			Utility.hideHalfLoadingIndicator();
			if (pageManager != null)
			{
				pageManager.PopAllToRoot();
			}
			OnSignedIn(json);
		}, () =>
		{
			Utility.hideHalfLoadingIndicator();
			ShowButtons();
		}, 30f);
	}

	/// <summary>
	/// Takes the account from a login or register answer (user_id, token, prefix, username,
	/// password, leader_pets), keeps it on the device without the token, and loads the game.
	/// </summary>
	private void OnSignedIn(JSONNode json)
	{
		PlayerData playerInfo = MainGameController.RunningGame.playerInfo;
		playerInfo.UserID = json["user_id"].Value;
		playerInfo.UserToken = json["token"].Value;
		playerInfo.ServerPrefix = json["prefix"].Value;

		accountAllLeaderPets.Clear();
		if (json["leader_pets"] != null)
		{
			foreach (var key in json["leader_pets"].Keys)
			{
				JSONNode values = json["leader_pets"][key];
				int[] pet = new int[values.Count];
				for (int i = 0; i < pet.Length; i++)
				{
					pet[i] = values[i].AsInt;
				}
				accountAllLeaderPets[key] = pet;
			}
		}

		JSONNode loginData = JSON.Parse(json.ToString());
		Config.SaveLoginData(loginData);
		foundAccount = true;

		MainGameController.initQuestSettings();
		MainGameController.initMainGameScene();
	}

	/// <summary>
	/// Opens the announcement page of the server (during maintenance too).
	/// </summary>
	public void OnAnnouncementClick(GameObject sender)
	{
		string link = ServerSettingManager.Instance.announcementLink;
		if (!string.IsNullOrEmpty(link))
		{
			Application.OpenURL(link);
		}
	}
}

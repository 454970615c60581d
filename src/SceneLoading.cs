/*
 * Shows a persistent loading screen that survives scene changes: static Show creates or reuses the
 * single object found by name, and Close destroys it only when the running game's restore page is
 * the map. While it lives, Update cycles a pet portrait, its name and a localized tip on a timer
 * and keeps the alert panel on this screen's layer. CheckDownload can run an asset download
 * through the downloader, and a parallel coroutine mirrors its progress onto a bar and a message.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;

public class SceneLoading : MonoBehaviour {
	public static bool isShowLoading = false;
	public UIPanel panel;
	public ImageFromFile background;
	public GameObject animate;
	public ImageFromFile petImage;
	public UILabel petName;
	public UILabel tips;
	public AssetsDownloader downloader;
	public UIWidget uiDownload;
	public UISprite uiDLBar;
	public UILabel uiDLMessage;
	public Dictionary<string, string> petsExist = new Dictionary<string, string>();
	public string showPet = string.Empty;
	public float showInterval = 3f;
	public int showIdx = 0;
	public int prime = 3;
	public float showTime = 0f;

	public static SceneLoading Instance {
		get {
			GameObject obj = GameObject.Find("Scene Loading");
			return (obj != null) ? obj.GetComponent<SceneLoading>() : null;
		}
	}

	/// <summary>
	/// Reuses the existing screen if one is found, else instantiates the prefab at the world
	/// origin; either way it reactivates the panel and sets the static flag.
	/// </summary>
	public static SceneLoading Show() {
		SceneLoading ui = Instance;
		if( ui == null ) {
			GameObject prefab = Resources.Load<GameObject>("Prefabs/Pages UI/Scene Loading");
			GameObject loading = Instantiate(prefab);
			loading.transform.parent = null;
			loading.transform.position = Vector3.zero;
			loading.transform.rotation = Quaternion.identity;
			ui = loading.GetComponent<SceneLoading>();
		}
		ui.gameObject.SetActive(true);
		ui.panel.gameObject.SetActive(true);
		isShowLoading = true;
		UILabel.RebuildTTF();
		return ui;
	}

	/// <summary>
	/// Hides the normal panel and keeps only the animation, reparented to the root and scaled up
	/// forty times.
	/// </summary>
	public static SceneLoading ShowFullBlack() {
		SceneLoading ui = Show();
		ui.panel.gameObject.SetActive(false);
		Transform an = ui.animate.transform;
		an.parent = ui.transform;
		an.Reset();
		an.localPosition = new Vector2(246f, -495f);
		an.localScale = Vector3.one * 40;
		an.gameObject.SetActive(true);
		return ui;
	}

	public static void Close() {
		// Any other restore page leaves the screen and the flag untouched.
		if( MainGameController.RunningGame.RestorePageAction.PageId != RestorePageAction.Page.Map ) return;
		SceneLoading ui = SceneLoading.Instance;
		if( ui != null ) {
			Destroy(ui.gameObject);
		}
		if( UIAlert.uiPanelObj != null ) {
			NGUITools.SetLayer(UIAlert.uiPanelObj, LayerMask.NameToLayer("UI"));
		}
		isShowLoading = false;
	}

	void Awake() {
		name = "Scene Loading";
		DontDestroyOnLoad(gameObject);
		background.LoadTex("/loading/Background.png");
		// The random start index and prime stride give each screen a different pet order.
		showIdx = UnityEngine.Random.Range(0, 100);
		if( panel.gameObject.activeInHierarchy ) {
			ChangePet();
			ChangeTips();
		}
		showTime = Time.time;
		// Chosen after ChangePet above, so the first pick in Awake steps by the default stride of
		// 3.
		prime = new int[]{ 3, 7, 11, 13, 23 }[UnityEngine.Random.Range(0, 5)];
		SoundManger.Instance.UnloadAll();
		layer = LayerMask.NameToLayer("Loading");
	}

	public int layer = 31;
	void Update() {
		// Re-applied every frame so that any alert shown while loading stays on this screen's
		// layer; Close moves it back to UI.
		if( UIAlert.uiPanelObj != null && UIAlert.uiPanelObj.layer != layer ) {
			NGUITools.SetLayer(UIAlert.uiPanelObj, layer);
		}
		// Swaps the pet once the interval has elapsed, or immediately while no pet image is
		// loaded.
		if( (panel.gameObject.activeInHierarchy && (Time.time - showTime).CompareTo(showInterval) >= 0) || !petImage.HasImage ) {
			ChangePet();
			ChangeTips();
			showTime = Time.time;
		}
	}

	void OnDestroy() {
		background.Unload();
		petImage.Unload();
	}

	public static Dictionary<string, string> WhichPetsExist() {
		// The cached map is reused if it is non-empty; otherwise the config file is read, and a
		// built-in map is the fallback, so the result is never empty.
		Dictionary<string, string> pets = (Instance != null) ? Instance.petsExist : new Dictionary<string, string>();
		if( pets.Count <= 0 ) {
			string path = Application.persistentDataPath + "/Assets/loading.conf";
			string txt = AssetsManager.LoadJson(path);
			pets = JsonMapper.ToObject<Dictionary<string, string>>(txt) ?? new Dictionary<string, string>();
			if( pets.Count <= 0 ) {
				pets["1011"] = "魔法大師・吉絲";
				pets["1014"] = "騎士王・雷歐娜";
				pets["1045"] = "無垢劍姬・凱薩琳";
				pets["1050"] = "盧恩巫女・渥爾娃";
				pets["1055"] = "十二聖杖・猶大";
				pets["1058"] = "風靈召喚・法蒂妮";
				pets["1060"] = "虛無召喚・米妮莫";
				pets["1074"] = "女武神・伊莉莎伯";
				pets["1076"] = "合體霜巨人・貝斯特拉V";
				pets["1082"] = "七罪・煉獄之火・憤怒";
				pets["1084"] = "七罪・朽骨之疾・嫉妒";
			}
		}
		return pets;
	}

	[ContextMenu("Change Pet")]
	public void ChangePet() {
		Dictionary<string, string> pets = petsExist = WhichPetsExist();
		string petKey = string.Empty;
		// Steps through the keys by the prime stride, skipping the pet now shown; for example,
		// with 11 keys, index 57 and stride 3, the next index is (57 + 3) % 11 = 5.
		while( string.IsNullOrEmpty(petKey) || petKey.Equals(showPet) ) {
			List<string> keys = new List<string>(pets.Keys);
			showIdx = (showIdx + prime) % keys.Count;
			petKey = keys[showIdx];
		}
		ChangePet(petKey, pets[petKey]);
	}

	private void ChangePet(string key, string name) {
		petImage.LoadTex(string.Format("/loading/pets/Loading_Pet{0}.png", key));
		petName.text = name;
	}

	[ContextMenu("Change Tips")]
	public void ChangeTips() {
		int tip_count = 6;
		// TryParse writes 0 on failure, so Range(1, 1) then returns 1 and only tip 001 is picked.
		int.TryParse(Localization.Get("loading_tips_count"), out tip_count);
		// D3 pads the number, so 4 becomes loading_tips_004; keys missing from Localization leave
		// the old tip.
		string key = "loading_tips_" + UnityEngine.Random.Range(1, tip_count + 1).ToString("D3");
		if( Localization.Exists(key) ) {
			tips.text = Localization.Get(key);
		}
	}

	public IEnumerator CheckDownload() {
		if( Config.dlInSceneLoading
				&& !(Application.isEditor && Config.dlDisable) ) {
			yield return StartCoroutine(downloader.CheckDownload(false));
			if( downloader.dlPaths.Count > 0 ) {
				yield return StartCoroutine(downloader.ShowDownloadWarning());
				downloader.downloading = true;
				// Started without waiting, so the display runs alongside the download below.
				StartCoroutine(DisplayDownload());
				yield return StartCoroutine(downloader.StartDowload());
			}
		}
		yield break;
	}

	private IEnumerator DisplayDownload() {
		uiDownload.gameObject.SetActive(true);
		uiDLBar.gameObject.SetActive(true);
		uiDLMessage.gameObject.SetActive(true);
		while( downloader.downloading ) {
			if( Config.dlOneBarOneFile ) {
				uiDLBar.fillAmount = downloader.percentFile;
			} else {
				uiDLBar.fillAmount = downloader.percent;
			}
			int need = downloader.needDownload;
			// Counts the file in progress, capped at the total; with 2 of 5 done it shows 3/5.
			int complete = Mathf.Min(downloader.downloaded + 1, need);
			uiDLMessage.text = string.Format("Downloading... {0}/{1}", complete, need);
			yield return DLM.EOF;
		}
		uiDownload.gameObject.SetActive(false);
		yield break;
	}
}

/*
 * Downloads per-category bundle manifests (JSON objects mapping bundle name to CRC) from a server,
 * compares each with the copy saved locally, and fetches only bundles whose CRC is new or changed.
 * GetInstance builds or finds the single persistent manager object and picks a platform URL.
 * DownloadJson fills the shared json dictionary and the CRC dictionaries and totals downNeed.
 * DownloadALL then fetches the listed bundles and replaces each CRC dictionary with the full
 * server manifest. The coroutines share jsonTemp and json, so DownloadJson must finish before
 * DownloadALL, which indexes json by category key and clears it at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System.IO;

public class BundleManager : MonoBehaviour {

    /// <summary>
    /// Cached singleton; null until GetInstance first runs.
    /// </summary>
    public static BundleManager instance;

    public string bundleFolder = string.Empty;
    public string url = string.Empty;
    /// <summary>
    /// downNeed counts bundles to fetch and downloaded counts entries processed. downPercent is
    /// downloaded plus the current request's progress fraction, so 3 finished with the fourth at
    /// 0.4 gives 3.4.
    /// </summary>
    public int downNeed;
    public int downloaded;
    public float downPercent;
    public bool downShow;

    /// <summary>
    /// Result of the last DownloadJson(string) call; empty when the response was not
    /// brace-delimited.
    /// </summary>
    private string jsonTemp = string.Empty;
    /// <summary>
    /// Keyed "Atlas", "Font", "MenuUI", "BattleUI", "BattleBG", "Sound", "Gods"; DownloadALL
    /// indexes all seven, so a missing key throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, string> json = new Dictionary<string, string>();
    public bool hasJson;
    /// <summary>
    /// Bundle name to CRC. After DownloadJson these hold only new or changed entries; after
    /// DownloadALL they hold the whole server manifest.
    /// </summary>
    public Dictionary<string, uint> atlasCrc = new Dictionary<string, uint>();
    public Dictionary<string, uint> fontCrc = new Dictionary<string, uint>();
    public Dictionary<string, uint> MenuUICrc = new Dictionary<string, uint>();
    public Dictionary<string, uint> battleUICrc = new Dictionary<string, uint>();
    public Dictionary<string, uint> battleBGCrc = new Dictionary<string, uint>();
    public Dictionary<string, uint> soundCrc = new Dictionary<string, uint>();
    public Dictionary<string, uint> godCrc = new Dictionary<string, uint>();
    public Dictionary<string, uint> petCrc = new Dictionary<string, uint>();

    /// <summary>
    /// Assigned only when GetInstance creates the object itself; an instance found in the scene
    /// keeps whatever was set on it.
    /// </summary>
    public KeepAtlas keepAtlas;
    public KeepFont keepFont;
    public KeepMenu keepMenu;
    public KeepBattle keepBattle;

    public static BundleManager GetInstance()
    {
        // An existing component in the scene is preferred over creating a new object.
        if (instance == null) {
            instance = FindObjectOfType<BundleManager>();
        }

        GameObject go;
        if (instance == null) {
            go = new GameObject("BundleManager");
            instance = go.AddComponent<BundleManager>();
            go.transform.SetParent(null);
            instance.keepAtlas = go.AddComponent<KeepAtlas>();
            instance.keepFont = go.AddComponent<KeepFont>();
            instance.keepMenu = go.AddComponent<KeepMenu>();
            instance.keepBattle = go.AddComponent<KeepBattle>();
        }

        // Runs on every call, as does the URL selection below, so each call also resets url.
        DontDestroyOnLoad(instance.gameObject);

        string ip = string.Empty;
        if (Debug.isDebugBuild) {
            if (string.IsNullOrEmpty(Network.player.ipAddress) || Network.player.ipAddress.StartsWith("192.168.10")) {
                ip = APIPath.SERVER_URL + "user/builder";
            } else {
                ip = APIPath.SERVER_URL + "user/builder";
            }
        } else {
            ip = APIPath.SERVER_URL + "user/builder";
        }

        // On platforms other than Android and iOS url keeps its previous value, initially empty,
        // which makes DownloadJson skip every request.
        if (Application.platform == RuntimePlatform.Android) {
            instance.url = ip + "/ab03_android";
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            instance.url = ip + "/ab03_ios";
        }

        return instance;
    }

    internal void UnloadAll()
    {
        // Each keeper is null-checked because a scene-found instance may lack some of them.
        if (keepAtlas != null) {
            keepAtlas.UnloadAll();
        }

        if (keepFont != null) {
            keepFont.UnloadAll();
        }

        if (keepMenu != null) {
            keepMenu.UnloadAll();
        }

        if (keepBattle != null) {
            keepBattle.UnloadAll();
        }
    }

    /// <summary>
    /// Clears all manifest state so DownloadJson can start over; hasJson stays false until the next
    /// successful fetch.
    /// </summary>
    public void DownloadReset()
    {
        jsonTemp = string.Empty;
        hasJson = false;
        json.Clear();
        atlasCrc.Clear();
        fontCrc.Clear();
        MenuUICrc.Clear();
        battleUICrc.Clear();
        battleBGCrc.Clear();
        soundCrc.Clear();
        godCrc.Clear();
        petCrc.Clear();
    }

    /// <summary>
    /// Only checks the first and last characters, so "{}" passes while text with leading whitespace
    /// fails.
    /// </summary>
    private bool IsJson(string s)
    {
        return !string.IsNullOrEmpty(s) && s.StartsWith("{") && s.EndsWith("}");
    }

    public IEnumerator DownloadJson()
    {
        // When the returned text equals one fixed value, url is replaced with the platform path; a
        // failed request leaves url unchanged.
        WWW www_ip = new WWW(APIPath.SERVER_URL + "user/builder/getip.php");
        yield return www_ip;
        if (string.IsNullOrEmpty(www_ip.error)) {
            string ip = www_ip.text.Trim();
            if (ip == "203.0.113.75") {
                if (Application.platform == RuntimePlatform.Android) {
                    BundleManager.instance.url = APIPath.SERVER_URL + "user/builder/ab03_android";
                } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                    BundleManager.instance.url = APIPath.SERVER_URL + "user/builder/ab03_ios";
                }
            }
        }
        // Starts true only when a URL exists; the loop below ANDs in each manifest's validity.
        hasJson = !string.IsNullOrEmpty(url);

        bundleFolder = Config.PersistentAssetsDirectory + "/AssetBundles";
        if (!string.IsNullOrEmpty(url)) {
            // The version-specific atlas manifest is tried first; the generic one is stored even
            // if invalid, which the validity loop then catches.
            yield return StartCoroutine(DownloadJson(url + "/atlas/" + Config.BuildVersion + ".json"));

            if (IsJson(jsonTemp)) {
                json["Atlas"] = jsonTemp;
            }
            else {
                yield return StartCoroutine(DownloadJson(url + "/atlas/atlas.json"));
                json["Atlas"] = jsonTemp;
            }

            // Each request overwrites jsonTemp, so its value is copied into json straight after
            // the yield.
            yield return StartCoroutine(DownloadJson(url + "/font/font.json"));
            json["Font"] = jsonTemp;
            yield return StartCoroutine(DownloadJson(url + "/menu/menu.json"));
            json["MenuUI"] = jsonTemp;
            yield return StartCoroutine(DownloadJson(url + "/battleui/battleui.json"));
            json["BattleUI"] = jsonTemp;
            yield return StartCoroutine(DownloadJson(url + "/battlebg/battlebg.json"));
            json["BattleBG"] = jsonTemp;
            yield return StartCoroutine(DownloadJson(url + "/sound/sound.json"));
            json["Sound"] = jsonTemp;
            yield return StartCoroutine(DownloadJson(url + "/gods/gods.json"));
            json["Gods"] = jsonTemp;

            var ret = false;
            foreach (var kv in json) {
                // One invalid manifest makes hasJson false and skips the whole comparison.
                hasJson &= ret = IsJson(kv.Value);
            }
        }

        if (hasJson) {
            AnalysisJson(atlasCrc, json["Atlas"], bundleFolder + "/atlas/bundle.json");
            AnalysisJson(fontCrc, json["Font"], bundleFolder + "/font/bundle.json");
            AnalysisJson(MenuUICrc, json["MenuUI"], bundleFolder + "/menu/bundle.json");
            AnalysisJson(battleUICrc, json["BattleUI"], bundleFolder + "/battleui/bundle.json");
            AnalysisJson(battleBGCrc, json["BattleBG"], bundleFolder + "/battlebg/bundle.json");
            AnalysisJson(soundCrc, json["Sound"], bundleFolder + "/sound/bundle.json");
            AnalysisJson(godCrc, json["Gods"], bundleFolder + "/gods/bundle.json");

            downNeed = 0;
            downNeed += this.atlasCrc.Count;
            downNeed += this.fontCrc.Count;
            downNeed += this.MenuUICrc.Count;
            downNeed += this.battleUICrc.Count;
            downNeed += this.battleBGCrc.Count;
            downNeed += this.soundCrc.Count;
            downNeed += this.godCrc.Count;
            downNeed += this.petCrc.Count;
        }
    }

    /// <summary>
    /// Sets jsonTemp to the response text when it starts with "{" and ends with "}", and to empty
    /// for any other response, including an empty one.
    /// </summary>
    public IEnumerator DownloadJson(string jsonUrl)
    {
        WWW www = new WWW(jsonUrl);
        yield return www;
        string s = www.text;
        if (!string.IsNullOrEmpty(s) && s.StartsWith("{") && s.EndsWith("}")) {
            jsonTemp = s;
        }
        else {
            jsonTemp = string.Empty;
        }
    }

    /// <summary>
    /// A missing local file is read as "{}", so every server entry counts as new. Identical text
    /// returns with dict empty. Example: local {"a":1,"b":2} and server {"a":1,"b":3,"c":4} leave
    /// dict as {"b":3,"c":4}; entries only present locally are ignored.
    /// </summary>
    private void AnalysisJson(Dictionary<string, uint> dict, string json, string path)
    {
        dict.Clear();

        string s = File.Exists(path) ? File.ReadAllText(path) : "{}";
        if (json.Equals(s)) {
            return;
        }

        var newCrc = JsonMapper.ToObject<Dictionary<string, uint>>(json);
        var curCrc = JsonMapper.ToObject<Dictionary<string, uint>>(s);

        foreach (var crc in newCrc) {
            var key = crc.Key;
            if (curCrc.ContainsKey(key)) {
                if (curCrc[key].Equals(newCrc[key])) {
                    continue;
                }
            }

            dict[key] = crc.Value;
        }
    }

    /// <summary>
    /// With fake true no network request is made, but the CRC dictionaries are still rebuilt from
    /// json, so DownloadJson must have filled it.
    /// </summary>
    public IEnumerator DownloadALL(bool fake)
    {
        downloaded = 0;
        downPercent = 0;
        downShow = false;
        if (!fake) {
            yield return StartCoroutine(DownloadBundle(atlasCrc, "atlas", json["Atlas"]));
            yield return StartCoroutine(DownloadBundle(fontCrc, "font", json["Font"]));
            yield return StartCoroutine(DownloadBundle(MenuUICrc, "menu", json["MenuUI"]));
            yield return StartCoroutine(DownloadBundle(battleUICrc, "battleui", json["BattleUI"]));
            yield return StartCoroutine(DownloadBundle(battleBGCrc, "battlebg", json["BattleBG"]));
            yield return StartCoroutine(DownloadBundle(soundCrc, "sound", json["Sound"]));
            yield return StartCoroutine(DownloadBundle(godCrc, "gods", json["Gods"]));
        }

        // Each dictionary is replaced by a copy of the full server manifest, dropping the
        // changed-only lists built by AnalysisJson.
        atlasCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["Atlas"]));
        fontCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["Font"]));
        MenuUICrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["MenuUI"]));
        battleUICrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["BattleUI"]));
        battleBGCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["BattleBG"]));
        soundCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["Sound"]));
        godCrc = new Dictionary<string, uint>(JsonMapper.ToObject<Dictionary<string, uint>>(json["Gods"]));

        // json is emptied here, so a second DownloadALL without a new DownloadJson throws on the
        // first lookup.
        json.Clear();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Waits one frame, then clears json and unloads unused assets without downloading anything.
    /// </summary>
    public IEnumerator BindBundles()
    {
        yield return 0;
        json.Clear();
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Each entry downloads into "&lt;key&gt;.unity3d.ass"; on success an older
    /// "&lt;key&gt;.unity3d" is deleted and the temporary file moved into its place, otherwise the
    /// temporary file is deleted.
    /// </summary>
    public IEnumerator DownloadBundle(Dictionary<string, uint> crcDict, string name, string json)
    {
        string folder = Config.PersistentAssetsDirectory + "/AssetBundles/";

        if (!Directory.Exists(bundleFolder + "/" + name)) {
            Directory.CreateDirectory(bundleFolder + "/" + name);
        }

        foreach (var kv in crcDict) {
            string s = bundleFolder + "/" + name + "/" + kv.Key + ".unity3d";
            // Keys whose path resolves outside the category folder are skipped, yet still counted
            // in downloaded.
            if (IsInsideFolder(bundleFolder + "/" + name, s)) {
                string url = this.url + "/" + name + "/" + kv.Key + ".unity3d";

                string sa = s + ".ass";
                BundleDownHandler handler = new BundleDownHandler(sa);
                handler.Output = File.Create(sa);
                // Asks for the whole file starting at byte 0.
                WWW www = new WWW(url, null, new Dictionary<string, string>() { { "Range", string.Format("bytes={0}-", 0) } });
                // Updates progress once per frame; downNeed is set here to this category's entry
                // count, replacing the total from DownloadJson.
                while (!www.isDone) {
                    downPercent = www.progress + downloaded;
                    downNeed = crcDict.Count;
                    downShow = true;
                    yield return 0;
                }
                yield return www;

                if (handler.Output != null) {
                    handler.Output.Close();
                    handler.Output = null;
                    if (string.IsNullOrEmpty(www.error)) {
                        if (File.Exists(s)) {
                            File.Delete(s);
                        }
                        File.Move(sa, s);
                    } else {
                        File.Delete(sa);
                    }
                }
            }

            downloaded++;
        }
    }

    /// <summary>
    /// Both paths are normalised with GetFullPath and the root gets exactly one trailing separator,
    /// so "atlas2/x" does not count as inside "atlas". Comparison is ordinal, and any path
    /// exception yields false.
    /// </summary>
    private static bool IsInsideFolder(string folder, string path)
    {
        try {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, System.StringComparison.Ordinal);
        }
        catch (System.Exception) {
            return false;
        }
    }

    #region ForPlayMode

    /// <summary>
    /// Starts coRemapping, which only waits one frame.
    /// </summary>
    public void Remapping()
    {
        StartCoroutine(coRemapping());
    }

    private IEnumerator coRemapping()
    {
        yield return 0;
    }

    #endregion
}

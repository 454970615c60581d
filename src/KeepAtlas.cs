/*
 * Keeps atlas bundles and swaps NGUI atlases for versions loaded from downloaded bundles. Bundle
 * files and cached atlases are keyed by Utility.sha1Hashed of names, and variant suffixes share
 * one bundle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class KeepAtlas : BundleKeeper {

    public Dictionary<string, UIAtlas> atlasDict = new Dictionary<string, UIAtlas>();
    public Dictionary<string, int> refDict = new Dictionary<string, int>();

    /// <summary>
    /// Returns the manager's field, which is null if the manager came from the scene without one.
    /// </summary>
    public static KeepAtlas GetInstance()
    {
        return BundleManager.GetInstance().keepAtlas;
    }

    public override Dictionary<string, uint> CrcDict {
        get {
            return BundleManager.GetInstance().atlasCrc;
        }
    }

    public override string folder {
        get {
            return Config.PersistentAssetsDirectory + "/AssetBundles/atlas";
        }
    }

    public override IEnumerator StartDown()
    {
        yield return 0;
    }

    public override void UnloadAll()
    {
        // Base unload runs first, then the atlas caches and counters are reset.
        base.UnloadAll();

        bindList.Clear();
        refDict.Clear();
        atlasDict.Clear();
        count = 0;
    }

    // 替换图集
    public static bool MapAtlas(UISprite sprite)
    {
        sprite.atlas = MapAtlas(sprite.atlas);
        return sprite.atlas != null;
    }

    // 替换图集
    public static bool MapAtlas(UIFont font)
    {
        font.atlas = MapAtlas(font.atlas);
        return font.atlas != null;
    }

    public static UIAtlas MapAtlas(UIAtlas atlas)
    {
        // The "ui_download" atlas is never replaced, and the original is kept when no replacement
        // is found.
        if (atlas != null) {
            var shortKey = atlas.name;

            if (shortKey.Equals("ui_download")) {
                return atlas;
            }
            else {
                return MapAtlas(shortKey) ?? atlas;
            }
        }
        else {
            return atlas;
        }
    }

    /// <summary>
    /// Suffixes are cut to find the bundle: "fx_Additive" and "fx_ColorMaskWhite" both load the
    /// bundle hashed from "fx". For "fx_Additive" the prefabs "fx_Additive.prefab" and
    /// "fx_Additive_Additive.prefab" are tried, and the second falls back to the first.
    /// </summary>
    public static UIAtlas MapAtlas(string key)
    {
        var additive = key.EndsWith("_Additive");

        var k = key.IndexOf("_Additive");
        if (k < 0) {
            k = key.IndexOf("_ColorMaskWhite");
        }

        var shortKey = k >= 0 ? key.Substring(0, k) : key;

        string host = Utility.sha1Hashed(shortKey);
        string effect = Utility.sha1Hashed(key);
        string effectAdd = Utility.sha1Hashed(key + "_Additive");

        KeepAtlas manager = KeepAtlas.GetInstance();
        // A cached null entry falls through to another load attempt.
        if (!additive && manager.atlasDict.ContainsKey(effect)) {
            if (manager.atlasDict[effect] != null) {
                return manager.atlasDict[effect];
            }
        }
        if (additive && manager.atlasDict.ContainsKey(effectAdd)) {
            if (manager.atlasDict[effectAdd] != null) {
                return manager.atlasDict[effectAdd];
            }
        }

        // Any exception while loading is swallowed and null is returned.
        try {
            AssetBundle bundle = null;
            if (manager.bundles.ContainsKey(host)) {
                bundle = manager.bundles[host];
            }

            if (bundle == null) {
                string path = Config.PersistentAssetsDirectory + "/AssetBundles/atlas/" + host + ".unity3d";
                bundle = AssetsManager.LoadBundle(path);
            }

            if (bundle != null) {
                manager.bundles[host] = bundle;

                GameObject go = null;

                go = bundle.LoadAsset<GameObject>(key + ".prefab");
                if (go != null) {
                    manager.atlasDict[effect] = go.GetComponent<UIAtlas>();
                }
                else {
                    manager.atlasDict[effect] = null;
                }

                go = bundle.LoadAsset<GameObject>(key + "_Additive.prefab");
                if (go != null) {
                    manager.atlasDict[effectAdd] = go.GetComponent<UIAtlas>();
                }
                else {
                    // A missing additive prefab aliases the plain entry, so additive lookups still
                    // return an atlas.
                    manager.atlasDict[effectAdd] = manager.atlasDict[effect];
                }

                if (additive) {
                    if (manager.atlasDict[effectAdd] != null) {
                        return manager.atlasDict[effectAdd];
                    }
                }
                else {
                    if (manager.atlasDict[effect] != null) {
                        return manager.atlasDict[effect];
                    }
                }
            }
        }
        catch {
        }

        return null;
    }

    /// <summary>
    /// Reads the cache only and never loads; it finds an atlas only after MapAtlas ran with this
    /// exact name.
    /// </summary>
    public static UIAtlas FindAtlas(string atlasName)
    {
        KeepAtlas manager = KeepAtlas.GetInstance();
        var host = Utility.sha1Hashed(atlasName);
        if (manager.atlasDict.ContainsKey(host)) {
            return manager.atlasDict[host];
        }

        return null;
    }
}

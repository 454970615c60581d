/*
 * Loads every .unity3d file in the subclass's folder into an AssetBundle, one file per frame,
 * keyed by the file name without its extension. It also caches textures loaded from those bundles
 * by asset path. StartDown must run as a coroutine before GetTexture or GetSprite can find
 * anything. UnloadAll, which also runs on destroy, unloads the bundles and clears the caches and
 * flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public abstract class BundleKeeper : MonoBehaviour {
    public Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
    public Dictionary<string, Texture2D> texDict = new Dictionary<string, Texture2D>();
    public bool isDown;
    public bool downAll = true;
    public List<string> bindList = new List<string>();
    public int count;

    public AssetBundle this[string key] {
        get {
            if (this.bundles.ContainsKey(key))
                return this.bundles[key];
            else
                return null;
        }
        private set {
            this.bundles[key] = value;
        }
    }

    public abstract Dictionary<string, uint> CrcDict { get; }
    public abstract string folder { get; }

    public virtual IEnumerator StartDown() {
        var dirInfo = new DirectoryInfo(folder);
        if (dirInfo.Exists) {
            var infos = dirInfo.GetFiles("*.unity3d");
            foreach (var info in infos) {
                // Drops the eight characters of ".unity3d", so "ui.unity3d" becomes the key "ui".
                var key = info.Name.Substring(0, info.Name.Length - 8);
                if (!this.bundles.ContainsKey(key)) {
                    this.Reload(key, info.FullName);
                    yield return null;
                }
            }
            // isDown and count are set only when the folder exists. count is the number of files
            // found, including ones skipped here or ones that failed to load.
            this.isDown = true;
            this.count = infos.Length;
        }
    }

    void OnDestroy() {
        this.UnloadAll();
    }

    public void Reload(string key, string path) {
        if (File.Exists(path)) {
            byte[] data = System.IO.File.ReadAllBytes(path);
            if (data != null && data.Length > 0) {
                AssetBundle ab = AssetBundle.LoadFromMemory(data);
                if (ab != null) {
                    this.bundles[key] = ab;
                }
            }
        }
    }

    public virtual void UnloadAll() {
        foreach (KeyValuePair<string, AssetBundle> pair in this.bundles) {
            if (pair.Value != null) {
                // Unload(true) also destroys assets already loaded from the bundle, so textures
                // cached in texDict are no longer usable, which is why texDict is cleared too.
                pair.Value.Unload(true);
            }
        }
        this.bundles.Clear();
        this.texDict.Clear();
        this.isDown = false;
        this.count = 0;
    }

    public Texture2D GetTexture(string key, string path) {
        // The cache is keyed by path alone, so the same path requested from two bundles returns
        // whichever texture was cached first.
        if (this.texDict.ContainsKey(path)) {
            return this.texDict[path];
        } else if (this.bundles.ContainsKey(key)) {
            Texture2D tex = this.bundles[key].LoadAsset<Texture2D>(path);
            // A null result is cached as well, so later calls for this path return null without
            // asking the bundle again.
            this.texDict[path] = tex;
            return tex;
        }
        return null;
    }

    public Sprite GetSprite(string key, string path) {
        // Indexes the dictionary directly, unlike GetTexture, so the key must already be loaded. A
        // missing key throws KeyNotFoundException.
        var bundle = this.bundles[key];
        Texture2D tex = bundle.LoadAsset<Texture2D>(path);
        if (tex != null) {
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
        return null;
    }
}

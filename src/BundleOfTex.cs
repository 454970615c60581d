/*
 * Base component that shows a texture from an asset bundle on its UITexture at Awake; subclasses
 * choose the keeper that caches bundles and textures.
 */
using UnityEngine;

public abstract class BundleOfTex : MonoBehaviour {

    [Header("Image")]
    public UITexture ui;

    public abstract BundleKeeper Keeper { get; }

    public string file = string.Empty;
    public string asset = string.Empty;

    /// <summary>
    /// Only the reference is cleared; the texture stays cached in the keeper's texDict.
    /// </summary>
    private void OnDestroy()
    {
        if (ui != null) {
            ui.mainTexture = null;
        }
    }

    private void Awake()
    {
        if (ui == null) {
            return;
        }

        LoadTex();
    }

    [ContextMenu("Load")]
    public virtual void LoadTex()
    {
        // Looks in texDict by asset first, then in loaded bundles by file, then reloads the bundle
        // from the keeper's folder. If the bundle is still missing, ui is left unchanged.
        BundleKeeper keeper = Keeper;
        if (keeper.texDict.ContainsKey(asset)) {
            ui.mainTexture = keeper.texDict[asset];
            return;
        }

        if (!keeper.bundles.ContainsKey(file)) {
            keeper.Reload(file, Keeper.folder + "/" + file + ".unity3d");
        }

        if (keeper.bundles.ContainsKey(file)) {
            AssetBundle bundle = keeper.bundles[file];
            Texture2D tex = bundle.LoadAsset<Texture2D>(asset);
            keeper.texDict[asset] = tex;
            ui.mainTexture = tex;
        }
    }
}

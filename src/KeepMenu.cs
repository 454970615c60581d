/*
 * BundleOfMenu uses KeepMenu, tied to menu CRCs and the menu folder, but overrides LoadTex to do
 * nothing, so Awake never loads a texture.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BundleOfMenu : BundleOfTex {
    
    public override BundleKeeper Keeper
    {
        get { return KeepMenu.GetInstance(); }
    }
    
    public override void LoadTex()
    {
        // Nothing to do.
    }
}

public class KeepMenu : BundleKeeper {

    public static KeepMenu GetInstance()
    {
        BundleManager manager = BundleManager.GetInstance();
        return NGUITools.AddMissingComponent<KeepMenu>(manager.gameObject);
    }

    public override Dictionary<string, uint> CrcDict {
        get {
            return BundleManager.GetInstance().MenuUICrc;
        }
    }

    public override string folder {
        get {
            return Config.PersistentAssetsDirectory + "/AssetBundles/menu";
        }
    }
    
}

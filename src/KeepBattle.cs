/*
 * BundleOfBattle draws textures through KeepBattle, which reads battle UI CRCs and the battleui
 * bundle folder. GetInstance adds the keeper to the manager object if missing.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class BundleOfBattle : BundleOfTex {

    public override BundleKeeper Keeper
    {
        get { return KeepBattle.GetInstance(); }
    }
}

public class KeepBattle : BundleKeeper {

    public static KeepBattle GetInstance()
    {
        BundleManager manager = BundleManager.GetInstance();
        return NGUITools.AddMissingComponent<KeepBattle>(manager.gameObject);
    }

    public override Dictionary<string, uint> CrcDict {
        get {
            return BundleManager.GetInstance().battleUICrc;
        }
    }
    
    public override string folder {
        get {
            return Config.PersistentAssetsDirectory + "/AssetBundles/battleui";
        }
    }

}

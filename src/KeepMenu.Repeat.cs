using UnityEngine;
using System.Collections.Generic;

// Repeat kept out of the build: the kept KeepMenu is in KeepMenu.cs.
#if REPEAT_KEPT_OUT
public class KeepMenu : BundleKeeper {
	public static KeepMenu GetInstance()
	{
		BundleManager bm = BundleManager.GetInstance();
		// Adds the component to the BundleManager object on first call and reuses it after that.
		return NGUITools.AddMissingComponent<KeepMenu>(bm.gameObject);
	}
	
	public override Dictionary<string, uint> CrcDict {
		get{return BundleManager.GetInstance().MenuUICrc;}
	}
	public override string folder {
		get { return Config.PersistentAssetsDirectory + "/AssetBundles/menu"; }
	}

}
#endif

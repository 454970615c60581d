/*
 * Supplies font textures from asset bundles in the persistent font folder, reached through the
 * BundleManager's keepFont field. MapFont gives a UIFont's material its texture through
 * LoadTexture. LoadTexture removes every "_Additive" from the material name and hashes the rest to
 * find the bundle file. It then stores the bundle and the texture so later calls reuse them.
 * StartDown does no work, and UnloadAll clears the base state along with the bind list, reference
 * counts and count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KeepFont : BundleKeeper
{
	public Dictionary<string, Font> ttf = new Dictionary<string, Font> (); 
	public List<UIFont> fontList = new List<UIFont>();
	public Dictionary<string, int> refDict = new Dictionary<string, int> ();
	public static KeepFont GetInstance()
	{	
		return BundleManager.GetInstance().keepFont;
	}
	
	public override Dictionary<string, uint> CrcDict 
	{
		get{return BundleManager.GetInstance().fontCrc;}
	}
	public override string folder 
	{
		get { return Config.PersistentAssetsDirectory + "/AssetBundles/font"; }
	}
	
		
	public override IEnumerator StartDown ()
	{		
		yield return 0;
	}
	public override void UnloadAll ()
	{
		base.UnloadAll ();
		bindList.Clear ();
		refDict.Clear ();
		count = 0;
	}

	internal static bool MapFont (UIFont font)
	{
		if (font.material != null) {
			// The texture is assigned even when lookup yields null, so the result is false both
			// then and when there is no material.
			font.material.mainTexture = LoadTexture (font.material);
			return (font.material.mainTexture != null);
		}
		return false;
	}

	private static Texture LoadTexture (Material material)
	{
		if (material != null) {
			string textureName = material.name;
			bool _Additive = textureName.EndsWith ("_Additive");
			textureName = textureName.Replace ("_Additive", string.Empty);
			// Materials named ui_download, with or without the suffix, keep their current texture
			// and skip any bundle lookup.
			if (textureName.Equals ("ui_download")) {
				return material.mainTexture;
			}
			string bundleName = Utility.sha1Hashed (textureName);
			KeepFont keepFont = GetInstance ();
			
			// Both variants reuse the cached texture once their shared bundle has been loaded.
			if (keepFont.texDict.ContainsKey (bundleName) && keepFont.texDict [bundleName] != null) {
				return keepFont.texDict [bundleName];
			}
			try {
				string bundlePath = Config.PersistentAssetsDirectory + "/AssetBundles/font/" + bundleName + ".unity3d";
				// If the bundle is already registered but no texture is stored for it, nothing is
				// loaded and null is returned; any exception while loading also ends in null.
				if (!keepFont.bundles.ContainsKey (bundleName)) {
					AssetBundle ab = AssetsManager.LoadBundle (bundlePath);
					if (ab != null) {
						keepFont.bundles [bundleName] = ab;
						Texture2D font = ab.LoadAsset<Texture2D> (textureName + ".png");
						keepFont.texDict [bundleName] = font;
						return font;
					}
				}
			} catch {
			}
		}
		return null;
	}
}

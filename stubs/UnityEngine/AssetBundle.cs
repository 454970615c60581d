// Stand-in for the Unity engine: AssetBundle, whose loads give the same blank assets as Resources (no bundle data is read)
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AssetBundle : Object
	{
		readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		// What a bundle's prefab holds (its children and their components) the start gives, as it
		// gives the scenes: each maker gets the asset's name ("pet12.prefab") and the blank prefab.
		public static event Action<string, GameObject> prefabMade;

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			return binary == null || binary.Length == 0 ? null : new AssetBundle();
		}

		// A bundle's asset list is in its data, which is not read here.
		public string[] GetAllAssetNames() { return new string[0]; }

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

		public Object LoadAsset(string name, Type type)
		{
			if (loaded.TryGetValue((name, type), out Object cached) && cached) return cached;
			Object asset = AssetMaker.Make(name, type);
			if (asset != null) loaded[(name, type)] = asset;
			if (asset is GameObject prefab) prefabMade?.Invoke(name, prefab);
			return asset;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			var request = new AssetBundleRequest { asset = LoadAsset(name, type) };
			request.Finish();
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in loaded.Values) DestroyImmediate(asset);
			loaded.Clear();
		}
	}
}

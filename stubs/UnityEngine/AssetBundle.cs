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

// Stand-in for the Unity engine: Resources, blank prefabs and placeholders by path; text assets from a folder (UNITY_RESOURCES_PATH)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

		// Without a type, the path's first folder tells sounds and animator controllers; anything else is a prefab.
		public static Object Load(string path)
		{
			string folder = path.Split('/')[0];
			Type type = folder == "Sounds" ? typeof(AudioClip) : folder == "Animation" ? typeof(RuntimeAnimatorController) : typeof(GameObject);
			return Load(path, type);
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>
		/// Unity returns null when there is no asset at the path. This stub builds a placeholder
		/// for any type AssetMaker knows, so a load seldom fails.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (loaded.TryGetValue((path, systemTypeInstance), out Object cached) && cached) return cached;
			Object asset = AssetMaker.Make(path, systemTypeInstance);
			if (asset != null) loaded[(path, systemTypeInstance)] = asset;
			return asset;
		}

		// Every live object of that type, prefabs and inactive objects included.
		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in GameObject.all.ToArray())
			{
				if (go.destroyed) continue;
				if (go is T self) found.Add(self);
				foreach (Component c in go.components)
					if (!c.destroyed && c is T component) found.Add(component);
			}
			return found.ToArray();
		}

		/// <summary>
		/// Unity finishes the load over later frames; here the asset is loaded at once, and the
		/// request is already done when it is returned.
		/// </summary>
		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			var request = new ResourceRequest { asset = Load<T>(path) };
			request.Finish();
			return request;
		}

		/// <summary>
		/// Nothing is unloaded here and the operation is done at once, unlike Unity, which frees
		/// assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Finish();
			return op;
		}
	}

	// Makes the stand-in assets: a blank prefab carrying the game's MonoBehaviour named like it,
	// a TextAsset read from the resources folder where the file exists, else blank placeholders.
	internal static class AssetMaker
	{
		static readonly string[] textExtensions = { "", ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml" };

		internal static Object Make(string path, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(path.Replace('\\', '/').Split('/').Last());
			if (type == typeof(TextAsset)) return ReadText(path);
			if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = Prefab(name);
				if (!typeof(Component).IsAssignableFrom(type)) return prefab;
				return prefab.GetComponent(type) ?? (type.IsAbstract ? null : prefab.AddComponent(type));
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return Named(ScriptableObject.CreateInstance(type), name);
			if (type == typeof(Texture) || type == typeof(Texture2D)) return Named(new Texture2D(2, 2), name);
			if (type == typeof(Sprite)) return Named(Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f)), name);
			if (type == typeof(Material)) return Named(new Material((Shader)null), name);
			if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
				return Named((Object)Activator.CreateInstance(type), name);
			return null;
		}

		static Object Named(Object o, string name)
		{
			o.name = name;
			return o;
		}

		internal static GameObject Prefab(string name)
		{
			var go = new GameObject(name) { asset = true };
			Type script = GameScript(name);
			if (script != null) go.AddComponent(script);
			return go;
		}

		static Type GameScript(string name)
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly == typeof(AssetMaker).Assembly || assembly.IsDynamic) continue;
				Type[] types;
				try { types = assembly.GetTypes(); }
				catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (Type t in types)
					if (t.Name == name && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
						return t;
			}
			return null;
		}

		static TextAsset ReadText(string path)
		{
			string folder = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
			if (string.IsNullOrEmpty(folder)) return null;
			foreach (string ext in textExtensions)
			{
				string file = Path.Combine(folder, path + ext);
				if (File.Exists(file)) return (TextAsset)Named(new TextAsset(File.ReadAllBytes(file)), Path.GetFileNameWithoutExtension(path));
			}
			return null;
		}
	}
}

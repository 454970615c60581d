// Stand-in for the Unity engine: what a scene or prefab would fill in a new component's serialized fields
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	// Scenes and prefabs are absent here: a game component's serialized GameObject and Component
	// fields get a blank child carrying that type, an asset where the field holds a prefab (a chain
	// of game components stops after MaxDepth);
	// serialized strings, lists, arrays and [Serializable] classes (UnityEvent among them) get empty
	// values, as Unity's deserialization leaves them.
	internal static class Filler
	{
		const int MaxDepth = 3;
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static bool IsStandIn(Type t) { return t.Assembly == typeof(Filler).Assembly; }

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		internal static void Fill(Component c, int depth) { FillFields(c, c, depth, 0); }

		// Fields of the game's own classes only; the stand-ins set up their own state.
		static void FillFields(object target, Component c, int depth, int nesting)
		{
			for (Type t = target.GetType(); t != null && !IsStandIn(t); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (!IsSerialized(f) || f.GetValue(target) != null) continue;
					object value = Blank(c, f.FieldType, f.Name, depth, nesting);
					if (value != null) f.SetValue(target, value);
				}
		}

		static object Blank(Component c, Type ft, string name, int depth, int nesting)
		{
			if (ft == typeof(string)) return "";
			if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), new int[ft.GetArrayRank()]);
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
				return Activator.CreateInstance(ft);
			if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
				&& !ft.IsAbstract && !ft.ContainsGenericParameters && ft.GetConstructor(Type.EmptyTypes) != null)
			{
				if (nesting >= MaxDepth) return null;
				object plain = Activator.CreateInstance(ft);
				FillFields(plain, c, depth, nesting + 1);
				return plain;
			}
			if (depth >= MaxDepth) return null;
			if (ft == typeof(GameObject)) return Child(c, name);
			if (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.ContainsGenericParameters) return null;
			if (ft == typeof(Transform)) return Child(c, name).transform;
			Component single = PrefabName.IsMatch(name) ? null : Singleton(ft);
			if (single != null) return single;
			return Lifecycle.Add(Child(c, name), ft, depth + 1);
		}

		// A field named as a prefab (prefabX, xPrefab, xPref, xPrefb, xPerfab) holds an asset: its
		// child is never active and its scripts run only in the copies Instantiate makes.
		static readonly Regex PrefabName = new Regex("p(re|er)f(a|e)?b|pref$", RegexOptions.IgnoreCase);

		static GameObject Child(Component c, string name)
		{
			var go = new GameObject(name) { asset = PrefabName.IsMatch(name) };
			go.transform.SetParent(c.transform, false);
			return go;
		}

		// A game class that keeps its own static instance (field or property) stands for one scene object:
		// reuse a live one (LandingPopup.login must be the scene's LoginManager, whose state the popup
		// reads and sets; a page's pageManager is the running game's PagesManager).
		static Component Singleton(Type ft)
		{
			if (IsStandIn(ft)) return null;  // a stand-in's static (UIButton.current) keeps no scene object
			const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			bool keepsInstance = ft.GetFields(statics).Any(sf => sf.FieldType == ft) || ft.GetProperties(statics).Any(sp => sp.PropertyType == ft);
			if (!keepsInstance) return null;
			foreach (GameObject go in GameObject.all)
				if (!go.destroyed && !go.IsAsset && go.GetComponent(ft) is Component found) return found;
			return null;
		}
	}
}

// Stand-in for the Unity engine: Instantiate's copy of an object, its children and components with their field values
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static GameObject Clone(GameObject original, Transform parent, bool worldPositionStays)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(original, map);
			copy.name = original.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
			copy.SetActiveSilently(false);
			if (parent != null)
			{
				copy.transform.SetParent(parent, false);
				if (worldPositionStays)
				{
					copy.transform.position = original.transform.position;
					copy.transform.rotation = original.transform.rotation;
				}
			}
			copy.SetActive(original.activeSelf);
			return copy;
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			if (src.transform is RectTransform) go.UseRectTransform();
			map[src] = go;
			map[src.transform] = go.transform;
			go.tag = src.tag;
			go.layer = src.layer;
			go.SetActiveSilently(src.activeSelf);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var componentCopy = (Component)Activator.CreateInstance(c.GetType(), true);
				go.AttachComponent(componentCopy);
				if (c is Behaviour b) ((Behaviour)componentCopy).SetEnabledSilently(b.enabled);
				if (componentCopy is MonoBehaviour mb) EngineLoop.Register(mb);
				map[c] = componentCopy;
			}
			foreach (Transform child in src.transform.children)
			{
				// A prefab that a field holds stays the one asset: the copy's field keeps pointing at it.
				if (child.destroyed || child.gameObject.asset) continue;
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.SetParent(go.transform, false);
			}
			return go;
		}

		// The game's classes copy their serialized fields (as Unity does); the stand-ins copy all their state.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool standIn = Filler.IsStandIn(t);
				foreach (FieldInfo f in t.GetFields(Flags))
				{
					if (f.IsStatic || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!standIn && (!Filler.IsSerialized(f) || !Serializable(f.FieldType))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			}
		}

		// Unity serializes a class-typed field only when the class is [Serializable] (or an asset,
		// text, array or list); any other object (a UniRx Subject...) stays the copy's own new one.
		static bool Serializable(Type t)
		{
			return !t.IsClass || t == typeof(string) || t.IsArray || typeof(Object).IsAssignableFrom(t) || typeof(IList).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth = 0)
		{
			if (value is Events.UnityEvent) return new Events.UnityEvent();
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				// Unity serializes no multi-dimensional array: such a copy keeps the same elements.
				for (int i = 0; i < copy.Length && array.Rank == 1; i++) copy.SetValue(CopyValue(copy.GetValue(i), map, depth), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map, depth));
				return copy;
			}
			Type t = value?.GetType();
			if (t != null && t.IsClass && !(value is Delegate) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null && !Filler.IsStandIn(t) && depth < 7)
			{
				// A [Serializable] class of the game is copied by value (to Unity's depth limit), as its serialization does;
				// runtime listeners of a UnityEvent are not copied.
				object copy = Activator.CreateInstance(t);
				for (Type level = t; level != null && level != typeof(object); level = level.BaseType)
					foreach (FieldInfo f in level.GetFields(Flags))
						if (Filler.IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}
	}
}

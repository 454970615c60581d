// Stand-in for the Unity engine: the message calls of a component's life (Awake, OnEnable, OnDisable, OnDestroy)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// A parameterless engine message declared anywhere in the class chain (private ones too).
		internal static MethodInfo Message(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			found = Messages.FindMethod(type, name, 0);
			if (found != null && found.GetParameters().Length != 0) found = null;
			methods[(type, name)] = found;
			return found;
		}

		internal static void Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = Message(mb.GetType(), name);
			if (m == null) return;
			object result;
			try { result = m.Invoke(mb, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return; }
			// Any message called here that returns an enumerator is started as a coroutine, Awake
			// and OnEnable included, while Unity rejects those messages as coroutines with an
			// error.
			if (result is IEnumerator routine && !mb.destroyed && mb.gameObject.activeInHierarchy)
				EngineLoop.StartCoroutine(mb, routine);
		}

		internal static Component Add(GameObject go, Type type, int fillDepth)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
			{
				Debug.LogError("AddComponent asking for invalid type " + type);
				return null;
			}
			if (type == typeof(Transform)) return go.transform;
			if (type == typeof(RectTransform)) return go.UseRectTransform();
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != null && go.GetComponent(req.m_Type0) == null) Add(go, req.m_Type0, fillDepth);
			var c = (Component)Activator.CreateInstance(type, true);
			go.AttachComponent(c);
			if (fillDepth > 0 || !EngineLoop.Running || go.IsAsset) Filler.Fill(c, fillDepth);
			if (c is MonoBehaviour mb)
			{
				EngineLoop.Register(mb);
				if (go.activeInHierarchy)
				{
					mb.awoken = true;
					Call(mb, "Awake");
					if (mb.enabled && !mb.destroyed && go.activeInHierarchy && !mb.enableCalled)
					{
						mb.enableCalled = true;
						Call(mb, "OnEnable");
					}
				}
			}
			return c;
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform child in go.transform.children.ToArray())
				foreach (GameObject g in Subtree(child.gameObject))
					yield return g;
		}

		internal static void Activate(GameObject root)
		{
			foreach (GameObject go in Subtree(root).ToArray())
			{
				foreach (Component c in go.components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.destroyed || !go.activeInHierarchy) continue;
					if (!mb.awoken)
					{
						mb.awoken = true;
						Call(mb, "Awake");
					}
					if (mb.enabled && !mb.enableCalled && !mb.destroyed && go.activeInHierarchy)
					{
						mb.enableCalled = true;
						Call(mb, "OnEnable");
					}
				}
			}
		}

		internal static void Deactivate(GameObject root)
		{
			foreach (GameObject go in Subtree(root).ToArray())
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb)
					{
						EngineLoop.StopCoroutines(mb, co => true);
						if (mb.enableCalled)
						{
							mb.enableCalled = false;
							Call(mb, "OnDisable");
						}
					}
		}

		internal static void Enable(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || mb.enableCalled) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb, "Awake");
			}
			mb.enableCalled = true;
			Call(mb, "OnEnable");
		}

		internal static void Disable(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || !mb.enableCalled) return;
			mb.enableCalled = false;
			Call(mb, "OnDisable");
		}

		internal static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb.enableCalled)
				{
					mb.enableCalled = false;
					Call(mb, "OnDisable");
				}
				if (mb.awoken) Call(mb, "OnDestroy");
				EngineLoop.StopCoroutines(mb, co => true);
				EngineLoop.CancelInvokes(mb, null);
			}
			c.destroyed = true;
			c.owner?.components.Remove(c);
		}

		internal static void DestroyGameObject(GameObject root)
		{
			GameObject[] tree = Subtree(root).ToArray();
			foreach (GameObject go in tree)
				foreach (Component c in go.components.ToArray())
					if (c is MonoBehaviour mb && mb.enableCalled)
					{
						mb.enableCalled = false;
						Call(mb, "OnDisable");
					}
			foreach (GameObject go in tree)
				foreach (Component c in go.components.ToArray())
					if (!(c is Transform)) DestroyComponent(c);
			root.transform.parent?.children.Remove(root.transform);
			foreach (GameObject go in tree)
			{
				go.transform.destroyed = true;
				go.destroyed = true;
			}
		}
	}
}

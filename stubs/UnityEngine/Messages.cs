// Stand-in for the Unity engine: SendMessage and method lookup by name (reflection)
using System;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// The most derived method of that name taking argCount parameters, else one taking none.
		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			MethodInfo fallback = null;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.ContainsGenericParameters) continue;
					int n = m.GetParameters().Length;
					if (n == argCount) return m;
					if (n == 0 && fallback == null) fallback = m;
				}
			return fallback;
		}

		internal static bool Send(GameObject go, string methodName, object value)
		{
			if (!go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.destroyed) continue;
				MethodInfo m = FindMethod(c.GetType(), methodName, 1);
				if (m == null) continue;
				received = true;
				try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value }); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
			return received;
		}
	}
}

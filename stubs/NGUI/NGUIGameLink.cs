// Stand-in for the NGUI library: calls from NGUI parts that the game changed into the game's own classes (Localization, KeepAtlas), found by name at run time
using System;
using System.Reflection;

static class NGUIGameLink
{
	/// <summary>Calls a public static method of a global game type; the stand-in assembly cannot name the game's types.</summary>
	public static object Call(string typeName, string method, Type[] signature, params object[] args)
	{
		foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
		{
			Type t = asm.GetType(typeName, false);
			if (t == null) continue;
			MethodInfo m = t.GetMethod(method, BindingFlags.Public | BindingFlags.Static, null, signature, null);
			if (m != null) return m.Invoke(null, args);
		}
		throw new MissingMethodException(typeName, method);
	}

	public static string Localize(string key)
	{
		return (string)Call("Localization", "Get", new[] { typeof(string) }, key);
	}

	public static string LocalizeFormat(string key, object[] args)
	{
		return (string)Call("Localization", "Format", new[] { typeof(string), typeof(object[]) }, key, args);
	}

	public static bool LocalizeExists(string key)
	{
		return (bool)Call("Localization", "Exists", new[] { typeof(string) }, key);
	}
}

// Stand-in for the Unity engine: the table of scenes that the start supplies (name and build index to a builder of root objects)
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static class SceneTable
	{
		static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();

		// Adds a scene; its build index is its place in the table (0 for the first added).
		public static void Add(string name, Action build) { scenes.Add((name, build)); }

		public static void Clear() { scenes.Clear(); }

		internal static int IndexOf(string name) { return scenes.FindIndex(s => s.name == name); }

		internal static string NameOf(int buildIndex) { return buildIndex >= 0 && buildIndex < scenes.Count ? scenes[buildIndex].name : null; }

		internal static Action BuilderOf(int buildIndex) { return scenes[buildIndex].build; }
	}
}

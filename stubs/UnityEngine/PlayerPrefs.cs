// Stand-in for the Unity engine: PlayerPrefs, kept in a file (UNITY_PLAYERPREFS_PATH, else under the temp folder); Save writes it
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Values are stored with a type mark: "i:" int, "s:" string.
		static Dictionary<string, string> values;

		static string FilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS_PATH");
				return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "unity-standin", "playerprefs.json") : path;
			}
		}

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					string path = FilePath;
					values = File.Exists(path)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
						: new Dictionary<string, string>();
				}
				return values;
			}
		}

		static string Get(string key, string mark)
		{
			return Values.TryGetValue(key, out string v) && v.StartsWith(mark) ? v.Substring(2) : null;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key) { Values.Remove(key); }

		public static void DeleteAll() { Values.Clear(); }

		public static void SetInt(string key, int value) { Values[key] = "i:" + value.ToString(CultureInfo.InvariantCulture); }

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, "i:");
			return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetString(string key, string value) { Values[key] = "s:" + (value ?? ""); }

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue) { return Get(key, "s:") ?? defaultValue; }

		/// <summary>
		/// Values reach the file only here; Unity also writes its preferences to disk when the
		/// application quits, which this stub never does.
		/// </summary>
		public static void Save()
		{
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllText(path, JsonSerializer.Serialize(Values));
		}
	}
}

/*
 * Holds translated strings loaded from CSV files. The first column is a key and each later column
 * is one language, named by the header row. Keys maps a trimmed key to a row index shared by all
 * languages, and each Language pack maps that index to its text. Get reads from the current pack
 * and falls back to the key itself. One lazily created instance, Share, backs all static lookups,
 * and its constructor takes the current language from Config.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using UniRx;

public class Localization
{
	public static string	language = "en";

	private static Localization ptr = null;
	
	public static string[]	knownLanguages;
	private Language[] langs;
	public Dictionary<string, Language> Packs = new Dictionary<string, Language>();
	public Dictionary<string, int> Keys = new Dictionary<string, int>();
	
	public Language Current
	{
		get
		{
			if(Packs.ContainsKey(language))
			{
				return Packs[language];
			}

			// If the selected language has no pack, the pack from the second CSV column is used.
			// langs[0] stays null because column 0 holds the keys.
			if(langs != null && langs.Length >= 2)
			{
				return langs[1];
			}

			return null;
		}
	}

	public static Localization Share
	{
		get
		{
			if (ptr == null)
			{
				ptr = new Localization();
			}
			
			return ptr;
		}
	}

    private Localization()
    {
        // Load config language
        language = Config.Data.LangDefault;
    }

	public void Clear()
	{
		Packs.Clear();
		Keys.Clear();
		langs = null;
	}

	public void LoadCSV(string path, bool firstLineHeader)
	{
		if (!File.Exists(path))
			return;

		using (CsvFileReader csvReader = new CsvFileReader(path, EmptyLineBehavior.NoColumns))
		{
			ReadCSV(csvReader, firstLineHeader);
		}

		// knownLanguages lists every pack loaded so far, not just the ones from this file.
		knownLanguages = new string[Packs.Count];
		Packs.Keys.CopyTo(knownLanguages, 0);
	}

	public void LoadCSV(TextAsset asset, bool firstLineHeader)
	{
		if (asset == null || asset.text.Length <= 0)
			return;
		
		using (MemoryStream memoryStream = new MemoryStream(asset.bytes))
		{
			using (CsvFileReader csvReader = new CsvFileReader(memoryStream, EmptyLineBehavior.NoColumns))
			{
				ReadCSV(csvReader, firstLineHeader);
			}
		}

		knownLanguages = new string[Packs.Count];
		Packs.Keys.CopyTo(knownLanguages, 0);
	}

	private void ReadCSV(CsvFileReader reader, bool firstLineHeader)
	{
		List<string> row = new List<string>();

		if (reader.ReadRow(row))
		{
			if (firstLineHeader)
			{
				langs = ReadHead(row);
			}

			// Indexes continue from the current key count, so a second CSV appends rows. A key
			// repeated later points to its newest row. Rows with an empty key are skipped without
			// using an index.
			int index = Keys.Count;

			while (reader.ReadRow(row))
			{
				if (row.Count > 0)
				{
					string key = row[0];

					if (string.IsNullOrEmpty(key)) continue;

					key = key.Trim();

					// Cells past the header's column count are dropped, and a short row leaves the
					// later languages without text at that index.
					for (int i = 1; i < row.Count && i < langs.Length; ++i)
					{
						langs[i][index] = row[i];
					}
					
					Keys[key] = index;

					++index;
				}
			}
		}
	}

	private Language[] ReadHead(List<string> head)
	{
		Language[] pack = new Language[head.Count];
		
		for (int i = 1; i < head.Count; ++i)
		{
			string header = head[i];
			
			// A blank header falls back to its column number, e.g. column 3 becomes pack "3". A
			// header repeated across columns replaces the earlier pack in Packs.
			if (string.IsNullOrEmpty(header)) header = i.ToString();
			
			header = header.Trim();

			pack[i] = Packs[header] = new Language() { Key = header };
		}
		
		return pack;
	}

	public class Language : Dictionary<int, string>
	{
		public string Key { get; set; }

		public bool IsDefault { get { return Key.Equals(Config.Data.LangDefault); } }
		public bool IsUsing { get { return Key.Equals(language); } }
	}

	public static bool Exists(string key)
	{
		return Share.Keys.ContainsKey(key.Trim());
	}

	public static string Key(params string[] keys)
	{
		for(int i = 0; i < keys.Length; i++)
		{
			// Returns the first key that exists, trimmed; Key("a", "b") gives "b" when only b is
			// present.
			if(!string.IsNullOrEmpty(keys[i]) && Exists(keys[i]))
			{
				return keys[i].Trim();
			}
		}

		return string.Empty;
	}

	private static string Get(Language pack, string key)
	{
		key = key.Trim();

		string value = key;

		var keys = Share.Keys;

		if (pack != null && keys.ContainsKey(key))
		{
			// A known key with no text in this language falls back to the key itself.
			if(!pack.TryGetValue(keys[key], out value))
			{
				value = key;
			}
		}
		
		return value;
	}

	public static string Get(string key)
	{
		return Get(Share.Current, key);
	}

	public static string Get(string lang, string key, string @default = "")
	{
		// An unknown language returns @default, while a known language with a missing key returns
		// the key.
		string value = @default;

		if(Share.Packs.ContainsKey(lang))
		{
			value = Get(Share.Packs[lang], key);
		}

		return value;
	}
	
	public static string Format(string key, params object[] param)
	{
		try
		{
            // If the translation's placeholders don't fit param, string.Format throws and the raw
            // key is returned.
            return string.Format(Get(key), param);
    	}
    	catch
    	{
    		return key;
    	}
	}
}

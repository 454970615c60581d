using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// Helpers building SimpleJSON nodes.
/// </summary>
public static class JSONNodeExtent
{
	/// <summary>A JSON object holding each key of the dictionary with its value as a string.</summary>
	public static JSONNode FromDictionary(Dictionary<string, string> dictionary)
	{
		JSONNode node = new JSONClass();
		foreach (KeyValuePair<string, string> pair in dictionary)
		{
			node[pair.Key] = pair.Value;
		}
		return node;
	}
}

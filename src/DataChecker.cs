using SimpleJSON;

/// <summary>
/// Reads values from server JSON with a fallback when they are missing.
/// </summary>
public static class DataChecker
{
	/// <summary>
	/// node[key] as an int, 0 when node or the key is missing.
	/// </summary>
	public static int GetIntFromJSONNode(JSONNode node, string key)
	{
		return GetIntFromJSONNode(node == null ? null : node[key], 0);
	}

	/// <summary>
	/// node as an int, defaultValue when it is missing.
	/// </summary>
	public static int GetIntFromJSONNode(JSONNode node, int defaultValue)
	{
		return node == null ? defaultValue : node.AsInt;
	}

	/// <summary>
	/// node[key] as a string, empty when node or the key is missing.
	/// </summary>
	public static string GetStringFromJSONNode(JSONNode node, string key)
	{
		if (node == null || node[key] == null)
		{
			return string.Empty;
		}
		return node[key].Value;
	}
}

using SimpleJSON;

/// <summary>
/// A universal spirit item's setting: which characters it can be given to (pets or gods, with the
/// highest rarity and the property and clan they need; -1 matches any).
/// </summary>
public class UniversalSpiritData
{
	public string item_id;
	public bool forGod;
	public int rarity;
	public int property;
	public int clan;

	public UniversalSpiritData(JSONNode node)
	{
		item_id = node["item_id"].Value;
		forGod = node["for_god"].AsInt == 1;
		rarity = node["rarity"].AsInt;
		property = node["property"].AsInt;
		clan = node["clan"].AsInt;
	}
}

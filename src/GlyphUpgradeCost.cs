using SimpleJSON;

/// <summary>
/// An asset an upgrade costs: its reward type, id and amount.
/// </summary>
public struct GlyphUpgradeCost
{
	public RewardType assetType;
	public string itemId;
	public int amount;

	public GlyphUpgradeCost(JSONNode node)
	{
		assetType = (RewardType)node["asset_type"].AsInt;
		itemId = node["asset_id"].Value;
		amount = node["value"].AsInt;
	}
}

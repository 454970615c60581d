using SimpleJSON;

/// <summary>
/// A gem pack sold in the mall for real money.
/// </summary>
public class MallItemSetting : ProductSetting
{
	public int gems;
	public string iconPath = string.Empty;
	public int vipExp;

	public MallItemSetting(JSONNode node) : base(node)
	{
		gems = node["gems"].AsInt;
		iconPath = node["icon_path"].Value;
		vipExp = node["vip_exp"].AsInt;
	}
}

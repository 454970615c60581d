using SimpleJSON;

/// <summary>
/// What every mall product shares: its id, name, price and store identifiers. ProductType is the
/// code kept with a pending purchase so it can be restored.
/// </summary>
public class ProductSetting
{
	public enum ProductType
	{
		MallGem = 1,
		MallPackage = 2,
		MallSubscribe = 5,
		MallPeriodPackage = 6,
	}

	public int id;
	public string name = string.Empty;
	public float price;
	public string productId = string.Empty;
	public string adjustToken = string.Empty;
	public double adjustPrice;
	public int currencyType;

	public ProductSetting(JSONNode node)
	{
		id = node["id"].AsInt;
		name = node["name"].Value;
		price = node["price"].AsFloat;
		productId = node["product_id"].Value;
		adjustToken = node["adjust_token"].Value;
		adjustPrice = node["adjust_price"].AsDouble;
		currencyType = node["currency_type"].AsInt;
	}
}

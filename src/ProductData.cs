/// <summary>
/// A product of the store as the billing service lists it.
/// </summary>
public class ProductData
{
	public string id;
	public string title;
	public string description;
	public string price;
	public string currencyCode;

	public ProductData(string id, string title, string description, string price, string currencyCode)
	{
		this.id = id;
		this.title = title;
		this.description = description;
		this.price = price;
		this.currencyCode = currencyCode;
	}
}

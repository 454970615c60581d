// Stand-in for the Nutaku SDK: PaymentItem, one item of a payment.
namespace Nutaku.Unity
{
	public class PaymentItem
	{
		public string itemId;
		public string itemName;
		public int unitPrice;
		public int quantity;
		public string imageUrl;
		public string description;
	}
}

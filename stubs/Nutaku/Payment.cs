// Stand-in for the Nutaku SDK: Payment, a payment request and its state.
using System.Collections.Generic;

namespace Nutaku.Unity
{
	public class Payment
	{
		public string appId;
		public string paymentId;
		public string callbackUrl;
		public string finishPageUrl;
		public string message;
		public string status;
		public string orderedTime;
		public List<PaymentItem> paymentItems = new List<PaymentItem>();
	}
}

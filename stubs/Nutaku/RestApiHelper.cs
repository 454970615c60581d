// Stand-in for the Nutaku SDK: RestApiHelper, its REST calls answered here without a Nutaku server.
using System;
using System.Globalization;

namespace Nutaku.Unity
{
	public static class RestApiHelper
	{
		public static class Request
		{
			// The signed-in user's profile: the user of this machine.
			public static RestApiResult<Person> GetMyProfile(object callback)
			{
				return new RestApiResult<Person>(new Person { nickname = SdkPlugin.loginInfo.userId });
			}

			// Registers the payment as pending (nothing is paid until the payment view says so).
			public static RestApiResult<Payment> PostPayment(Payment payment)
			{
				payment.paymentId = Guid.NewGuid().ToString("N");
				payment.status = "pending";
				payment.orderedTime = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
				return new RestApiResult<Payment>(payment);
			}
		}
	}
}

// Stand-in for the Nutaku SDK: sign-in info and the payment view; no Nutaku service is reached, and a payment is never made.
using System;
using System.Collections;
using UnityEngine;

namespace Nutaku.Unity
{
	public static class SdkPlugin
	{
		// The signed-in user is the user of this machine.
		public static LoginInfo loginInfo = new LoginInfo { userId = Environment.UserName };

		// What the payment view answers; a stand-in answers unpaid (Cancelled). Only a test sets it otherwise.
		public static WebViewEventKind paymentViewAnswer = WebViewEventKind.Cancelled;

		// The answer comes on the next frame of the player loop, as a real view answers later.
		public static void OpenPaymentView(Payment payment, Action<WebViewEvent> callback)
		{
			var kind = paymentViewAnswer;
			var go = new GameObject("NutakuPaymentView");
			UnityEngine.Object.DontDestroyOnLoad(go);
			var runner = go.AddComponent<PaymentViewRunner>();
			runner.StartCoroutine(Answer(go, callback, new WebViewEvent { kind = kind }));
		}

		static IEnumerator Answer(GameObject go, Action<WebViewEvent> callback, WebViewEvent answer)
		{
			yield return null;
			UnityEngine.Object.Destroy(go);
			callback(answer);
		}

		internal class PaymentViewRunner : MonoBehaviour
		{
		}
	}
}

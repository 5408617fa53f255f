// Stand-in for the Fortumo carrier-billing plug-in: no operator here, so unsupported, no prices, every
// payment Failed. Test switches: MpUtils.TestPrices (serviceId -> "1.99 EUR": the operator supports that
// service at that price), MpUtils.TestBilled (payments to a supported service are Billed),
// MpUtils.TestPaymentCode (non-null: the payment code every payment gets), MpUtils.TestHistory (what
// QueryPurchaseHistory returns).
using System;
using System.Collections.Generic;

namespace mp
{
	public enum MessageStatus { Billed, Failed }

	public class PaymentRequest
	{
		public string serviceId;
		public string appSecret;
		public string productName;
		public string displayString;
		public bool consumable;
	}

	public class PaymentResponse
	{
		public string productName;
		public string paymentCode;
		public MessageStatus billingStatus;
		public string priceAmount;
		public string priceCurrency;
	}

	public static class MpUtils
	{
		public static readonly Dictionary<string, string> TestPrices = new Dictionary<string, string>();
		public static bool TestBilled;
		public static string TestPaymentCode;
		public static readonly List<PaymentResponse> TestHistory = new List<PaymentResponse>();

		static readonly Queue<long> mBroadcasts = new Queue<long>();
		static readonly Dictionary<long, PaymentResponse> mResponses = new Dictionary<long, PaymentResponse>();
		static long mLastId;

		/// <summary>
		/// The appSecret is not checked here; only TestPrices decides whether the operator is
		/// supported, and GetFetchedPriceData ignores it too.
		/// </summary>
		public static bool IsSupportedOperator(string serviceId, string appSecret)
		{
			return TestPrices.ContainsKey(serviceId);
		}

		public static string[] GetFetchedPriceData(string serviceId, string appSecret)
		{
			return TestPrices.TryGetValue(serviceId, out string price) ? new[] { price } : new string[0];
		}

		public static void MakePayment(PaymentRequest request)
		{
			string[] price = (TestPrices.TryGetValue(request.serviceId, out string p) ? p : "").Split(' ');
			long id = ++mLastId;
			mResponses[id] = new PaymentResponse
			{
				productName = request.productName,
				paymentCode = TestPaymentCode ?? Guid.NewGuid().ToString("N"),
				billingStatus = TestBilled && IsSupportedOperator(request.serviceId, request.appSecret) ? MessageStatus.Billed : MessageStatus.Failed,
				priceAmount = price[0],
				priceCurrency = price.Length > 1 ? price[1] : ""
			};
			mBroadcasts.Enqueue(id);
		}

		public static long PullBroadcastMessageId()
		{
			return mBroadcasts.Count > 0 ? mBroadcasts.Dequeue() : 0;
		}

		public static void QueryPaymentResponse(long messageId, Action<PaymentResponse> callback)
		{
			callback(mResponses.TryGetValue(messageId, out PaymentResponse response) ? response : null);
		}

		/// <summary>
		/// Ignores serviceId and appSecret and returns a copy of TestHistory for any service; the
		/// real call asks about that service's purchases.
		/// </summary>
		public static void QueryPurchaseHistory(string serviceId, string appSecret, Action<List<PaymentResponse>> callback)
		{
			callback(new List<PaymentResponse>(TestHistory));
		}
	}
}

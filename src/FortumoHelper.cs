/*
 * Handles consumable in-app purchases through the mp payment library. Start checks operator
 * support and, if it is supported, caches prices and replays the purchase history. Purchase sends
 * a request and marks the id pending. While any id is pending, Update polls for broadcast message
 * ids whose responses reach HandlePayment. HandlePayment clears pending ids, logs billed amounts
 * to analytics, marks finished transactions in CloudPlayerPrefs and raises OnPurchaseEvent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using mp;

public class FortumoHelper : Singleton<FortumoHelper> {
	[Serializable]
	public class FortumoItem 
	{
		public string inapp_id;
		public string serviceIdAndroid;
		public string inappSecretAndroid;
		public string serviceIdWp8;
		public string inappSercretWp8;

		[NonSerialized]
		public string price;

		/// <summary>
		/// Returns the Android fields on every platform; these getters do not read the Wp8 fields.
		/// </summary>
		public string GetServiceId() {
			return serviceIdAndroid;
		}

		public string GetInappSecret() {
			return inappSecretAndroid;
		}
	}

	private bool supported;
	public FortumoItem[] items;
	private Dictionary<string, FortumoItem> itemsDictionary = new Dictionary<string, FortumoItem>();
	/// <summary>
	/// Ids awaiting a billing result; it is a List, so buying the same id twice adds two entries,
	/// and each Billed or Failed response removes one.
	/// </summary>
	private List<string> purchasesPending = new List<string>();

	public static event Action<string, MessageStatus> OnPurchaseEvent;

	private void Awake() {
		DontDestroyOnLoad(gameObject);

		itemsDictionary.Clear();
		foreach (FortumoItem item in items) 
		{
			// Dictionary.Add throws on a repeated inapp_id, so every item needs a distinct id.
			itemsDictionary.Add(item.inapp_id, item);
		}
	}

	private void Start() {
		FetchIsSupportedAsync((bool ok) => {
			if (ok) {
				FetchPrices();
				CheckUnprocessedPayments();
			}
		});
	}

	private void CheckUnprocessedPayments() {
		// History is queried with the first item's credentials; HandlePayment skips replayed
		// responses whose transaction is already marked in CloudPlayerPrefs.
		MpUtils.QueryPurchaseHistory(items[0].GetServiceId(), items[0].GetInappSecret(), (List<PaymentResponse> list) =>
		{
			foreach (PaymentResponse response in list)
			{
				HandlePayment(response);
			}
		});
	  }

   

      private void FetchPrices() {
		List<string> allKeys = new List<string>(itemsDictionary.Keys);
        
		// GetPriceAsyncFunction has no yield, so the price callback runs during the GetPriceAsync
		// call itself, before the next key is handled.
		foreach (string inapp_id in allKeys) {
			GetPriceAsync(inapp_id, (string price) => {
				itemsDictionary[inapp_id].price = price;
				Debug.Log("Fortumo price for " + inapp_id + ": " + price);
			});
		}
	}

	private void Update() {
        
		if (purchasesPending.Count > 0) {
			CheckPayments();

		}
	}

	public FortumoItem GetFortumoItem(string inapp_id) {
		FortumoItem item = null;
		if (itemsDictionary.ContainsKey(inapp_id)) {
			item = itemsDictionary [inapp_id];
		}

		if (item == null) {
			Debug.LogError("FortumoHelper: " + inapp_id + " not found");
		}

		return item;
	}

	public void Purchase(string inapp_id) {
		FortumoItem item = GetFortumoItem(inapp_id);
		if (item == null) {
            // An unknown id fails at once through the event, and no payment request is sent.
            if (OnPurchaseEvent != null)
				OnPurchaseEvent(inapp_id, MessageStatus.Failed);
			return;
		}

		PaymentRequest payment = new PaymentRequest();
		payment.serviceId = item.GetServiceId();
		payment.appSecret = item.GetInappSecret();
		payment.productName = inapp_id;
		payment.displayString = Localization.GetLocalizedString(inapp_id);
		payment.consumable = true;

		purchasesPending.Add(inapp_id);

		MpUtils.MakePayment(payment);
    }


	private void HandlePayment(PaymentResponse response) {
		if (response != null) {
			
			// Key of product and payment code, e.g. product "pack" with code "42" gives
			// "FORTUMO_pack_42", so a transaction seen again is processed once.
			string transactionid = "FORTUMO_" + response.productName + "_" + response.paymentCode;
			Debug.Log("status: " + response.billingStatus + ", trying to buy: " + transactionid);

			if (response.billingStatus == MessageStatus.Billed) {
				purchasesPending.Remove(response.productName);
				if (CloudPlayerPrefs.Ptr().GetInt(transactionid, 0) == 1) {
					Debug.Log("Already handled: " + transactionid);
					return;
				}
				float amount = 0;
                // A price that fails to parse leaves amount at 0; the value is sent in hundredths,
                // so "2.5" becomes 250.
                float.TryParse(response.priceAmount, out amount);
		
                GA.API.Business.NewEvent(response.productName , response.priceCurrency, (int)(amount*100));
			} else if (response.billingStatus == MessageStatus.Failed) {
				purchasesPending.Remove(response.productName);
			} else {
				// Any other status leaves the id pending, so polling continues.
				Debug.LogError("Fortumo response invalid: " + response.billingStatus);
			}

			// Marking happens only when a listener is attached, and only for Billed or Failed;
			// other statuses reach listeners without being marked.
			if (OnPurchaseEvent != null) {
				if (response.billingStatus == MessageStatus.Billed || 
					response.billingStatus == MessageStatus.Failed) {
					CloudPlayerPrefs.Ptr().SetInt(transactionid, 1);
				}
				OnPurchaseEvent(response.productName, response.billingStatus);
			}
		} else {
			Debug.LogError("Fortumo response is null");
		}
	}

	public void CheckPayments() {
		long messageId = MpUtils.PullBroadcastMessageId();
		// Each call pulls one message id; ids of zero or less are ignored.
		if (messageId > 0) {
			Debug.Log("Fortumo message id: " + messageId);
			MpUtils.QueryPaymentResponse(messageId, HandlePayment);
		}
	}

	public void GetPriceAsync(string inapp_id, Action<string> callback) {
		// The string overload of StartCoroutine takes one argument, so the id and the callback
		// travel packed in an object array.
		StartCoroutine("GetPriceAsyncFunction", new object[] { inapp_id, callback});
	}

    private IEnumerator GetPriceAsyncFunction(object[] parameters)
    {
        string inapp_id = (string)parameters[0];
        Action<string> callback = (Action<string>)parameters[1];
        callback(GetPrice(inapp_id));
        return null;
    }

    public string GetPrice(string inapp_id)
    {
        FortumoItem item = GetFortumoItem(inapp_id);
        if (item == null)
        {
            return null;
        }
        string[] prices = MpUtils.GetFetchedPriceData(item.GetServiceId(), item.GetInappSecret());

        if (prices.Length > 0)
        {
            return prices[0];
        }
        return null;
    }

	public bool IsSupported() {
		return supported;
	}

    public bool FetchIsSupported()
    {
        // Support is judged by the first item's credentials alone; an empty items array throws
        // here rather than reaching the null check.
        FortumoItem item = items[0];
        if (item == null)
        {
            Debug.LogError("FortumoHelper: no items in dictionary");
            return false;
        }
        supported = MpUtils.IsSupportedOperator(item.GetServiceId(), item.GetInappSecret());
        return supported;
    }

	public void FetchIsSupportedAsync(Action<bool> callback) {
		StartCoroutine("IsSupportedAsyncFunction", callback);
    }

    private IEnumerator IsSupportedAsyncFunction(Action<bool> callback)
    {
        callback(FetchIsSupported());
        return null;
    }
}

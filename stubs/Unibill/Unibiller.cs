// Stand-in for the Unibill store-billing plug-in: products from Unibill/products.json beside it; the store
// answers unpaid. Test switches: Unibiller.TestPayAll (purchases are paid), Unibiller.TestReceipt (non-null:
// the receipt every paid purchase gets, for duplicates), Unibiller.TestOwned (id -> receipt of what the
// account owns, reported by restoreTransactions on the next frame; a paid non-consumable joins it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Unibill;

public enum UnibillState { SUCCESS, CRITICAL_ERROR }

public static class Unibiller
{
	public static bool TestPayAll;
	public static string TestReceipt;
	public static readonly Dictionary<string, string> TestOwned = new Dictionary<string, string>();

	static readonly Dictionary<string, PurchasableItem> mItems = new Dictionary<string, PurchasableItem>();

	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<PurchaseFailedEvent> onPurchaseFailed;
	public static event Action<bool> onTransactionsRestored;

	public static bool Initialised { get; private set; }

	public static void Initialise(string productsFile)
	{
		string path = Path.Combine(AppContext.BaseDirectory, "Unibill", "products.json");
		mItems.Clear();
		Initialised = File.Exists(path);
		if (Initialised)
			foreach (PurchasableItem item in JsonSerializer.Deserialize<List<PurchasableItem>>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true }))
				mItems[item.Id] = item;
		onBillerReady?.Invoke(Initialised ? UnibillState.SUCCESS : UnibillState.CRITICAL_ERROR);
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		return mItems.TryGetValue(id, out PurchasableItem item) ? item : null;
	}

	public static void initiatePurchase(string id, string payload)
	{
		PurchasableItem item = GetPurchasableItemById(id);
		if (item == null || !TestPayAll)
		{
			onPurchaseFailed?.Invoke(new PurchaseFailedEvent(item ?? new PurchasableItem { Id = id }, item == null ? "unknown product" : "not paid"));
			return;
		}
		string receipt = TestReceipt ?? id + ":" + Guid.NewGuid().ToString("N") + ":" + payload;
		if (!item.consumable)
			TestOwned[id] = receipt;
		onPurchaseCompleteEvent?.Invoke(new PurchaseEvent(item, receipt));
	}

	// Like the store, answers later: on the next frame.
	public static void restoreTransactions() => new UnityEngine.GameObject("UnibillRestore").AddComponent<Restore>();

	class Restore : UnityEngine.MonoBehaviour
	{
		void Update()
		{
			Destroy(gameObject);
			if (Initialised)
				foreach (KeyValuePair<string, string> owned in new List<KeyValuePair<string, string>>(TestOwned))
					if (mItems.ContainsKey(owned.Key))
						onPurchaseCompleteEvent?.Invoke(new PurchaseEvent(mItems[owned.Key], owned.Value));
			onTransactionsRestored?.Invoke(Initialised);
		}
	}
}

// Stand-in for the Unibill plug-in's item and event types.
namespace Unibill
{
	public class PurchasableItem
	{
		public string Id;
		public string localizedPriceString;
		public string isoCurrencySymbol;
		public decimal priceInLocalCurrency;
		public bool consumable;
	}

	public class PurchaseEvent
	{
		public PurchasableItem PurchasedItem { get; }
		public string Receipt { get; }

		public PurchaseEvent(PurchasableItem item, string receipt)
		{
			PurchasedItem = item;
			Receipt = receipt;
		}
	}

	public class PurchaseFailedEvent
	{
		public PurchasableItem PurchasedItem { get; }
		public string Reason { get; }

		public PurchaseFailedEvent(PurchasableItem item, string reason)
		{
			PurchasedItem = item;
			Reason = reason;
		}
	}
}

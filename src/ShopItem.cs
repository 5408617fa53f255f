/*
 * Buys one in-app item: ice-cream prices are paid at once, and real-money items go through carrier
 * or store billing. Listen hooks the static result events before a purchase and unhooks them when
 * it finishes or the object is destroyed. Finish closes the loading popup, then records the item
 * or reports the failure.
 */
using System;
using System.Collections.Generic;
using mp;
using Unibill;
using UnityEngine;

/// <summary>
/// A buyable in-app (a special level, the special unlock-all): paid in ice creams (negative
/// icecreams) or real money, through the store or carrier billing. Bought: inapp_&lt;id&gt; = 1.
/// </summary>
public class ShopItem : MonoBehaviour
{
	public static Dictionary<string, string> iapPrices = new Dictionary<string, string>();
	public static ShopItem currentShopItem;

	public string id = string.Empty;
	public Inapp iap;
	public int icecreams;
	public float realMoney;

	private Action afterPurchase;

	void Awake()
	{
		// Caches the store's localized price by id, but only once billing is initialised.
		PurchasableItem item = Unibiller.Initialised ? Unibiller.GetPurchasableItemById(id) : null;
		if (item != null)
		{
			iapPrices[id] = item.localizedPriceString;
		}
	}

	void OnDestroy()
	{
		Listen(false);
	}

	public void SetAfterPurchaseCallback(Action callback)
	{
		afterPurchase = callback;
	}

	public void OnTryPurchase()
	{
		if (realMoney > 0)
		{
			currentShopItem = this;
			// When carrier billing is available the player chooses the method; otherwise the store
			// is used directly.
			if (Singleton<FortumoHelper>.Ptr().IsSupported())
			{
				Instantiate(Resources.Load<GameObject>("Prefabs/Popups/SelectPaymentMethod"), new Vector3(0, 0, -30f), Quaternion.identity);
			}
			else
			{
				MakePurchase(false);
			}
			return;
		}
		int playerIcecreams = CloudPlayerPrefs.Ptr().GetInt("icecreams", CloudPlayerPrefs.DefaultIcecreams);
		// icecreams is a negative price: holding 50 with icecreams = -80 gives -30, so the shop
		// opens instead.
		if (playerIcecreams + icecreams < 0)
		{
			Instantiate(Resources.Load<GameObject>("Prefabs/Popups/ShopPopup"), new Vector3(0, 0, -30f), Quaternion.identity);
			return;
		}
		CloudPlayerPrefs.Ptr().SetInt("icecreams", playerIcecreams + icecreams);
		Bought();
	}

	public void MakePurchase(bool carrier)
	{
		// For a store purchase with billing not ready, billing init is started and this attempt
		// fails at once.
		if (!carrier && !Unibiller.Initialised)
		{
			Initializer.InitUnibill(null);
			PopupHelper.PurchaseFailed();
			return;
		}
		Listen(true);
		if (carrier)
		{
			Singleton<FortumoHelper>.Ptr().Purchase(id);
		}
		else
		{
			PopupHelper.LoadingPurchase();
			Unibiller.initiatePurchase(id, string.Empty);
		}
	}

	void Listen(bool on)
	{
		// Removing first keeps a handler from being added twice across repeated purchases.
		FortumoHelper.OnPurchaseEvent -= OnCarrierPurchase;
		Unibiller.onPurchaseCompleteEvent -= OnStorePurchase;
		Unibiller.onPurchaseFailed -= OnStoreFailed;
		if (on)
		{
			FortumoHelper.OnPurchaseEvent += OnCarrierPurchase;
			Unibiller.onPurchaseCompleteEvent += OnStorePurchase;
			Unibiller.onPurchaseFailed += OnStoreFailed;
		}
	}

	void OnCarrierPurchase(string inapp_id, MessageStatus status)
	{
		// Only final carrier statuses for this id end the purchase; all other statuses are
		// ignored.
		if (inapp_id == id && (status == MessageStatus.Billed || status == MessageStatus.Failed))
		{
			Finish(status == MessageStatus.Billed);
		}
	}

	void OnStorePurchase(PurchaseEvent e)
	{
		if (e.PurchasedItem.Id == id)
		{
			Finish(true);
		}
	}

	void OnStoreFailed(PurchaseFailedEvent e)
	{
		if (e.PurchasedItem.Id == id)
		{
			Finish(false);
		}
	}

	void Finish(bool success)
	{
		// Unhooking first means a later event for the same id cannot finish the purchase again.
		Listen(false);
		LoadingPopup.ClosePopup();
		if (success)
		{
			Bought();
		}
		else
		{
			PopupHelper.PurchaseFailed();
		}
	}

	void Bought()
	{
		// The mark is saved before the callback runs.
		CloudPlayerPrefs.Ptr().SetInt("inapp_" + id, 1);
		CloudPlayerPrefs.Ptr().IncreaseSaveProgress();
		CloudPlayerPrefs.Ptr().Save(true);
		if (afterPurchase != null)
		{
			afterPurchase();
		}
	}
}

using TMPro;
using UnityEngine;

/// <summary>
/// Opens the loading popup and the message popups (Resources/Prefabs/Popups).
/// </summary>
public static class PopupHelper
{
	public static void LoadingPurchase()
	{
		if (!LoadingPopup.IsOpen())
		{
			Open("LoadingPopup");
		}
	}

	public static void PurchaseFailed()
	{
		Message(Localization.GetLocalizedString("PURCHASE_FAILED"));
	}

	public static void PurchasesRestored()
	{
		Message(Localization.GetLocalizedString("PURCHASES_RESTORED"));
	}

	public static void ShowAdFailed()
	{
		Message(Localization.GetLocalizedString("AD_FAILED"));
	}

	/// <summary>
	/// With add the ice creams are added to the player's store and saved; without, the caller has added them.
	/// </summary>
	public static void ThankYouForPurchaseIcecreamPopup(int amount, bool add, string textKey)
	{
		if (add)
		{
			CloudPlayerPrefs prefs = CloudPlayerPrefs.Ptr();
			prefs.ChangeInt("icecreams", amount, CloudPlayerPrefs.DefaultIcecreams);
			prefs.IncreaseSaveProgress();
			prefs.Save(true);
		}
		Message(string.Format(Localization.GetLocalizedString(textKey), amount));
	}

	static GameObject Open(string name)
	{
		return Object.Instantiate(Resources.Load<GameObject>("Prefabs/Popups/" + name));
	}

	static void Message(string text)
	{
		Open("MessagePopup").GetComponentInChildren<TextMeshPro>().text = text;
	}
}

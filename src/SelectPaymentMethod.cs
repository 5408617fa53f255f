/*
 * Two button handlers buy the shared current shop item, passing true or false to MakePurchase,
 * then close the popup.
 */
using UnityEngine;

public class SelectPaymentMethod : MonoBehaviour
{
	private Popup popup;
	
	private void Start()
	{
		popup = GetComponent<Popup>();
	}
	public void FortumoButton()
	{
		ShopItem.currentShopItem.MakePurchase(true);
		popup.allowRemove = true;
		popup.Close();
	}
	public void MarketplaceButton()
	{
		ShopItem.currentShopItem.MakePurchase(false);
		popup.allowRemove = true;
		popup.Close();
	}
}

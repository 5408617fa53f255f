/*
 * A popup panel that slides in to the camera centre with elastic easing, and on close slides up,
 * removes itself and sends closeFunction to closeTarget. It also opens credits, the privacy page
 * and support, and restores purchases. For a restore it subscribes to billing events and
 * unsubscribes when the restore reports back or the popup is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoPopup : MonoBehaviour {

	bool closed = false;
	public GameObject closeTarget;
	public string closeFunction = string.Empty;
	
	/// <summary>
	/// A one-shot delay for the next popup's slide-in; Start resets it to 0, and values of 0.05 or
	/// less are ignored.
	/// </summary>
	public static float delay = 0f;
	
	List<BaseAction> m_actions = new List<BaseAction>();
	Rect checkRect = new Rect();
	
	public static InfoPopup shared = null;
	
	void Start()
	{
		shared = this;
		Vector3 pos = Camera.main.transform.position;
		// The panel keeps its own depth, so only x and y move to the camera.
		pos.z = transform.position.z;
		
		ActionMoveTo moveIn = new ActionMoveTo( gameObject, pos, 1f );
		EaseElasticOutAction ee = new EaseElasticOutAction( moveIn, 0.5f );
		
		if (delay > 0.05f) {
			m_actions.Add(new DelayAction(ee, delay) );
			delay = 0;
		}
		else {
			m_actions.Add(ee);
		}
	}
	
	void OnDestroy()
	{
		shared = null;
		Unibiller.onPurchaseCompleteEvent -= Unibiller_onPurchaseCompleteEvent;
		Unibiller.onTransactionsRestored -= Unibiller_onTransactionsRestored;
	}

	void Update ()
	{
		BaseAction.UpdateActionsPaused( m_actions );
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnCloseButton();
		}
	}
	
	public void OnCloseButton()
	{
		// Guards against a second Escape or button press restarting the slide-out or sending the
		// close message twice.
		if (closed) return;
		
		// Drops an unfinished slide-in so it cannot fight the slide-out.
		m_actions.Clear();
		
		closed = true;
		
		Vector3 pos = Camera.main.transform.position;
		pos.z = transform.position.z;
		
		Vector3 panelTransitionTarget = pos;
		// The panel leaves upward, 10 units above the camera centre.
		panelTransitionTarget.y += 10;
		
		ActionSequence slideOut = new ActionSequence();
		slideOut.AddAction(new EaseSineInAction(new ActionMoveTo( gameObject, panelTransitionTarget, 0.3f ) ));
		slideOut.AddAction(new ActionRemoveSelf( gameObject ));
		
		m_actions.Add(slideOut);

		// The message goes out at once, while the slide-out is still running.
		closeTarget.SendMessage(closeFunction);
	}

	void OpenCredits()
	{
		Application.LoadLevel("credits");
	}

	void OpenPrivacyPolicy()
	{
		string url = "https://www.game-studio.example/privacy";
		Application.OpenURL( url );
	}

	void RestorePurchases()
	{
		// Handlers are attached before restoreTransactions starts, so events raised during the
		// restore reach them.
		Unibiller.onPurchaseCompleteEvent += Unibiller_onPurchaseCompleteEvent;
		Unibiller.onTransactionsRestored += Unibiller_onTransactionsRestored;
		Unibiller.restoreTransactions();
		PopupHelper.LoadingPurchase ();
	}
	
	void Unibiller_onTransactionsRestored(bool success)
	{
		Unibiller.onPurchaseCompleteEvent -= Unibiller_onPurchaseCompleteEvent;
		Unibiller.onTransactionsRestored -= Unibiller_onTransactionsRestored;
		if ( success )
			PopupHelper.PurchasesRestored();
		else
			PopupHelper.PurchaseFailed();
		LoadingPopup.ClosePopup();
	}

	void ContactSupport()
	{
		// The device id is URL-escaped so that it is passed as a single query value.
		string url = "https://www.game-studio.example/contact-support?your-device="+WWW.EscapeURL(IGBackend.GetDeviceIDString());
		Application.OpenURL( url );
	}

	private void Unibiller_onPurchaseCompleteEvent(Unibill.PurchaseEvent obj)
	{
		Debug.Log("(restore) unibill purchase event: " + obj.PurchasedItem.Id);
		// Only the UNLOCK_ALL product unlocks items and saves prefs; other restored items are only
		// logged.
		if( obj.PurchasedItem.Id == "UNLOCK_ALL" )
		{
			ShopItemController.UnlockAll();
			CloudPlayerPrefs.Ptr().Save( false );
		}
	}
}

/*
 * Rate prompt. YesClick opens the store page and runs CloseRate 0.6 s later. CloseRate records the
 * rated flag, closes the popup and shows a thank-you for 100 ice creams. NoClick and
 * FacebookYesClick only close the popup.
 */
using UnityEngine;

public class RatePopup : MonoBehaviour
{
    Popup popup;

    void Start()
    {
        popup = GetComponent<Popup>();
    }

    void YesClick()
    {
        Debug.Log("rate my app yes click");
        if (popup != null)
        {
            Application.OpenURL("http://play.google.com/store/apps/details?id=com.google.android.apps.maps");
            // CloseRate is invoked by name, so renaming it breaks this call.
            Invoke("CloseRate", 0.6f);
        }
    }

    public void CloseRate()
    {
        // Saved at once so the rated flag persists.
        CloudPlayerPrefs.Ptr().SetInt("rate_my_app_rated", 1);
        CloudPlayerPrefs.Ptr().Save(false);
        // Unlike the click handlers, CloseRate does not check popup for null before using it.
        popup.allowRemove = true;
        popup.Close();
        PopupHelper.ThankYouForPurchaseIcecreamPopup(100, true, "ICECREAMS_ADDED");

    }

    void NoClick()
    {
        Debug.Log("rate my app no click");
        if (popup != null)
        {
            popup.allowRemove = true;
            popup.Close();
        }
    }

    void FacebookYesClick()
    {
        Debug.Log("rate my app no click");
        if (popup != null)
        {
            popup.allowRemove = true;
            popup.Close();
        }
    }
}

/*
 * Turns a tap on a shop entry into one of several reward paths (a store purchase through Unibill
 * or Fortumo, a rewarded video, a Pollfish survey, a rating or a Facebook like) and credits the
 * player through the static GiveReward. Start picks the billing backend and subscribes to the
 * matching static events, and OnDestroy removes the same set using the same itemType and
 * useFortumoInsteadUnibill checks, so the two must change together. Every instance hears every
 * static event, so each handler acts only when the event's id equals its own itemID. A failed
 * video can be retried through a countdown that Update polls.
 */
using System;
using System.Text;
using TMPro;
using Unibill;
using UnityEngine;
using UnityEngine.Advertisements;

public class ShopItemController : MonoBehaviour
{
    public enum ShopItemType
    {
        UNIBILL,
        POLLFISH,
        VIDEO,
        CROSSPROMO,
        FACEBOOK_LIKE,
        RATE
    }

    public const int showAdCooldown = 60;

    public const string FacebookLikePageID = "YOUR_FACEBOOK_PAGE_ID";

    public TextMeshPro rewardText;

    public TextMeshPro priceText;

    public tk2dSprite platformIcon;

    public string itemID = string.Empty;

    public bool showIcecremasAsRewardLabel = true;

    public ShopItemType itemType;

    /// <summary>
    /// Set by RATE and FACEBOOK_LIKE taps; the next resume from pause grants the reward once and
    /// clears it.
    /// </summary>
    private bool waitForFacebook;

    /// <summary>
    /// Decided once in Start; it picks which events are subscribed and unsubscribed, so it must not
    /// change after Start.
    /// </summary>
    private bool useFortumoInsteadUnibill;

    /// <summary>
    /// Seconds left in the retry window after a failed video; zero or less means no window is open.
    /// </summary>
    private float unityAdsTimer;

    private void Start()
    {
        if (showIcecremasAsRewardLabel)
        {
            // The per-item amount is read from the key itemID + "_ICECREAMS", and the label shows
            // "+0" when the key is missing.
            int icecreamsGiven = CloudPlayerPrefs.SharedPtr().GetInt(itemID + "_ICECREAMS", 0);
            rewardText.text = "+" + icecreamsGiven;
        }
        if (itemType == ShopItemType.POLLFISH)
        {
            PollFishHelper.OnSurveyComplete += surveyCompleted;
        }
        if (itemType == ShopItemType.UNIBILL)
        {
            // Fortumo replaces Unibill only when it is supported and has an item for this id;
            // otherwise the Unibill path below runs.
            if (Singleton<FortumoHelper>.Ptr().IsSupported())
            {
                FortumoHelper.FortumoItem item = Singleton<FortumoHelper>.Ptr().GetFortumoItem(itemID);
                useFortumoInsteadUnibill = (item != null);
                if (useFortumoInsteadUnibill)
                {
                    FortumoHelper.OnPurchaseEvent += HandlePurchaseForFortumo;
					
                    priceText.text = item.price;
                }
                else
                {
                    Debug.LogError("Tried to override FORTUMO over UNIBILL with inapp " + itemID + " but item was not found");
                }
            }
            if (!useFortumoInsteadUnibill)
            {
                Unibiller.onPurchaseFailed += Unibiller_onPurchaseFailed;
                Unibiller.onPurchaseCompleteEvent += Unibiller_onPurchaseCompleteEvent;
                // If Unibill has no item for this id, the price label keeps whatever text it
                // already had.
                UpdatePrice();
            }
            // Runs after the flag is set, because the icon choice depends on it.
            SetPlatformIcon();
        }
    }

    private void UpdatePrice()
    {
        PurchasableItem item = Unibiller.GetPurchasableItemById(itemID);
        if (item != null)
        {
            priceText.text = item.localizedPriceString;
        }
    }

    private void SetPlatformIcon()
    {
        if (platformIcon == null)
        {
            return;
        }
        if (itemType == ShopItemType.UNIBILL)
        {
            if (useFortumoInsteadUnibill)
            {
                platformIcon.SetSprite("fortumo-icon");
            }
            else
            {
                platformIcon.SetSprite("play-store-icon");
            }
        }
    }

    /// <summary>
    /// Only Billed and Failed for this item's id are acted on; every other status is ignored.
    /// </summary>
    private void HandlePurchaseForFortumo(string inapp_id, mp.MessageStatus response)
    {
        if (inapp_id == itemID)
        {
            if (response == mp.MessageStatus.Billed)
            {
                GiveReward(inapp_id);
                return;
            }
            else if (response == mp.MessageStatus.Failed)
            {
                PopupHelper.PurchaseFailed();
                PurchasePopup.ClosePopup();
                LoadingPopup.ClosePopup();
            }
        }
    }

    private void OnDestroy()
    {
        if (itemType == ShopItemType.POLLFISH)
        {
            PollFishHelper.OnSurveyComplete -= surveyCompleted;
        }
        if (itemType == ShopItemType.UNIBILL)
        {
            if (!useFortumoInsteadUnibill)
            {
                Unibiller.onPurchaseFailed -= Unibiller_onPurchaseFailed;
                Unibiller.onPurchaseCompleteEvent -= Unibiller_onPurchaseCompleteEvent;
            }
            else
            {
                FortumoHelper.OnPurchaseEvent -= HandlePurchaseForFortumo;
            }
        }
    }

    private void Update()
    {
        WaitForUnityAds();
    }

    private void OnApplicationPause(bool pause)
    {
        // A pause value of false means the app is resuming, for example after the review menu or
        // the Facebook page.
        if (!pause && waitForFacebook)
        {
            waitForFacebook = false;
            GiveReward(itemID);
        }
    }

    private void GiveReward()
    {
        GiveReward(itemID);
    }

    private int TimeSinceLastAd()
    {
        int lastPromoTimeStamp = CloudPlayerPrefs.Ptr().GetInt("last_crosspromo", 0);
        if (lastPromoTimeStamp == 0)
        {
            return 0;
        }
        return CloudPlayerPrefs.TimeStamp() - lastPromoTimeStamp;
    }

    private void OnAdResponse(bool success)
    {
        Debug.Log("crosspromo success: " + success);
        LoadingPopup.ClosePopup();
        if (success)
        {
            CloudPlayerPrefs.Ptr().SetInt("last_crosspromo", CloudPlayerPrefs.TimeStamp());
            GiveReward();
        }
        else
        {
            PurchasePopup.ClosePopup();
            PopupHelper.ShowAdFailed();
        }
    }

    public void OnTryPurchase()
    {
        switch (itemType)
        {
            case ShopItemType.RATE:
                CloudPlayerPrefs.Ptr().SetInt("appRated", 1);
                XAMLCommunicator.OpenReviewMenu();
                // The reward is not granted here; it waits for the app to resume, as for
                // FACEBOOK_LIKE.
                waitForFacebook = true;
                break;
            case ShopItemType.FACEBOOK_LIKE:
                waitForFacebook = true;
                CloudPlayerPrefs.Ptr().SetInt("facebookLiked", 1);
                FacebookOpener.OpenFacebook();
                break;
            case ShopItemType.CROSSPROMO:
                // CROSSPROMO taps do nothing on this path.
                break;
            case ShopItemType.VIDEO:                
                PopupHelper.LoadingPurchase();
                // Only ShowResult.Finished grants the reward; any other result goes to
                // OnShowAdFailed, which may open a retry window.
                UnityAdsHelper.TryShowAd(delegate (ShowResult result) {
                    if (result == ShowResult.Finished)
                    {
                        GiveReward(itemID);
                    }
                    else
                    {
                        OnShowAdFailed();
                    }
                });
                break;
            case ShopItemType.POLLFISH:
                Singleton<PollFishHelper>.Ptr().Init(itemID);
                break;
            case ShopItemType.UNIBILL:
                if (useFortumoInsteadUnibill)
                {
                    Singleton<FortumoHelper>.Ptr().Purchase(itemID);
                }
                else if (!Unibiller.Initialised)
                {
                    Initializer.InitUnibill(null);
                    PopupHelper.PurchaseFailed();
                    PurchasePopup.ClosePopup();
                }
                else
                {
                    PopupHelper.LoadingPurchase();
                    // The outcome arrives later through Unibiller_onPurchaseCompleteEvent or
                    // Unibiller_onPurchaseFailed.
                    Unibiller.initiatePurchase(itemID, string.Empty);
                }
                break;
        }
    }

    private void CheckForFacebookLike(string pageID, Action<bool> callback)
    {
        if (callback == null)
        {
            Debug.LogError("callback is null for check facebook like");
            return;
        }
        callback(false);
    }

    private void CheckForFacebookPayment(string paymentID, Action<bool, SimpleJson.JsonObject> callback)
    {
        if (callback != null)
        {
            callback(false, null);
        }
    }

    private string GetFBProductURL()
    {
        return "https://www.game-studio.example/hoppingpenguin-web/inapps/" + itemID.ToLower() + ".html";
    }

    
    /// <summary>
    /// If ads are already initialised or not supported, waiting cannot help and the failure is
    /// final. Otherwise ads may still be initialising, so a 5-second window opens for
    /// WaitForUnityAds.
    /// </summary>
    private void OnShowAdFailed()
    {
        if (UnityEngine.Advertisements.Advertisement.isInitialized || !UnityEngine.Advertisements.Advertisement.isSupported)
        {
            LoadingPopup.ClosePopup();
            PurchasePopup.ClosePopup();
            PopupHelper.ShowAdFailed();
        }
        else
        {
            unityAdsTimer = 5f;
        }
    }

    /// <summary>
    /// Counts the window down each frame. If ads become ready, it clears the timer and calls
    /// OnTryPurchase again, which for a VIDEO item retries the show. If the timer runs out, the
    /// failure is shown once, because the next frame fails the first check. At 60 fps, 5 seconds is
    /// about 300 frames.
    /// </summary>
    private void WaitForUnityAds()
    {
        if (unityAdsTimer > 0f)
        {
            unityAdsTimer -= Time.deltaTime;
            if (UnityEngine.Advertisements.Advertisement.isInitialized && UnityEngine.Advertisements.Advertisement.IsReady())
            {
                unityAdsTimer = 0f;
                OnTryPurchase();
            }
            else if (unityAdsTimer <= 0f)
            {
                LoadingPopup.ClosePopup();
                PurchasePopup.ClosePopup();
                PopupHelper.ShowAdFailed();
            }
        }
    }

    public void surveyCompleted(string inapp_id)
    {
        if (inapp_id == itemID)
        {
            Debug.Log("pollfish survey completed: " + itemID);
            GiveReward(itemID);
        }
    }

    private void Unibiller_onPurchaseCompleteEvent(PurchaseEvent obj)
    {
        Debug.Log("unibill purchase event: " + obj.PurchasedItem.Id);

        if (obj.PurchasedItem.Id == itemID)
        {
            // The Base64 form of the receipt is stored in the UNIBILL_RECEIPTS list, so a receipt
            // delivered a second time grants nothing.
            string receipt = Base64Encode(obj.Receipt);
            if (!CloudPlayerPrefs.Ptr().GetStringList("UNIBILL_RECEIPTS").Contains(receipt))
            {
                CloudPlayerPrefs.Ptr().AddStringToList("UNIBILL_RECEIPTS", receipt);
                GiveReward(itemID);
                // The price is sent as the local price times 100, cast to int.
                GA.API.Business.NewEvent(itemID, obj.PurchasedItem.isoCurrencySymbol, (int)(obj.PurchasedItem.priceInLocalCurrency * 100));
            }
            else
            {
                Debug.LogError("already processed: " + receipt);
            }
        }
    }

    /// <summary>
    /// Encodes the string's UTF-8 bytes as Base64, so "abc" becomes "YWJj".
    /// </summary>
    public static string Base64Encode(string plainText)
    {
        byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(plainTextBytes);
    }

    private void Unibiller_onPurchaseFailed(PurchaseFailedEvent obj)
    {
        if (obj.PurchasedItem.Id == itemID)
        {
            LoadingPopup.ClosePopup();
            PopupHelper.PurchaseFailed();
            PurchasePopup.ClosePopup();
            Debug.LogError(itemID + " purchase failed: " + obj.Reason);
        }
    }

    /// <summary>
    /// Stores the UNLOCK_ALL flag and then unlocks every level and cosmetic item through their
    /// managers.
    /// </summary>
    public static void UnlockAll()
    {
        Debug.Log("Unlock all");
        CloudPlayerPrefs.Ptr().SetInt("UNLOCK_ALL", 1);
        LevelManager.PurchaseAllLevels();
        InappManager.Ptr().PurchaseAllCosmeticItems();
    }

    /// <summary>
    /// Static, so it can be called without an instance. The id UNLOCK_ALL unlocks the whole game,
    /// and any other id adds icecreams. When show_popup is false, no thank-you popup is shown and
    /// GameWasUnlocked is not set.
    /// </summary>
    public static void GiveReward(string inapp_id, bool show_popup = true)
    {
        Debug.Log("Give reward for " + inapp_id);
        if (inapp_id == "UNLOCK_ALL")
        {
            UnlockAll();
            if (show_popup)
            {
                WorldMapHUDManager.GameWasUnlocked = true;
            }
            CloudPlayerPrefs.Ptr().IncreaseSaveProgress();
            CloudPlayerPrefs.Ptr().Save(true);
            // Reloading the world map scene makes it show the unlocked state right away.
            if (Application.loadedLevelName.ToLower() == "worldmap")
            {
                Application.LoadLevel(Application.loadedLevel);
            }
        }
        else
        {
            // An item with no stored amount gives 100. For example, 250 icecreams plus a 100
            // reward saves 350.
            int icecreamsToAdd = CloudPlayerPrefs.SharedPtr().GetInt(inapp_id + "_ICECREAMS", 100);
            int currentIcecreams = CloudPlayerPrefs.Ptr().GetInt("icecreams", CloudPlayerPrefs.DefaultIcecreams);
            currentIcecreams += icecreamsToAdd;
            CloudPlayerPrefs.Ptr().SetInt("icecreams", currentIcecreams);
            Debug.Log("giving " + icecreamsToAdd + " icecreams");
            if (show_popup)
            {
                PopupHelper.ThankYouForPurchaseIcecreamPopup(icecreamsToAdd, false, "ICECREAMS_ADDED");
            }
            PurchasePopup.ClosePopup();
            LoadingPopup.ClosePopup();
            // Progress is bumped and then saved with true, the same as on the unlock path.
            CloudPlayerPrefs.Ptr().IncreaseSaveProgress();
            CloudPlayerPrefs.Ptr().Save(true);
        }
    }
}

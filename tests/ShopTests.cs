using System.IO;
using System.Linq;
using mp;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class ShopTests : GameTest
{
	static CloudPlayerPrefs P => CloudPlayerPrefs.Ptr();
	/// <summary>
	/// Every test starts with the key unset, so balances read as 500 plus rewards: +1000 for ice
	/// creams, +250 for a survey, +100 for a like or rate, +50 for a video.
	/// </summary>
	static int Ice => P.GetInt("icecreams", 500);
	/// <summary>
	/// Instantiated prefabs get Unity's (Clone) suffix, so lookups go by prefab name plus that
	/// suffix.
	/// </summary>
	static GameObject Find(string name) => GameObject.Find(name + "(Clone)");
	static string Message => Find("MessagePopup")?.GetComponentInChildren<TextMeshPro>().text;

	static GameObject Shop()
	{
		// Waits for any earlier shop to go first, since Find would otherwise return the old
		// instance.
		EngineHost.RunUntil(() => !Find("ShopPopup"), 2);
		if (!Camera.main) MakeCamera();
		GameObject shop = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Popups/ShopPopup"));
		EngineHost.RunFrames();
		return shop;
	}

	static bool ShopClosed()
	{
		EngineHost.RunFrames(30);
		return !Find("ShopPopup") && !LoadingPopup.IsOpen();
	}

	static string[] Rows(GameObject shop)
	{
		Transform root = shop.transform.Find("ScrollRoot");
		return Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).name).ToArray();
	}

	static ShopItemController Item(string name) => Find(name).GetComponent<ShopItemController>();

	/// <summary>
	/// Sets a carrier price for ICECREAMS_SMALL plus any given ids, then creates the FortumoHelper
	/// singleton and runs a frame so it picks those prices up.
	/// </summary>
	static void CarrierSupported(params string[] ids)
	{
		foreach (string id in ids.Prepend("ICECREAMS_SMALL"))
			MpUtils.TestPrices["YOUR_FORTUMO_SERVICE_ID_" + id] = "1.99 EUR";
		Singleton<FortumoHelper>.Ptr();
		EngineHost.RunFrames();
	}

	[Fact]
	public void CatalogueListsBoughtSpecialsAndBuysOnlyCosmetics()
	{
		P.SetInt("inapp_SPECIAL_1003", 1);
		P.SetInt("inapp_PURCHASE_LEVEL5", 1);
		InappManager m = InappManager.Ptr();
		// Bought specials join the fixed list, but SPECIAL_UNLOCK_ALL is listed unbought. Buying
		// all cosmetics buys hats and skins but leaves UNLOCK_ALL and DONATE unbought.
		Assert.Equal(new[] { "HAT_CROWN", "HAT_PIRATE", "SKIN_GOLD", "UNLOCK_ALL", "ICECREAMS_SMALL", "DONATE", "SPECIAL_1003",
			"SPECIAL_UNLOCK_ALL", "PURCHASE_LEVEL5" }, m.GetInapps().Select(i => i.id));
		m.PurchaseAllCosmeticItems();
		Assert.True(m.GetInapp("HAT_PIRATE").IsBought() && m.GetInapp("SKIN_GOLD").IsBought());
		Assert.False(m.GetInapp("UNLOCK_ALL").IsBought() || m.GetInapp("DONATE").IsBought());

		string root = EngineHost.ResourcesPath;
		Directory.CreateDirectory(Application.persistentDataPath + "/xml");
		File.WriteAllText(Application.persistentDataPath + "/xml/t.xml", "<inapps><inapp><param name=\"id\" value=\"A\"/></inapp>" +
			"<inapp><param name=\"id\" value=\"B\"/><param name=\"cosmetic\" value=\"TRUE\"/></inapp>" +
			"<inapp><param name=\"id\" value=\"C\"/><param name=\"cosmetic\" value=\"yes\"/></inapp></inapps>");
		// ResourcesPath is pointed at persistent data for the custom XML and restored in finally,
		// so a failed load cannot leave later tests reading the wrong folder.
		EngineHost.ResourcesPath = Application.persistentDataPath;
		try { m.Load("xml/t"); m.Load("xml/missing"); }
		finally { EngineHost.ResourcesPath = root; }
		// The cosmetic parameter is expected to count for TRUE but not for yes, and a missing file
		// is logged rather than thrown.
		Assert.Equal(new[] { true, true, false }, m.GetInapps().Take(3).Select(i => i.isCosmetic));
		Assert.True(Logged("xml/missing not found"));
	}

	[Fact]
	public void ShopPopupListsItemsAndClosesThroughPopup()
	{
		GameObject shop = Shop();
		string[] names = Rows(shop);
		Assert.Equal(new[] { "LikeUs(Clone)", "Video(Clone)", "Survey(Clone)", "Icecreams(Clone)", "FullGame(Clone)", "Donate(Clone)" }, names);
		Assert.Equal("+1000", Item("Icecreams").rewardText.text);
		Assert.Equal("$0.99", Item("Icecreams").priceText.text);
		Assert.Equal("play-store-icon", Item("Donate").platformIcon.spriteName);

		// After one frame the closing shop is still there, moved up above y 0; it is gone within
		// the wait.
		PurchasePopup.ClosePopup();
		EngineHost.RunFrames();
		Assert.True(shop && shop.transform.localPosition.y > 0);
		Assert.True(EngineHost.RunUntil(() => !Find("ShopPopup"), 2));

		// Once liked and fully unlocked, the LikeUs and FullGame rows are dropped.
		P.SetInt("facebookLiked", 1);
		P.SetInt("UNLOCK_ALL", 1);
		names = Rows(Shop());
		Assert.Equal(new[] { "Video(Clone)", "Survey(Clone)", "Icecreams(Clone)", "Donate(Clone)" }, names);
	}

	[Fact]
	public void UnpaidStorePurchaseShowsFailureAndGivesNothing()
	{
		Shop();
		Item("Icecreams").OnTryPurchase();
		Assert.Equal("The purchase failed.", Message);
		Assert.True(ShopClosed());
		Assert.Equal(500, Ice);
	}

	[Fact]
	public void PaidStorePurchaseRewardsOncePerReceipt()
	{
		Shop();
		Unibiller.TestPayAll = true;
		Unibiller.TestReceipt = "r1";
		// Receipt r1 pays 1000 once (500 → 1500); repeating it is logged as already processed, and
		// a new receipt r2 pays again (2500).
		Item("Icecreams").OnTryPurchase();
		Assert.Equal(1500, Ice);
		Assert.Equal("1000 ice creams added!", Message);
		Item("Icecreams").OnTryPurchase();
		Assert.Equal(1500, Ice);
		Assert.True(Logged("already processed"));
		Unibiller.TestReceipt = "r2";
		Item("Icecreams").OnTryPurchase();
		Assert.Equal(2500, Ice);
	}

	[Fact]
	public void PaidUnlockAllMakesTheFullGame()
	{
		// WorldMap is loaded first so that the unlock flag is later read by a new HUD. Unlocking
		// opens all levels and owns HAT_CROWN, but leaves the balance unchanged.
		Application.LoadLevel("WorldMap");
		EngineHost.RunFrames();
		Shop();
		Unibiller.TestPayAll = true;
		Item("FullGame").OnTryPurchase();
		EngineHost.RunFrames();
		Assert.False(Find("ShopPopup") || LoadingPopup.IsOpen());
		Assert.True(LevelManager.IsFullGame() && WorldMapHUDManager.GameWasUnlocked);
		Assert.False(LevelManager.IsLevelLocked(40));
		Assert.True(InappManager.Ptr().GetInapp("HAT_CROWN").IsBought());
		Assert.Equal(500, Ice);
		// The reloaded world map tells the player once.
		new GameObject("HUD").AddComponent<WorldMapHUDManager>();
		EngineHost.RunFrames();
		// The HUD shows GAME_UNLOCKED and clears the flag, so the notice appears once.
		Assert.Equal(Localization.GetLocalizedString("GAME_UNLOCKED"), Message);
		Assert.False(WorldMapHUDManager.GameWasUnlocked);
	}

	[Fact]
	public void CarrierBillingPollsUntilBilledAndRewardsOnce()
	{
		MpUtils.TestBilled = true;
		MpUtils.TestPaymentCode = "c1";
		CarrierSupported();
		FortumoHelper f = Singleton<FortumoHelper>.Ptr();
		Assert.True(f.IsSupported());
		Assert.Equal("1.99 EUR", f.GetFortumoItem("ICECREAMS_SMALL").price);
		Assert.Null(f.GetFortumoItem("DONATE").price);
		Shop();
		Assert.Equal("1.99 EUR", Item("Icecreams").priceText.text);
		Assert.Equal("fortumo-icon", Item("Icecreams").platformIcon.spriteName);

		// Carrier billing pays one frame after the press, not during it. It records the key
		// FORTUMO_ICECREAMS_SMALL_c1, so buying again with payment code c1 is logged as handled
		// and pays nothing.
		Item("Icecreams").OnTryPurchase();
		Assert.Equal(500, Ice);
		EngineHost.RunFrames();
		Assert.Equal(1500, Ice);
		Assert.Equal(1, P.GetInt("FORTUMO_ICECREAMS_SMALL_c1", 0));
		Shop();
		Item("Icecreams").OnTryPurchase();
		EngineHost.RunFrames(3);
		Assert.Equal(1500, Ice);
		Assert.True(Logged("Already handled: FORTUMO_ICECREAMS_SMALL_c1"));
	}

	[Fact]
	public void CarrierBillingFailedShowsFailurePopup()
	{
		CarrierSupported();
		Shop();
		// TestBilled stays false from the reset, so the carrier status is Failed and no ice creams
		// are added.
		Item("Icecreams").OnTryPurchase();
		EngineHost.RunFrames();
		Assert.True(Logged("status: Failed, trying to buy: FORTUMO_ICECREAMS_SMALL_"));
		Assert.Equal("The purchase failed.", Message);
		Assert.True(ShopClosed());
		Assert.Equal(500, Ice);
	}

	/// <summary>
	/// Only Completed pays (500 + 250 = 750); NotAvailable and NotEligible open NoSurveyFoundPopup,
	/// and Closed shows nothing.
	/// </summary>
	[Theory]
	[InlineData(Pollfish.Survey.Completed, 750, "250 ice creams added!", null)]
	[InlineData(Pollfish.Survey.Closed, 500, null, null)]
	[InlineData(Pollfish.Survey.NotAvailable, 500, null, "NoSurveyFoundPopup")]
	[InlineData(Pollfish.Survey.NotEligible, 500, null, "NoSurveyFoundPopup")]
	public void SurveyRewardsOnlyWhenCompleted(Pollfish.Survey survey, int ice, string message, string popup)
	{
		Pollfish.TestSurvey = survey;
		Shop();
		Item("Survey").OnTryPurchase();
		Assert.Equal(ice, Ice);
		Assert.Equal(message, Message);
		Assert.Equal(popup != null, Find("NoSurveyFoundPopup") != null);
		EngineHost.RunFrames(30);
		Assert.False(LoadingPopup.IsOpen() || Singleton<PollFishHelper>.Ptr().IsPaused);
		// Closing the no-survey popup must lower Popup.count by exactly one; with no popup the
		// count stays the same.
		int open = Popup.count;
		Find("NoSurveyFoundPopup")?.GetComponent<Popup>().Close();
		EngineHost.RunFrames(30);
		Assert.Null(Find("NoSurveyFoundPopup"));
		Assert.Equal(popup != null ? open - 1 : open, Popup.count);
	}

	[Fact]
	public void FinishedVideoAdRewards()
	{
		Advertisement.TestSupported = Advertisement.TestInitialized = true;
		Shop();
		Item("Video").OnTryPurchase();
		Assert.Equal(550, Ice);
		Assert.True(ShopClosed());
	}

	[Fact]
	public void FailedVideoAdWaitsUpTo5SecondsForAds()
	{
		const string failed = "No video is available right now. Please try again later.";
		Advertisement.TestSupported = Advertisement.TestInitialized = true;
		// Skipped counts as failure and shows the message at once.
		Advertisement.TestResult = ShowResult.Skipped;
		Shop();
		Item("Video").OnTryPurchase();
		Assert.Equal(failed, Message);
		Object.Destroy(Find("MessagePopup"));

		Advertisement.TestInitialized = false;
		Advertisement.TestResult = ShowResult.Finished;
		Shop();
		Item("Video").OnTryPurchase();
		// Ads uninitialised: after four frames of one second there is a loading popup and no
		// message. At about 5.1 seconds the failure shows, the shop closes and nothing is paid.
		EngineHost.RunFrames(4, 1f);
		Assert.Null(Message);
		Assert.True(LoadingPopup.IsOpen());
		EngineHost.RunFrames(1, 1.1f);
		Assert.Equal(failed, Message);
		Assert.True(ShopClosed());
		Assert.Equal(500, Ice);

		Shop();
		Item("Video").OnTryPurchase();
		// If ads become ready within the wait, the video plays and pays 50.
		EngineHost.RunFrames(2, 1f);
		Advertisement.TestInitialized = true;
		EngineHost.RunFrames();
		Assert.Equal(550, Ice);
	}

	[Fact]
	public void LikeAndRateRewardWhenTheGameResumes()
	{
		Shop();
		Item("LikeUs").OnTryPurchase();
		Assert.Equal(1, P.GetInt("facebookLiked", 0));
		Assert.Contains("facebook.com", EngineHost.OpenedURLs.Single());
		// The like reward waits for resume: pausing pays nothing, the first resume pays 100 and a
		// second resume pays nothing more. The rate item built in code pays its 100 on the next
		// resume.
		EngineHost.SetApplicationPause(true);
		Assert.Equal(500, Ice);
		EngineHost.SetApplicationPause(false);
		EngineHost.SetApplicationPause(false);
		Assert.Equal(600, Ice);

		ShopItemController rate = new GameObject("Rate").AddComponent<ShopItemController>();
		rate.itemID = "RATE";
		rate.itemType = ShopItemController.ShopItemType.RATE;
		rate.showIcecremasAsRewardLabel = false;
		EngineHost.RunFrames();
		rate.OnTryPurchase();
		Assert.Equal(1, P.GetInt("appRated", 0));
		Assert.Contains("play.google.com/store", EngineHost.OpenedURLs.Last());
		EngineHost.SetApplicationPause(false);
		Assert.Equal(700, Ice);
	}

	[Fact]
	public void RatePopupYesRecordsAndRewardsOnceNoCloses()
	{
		MakeCamera();
		GameObject go = new GameObject("RatePopup");
		go.AddComponent<Popup>();
		go.AddComponent<RatePopup>();
		EngineHost.RunFrames();
		go.SendMessage("YesClick");
		Assert.Contains("play.google.com/store", EngineHost.OpenedURLs.Single());
		// The rating is recorded between 0.5 and 0.7 seconds after Yes, followed by a one-time 100
		// reward; sixty more frames leave the balance at 600.
		EngineHost.RunFrames(5, 0.1f);
		Assert.Equal(0, P.GetInt("rate_my_app_rated", 0));
		EngineHost.RunFrames(2, 0.1f);
		Assert.Equal(1, P.GetInt("rate_my_app_rated", 0));
		Assert.Equal("100 ice creams added!", Message);
		Assert.True(EngineHost.RunUntil(() => !go, 2));
		EngineHost.RunFrames(60);
		Assert.Equal(600, Ice);

		go = new GameObject("RatePopup");
		go.AddComponent<Popup>();
		go.AddComponent<RatePopup>();
		EngineHost.RunFrames();
		// No closes the popup with no reward and no second URL opened.
		go.SendMessage("NoClick");
		Assert.True(EngineHost.RunUntil(() => !go, 2));
		Assert.Equal(600, Ice);
		Assert.Single(EngineHost.OpenedURLs);
	}

	[Fact]
	public void RealMoneyShopItemOffersPaymentChoiceWhenCarrierSupported()
	{
		CarrierSupported("SPECIAL_UNLOCK_ALL");
		Initializer.InitUnibill();
		MakeCamera();
		foreach (string button in new[] { "FortumoButton", "MarketplaceButton" })
		{
			// Each pass resets ownership and enables only one payment route: carrier billing for
			// FortumoButton, the store for MarketplaceButton. So each button must complete the
			// purchase by itself.
			MpUtils.TestBilled = button == "FortumoButton";
			Unibiller.TestPayAll = !MpUtils.TestBilled;
			P.SetInt("inapp_SPECIAL_UNLOCK_ALL", 0);
			ShopItem item = new GameObject("Item").AddComponent<ShopItem>();
			item.id = "SPECIAL_UNLOCK_ALL";
			item.realMoney = 1.99f;
			item.OnTryPurchase();
			GameObject choice = Find("SelectPaymentMethod");
			// ConfirmingPurchase stays set while the payment choice is open and clears once the
			// popup is gone.
			Assert.True(ConfirmingPurchase.active);
			EngineHost.RunFrames();
			choice.SendMessage(button);
			EngineHost.RunFrames();
			Assert.True(InappManager.Ptr().GetInapp("SPECIAL_UNLOCK_ALL").IsBought(), button);
			Assert.True(EngineHost.RunUntil(() => !choice, 2));
			Assert.False(ConfirmingPurchase.active);
		}
	}
}

/*
 * Drives the world-map portal and the special-level portal menu through the EngineHost frame loop,
 * then checks what they show and store. Helpers build the menu and the portal in code and wire
 * their fields by hand, then run frames until loading settles. Tests then read row labels, button
 * states, cached files and CloudPlayerPrefs keys. Tests that need the server call UseServer, while
 * offline cases rely on GameTest pointing each test at a dead port. Some tests load the PortalMenu
 * scene between phases, so a later menu starts from whatever an earlier one left on disk and in
 * prefs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// World map portal, the portal menu and its rows.
public class PortalTests : GameTest
{
	static CloudPlayerPrefs P => CloudPlayerPrefs.Ptr();
	/// <summary>
	/// Folder of fixture pictures and level files next to the test binaries; downloaded copies are
	/// compared byte for byte against it.
	/// </summary>
	static readonly string data = Path.Combine(AppContext.BaseDirectory, "data");

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	// The PortalMenu scene: rows go into moveBase after its first child, the unlock-all offer.
	static PortalMenu Menu()
	{
		GameObject go = new GameObject("PortalMenu");
		PortalMenu m = go.AddComponent<PortalMenu>();
		m.cam = MakeCamera();
		m.levelPrefab = Resources.Load<GameObject>("Prefabs/PortalMenuItem");
		m.scrollList = Child(go, "MoveBase");
		m.moveBase = m.scrollList.transform;
		GameObject offer = Child(m.scrollList, "UnlockAll");
		// The offer stays inactive while ShopItem is added and given its id and price. Unity
		// defers an inactive object's Awake and OnEnable until activation, so the component starts
		// with those values already set.
		offer.SetActive(false);
		m.shop_item = offer.AddComponent<ShopItem>();
		m.shop_item.id = "SPECIAL_UNLOCK_ALL";
		m.shop_item.realMoney = 1.99f;
		offer.SetActive(true);
		m.iapLabel = Child(offer, "Price").AddComponent<tk2dTextMesh>();
		m.scrollTop = Child(go, "Top").transform;
		m.scrollBottom = Child(go, "Bottom").transform;
		m.scrollBottom.localPosition = new Vector3(0, -8, 0);
		m.loadingObj = Child(go, "Loading");
		m.loadingProgressBar = Child(m.loadingObj, "Bar").AddComponent<ProgressBar>();
		m.loadingProgressBar.progressBar = m.loadingProgressBar.gameObject.AddComponent<tk2dSlicedSprite>();
		m.loadingProgressBar.gameObject.SetActive(false);
		m.loadingObj.SetActive(false);
		m.loadingText = Child(go, "LoadingText");
		m.starLabel = Child(go, "Stars").AddComponent<tk2dTextMesh>();
		return m;
	}

	static PortalMenuItem[] Rows(PortalMenu m) => m.scrollList.GetComponentsInChildren<PortalMenuItem>();

	static PortalMenu Loaded()
	{
		PortalMenu m = Menu();
		// Waits until the loading text is hidden and every active row has a screenshot texture.
		// With zero rows, All is true, so an empty list passes as soon as the loading text hides.
		Assert.True(EngineHost.RunUntil(() => !m.loadingText.activeSelf && Rows(m).All(r => r.screenshot.material.mainTexture)));
		return m;
	}

	static void NewScene()
	{
		Application.LoadLevel("PortalMenu");
		EngineHost.RunFrames(1);
	}

	static Portal MakePortal()
	{
		Portal p = new GameObject("Portal").AddComponent<Portal>();
		p.portalRoot = Child(p.gameObject, "Root");
		p.inner = Child(p.portalRoot, "Inner").transform;
		p.mid = Child(p.portalRoot, "Mid").transform;
		p.outer = Child(p.portalRoot, "Outer").transform;
		p.starLabel = Child(p.portalRoot, "Stars").AddComponent<tk2dTextMesh>();
		// Two frames let the portal's start-up read the unlock and star keys, so those keys must
		// be set before calling this helper.
		EngineHost.RunFrames(2);
		return p;
	}

	[Fact]
	public void PortalShowsOnceLevel21OpensAndOpensTheMenu()
	{
		Camera cam = MakeCamera();
		cam.gameObject.AddComponent<WorldCameraController>();
		WorldMapHUDManager hud = new GameObject("HUD").AddComponent<WorldMapHUDManager>();
		GameObject[] bases = { hud.buttonBase = Child(hud.gameObject, "B"), hud.icecreamBase = Child(hud.gameObject, "I"), hud.starBase = Child(hud.gameObject, "S") };
		// Without level_21_unlocked the root is hidden. Once unlocked with no star totals stored,
		// the label reads xx/xx; with 7 of 12 stored, it reads 7/12.
		Assert.False(MakePortal().portalRoot.activeSelf);
		P.SetInt("level_21_unlocked", 1);
		Assert.Equal("xx/xx", MakePortal().starLabel.text);
		P.SetInt("portal_stars_collected", 7);
		P.SetInt("portal_stars_mx", 12);
		Portal open = MakePortal();
		Assert.True(open.portalRoot.activeSelf);
		Assert.Equal("7/12", open.starLabel.text);
		AchievementManager.Ptr().cam = cam;
		open.OpenPortalMenu();
		EngineHost.RunFrames(6);
		// After six frames the camera has zoomed in from the size 5 that MakeCamera gives it. The
		// HUD bases are hidden and the achievement camera is cleared, but no scene is loaded yet;
		// fifteen more frames bring in PortalMenu.
		Assert.True(cam.orthographicSize < 4);
		Assert.All(bases, b => Assert.False(b.activeSelf));
		Assert.Null(AchievementManager.Ptr().cam);
		Assert.Equal("", Application.loadedLevelName);
		EngineHost.RunFrames(15);
		Assert.Equal("PortalMenu", Application.loadedLevelName);
	}

	[Fact]
	public void MenuListsTheServerLevelsAndGoesBackOnceLoaded()
	{
		UseServer();
		P.SetInt("level_1000_rating", 3);
		P.SetInt("level_1001_rating", 1);
		P.SetInt("level_1001_key", 1);
		PortalMenu m = Menu();
		// Back is pressed while the list is still loading, and the test expects no scene change.
		// Escape after loading leads to WorldMap.
		m.BackButton();
		Assert.True(EngineHost.RunUntil(() => !m.loadingText.activeSelf));
		Assert.Equal("", Application.loadedLevelName);
		PortalMenuItem[] rows = Rows(m);
		Assert.Equal(new[] { "Special 1", "Special 2", "Special 3", "Special 4" }, rows.Select(r => r.idLabel.text));
		Assert.Equal(new[] { "Easy", "Normal", "Hard", "Impossible" }, rows.Select(r => r.difficultyLabel.text));
		Assert.Equal(new[] { new Color(.52f, 1, .43f), new Color(1, 1, .43f), new Color(1, .52f, .3f), new Color(.4f, .4f, .4f) }, rows.Select(r => r.difficultyLabel.color));
		Assert.Equal(new[] { "100", "150", "200", "250" }, rows.Select(r => r.priceLabel.text));
		Assert.Equal(new[] { "levelStar3", "levelStar1" }, rows.Take(2).Select(r => r.starSprite.spriteName));
		Assert.Equal(new[] { true, true, false, false }, rows.Select(r => r.starSprite.gameObject.activeSelf));
		Assert.Equal(new[] { false, true, false, false }, rows.Select(r => r.key.activeSelf));
		Assert.All(rows, r => Assert.True(r.buyButton.activeSelf && !r.playButton.activeSelf && !r.offlineContainer.activeSelf));
		Assert.Equal(-4.2f, rows[1].transform.localPosition.y, 3);
		Assert.Equal("4/12", m.starLabel.text);
		// Totals are written back to prefs: 3 + 1 = 4 stars collected, out of 4 rows × 3 = 12.
		Assert.Equal((4, 12, 700), (P.GetInt("portal_stars_collected", 0), P.GetInt("portal_stars_mx", 0), P.GetInt("previousPlayedLevel", 0)));
		Assert.False(PortalMenu.IsOffline);
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.RunFrames(1);
		Assert.Equal("WorldMap", Application.loadedLevelName);
	}

	[Fact]
	public void OfflineShowsTheCachedListAndPictures()
	{
		// Phase one has the server down and nothing cached: an error is logged, no rows appear and
		// back leaves the scene unchanged. Phase two then fills the cache from the server.
		ServerDown();
		PortalMenu m = Menu();
		Assert.True(EngineHost.RunUntil(() => Logged("Error:")));
		m.BackButton();
		EngineHost.RunFrames(2);
		Assert.Empty(Rows(m));
		Assert.Equal("", Application.loadedLevelName);
		NewScene();
		UseServer();
		Loaded();
		string dir = Application.persistentDataPath + "/SpecialLevels/";
		Assert.Equal(File.ReadAllBytes(data + "/pictures/1000.png"), File.ReadAllBytes(dir + "img1000.png"));
		File.Delete(dir + "img1001.png");
		File.WriteAllText(dir + "special1000.xml", "level");
		P.SetInt("inapp_SPECIAL_1000", 1);
		P.SetInt("inapp_SPECIAL_1001", 1);
		NewScene();
		ServerDown();
		PortalMenuItem[] rows = Rows(m = Loaded());
		Assert.True(PortalMenu.IsOffline);
		Assert.Equal(4, rows.Length);
		// Row 0 shows its cached picture, while row 1, whose file was deleted, falls back to
		// offlineLevelPicture. Only row 0, bought and with a level file, can be played, and no row
		// offers buying offline.
		Assert.NotSame(rows[0].offlineLevelPicture, rows[0].screenshot.material.mainTexture);
		Assert.Same(rows[1].offlineLevelPicture, rows[1].screenshot.material.mainTexture);
		Assert.Equal(new[] { true, false, false, false }, rows.Select(r => r.playButton.activeSelf));
		Assert.Equal(new[] { false, true, true, true }, rows.Select(r => r.offlineContainer.activeSelf));
		Assert.DoesNotContain(rows, r => r.buyButton.activeSelf);
	}

	[Theory]
	[InlineData(14, false, false)]
	[InlineData(15, true, false)]
	[InlineData(45, true, true)]
	public void StarTotalsCompleteTheSpecialAchievements(int stars, bool two, bool three)
	{
		ServerDown();
		PlayerPrefs.SetString("special_levels_cache", "<special_levels>" + string.Concat(Enumerable.Range(1, 15).Select(i => $"<level number=\"{i}\"/>")) + "</special_levels>");
		// Level i gets clamp(stars − 3i + 3, 0, 3), filling levels from the first. For 14, levels
		// 1–4 get 3, level 5 gets 2 and the rest get 0, a sum of 14. For 45, every level gets 3.
		for (int i = 1; i <= 15; i++)
			P.SetInt("level_" + i + "_rating", Math.Clamp(stars - 3 * i + 3, 0, 3));
		PortalMenu m = Menu();
		Assert.True(EngineHost.RunUntil(() => !m.loadingText.activeSelf));
		Assert.Equal(stars + "/45", m.starLabel.text);
		Assert.Equal(two, AchievementManager.Ptr().GetAchievement("THREE_STARS2_SPECIAL").IsCompleted());
		Assert.Equal(three, AchievementManager.Ptr().GetAchievement("THREE_STARS3_SPECIAL").IsCompleted());
	}

	/// <summary>
	/// Presses at 640,360 for one frame, then moves 72 pixels times each step along y, one frame
	/// per step. It releases without running a frame, so the caller's next frame sees the release.
	/// </summary>
	static void Drag(params float[] steps)
	{
		Vector3 at = new Vector3(640, 360);
		EngineHost.SetMouse(at, true);
		EngineHost.RunFrames(1);
		foreach (float s in steps)
		{
			EngineHost.SetMouse(at += new Vector3(0, 72 * s), true);
			EngineHost.RunFrames(1);
		}
		EngineHost.SetMouse(at, false);
	}

	[Fact]
	public void DragScrollsWithInertiaAndRubberBand()
	{
		UseServer();
		Transform list = Loaded().moveBase;
		// The list keeps moving after release. A −1, −1 drag past the top ends at −1.4 and is
		// pulled back to 0 within 120 frames; a 4, 1 drag ends at 4.4 and comes to rest at 2.5.
		Drag(-1, -1);
		Assert.Equal(-1.4f, list.localPosition.y, 3);
		EngineHost.RunFrames(120);
		Assert.Equal(0f, list.localPosition.y, 2);
		Drag(4, 1);
		Assert.Equal(4.4f, list.localPosition.y, 3);
		EngineHost.RunFrames(300);
		Assert.Equal(2.5f, list.localPosition.y, 2);
		Drag(-1);
		EngineHost.RunFrames(1);
		Assert.InRange(list.localPosition.y, 1.2f, 1.4f);
	}

	[Fact]
	public void UnlockAllFailsUnpaidAndReloadsTheRowsWhenPaid()
	{
		UseServer();
		Unibiller.Initialise(null);
		PortalMenu m = Loaded();
		Assert.Equal("$1.99", m.iapLabel.text);
		PortalMenuItem old = Rows(m)[0];
		// Unpaid, the offer shows a failure popup and the row keeps its buy button. Once paid, the
		// old rows are destroyed (!old is Unity's destroyed check), four rows with play buttons
		// replace them, and the offer is destroyed.
		m.OnTryPurchasePortalMenu();
		EngineHost.RunFrames(1);
		Assert.Equal("The purchase failed.", GameObject.Find("MessagePopup(Clone)").GetComponentInChildren<TMPro.TextMeshPro>().text);
		Assert.True(old.buyButton.activeSelf);
		Unibiller.TestPayAll = true;
		m.OnTryPurchasePortalMenu();
		Assert.True(EngineHost.RunUntil(() => !old && Rows(m).Length == 4));
		Assert.False(m.shop_item);
		Assert.All(Rows(m), r => Assert.True(r.playButton.activeSelf && !r.buyButton.activeSelf));
	}

	[Fact]
	public void RowBuysWithIcecreamsAndPlaysTheDownloadedLevel()
	{
		UseServer();
		PortalMenu m = Loaded();
		PortalMenuItem row = Rows(m)[0];
		// With 99 ice creams the price of 100 is not met, so a shop popup opens instead; with
		// exactly 100 the balance drops to 0 and the row switches to play.
		P.SetInt("icecreams", 99);
		row.OnTryPurchasePortalItem();
		EngineHost.RunFrames(1);
		Assert.NotNull(GameObject.Find("ShopPopup(Clone)"));
		Assert.True(row.buyButton.activeSelf);
		P.SetInt("icecreams", 100);
		row.OnTryPurchasePortalItem();
		Assert.Equal(0, P.GetInt("icecreams", 0));
		Assert.True(row.playButton.activeSelf && !row.buyButton.activeSelf);
		// Two rows are played back to back and then back is pressed. The test expects level 1000,
		// the first, to load behind a visible progress bar, and the loading flag to be clear
		// afterwards.
		row.LoadLevel();
		Rows(m)[1].LoadLevel();
		m.BackButton();
		EngineHost.RunFrames(1);
		Assert.True(m.loadingProgressBar.gameObject.activeInHierarchy);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "special"));
		Assert.Equal(File.ReadAllBytes(data + "/levels/special1000.txt"), File.ReadAllBytes(PortalMenuItem.GetLevelPath(1000) + ".compressed"));
		Assert.Equal((1, 1000, "special1000"), (P.GetInt("special1000version", 0), LevelManager.currentLevel, P.GetString("special_levelname", "")));
		Assert.Equal("snow", SpecialLevelImporter.loadedParticleSystem);
		Assert.False(PortalMenuItem.loading);
	}

	[Fact]
	public void PlayDownloadsTheLevelOncePerVersion()
	{
		UseServer();
		P.SetInt("inapp_SPECIAL_UNLOCK_ALL", 1);
		string file = PortalMenuItem.GetLevelPath(1000) + ".compressed";
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, "stored");
		// Sets the stored version and builds a loaded menu whose offer is gone because unlock-all
		// is owned. It then runs the optional setup, plays row 0, waits for the special scene and
		// reloads the menu scene.
		void Play(int stored, Action before = null)
		{
			P.SetInt("special1000version", stored);
			PortalMenu m = Loaded();
			Assert.False(m.shop_item);
			before?.Invoke();
			Rows(m)[0].LoadLevel();
			Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "special"));
			NewScene();
		}
		Play(1);
		Assert.Equal("stored", File.ReadAllText(file));
		string level = data + "/levels/special1000.txt";
		// With version 0 and the served file moved away, the scene still loads, but neither the
		// stored file nor the version changes. The final call, with the file served again,
		// replaces the stored copy and records version 1.
		Play(0, () => File.Move(level, level + ".gone"));
		File.Move(level + ".gone", level);
		Assert.Equal(("stored", 0), (File.ReadAllText(file), P.GetInt("special1000version", 0)));
		Play(0);
		Assert.Equal(File.ReadAllBytes(level), File.ReadAllBytes(file));
		Assert.Equal(1, P.GetInt("special1000version", 0));
	}
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using SimpleJson;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Every test starts from a fresh world: the engine reset, the game's and the plug-ins' statics back to start.
public abstract class GameTest : IDisposable
{
	static WebApplication server;

	protected GameTest()
	{
		EngineHost.Reset();
		foreach (var (type, name) in new[] { (typeof(IGBackend), "OnLogin"), (typeof(CloudPlayerPrefs), "OnCloudLoad"),
			(typeof(CloudPlayerPrefs), "OnCloudSave"), (typeof(Initializer), "loggingIn"), (typeof(Initializer), "unibillInitializing"),
			(typeof(FortumoHelper), "OnPurchaseEvent"), (typeof(PollFishHelper), "OnSurveyComplete"), (typeof(InappManager), "ptr") })
			SetStatic(type, name, null);
		SetStatic(typeof(Initializer), "firstSocialInit", true);
		CloudPlayerPrefs.useGoogleSave = false;
		LevelManager.currentLevel = 1;
		PortalMenuItem.loading = false;
		WorldMapHUDManager.GameWasUnlocked = false;
		ShopItem.iapPrices.Clear();
		InfoPopup.delay = 0;
		typeof(Unibiller).GetProperty("Initialised").SetValue(null, false);
		Unibiller.TestPayAll = false;
		Unibiller.TestReceipt = null;
		Unibiller.TestOwned.Clear();
		mp.MpUtils.TestPrices.Clear();
		mp.MpUtils.TestBilled = false;
		mp.MpUtils.TestPaymentCode = null;
		mp.MpUtils.TestHistory.Clear();
		Pollfish.TestSurvey = Pollfish.Survey.Completed;
		UnityEngine.Advertisements.Advertisement.TestSupported = false;
		UnityEngine.Advertisements.Advertisement.TestInitialized = false;
		UnityEngine.Advertisements.Advertisement.TestResult = UnityEngine.Advertisements.ShowResult.Finished;
		Everyplay.TestSupported = false;
		GooglePlayGames.PlayGamesPlatform.TestDecline = false;
		GA.Events.Clear();
		ServerDown();
	}

	public void Dispose() => EngineHost.Reset();

	static void SetStatic(Type type, string name, object value)
	{
		const BindingFlags all = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		(type.GetField(name, all) ?? throw new MissingFieldException(type.Name, name)).SetValue(null, value);
	}

	/// Starts the server stand-in once, on a free port of 127.0.0.1, and points the game at it (the config's url, port aside).
	protected static void UseServer()
	{
		string config = Path.Combine(AppContext.BaseDirectory, "Resources", "IGBackend", "config.json");
		server ??= BackendServer.Start(config, "http://127.0.0.1:0");
		PointAt(server.Urls.First());
	}

	/// Points the game at a port where nothing listens, as when the server is down (every test starts so).
	protected static void ServerDown() => PointAt("http://127.0.0.1:9");

	static void PointAt(string url)
	{
		JsonObject json = IGBackend.LoadConfig();
		IGBackend.baseURL = url;
		IGBackend.token = json["token"].ToString();
		IGBackend.game_id = int.Parse(json["game_id"].ToString());
	}

	protected static Camera MakeCamera()
	{
		GameObject go = new GameObject("Main Camera");
		Camera cam = go.AddComponent<Camera>();
		cam.orthographic = true;
		cam.orthographicSize = 5;
		return cam;
	}

	protected static bool Logged(string text) => EngineHost.Logs.Any(l => l.Contains(text));
}

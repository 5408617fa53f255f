using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class BackendTests : GameTest
{
	public BackendTests() => UseServer();

	static IGBackend LogIn(string device)
	{
		EngineHost.DeviceId = device;
		IGBackend b = IGBackend.Ptr();
		b.Login();
		Assert.True(EngineHost.RunUntil(() => !IGBackend.IsLoggingIn) && IGBackend.IsLoggedIn);
		return b;
	}

	static T Server<T>(System.Func<State, T> read)
	{
		lock (BackendServer.State) return read(BackendServer.State);
	}

	[Fact] // Login keeps the server's player id and country (also for the next start); the gift adds 100 to the 500 start, once.
	public void LoginStoresIdAndGivesGiftsOnce()
	{
		IGBackend b = LogIn("T1-login");
		int id = Server(s => s.Players["T1-login"]);
		Assert.Equal((id, Server(s => s.Country)), (b.GetPlayerId(), b.GetCountryId()));
		Assert.True(b.GiveGifts());
		Assert.False(b.GiveGifts());
		Assert.Equal(600, CloudPlayerPrefs.Ptr().GetInt("icecreams", 0));
		GameObject.Destroy(b.gameObject);
		EngineHost.RunFrames(1);
		Assert.Equal(id, IGBackend.Ptr().GetPlayerId());
	}

	[Fact] // SaveToCloud logs in and loads first; LoadFromCloud takes a newer cloud save and refuses an older one.
	public void CloudSaveLogsInLoadsFirstNewerWins()
	{
		EngineHost.DeviceId = "T1-cloud";
		CloudPlayerPrefs p = CloudPlayerPrefs.Ptr();
		int saved = 0, loads = 0;
		CloudPlayerPrefs.OnCloudSave += (c, ok) => saved += ok ? 1 : 0;
		CloudPlayerPrefs.OnCloudLoad += (c, ok) => loads++;
		p.SetInt("save_progress", 5);
		p.SetInt("x", 5);
		p.SaveToCloud();
		Assert.True(EngineHost.RunUntil(() => saved == 1));
		Assert.True(Logged("save to cloud before logging in") && Logged("save to cloud before successfull loading") && loads == 1);
		int id = IGBackend.Ptr().GetPlayerId();
		p.SetInt("save_progress", 1);
		p.SetInt("x", 1);
		p.Save(false);
		byte[] older = File.ReadAllBytes(Application.persistentDataPath + "/CloudPlayerPrefs.save");
		p.LoadFromCloud();
		Assert.True(EngineHost.RunUntil(() => loads == 2));
		Assert.Equal(5, p.GetInt("x", 0));
		Server(s => s.Saves[id] = older);
		p.LoadFromCloud();
		Assert.True(EngineHost.RunUntil(() => loads == 3));
		Assert.Equal(5, p.GetInt("x", 0));
		Assert.True(Logged("Tried to load older save (progress)"));
	}

	[Fact] // Posted scores come back ranked, by the country asked for, none when the server is down; no post before
	// login; the native score fails quietly before sign-in and reaches Play Games after it.
	public void HighscoresRankPostedScores()
	{
		IGBackend b = IGBackend.Ptr();
		b.PostScore(51, 5);
		Assert.True(Logged("post score but not logged in"));
		int posted = 0, sent = 0;
		foreach (var (device, score) in new[] { ("T1-hs1", 300), ("T1-hs2", 900) }) {
			LogIn(device);
			b.PostScore(51, score, w => posted++);
			sent++;
			Assert.True(EngineHost.RunUntil(() => posted == sent));
		}
		List<IGBackend.HighScoreValue> list = null;
		b.HighscoresList(51, 0, 10, 0, IGBackend.HighscoreType.TODAY, l => list = l);
		Assert.True(EngineHost.RunUntil(() => list != null));
		Assert.Equal(new[] { (1, 900), (2, 300) }, list.Select(v => (v.rank, v.score)));
		Assert.Equal(Server(s => s.Country), list[0].countryCode);
		List<IGBackend.HighScoreValue> other = null;
		b.HighscoresList(51, 0, 10, 999, IGBackend.HighscoreType.TODAY, l => other = l);
		Assert.True(EngineHost.RunUntil(() => other != null));
		Assert.Empty(other);
		ServerDown();
		List<IGBackend.HighScoreValue> none = null;
		b.HighscoresList(51, 0, 10, 0, IGBackend.HighscoreType.TODAY, l => none = l);
		Assert.True(EngineHost.RunUntil(() => none != null));
		Assert.Empty(none);
		bool? ok = null;
		b.PostScoreNative(1, "board", r => ok = r);
		Assert.False(ok);
		Initializer.InitSocial(signedIn => b.PostScoreNative(1234, "board", r => ok = r));
		Assert.True(ok);
		Assert.Contains(("board", 1234L), PlayGamesPlatform.Instance.Scores);
	}

	[Fact] // The ad that fits is found (none for a tiny slot), its image loads, and a click is counted and opens the target.
	public void CrossPromoAdLoadsAndCountsClick()
	{
		IGBackend b = IGBackend.Ptr();
		IGBackend.CrossPromoImage ad = null, none = null;
		int answers = 0;
		b.RequestAd(500, 100, a => { ad = a; answers++; });
		b.RequestAd(10, 10, a => { none = a; answers++; });
		Assert.True(EngineHost.RunUntil(() => answers == 2));
		Assert.Null(none);
		Assert.Equal((1, 2, 480, 80), (ad.campaignID, ad.imageID, ad.width, ad.height));
		Texture2D image = null;
		ad.LoadImage(t => image = t);
		Assert.True(EngineHost.RunUntil(() => image != null));
		Assert.Equal(480, image.width);
		System.Func<int> clicks = () => Server(s => s.Clicks.GetValueOrDefault((1, 2)));
		int before = clicks();
		ad.OnClick();
		Assert.True(EngineHost.RunUntil(() => clicks() == before + 1));
		Assert.Contains(ad.targetUrl, EngineHost.OpenedURLs);
	}

	[Fact] // The connection check says yes from the server, no when it is down, where a login fails cleanly.
	public void ConnectionCheckFollowsServer()
	{
		IGBackend b = IGBackend.Ptr();
		bool? up = null, down = null, login = null;
		b.CheckInternetConnection(r => up = r);
		Assert.True(EngineHost.RunUntil(() => up != null) && up.Value);
		ServerDown();
		b.CheckInternetConnection(r => down = r);
		IGBackend.OnLogin += r => login = r;
		b.Login();
		Assert.True(EngineHost.RunUntil(() => down != null && login != null));
		Assert.False(down.Value || login.Value || IGBackend.IsLoggingIn || IGBackend.IsLoggedIn);
	}

	[Fact] // InternetConnectionChecker finds no internet on this offline machine, waiting across frames.
	public void CheckerReportsOffline()
	{
		InternetConnectionChecker c = new GameObject("Checker").AddComponent<InternetConnectionChecker>();
		bool? online = null;
		c.TestConnection(r => online = r);
		Assert.Null(online);
		Assert.True(EngineHost.RunUntil(() => online != null));
		Assert.False(online);
		Assert.False(c.HasInternet);
	}
}

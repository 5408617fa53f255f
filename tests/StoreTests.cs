using System.Collections.Generic;
using System.IO;
using GooglePlayGames;
using IG;
using UnityEngine;
using Xunit;

public class StoreTests : GameTest
{
	static string Personal => Application.persistentDataPath + "/CloudPlayerPrefs.save";
	static string Shared => Application.persistentDataPath + "/SharedCloudPlayerPrefs.save";

	static CloudPlayerPrefs Renew()
	{
		GameObject.Destroy(CloudPlayerPrefs.Ptr().gameObject);
		EngineHost.RunFrames(1);
		return CloudPlayerPrefs.Ptr();
	}

	static byte[] SaveAs(int progress, int x)
	{
		CloudPlayerPrefs p = CloudPlayerPrefs.Ptr();
		p.SetInt("save_progress", progress);
		p.SetInt("x", x);
		p.Save(false);
		return File.ReadAllBytes(Personal);
	}

	[Fact] // Every typed value survives Save and the LoadLocal of a new store.
	public void TypedValuesSurviveSaveAndNewStore()
	{
		CloudPlayerPrefs p = CloudPlayerPrefs.Ptr();
		p.SetInt("i", 7);
		p.SetFloat("f", 1.5f);
		p.SetString("s", "jäätelö");
		p.SetIntList("il", new List<int> { 1, -2 });
		p.AddFloatToList("fl", 0.25f);
		p.AddStringToList("sl", "a");
		p.AddStringToList("sl", "bc");
		p.Save(false);
		p = Renew();
		Assert.Equal(7, p.GetInt("i", 0));
		Assert.Equal(1.5f, p.GetFloat("f", 0));
		Assert.Equal("jäätelö", p.GetString("s"));
		Assert.Equal(new[] { 1, -2 }, p.GetIntList("il"));
		Assert.Equal(new[] { 0.25f }, p.GetFloatList("fl"));
		Assert.Equal(new[] { "a", "bc" }, p.GetStringList("sl"));
	}

	[Fact] // The shared store starts from SharedPlayerPrefs, later from its own file; the personal store never reads either.
	public void SharedStoreReadsResourceThenOwnFile()
	{
		CloudPlayerPrefs s = CloudPlayerPrefs.SharedPtr();
		Assert.Equal(50, s.GetInt("GODMODE_COST", 0));
		s.SetInt("GODMODE_COST", 60);
		s.Save();
		GameObject.Destroy(s.gameObject);
		EngineHost.RunFrames(1);
		Assert.Equal(60, CloudPlayerPrefs.SharedPtr().GetInt("GODMODE_COST", 0));
		Assert.False(CloudPlayerPrefs.Ptr().HasKey("GODMODE_COST"));
	}

	[Fact] // Lower progress than loaded or since advanced, or the same progress and an older timestamp, is refused by the
	// personal store; the shared store takes it.
	public void OlderSaveRefusedButSharedTakesIt()
	{
		byte[] raw = CLZF2.Decompress(SaveAs(2, 3));
		System.BitConverter.GetBytes(System.BitConverter.ToInt32(raw, 20) - 100).CopyTo(raw, 20);
		byte[] older = SaveAs(1, 1), sameOlder = CLZF2.Compress(raw), newer = SaveAs(2, 2);
		CloudPlayerPrefs p = Renew();
		foreach (byte[] file in new[] { older, sameOlder }) {
			File.WriteAllBytes(Personal, file);
			p.LoadLocal();
			Assert.Equal(2, p.GetInt("x", 0));
		}
		Assert.True(Logged("older save (progress)") && Logged("older save (timestamp)"));
		p.IncreaseSaveProgress();
		p.IncreaseSaveProgress();
		System.BitConverter.GetBytes(3).CopyTo(raw, 16);
		File.WriteAllBytes(Personal, CLZF2.Compress(raw));
		p.LoadLocal();
		Assert.Equal(2, p.GetInt("x", 0));
		File.WriteAllBytes(Shared, newer);
		CloudPlayerPrefs s = CloudPlayerPrefs.SharedPtr();
		Assert.Equal(2, s.GetInt("x", 0));
		File.WriteAllBytes(Shared, older);
		s.LoadLocal();
		Assert.Equal(1, s.GetInt("x", 0));
	}

	[Fact] // A corrupt or truncated newer file changes neither the live values nor the progress they are compared by.
	public void BrokenFileLeavesLiveValues()
	{
		SaveAs(1, 1);
		CloudPlayerPrefs p = Renew();
		byte[] good = SaveAs(3, 4), raw = CLZF2.Decompress(good);
		p.SetInt("x", 1);
		foreach (byte[] file in new[] { new byte[] { 255, 255 }, CLZF2.Compress(raw[..^6]), CLZF2.Compress(raw[16..]) }) {
			File.WriteAllBytes(Personal, file);
			p.LoadLocal();
			Assert.Equal(1, p.GetInt("x", 0));
		}
		File.WriteAllBytes(Personal, good);
		p.LoadLocal();
		Assert.Equal(4, p.GetInt("x", 0));
	}

	[Fact] // Start-up readies billing, signs in, turns the Google save on, loads nothing the first time (level 1 unlocked), then round-trips.
	public void StartUpSignsInAndRoundTripsGoogleSave()
	{
		Initializer.InitAllIfNeeded();
		CloudPlayerPrefs p = CloudPlayerPrefs.Ptr();
		Assert.True(Unibiller.Initialised && Social.localUser.authenticated && CloudPlayerPrefs.useGoogleSave && p.HasLoadedFromCloud);
		Assert.False(LevelManager.IsLevelLocked(1));
		Assert.True(LevelManager.IsLevelLocked(2));
		p.SetInt("icecreams", 777);
		p.IncreaseSaveProgress();
		p.SaveToCloud();
		Assert.True(Logged("saved to cloud: Success"));
		p = Renew();
		Assert.False(p.HasKey("icecreams"));
		p.LoadFromCloud();
		Assert.Equal(777, p.GetInt("icecreams", 0));
	}

	[Fact] // Sign-in declined: Google save stays off, nothing is loaded, and the next start does not ask again.
	public void DeclinedSignInIsRemembered()
	{
		PlayGamesPlatform.TestDecline = true;
		Initializer.InitAllIfNeeded();
		PlayGamesPlatform.TestDecline = false;
		Initializer.InitAllIfNeeded();
		Assert.False(Social.localUser.authenticated || CloudPlayerPrefs.useGoogleSave || CloudPlayerPrefs.Ptr().HasLoadedFromCloud);
		Assert.True(LevelManager.IsLevelLocked(1));
		Assert.Equal(0, PlayerPrefs.GetInt("social_login", 1));
	}
}

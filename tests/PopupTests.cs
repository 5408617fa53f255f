/*
 * Covers the info, message and loading popups and the progress bar, timing them with RunFrames.
 * MakeInfo places an InfoPopup 10 units above a camera, with a CloseTarget that counts the
 * "Closed" messages it receives. TakeMessage reads the text of the newest message popup. Static
 * state is read back directly: InfoPopup.delay, InfoPopup.shared and the loading popup instance.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static IntroTests;

public class PopupTests : GameTest
{
	/// <summary>
	/// Receives the close message by name; calls counts the deliveries.
	/// </summary>
	class CloseTarget : MonoBehaviour
	{
		public int calls;
		void Closed() => calls++;
	}

	static InfoPopup MakeInfo(out CloseTarget target)
	{
		// The camera sits at (3, 4). The popup starts at (3, 14, -2) and should come to rest at
		// the camera's x and y while keeping its own z.
		MakeCamera().transform.position = new Vector3(3, 4, -10);
		InfoPopup info = new GameObject("Info").AddComponent<InfoPopup>();
		info.transform.position = new Vector3(3, 14, -2);
		target = new GameObject("Menu").AddComponent<CloseTarget>();
		(info.closeTarget, info.closeFunction) = (target.gameObject, "Closed");
		return info;
	}

	static string TakeMessage()
	{
		GameObject m = GameObject.Find("MessagePopup(Clone)");
		// Renamed so the next Find returns a newer message popup rather than this one.
		m.name = "Seen";
		return m.GetComponentInChildren<TextMeshPro>().text;
	}

	/// Slides to the camera; Escape closes it (target messaged at once), the button then does nothing; gone after its slide out.
	[Fact]
	public void InfoPopupSlidesInAndClosesOnceMessagingItsTarget()
	{
		InfoPopup info = MakeInfo(out CloseTarget target);
		EngineHost.RunFrames(70);
		// After 70 frames it rests at (3, 4), keeping z at -2.
		Near(new Vector3(3, 4, -2), info.transform.position);
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.RunFrames();
		// Pressed after Escape has already closed it; this must not message the target again.
		info.OnCloseButton();
		EngineHost.RunFrames(5);
		Assert.Equal(1, target.calls);
		// Six frames after closing, it is mid slide-out, between the rest and start heights.
		Assert.InRange(info.transform.position.y, 4.01f, 13.99f);
		EngineHost.RunFrames(20);
		Assert.False(info);
		// After its slide-out it is destroyed and the shared reference is cleared.
		Assert.Null(InfoPopup.shared);
	}

	/// A delay over 0.05 s holds the slide back and is used up; a shorter one is ignored and kept.
	[Fact]
	public void InfoPopupEntryDelayRule()
	{
		// 0.5 s is over the 0.05 s threshold.
		InfoPopup.delay = 0.5f;
		InfoPopup info = MakeInfo(out _);
		EngineHost.RunFrames(25);
		Near(new Vector3(3, 14, -2), info.transform.position);
		// After 25 frames it hasn't moved, and the delay has been used up to 0.
		Assert.Equal(0f, InfoPopup.delay);
		EngineHost.RunFrames(70);
		Near(new Vector3(3, 4, -2), info.transform.position);
		// 0.04 s is under the threshold: the popup moves within 10 frames and the delay is left at
		// 0.04.
		InfoPopup.delay = 0.04f;
		info = MakeInfo(out _);
		EngineHost.RunFrames(10);
		Assert.True(info.transform.position.y < 13);
		Assert.Equal(0.04f, InfoPopup.delay);
	}

	[Fact]
	public void InfoPopupButtonsOpenTheirPages()
	{
		// The space in this id shows up as a plus in the support link's query.
		EngineHost.DeviceId = "dev 1";
		InfoPopup info = MakeInfo(out _);
		info.gameObject.SendMessage("OpenPrivacyPolicy");
		info.gameObject.SendMessage("ContactSupport");
		// Credits loads the "credits" scene instead of opening a URL.
		info.gameObject.SendMessage("OpenCredits");
		EngineHost.RunFrames();
		Assert.Equal(new[] { "https://www.game-studio.example/privacy",
			"https://www.game-studio.example/contact-support?your-device=dev+1" }, EngineHost.OpenedURLs);
		Assert.Equal("credits", Application.loadedLevelName);
	}

	/// Restoring an owned UNLOCK_ALL unlocks and saves, reports it, closes the loading popup; handlers go with each restore.
	[Fact]
	public void RestoreUnlocksAllSavesAndReports()
	{
		Unibiller.Initialise(null);
		// Marks UNLOCK_ALL as owned, with a receipt, in the test billing setup.
		Unibiller.TestOwned["UNLOCK_ALL"] = "r1";
		InfoPopup info = MakeInfo(out _);
		EngineHost.RunFrames();
		info.gameObject.SendMessage("RestorePurchases");
		// The loading popup opens at once and closes within two frames.
		Assert.True(LoadingPopup.IsOpen());
		EngineHost.RunFrames(2);
		Assert.False(LoadingPopup.IsOpen());
		Assert.Equal(1, CloudPlayerPrefs.Ptr().GetInt("UNLOCK_ALL", 0));
		// Restoring saves CloudPlayerPrefs to its file under persistentDataPath.
		Assert.True(System.IO.File.Exists(Application.persistentDataPath + "/CloudPlayerPrefs.save"));
		Assert.Equal("Your purchases have been restored.", TakeMessage());
		info.gameObject.SendMessage("RestorePurchases");
		EngineHost.RunFrames(2);
		// Two restores give exactly two "(restore)" lines, one per restore.
		Assert.Equal(2, EngineHost.Logs.Count(l => l.StartsWith("(restore)")));
		TakeMessage();
		// Setting Initialised to false through reflection puts billing back in the uninitialised
		// state, where a restore reports failure.
		typeof(Unibiller).GetProperty("Initialised").SetValue(null, false);
		info.gameObject.SendMessage("RestorePurchases");
		EngineHost.RunFrames(2);
		Assert.Equal("The purchase failed.", TakeMessage());
	}

	/// Opened once however often asked; Hide turns its renderers off; ClosePopup removes it.
	[Fact]
	public void LoadingPopupOpensOnceHidesAndCloses()
	{
		MakeCamera();
		// Asking twice keeps the first instance.
		PopupHelper.LoadingPurchase();
		LoadingPopup first = LoadingPopup.GetInstance();
		PopupHelper.LoadingPurchase();
		EngineHost.RunFrames();
		Assert.True(LoadingPopup.IsOpen());
		Assert.Same(first, LoadingPopup.GetInstance());
		// Hide switches every child renderer off. NotEmpty keeps the check from passing on none.
		LoadingPopup.Hide();
		Renderer[] r = LoadingPopup.GetInstance().GetComponentsInChildren<Renderer>();
		Assert.NotEmpty(r);
		Assert.All(r, x => Assert.False(x.enabled));
		// The popup is gone after one frame.
		LoadingPopup.ClosePopup();
		EngineHost.RunFrames();
		Assert.False(LoadingPopup.IsOpen());
	}

	/// "Loading..." loses its dots, then 1..3 dots a second, round again.
	[Fact]
	public void LoadingDotsCycleAfterTheLocalizedText()
	{
		MakeCamera();
		PopupHelper.LoadingPurchase();
		TextMeshPro label = LoadingPopup.GetInstance().gameObject.GetComponentInChildren<TextMeshPro>();
		string seen = "";
		for (int i = 0; i < 5; i++)
		{
			// Four 0.25 s frames, so the samples are one second apart.
			EngineHost.RunFrames(4, 0.25f);
			seen += label.text + "|";
		}
		// The dot count runs 1, 2, 3, then back to 1.
		Assert.Equal("Loading.|Loading..|Loading...|Loading.|Loading..|", seen);
	}

	[Fact]
	public void ProgressBarWidthFollowsClampedProgress()
	{
		ProgressBar bar = new GameObject("Bar").AddComponent<ProgressBar>();
		bar.progressBar = bar.gameObject.AddComponent<tk2dSlicedSprite>();
		// The height of 40 is kept; only the width changes.
		bar.progressBar.dimensions = new Vector2(0, 40);
		bar.progress = 1;
		EngineHost.RunFrames();
		// The first frame, with progress 1, gives width 30.
		Assert.Equal(new Vector2(30, 40), bar.progressBar.dimensions);
		// Later widths fit 30 + 170 × p with p clamped to 0..1: 0.5 gives 115, 2 gives 200 and −1
		// gives 30.
		foreach (var (p, w) in new[] { (0.5f, 115f), (2f, 200f), (-1f, 30f) })
		{
			bar.progress = p;
			EngineHost.RunFrames();
			Assert.Equal(w, bar.progressBar.dimensions.x);
		}
	}
}

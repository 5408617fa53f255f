/*
 * Exercises the intro, menu and small utility components. Each test builds its GameObjects in
 * code, steps the engine with EngineHost and checks transforms, loaded scene names, labels and
 * opened URLs. MakeIntro gives the intro tests a camera carrying an IntroScreen, plus a sized
 * intro mesh and a button; the other tests build their own objects. Timing rests on RunFrames,
 * whose optional second argument is the frame length. The loaded scene is read back through
 * Application.loadedLevelName.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class IntroTests : GameTest
{
	/// <summary>
	/// Shared tolerance check, also imported by PopupTests through using static. A squared distance
	/// under 1e-6 means the vectors differ by less than 0.001, and the failure message shows the
	/// value actually got.
	/// </summary>
	internal static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).sqrMagnitude < 1e-6f, got.ToString());

	static IntroScreen MakeIntro(out GameObject intro, out GameObject button)
	{
		// The screen lives on the camera object that MakeCamera returns.
		IntroScreen s = MakeCamera().gameObject.AddComponent<IntroScreen>();
		// The two corner vertices give bounds 4 wide and 2 high, centred on the origin.
		Mesh mesh = new Mesh { vertices = new[] { new Vector3(-2, -1, 0), new Vector3(2, 1, 0) } };
		mesh.RecalculateBounds();
		intro = new GameObject("Intro", typeof(MeshRenderer), typeof(MeshFilter));
		intro.GetComponent<MeshFilter>().mesh = mesh;
		button = new GameObject("Next");
		(s.intro, s.nextButton, s.buttonDelay, s.nextScene, s.skipScene, s.backScene) = (intro, button, 1, "next", "skip", "back");
		return s;
	}

	/// The intro fills the camera's width (8.89 / 2), the button rises from below after its delay.
	[Fact]
	public void IntroScreenScalesToTheCameraAndSlidesTheButtonIn()
	{
		MakeIntro(out GameObject intro, out GameObject button);
		EngineHost.RunFrames(30);
		// 16/9*5 is the half width the assertion assumes for the view, about 8.89, so the full
		// view is about 17.78 wide. Dividing by the mesh's 4-unit width gives the expected uniform
		// scale of about 4.44.
		Near(Vector3.one * (16 / 9f * 5 / 2), intro.transform.localScale);
		// After 30 frames the button is still parked below at y -7. Its x sits 1.2 in from the
		// right edge (8.89 - 1.2 ≈ 7.69).
		Near(new Vector3(16 / 9f * 5 - 1.2f, -7, 0), button.transform.localPosition);
		EngineHost.RunFrames(120);
		// After 150 frames in all, past the 1 s buttonDelay, it has risen to y -3.8 with x
		// unchanged.
		Near(new Vector3(16 / 9f * 5 - 1.2f, -3.8f, 0), button.transform.localPosition);
	}

	/// Taps 0.1 s apart: one load after sceneDelay; the screen is kept alive so a second load would clear the new scene.
	[Fact]
	public void NextIntroLoadsTheNextSceneOnce()
	{
		IntroScreen s = MakeIntro(out _, out _);
		// Keeping the screen alive across loads means a second, late load would still fire and
		// replace the "next" scene.
		Object.DontDestroyOnLoad(s.gameObject);
		EngineHost.RunFrames();
		s.NextIntro();
		// There are six frames between the taps. The scene name is still empty right after the
		// second tap, which shows the load is deferred.
		EngineHost.RunFrames(6);
		s.NextIntro();
		Assert.Equal("", Application.loadedLevelName);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "next"));
		// This object is created in the "next" scene; a repeated load would destroy it.
		GameObject inNext = new GameObject("InNext");
		EngineHost.RunFrames(60);
		Assert.True(inNext);
	}

	[Fact]
	public void SkipIntroAndEscapeLoadTheirScenes()
	{
		// SkipIntro loads skipScene by the next frame.
		MakeIntro(out _, out _).SkipIntro();
		EngineHost.RunFrames();
		Assert.Equal("skip", Application.loadedLevelName);
		// A second screen is built so the Escape key is tested on its own.
		MakeIntro(out _, out _);
		// Escape maps to backScene.
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.RunFrames();
		Assert.Equal("back", Application.loadedLevelName);
	}

	/// The quad p1..p4 at the intro's scale stays black through its delay, fades over 0.4 s, then is hidden.
	[Fact]
	public void IntroMeshBuildsItsQuadAndFadesOutAfterItsDelay()
	{
		// Static scale that the IntroMesh is expected to take as its local scale.
		IntroScreen.introScale = 2;
		GameObject go = new GameObject("Fade", typeof(MeshFilter), typeof(MeshRenderer));
		IntroMesh m = go.AddComponent<IntroMesh>();
		Vector3[] corners = { new(-1, -1, 0), new(-1, 1, 0), new(1, 1, 0), new(1, -1, 0) };
		// One empty transform per corner, placed at the listed positions in p1..p4 order.
		Transform[] p = corners.Select(v => new GameObject("Corner").transform).ToArray();
		for (int i = 0; i < 4; i++) p[i].localPosition = corners[i];
		(m.p1, m.p2, m.p3, m.p4, m.delay) = (p[0], p[1], p[2], p[3], 0.5f);
		Renderer r = go.GetComponent<MeshRenderer>();
		// Three 0.125 s frames make 0.375 s, still inside the 0.5 s delay, so the colour stays
		// black.
		EngineHost.RunFrames(3, 0.125f);
		Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
		// The vertices come out in p1..p4 order. The triangle list 0,1,2 and 0,2,3 splits the quad
		// along its p1 to p3 diagonal.
		Assert.Equal(corners, mesh.vertices);
		Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, mesh.triangles);
		Near(Vector3.one * 2, go.transform.localScale);
		Assert.Equal(Color.black, r.material.color);
		// At 0.625 s the fade has begun: alpha is partly gone, but the renderer is still on.
		EngineHost.RunFrames(2, 0.125f);
		Assert.Equal(0.375f, r.material.color.a, 3);
		Assert.True(r.enabled);
		// By 0.875 s alpha has reached zero and the renderer is switched off.
		EngineHost.RunFrames(2, 0.125f);
		Assert.Equal(0f, r.material.color.a);
		Assert.False(r.enabled);
	}

	/// <summary>
	/// Each label is clicked on a fresh IntroMain and the scene it loads is checked. For "End
	/// sequense" the name stays empty, so no load is seen.
	/// </summary>
	[Theory]
	[InlineData("Logo sequense", "trailer_logo")]
	[InlineData("Trailer intro 1", "trailer_intro1")]
	[InlineData("Trailer intro 2", "trailer_intro2")]
	[InlineData("World map sequense", "worldmaptest")]
	[InlineData("End sequense", "")]
	public void IntroMainButtonsLoadTheirScenes(string label, string scene)
	{
		new GameObject("IntroMain", typeof(IntroMain));
		EngineHost.ClickLabel(label);
		EngineHost.RunFrames(2);
		Assert.Equal(scene, Application.loadedLevelName);
	}

	[Fact]
	public void CameraMoverClimbsAndBackTomenuLeavesOnEscape()
	{
		// Both components share one object: CameraMover moves it, and BackTomenu reacts to Escape.
		GameObject cam = new GameObject("Cam", typeof(CameraMover), typeof(BackTomenu));
		cam.transform.position = new Vector3(1, 0, -10);
		// Four 0.25 s frames make one simulated second. In that time y goes from 0 to 2.3, x and z
		// stay put, and no scene loads.
		EngineHost.RunFrames(4, 0.25f);
		Near(new Vector3(1, 2.3f, -10), cam.transform.position);
		Assert.Equal("", Application.loadedLevelName);
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.RunFrames();
		// Escape returns to "introMain".
		Assert.Equal("introMain", Application.loadedLevelName);
	}

	/// Hidden at load; once shown it starts 5 units right of its spot and, after startDelay, moves onto it.
	[Fact]
	public void MainMenuAdSlidesToItsTargetAfterItsDelayOnceActivated()
	{
		GameObject menu = new GameObject("Menu");
		// The target is this menu at (1, 2), so the ad's resting spot is menu plus (0, -1), which
		// is (1, 1).
		menu.transform.position = new Vector3(1, 2, 0);
		MainMenuAd ad = new GameObject("Ad").AddComponent<MainMenuAd>();
		ad.transform.parent = menu.transform;
		(ad.target, ad.targetLocalPosition, ad.startDelay, ad.duration) = (menu.transform, new Vector3(0, -1, 0), 0.5f, 0.25f);
		// After sixty frames without activation, the ad has hidden itself.
		EngineHost.RunFrames(60);
		Assert.False(ad.gameObject.activeSelf);
		ad.gameObject.SetActive(true);
		EngineHost.RunFrames(3, 0.125f);
		// At 0.375 s after activation, short of the 0.5 s startDelay, it waits 5 units to the
		// right at (6, 1).
		Near(new Vector3(6, 1, 0), ad.transform.position);
		EngineHost.RunFrames(12, 0.125f);
		// At 1.875 s, well past delay plus duration (0.75 s), it sits on (1, 1).
		Near(new Vector3(1, 1, 0), ad.transform.position);
	}

	[Fact]
	public void FPSCounterShowsTheAverageOfItsLast20Frames()
	{
		new GameObject("FPS", typeof(FPSCounter));
		// Twenty 1/32 s frames fill the window, giving 32 FPS.
		EngineHost.RunFrames(20, 1 / 32f);
		Assert.Contains("32 FPS", EngineHost.Labels);
		// The window now holds ten 1/32 s frames and ten 1/64 s frames. Their mean frame time is
		// 0.0234375 s, and 1 / 0.0234375 ≈ 42.67 shows as 42; averaging the FPS values instead
		// would give 48.
		EngineHost.RunFrames(10, 1 / 64f);
		Assert.Contains("42 FPS", EngineHost.Labels);
		// Ten more 1/64 s frames push the older ones out, giving 64 FPS.
		EngineHost.RunFrames(10, 1 / 64f);
		Assert.Contains("64 FPS", EngineHost.Labels);
	}

	[Fact]
	public void PauseStarValuesShowTheLevelsStarPrices()
	{
		(StarValues.star1, StarValues.star2, StarValues.star3) = (10, 20, 30);
		// The labels are expected to show the static star prices after one frame.
		PauseStarValues pause = new GameObject("Pause").AddComponent<PauseStarValues>();
		TextMeshPro[] l = Enumerable.Range(1, 3).Select(i => new GameObject("Star" + i).AddComponent<TextMeshPro>()).ToArray();
		(pause.star1label, pause.star2label, pause.star3label) = (l[0], l[1], l[2]);
		EngineHost.RunFrames();
		Assert.Equal(new[] { "10", "20", "30" }, l.Select(t => t.text));
	}

	[Fact]
	public void SouvenirItemsHideUnknownOrIncompleteOnes()
	{
		// Only FIRST_KEY is completed before the items are built.
		new MyAchievement("FIRST_KEY").Complete(false);
		GameObject[] items = new[] { "FIRST_KEY", "FIRST_KEY_SPECIAL", "NO_SUCH" }.Select(n =>
		{
			SouvenierMenuItemHandler h = new GameObject(n).AddComponent<SouvenierMenuItemHandler>();
			h.souvenierName = n;
			return h.gameObject;
		}).ToArray();
		EngineHost.RunFrames();
		// The completed achievement stays active. The incomplete FIRST_KEY_SPECIAL and the unknown
		// name both hide.
		Assert.Equal(new[] { true, false, false }, items.Select(g => g.activeSelf));
	}

	/// Facebook links, Platform.GetString by the running platform, MultiKeyDictionary's two-key lookup.
	[Fact]
	public void SmallPartsDoTheirOneThing()
	{
		// Each opener adds one URL to EngineHost.OpenedURLs, in call order.
		new GameObject("Fb").AddComponent<OpenFacebookPage>().OpenURL();
		FacebookOpener.OpenFacebook();
		Assert.Equal(new[] { "https://www.facebook.com/examplestudio", "https://www.facebook.com/vallanex" }, EngineHost.OpenedURLs);
		foreach (var (p, s) in new[] { (RuntimePlatform.Android, "android"), (RuntimePlatform.WindowsEditor, "win32"),
			(RuntimePlatform.WP8Player, "wp8"), (RuntimePlatform.IPhonePlayer, "ios") })
		{
			// GetString follows the platform EngineHost reports; the Windows editor maps to
			// "win32".
			EngineHost.Platform = p;
			Assert.Equal(s, Platform.GetString());
		}
		var d = new MultiKeyDictionary<string, int, bool>();
		// The first indexer yields the inner map for "a", and setting [1] adds the pair that
		// ContainsKey looks up.
		d["a"][1] = true;
		Assert.True(d.ContainsKey("a", 1));
		// Either key not matching is enough for a miss.
		Assert.False(d.ContainsKey("a", 2) || d.ContainsKey("b", 1));
	}
}

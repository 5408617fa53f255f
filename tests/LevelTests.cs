/*
 * Drives the level gameplay: the ground grid, player runs, enemies, saws, keys, power-ups, the
 * gate and the item shop. Levels are small grids built with MakeLevel and Fill, with objects
 * attached through Part and Child. Player setup also creates the HUD whose power-up indicators
 * Shown reads. Several helpers use reflection or dynamic to reach fields declared on the concrete
 * enemy types. Tests step the engine with RunFrames or Until and read results from lives,
 * positions, particle counts, the last sound and CloudPlayerPrefs.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
	static CloudPlayerPrefs P => CloudPlayerPrefs.Ptr();
	/// <summary>
	/// Indicators are indexed by the PowerupType value, so the star, double, xray order built in
	/// MakePlayer has to match that enum.
	/// </summary>
	static bool Shown(PowerupType t) => HUDManager.shared.powerupIndicators[(int)t].activeSelf;
	static bool Achieved(string id) => AchievementManager.Ptr().GetAchievement(id).IsCompleted();
	/// <summary>
	/// dynamic reads mDirection from the concrete enemy type at run time rather than through
	/// BaseEnemy.
	/// </summary>
	static int Dir(BaseEnemy e) => ((dynamic)e).mDirection;
	/// <summary>
	/// Passes 5 as the RunUntil limit and fails the test if the condition never turns true.
	/// </summary>
	static void Until(Func<bool> done) => Assert.True(EngineHost.RunUntil(done, 5));
	static void Near(Vector3 want, Vector3 got) => Assert.True((want - got).sqrMagnitude < 1e-6f, want + " != " + got);

	static Level MakeLevel(int w, int h)
	{
		Level level = new GameObject("Level").AddComponent<Level>();
		// The grid is indexed [x, y], one unit per cell; the expected positions in these tests
		// rely on that.
		level.CreateGroundData(w, h);
		return level;
	}

	static void Fill(Level level, int x0, int x1, int y0, int y1, byte v = 1)
	{
		// Bounds are inclusive on both axes. v defaults to 1, and another value marks a special
		// cell.
		for (int x = x0; x <= x1; x++) for (int y = y0; y <= y1; y++) level.GetGroundData()[x, y] = v;
	}

	static GameObject Part(Component parent, string name, float x = 0, float y = 0)
	{
		GameObject go = new GameObject(name);
		// A null parent leaves the object at the scene root.
		go.transform.parent = parent?.transform;
		// This is set after parenting, so it is a world position even under a moved parent.
		go.transform.position = new Vector3(x, y, 0);
		return go;
	}

	/// <summary>
	/// The object is named after the component type.
	/// </summary>
	static T Child<T>(Component level, float x, float y) where T : Component => Part(level, typeof(T).Name, x, y).AddComponent<T>();

	static Player MakePlayer(Level level, float x, float y)
	{
		// Each player gets a new HUD. Its three indicators start inactive, so Shown is false until
		// something turns one on.
		HUDManager hud = Part(null, "HUD").AddComponent<HUDManager>();
		hud.powerupIndicators = new[] { Part(hud, "star"), Part(hud, "double"), Part(hud, "xray") };
		foreach (GameObject g in hud.powerupIndicators) g.SetActive(false);
		// The new player is also assigned to level.player.
		return level.player = Part(null, "Player", x, y).AddComponent<Player>();
	}

	static BaseEnemy Walker(Level level, Type type, float x, float y, bool canKill)
	{
		GameObject go = Part(level, type.Name, x, y);
		BaseEnemy e = (BaseEnemy)go.AddComponent(type);
		// Type.GetField(string) finds only public fields. Each walker type therefore needs a
		// public field named its lower-case type name plus "Animator" (snakeAnimator for Snake),
		// and a public level field.
		type.GetField(type.Name.ToLower() + "Animator").SetValue(e, Part(e, "anim").AddComponent<Animator>());
		type.GetField("level").SetValue(e, level);
		e.canKill = canKill;
		return e;
	}

	static Saw MakeSaw(Level level, SawAxis axis, float x, float y, int dir)
	{
		Saw saw = Child<Saw>(level, x, y);
		// Sprite and animator sit on the saw's own object, and the direction is written straight
		// to mDirection.
		saw.sprite = saw.gameObject.AddComponent<tk2dSprite>();
		saw.animator = saw.gameObject.AddComponent<MySpriteAnimation>();
		(saw.level, saw.axis, saw.mDirection, saw.canKill) = (level, axis, dir, false);
		return saw;
	}

	static Key MakeKey(Component parent, float x)
	{
		// Keys hover at y 1.5, half a unit above the top (y 1) of a floor in row 0.
		Key key = Child<Key>(parent, x, 1.5f);
		(key.glow, key.key) = (Part(key, "glow").transform, Part(key, "art").AddComponent<tk2dSprite>().transform);
		return key;
	}

	/// The runner stomps a snake and bounces, lands, then dies in a hazard and starts over.
	[Fact]
	public void PlayerStompsLandsAndDiesInHazard()
	{
		Level level = MakeLevel(40, 10);
		Fill(level, 0, 39, 0, 0);
		// The snake sits at x 4.6 facing left, ahead of the player, who starts at (3, 3) and runs.
		Snake snake = (Snake)Walker(level, typeof(Snake), 4.6f, 1, true);
		snake.mDirection = -1;
		level.AddHazard(new Rect(12, 1, .5f, .5f));
		Player player = MakePlayer(level, 3, 3);
		player.StartRun();
		// Die particles are counted from here, so earlier emissions don't matter.
		int deaths = ParticleManager.Die.emitted;
		Until(() => !snake.gameObject.activeSelf);
		// The stomp hides the snake and emits 20 death particles.
		Assert.Equal(deaths + 20, ParticleManager.Die.emitted);
		float y = player.transform.position.y;
		EngineHost.RunFrames(3);
		// The stomp bounce raises the player within three frames.
		Assert.True(player.transform.position.y > y);
		// Landing puts the player at y 1, the top of floor row 0, with lives still at 3.
		Until(() => player.transform.position.y == 1f);
		Assert.Equal(3, player.lives);
		// The hazard square at x 12 costs a life. The restart returns the player to (3, 3) and
		// re-enables the stomped snake.
		Until(() => player.lives == 2);
		Assert.Equal(new Vector3(3, 3, 0), player.transform.position);
		Assert.True(snake.gameObject.activeSelf);
	}

	/// Rules: ground scan depth, hazards from the next cell near an edge, a second Level removes itself.
	[Fact]
	public void GroundAndHazardLookups()
	{
		Level level = MakeLevel(40, 20);
		// A single solid cell at (5, 2), whose top is y 3.
		Fill(level, 5, 5, 2, 2);
		// From 2.3 units above the cell top, the scan finds it and returns (5.5, 3).
		Near(new(5.5f, 3, 0), level.GetGroundPosition(new(5.5f, 5.3f, 0)));
		// From 3.3 units above, the point comes back unchanged, so the scan reaches at least 2.3
		// but less than 3.3 units down.
		Near(new(5.5f, 6.3f, 0), level.GetGroundPosition(new(5.5f, 6.3f, 0)));
		// A point outside the grid is also returned unchanged.
		Near(new(-1, 3, 0), level.GetGroundPosition(new(-1, 3, 0)));
		// Hazard spanning x 19.7 to 20.2 and y 5 to 6.
		level.AddHazard(new Rect(19.7f, 5, .5f, 1));
		// Hazard spanning x 3 to 4 and y 9.6 to 10.2.
		level.AddHazard(new Rect(3, 9.6f, 1, .6f));
		Player player = MakePlayer(level, 0, 0);
		// Moves the player to the point and asks whether the level reports a hazard there.
		bool Hit(float x, float y) => level.CheckHazards(player.transform.position = new(x, y, 0));
		Assert.True(Hit(20.1f, 5) && Hit(3.5f, 10.1f));
		// y 11 is above the second hazard, and x 25 is clear of both.
		Assert.False(Hit(3.5f, 11) || Hit(25, 5));
		Level copy = MakeLevel(4, 4);
		EngineHost.RunFrames();
		// After a frame, the extra Level has been destroyed and Level.Ptr still refers to the
		// first one.
		Assert.True(copy == null && Level.Ptr == level);
	}

	/// Rules: touching an enemy or stomping a saw costs a life unless invincible.
	[Fact]
	public void EnemyContactCostsALifeUnlessInvincible()
	{
		Level level = MakeLevel(20, 10);
		Fill(level, 0, 19, 0, 0);
		Snake snake = (Snake)Walker(level, typeof(Snake), 5, 1, true);
		Saw saw = MakeSaw(level, SawAxis.TOP, 12, 1, 1);
		// The player at (5, 1.1) overlaps the snake at (5, 1).
		Player player = MakePlayer(level, 5, 1.1f);
		EngineHost.RunFrames();
		// With the false argument, the overlapping snake costs one life, taking lives from 3 to 2.
		level.CheckEnemies(false);
		Assert.Equal(2, player.lives);
		player.transform.position = saw.transform.position;
		// With the true argument on the saw, another life goes, and neither enemy is removed.
		level.CheckEnemies(true);
		Assert.Equal(1, player.lives);
		Assert.True(saw.gameObject.activeSelf && snake.gameObject.activeSelf);
		Assert.True(Logged("hit enemy"));
		// With invincibility active, the same overlap costs nothing.
		player.ActivatePowerup(PowerupType.INVINCIBILITY);
		level.CheckEnemies(false);
		Assert.Equal(1, player.lives);
	}

	/// A walker turns at a wall, a ledge and a slope, waits its turn time, Kill, and the player's death resets it.
	[Theory]
	[InlineData(typeof(Snake), true)]
	[InlineData(typeof(Scorpion), true)]
	[InlineData(typeof(Walrus), true)]
	[InlineData(typeof(Moloch), false)]
	public void WalkerTurnsWaitsDiesAndResets(Type type, bool canKill)
	{
		Level level = MakeLevel(20, 12);
		Fill(level, 0, 19, 0, 0);
		// Cell (8, 1) is the wall in front of walker 0, which starts at (6, 1); that walker must
		// stop with its right edge at x 8.
		Fill(level, 8, 8, 1, 1);
		// Row 4 from x 0 to 10 is walker 1's platform. It ends at x 11, the ledge.
		Fill(level, 0, 10, 4, 4);
		Fill(level, 0, 19, 8, 8);
		// Row 8 is walker 2's floor. Cell (9, 8) carries the value 100, which stops that walker at
		// x 9.
		Fill(level, 9, 9, 8, 8, 100);
		BaseEnemy[] w = { Walker(level, type, 6, 1, canKill), Walker(level, type, 9, 5, canKill), Walker(level, type, 7, 9, canKill) };
		// Expected xMax at each turn, matching the three cases above.
		int[] edge = { 8, 11, 9 };
		Player player = MakePlayer(level, 15, 1);
		// turnTime in seconds times 60 gives the wait in frames at the default frame step.
		int wait = (int)(((dynamic)w[0]).turnTime * 60);
		EngineHost.RunFrames(wait - 3);
		// Three frames before the wait ends, every walker is still at its start.
		Assert.All(w, e => Assert.Equal(e.originalPosition, e.transform.position));
		Until(() => w.All(e => Dir(e) < 0));
		// Each walker turns with its right edge 0 to 0.05 past its expected edge.
		for (int i = 0; i < 3; i++) Assert.InRange(w[i].GetRect().xMax, edge[i], edge[i] + .05f);
		float[] x = w.Select(e => e.transform.position.x).ToArray();
		// After turning, they stand still for almost the same wait again.
		EngineHost.RunFrames(wait - 3);
		Assert.Equal(x, w.Select(e => e.transform.position.x));
		EngineHost.RunFrames(6);
		// Six frames later, each has moved left.
		for (int i = 0; i < 3; i++) Assert.True(w[i].transform.position.x < x[i]);
		int deaths = ParticleManager.Die.emitted;
		w[0].Kill();
		// Kill removes the walker and bursts 20 particles only when canKill is true. The Moloch
		// case keeps its object and emits none.
		Assert.Equal(canKill, !w[0].gameObject.activeSelf);
		Assert.Equal(deaths + (canKill ? 20 : 0), ParticleManager.Die.emitted);
		// The player's death resets every walker: active, back at its original position, facing
		// right and IDLE.
		player.Die(true);
		Assert.All(w, e => Assert.True(e.gameObject.activeSelf && e.transform.position == e.originalPosition && Dir(e) == 1 && e.mState == EnemyState.IDLE));
	}

	/// Saws on floor, ceiling and walls snap, run their way, turn at the end or a block; Reset.
	[Fact]
	public void SawsRunOnFloorCeilingAndWalls()
	{
		Level level = MakeLevel(20, 12);
		// Floor at x 0–9 on row 0, ceiling at x 3–9 on row 10, and walls in columns 12 and 17 over
		// rows 2–8. A block at (16, 3) sits beside the right wall.
		Fill(level, 0, 9, 0, 0);
		Fill(level, 3, 9, 10, 10);
		Fill(level, 12, 12, 2, 8);
		Fill(level, 17, 17, 2, 8);
		Fill(level, 16, 16, 3, 3);
		Saw[] s = { MakeSaw(level, SawAxis.TOP, 5, 1, 1), MakeSaw(level, SawAxis.BOTTOM, 5, 9, -1),
			MakeSaw(level, SawAxis.RIGHT, 14, 5, 1), MakeSaw(level, SawAxis.LEFT, 15, 5, -1) };
		// Starting directions, matching the mDirection passed to MakeSaw.
		int[] dirs = { 1, -1, 1, -1 };
		Vector3[] turned = new Vector3[4];
		for (int f = 0; f < 300; f++)
		{
			EngineHost.RunFrames();
			// Records the first position at which each saw's direction has flipped; a zero vector
			// means it hasn't flipped yet.
			for (int i = 0; i < 4; i++) if (turned[i] == Vector3.zero && s[i].mDirection != dirs[i]) turned[i] = s[i].transform.position;
		}
		// Expected snapped starts: the floor saw to y 0.8, the ceiling saw to y 10.05, and the
		// wall saws to x 12.7 and 17.3.
		Vector3[] snap = { new(5, .8f, 0), new(5, 10.05f, 0), new(12.7f, 5, 0), new(17.3f, 5, 0) };
		for (int i = 0; i < 4; i++) Near(snap[i], s[i].originalPosition);
		// Each saw turns with its centre about 0.74 short of the obstacle: floor end 10 gives
		// 9.26, ceiling start 3 gives 3.74, wall top 9 gives 8.26, and block top 4 gives 4.74.
		Assert.InRange(turned[0].x, 9.25f, 9.27f);
		Assert.InRange(turned[1].x, 3.73f, 3.75f);
		Assert.InRange(turned[2].y, 8.25f, 8.27f);
		Assert.InRange(turned[3].y, 4.73f, 4.75f);
		// SendMessage reaches a Reset method of any access level.
		foreach (Saw saw in s) saw.gameObject.SendMessage("Reset");
		Assert.All(s, (saw, i) => Assert.True(saw.transform.position == saw.originalPosition && saw.mDirection == dirs[i]));
	}

	/// Key and power-up taken, the key gone after its life, the gate drops the power-up as a fading PowerupRemove.
	[Fact]
	public void KeyPowerupAndGate()
	{
		// Clears the static flag so the assertion below sees this collection set it.
		Key.SessionCollected = false;
		Level level = MakeLevel(40, 10);
		Fill(level, 0, 39, 0, 0);
		Key key = MakeKey(level, 6);
		Powerup pow = Child<Powerup>(level, 9, 1.5f);
		(pow.glow, pow.powup) = (Part(pow, "glow").transform, Part(pow, "art").transform);
		pow.type = PowerupType.DOUBLEJUMP;
		// The gate stands at x 13, after the key at 6 and the power-up at 9.
		Child<Gate>(level, 13, 1);
		Player player = MakePlayer(level, 3, 1);
		player.StartRun();
		int sparks = ParticleManager.Sparkle.emitted;
		Until(() => key.mCollected);
		float collected = Time.time;
		// Collecting the key emits 24 sparkles and plays "key".
		Assert.Equal((sparks + 24, "key"), (ParticleManager.Sparkle.emitted, SoundManager.Ptr().lastSound));
		// A normal level completes FIRST_KEY but not FIRST_KEY_SPECIAL.
		Assert.True(Key.SessionCollected && Achieved("FIRST_KEY") && !Achieved("FIRST_KEY_SPECIAL"));
		Until(() => pow.mCollected);
		Assert.True(Shown(PowerupType.DOUBLEJUMP));
		Until(() => !key.gameObject.activeSelf);
		// The collected key disappears 1.2 to 1.25 s after pickup.
		Assert.InRange(Time.time - collected, 1.2f, 1.25f);
		Assert.False(pow.gameObject.activeSelf);
		// By then the power-up object is gone and "icecream3" is the last sound played.
		Assert.Equal("icecream3", SoundManager.Ptr().lastSound);
		GameObject rem = null;
		// The assignment inside the condition keeps the found object once Find succeeds.
		Until(() => rem = GameObject.Find("PowerupRemove(Clone)"));
		Assert.Equal("doublejump", rem.GetComponent<tk2dSprite>().spriteName);
		// Passing the gate has turned the indicator off and spawned the remove effect, showing the
		// power-up's sprite.
		Assert.False(Shown(PowerupType.DOUBLEJUMP));
		Vector3 p0 = rem.transform.position;
		EngineHost.RunFrames(30);
		Vector3 p1 = rem.transform.position;
		// After 30 frames the effect is about half transparent.
		Assert.InRange(rem.GetComponent<tk2dSprite>().color.a, .4f, .6f);
		EngineHost.RunFrames(20);
		Vector3 p2 = rem.transform.position;
		// It moves left, with the average per-frame leftward step shrinking, and x does not
		// increase over the second span.
		Assert.True(p1.x < p0.x && (p1.x - p0.x) / 30 < (p2.x - p1.x) / 20 && (p2.x - p1.x) <= 0);
		// Its average per-frame vertical step is smaller over the second span than over the first.
		Assert.True((p2.y - p1.y) / 20 < (p1.y - p0.y) / 30);
		EngineHost.RunFrames(15);
		// It is destroyed within 65 frames of being found.
		Assert.True(rem == null);
	}

	/// A key and a power-up under a moved parent bob around where they were placed.
	[Fact]
	public void CollectablesBobWherePlaced()
	{
		// The parent is moved to (50, 20). Part places children at world positions, so the key
		// ends up at world x 56.
		Transform row = Part(null, "Row", 50, 20).transform;
		Key key = MakeKey(row, 56);
		Powerup pow = Child<Powerup>(row, 59, 1.5f);
		(pow.glow, pow.powup) = (Part(pow, "glow").transform, Part(pow, "art").transform);
		EngineHost.RunFrames(10);
		// Bobbing leaves x fixed at the placed world value.
		Assert.True(key.transform.position.x == 56 && pow.transform.position.x == 59);
		// y stays within 0.2 of the placed 1.5.
		Assert.InRange(key.transform.position.y, 1.3f, 1.7f);
		Assert.InRange(pow.transform.position.y, 1.3f, 1.7f);
	}

	/// Rules: FIRST_KEY_SPECIAL only above level 700; a key already taken shows faded.
	[Fact]
	public void SpecialLevelKeyAndTakenKey()
	{
		// Level 700 is not above 700, so only FIRST_KEY is earned.
		LevelManager.currentLevel = 700;
		// Marks a key as taken under this preference name. Only the key built while currentLevel
		// is 701 shows faded.
		P.SetInt("level_701_key", 1);
		Key key = MakeKey(null, 0);
		key.Collect(null);
		Assert.True(Achieved("FIRST_KEY") && !Achieved("FIRST_KEY_SPECIAL"));
		// Not faded; this is read before any frame runs.
		Assert.Equal(1f, key.key.GetComponent<tk2dSprite>().color.a);
		LevelManager.currentLevel = 701;
		Key special = MakeKey(null, 0);
		EngineHost.RunFrames();
		// After a frame, the taken key shows at half alpha.
		Assert.Equal(.5f, special.key.GetComponent<tk2dSprite>().color.a);
		special.Collect(null);
		// Collecting at level 701 earns FIRST_KEY_SPECIAL.
		Assert.True(Achieved("FIRST_KEY_SPECIAL"));
	}

	/// LevelPowerups' messages: extra life, double jump, invincibility, x-ray foreground.
	[Fact]
	public void LevelPowerupsMessages()
	{
		Level level = MakeLevel(10, 10);
		Fill(level, 0, 9, 0, 0);
		Part(null, "VM").AddComponent<VisibilityManager>().level = level;
		Player player = MakePlayer(level, 2, 1);
		LevelPowerups lp = Part(null, "LP").AddComponent<LevelPowerups>();
		lp.foreground = Part(null, "foreground").AddComponent<MeshRenderer>();
		// Zero speed keeps the player in place, so only vertical motion is measured.
		player.speed = 0;
		player.StartRun();
		EngineHost.RunFrames(2);
		// Messages are sent by method name. SetForegroundAlpha uses RequireReceiver, so a missing
		// receiver is reported as an error.
		foreach (string m in new[] { "GiveExtraLife", "GiveDoubleJump", "GiveInvincibility" }) lp.gameObject.SendMessage(m);
		lp.gameObject.SendMessage("SetForegroundAlpha", .4f, SendMessageOptions.RequireReceiver);
		// The extra life lifts both maximum and current lives from 3 to 4.
		Assert.Equal((4, 4), (player.maxLives, player.lives));
		Assert.True(Shown(PowerupType.DOUBLEJUMP) && Shown(PowerupType.INVINCIBILITY) && Shown(PowerupType.XRAY));
		Assert.Equal(.4f, lp.foreground.material.color.a);
		// With invincibility active, Die(false) leaves lives at 4.
		player.Die(false);
		Assert.Equal(4, player.lives);
		float top = 0;
		// top is updated in the loop's increment, after each frame has run.
		for (int f = 0; f < 80; f++, top = Math.Max(top, player.transform.position.y))
		{
			// The mouse is down on frames 0 and 10 only: a jump, then a mid-air jump. The apex
			// must pass y 4.
			EngineHost.SetMouse(Vector3.zero, f == 0 || f == 10);
			EngineHost.RunFrames();
		}
		Assert.True(top > 4, "apex " + top);
		// None of the messages logged an exception.
		Assert.False(Logged("Exception"));
	}

	static ItemShop MakeShop(out Player player)
	{
		Level level = MakeLevel(20, 4);
		Fill(level, 0, 19, 0, 0);
		player = MakePlayer(level, 2, 1);
		// The camera follows the player during shop tests.
		MakeCamera().gameObject.AddComponent<CameraFollow>().player = player;
		GameObject go = Part(null, "ItemShop");
		// Popup sits on the same object as the ItemShop.
		go.AddComponent<Popup>();
		ItemShop shop = go.AddComponent<ItemShop>();
		(shop.leftHUD, shop.rightHUD, shop.everyPlay, shop.info) = (Part(null, "L"), Part(null, "R"), Part(shop, "E"), Part(shop, "Info"));
		// The info panel and each item's markers start hidden, so the assertions see the shop
		// switch them.
		shop.info.SetActive(false);
		shop.infoText = shop.info.AddComponent<TextMeshPro>();
		shop.infoSprite = shop.info.AddComponent<tk2dSprite>();
		shop.everyPlayToggle = go.AddComponent<ToggleSlider>();
		// The toggle starts on; closing the shop later saves EVERYPLAY_ENABLED as 1.
		shop.everyPlayToggle.active = true;
		// Three items, each with a tk2dSlicedSprite and its own sprite, marker, button, info and
		// price children.
		foreach (string id in new[] { "GODMODE", "DOUBLEJUMP", "XRAY" })
		{
			GameObject i = Part(shop, id);
			i.AddComponent<tk2dSlicedSprite>();
			GameItem item = i.AddComponent<GameItem>();
			(item.ID, item.sprite, item.notAvailable, item.button, item.infoButton, item.purchased) =
				(id, Part(item, "sprite"), Part(item, "na"), Part(item, "button"), Part(item, "info"), Part(item, "bought"));
			item.priceLabel = Part(item, "price").AddComponent<TextMeshPro>();
			item.notAvailable.SetActive(false);
			item.purchased.SetActive(false);
			shop.items.Add(i);
		}
		return shop;
	}

	/// <summary>
	/// Finds an item by object name, which Part set to the item id.
	/// </summary>
	static GameItem Item(ItemShop shop, string id) => shop.items.Single(i => i.name == id).GetComponent<GameItem>();

	/// Level 4 greys XRAY, sells DOUBLEJUMP at the shared price, shows info; Escape backs out, then closes and restarts the run.
	[Fact]
	public void ItemShopBuysShowsInfoAndCloses()
	{
		LevelManager.currentLevel = 4;
		Everyplay.TestSupported = true;
		ItemShop shop = MakeShop(out Player player);
		GameItem dj = Item(shop, "DOUBLEJUMP"), xray = Item(shop, "XRAY");
		EngineHost.RunFrames();
		// The first frame hides both side HUDs and the everyPlay object.
		Assert.False(shop.leftHUD.activeSelf || shop.rightHUD.activeSelf || shop.everyPlay.activeSelf);
		Assert.Equal("30", dj.priceLabel.text);
		// At level 4, XRAY is unavailable: its marker shows, both buttons hide, and the item is
		// drawn at half alpha.
		Assert.True(xray.notAvailable.activeSelf && !xray.button.activeSelf && !xray.infoButton.activeSelf);
		Assert.Equal(.5f, xray.GetComponent<tk2dSlicedSprite>().color.a);
		dj.OnTryPurchase();
		// GetInt's default of 500 stands in for no saved icecreams, and 500 - 30 = 470.
		Assert.Equal(470, P.GetInt("icecreams", 500));
		Assert.True(Shown(PowerupType.DOUBLEJUMP) && dj.purchased.activeSelf && !dj.button.activeSelf);
		// The purchase is reported as an event carrying the item id and price.
		Assert.Contains("Design:InGameShop:DOUBLEJUMP:30", GA.Events);
		shop.ShowInfo2();
		Assert.Equal(("Double jump: jump again in mid-air.", "doublejump"), (shop.infoText.text, shop.infoSprite.spriteName));
		// Showing info hides the items.
		Assert.True(shop.info.activeSelf && !dj.gameObject.activeSelf);
		// The first Escape only closes the info panel and brings the items back; the shop stays
		// open.
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.RunFrames();
		Assert.True(!shop.info.activeSelf && dj.gameObject.activeSelf && shop);
		EngineHost.PressKey(KeyCode.Escape);
		EngineHost.RunFrames(30);
		// The second Escape destroys the shop. shop == null uses Unity's destroyed-object check,
		// while its fields still reach the HUD objects, which are active again.
		Assert.True(shop == null && shop.leftHUD.activeSelf && shop.rightHUD.activeSelf);
		Assert.Equal(1, P.GetInt("EVERYPLAY_ENABLED", 0));
		// The run has restarted: the player has moved from x 2 to beyond 3.
		Assert.True(player.transform.position.x > 3);
	}

	/// Rules: full game costs 1; too few opens the shop popup, which blocks buying and Escape closes first; XRAY.
	[Fact]
	public void GameItemShortfallOpenPopupAndXray()
	{
		LevelManager.currentLevel = 9;
		// Owning UNLOCK_ALL brings the item price down to 1.
		P.SetInt("UNLOCK_ALL", 1);
		P.SetInt("icecreams", 0);
		ItemShop shop = MakeShop(out Player player);
		// The foreground mesh has three vertices, whose colours XRAY sets.
		Mesh mesh = new Mesh { vertices = new Vector3[3] };
		Part(null, "foreground").AddComponent<MeshFilter>().mesh = mesh;
		GameItem xray = Item(shop, "XRAY");
		EngineHost.RunFrames();
		Assert.Equal("1", xray.priceLabel.text);
		xray.OnTryPurchase();
		// With no icecreams, buying opens the purchase popup instead.
		Assert.True(PurchasePopup.IsOpen());
		P.SetInt("icecreams", 5);
		// While that popup is open, buying is blocked even with enough icecreams.
		xray.OnTryPurchase();
		Assert.Equal(5, P.GetInt("icecreams", 0));
		EngineHost.PressKey(KeyCode.Escape);
		// Escape closes the popup first. The shop stays open, with its side HUD still hidden.
		EngineHost.RunFrames(30);
		Assert.True(!PurchasePopup.IsOpen() && shop && !shop.leftHUD.activeSelf);
		xray.OnTryPurchase();
		// Now the purchase goes through: 5 - 1 = 4.
		Assert.Equal(4, P.GetInt("icecreams", 0));
		Assert.True(Shown(PowerupType.XRAY) && xray.purchased.activeSelf);
		// X-ray sets the alpha of every foreground vertex colour to 0.4.
		Assert.All(mesh.colors, c => Assert.Equal(.4f, c.a));
	}
}

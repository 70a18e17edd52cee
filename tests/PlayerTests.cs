/*
 * These xUnit tests drive a simulated host through player, weapon, HUD, damage and NPC behaviour.
 * Each test builds a level with PlayerLevel.Load or Host.Load, feeds input through Input.Press,
 * Input.SetAxis or SendMessage, and advances time with Host.Frame or Host.Run. It then asserts on
 * components, GUI text and static counters such as GameStatus and LevelStatus. The assertions
 * compare absolute values, so each test relies on the state its own load produces. xUnit builds a
 * new instance per test, so Dispose checks Host.errors after every test.
 */
using UnityEngine;
using Xunit;

public class PlayerTests : System.IDisposable {
	// A script that threw, or an error the engine logged, fails the test.
	public void Dispose() { Assert.Empty(Host.errors); }

	/// <summary>
	/// Both trailing DamageInfo flags are false in every hit these tests send.
	/// </summary>
	static DamageInfo Hit(float damage, Vector3 direction) { return new DamageInfo(damage, direction, false, false); }

	/// <summary>
	/// Holds the named inputs for exactly one 0.02 s frame and then releases everything with an
	/// empty Press. Without the release, later frames would still see the keys held.
	/// </summary>
	static void Press(params string[] names) {
		Input.Press(names);
		Host.Frame(0.02f);
		Input.Press();
	}

	[Fact]
	public void WeaponByKey() {
		var l = PlayerLevel.Load();
		// Key "2" selects weapon 3, and key "`" selects weapon 0.
		Press("2");
		Assert.Equal(3, l.player.currentWeapon);
		Assert.True(l.guns[3].gameObject.activeSelf);
		Assert.False(l.guns[1].gameObject.activeSelf);
		Assert.Same(l.player.weapons[3].weaponTexture, l.gui.weaponGUI.texture);
		Assert.Same(l.player.weapons[3].crosshairTexture, l.gui.crosshairGUI.texture);
		Assert.Contains(PlayerLevel.change, l.player.audio.oneShots);
		Press("`");
		Assert.Equal(0, l.player.currentWeapon);
		Assert.True(l.guns[0].gameObject.activeSelf);
		Assert.False(l.guns[3].gameObject.activeSelf);
	}

	[Fact]
	public void WeaponScroll() {
		var l = PlayerLevel.Load();
		Screen.lockCursor = true;
		Input.SetAxis("Mouse ScrollWheel", -1);
		Host.Run(0.04f); // the cursor passes 2, the pair of the current 1
		Input.SetAxis("Mouse ScrollWheel", 0);
		Assert.Equal(3, l.player.currentWeapon);
		Assert.True(l.guns[3].gameObject.activeSelf);
		// Going back from 3 lands on 1, not 2, because 2 is reached only as 1's pair.
		l.player.BroadcastMessage("PreviousWeapon");
		Host.Frame(0.02f);
		Assert.Equal(1, l.player.currentWeapon);
		Assert.True(l.guns[1].gameObject.activeSelf);
	}

	[Fact]
	public void SwitchPair() {
		var l = PlayerLevel.Load();
		// SwitchWeapon toggles between the pair 1 and 2.
		Press("SwitchWeapon");
		Assert.Equal(2, l.player.currentWeapon);
		Assert.True(l.guns[2].gameObject.activeSelf);
		Assert.False(l.guns[1].gameObject.activeSelf);
		Press("SwitchWeapon");
		Assert.Equal(1, l.player.currentWeapon);
		Assert.True(l.guns[1].gameObject.activeSelf);
	}

	[Fact]
	public void FireAndReload() {
		var l = PlayerLevel.Load();
		UniversalGun gun = l.guns[1];
		Press("Fire1");
		// A single one-frame Fire1 fires one round, 30 to 29, and takes the enemy from 100 to 90.
		Assert.Equal(29, gun.bulletsLeft);
		Assert.Equal(90, l.enemy.hitPoints);
		Assert.Equal("29", l.gui.bulletsLeftGUI.text);
		Assert.Equal("5", l.gui.clipsGUI.text);
		Assert.Equal("1", l.gui.burstModeGUI.text);
		// The count is set directly, so the HUD shows "*" only after the next frame.
		gun.bulletsLeft = 0;
		Host.Frame(0.02f);
		Assert.Equal("*", l.gui.bulletsLeftGUI.text);
		Press("Reload");
		// Waits reloadTime plus a 0.1 s margin; the magazine refills to 30 and clips drop from 5
		// to 4.
		Host.Run(gun.reloadTime + 0.1f);
		Assert.Equal(30, gun.bulletsLeft);
		Assert.Equal("4", l.gui.clipsGUI.text);
	}

	[Fact]
	public void Scope() {
		var l = PlayerLevel.Load();
		Press("2");
		Press("Fire2");
		Assert.True(l.guns[3].inScope);
		Assert.False(l.guns[3].renderer.enabled);
		Assert.True(l.laser.enabled);
		Assert.True(l.gui.scopeGUI.enabled);
		Assert.Equal(new Rect(-150, -100, 1620, 1080), l.gui.scopeGUI.pixelInset);
		Press("Fire2");
		Assert.False(l.guns[3].inScope);
		Assert.True(l.guns[3].renderer.enabled);
		Assert.False(l.gui.scopeGUI.enabled);
	}

	[Fact]
	public void PlayerDamage() {
		var l = PlayerLevel.Load();
		// Hits of 30 and 5 take health from 100 to 65, yet only one pain clip, painBig, is
		// recorded for the two.
		l.player.SendMessage("ApplyDamage", Hit(30, Vector3.forward));
		l.player.SendMessage("ApplyDamage", Hit(5, Vector3.forward));
		Assert.Equal(65, l.health.hitPoints);
		Assert.Equal(new[] { PlayerLevel.painBig }, l.player.audio.oneShots);
		Host.Frame(0.02f);
		// The bar's xMax follows hitPoints. HudWithTheDefaultWeapons gives a 200-pixel inset and
		// 70 health yields 140, which fits 200 × 65 / 100 = 130 here.
		Assert.Equal(130, l.gui.healthGUI.pixelInset.xMax, 0);
		// A 45 hit leaves 20 health; within 0.3 s the listener is muted and the damage effect
		// plays. Both revert once health is back at 100.
		l.player.SendMessage("ApplyDamage", Hit(45, Vector3.zero));
		Host.Run(0.3f);
		Assert.Equal(0, AudioListener.volume);
		Assert.True(l.health.damageFXau.isPlaying);
		l.health.hitPoints = 100;
		Host.Run(40, 0.1f);
		Assert.Equal(1, AudioListener.volume);
		Assert.False(l.health.damageFXau.isPlaying);
	}

	[Fact]
	public void HudWithTheDefaultWeapons() {
		Player p = null;
		// Builds the world through Host.Load with only the crosshair and health textures assigned.
		// The HUD update must then run with the other GUI fields unset and leave Host.errors
		// empty.
		Host.Load(() => {
			p = AiLevel.World(Vector3.up);
			p.playerGUI.crosshairGUI = new GameObject("Crosshair").AddComponent<GUITexture>();
			p.playerGUI.healthGUI = new GameObject("Health").AddComponent<GUITexture>();
			p.playerGUI.healthGUI.pixelInset = new Rect(0, 0, 200, 20);
		});
		p.SendMessage("ApplyDamage", Hit(30, Vector3.zero));
		Host.Frame(0.02f);
		Assert.Equal(140, p.playerGUI.healthGUI.pixelInset.xMax, 0);
	}

	[Fact]
	public void Regeneration() {
		var l = PlayerLevel.Load();
		l.health.hitPoints = 50;
		Host.Run(1);
		// One second regenerates about 2 points, 50 to 52 at one-decimal precision; 30 more
		// seconds stop exactly at 100.
		Assert.Equal(52, l.health.hitPoints, 1);
		Host.Run(30);
		Assert.Equal(100, l.health.hitPoints);
	}

	[Fact]
	public void Underwater() {
		var l = PlayerLevel.Load();
		// Raising the water to 10 submerges the player. One second costs about 5 oxygen and shows
		// the gauge at half alpha.
		l.water.waterLevel = 10;
		Host.Run(1);
		Assert.Equal(95, l.health.oxigenAmount, 0);
		Assert.True(l.gui.oxigenGUI.enabled);
		Assert.Equal(0.5f, l.gui.oxigenGUI.color.a);
		// From 0.05, oxygen clamps at 0 and health starts to drop, about 5 per second, with a
		// gasp. Surfacing for 3 s refills oxygen to 100, plays breath exactly once and hides the
		// gauge.
		l.health.oxigenAmount = 0.05f;
		Host.Run(1);
		Assert.Equal(0, l.health.oxigenAmount);
		Assert.Equal(95, l.health.hitPoints, 0);
		Assert.Contains(PlayerLevel.gasp, l.player.audio.oneShots);
		l.water.waterLevel = -10;
		Host.Run(3);
		Assert.Equal(100, l.health.oxigenAmount);
		Assert.Single(l.player.audio.oneShots, PlayerLevel.breath);
		Assert.False(l.gui.oxigenGUI.enabled);
	}

	[Fact]
	public void DeathAndRespawn() {
		var l = PlayerLevel.Load();
		Player p = l.player;
		p.transform.position = new Vector3(0, 1, -3);
		// A 200 hit kills within the call itself: lives 5 to 4, one death counted, HUD hidden,
		// body camera on and the player moved to the start. Slow motion at 0.25 begins on the next
		// frame.
		p.SendMessage("ApplyDamage", Hit(200, Vector3.zero));
		Assert.Equal(4, l.health.lives);
		Assert.Equal(1, GameStatus.playerDeaths);
		Assert.Equal("You are dead", l.gui.infoTextGUI.text);
		Assert.True(PlayerLevel.Find<Camera>("Body").enabled);
		Assert.False(l.fpsCamera.gameObject.activeInHierarchy);
		Assert.False(l.gui.healthGUI.enabled);
		Assert.Equal(l.start.transform.position, p.transform.position);
		Host.Frame(0.02f);
		Assert.Equal(0.25f, Time.timeScale);
		// After 4.1 s the player is back at 100 health with camera, HUD and time scale restored,
		// and the start point plays its sound.
		Host.Run(4.1f);
		Assert.False(p.isDead);
		Assert.Equal(100, l.health.hitPoints);
		Assert.True(l.fpsCamera.enabled && l.fpsCamera.gameObject.activeInHierarchy);
		Assert.True(l.gui.healthGUI.enabled);
		Assert.True(l.start.audio.isPlaying);
		Assert.Equal(1, Time.timeScale);
		// Dying on the last life ends in the game-over text instead of a respawn.
		l.health.lives = 1;
		p.Die();
		Host.Run(4.1f);
		Assert.True(l.gameOver.enabled);
		Assert.Equal("Game Over", l.gameOver.text);
	}

	[Fact]
	public void Checkpoint() {
		var l = PlayerLevel.Load();
		// The start is the current respawn after load; 0.3 s of walking right reaches the
		// checkpoint, which then takes over.
		Assert.Same(l.start, Respawn.currentRespawn);
		Input.SetAxis("Horizontal", 1);
		Host.Run(0.3f);
		Assert.Same(l.checkpoint, Respawn.currentRespawn);
	}

	[Fact]
	public void DropWeapon() {
		var l = PlayerLevel.Load();
		// Dropping weapon 3 throws a pickup from the camera position with a forward speed between
		// 2.4 and 3.75. The player falls back to weapon 1.
		l.player.Drop(3, true);
		var pickup = PlayerLevel.Find<Rigidbody>("Pickup(Clone)");
		Assert.Equal(l.fpsCamera.transform.position, pickup.transform.position);
		Assert.InRange(pickup.velocity.z, 0.8f * 3, 1.25f * 3);
		Assert.False(l.player.weapons[3].hasWeapon);
		Assert.False(l.guns[3].gameObject.activeSelf);
		Assert.Equal(1, l.player.currentWeapon);
		l.player.Drop(1, true); // the pair 1/2 is the only droppable weapon left
		Assert.True(l.player.weapons[1].hasWeapon);
	}

	[Fact]
	public void ItemsScoreLevelEnd() {
		var l = PlayerLevel.Load();
		// Item and kill totals reach the HUD on the next frame, while LevelCompleted writes its
		// summary at once.
		l.player.SendMessage("FoundItem", 2);
		l.enemy.SendMessage("ApplyDamage", Hit(200, Vector3.zero));
		Host.Frame(0.02f);
		Assert.Equal("2*5", l.gui.itemsGUI.text);
		Assert.Equal("Score: 100", l.gui.scoreGUI.text);
		Assert.Equal("+100", l.gui.infoTextGUI.text);
		Assert.Equal("Enemies: 1*1", l.gui.enemiesGUI.text);
		Assert.Equal("Bosses: 0*1", l.gui.bossesGUI.text);
		Assert.Equal("5", l.gui.livesGUI.text);
		l.player.SendMessage("LevelCompleted");
		Assert.StartsWith("Level completed\nScore: 100\nEnemies: 1*1", l.gui.infoTextGUI.text);
	}

	[Fact]
	public void PushBodies() {
		var l = PlayerLevel.Load();
		Input.SetAxis("Horizontal", -1);
		Host.Run(0.24f); // the first frame against the crate, 2 units left
		// The crate takes the player's walking speed of 10 to one decimal, with no vertical push.
		Assert.Equal(-10, l.crate.velocity.x, 1); // the walking speed
		Assert.Equal(0, l.crate.velocity.y);
	}

	[Fact]
	public void InfoActionPath() {
		var l = PlayerLevel.Load();
		GUIText info = l.gui.infoTextGUI;
		// The info text shows at full alpha and has faded to 0 within 4.1 s.
		l.player.InfoText("Hello");
		Assert.Equal("Hello", info.text);
		Assert.Equal(1, info.color.a);
		Host.Run(4.1f);
		Assert.Equal(0, info.color.a);
		l.player.SendMessage("Action");
		Assert.True(l.player.action);
		Host.Frame(0.02f);
		Assert.False(l.player.action);
		// Action is true only until the next frame, and a second Action before that frame clears
		// it again.
		l.player.SendMessage("Action");
		l.player.SendMessage("Action");
		Assert.False(l.player.action);
		var path = new[] { Vector3.one };
		l.player.SendMessage("Path", path);
		// Path keeps the very array it was sent.
		Assert.Same(path, l.player.path);
	}

	[Fact]
	public void NpcDamageAndDeath() {
		var l = PlayerLevel.Load();
		CharacterDamage e = l.enemy;
		e.SendMessage("ApplyDamage", Hit(10, Vector3.forward));
		Assert.Equal(90, e.hitPoints);
		Assert.Equal(new[] { PlayerLevel.painLittle }, e.audio.oneShots);
		// The first child is moved before the killing hit, and the spawned corpse's first child
		// takes that same position.
		e.transform.GetChild(0).position = new Vector3(0, 3, 5);
		e.SendMessage("ApplyDamage", Hit(90, Vector3.forward));
		Assert.Equal(1, GameStatus.enemiesKilled);
		Assert.Equal(1, LevelStatus.enemyAliveCount);
		Assert.Equal(100, GameStatus.levelScore);
		Host.Run(0.04f);
		// The destroyed component compares equal to null through Unity's overloaded equality.
		Assert.True(e == null);
		Assert.Equal(new Vector3(0, 3, 5), PlayerLevel.Find<Transform>("EnemyCorpse(Clone)").GetChild(0).position);
	}

	[Fact]
	public void NpcRespawn() {
		var l = PlayerLevel.Load();
		CharacterDamage e = l.enemy;
		// With respawn set, a kill costs a life and hides and moves the NPC to the start instead
		// of destroying it.
		e.respawn = true;
		e.SendMessage("ApplyDamage", Hit(200, Vector3.zero));
		Assert.Equal(4, e.lives);
		Assert.False(e.transform.GetChild(0).gameObject.activeSelf);
		Assert.Equal(l.start.transform.position, e.transform.position);
		Host.Run(1.5f); // the player still stands on the checkpoint
		Assert.True(e.isDead);
		// Once the player leaves the checkpoint, the NPC revives within 0.04 s at full health.
		l.player.transform.position = new Vector3(0, 1, -3);
		Host.Run(0.04f);
		Assert.False(e.isDead);
		Assert.Equal(100, e.hitPoints);
		Assert.True(e.transform.GetChild(0).gameObject.activeSelf);
		Assert.True(l.start.audio.isPlaying);
	}

	// Rules the tests above rest on.

	[Theory]
	[InlineData(100, 21, true)] // a hit over 20% of the maximum
	[InlineData(30, 15, true)]  // leaves under 20%
	[InlineData(100, 20, false)]
	public void Damage_HeavyRule(float hitPoints, float damage, bool heavy) {
		// Player and enemy get the same health and hit, so one pain rule must hold for both.
		// Exactly 20 of 100 counts as light.
		var l = PlayerLevel.Load();
		l.health.hitPoints = l.enemy.hitPoints = hitPoints;
		l.player.SendMessage("ApplyDamage", Hit(damage, Vector3.zero));
		l.enemy.SendMessage("ApplyDamage", Hit(damage, Vector3.zero));
		AudioClip pain = heavy ? PlayerLevel.painBig : PlayerLevel.painLittle;
		Assert.Equal(new[] { pain }, l.player.audio.oneShots);
		Assert.Equal(new[] { pain }, l.enemy.audio.oneShots);
	}

	[Fact]
	public void Scroll_StopsAtEnds() {
		var l = PlayerLevel.Load();
		l.player.BroadcastMessage("PreviousWeapon"); // slot 0 is carried, but scrolling never reaches it
		Host.Frame(0.02f);
		Assert.Equal(1, l.player.currentWeapon);
		for (int i = 0; i < 3; i++) { // 2 is 1's pair, 3 is the last: no wrap
			l.player.BroadcastMessage("NextWeapon");
			Host.Frame(0.02f);
		}
		Assert.Equal(3, l.player.currentWeapon);
	}

	[Fact]
	public void Gun_RateEmptyMagazineAndReloadRules() {
		var l = PlayerLevel.Load();
		UniversalGun gun = l.guns[1];
		gun.bulletsLeft = 0;
		Press("Fire1"); // an empty magazine reloads
		Host.Run(gun.reloadTime + 0.1f);
		Assert.Equal(30, gun.bulletsLeft);
		Press("Reload"); // a full magazine does not
		Host.Run(gun.reloadTime + 0.1f);
		Assert.Equal(4, gun.clips);
		// Holding Fire1 for 0.5 s fires five or six rounds at the 0.1 s rate, and the range allows
		// for the frame boundary.
		Input.Press("Fire1");
		Host.Run(0.5f);
		Input.Press();
		Assert.InRange(gun.bulletsLeft, 24, 25); // one round each 0.1 s
		gun.bulletsLeft = 0;
		gun.clips = 0;
		Press("Reload"); // nor do no clips
		Host.Run(gun.reloadTime + 0.1f);
		Assert.Equal(0, gun.bulletsLeft);
	}

	[Fact]
	public void Kills_CountedByKind() {
		var l = PlayerLevel.Load();
		// A boss kill counts in bossesKilled but not in enemiesKilled.
		l.boss.SendMessage("ApplyDamage", Hit(200, Vector3.zero));
		Assert.Equal(0, GameStatus.enemiesKilled);
		Assert.Equal(1, GameStatus.bossesKilled);
		Assert.Equal(1, LevelStatus.enemyAliveCount);
		Assert.Equal(0, LevelStatus.friendAliveCount);
	}
}

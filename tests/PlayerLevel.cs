/*
 * Builds a shared first-person scene for player tests. Load hands the instance method Build to
 * Host.Load and then runs the frames its summary names, and the public fields keep handles to the
 * pieces tests act on or check. Build sets up the level objects first, then the player, then the
 * weapons table that the slots fill, and then the HUD and the characters. Corpses for the player
 * and the characters are prefabs made by Prefab and registered through Host.Prefab.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// A small level: a first-person player at (0,1,0) facing +z on the ground, its HUD, weapons 0..3
/// in three slots (child 0: weapon 0, child 1: the pair 1/2, child 2: scoped weapon 3), an enemy
/// 5 ahead, a boss aside, a crate 3 to the left, checkpoints under the player and 4 to its right.
/// </summary>
public class PlayerLevel {
	/// <summary>
	/// The clips are static, so every level built in a run shares the same instances, each 0.5 s
	/// long, and tests can compare against them by reference.
	/// </summary>
	public static readonly AudioClip painLittle = Clip("painLittle"), painBig = Clip("painBig"), gasp = Clip("gasp"),
		breath = Clip("breath"), change = Clip("change");
	public Player player;
	public PlayerHealth health;
	public PlayerGUI gui;
	public UniversalGun[] guns = new UniversalGun[4];
	public Renderer laser;
	public CharacterDamage enemy, boss;
	public Respawn start, checkpoint;
	public UnderwaterEffects water;
	public GUIText gameOver;
	public Rigidbody crate;
	public Camera fpsCamera;

	/// <summary>Loads the level and runs 0.2 s, past the silent first selection.</summary>
	public static PlayerLevel Load() {
		var l = new PlayerLevel();
		Host.Load(l.Build);
		Host.Run(0.2f);
		return l;
	}

	public static T Find<T>(string name) where T : Component {
		// Returns the first component of type T whose object has that name, or null when there is
		// none.
		return Object.FindObjectsOfType(typeof(T)).Cast<T>().FirstOrDefault(c => c.name == name);
	}

	static AudioClip Clip(string name) { return new AudioClip { name = name, length = 0.5f }; }

	static T Add<T>(string name, Transform parent, Vector3 position) where T : Component {
		var go = new GameObject(name);
		go.transform.position = position;
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Makes an object carrying the given component types plus a child camera named Body, registers
	/// it with Host.Prefab, and returns its transform for deadReplacement fields.
	/// </summary>
	static Transform Prefab(string name, params System.Type[] types) {
		var go = new GameObject(name);
		foreach (System.Type t in types) go.AddComponent(t);
		Add<Camera>("Body", go.transform, Vector3.zero);
		return Host.Prefab(go).transform;
	}

	void Build() {
		GameObject level = Add<GameStatus>("Level", null, Vector3.zero).gameObject;
		level.AddComponent<LevelStatus>().itemsOnLevel = 5;
		level.AddComponent<SlowMo>();
		water = level.AddComponent<UnderwaterEffects>();
		// Water at -10 keeps the whole level above the surface until a test raises it.
		water.waterLevel = -10;
		Add<BoxCollider>("Ground", null, Vector3.down * 0.5f).size = new Vector3(100, 1, 100);
		crate = Add<Rigidbody>("Crate", null, new Vector3(-3, 0.5f, 0));
		crate.gameObject.AddComponent<BoxCollider>();
		start = Checkpoint(Vector3.up);
		checkpoint = Checkpoint(new Vector3(4, 1, 0));
		// A trigger of size 2 around the checkpoint at (4,1,0) spans x from 3 to 5, so the player
		// at x=0 is outside it until moved.
		var trigger = checkpoint.gameObject.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		trigger.size = Vector3.one * 2;

		player = Add<Player>("Player", null, Vector3.up);
		GameObject p = player.gameObject;
		p.AddComponent<FPSInputController>();
		p.AddComponent<FirstPersonPushBodies>();
		p.AddComponent<FPSAnimation>();
		p.AddComponent<AudioSource>();
		fpsCamera = Add<Camera>("Camera", p.transform, Vector3.up * 1.8f);
		fpsCamera.gameObject.AddComponent<FPSCamera>();
		player.weaponChangeSound = change;
		health = player.playerHealth;
		health.painLittle = painLittle;
		health.painBig = painBig;
		health.gaspLittle = health.gaspBig = gasp;
		health.breathSound = breath;
		health.damageFX = health.explosionFX = Clip("fx");
		health.deadReplacement = Prefab("PlayerCorpse", typeof(TimedObjectDestructor));
		health.deadTime = 1;

		Transform weapons = Add<PlayerWeapons>("Weapons", p.transform, Vector3.up).transform;
		Rigidbody pickup = Prefab("Pickup", typeof(Rigidbody), typeof(BoxCollider)).GetComponent<Rigidbody>();
		// The table is filled before the slots are built, because Slot writes each gun into its
		// entry; weapon 0 has no droppable pickup, and weapons 1 to 3 share one pickup prefab.
		player.weapons = new Weapons[4];
		for (int i = 0; i < 4; i++)
			player.weapons[i] = new Weapons { weaponTexture = new Texture2D(8, 8), crosshairTexture = new Texture2D(8, 8),
				droppableWeapon = i > 0 ? pickup : null, dropPosition = fpsCamera.transform };
		// Slot runs from primary to secondary inclusive, so (0,0), (1,2) and (3,3) make three
		// slots holding guns 0, 1 and 2, and 3.
		Slot(weapons, 0, 0);
		Slot(weapons, 1, 2);
		Slot(weapons, 3, 3);
		guns[3].scopeTexture = new Texture2D(8, 8);
		// The laserSight renderer is a child of gun 3, placed 1 above it.
		laser = Add<Renderer>("laserSight", guns[3].transform, Vector3.up);

		gui = player.playerGUI;
		gui.healthGUI = Add<GUITexture>("Health", null, Vector3.zero);
		gui.healthGUI.pixelInset = new Rect(0, 0, 200, 20);
		gui.healthGUI.gameObject.AddComponent<HideGuiWhenPaused>();
		gui.oxigenGUI = Add<GUITexture>("Oxygen", null, Vector3.zero);
		gui.oxigenGUI.pixelInset = new Rect(0, 0, 100, 10);
		gui.oxigenGUI.gameObject.AddComponent<FadeGUITexture>();
		gui.scopeGUI = Add<GUITexture>("Scope", null, Vector3.zero);
		gui.scopeGUI.texture = new Texture2D(300, 200);
		gui.crosshairGUI = Add<GUITexture>("Crosshair", null, Vector3.zero);
		gui.weaponGUI = Add<GUITexture>("Weapon", null, Vector3.zero);
		gui.livesGUI = Add<GUIText>("Lives", null, Vector3.zero);
		gui.burstModeGUI = Add<GUIText>("Burst", null, Vector3.zero);
		gui.bulletsLeftGUI = Add<GUIText>("Bullets", null, Vector3.zero);
		gui.clipsGUI = Add<GUIText>("Clips", null, Vector3.zero);
		gui.itemsGUI = Add<GUIText>("Items", null, Vector3.zero);
		gui.enemiesGUI = Add<GUIText>("Enemies", null, Vector3.zero);
		gui.bossesGUI = Add<GUIText>("Bosses", null, Vector3.zero);
		gui.scoreGUI = Add<GUIText>("Score", null, Vector3.zero);
		gui.infoTextGUI = Add<GUIText>("Info", null, Vector3.zero);
		gui.infoTextGUI.gameObject.AddComponent<TimedFadeText>();
		gameOver = Add<GUIText>("GameOver", null, Vector3.zero);
		// The game-over text starts disabled.
		gameOver.enabled = false;
		gameOver.gameObject.AddComponent<GameOverWindow>();

		enemy = Character("Enemy", new Vector3(0, 1, 5));
		boss = Character("Boss", new Vector3(-10, 1, 0));
		// Character tags both characters Enemy; these flags then make this one a boss rather than
		// an enemy.
		boss.isEnemy = false;
		boss.isBoss = true;
	}

	void Slot(Transform weapons, int primary, int secondary) {
		var slot = Add<SwitchWeapons>("Slot" + primary, weapons, weapons.position);
		slot.primaryIndex = primary;
		slot.secondaryIndex = secondary;
		for (int i = primary; i <= secondary; i += 1) {
			guns[i] = Add<UniversalGun>("Gun" + i, slot.transform, slot.transform.position);
			guns[i].gameObject.AddComponent<Renderer>();
			player.weapons[i].weapon = guns[i];
		}
		slot.primaryWeapon = guns[primary].gameObject;
		// A single-gun slot leaves secondaryWeapon unset.
		if (secondary != primary) slot.secondaryWeapon = guns[secondary].gameObject;
	}

	Respawn Checkpoint(Vector3 position) {
		var r = Add<Respawn>("Respawn", null, position);
		var a = r.gameObject.AddComponent<AudioSource>();
		a.clip = Clip("effect");
		// With playOnAwake off, the checkpoint's clip plays only when started explicitly.
		a.playOnAwake = false;
		return r;
	}

	CharacterDamage Character(string name, Vector3 position) {
		var c = Add<CharacterDamage>(name, null, position);
		c.gameObject.AddComponent<CharacterController>();
		c.gameObject.AddComponent<AudioSource>();
		// Setting the tag through the component sets it on its game object.
		c.tag = "Enemy";
		new GameObject("Body").transform.parent = c.transform;
		c.regenerateHealth = false;
		c.painLittle = painLittle;
		c.painBig = painBig;
		c.score = 100;
		c.showScoreInfo = true;
		c.respawnTime = 1;
		c.deadReplacement = Prefab(name + "Corpse");
		return c;
	}
}

// The start: builds one small level in code on the engine stand-in and plays it. Each line of
// standard input is a frame: the keys and buttons that go down in it and Axis=value for the axes
// held, separated by commas; a line may end in "for SECONDS" to play its input that long. After
// each line the HUD texts and bars that changed are printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Frame length in seconds given to Host: the single frame of a plain line, and the step of a
    /// line that ends in "for".
    /// </summary>
    const float Step = 0.02f;
    /// <summary>
    /// Build sets this and gameOver, and Print reads both, so Print can only run once Build has
    /// filled them.
    /// </summary>
    static Player player;
    static GUIText gameOver;

    static void Main()
    {
        Host.Load(Build);
        Screen.lockCursor = true;
        // Holds the last printed value for each HUD key across lines, so Print reports only
        // changes. It starts empty, so the first Print lists every key.
        var shown = new Dictionary<string, string>();
        // Holds the axis names from the previous line. They are zeroed before each new line, so an
        // axis stays held only on the line that names it.
        var axes = new List<string>();
        // Runs one frame before any input, so the first printout is the HUD as the level starts.
        Host.Frame(Step);
        Print(shown);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Zero keeps the line to a single frame.
            float seconds = 0;
            // The leading space lets a line that starts with "for" match too. For "W,Vertical=1
            // for 1.5", at is 13, so Substring(17) is "1.5" and Substring(0, 12) is
            // "W,Vertical=1". For "for 2", at is 0 and no input is left. The last " for " wins,
            // and a non-number after it makes float.Parse throw.
            int at = (" " + line).LastIndexOf(" for ", StringComparison.Ordinal);
            if (at >= 0)
            {
                seconds = float.Parse(line.Substring(at + 4), CultureInfo.InvariantCulture);
                line = line.Substring(0, Math.Max(at - 1, 0));
            }
            var down = new List<string>();
            foreach (string name in axes) Input.SetAxis(name, 0);
            axes.Clear();
            // Empty items are dropped, so an empty line still runs one frame with nothing pressed.
            foreach (string part in line.Split(','))
            {
                string item = part.Trim();
                int eq = item.IndexOf('=');
                if (eq < 0)
                {
                    if (item.Length > 0) down.Add(item);
                    continue;
                }
                // The name is trimmed, so "Vertical = 1" sets Vertical to 1. Values parse with the
                // invariant culture, so the decimal mark is a dot.
                axes.Add(item.Substring(0, eq).Trim());
                Input.SetAxis(axes[axes.Count - 1], float.Parse(item.Substring(eq + 1), CultureInfo.InvariantCulture));
            }
            Input.Press(down.ToArray());
            if (seconds > 0) Host.Run(seconds, Step);
            else Host.Frame(Step);
            Print(shown);
        }
    }

    static void Print(Dictionary<string, string> shown)
    {
        PlayerGUI gui = player.playerGUI;
        // Bars report their pixelInset width to whole numbers, which Bar starts at 200. Oxygen
        // reads "hidden" once FadeGUITexture has disabled it. Info reads empty once TimedFadeText
        // has faded its alpha to 0, though its text stays set.
        var now = new Dictionary<string, string>
        {
            { "health", gui.healthGUI.pixelInset.width.ToString("F0") },
            { "oxygen", gui.oxigenGUI.enabled ? gui.oxigenGUI.pixelInset.width.ToString("F0") : "hidden" },
            { "weapon", gui.weaponGUI.texture.name },
            { "crosshair", gui.crosshairGUI.enabled ? "on" : "off" },
            { "scope", gui.scopeGUI.enabled ? "on" : "off" },
            { "bullets", gui.bulletsLeftGUI.text },
            { "clips", gui.clipsGUI.text },
            { "burst", gui.burstModeGUI.text },
            { "lives", gui.livesGUI.text },
            { "items", gui.itemsGUI.text },
            { "enemies", gui.enemiesGUI.text },
            { "bosses", gui.bossesGUI.text },
            { "score", gui.scoreGUI.text },
            { "info", gui.infoTextGUI.enabled && gui.infoTextGUI.color.a > 0 ? gui.infoTextGUI.text : "" },
            { "window", gameOver.enabled ? gameOver.text : "" },
        };
        var changed = new List<string>();
        foreach (var item in now)
        {
            string old;
            // A missing key counts as changed, so each key shows the first time and then only when
            // its value differs.
            if (shown.TryGetValue(item.Key, out old) && old == item.Value) continue;
            shown[item.Key] = item.Value;
            // Newlines become " / " so that each printout stays on one line: "Level
            // completed\nScore: 100" prints as "Level completed / Score: 100".
            changed.Add(item.Key + ": " + item.Value.Replace("\n", " / "));
        }
        Console.WriteLine(changed.Count == 0 ? "-" : string.Join(", ", changed));
    }

    static void Build()
    {
        // Ground, with a pit of water to the right (x 20 to 40) whose floor is at -3.
        Box("Ground", new Vector3(-40, -0.5f, 0), new Vector3(120, 1, 200));
        Box("Pit", new Vector3(30, -3.5f, 0), new Vector3(20, 1, 200));
        // Level -1 lies between the ground top at 0 and the pit floor at -3, so only the pit holds
        // water. The player's camera sits 1.7 above the feet, so on the pit floor it is at -1.3,
        // under water.
        new GameObject("Water").AddComponent<UnderwaterEffects>().waterLevel = -1;

        var level = new GameObject("Level");
        level.AddComponent<GameStatus>();
        // LevelStatus.Awake copies this into GameStatus.itemsOnLevel.
        level.AddComponent<LevelStatus>().itemsOnLevel = 3;
        level.AddComponent<SlowMo>();
        var window = new GameObject("Game Over");
        gameOver = window.AddComponent<GUIText>();
        // Disabled, so Print's "window" stays empty until GameOverWindow.GameOver sets the text
        // and enables it.
        gameOver.enabled = false;
        window.AddComponent<GameOverWindow>();

        // Each trigger spans 4 by 2 by 2 around its spot. Start covers x -2 to 2 and z -6 to -4,
        // which holds the player's spot (0, 0, -5). The second covers z 14 to 16, and entering it
        // makes it Respawn.currentRespawn.
        Checkpoint("Start", new Vector3(0, 0, -5));
        Checkpoint("Checkpoint", new Vector3(0, 0, 15));
        // All three waypoints share the default group. So AutoWayPoint.FindClosest from the enemy
        // at (0, 0, 60) gives (0, 0, 70): squared distance 100, against 125 for each of the other
        // two.
        foreach (Vector3 p in new[] { new Vector3(-10, 0, 55), new Vector3(10, 0, 55), new Vector3(0, 0, 70) })
            Child(null, "Waypoint", p).AddComponent<AutoWayPoint>().pauseTime = 2;

        player = BuildPlayer(new Vector3(0, 0, -5));

        GameObject enemy = Npc("Enemy", "Enemy", new Vector3(0, 0, 60));
        Gunner(enemy);
        // Head is the child that Npc places 1.6 above the feet.
        enemy.AddComponent<EnemyAI>().lookFrom = enemy.transform.Find("Head");
        enemy.GetComponent<CharacterDamage>().score = 100;

        GameObject friend = Npc("Friend", "Friend", new Vector3(-2, 0, -5));
        // With isEnemy false, LevelStatus.Awake leaves this character out of
        // GameStatus.enemiesOnLevel.
        friend.GetComponent<CharacterDamage>().isEnemy = false;
        Gunner(friend);
        FriendlyAI friendly = friend.AddComponent<FriendlyAI>();
        friendly.lookFrom = friend.transform.Find("Head");
        friendly.offsetFromPlayer = new Vector3(2, 0, -1);

        GameObject dog = Npc("Dog", "Enemy", new Vector3(-20, 0, 30));
        dog.transform.Find("Head").gameObject.tag = "Enemy";
        // Unlike the other two, the dog gets no Gunner, so it has no AIWeapons and no gun.
        AnimalAI animal = dog.AddComponent<AnimalAI>();
        animal.lookFrom = dog.transform.Find("Head");
        animal.barkSound = new[] { Sound("bark", 0.5f) };
    }

    static Player BuildPlayer(Vector3 position)
    {
        GameObject go = Character("Player", "Player", position);
        // CharacterMotor moves at inputMoveDirection times this, and FPSInputController caps that
        // direction at length 1. So Vertical=1 walks 6 units a second, and Horizontal=1,Vertical=1
        // also walks 6, not about 8.5.
        go.GetComponent<CharacterMotor>().movement.maxForwardSpeed = 6;
        go.AddComponent<FPSInputController>();
        go.AddComponent<FirstPersonPushBodies>();
        GameObject head = Child(go, "Camera", new Vector3(0, 1.7f, 0));
        head.AddComponent<Camera>();
        head.AddComponent<FPSCamera>();
        // Weapons sits under the camera, so the guns turn with the view.
        GameObject weapons = Child(head, "Weapons", Vector3.zero);
        weapons.AddComponent<PlayerWeapons>();
        Player p = go.AddComponent<Player>();
        // FPSAnimation's Awake looks up the FPSCamera child, so it is added after that child
        // exists.
        go.AddComponent<FPSAnimation>();

        // Slot 0 holds a pistol; slot 1 a rifle (primary) and a scoped rifle (secondary); slot 2 a
        // shotgun.
        p.weapons = new[] { new Weapons(), new Weapons(), new Weapons(), new Weapons() };
        // Index i is the same index into p.weapons that Slot receives as primaryIndex or
        // secondaryIndex.
        string[] names = { "pistol", "rifle", "sniper", "shotgun" };
        var guns = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            // Each gun is made with no parent, and Slot then moves it under its slot.
            guns[i] = Child(null, names[i], Vector3.zero);
            p.weapons[i].weapon = guns[i].AddComponent<UniversalGun>();
            p.weapons[i].weaponTexture = Texture(names[i]);
            p.weapons[i].crosshairTexture = Texture("crosshair");
        }
        // By index: the pistol does 20 damage, the sniper 60, the shotgun bursts 6 and the rifle
        // 3. Only the sniper gets a scope texture.
        p.weapons[0].weapon.damage = 20;
        p.weapons[2].weapon.damage = 60;
        p.weapons[3].weapon.burstMode = 6;
        p.weapons[1].weapon.burstMode = 3;
        p.weapons[2].weapon.scopeTexture = Texture("scope");
        // A slot with one gun passes a null secondary and repeats the primary index.
        Slot(weapons, "Slot 0", guns[0], 0, null, 0);
        Slot(weapons, "Slot 1", guns[1], 1, guns[2], 2);
        Slot(weapons, "Slot 2", guns[3], 3, null, 3);

        GameObject corpse = Host.Prefab(Child(null, "Dead player", Vector3.zero));
        corpse.AddComponent<TimedObjectDestructor>();
        Child(corpse, "Camera", new Vector3(0, 0.5f, 0)).AddComponent<Camera>();
        p.playerHealth.deadReplacement = corpse.transform;
        p.playerHealth.lives = 3;

        PlayerGUI gui = p.playerGUI;
        GameObject hud = new GameObject("HUD");
        // Text adds HideGuiWhenPaused, so a pause hides each of these texts.
        gui.enemiesGUI = Text(hud, "Enemies");
        gui.bossesGUI = Text(hud, "Bosses");
        gui.itemsGUI = Text(hud, "Items");
        gui.scoreGUI = Text(hud, "Score");
        gui.livesGUI = Text(hud, "Lives");
        gui.burstModeGUI = Text(hud, "Burst");
        gui.bulletsLeftGUI = Text(hud, "Bullets");
        gui.clipsGUI = Text(hud, "Clips");
        // No HideGuiWhenPaused: at death the info text shows "You are dead" while the rest is hidden.
        gui.infoTextGUI = Child(hud, "Info", Vector3.zero).AddComponent<GUIText>();
        gui.infoTextGUI.gameObject.AddComponent<TimedFadeText>();
        // All bars but the scope start with no texture. Print reads weaponGUI.texture.name, so a
        // weapon texture must be set on it before the first Print.
        gui.healthGUI = Bar(hud, "Health", null);
        gui.oxigenGUI = Bar(hud, "Oxygen", null);
        // When FadeGUITexture brings alpha to 0 it disables the bar, which Print shows as
        // "hidden".
        gui.oxigenGUI.gameObject.AddComponent<FadeGUITexture>();
        gui.weaponGUI = Bar(hud, "Weapon", null);
        gui.crosshairGUI = Bar(hud, "Crosshair", null);
        gui.scopeGUI = Bar(hud, "Scope", Texture("scope"));
        return p;
    }

    static void Slot(GameObject weapons, string name, GameObject primary, int primaryIndex, GameObject secondary, int secondaryIndex)
    {
        GameObject slot = Child(weapons, name, Vector3.zero);
        SwitchWeapons s = slot.AddComponent<SwitchWeapons>();
        s.primaryWeapon = primary;
        s.primaryIndex = primaryIndex;
        s.secondaryWeapon = secondary;
        s.secondaryIndex = secondaryIndex;
        primary.transform.parent = slot.transform;
        // Both guns of a slot sit at one spot: 0.2 right, 0.2 down and 0.5 ahead of the slot.
        primary.transform.localPosition = new Vector3(0.2f, -0.2f, 0.5f);
        // Slots 0 and 2 stop here.
        if (secondary == null) return;
        secondary.transform.parent = slot.transform;
        secondary.transform.localPosition = new Vector3(0.2f, -0.2f, 0.5f);
    }

    /// <summary>A character on the ground: controller, motor and sound.</summary>
    static GameObject Character(string name, string tag, Vector3 position)
    {
        GameObject go = Child(null, name, position);
        go.tag = tag;
        go.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
        go.AddComponent<CharacterMotor>();
        go.AddComponent<AudioSource>();
        return go;
    }

    /// <summary>An NPC: a character with animation, damage and a head to look from.</summary>
    static GameObject Npc(string name, string tag, Vector3 position)
    {
        GameObject go = Character(name, tag, position);
        go.AddComponent<LegAnimator>();
        Animation anim = go.AddComponent<Animation>();
        // Named "locomotion" to match the default AIAnims.locomotionAnim.
        anim.AddClip(Clip("locomotion", 1), "locomotion");
        go.AddComponent<CharacterDamage>();
        Child(go, "Head", new Vector3(0, 1.6f, 0));
        return go;
    }

    /// <summary>A soldier's animation and gun.</summary>
    static void Gunner(GameObject go)
    {
        AIAnimation anim = go.AddComponent<AIAnimation>();
        // One AIAnims entry, for weapon index 0, which is the single gun given to AIWeapons below.
        anim.aiAnims = new[] { new AIAnims { aimingAnim = Clip("aim", 1), shootAnim = Clip("fire", 0.2f), reloadAnim = Clip("reload", 2) } };
        GameObject gun = Child(go, "Gun", new Vector3(0.3f, 1.4f, 0.4f));
        UniversalGun universal = gun.AddComponent<UniversalGun>();
        universal.damage = 5;
        gun.AddComponent<AimWeapons>();
        // AIWeapons.weaponIndex starts at 0, so its Start selects this gun and keeps it active.
        go.AddComponent<AIWeapons>().universalWeapons = new[] { universal };
    }

    static void Checkpoint(string name, Vector3 position)
    {
        GameObject go = Child(null, name, position);
        BoxCollider trigger = go.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(4, 2, 2);
        trigger.center = new Vector3(0, 1, 0);
        go.AddComponent<AudioSource>().clip = Sound("checkpoint", 1);
        // With play on awake off, the sound plays only through Respawn.FireEffect.
        go.GetComponent<AudioSource>().playOnAwake = false;
        go.AddComponent<Respawn>();
    }

    static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        GameObject go = Child(null, name, position);
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name);
        // The parent is set before localPosition, so the position is relative to the parent. With
        // no parent, the local position is the world position.
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.localPosition = localPosition;
        return go;
    }

    static GUIText Text(GameObject hud, string name)
    {
        GameObject go = Child(hud, name, Vector3.zero);
        go.AddComponent<HideGuiWhenPaused>();
        return go.AddComponent<GUIText>();
    }

    static GUITexture Bar(GameObject hud, string name, Texture texture)
    {
        GameObject go = Child(hud, name, Vector3.zero);
        go.AddComponent<HideGuiWhenPaused>();
        GUITexture bar = go.AddComponent<GUITexture>();
        bar.texture = texture;
        // A 200 by 20 rectangle at offset (10, 10). Print reports its width for each bar.
        bar.pixelInset = new Rect(10, 10, 200, 20);
        return bar;
    }

    /// <summary>
    /// Print shows this name for the weapon, such as "rifle".
    /// </summary>
    static Texture Texture(string name) { return new Texture2D(64, 64) { name = name }; }
    static AnimationClip Clip(string name, float length) { return new AnimationClip { name = name, length = length }; }
    static AudioClip Sound(string name, float length) { return new AudioClip { name = name, length = length }; }
}

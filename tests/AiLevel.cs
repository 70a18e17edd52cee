using UnityEngine;

/// <summary>Builds the AI tests' levels: ground, level status, a player, AIs and waypoints.</summary>
static class AiLevel
{
    public static AnimationClip Clip(string name) { return new AnimationClip { name = name, length = 1 }; }
    public static AudioClip Sound(string name, float length = 0.1f) { return new AudioClip { name = name, length = length }; }

    /// <summary>Runs frames of step for that long; true when seen held in any of them. Scripts must log no error.</summary>
    public static bool Go(float seconds, System.Func<bool> seen = null, float step = 0.02f)
    {
        bool any = false;
        for (float t = 0; t < seconds; t += step)
        {
            Host.Frame(step);
            any |= seen != null && seen();
        }
        Xunit.Assert.Empty(Host.errors);
        return any;
    }

    public static GameObject Child(GameObject parent, string name, Vector3 local, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.parent = parent.transform;
        go.transform.localPosition = local;
        return go;
    }

    public static GameObject Box(Vector3 center, Vector3 size)
    {
        var go = new GameObject("Box");
        go.transform.position = center;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>Ground with its top at groundY, the level's status and a player standing at player.</summary>
    public static Player World(Vector3 player, float groundY = 0)
    {
        Box(new Vector3(0, groundY - 0.5f, 0), new Vector3(400, 1, 400)).layer = 8;
        var level = new GameObject("Level");
        level.AddComponent<LevelStatus>();
        level.AddComponent<GameStatus>();
        var p = new GameObject("Player");
        p.transform.position = player;
        p.AddComponent<CharacterController>();
        p.AddComponent<AudioSource>();
        Player pl = p.AddComponent<Player>();
        pl.playerHealth.regenerateHealth = false;
        p.AddComponent<FPSAnimation>();
        Child(p, "Camera", Vector3.up * 0.7f).AddComponent<FPSCamera>();
        return pl;
    }

    public static AutoWayPoint Waypoint(Vector3 pos, float pauseTime = 0.5f)
    {
        var go = new GameObject("Waypoint");
        go.transform.position = pos;
        AutoWayPoint w = go.AddComponent<AutoWayPoint>();
        w.pauseTime = pauseTime;
        return w;
    }

    /// <summary>
    /// A character with feet at pos, its brain T (EnemyAI, FriendlyAI or AnimalAI) seeing from
    /// a lookFrom child tagged as the root. Humans get AIAnimation and AIWeapons with one gun
    /// (UniversalGun and AimWeapons); unarmed, AIAnimation has no weapon and there is no AIWeapons.
    /// </summary>
    public static T Ai<T>(Vector3 pos, string tag = "Enemy", bool armed = true) where T : MonoBehaviour
    {
        var go = new GameObject(typeof(T).Name) { tag = tag };
        go.transform.position = pos;
        go.AddComponent<CharacterController>().center = Vector3.up;
        go.AddComponent<CharacterMotor>();
        go.AddComponent<AudioSource>();
        Animation a = go.AddComponent<Animation>();
        foreach (string n in new[] { "locomotion", "idle", "jump", "bite", "stand", "walk", "run" }) a.AddClip(Clip(n), n);
        go.AddComponent<LegAnimator>();
        go.AddComponent<CharacterDamage>();
        GameObject look = Child(go, "LookFrom", Vector3.up * 1.7f, tag);
        if (typeof(T) != typeof(AnimalAI))
        {
            AIAnimation an = go.AddComponent<AIAnimation>();
            an.aiAnims[0] = new AIAnims { aimingAnim = Clip("aim"), shootAnim = Clip("shoot"), reloadAnim = Clip("reload") };
            GameObject gun = Child(go, "Gun", new Vector3(0.2f, 1.4f, 0.3f));
            UniversalGun u = gun.AddComponent<UniversalGun>();
            u.damage = 1;
            gun.AddComponent<AimWeapons>();
            an.hasWeapon = armed;
            if (armed) go.AddComponent<AIWeapons>().universalWeapons = new[] { u };
        }
        T brain = go.AddComponent<T>();
        typeof(T).GetField("lookFrom").SetValue(brain, look.transform);
        return brain;
    }
}

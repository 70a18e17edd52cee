/*
 * xUnit tests that build small scenes with AiLevel's helpers inside Host.Load, then advance
 * simulated time with Go and assert on positions, the speeds set on character motors, playing
 * animations and heard sounds. The components a test needs are captured in locals that are
 * assigned inside the Load callback and read after it returns. Go steps 0.02 s frames by default
 * and fails the test when any script logged an error. It returns true when its predicate held in
 * at least one frame, so a test can wait for a state without knowing the exact frame it appears
 * in. The static helpers read a z position, the motor speed, footprint copies and heard clips.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static AiLevel;

public class AiTests
{
    static float Z(Component c) { return c.transform.position.z; }
    /// <summary>
    /// Reads the forward speed limit the AI has set on its motor, not a measured velocity, so a
    /// check sees the chosen speed in the same frame it is set.
    /// </summary>
    static float Speed(Component c) { return c.GetComponent<CharacterMotor>().movement.maxForwardSpeed; }
    /// <summary>
    /// Collects every copy of the prefab named Print, whose instances carry the (Clone) suffix. It
    /// returns their x positions rounded to two places, so a value such as 0.2000001 compares equal
    /// to 0.2 in array asserts; the order is the one FindObjectsOfType gives.
    /// </summary>
    static float[] Prints()
    {
        return UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>()
            .Where(t => t.name == "Print(Clone)").Select(t => (float)Math.Round(t.position.x, 2)).ToArray();
    }

    /// <summary>
    /// Reuses the object's AIWeapons when it has one, else adds one, then gives it two fresh guns
    /// on children Gun0 and Gun1 and selects index; called with different indices so the surviving
    /// choice can be told apart.
    /// </summary>
    static AIWeapons Guns(GameObject go, int index)
    {
        AIWeapons w = go.GetComponent<AIWeapons>() ?? go.AddComponent<AIWeapons>();
        w.universalWeapons = new[] { Child(go, "Gun0", Vector3.up).AddComponent<UniversalGun>(), Child(go, "Gun1", Vector3.up).AddComponent<UniversalGun>() };
        w.weaponIndex = index;
        return w;
    }

    /// <summary>
    /// True when the clip was played as a one-shot or is the source's current clip; &amp;&amp;
    /// binds tighter than ||, so the null check guards only the clip branch.
    /// </summary>
    static bool Heard(Component c, string name) { return c.audio.oneShots.Exists(s => s.name == name) || c.audio.clip != null && c.audio.clip.name == name; }

    [Fact]
    public void EnemyPatrol()
    {
        EnemyAI e = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            Waypoint(new Vector3(0, 0.5f, 0));
            Waypoint(new Vector3(10, 0.5f, 0), 3);
            // On the first waypoint, facing away from the second: it lies exactly behind along x.
            e = Ai<EnemyAI>(Vector3.zero);
            e.transform.LookAt(Vector3.left);
            AIAnimation an = e.GetComponent<AIAnimation>();
            // Besides a null entry, the list holds one usable clip; the check below expects it to
            // play under the name idleAnimation0 within 9 s.
            an.aiIdle.idleAnimations = new[] { Clip("idle"), null };
            an.aiIdle.idleTimeThreshold = 1;
        });
        float maxX = 0;
        // maxX records the furthest x reached; a value from 8 to 10 means the enemy walked to the
        // second waypoint at x=10 without passing it.
        Assert.True(Go(9, () => { maxX = Math.Max(maxX, e.transform.position.x); return e.animation.IsPlaying("idleAnimation0"); }));
        Assert.InRange(maxX, 8, 10);
        // The next 6 s cover that waypoint's 3 s pause, and within them it must head back below
        // x=3, toward the first waypoint.
        Assert.True(Go(6, () => e.transform.position.x < 3));
    }

    [Fact]
    public void EnemyAttack()
    {
        EnemyAI e = null; Player p = null;
        Host.Load(() =>
        {
            p = World(new Vector3(0, 1, 20));
            e = Ai<EnemyAI>(Vector3.zero);
            e.detectionSound = new[] { Sound("spotted") };
            e.gameObject.AddComponent<HeadLookController>();
            Child(e.gameObject, "Offscreen", Vector3.up).AddComponent<AimOffscreen>();
        });
        // Disabled, it neither patrols nor attacks; enabled again, it starts over.
        e.enabled = false;
        Assert.False(Go(1.5f, () => e.animation.IsPlaying("aiming0")));
        e.enabled = true;
        Assert.True(Go(1.5f, () => e.animation.IsPlaying("aiming0")));
        // Once it is aiming, the player's transform is the target handed to the gun's aim, the
        // offscreen aimer and the head look controller.
        Transform gun = e.GetComponentInChildren<AimWeapons>().transform;
        Assert.Equal(p.transform, gun.GetComponent<AimWeapons>().customTargetSettings.customTarget);
        Assert.Equal(p.transform, e.GetComponentInChildren<AimOffscreen>().target);
        Assert.Equal(p.transform, e.GetComponent<HeadLookController>().targetTransform);
        Assert.Equal("spotted", e.audio.clip.name);
        Go(8);
        // World turned the player's regeneration off, so hit points below 95 show that the enemy's
        // fire hurt the player during the 8 s.
        Assert.True(p.playerHealth.hitPoints < 95);
        // With the player at z=20, a range of 14 to 15.5 means the enemy closed in and stopped 4.5
        // to 6 units short.
        Assert.InRange(Z(e), 14, 15.5f);
        // The gun ends up aimed within 1 degree of the player's position.
        Assert.True(Vector3.Angle(gun.forward, p.transform.position - gun.position) < 1);
    }

    [Fact]
    public void BacksOffInsideTwoUnits()
    {
        EnemyAI e = null; Player p = null;
        Host.Load(() => { p = World(new Vector3(0, 1, 1.5f)); e = Ai<EnemyAI>(Vector3.zero); });
        Go(0.5f);
        // The two started 1.5 apart; within 0.5 s the enemy has stepped away until the gap is 2 to
        // 2.2.
        Assert.InRange(Vector3.Distance(p.transform.position, e.transform.position), 2, 2.2f);
    }

    [Fact]
    public void EnemySearch()
    {
        EnemyAI e = null; GameObject wall = null;
        Host.Load(() =>
        {
            World(new Vector3(6, 1, 20));
            e = Ai<EnemyAI>(Vector3.zero);
            e.searchTimeMin = e.searchTimeMax = 3;
            // The wall at z=17 spans x from -6 to 6, so once it is enabled it cuts the line from
            // an enemy near x=0 to the player at (6, 20).
            wall = Box(new Vector3(0, 1, 17), new Vector3(12, 4, 0.5f));
            wall.SetActive(false);
        });
        float maxZ = 0, maxX = 0;
        // The wall is switched on from inside the predicate in the first frame the enemy passes
        // z=5, after it has begun walking toward the player. The predicate always returns false
        // and serves only to track maxima.
        Go(9, () => { if (Z(e) > 5) wall.SetActive(true); maxZ = Math.Max(maxZ, Z(e)); maxX = Math.Max(maxX, e.transform.position.x); return false; });
        // The enemy advanced past z=13 although the wall went up when it was near z=5.
        Assert.True(maxZ > 13);
        // Searching at a slant into the wall, it slid along it toward the player's x.
        Assert.True(maxX > 5.3f);
        // After the 3 s search it moves at speed 2 and has come back more than 3 units from its
        // furthest z.
        Assert.Equal(2, Speed(e));
        Assert.True(Z(e) < maxZ - 3);
    }

    [Fact]
    public void EnemyFlee()
    {
        EnemyAI e = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 15));
            // The player is at z=15, one waypoint lies between them at z=3 and another behind at
            // z=-10; fleeProbability 1 makes fleeing the expected outcome.
            Waypoint(new Vector3(0, 0.5f, 3));
            Waypoint(new Vector3(0, 0.5f, -10));
            e = Ai<EnemyAI>(Vector3.zero);
            e.fleeProbability = 1;
            e.minFleeTime = 3;
            e.panicSound = new[] { Sound("panic") };
        });
        Go(2);
        Assert.True(e.danger);
        // Ending below z=-3 after 2 s means it ran from the player toward the far waypoint; its
        // current clip is the panic sound.
        Assert.True(Z(e) < -3);
        Assert.Equal("panic", e.audio.clip.name);
    }

    [Theory]
    [InlineData(EnemyPathType.Internal)]
    [InlineData(EnemyPathType.AStar)]
    public void Pathfinding(EnemyPathType type)
    {
        EnemyAI e = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            // The waypoint floats 3 above the ground top at y=0; for the internal path type, the
            // destination handed to the NavMeshAgent is that point dropped to (10, 0, 0).
            Waypoint(new Vector3(10, 3, 0));
            e = Ai<EnemyAI>(Vector3.zero);
            e.usePathfinding = type;
            // Layer 8 is the layer World gives the ground, so grid projection hits only the
            // ground.
            e.gridProjectionMask = 1 << 8;
            e.gameObject.AddComponent<NavMeshAgent>();
            if (type == EnemyPathType.AStar) e.gameObject.AddComponent<AStarPathfinder>();
        });
        Go(7);
        // Both path types must bring the enemy to an x from 8 to 10.5 within 7 s.
        Assert.InRange(e.transform.position.x, 8, 10.5f);
        if (type == EnemyPathType.Internal) Assert.Equal(new Vector3(10, 0, 0), e.GetComponent<NavMeshAgent>().destination);
    }

    [Fact]
    public void FriendFollowsPlayer()
    {
        FriendlyAI f = null; Player p = null;
        Host.Load(() =>
        {
            p = World(new Vector3(0, 1, 12));
            f = Ai<FriendlyAI>(Vector3.zero, "Friend");
            f.playerDetectionSound = new[] { Sound("hi") };
            f.playerDetectionTransmit = new[] { Sound("radio") };
            // The placed friend is registered as a prefab, and the friend under test is a copy
            // spawned from it after the first frame.
            Host.Prefab(f.gameObject);
        });
        // Spawned after the level has loaded: OnEnable runs before Start.
        Go(0.02f);
        f = (FriendlyAI)UnityEngine.Object.Instantiate(f, Vector3.zero, Quaternion.identity);
        Go(5);
        // The friend stops 2 to 3 units short of the player at z=12.
        Assert.InRange(Z(f), 9, 10);
        Assert.Equal("hi", f.audio.clip.name);
        // Moving the player 2.5 further, to z=14.5, leaves the friend where it stood.
        p.transform.position = new Vector3(0, 1, 14.5f);
        Go(1);
        Assert.InRange(Z(f), 9, 10);
        p.transform.position = new Vector3(0, 1, 25);
        Go(4);
        // A move to z=25 makes it follow again and stop 2 to 3 short.
        Assert.InRange(Z(f), 22, 23);
        // The radio line goes to the player's own source as a single one-shot, while the spoken
        // line plays on the friend.
        Assert.Single(p.audio.oneShots, s => s.name == "radio");
    }

    [Fact]
    public void FriendFights()
    {
        FriendlyAI f = null; EnemyAI e = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, -40));
            f = Ai<FriendlyAI>(Vector3.zero, "Friend");
            f.enemyDetectionSound = new[] { Sound("contact") };
            f.enemyDeadSound = new[] { Sound("got him") };
            // A heads-up line with no clip and no radio line says nothing and holds up no other line.
            f.beforeShootSound = new AudioClip[] { null };
            e = Ai<EnemyAI>(new Vector3(0, 0, 15));
            e.enabled = false;
            // Two hit points and no regeneration let the friend's shots kill the enemy during the
            // run.
            e.GetComponent<CharacterDamage>().hitPoints = 2;
            e.GetComponent<CharacterDamage>().regenerateHealth = false;
        });
        f.enabled = false;
        // While disabled, the friend reports nothing for 2 s; once re-enabled, it reports contact
        // within 5 s.
        Assert.False(Go(2, () => Heard(f, "contact")));
        f.enabled = true;
        Assert.True(Go(5, () => Heard(f, "contact")));
        // The test uses == rather than Assert.Null: the reference is kept, but a destroyed engine
        // object compares equal to null through the overloaded ==.
        Assert.True(e == null);
        Assert.Equal("got him", f.audio.clip.name);
    }

    [Fact]
    public void FriendConversation()
    {
        FriendlyAI f = null; Player p = null;
        Host.Load(() =>
        {
            p = World(new Vector3(0, 1, 80));
            f = Ai<FriendlyAI>(Vector3.zero, "Friend");
            f.conversationSound = new[] { Sound("a"), Sound("b", 1) };
            f.conversationTransmit = new[] { Sound("ra"), Sound("rb") };
        });
        Go(0.1f);
        f.Conversation(1, 0.5f);
        Go(0.7f);
        Assert.Null(f.audio.clip);
        Go(0.2f);
        Assert.True(f.audio.isPlaying);
        Assert.Equal("b", f.audio.clip.name);
        Assert.Equal("rb", p.audio.oneShots.Single().name);
        Go(1);
        // Here the only entry has no clip and there are no radio lines at all; Go fails the test
        // if this logs an error.
        f.conversationSound = new AudioClip[] { null };
        f.conversationTransmit = new AudioClip[0];
        f.Conversation(0, 0);
        Go(0.5f);
    }

    [Fact]
    public void AnimalPatrol()
    {
        AnimalAI a = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            Waypoint(new Vector3(0, 0.5f, 0));
            Waypoint(new Vector3(10, 0.5f, 0), 3);
            // Same layout as EnemyPatrol, except that the animal starts 1 forward of the first
            // waypoint and uses its own idle settings.
            a = Ai<AnimalAI>(Vector3.forward);
            a.animalIdle.idleAnim = new[] { Clip("idle"), null };
            a.animalIdle.idleTimeThreshold = 1;
        });
        float maxX = 0;
        // maxX must land from 8 to 10, at the second waypoint, and the return below x=3 must
        // follow within 6 s.
        Assert.True(Go(9, () => { maxX = Math.Max(maxX, a.transform.position.x); return a.animation.IsPlaying("idleAnimation0"); }));
        Assert.InRange(maxX, 8, 10);
        Assert.True(Go(6, () => a.transform.position.x < 3));
    }

    [Fact]
    public void HostileAnimalAttack()
    {
        AnimalAI a = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 25));
            a = Ai<AnimalAI>(Vector3.zero);
            a.barkSound = new[] { Sound("bark") };
            a.growlSound = new[] { Sound("growl") };
            a.attackSound = new[] { Sound("attack") };
            a.useAttackAnim = true;
            a.attackAnim = new[] { Clip("bite") };
            a.animalJumping.jumpAnim = new[] { Clip("jump") };
        });
        // Within 2 s it moves at speed 2 and has barked and growled; within 4 more seconds its
        // speed is 5.
        Assert.True(Go(2, () => Speed(a) == 2));
        Assert.True(Heard(a, "bark") && Heard(a, "growl"));
        Assert.True(Go(4, () => Speed(a) == 5));
        bool jumped = false;
        // jumped remembers a jump seen in any earlier frame, so the predicate holds in a frame
        // where the bite plays, as biteUpperBody, after a jump.
        Assert.True(Go(4, () => (jumped |= a.animation.IsPlaying("jump")) && a.animation.IsPlaying("biteUpperBody")));
        Assert.True(Heard(a, "attack"));
    }

    [Fact]
    public void FriendlyAnimal()
    {
        AnimalAI a = null; EnemyAI e = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 12));
            a = Ai<AnimalAI>(Vector3.zero, "Friend");
            a.attackSound = new[] { Sound("attack") };
            // The enemy is inactive for the first 5 s, and it is activated later with its brain
            // still disabled.
            e = Ai<EnemyAI>(new Vector3(8, 0, 0));
            e.enabled = false;
            e.gameObject.SetActive(false);
        });
        Go(5);
        // Tagged Friend, the animal follows the player at z=12 and stops 3.5 to 5 units short.
        Assert.InRange(Z(a), 7, 8.5f);
        e.gameObject.SetActive(true);
        Assert.True(Go(5, () => Heard(a, "attack")));
        // Within 5 s of the enemy appearing 8 to the side, the animal attacks it and ends under
        // 2.5 units away.
        Assert.True(Vector3.Distance(a.transform.position, e.transform.position) < 2.5f);
    }

    [Fact]
    public void AnimalFlee()
    {
        AnimalAI a = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 15));
            Waypoint(new Vector3(0, 0.5f, 3));
            Waypoint(new Vector3(0, 0.5f, -10));
            a = Ai<AnimalAI>(Vector3.zero);
            a.fleeProbability = 1;
            a.minFleeTime = 3;
            a.panicSound = new[] { Sound("panic") };
        });
        Go(2);
        Assert.True(a.danger);
        Assert.True(Z(a) < -3);
        // As in EnemyFlee, except that the panic sound may be either a one-shot or the current
        // clip.
        Assert.True(Heard(a, "panic"));
    }

    [Fact]
    public void NpcUnderwater()
    {
        EnemyAI e = null; UnderwaterEffects water = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 6, 300), 5);
            // Feet on ground at 5: the head (7) goes 2 under once the water level is 9.
            water = new GameObject("Water").AddComponent<UnderwaterEffects>();
            e = Ai<EnemyAI>(new Vector3(0, 5, 0));
            CharacterDamage d = e.GetComponent<CharacterDamage>();
            d.hitPoints = 50;
            d.maxUnderwaterTime = 1;
            d.gaspLittle = Sound("gasp");
            d.gaspBig = Sound("GASP");
        });
        CharacterDamage cd = e.GetComponent<CharacterDamage>();
        Go(1);
        // Assert.Equal with a precision rounds both values to that many decimals. Out of water,
        // health regenerates from 50 to about 52 in 1 s.
        Assert.Equal(52, cd.hitPoints, 1);
        // Water at 9 puts the head 2 under. For the next second, within the maxUnderwaterTime of 1
        // s, health still rises to about 54 and no danger is flagged.
        water.waterLevel = 9;
        Go(1);
        Assert.Equal(54, cd.hitPoints, 0);
        Assert.False(e.danger);
        Go(1);
        // After more than 1 s under water, the loss outweighs regeneration: 54 drops to about 49,
        // the little gasp is heard and danger is set.
        Assert.Equal(49, cd.hitPoints, 1);
        Assert.True(Heard(cd, "gasp"));
        Assert.True(e.danger);
    }

    [Fact]
    public void NpcOverlap()
    {
        EnemyAI a = null, b = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            a = Ai<EnemyAI>(Vector3.zero);
            b = Ai<EnemyAI>(new Vector3(0.5f, 0, 0));
            a.enabled = b.enabled = false;
        });
        Go(0.1f);
        CharacterController c = b.GetComponent<CharacterController>();
        // b starts 0.5 to the right of a, overlapping it, and a move of 1 to the left carries it
        // the full way to -0.5.
        c.Move(Vector3.left);
        Assert.Equal(-0.5f, b.transform.position.x, 2);
        b.transform.position = new Vector3(3, 0, 0);
        Go(0.7f);
        // After b is placed at x=3 and given 0.7 s, a 2.5 move left that would end at 0.5 leaves
        // it at 3.
        c.Move(Vector3.left * 2.5f);
        Assert.Equal(3, b.transform.position.x, 2);
    }

    [Theory]
    [InlineData(2, false, 100)]
    [InlineData(12, true, 50)]
    [InlineData(20, true, 0)]
    public void AiJumpAndFall(float height, bool landingSound, float hitPoints)
    {
        EnemyAI e = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            // Each row drops the enemy from that height onto ground whose top is at y=0, with its
            // brain off and no regeneration. A 2 m drop leaves 100 hit points and plays no thud,
            // 12 m plays the thud and leaves 50, and 20 m leaves 0.
            e = Ai<EnemyAI>(Vector3.up * height);
            e.enabled = false;
            e.GetComponent<CharacterDamage>().regenerateHealth = false;
            TPSJumping j = e.GetComponent<AIAnimation>().aiJumping;
            j.jumpingAnimation = Clip("jump");
            j.landingSound = Sound("thud");
        });
        CharacterDamage cd = e.GetComponent<CharacterDamage>();
        AudioSource au = e.audio;
        // Frames last 1/60 s, and the jump animation must play at some point during the fall.
        Assert.True(Go(2, () => au.animation.IsPlaying("jump"), 1 / 60f));
        Assert.Equal(landingSound, au.oneShots.Exists(s => s.name == "thud"));
        Assert.Equal(hitPoints, cd.hitPoints);
    }

    [Fact]
    public void AiWithoutLocomotion()
    {
        EnemyAI e = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            e = Ai<EnemyAI>(Vector3.zero, armed: false);
            e.enabled = false;
            AIAnimation an = e.GetComponent<AIAnimation>();
            an.aiNoLocomotion.hasNoLocomotion = true;
            an.aiNoLocomotion.leftFoot = Child(e.gameObject, "L", Vector3.left * 0.2f).transform;
            an.aiNoLocomotion.rightFoot = Child(e.gameObject, "R", Vector3.right * 0.2f).transform;
            an.aiAnims[0].noLocomotionStand = Clip("stand");
            an.aiAnims[0].noLocomotionWalk = Clip("walk");
            an.aiAnims[0].noLocomotionRun = Clip("run");
            e.gameObject.AddComponent<FootPrints>().footprint = Host.Prefab(new GameObject("Print"));
        });
        AIAnimation ai = e.GetComponent<AIAnimation>();
        Go(0.2f);
        Assert.True(e.animation.IsPlaying("stand"));
        // The walk predicate runs every frame, setting speed 2 and steering forward, and always
        // returns false so Go runs the full 1.6 s.
        Func<bool> walk = () => { ai.SetSpeed(2); ai.MoveTowards(Vector3.forward); return false; };
        Go(1.6f, walk);
        Assert.True(e.animation.IsPlaying("walk"));
        // At speed 2 the walk clip plays at speed 1. Four prints alternate right (x=0.2) then left
        // (x=-0.2), keeping the feet's x because the movement runs along z.
        Assert.Equal(1, e.animation["walk"].speed, 2);
        Assert.Equal(new[] { 0.2f, -0.2f, 0.2f, -0.2f }, Prints());
        Go(0.5f, () => { ai.SetSpeed(5); ai.MoveTowards(Vector3.forward); return false; });
        // Speed 5 switches the clip to run.
        Assert.True(e.animation.IsPlaying("run"));
    }

    [Fact]
    public void AiReload()
    {
        EnemyAI e = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            e = Ai<EnemyAI>(Vector3.zero);
            e.enabled = false;
            UniversalGun g = e.GetComponentInChildren<UniversalGun>();
            g.bulletsLeft = 0;
            g.reloadTime = 1;
        });
        AIAnimation ai = e.GetComponent<AIAnimation>();
        Go(0.1f);
        // Firing with no bullets left starts the 1 s reload. At 0.9 s the AI is busy and reload0
        // plays; by 1.1 s it is done and the gun holds 30.
        e.BroadcastMessage("Fire");
        Go(0.9f);
        Assert.True(ai.busy);
        Assert.True(e.animation.IsPlaying("reload0"));
        Go(0.2f);
        Assert.False(ai.busy);
        Assert.False(e.animation.IsPlaying("reload0"));
        Assert.Equal(30, e.GetComponentInChildren<UniversalGun>().bulletsLeft);
    }

    [Fact]
    public void AiLeftHand()
    {
        EnemyAI e = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            e = Ai<EnemyAI>(Vector3.zero);
            e.enabled = false;
            // The grip sits 0.3 forward of the gun, and the hand starts 1 above the root.
            GameObject grip = Child(e.GetComponentInChildren<UniversalGun>().gameObject, "Grip", Vector3.forward * 0.3f);
            e.gameObject.AddComponent<ArmIK>().arms = new[] { new Arm { hand = Child(e.gameObject, "Hand", Vector3.up).transform, aimWeapon = grip.transform } };
        });
        AIAnimation ai = e.GetComponent<AIAnimation>();
        Arm arm = e.GetComponent<ArmIK>().arms[0];
        Go(0.1f);
        // Not aiming, adjustment is 0 and the hand stays put; aiming, adjustment reaches 1 within
        // 0.1 s and the hand snaps to the grip.
        Assert.Equal(0, arm.adjustment);
        Assert.Equal(Vector3.up, arm.hand.position);
        ai.aim = true;
        Go(0.1f);
        Assert.Equal(1, arm.adjustment);
        Assert.Equal(arm.aimWeapon.position, arm.hand.position);
        ai.aim = false;
        // alwaysSnapHandToWeapon keeps adjustment at 1 without aiming, but busy drops it back to
        // 0.
        ai.aiLeftHand.alwaysSnapHandToWeapon = true;
        Go(0.1f);
        Assert.Equal(1, arm.adjustment);
        ai.busy = true;
        Go(0.1f);
        Assert.Equal(0, arm.adjustment);
    }

    [Fact]
    public void HeadLook()
    {
        HeadLookController h = null;
        Host.Load(() =>
        {
            var go = new GameObject("Body");
            h = go.AddComponent<HeadLookController>();
            // Two spine-to-head chains, the first with effect 1 and the second with 0.5, both with
            // the target straight to the right at x=10.
            h.segments = new BendingSegment[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject spine = Child(go, "Spine", new Vector3(i, 1, 0));
                GameObject neck = Child(spine, "Neck", Vector3.up * 0.4f);
                h.segments[i] = new BendingSegment { firstTransform = spine.transform, lastTransform = Child(neck, "Head", Vector3.up * 0.3f).transform, effect = 1 - i * 0.5f };
            }
            h.targetTransform = Child(go, "Target", new Vector3(10, 1.7f, 0)).transform;
            h.nonAffectedJoints = new[] { new NonAffectedJoints { joint = Child(h.segments[0].lastTransform.gameObject, "Jaw", Vector3.forward * 0.1f).transform } };
        });
        Go(3);
        // The heads turn 60 and 30 degrees off forward toward +x, matching the 1 to 0.5 ratio of
        // their effects. The first spine base turns 20 degrees, and the jaw listed as non-affected
        // keeps facing forward.
        Assert.Equal(0, Vector3.Angle(Vector3.forward, h.nonAffectedJoints[0].joint.forward), 0);
        Assert.Equal(60, Vector3.Angle(Vector3.forward, h.segments[0].lastTransform.forward), 0);
        Assert.Equal(30, Vector3.Angle(Vector3.forward, h.segments[1].lastTransform.forward), 0);
        Assert.True(h.segments[0].lastTransform.forward.x > 0);
        Assert.Equal(20, Vector3.Angle(Vector3.forward, h.segments[0].firstTransform.forward), 0);
    }

    [Fact]
    public void Waypoints_FollowLifeGroupAndSight()
    {
        AutoWayPoint a = null, b = null, c = null, d = null;
        Host.Load(() =>
        {
            a = Waypoint(new Vector3(0, 0.5f, 0));
            b = Waypoint(new Vector3(5, 0.5f, 0));
            c = Waypoint(new Vector3(0, 0.5f, 5));
            c.groupName = "B";
            d = Waypoint(new Vector3(-5, 0.5f, 0));
            // The box halfway between a and d blocks the sight between them, and c belongs to
            // group B, so after one frame a links only to b and b only to a.
            Box(new Vector3(-2.5f, 0.5f, 0), Vector3.one);
        });
        Go(0.02f);
        Assert.Equal(new[] { b }, a.connected);
        Assert.Equal(new[] { a }, b.connected);
        Assert.Same(c, AutoWayPoint.FindClosest(Vector3.zero, "B"));
        Assert.Null(AutoWayPoint.FindClosest(Vector3.zero, "C"));
        // An inactive waypoint is skipped: with b off, the closest to (4,0,0) in the default
        // group, queried as Shared, is a.
        b.gameObject.SetActive(false);
        Assert.Same(a, AutoWayPoint.FindClosest(new Vector3(4, 0, 0), "Shared"));
        UnityEngine.Object.Destroy(c.gameObject);
        Go(0.02f);
        // Destroying c drops it from the static list after the next frame, and b, being inactive,
        // is missing too, which leaves a and d.
        Assert.Equal(new[] { a, d }, AutoWayPoint.waypoints);
    }

    [Fact]
    public void Corpse_HoldsTheCurrentWeapon()
    {
        EnemyAI e = null; AIWeapons w = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            var corpse = new GameObject("Corpse");
            // The corpse prefab gets two guns with index 0 and the enemy gets index 1, so the
            // check after death can tell whose choice the corpse kept.
            Guns(corpse, 0);
            e = Ai<EnemyAI>(Vector3.zero);
            w = Guns(e.gameObject, 1);
            e.GetComponent<CharacterDamage>().deadReplacement = Host.Prefab(corpse).transform;
        });
        Go(0.1f);
        Assert.False(w.universalWeapons[0].gameObject.activeSelf);
        Assert.True(w.universalWeapons[1].gameObject.activeSelf);
        // 200 damage kills the enemy; the AIWeapons found afterward has gun 1 active and gun 0
        // inactive, which is the enemy's index rather than the prefab's.
        e.SendMessage("ApplyDamage", new DamageInfo(200, Vector3.zero, false, false));
        Go(0.1f);
        UniversalGun[] guns = ((AIWeapons)UnityEngine.Object.FindObjectOfType(typeof(AIWeapons))).universalWeapons;
        Assert.True(e == null);
        Assert.False(guns[0].gameObject.activeSelf);
        Assert.True(guns[1].gameObject.activeSelf);
    }

    [Fact]
    public void Water_SlowsAndStopsFootprints()
    {
        EnemyAI e = null; UnderwaterEffects water = null;
        Host.Load(() =>
        {
            World(new Vector3(0, 1, 300));
            water = new GameObject("Water").AddComponent<UnderwaterEffects>();
            // Water at 1 covers the feet at 0 but not the head child at 1.7.
            water.waterLevel = 1;
            e = Ai<EnemyAI>(Vector3.zero);
            e.enabled = false;
            Child(e.gameObject, "Head", Vector3.up * 1.7f).AddComponent<WaterInteractions>();
            FootPrints f = e.gameObject.AddComponent<FootPrints>();
            f.footprint = Host.Prefab(new GameObject("Print"));
            f.leftFoot = Child(e.gameObject, "L", Vector3.left * 0.2f).transform;
            f.rightFoot = Child(e.gameObject, "R", Vector3.right * 0.2f).transform;
        });
        AIAnimation ai = e.GetComponent<AIAnimation>();
        Go(0.1f);
        ai.SetSpeed(2);
        // In that water, speed 2 becomes 1.2 on the motor, a factor of 0.6, and the AI does not
        // count as under water.
        Assert.Equal(1.2f, Speed(e), 3);
        Assert.False(ai.underWater);
        // This footstrike falls while the feet are in water, and the final check shows that it
        // left no print.
        e.BroadcastMessage("OnFootStrike");
        // Raising the water to 2 puts the head, at 1.7, under.
        water.waterLevel = 2;
        Go(0.1f);
        Assert.True(ai.underWater);
        water.waterLevel = -1;
        Go(0.1f);
        // With the water at -1, speed 2 is applied in full, and two footstrikes leave prints at
        // the left foot and then the right.
        ai.SetSpeed(2);
        Assert.Equal(2, Speed(e));
        e.BroadcastMessage("OnFootStrike");
        e.BroadcastMessage("OnFootStrike");
        Assert.Equal(new[] { -0.2f, 0.2f }, Prints());
    }
}

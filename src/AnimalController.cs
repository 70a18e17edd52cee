using System;
using UnityEngine;

/// <summary>
/// Animal controller <br></br>
/// Mecanim should be used instead of this old animation system <br></br>
/// Locomotion clips and footstep settings
/// </summary>
[Serializable]
public class AnimalNoLocomotion
{
    public bool hasNoLocomotion;
    public AnimationClip standingAnim;
    public AnimationClip walkAnim;
    public AnimationClip runAnim;
    public float speedMultiplier;
    public Transform leftFoot;
    public Transform rightFoot;
    public bool swapFoot;
    /// <summary>
    /// Runtime-only state. Unity does not save this field, so it starts at zero after every load.
    /// </summary>
    [NonSerialized]
    public float footstepTimer;

    /// <summary>
    /// Defaults apply to new instances only; values saved in a scene or prefab replace them on
    /// load.
    /// </summary>
    public AnimalNoLocomotion()
    {
        this.speedMultiplier = 1f;
    }
}

/// <summary>
/// Animal controller <br></br>
/// Mecanim should be used instead of this old animation system <br></br>
/// Idle time controller
/// </summary>
[Serializable]
public class AnimalIdle
{
    public AnimationClip[] idleAnim;
    public Transform idleAnimSpine;
    public AudioClip[] idleSounds;
    public float idleTimeThreshold;
    /// <summary>
    /// These three fields are runtime state and are not saved; waitingAnimation starts null after
    /// each load.
    /// </summary>
    [NonSerialized]
    public bool doWaiting;
    [NonSerialized]
    public float idleTimer;
    [NonSerialized]
    public string waitingAnimation;

    public AnimalIdle()
    {
        this.idleTimeThreshold = 5f;
    }
}

/// <summary>
/// Animal controller <br></br>
/// Mecanim should be used instead of this old animation system <br></br>
/// Damage system to control impact and death animations
/// </summary>
[Serializable]
public class AnimalDamage
{
    public AnimationClip[] impactFront;
    public AnimationClip[] impactBack;
    public AnimationClip[] impactLeft;
    public AnimationClip[] impactRight;
    public AnimationClip[] impactHeavyFront;
    public AnimationClip[] impactHeavyBack;
    public AnimationClip[] impactHeavyLeft;
    public AnimationClip[] impactHeavyRight;
    public bool stopOnImpact;
    public float impactForce;
    public AnimationClip[] deathFront;
    public AnimationClip[] deathBack;
    public AnimationClip[] deathLeft;
    public AnimationClip[] deathRight;
    /// <summary>
    /// Runtime state only: noRepeat starts false and damageAnimation null after loading.
    /// </summary>
    [NonSerialized]
    public bool noRepeat;
    [NonSerialized]
    public AnimationClip damageAnimation;

    public AnimalDamage()
    {
        this.stopOnImpact = true;
        this.impactForce = 0.02f;
    }
}

/// <summary>
/// Animal controller <br></br>
/// Jump and fall settings, with the jump clips the animal picks from at random
/// </summary>
[Serializable]
public class AnimalJumping : TPSJumping
{
    public AnimationClip[] jumpAnim;
}

/*
 * Groups a third-person character's tunable settings into serializable data classes for movement
 * and input, weapon and fallback locomotion animations, hit and death reactions, and idle
 * behaviour. The classes hold no logic, and fields marked NonSerialized are runtime state that
 * Unity's serializer skips, so they start at their type defaults on load rather than keeping
 * inspector values.
 */
using UnityEngine;

[System.Serializable]
public class TPSMovement
{
	public bool useKeyboard = true;
	
	public Joystick movementJoystick;
	public Joystick jumpJoystick;
	public Joystick fireJoystick;
	
	public float maxRotationSpeed = 540.0f;
	public float crouchMultiplier = .8f;
	public float walkMultiplier = 0.5f;
	public bool defaultIsWalk;
	
	public float waterMultiplier = 0.6f;
	public float depthToReduceSpeed = 0.6f;
	
	/// <summary>
	/// Runtime-only walk factor that is skipped by serialization, so it starts at zero on load
	/// instead of copying walkMultiplier.
	/// </summary>
	[System.NonSerialized]
	public float currWalkMultiplier;
}

[System.Serializable]
public class TPSAnims
{
	// weapon motion
	public AnimationClip reloadAnim;
	public AnimationClip crouchReloadAnim;
	
	public AnimationClip changeWeaponAnim;
	public AnimationClip crouchChangeWeapon;
	
	public bool setTimeForChange;
	public float timeForChangeWeapon = 0.3f;

	public string normalGroup;
	public string normalAimGroup;
	public string normalFireGroup;

	public string crouchGroup;
	public string crouchAimGroup;
	public string crouchFireGroup;

	// anims when weapon doesn't have specific anim
    public AnimationClip noLocomotionStand;
    public AnimationClip noLocomotionStandAim;
    public AnimationClip noLocomotionStandFire;

    public AnimationClip noLocomotionCrouch;
    public AnimationClip noLocomotionCrouchAim;
    public AnimationClip noLocomotionCrouchFire;
}

[System.Serializable]
public class TPSDamage
{
	// impact motion
	public AnimationClip[] impactFront;
	public AnimationClip[] impactBack;
	public AnimationClip[] impactLeft;
	public AnimationClip[] impactRight;
	
	public AnimationClip[] impactHeavyFront;
	public AnimationClip[] impactHeavyBack;
	public AnimationClip[] impactHeavyLeft;
	public AnimationClip[] impactHeavyRight;
	
	public bool stopOnImpact = true;
	public float impactForce = 0.02f;

	// death motion
	public AnimationClip[] deathFront;
	public AnimationClip[] deathBack;
	public AnimationClip[] deathLeft;
	public AnimationClip[] deathRight;
	
	/// <summary>
	/// These runtime-only fields are not saved, so noRepeat starts false and damageAnimation starts
	/// null.
	/// </summary>
	[System.NonSerialized]
	public bool noRepeat;
	
	[System.NonSerialized]
	public AnimationClip damageAnimation;
}

[System.Serializable]
public class TPSIdle
{
	public AnimationClip[] idleAnimations;
	public Transform idleAnimSpine;
	public AudioClip[] idleSounds;
	public float idleTimeThreshold = 5.0f;
	
	/// <summary>
	/// Idle runtime state is skipped by serialization, so doWaiting starts false, idleTimer starts
	/// at zero and waitingAnimation starts null after load.
	/// </summary>
	[System.NonSerialized]
	public bool doWaiting;
	[System.NonSerialized]
	public float idleTimer;
	[System.NonSerialized]
	public string waitingAnimation;
}

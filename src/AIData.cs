using UnityEngine;

[System.Serializable]
public class AIMovement
{
	public float walkSpeed = 2.0f;
	public float runSpeed = 5.0f;
	// At or below this speed the AI stands still.
	public float minMovementSpeed = 0.2f;
	public float maxRotationSpeed = 360.0f;
	
	public float waterMultiplier = 0.6f;
	public float depthToReduceSpeed = 0.6f;
}

/// <summary>
/// Clips for one weapon of the AI; the aiming, shoot and reload clips play as "aiming", "shoot"
/// and "reload" followed by the weapon index.
/// </summary>
[System.Serializable]
public class AIAnims
{
	public AnimationClip aimingAnim;
	public AnimationClip shootAnim;
	public AnimationClip reloadAnim;
	
	// Name of the clip the leg animator plays as locomotion
	public string locomotionAnim = "locomotion";
	
	// anims when there is no leg animator
	public AnimationClip noLocomotionStand;
	public AnimationClip noLocomotionWalk;
	public AnimationClip noLocomotionRun;
}

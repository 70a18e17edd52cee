/*
 * Serializable data holders. BendingSegment names a transform chain with tuning for threshold,
 * multiplier, limits and responsiveness, plus runtime state. NonAffectedJoints pairs one joint
 * with an effect weight.
 */
using UnityEngine;

[System.Serializable]
public class BendingSegment {
	public Transform firstTransform = null;
	public Transform lastTransform = null;
		
	public float thresholdAngleDifference = 0.0f;
	public float bendingMultiplier = 0.6f;
	public float maxAngleDifference = 30.0f;
	public float maxBendingAngle = 80.0f;
	public float responsiveness = 5.0f;
	
	public bool useForAiming;
	public float effect = 1.0f;
	
	/// <summary>
	/// These internal fields are not shown in the Inspector or serialized, so they hold runtime
	/// state only.
	/// </summary>
	internal float angleH;
	internal float angleV;
	internal Vector3 dirUp;
	internal Vector3 referenceLookDir;
	internal Vector3 referenceUpDir;
	internal int chainLength = 0;
	internal Quaternion[] origRotations = null;
}

[System.Serializable]
public class NonAffectedJoints {
	public Transform joint;
	public float effect;
}

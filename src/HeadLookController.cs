using UnityEngine;

public class HeadLookController : MonoBehaviour {
	public BendingSegment[] segments;
	public NonAffectedJoints[] nonAffectedJoints;
	public Transform targetTransform;		// The AI sets what to look at; none eases back to rest
	
	Transform[][] chains;					// Each segment's joints, lastTransform first
	Quaternion[] jointRotations;			// The non-affected joints' rest poses
	
	public virtual void Start () {
		chains = new Transform[segments.Length][];
		for(int k=0; k<segments.Length; k++)
		{
			BendingSegment s = segments[k];
			s.chainLength = 1;
			for(Transform c = s.lastTransform; c != s.firstTransform; c = c.parent) s.chainLength++;
			chains[k] = new Transform[s.chainLength];
			s.origRotations = new Quaternion[s.chainLength];
			Transform b = s.lastTransform;
			for(int i=0; i<s.chainLength; i++, b = b.parent)
			{
				chains[k][i] = b;
				s.origRotations[i] = b.localRotation;
			}
			// The rest look and up directions, in the space of the chain's parent
			s.referenceLookDir = b.InverseTransformDirection(transform.forward);
			s.referenceUpDir = b.InverseTransformDirection(transform.up);
		}
		jointRotations = new Quaternion[nonAffectedJoints.Length];
		for(int j=0; j<jointRotations.Length; j++) jointRotations[j] = nonAffectedJoints[j].joint.localRotation;
	}
	
	public virtual void LateUpdate () {
		// Each chain, and each non-affected joint, bends from its rest pose.
		for(int k=0; k<segments.Length; k++)
			for(int i=0; i<chains[k].Length; i++) chains[k][i].localRotation = segments[k].origRotations[i];
		
		Quaternion[] kept = new Quaternion[nonAffectedJoints.Length];
		for(int j=0; j<kept.Length; j++) nonAffectedJoints[j].joint.localRotation = jointRotations[j];
		for(int j=0; j<kept.Length; j++) kept[j] = nonAffectedJoints[j].joint.rotation;
		
		for(int k=0; k<segments.Length; k++)
		{
			BendingSegment s = segments[k];
			Transform p = s.firstTransform.parent;
			Vector3 lookDir = p.TransformDirection(s.referenceLookDir);
			s.dirUp = p.TransformDirection(s.referenceUpDir);
			Vector3 right = Vector3.Cross(s.dirUp, lookDir);
			float h = 0, v = 0;
			if(targetTransform != null)
			{
				// Horizontal angle around up (to the right positive) and vertical angle (up positive)
				Vector3 dir = targetTransform.position - s.lastTransform.position;
				Vector3 flat = dir - Vector3.Project(dir, s.dirUp);
				h = Vector3.Angle(lookDir, flat) * Mathf.Sign(Vector3.Dot(flat, right));
				v = 90 - Vector3.Angle(s.dirUp, dir);
			}
			s.angleH = Mathf.Lerp(s.angleH, Bend(s, h), Time.deltaTime * s.responsiveness);
			s.angleV = Mathf.Lerp(s.angleV, Bend(s, v), Time.deltaTime * s.responsiveness);
			
			// Each joint takes an equal share of the bend, weighted by effect; shares add up down
			// the chain.
			Quaternion bend = Quaternion.AngleAxis(s.angleH * s.effect, s.dirUp) * Quaternion.AngleAxis(-s.angleV * s.effect, right);
			Quaternion share = Quaternion.Slerp(Quaternion.identity, bend, 1.0f / s.chainLength);
			for(int i=s.chainLength-1; i>=0; i--) chains[k][i].rotation = share * chains[k][i].rotation;
		}
		
		// Non affected joints keep their pose, but for their effect
		for(int j=0; j<kept.Length; j++)
			nonAffectedJoints[j].joint.rotation = Quaternion.Slerp(kept[j], nonAffectedJoints[j].joint.rotation, nonAffectedJoints[j].effect);
	}
	
	// Angles inside thresholdAngleDifference are ignored; the segment bends bendingMultiplier of
	// the rest, leaving no more than maxAngleDifference, and never past maxBendingAngle.
	public virtual float Bend (BendingSegment s, float angle) {
		float a = Mathf.Max(0, Mathf.Abs(angle) - s.thresholdAngleDifference);
		a = Mathf.Min(Mathf.Max(a * s.bendingMultiplier, a - s.maxAngleDifference), s.maxBendingAngle);
		return a * Mathf.Sign(angle);
	}
}

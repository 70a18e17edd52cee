using UnityEngine;

public class FootPrints : MonoBehaviour {
	public GameObject footprint;			// Spawned at a foot on each step
	public Transform leftFoot;
	public Transform rightFoot;
	public bool alternative = true;			// OnFootStrike alternates the feet itself
	[HideInInspector] public bool inWater;
	[HideInInspector] public bool underWater;
	
	bool left;
	
	public virtual void FootPrint (Transform foot) {
		// No prints in or under water
		if(!inWater && !underWater) Spawner.Spawn(footprint, foot.position, transform.root.rotation);
	}
	
	public virtual void OnFootStrike () {
		if(!alternative) return;
		FootPrint(left ? leftFoot : rightFoot);
		left = !left;
	}
}

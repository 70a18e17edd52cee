using UnityEngine;

// On a child of the AI at head height
public class WaterInteractions : MonoBehaviour {
	[HideInInspector] public bool inWater;			// The feet are below the water level
	[HideInInspector] public float waterDepth;		// Water level over the feet
	[HideInInspector] public Vector3 raycastPos;	// The head; under water when below the level
	
	UnderwaterEffects underwaterScript;
	
	public virtual void Start () {
		underwaterScript = (UnderwaterEffects)FindObjectOfType(typeof(UnderwaterEffects));
	}
	
	public virtual void Update () {
		raycastPos = transform.position;
		if(underwaterScript == null) return;
		waterDepth = underwaterScript.waterLevel - transform.root.collider.bounds.min.y;
		inWater = waterDepth > 0;
	}
}

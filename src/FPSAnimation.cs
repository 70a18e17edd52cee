using UnityEngine;

[System.Serializable]
public class FPSAnimation : MonoBehaviour {
	[HideInInspector] public bool underWater;
	private Transform head;
	private UnderwaterEffects underwaterScript;
	
	public virtual void Awake() {
		head = GetComponentInChildren<FPSCamera>().transform;
		underwaterScript = FindObjectOfType(typeof(UnderwaterEffects)) as UnderwaterEffects;
	}
	
	public virtual void Update() {
		// The first-person camera is the head.
		underWater = underwaterScript != null && head.position.y < underwaterScript.waterLevel;
	}
	
	/// <summary>
	/// Player broadcasts this as it respawns: underWater follows the checkpoint at once, not the
	/// place of death it kept while hidden.
	/// </summary>
	public virtual void IsDead() {
		Update();
	}
}

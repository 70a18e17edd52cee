using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(CharacterController))]
public class TPSAnimation : MonoBehaviour {
	[HideInInspector] public bool underWater;
	private CharacterController controller;
	private UnderwaterEffects underwaterScript;
	
	public virtual void Awake() {
		controller = GetComponent<CharacterController>();
		underwaterScript = FindObjectOfType(typeof(UnderwaterEffects)) as UnderwaterEffects;
	}
	
	public virtual void Update() {
		// The head is taken at the controller's top, as AIAnimation takes it.
		underWater = underwaterScript != null &&
			transform.position.y + controller.height * 0.5f + controller.center.y < underwaterScript.waterLevel;
	}
	
	/// <summary>
	/// Player broadcasts this as it respawns: underWater follows the checkpoint at once, not the
	/// place of death it kept while hidden.
	/// </summary>
	public virtual void IsDead() {
		Update();
	}
}

/*
 * When the CharacterController collides with a non-kinematic rigidbody on a layer in pushLayers,
 * this sets that body's velocity to the horizontal move direction. The push is scaled by pushPower
 * and by the controller speed, capped at the motor's maximum forward speed. Start must run first
 * to cache both components.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(CharacterController))]
[AddComponentMenu("Shooter Engine/Player/First Person Push Bodies")]
public class FirstPersonPushBodies : MonoBehaviour {
	public float pushPower = 1.0f;
	public LayerMask pushLayers = -1;
	private CharacterController controller;
	private CharacterMotor cm;
	
	public virtual void Start() {
		controller = GetComponent<CharacterController>();
		cm = GetComponent<CharacterMotor>();
	}
	
	public virtual void OnControllerColliderHit(ControllerColliderHit hit) {
		Rigidbody body = hit.collider.attachedRigidbody;
		if (body == null || body.isKinematic) return;
		
		// Example: layer 8 gives mask 256, so the body is skipped unless bit 8 is set in
		// pushLayers. The default of -1 sets every bit.
		int bodyLayerMask = 1 << body.gameObject.layer;
		if ((bodyLayerMask & pushLayers.value) == 0)
			return;
		// Skips hits where the move points steeply downward.
		if (hit.moveDirection.y < -0.3)
			return;

		// Zeroing y keeps the push horizontal.
		body.velocity = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z) * pushPower * 
			Mathf.Min(controller.velocity.magnitude, cm.movement.maxForwardSpeed);
	}
}

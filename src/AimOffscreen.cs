using UnityEngine;

public class AimOffscreen : MonoBehaviour {
	public Transform target;				// Set by the AI when it shoots
	
	public virtual void LateUpdate () {
		if(target != null) transform.LookAt(target);
	}
}

using UnityEngine;

[System.Serializable]
public class CustomTargetSettings {
	public Transform customTarget;			// What the weapon aims at
}

public class AimWeapons : MonoBehaviour {
	public bool on = true;					// The AI turns this on while it shoots
	public CustomTargetSettings customTargetSettings = new CustomTargetSettings();
	
	public virtual void LateUpdate () {
		if(on && customTargetSettings.customTarget != null)
			transform.LookAt(customTargetSettings.customTarget);
	}
}

/*
 * Copies timeMultiplier into Time.timeScale every frame, so any other value is replaced next
 * frame.
 */
using UnityEngine;

[System.Serializable]
public class SlowMo : MonoBehaviour {
	public float timeMultiplier = 1.0f;
	
	public virtual void Update() {
		Time.timeScale = timeMultiplier;
	}
}

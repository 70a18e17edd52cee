using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Level/Slow Mo")]
public class SlowMo : MonoBehaviour {
	public float timeMultiplier = 1.0f;
	
	public virtual void Update() {
		Time.timeScale = timeMultiplier;
	}
}

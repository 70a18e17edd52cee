using UnityEngine;
using System.Collections;

/// <summary>
/// A checkpoint: the player and respawning characters come back at currentRespawn.
/// </summary>
[System.Serializable]
public class Respawn : MonoBehaviour {
	public static Respawn currentRespawn;
	
	public virtual void Awake() {
		// A destroyed checkpoint of an earlier level counts as none.
		if (currentRespawn == null) currentRespawn = this;
	}
	
	public virtual void OnTriggerEnter(Collider other) {
		if (other.GetComponent<Player>() != null) currentRespawn = this;
	}
	
	public virtual IEnumerator FireEffect() {
		if (audio != null) audio.Play();
		yield break;
	}
}

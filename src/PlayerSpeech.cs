using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Player/Player Speech")]
public class PlayerSpeech : MonoBehaviour {
	/// <summary>
	/// True while something speaks through the player, so other speech waits.
	/// </summary>
	public static bool playing;
}

using UnityEngine;

[System.Serializable]
public class PlayerSpeech : MonoBehaviour {
	/// <summary>
	/// True while something speaks through the player, so other speech waits.
	/// </summary>
	public static bool playing;
}

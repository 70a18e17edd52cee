using UnityEngine;

/// <summary>
/// Marks the player's third-person camera; Player finds it by this component.
/// </summary>
[System.Serializable]
[AddComponentMenu("Shooter Engine/Player/TPS Camera")]
public class TPSCamera : MonoBehaviour {
	public bool startThirdPerson = true;
}

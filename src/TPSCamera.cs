using UnityEngine;

/// <summary>
/// Marks the player's third-person camera; Player finds it by this component.
/// </summary>
[System.Serializable]
public class TPSCamera : MonoBehaviour {
	public bool startThirdPerson = true;
}

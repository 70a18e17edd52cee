using UnityEngine;

/// <summary>
/// Marks the player's first-person camera; Player and FPSAnimation find it by this component.
/// </summary>
[System.Serializable]
public class FPSCamera : MonoBehaviour {
}

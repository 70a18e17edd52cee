using UnityEngine;

/// <summary>
/// One a level with water: whatever is below waterLevel is under water.
/// </summary>
[System.Serializable]
public class UnderwaterEffects : MonoBehaviour {
	public float waterLevel;
}

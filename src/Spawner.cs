using UnityEngine;

/// <summary>
/// Every spawn and removal of a character, corpse or pickup goes through here.
/// </summary>
public static class Spawner {
	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation) {
		return (GameObject)Object.Instantiate(prefab, position, rotation);
	}
	
	public static void Destroy(GameObject go) {
		Object.Destroy(go);
	}
}

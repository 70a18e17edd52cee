using UnityEngine;

/// <summary>
/// The game's totals, kept in static fields so every script reads them without a reference.
/// </summary>
[System.Serializable]
public class GameStatus : MonoBehaviour {
	public static int itemsFound;
	public static int itemsOnLevel;
	public static int enemiesKilled;
	public static int enemiesOnLevel;
	public static int bossesKilled;
	public static int bossesOnLevel;
	public static int levelScore;
	public static int playerDeaths;
	
	public static bool scrollSelectsWeapons = true;
	public static bool autoselectWeapon;
	public static float listenerVolume = 1.0f;
	
	public bool autoselectWeapons;
}

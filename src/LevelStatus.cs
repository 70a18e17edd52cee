/*
 * Sets up a level's totals and keeps static references that other scripts read. Awake finds the
 * player, counts CharacterDamage components into enemies, bosses and friends, and zeroes the
 * GameStatus totals. It must therefore run before anything is scored, killed or found. LevelScore
 * and LevelCompleted report through player.InfoText, so they need the player that Awake found.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// One a level: finds the player, counts the level's characters and starts its totals at 0.
/// </summary>
[System.Serializable]
public class LevelStatus : MonoBehaviour {
	public static GameObject playerObject;
	public static Player player;
	public static int enemyAliveCount;
	public static int friendAliveCount;
	
	public int itemsOnLevel;
	
	public virtual void Awake() {
		player = FindObjectOfType(typeof(Player)) as Player;
		playerObject = player != null ? player.gameObject : null;
		GameStatus.enemiesOnLevel = GameStatus.bossesOnLevel = enemyAliveCount = friendAliveCount = 0;
		// Counted as CharacterDamage.Detonate uncounts them.
		foreach (CharacterDamage c in FindObjectsOfType(typeof(CharacterDamage))) {
			if (c.isEnemy) GameStatus.enemiesOnLevel++;
			if (c.isBoss) GameStatus.bossesOnLevel++;
			// A character that is an enemy, a boss or both counts once as an enemy alive. For
			// example, one enemy boss and one friend give enemiesOnLevel 1, bossesOnLevel 1,
			// enemyAliveCount 1 and friendAliveCount 1.
			if (c.isEnemy || c.isBoss) enemyAliveCount++;
			else friendAliveCount++;
		}
		GameStatus.itemsOnLevel = itemsOnLevel;
		GameStatus.itemsFound = GameStatus.enemiesKilled = GameStatus.bossesKilled = GameStatus.levelScore = GameStatus.playerDeaths = 0;
	}
	
	public virtual IEnumerator LevelScore(int score, bool showScoreInfo) {
		GameStatus.levelScore += score;
		if (showScoreInfo) player.InfoText("+" + score);
		yield break;
	}
	
	public virtual IEnumerator LevelCompleted() {
		// Each total prints as found*total, such as "Enemies: 1*2".
		player.InfoText("Level completed\nScore: " + GameStatus.levelScore +
			"\nEnemies: " + GameStatus.enemiesKilled + "*" + GameStatus.enemiesOnLevel +
			"\nBosses: " + GameStatus.bossesKilled + "*" + GameStatus.bossesOnLevel +
			"\nItems: " + GameStatus.itemsFound + "*" + GameStatus.itemsOnLevel +
			"\nDeaths: " + GameStatus.playerDeaths);
		yield break;
	}
	
	/// <summary>
	/// Enables the Camera of go and disables every other one.
	/// </summary>
	public virtual void ChangeCamera(GameObject go) {
		foreach (Camera c in FindObjectsOfType(typeof(Camera)))
			c.enabled = false;
		go.GetComponent<Camera>().enabled = true;
	}
}

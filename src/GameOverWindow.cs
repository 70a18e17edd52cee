/*
 * Shows "Game Over" on this object's GUIText when a GameOver message arrives.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(GUIText))]
public class GameOverWindow : MonoBehaviour {
	public virtual void GameOver() {
		GUIText window = GetComponent<GUIText>();
		window.text = "Game Over";
		window.enabled = true;
	}
}

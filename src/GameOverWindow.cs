using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(GUIText))]
[AddComponentMenu("Shooter Engine/GUI/Game Over Window")]
public class GameOverWindow : MonoBehaviour {
	public virtual void GameOver() {
		GUIText window = GetComponent<GUIText>();
		window.text = "Game Over";
		window.enabled = true;
	}
}

using UnityEngine;

/// <summary>
/// Sits beside a GUIText or a GUITexture and hides it while the game is paused.
/// </summary>
[System.Serializable]
public class HideGuiWhenPaused : MonoBehaviour {
	public virtual void DidPause(bool pause) {
		GetComponent<GUIElement>().enabled = !pause;
	}
}

using UnityEngine;

/// <summary>
/// Fade is called every frame by the HUD; Update moves the alpha toward the asked state.
/// </summary>
[System.Serializable]
[RequireComponent(typeof(GUITexture))]
public class FadeGUITexture : MonoBehaviour {
	public float fadeSpeed = 2.0f;
	private GUITexture gui;
	private bool fadeIn;
	
	public virtual void Awake() {
		gui = GetComponent<GUITexture>();
	}
	
	public virtual void Fade(bool fadeIn) {
		this.fadeIn = fadeIn;
		if (fadeIn) gui.enabled = true;
	}
	
	public virtual void Update() {
		// An alpha of 0.5 draws a GUI texture as it is, so it is the faded-in value.
		Color c = gui.color;
		c.a = Mathf.MoveTowards(c.a, fadeIn ? 0.5f : 0, Time.deltaTime * fadeSpeed);
		gui.color = c;
		if (c.a == 0) gui.enabled = false;
	}
}

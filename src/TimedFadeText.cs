/*
 * Shows a message at full alpha for showTime seconds after Fade, then lowers alpha by fadeSpeed
 * per second. With the defaults it stays 3 seconds, then fades over 1.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(GUIText))]
public class TimedFadeText : MonoBehaviour {
	public float showTime = 3.0f;
	public float fadeSpeed = 1.0f;
	private GUIText gui;
	private float fadeTime;
	
	public virtual void Awake() {
		gui = GetComponent<GUIText>();
	}
	
	public virtual void Fade(string text) {
		gui.text = text;
		Color c = gui.color;
		c.a = 1;
		gui.color = c;
		fadeTime = Time.time + showTime;
	}
	
	public virtual void Update() {
		if (Time.time < fadeTime) return;
		Color c = gui.color;
		c.a = Mathf.MoveTowards(c.a, 0, Time.deltaTime * fadeSpeed);
		gui.color = c;
	}
}

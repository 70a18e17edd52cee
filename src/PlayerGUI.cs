/*
 * Groups the HUD's GUIText and GUITexture references for the Inspector. It also keeps runtime-only
 * values out of serialization: an oxygen fade helper, scope aspect and position, and widths for
 * the health and oxygen bars.
 */
using UnityEngine;

[System.Serializable]
public class PlayerGUI {
	public GUIText enemiesGUI;
	public GUIText bossesGUI;
	public GUIText itemsGUI;
	
	public GUIText scoreGUI;
	
	public GUITexture healthGUI;
	public GUITexture oxigenGUI;
	public GUIText livesGUI;
	
	public GUIText burstModeGUI;
	public GUIText bulletsLeftGUI;
	public GUIText clipsGUI;
	
	public GUITexture weaponGUI;
	public GUITexture crosshairGUI;
	
	public GUITexture scopeGUI;
	public GUIText infoTextGUI;
	
	/// <summary>
	/// NonSerialized keeps these runtime values out of saved scene data.
	/// </summary>
	[System.NonSerialized]
	public FadeGUITexture oxigenFadeGUI;
	
	[System.NonSerialized]
	public float scopeAspect;
	[System.NonSerialized]
	public Vector3 scopePosition;
	[System.NonSerialized]
	public float healthGUIWidth = 0.0f;
	[System.NonSerialized]
	public float oxigenGUIWidth = 0.0f;
}

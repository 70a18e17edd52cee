/*
 * Serializable Inspector entry for one weapon: the gun, whether it is held, clip limit, names,
 * textures, and drop settings.
 */
using UnityEngine;

[System.Serializable]
public class Weapons {
	public UniversalGun weapon;
	public bool hasWeapon = true;
	public int weaponMaxClips = 5;
	
	public string weaponName = "M16A2";
	public string ammoName = "M16A2 clips";
	
	public Texture weaponTexture;
	public Texture crosshairTexture;
	
	public Rigidbody droppableWeapon;
	public Transform dropPosition;
	public float dropSpeed = 3.0f;
}

/*
 * DamageInfo bundles one hit's amount, direction and explosion and heavy-damage flags, all set
 * through its constructor. PlayerHealth holds Inspector settings for hit points, regeneration,
 * underwater oxygen, lives, death handling and sound clips. It also has NonSerialized runtime
 * fields for the damage effect object, its audio source and volumes.
 */
using UnityEngine;

[System.Serializable]
public class DamageInfo {
	/// <summary>
	/// Every field is NonSerialized, so instances carry data only at runtime.
	/// </summary>
	[System.NonSerialized]
	public float damage;
	[System.NonSerialized]
	public Vector3 direction;
	[System.NonSerialized]
	public bool explosion;
	[System.NonSerialized]
	public bool heavyDamage;
	
	public DamageInfo(float damage, Vector3 direction, bool explosion, bool heavyDamage) {
		this.damage = damage;
		this.direction = direction;
		this.explosion = explosion;
		this.heavyDamage = heavyDamage;
	}
}

[System.Serializable]
public class PlayerHealth {
	public float maximumHitPoints = 100.0f;
	/// <summary>
	/// Starts equal to maximumHitPoints at 100.
	/// </summary>
	public float hitPoints = 100.0f;
	public bool regenerateHealth = true;
	public float regeneratingSpeed = 2.0f;
	[System.NonSerialized]
	public float currAmount;
	
	[System.NonSerialized]
	public GameObject damageFXgo;
	[System.NonSerialized]
	public AudioSource damageFXau;
	[System.NonSerialized]
	public float currFXVolume = 1.0f;
	[System.NonSerialized]
	public float currListenerVolume = 1.0f;
	
	public bool underwaterDamage = true;
	public float maxOxigenAmount = 100.0f;
	/// <summary>
	/// Starts full, matching maxOxigenAmount.
	/// </summary>
	public float oxigenAmount = 100.0f;
	public float oxigenSpeed = 5.0f;
	
	public int lives = 5;
	public Transform deadReplacement;
	public float deadOffsetY;
	public float deadTime = 3.0f;
	public bool deathHidesGUI = true;
	public bool deathSlowsTime = true;
	[System.NonSerialized]
	public bool explosion = false;
	
	public AudioClip painLittle;
	public AudioClip painBig;
	public AudioClip gaspLittle;
	public AudioClip gaspBig;
	public AudioClip breathSound;
	public AudioClip damageFX;
	public AudioClip explosionFX;
	public AudioClip[] dieSound;
}

/*
 * Fires hitscan shots and reloads from spare clips. Update reads the fire and scope buttons only
 * when the root object has a Player; otherwise Fire is called from outside. Fire spends rounds and
 * raycasts, sending damage to the root of whatever it hits. An empty clip starts the Reload
 * coroutine, which blocks firing for reloadTime and then refills the clip.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A hitscan gun on a weapon object. On the player it reads the fire and scope buttons; an AI
/// broadcasts Fire every frame of a burst.
/// </summary>
[System.Serializable]
public class UniversalGun : MonoBehaviour {
	public int bulletsPerClip = 30;
	public int bulletsLeft = 30;
	public int clips = 5;
	public float reloadTime = 2.0f;
	public float damage = 10.0f;
	public float range = 100.0f;
	public float fireRate = 0.1f;
	/// <summary>
	/// Rounds that one shot fires.
	/// </summary>
	public int burstMode = 1;
	public Texture scopeTexture;
	
	[HideInInspector] public bool inScope;
	[HideInInspector] public bool shoot;
	
	private Player player;
	private float nextFireTime;
	private bool reloading;
	
	public virtual void Awake() {
		// Null on an AI's gun, which turns off Update's input reading.
		player = transform.root.GetComponent<Player>();
	}
	
	public virtual void OnDisable() {
		// Deactivating the weapon stops a running Reload.
		reloading = false;
	}
	
	public virtual void Update() {
		if (player == null) return;
		if (Input.GetButton("Fire1")) Fire();
		if (Input.GetButtonDown("Fire2") && scopeTexture != null) {
			inScope = !inScope;
			transform.root.BroadcastMessage(inScope ? "ShowOptics" : "HideOptics", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public virtual void Fire() {
		// fireRate spaces the calls that fire: at 0.1, at most ten calls a second fire.
		if (reloading || Time.time < nextFireTime) return;
		if (bulletsLeft == 0) {
			shoot = false;
			if (clips > 0) StartCoroutine(Reload());
			return;
		}
		shoot = true;
		nextFireTime = Time.time + fireRate;
		// One call fires burstMode rounds but stops when the clip runs out: burstMode 3 with 2
		// left fires 2.
		for (int i = 0; i < burstMode && bulletsLeft > 0; i++) {
			bulletsLeft--;
			RaycastHit hit;
			if (Physics.Raycast(transform.position, transform.forward, out hit, range))
				hit.transform.root.SendMessage("ApplyDamage", new DamageInfo(damage, transform.forward, false, false), SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public virtual IEnumerator Reload() {
		if (reloading || clips == 0 || bulletsLeft == bulletsPerClip) yield break;
		reloading = true;
		shoot = false;
		transform.root.SendMessage("Reloading", reloadTime, SendMessageOptions.DontRequireReceiver);
		yield return new WaitForSeconds(reloadTime);
		// A whole clip is used whatever was left in the old one: 5 of 30 left with 5 clips becomes
		// 30 with 4 clips.
		clips--;
		bulletsLeft = bulletsPerClip;
		reloading = false;
	}
	
	public virtual int GetBulletsLeft() {
		return bulletsLeft;
	}
	
	public virtual int GetClips() {
		return clips;
	}
}

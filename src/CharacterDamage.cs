/*
 * Tracks a character's hit points, applying hits, regeneration and drowning damage each frame, and
 * runs death and optional respawn. ApplyDamage and UnderwaterDamage lower hitPoints, and either
 * one starts the Detonate coroutine when it reaches zero. Detonate sets isDead so later damage is
 * ignored, updates kill counters and spawns a corpse that copies the pose. It then destroys the
 * object, or hides it, moves it to the current respawn point and restores it. Pain and gasp clips
 * share gotHitTimer so they never overlap. HideCharacter(true) must run before
 * HideCharacter(false), because the second call reuses the behaviours cached by the first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Character Damage")]
public class CharacterDamage : MonoBehaviour
{
	public float maximumHitPoints = 100;
	/// <summary>
	/// Every change to this value is clamped to the range 0 to maximumHitPoints.
	/// </summary>
	public float hitPoints = 100;
	public bool regenerateHealth = true;
	public float regeneratingSpeed = 2f;
	public bool underwaterDamage = true;
	public float maxUnderwaterTime = 30;
	public float underwaterDamageSpeed = 5f;
	
	public Transform deadReplacement;
	public AudioClip painLittle;
	public AudioClip painBig;
	public AudioClip gaspLittle;
	public AudioClip gaspBig;
	public AudioClip[] dieSound;
	
	public bool respawn = false;
	public float respawnTime = 5;
	public int lives = 5;
	
	public bool isEnemy = true;
	public bool isBoss = false;
	public int score = 0;
	public bool showScoreInfo = false;
	
	[HideInInspector] public bool isDead = false;
	[HideInInspector] public float deathTime;
	[HideInInspector] public GameObject respawnObject = null;
	
	private Transform t;
	private Transform player;
	private CharacterController controller=null;
	private UnderwaterEffects underwaterScript=null;
	private bool underWater = false;
	private float underwaterTimer = 0;
	/// <summary>
	/// No new pain or gasp clip plays before this time. The starting value of -1 lets the first
	/// clip play at once.
	/// </summary>
	private float gotHitTimer = -1;
	private int weaponIndex;
	/// <summary>
	/// This is the AudioSource volume read in Start. One-shot clips are played with a scale of
	/// 1/vol, so a vol of 0.5 gives a scale of 2.
	/// </summary>
	float vol;
	private Behaviour[] coms;
	
	public virtual void OnEnable()
	{
		t = transform;
		// Re-enabling a dead character restores full health and turns back on the player and
		// controller collisions that Detonate switched off.
		if(isDead)
		{
			hitPoints = maximumHitPoints;
			if(player!=null) Physics.IgnoreCollision(player.root.collider, collider, false);
			if(controller!=null) controller.detectCollisions = true;
			isDead = false;
		}
		// This runs on every enable, so a reused or respawned character separates from any
		// character it appears on top of.
		StartCoroutine(CheckCollisions());
	}
	
	public virtual void Start()
	{
		player = LevelStatus.playerObject.transform;
		controller = GetComponent<CharacterController>();
		underwaterScript = FindObjectOfType(typeof(UnderwaterEffects)) as UnderwaterEffects;
		vol = audio.volume;
	}
	
	
	public virtual void Update()
	{
		// Underwater when the collider's top (its world-space bounds centre plus half its height)
		// is below the water level.
		if(underwaterScript!=null)
			underWater =  collider.bounds.size.y*0.5f + 
						collider.bounds.center.y < underwaterScript.waterLevel;
		
		// UnderwaterDamage also handles regeneration, so it is called when either feature is on.
		if(regenerateHealth || underwaterDamage)
			UnderwaterDamage();
	}
	
	
	public virtual void ApplyDamage (DamageInfo damageInfo)
	{
		// Dead characters ignore further hits, so a second Detonate is not started.
		if(hitPoints <= 0 || isDead)
			return;
		
		hitPoints -= damageInfo.damage;
		hitPoints = Mathf.Clamp(hitPoints, 0, maximumHitPoints);
		
		// A hit is heavy if health falls below 20% of the maximum or the damage itself exceeds
		// 20%. With a maximum of 100 and 50 hp, a damage of 25 is heavy, while a damage of 10 that
		// leaves 40 is light.
		if(hitPoints < maximumHitPoints*0.2f || damageInfo.damage>maximumHitPoints*0.2f)
		{
			damageInfo.heavyDamage = true;
			if(painBig!=null && Time.time > gotHitTimer)
			{
				audio.PlayOneShot(painBig, 1f / vol);
				// The next clip is allowed after 2 to 3 clip lengths, so a 0.5 s clip blocks new
				// clips for 1 to 1.5 s.
				gotHitTimer = Time.time + UnityEngine.Random.Range(painBig.length*2 , painBig.length*3);
			}
		}
		else
		{
			damageInfo.heavyDamage = false;
			if(painLittle!=null && Time.time > gotHitTimer)
			{
				audio.PlayOneShot(painLittle, 1f / vol);
				gotHitTimer = Time.time + UnityEngine.Random.Range(painLittle.length*2 , painLittle.length*3);
			}
		}
		
		// A fatal hit starts death. A non-fatal hit with a direction plays the damage animation.
		if(hitPoints <= 0)
			StartCoroutine(Detonate(damageInfo));
		else if(damageInfo.direction!=Vector3.zero)
			SendMessage("PlayDamageAnim", damageInfo, SendMessageOptions.DontRequireReceiver);
	}
	
	
	public virtual void UnderwaterDamage()
	{
		if(hitPoints <= 0 || isDead)
			return;
		
		if(regenerateHealth)
		{
			// Health regenerates unless the character is submerged with its air used up. With
			// maxUnderwaterTime at 30, it keeps regenerating for the first 30 s underwater.
			if(underwaterTimer < maxUnderwaterTime || !underWater)
			{
				hitPoints += Time.deltaTime * regeneratingSpeed;
				hitPoints = Mathf.Clamp(hitPoints, 0, maximumHitPoints);
			}
		}
		
		// Once air runs out, the character loses underwaterDamageSpeed hp per second. At the
		// default of 5, drowning from 100 hp takes 20 s.
		if(underwaterDamage && underWater && underwaterTimer >= maxUnderwaterTime)
		{
			hitPoints -= Time.deltaTime * underwaterDamageSpeed;
			hitPoints = Mathf.Clamp(hitPoints, 0, maximumHitPoints);
			
			if(gaspBig!=null && gaspLittle!=null && Time.time > gotHitTimer)
			{
				if(hitPoints < maximumHitPoints*0.2f)
				{
					audio.PlayOneShot(gaspBig, 1f / vol);
					gotHitTimer = Time.time + UnityEngine.Random.Range(gaspBig.length*2 , gaspBig.length*3);
				}
				else
				{
					audio.PlayOneShot(gaspLittle, 1f / vol);
					gotHitTimer = Time.time + UnityEngine.Random.Range(gaspLittle.length*2 , gaspLittle.length*3);
				}
			}
			
			// StopAttack is sent every frame while the character is drowning.
			SendMessage("StopAttack", SendMessageOptions.DontRequireReceiver);
			
			if(hitPoints <= 0)
				StartCoroutine(Detonate(new DamageInfo(0, Vector3.zero, false, true)));
		}
		
		// The timer counts up only while submerged and below the limit, and resets on surfacing.
		// If underwaterDamage is off, the timer is left unchanged.
		if(underwaterDamage && underWater && underwaterTimer < maxUnderwaterTime)
			underwaterTimer += Time.deltaTime;
		else if(underwaterDamage && !underWater)
			underwaterTimer = 0;
	}
	
	
	public virtual void Detonate()
	{
		hitPoints = 0;
		StartCoroutine(Detonate(new DamageInfo(0, Vector3.zero, false, true)));
	}
	
	public virtual IEnumerator Detonate(DamageInfo damageInfo)
	{
		// This guard makes the death sequence run once, even if both damage paths reach zero.
		if(isDead)
			yield break;
		
		isDead = true;
		
		// Notifies the object registered through SetRespawn that this character is gone.
		if(respawnObject!=null)
			respawnObject.SendMessage("RemoveEnemy", gameObject, SendMessageOptions.DontRequireReceiver);
		
		if(isEnemy)
			GameStatus.enemiesKilled++;
		
		if(isBoss)
			GameStatus.bossesKilled++;
		
		// Each death decrements exactly one of the two alive counters.
		if(isEnemy || isBoss)
			LevelStatus.enemyAliveCount--;
		else
			LevelStatus.friendAliveCount--;
		
		if(LevelStatus.player!=null)
			StartCoroutine(LevelStatus.player.levelStateMachine.LevelScore(score, showScoreInfo));
		
		if(dieSound.Length!=0)
			AudioSource.PlayClipAtPoint(dieSound[UnityEngine.Random.Range(0, dieSound.Length)], 
										t.position, vol);
		
		if(controller!=null) controller.detectCollisions = false;
		if(player!=null) Physics.IgnoreCollision(player.root.collider, collider, true);
		
		// The wait of deathTime happens only for non-explosion hits with a direction, so the death
		// animation can play before the corpse appears.
		if(!damageInfo.explosion && damageInfo.direction!=Vector3.zero)
		{
			SendMessage("PlayDamageAnim", damageInfo, SendMessageOptions.DontRequireReceiver);
			yield return new WaitForSeconds(deathTime);
		}
		
		if(deadReplacement!=null)
		{
			// The corpse takes this character's pose and materials, and receives the last weapon
			// index.
			Transform corpse = Spawner.Spawn(deadReplacement.gameObject, t.position, t.rotation).transform;
			CopyTransformsRecurse(t, corpse);
			corpse.BroadcastMessage("SelectWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
		}
		
		// Lives are decremented per death, so a start value of 5 allows 4 respawns; the fifth
		// death destroys the object.
		if(!respawn)
		{
			Spawner.Destroy(gameObject);
			yield break;
		}
		
		
		lives = lives - 1;
		if(lives<=0)
		{
			Spawner.Destroy(gameObject);
			yield break;
		}
		
		// The character is hidden rather than destroyed, and HideCharacter leaves this component
		// enabled, so the coroutine keeps running.
		HideCharacter(true);
		
		t.position = Respawn.currentRespawn.transform.position;
		// Only the yaw of the respawn point is applied; the current pitch and roll are kept.
		float respawnYaw = Respawn.currentRespawn.transform.rotation.eulerAngles.y;
		Quaternion rotation = t.rotation;
		Vector3 angles = rotation.eulerAngles;
		angles.y = respawnYaw;
		rotation.eulerAngles = angles;
		t.rotation = rotation;
		
		yield return new WaitForSeconds(respawnTime);
		
		// Collision with the player stays off until the player is at least 1 unit away, measured
		// in 3D, so neither spawns inside the other.
		if(player!=null)
		{
			Physics.IgnoreCollision(player.root.collider, collider, true);
			
			float dist = Vector3.Distance(t.position, player.root.position);
			while(dist<1)
			{
				dist = Vector3.Distance(t.position, player.root.position);
				yield return null;
			}
			Physics.IgnoreCollision(player.root.collider, collider, false);
		}
		
		HideCharacter(false);
		
		if(controller!=null) controller.detectCollisions = true;
		
		// Pitch is reset to 1 on every audio source, including those on inactive children.
		AudioSource[] audios = GetComponentsInChildren<AudioSource>(true);
		foreach(var source in audios)
			source.pitch = 1;
		
		hitPoints = maximumHitPoints;
		SendMessage("IsDead", SendMessageOptions.DontRequireReceiver);
		BroadcastMessage("SelectWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
		StartCoroutine(Respawn.currentRespawn.FireEffect());
		// isDead is cleared last, so damage is ignored for the whole respawn.
		isDead = false;
	}
	
	
	public virtual void SetRespawn(GameObject respawn)
	{
		respawnObject = respawn;
	}
	
	
	public virtual IEnumerator CheckCollisions()
	{
		var characters = new List<Transform>();
		var overlapping = new List<Transform>();
		
		var friends = GameObject.FindGameObjectsWithTag("Friend");
		foreach(var friend in friends)
			characters.Add(friend.transform.root);
		
		var enemies = GameObject.FindGameObjectsWithTag("Enemy");
		foreach(var enemy in enemies)
			characters.Add(enemy.transform.root);
		
		if(characters.Count==0)
			yield break;
		
		// Distance is measured on the horizontal plane by copying this character's y. Characters
		// within 1 unit have their collision with this one ignored.
		foreach(Transform character in characters)
		if(character!=t && character.collider!=null)
		{
			Vector3 flatPosition = character.position;
			flatPosition.y = t.position.y;
			if(Vector3.Distance(t.position, flatPosition)<=1)
			{
				Physics.IgnoreCollision(character.collider, this.collider, true);
				overlapping.Add(character);
			}
		}
		
		if(overlapping.Count==0)
			yield break;
		
		// Every 0.3 s, collision is restored with characters that have moved beyond 1 unit, and
		// destroyed entries are dropped. The loop ends when none remain.
		while(overlapping.Count>0)
		{
			for(int i=0; i<overlapping.Count; i++)
			if(overlapping[i]!=null)
			{
				Vector3 flatPosition = overlapping[i].position;
				flatPosition.y = t.position.y;
				if(Vector3.Distance(t.position, flatPosition)>1)
				{
					if(overlapping[i].gameObject.activeSelf)
						Physics.IgnoreCollision(overlapping[i].collider, this.collider, false);
					overlapping.RemoveAt(i);
				}
			}
			else
				overlapping.RemoveAt(i);
			
			yield return new WaitForSeconds(0.3f);
		}
	}
	
	
	public virtual void HideCharacter(bool hide)
	{
		// Components are cached only when hiding, so unhiding restores exactly the set that was
		// disabled.
		if(hide == true)
			coms = GetComponents<Behaviour>();
		
		foreach(var com in coms)
			if(com!=this)
				com.enabled = !hide;
		
		// Only direct children are toggled; deeper descendants follow through the hierarchy.
		for(int j=0; j<t.childCount; j++)
			t.GetChild(j).gameObject.SetActive(!hide);
	}
	
	
	public virtual void CopyTransformsRecurse(Transform src, Transform dst)
	{
		// Corpse parts do not collide with this character's collider.
		if(dst.collider!=null && src.gameObject.activeInHierarchy)
			Physics.IgnoreCollision(dst.collider, collider);
		
		dst.position = src.position;
		dst.rotation = src.rotation;
		// An inactive source part hides the matching corpse part. Otherwise the corpse part takes
		// the source's material.
		if(dst.renderer!=null)
			if(!src.gameObject.activeSelf)
				dst.gameObject.SetActive(false);
			else
				dst.renderer.material = src.renderer.material;
		
		for(int i=0; i<dst.childCount; i++)
		{
			Transform child = dst.GetChild(i);
			// Parts are matched by child name. Corpse children with no match keep their spawned
			// pose.
			Transform curSrc = src.Find(child.name);
			if(curSrc!=null)
				CopyTransformsRecurse(curSrc, child);
		}
	}
	
	
	public virtual void SelectWeapon(int index)
	{
		// The weapon index received through the SelectWeapon message is stored for the corpse and
		// for respawn.
		weaponIndex = index;
	}
}

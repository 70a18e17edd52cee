/*
 * Drives an animal as a coroutine state machine on top of a CharacterController and
 * CharacterMotor. OnEnable resets state through IsDead and starts FindPlayer, which hands over to
 * Patrol. Patrol walks waypoints and, on sighting a hostile target, either flees through
 * StopAttack or runs AttackPlayer; a friendly animal follows the player through GoTogether. Those
 * loops in turn call Shoot, Retreat and SearchPlayer, and steer only by setting facingDirection,
 * the motor's speed cap and its move input, while Update turns the body and handles water, falls,
 * idle clips and clips for rigs with no locomotion system. Start caches components and registers
 * the clip names that the other methods look up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
[RequireComponent(typeof(CharacterController))]
[AddComponentMenu("Shooter Engine/Enemy/Animal AI")]

public class AnimalAI : MonoBehaviour
{
	/// <summary>
	/// Set while a hostile target is in sight during patrol or attack, and cleared when the target
	/// is gone or inactive and on disable. Update stops idling while it is true.
	/// </summary>
	[HideInInspector]
	public bool wasDetected = false;
	/// <summary>
	/// Raised when Shoot begins. Shoot lowers it at its end unless jumpWhenAttack is set; in that
	/// case AttackPlayer lowers it once the target is beyond jumpRange. SearchPlayer holds back
	/// barks while it is set.
	/// </summary>
	[HideInInspector]
	public bool attack = false;
	/// <summary>
	/// True while StopAttack's flee timer runs. Most loops break out, or switch to panic-running
	/// between waypoints, while it is set.
	/// </summary>
	[HideInInspector]
	public bool danger = false;
	/// <summary>
	/// Set while PlayDamageAnim plays a reaction. Shoot does nothing while it is set and aborts its
	/// attack clip if it becomes set mid-attack.
	/// </summary>
	[HideInInspector]
	public bool busy = false;
	/// <summary>
	/// Flat direction that UpdateFacingDirection turns the body toward. RotateTowards and
	/// MoveTowards write it, with its length capped at 1.
	/// </summary>
	[HideInInspector]
	public Vector3 facingDirection;
	
	Transform t;
	Animation a;
	/// <summary>
	/// Closest visible hostile from FindClosest. It keeps its last value when none is visible, so
	/// every use tests it for null and active state.
	/// </summary>
	Transform target = null;
	Transform player;
	CharacterController controller;
	CharacterMotor cm;
	CharacterDamage cd;
	NavMeshAgent agent;
	HeadLookController headLookControl;
	WaterInteractions waterScript;
	UnderwaterEffects underwaterScript;	
	FootPrints footprintsScript;
	LegAnimator la;

	/// <summary>
	/// Patrol destination when the waypoint group has no waypoints.
	/// </summary>
	Vector3 initialPosition;
	/// <summary>
	/// Next A* waypoint, written only through CurrentWaypoint and reset to the body's position in
	/// IsDead.
	/// </summary>
	Vector3 currentWaypoint;
	float velocityMagnitude;
	/// <summary>
	/// Base idle pause at a waypoint. Each visited waypoint's pauseTime overwrites it, and Idle
	/// scales it by 0.75–1.25.
	/// </summary>
	float patrolPauseTime = 10.0f;
	/// <summary>
	/// Length of the opening part of a search in SearchPlayer during which the target's live
	/// position is followed.
	/// </summary>
	float intuitiveSearchTime = 4.0f;
	/// <summary>
	/// Each timer holds the Time.time at which its action is next allowed. Starting at -1 lets the
	/// first action happen at once.
	/// </summary>
	float internalRepathTimer = -1;
	float panicTimer = -1;
	float panicRepathTimer = -1;
	float barkTimer = -1;
	float growlTimer = -1;
	float attackTimer = -1;
	
	/// <summary>
	/// Latched once a friendly animal sees the player, so it keeps following without line of sight
	/// until GoTogether clears it.
	/// </summary>
	bool playerDetected = false;
	/// <summary>
	/// Set from lookFrom's tag in Start. It selects which side FindClosest treats as hostile.
	/// </summary>
	bool friendly = false;
	bool inWater = false;
	bool underWater = false;
	bool grounded = true;
	bool waiting = false;
	/// <summary>
	/// Set within 5 units of the player in GoTogether and cleared beyond 15.
	/// </summary>
	bool reached = false;
	/// <summary>
	/// True while a voice clip or an idle sound plays, so barks, growls, panic and attack sounds
	/// never start on top of it.
	/// </summary>
	bool playing = false;
	
	AnimationClip attackAnimation = null;
	/// <summary>
	/// AudioSource volume captured at Start and used as the base for every sound, because idle and
	/// step sounds overwrite audio.volume.
	/// </summary>
	float vol;

	/// <summary>
	/// walkSpeed and runSpeed go to SetSpeed. They also separate walk from run when clips and step
	/// sounds are chosen.
	/// </summary>
	public AIMovement animalMovement = new AIMovement();
	public string locomotionAnim = "locomotion";
	public AnimalNoLocomotion animalNoLocomotion = new AnimalNoLocomotion();
	public bool useAttackAnim = false;
	public AnimationClip[] attackAnim;
	public Transform attackAnimSpine;
	public bool stopWhenAttack = false;
	public bool jumpWhenAttack = true;
	public AnimalJumping animalJumping = new AnimalJumping();
	public float sightRange = 40;
	/// <summary>
	/// Chance, clamped to 0–1, that sighting a target makes the animal flee instead of attack.
	/// </summary>
	public float fleeProbability = 0;
	public float minFleeTime = 15;
	public float attackRange = 20;
	public float attackAngle = 10;
	public float jumpRange = 2.5f;
	public float retreatProbability = 0;
	public bool retreatBackwards = true;
	public float retreatDistance = 3;
	/// <summary>
	/// How long SearchPlayer hunts a lost hostile target. A lost player, for a friendly animal,
	/// uses 60–119 s instead.
	/// </summary>
	public float searchTimeMin = 30;
	public float searchTimeMax = 60;
	public string waypointsGroupName = "Shared";
	public float pickNextWaypointDistance = 2;
	public Transform lookFrom;
	/// <summary>
	/// Layers that the sight line in CanSeeTarget can hit. A target counts as seen only when it is
	/// the first thing hit.
	/// </summary>
	public LayerMask lookFromLayerMask = -1;
	public AnimalIdle animalIdle = new AnimalIdle();
	public AnimalDamage animalDamage = new AnimalDamage();
	public AudioClip[] walkSounds;
	public AudioClip[] runSounds;
	public AudioClip[] panicSound;
	public float panicInterval = 6;
	public float panicRepathInterval = 1;
	public AudioClip[] barkSound;
	public float barkInterval = 3;
	public AudioClip[] growlSound;
	public float growlInterval = 6;
	public AudioClip[] attackSound;
	public float attackInterval = 1;
	/// <summary>
	/// Layers the downward ray in GridProjection hits when it places destinations on the ground.
	/// </summary>
	public LayerMask gridProjectionMask;
	public AnimalPathType usePathfinding = AnimalPathType.None;
	/// <summary>
	/// Seconds between NavMeshAgent destination updates, jittered by 0.75–1.25; 0.5 gives
	/// 0.375–0.625 s.
	/// </summary>
	public float internalRepathRate = 0.5f;

	/// <summary>
	/// Caches components, sets the animal's side from its tag and prepares animation state. Layers
	/// keep overlays above base clips: 1 for jump and idle clips on no-locomotion rigs, 2 for
	/// spine-masked attack and idle clips, and 100 for damage clips on no-locomotion rigs.
	/// </summary>
	public virtual void Start ()
	{
		t = GetComponent<Transform>();
		a = GetComponent<Animation>();
		initialPosition = t.position;
		
		// A lookFrom tagged neither way leaves friendly at false.
		if (lookFrom.gameObject.tag == "Enemy")
			friendly = false;
		else if (lookFrom.gameObject.tag == "Friend")
			friendly = true;
		
		// Read once, so LevelStatus.playerObject must already be set when this runs.
		player = LevelStatus.playerObject.transform;
		controller = GetComponent<CharacterController>();
		cm = GetComponent<CharacterMotor>();
		cd = GetComponent<CharacterDamage>();
		agent = GetComponent<NavMeshAgent>();
		if (agent != null)
		{
			// The agent only plans paths and the CharacterMotor moves the body. FindPath copies
			// the body's position back into the agent.
			agent.updatePosition = false;
			agent.updateRotation = false;
		}
		headLookControl = GetComponent<HeadLookController>();
		waterScript = GetComponentInChildren<WaterInteractions>();
		// The scene's underwater effect, if any, supplies waterLevel.
		underwaterScript = (UnderwaterEffects)FindObjectOfType(typeof(UnderwaterEffects));
		footprintsScript = GetComponentInChildren<FootPrints>();
	
		// Rigs without a locomotion system hand their foot transforms to the footprint script and
		// turn off its alternative flag. Update then broadcasts FootPrint with the chosen foot
		// itself.
		if (animalNoLocomotion.hasNoLocomotion && footprintsScript != null)
		{
			footprintsScript.leftFoot = animalNoLocomotion.leftFoot;
			footprintsScript.rightFoot = animalNoLocomotion.rightFoot;
			footprintsScript.alternative = false;
		}
		
		// vol keeps the inspector volume here because later code rewrites audio.volume.
		audio.loop = false;
		vol = audio.volume;
		
		if (attackAnim.Length != 0 && useAttackAnim)
		{
			foreach (var ac in attackAnim)
			{
				// Each attack clip must already exist in the Animation component under its own
				// name. A copy named name plus "UpperBody" is added and masked to the spine when
				// one is set; Shoot and IsDead use this derived name.
				a.AddClip(a[ac.name].clip, ac.name + "UpperBody");
				if (attackAnimSpine != null)
					a[ac.name + "UpperBody"].AddMixingTransform(attackAnimSpine);
				a[ac.name + "UpperBody"].wrapMode = WrapMode.Once;
				if (attackAnimSpine != null || animalNoLocomotion.hasNoLocomotion)
					a[ac.name + "UpperBody"].layer = 2;
			}
		}
	
		// Any jump clip turns on jump and fall tracking in Update. grounded starts false, so the
		// first grounded frame takes the landing branch.
		if (animalJumping.jumpAnim.Length != 0)
		{
			foreach (var jumpClip in animalJumping.jumpAnim)
			{
				a[jumpClip.name].wrapMode = WrapMode.ClampForever;
				if (animalNoLocomotion.hasNoLocomotion)
					a[jumpClip.name].layer = 1;
			}
			animalJumping.doJumping = true;
			grounded = false;
		}

		// Idle clips are registered as "idleAnimation" plus their slot index, and null slots are
		// skipped. idleSounds shares these indices, so idleSounds[b] goes with idleAnim[b].
		if (animalIdle.idleAnim.Length != 0)
		{
			for (int b = 0 ; b < animalIdle.idleAnim.Length; b++)
			{
				if (animalIdle.idleAnim[b] != null)
				{
					a.AddClip(animalIdle.idleAnim[b], "idleAnimation" + b);
					if (animalIdle.idleAnimSpine != null)
					{
						a["idleAnimation" + b].AddMixingTransform(animalIdle.idleAnimSpine);
						a["idleAnimation" + b].layer = 2;
					}
					else if (animalNoLocomotion.hasNoLocomotion)
						a["idleAnimation" + b].layer = 1;
					a["idleAnimation" + b].wrapMode = WrapMode.ClampForever;
					animalIdle.doWaiting = true;
				}
			}
		}
		
		// Each set of impact, heavy impact or death clips needs back, left and right clips. If any
		// side is empty, the front array is emptied, and later code reads an empty front array as
		// "set absent". For example, an empty impactLeft gives impactFront length 0, so no light
		// impact clips are registered.
		if (animalDamage.impactBack.Length == 0 || animalDamage.impactLeft.Length == 0 || animalDamage.impactRight.Length == 0)
			animalDamage.impactFront = new AnimationClip[0];
			
		if (animalDamage.impactHeavyBack.Length == 0 || animalDamage.impactHeavyLeft.Length == 0 || animalDamage.impactHeavyRight.Length == 0)
			animalDamage.impactHeavyFront = new AnimationClip[0];
			
		if (animalDamage.deathBack.Length == 0 || animalDamage.deathLeft.Length == 0 || animalDamage.deathRight.Length == 0)
			animalDamage.deathFront = new AnimationClip[0];
		
		if (animalDamage.impactFront.Length != 0)
		{
			SetupAnimations(animalDamage.impactFront, "impactFront", false);
			SetupAnimations(animalDamage.impactBack, "impactBack", false);
			SetupAnimations(animalDamage.impactLeft, "impactLeft", false);
			SetupAnimations(animalDamage.impactRight, "impactRight", false);
		}

		if (animalDamage.impactHeavyFront.Length != 0)
		{
			SetupAnimations(animalDamage.impactHeavyFront, "impactHeavyFront", false);
			SetupAnimations(animalDamage.impactHeavyBack, "impactHeavyBack", false);
			SetupAnimations(animalDamage.impactHeavyLeft, "impactHeavyLeft", false);
			SetupAnimations(animalDamage.impactHeavyRight, "impactHeavyRight", false);
		}		
		
		if (animalDamage.deathFront.Length != 0)
		{
			SetupAnimations(animalDamage.deathFront, "deathFront", false);
			SetupAnimations(animalDamage.deathBack, "deathBack", false);
			SetupAnimations(animalDamage.deathLeft, "deathLeft", false);
			SetupAnimations(animalDamage.deathRight, "deathRight", false);
		}
		
		// Clips now play only when code asks for them.
		a.playAutomatically = false;
		
		// No-locomotion rigs loop their stand, walk and run clips for Update to crossfade. Other
		// rigs rely on a LegAnimator, which must be present.
		if (animalNoLocomotion.hasNoLocomotion)
		{
			if (animalNoLocomotion.standingAnim != null)
				a[animalNoLocomotion.standingAnim.name].wrapMode = WrapMode.Loop;
				
			if (animalNoLocomotion.walkAnim != null)
				a[animalNoLocomotion.walkAnim.name].wrapMode = WrapMode.Loop;
				
			if (animalNoLocomotion.runAnim != null)
				a[animalNoLocomotion.runAnim.name].wrapMode = WrapMode.Loop;
		}
		else
		{
			la = GetComponent<LegAnimator>();
			la.startAutomatically = true;
		}
	}
	
	/// <summary>
	/// Registers each clip under newName plus its index; two impactLeft clips become "impactLeft0"
	/// and "impactLeft1", which PlayDamageAnim rebuilds from a random index. ClampForever holds the
	/// last frame, and layer 100 puts damage above every other clip on no-locomotion rigs.
	/// </summary>
	public virtual void SetupAnimations (AnimationClip[] damageAnimations, string newName, bool additive)
	{
		for (var b = 0; b < damageAnimations.Length; b++)
		{
			a.AddClip(damageAnimations[b], newName + b);
			a[newName + b].wrapMode = WrapMode.ClampForever;
			
			if (additive)
				a[newName + b].blendMode = AnimationBlendMode.Additive;
			
			if (animalNoLocomotion.hasNoLocomotion)
				a[newName + b].layer = 100;
		}
	}
	
	/// <summary>
	/// IsDead clears every behaviour flag so the coroutine chain restarts from a clean state.
	/// </summary>
	public virtual void OnEnable ()
	{
		IsDead();
		StartCoroutine(FindPlayer());
	}
	
	public virtual void OnDisable ()
	{
		wasDetected = false;
		// OnEnable starts the loops again.
		StopAllCoroutines();
	}
	
	/// <summary>
	/// OnEnable runs before Start on the first enable. Yielding once lets Start cache t, player and
	/// the other components before Patrol uses them.
	/// </summary>
	public virtual IEnumerator FindPlayer ()
	{
		yield return Time.timeSinceLevelLoad > 0;
		StartCoroutine(Patrol());
	}
	
	/// <summary>
	/// Per-frame work beside the coroutines: turning the body, water state, jumps and falls, idle
	/// clip choice, and clips and footsteps for no-locomotion rigs.
	/// </summary>
	public virtual void Update ()
	{
		UpdateFacingDirection();
		velocityMagnitude = controller.velocity.magnitude;

		if (waterScript != null)
		{
			inWater = waterScript.inWater;
			if (footprintsScript != null)
				footprintsScript.inWater = inWater;
		}
		
		if (underwaterScript != null)
		{
			// With a water probe, its raycast point is compared with the water level. Without one,
			// the top of the capsule is used: position y 0, height 2 and center y 1 give 0 + 1 + 1
			// = 2.
			if (waterScript != null)	
				underWater = waterScript.raycastPos.y < underwaterScript.waterLevel;
			else
				underWater = t.position.y + controller.height * 0.5f + controller.center.y < underwaterScript.waterLevel;
				
			if (footprintsScript != null)
				footprintsScript.underWater = underWater;
		}
	
		if (usePathfinding == AnimalPathType.AStar)
			Debug.DrawLine(t.position, currentWaypoint, Color.blue);
		
		if (target != null && target.gameObject.activeInHierarchy)
		{
			Debug.DrawLine(t.position, target.position, Color.red);
			Debug.DrawRay(target.position, Vector3.up * 10, Color.red);
		}

		// A jump request starts a jump clip, and leaving the ground starts a fall timer. A fall
		// longer than fallTimeThreshold shows a jump clip as a falling pose and, if it lasts long
		// enough, arms a landing sound, an injury and death. Touching down applies these once and
		// returns to locomotion.
		if (animalJumping.doJumping)
		{
			// Shoot raises inputJump. It is cleared here and the jump is marked, so landing
			// restores locomotion even after a short airtime.
			if (cm.inputJump)
			{
				cm.inputJump = false;
				grounded = false;
				animalJumping.jump = true;
				animalJumping.jumpingAnimation = animalJumping.jumpAnim[Random.Range(0, animalJumping.jumpAnim.Length)];
				a.CrossFade(animalJumping.jumpingAnimation.name, 0.1f);
				// The clip starts at jumpTimeStart instead of 0 and holds its last frame until
				// landing.
				a[animalJumping.jumpingAnimation.name].time = animalJumping.jumpTimeStart;
				a[animalJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
			}
			else if (grounded && !cm.grounded)
				grounded = false;
			else if (!grounded && cm.grounded)
			{
				// Landing effects apply only after a real fall; a short hop just resets the timer.
				if (animalJumping.fallingTimer > animalJumping.fallTimeThreshold)
				{
					if (animalJumping.landSound)
					{
						if (animalJumping.landingSound != null && !inWater && !underWater)
							audio.PlayOneShot(animalJumping.landingSound, vol);
							
						animalJumping.landSound = false;
					}
					
					if (animalJumping.injured)
					{
						if (!underWater)
							BroadcastMessage("ApplyDamage", new DamageInfo(50, controller.velocity, false, false));
						
						animalJumping.injured = false;
					}
					
					if (animalJumping.dead)
					{
						if (!underWater)
							BroadcastMessage("ApplyDamage", new DamageInfo(150, Vector3.zero, false, false));
						
						animalJumping.dead = false;
					}
				}
				
				// Equivalent to jump or fallingTimer above the threshold. Only in those cases is a
				// jump clip playing, so only then is it replaced.
				if (animalJumping.jump || (!animalJumping.jump && animalJumping.fallingTimer > animalJumping.fallTimeThreshold))
				{
					if (!animalNoLocomotion.hasNoLocomotion)
						a.CrossFade(locomotionAnim, 0.1f);
					else
						a.Stop(animalJumping.jumpingAnimation.name);
				}
				
				animalJumping.fallingTimer = 0;
				animalJumping.jump = false;
				grounded = true;
			}
			else if (!grounded && animalJumping.fallingTimer < animalJumping.fallTimeThreshold)
			{
				animalJumping.fallingTimer += Time.deltaTime;
				if (animalJumping.fallingTimer >= animalJumping.fallTimeThreshold && !animalJumping.jump)
				{
					animalJumping.jumpingAnimation = animalJumping.jumpAnim[Random.Range(0, animalJumping.jumpAnim.Length)];
					a.CrossFade(animalJumping.jumpingAnimation.name, 0.2f);
					a[animalJumping.jumpingAnimation.name].time = animalJumping.jumpTimeStart;
					a[animalJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
				}
			}
			else if (!grounded && animalJumping.fallingTimer >= animalJumping.fallTimeThreshold)	
			{
				animalJumping.fallingTimer += Time.deltaTime;

				if (animalJumping.fallingTimer > 0.5f)
					animalJumping.landSound = true;
					
				if (animalJumping.fallingTimer > animalJumping.injuredTimeThreshold && animalJumping.fallingDamage)
					animalJumping.injured = true;
					
				if (animalJumping.fallingTimer > animalJumping.deadTimeThreshold && animalJumping.fallingDamage)
					animalJumping.dead = true;
			}
		}
		
		// Any movement, airtime, detection or danger stops idling and restarts the idle timer.
		// After idleTimeThreshold seconds of stillness, or once the current idle clip has run out,
		// a random idle clip and its matching sound start.
		if (animalIdle.doWaiting)
		{
			if (velocityMagnitude > 0.01f || !grounded || wasDetected || danger)
				StopIdle();

			if ((!waiting && Time.time > animalIdle.idleTimer + animalIdle.idleTimeThreshold) || (waiting && !(a[animalIdle.waitingAnimation].time < a[animalIdle.waitingAnimation].length)))
			{
				// Empty slots have no clip, so the pick is drawn again until it lands on a clip.
				int b;
				do b = Random.Range(0, animalIdle.idleAnim.Length);
				while (animalIdle.idleAnim[b] == null);
				animalIdle.waitingAnimation = a["idleAnimation" + b].name;
				a[animalIdle.waitingAnimation].time = 0;
				a.CrossFade(animalIdle.waitingAnimation, 0.3f);

				// With no sound for this slot, any playing sound stops and playing clears, so
				// voice sounds can play again.
				if (animalIdle.idleSounds.Length != 0 && animalIdle.idleSounds[b] != null)
				{
					audio.clip = animalIdle.idleSounds[b];
					audio.volume = vol;
					audio.Play();
					playing = true;
				}
				else
				{
					audio.Stop();
					playing = false;
				}

				waiting = true;
			}
		}
				
		// No-locomotion rigs stand below minMovementSpeed, walk while the speed cap is at most
		// walkSpeed, and run above it.
		if (animalNoLocomotion.hasNoLocomotion)
		{
			// Local velocity; a negative z plays the clip backwards while the body backs up.
			var v = t.InverseTransformDirection(controller.velocity);
			
			if (!(velocityMagnitude > animalMovement.minMovementSpeed))
				a.CrossFade(animalNoLocomotion.standingAnim.name, 0.3f);
			else if (!(cm.movement.maxForwardSpeed > animalMovement.walkSpeed))
			{
				a.CrossFade(animalNoLocomotion.walkAnim.name, 0.3f);
				// Playback rate follows actual speed over walkSpeed, clamped to 0.5–2. walkSpeed 2
				// at speed 1.5 gives 0.75, times speedMultiplier.
				a[animalNoLocomotion.walkAnim.name].speed = animalNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / animalMovement.walkSpeed, 0.5f, 2) * Mathf.Sign(v.z);
				
				// With both feet set, swapFoot alternates the prints between them.
				if (grounded && Time.time > animalNoLocomotion.footstepTimer)
				{
					if (animalNoLocomotion.leftFoot != null && animalNoLocomotion.swapFoot)
					{
						BroadcastMessage("FootPrint", animalNoLocomotion.leftFoot, SendMessageOptions.DontRequireReceiver);
						animalNoLocomotion.swapFoot = !animalNoLocomotion.swapFoot;
					}
					else if (animalNoLocomotion.rightFoot != null)
					{
						BroadcastMessage("FootPrint", animalNoLocomotion.rightFoot, SendMessageOptions.DontRequireReceiver);
						animalNoLocomotion.swapFoot = !animalNoLocomotion.swapFoot;
					}
					
					BroadcastMessage("OnFootStrike", SendMessageOptions.DontRequireReceiver);
					// The next step comes after half a clip cycle at the current rate: a 1 s clip
					// at rate 0.75 gives 0.5 × 1 / 0.75 ≈ 0.67 s.
					animalNoLocomotion.footstepTimer = Time.time + 0.5f * a[animalNoLocomotion.walkAnim.name].length / Mathf.Abs(a[animalNoLocomotion.walkAnim.name].speed);
				}
			}
			else if (!(cm.movement.maxForwardSpeed <= animalMovement.walkSpeed))
			{
				a.CrossFade(animalNoLocomotion.runAnim.name, 0.3f);
				a[animalNoLocomotion.runAnim.name].speed = animalNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / animalMovement.runSpeed, 0.5f, 2) * Mathf.Sign(v.z);
				
				if (grounded && Time.time > animalNoLocomotion.footstepTimer)
				{
					if (animalNoLocomotion.leftFoot != null && animalNoLocomotion.swapFoot)
					{
						BroadcastMessage("FootPrint", animalNoLocomotion.leftFoot, SendMessageOptions.DontRequireReceiver);
						animalNoLocomotion.swapFoot = !animalNoLocomotion.swapFoot;
					}
					else if (animalNoLocomotion.rightFoot != null)
					{
						BroadcastMessage("FootPrint", animalNoLocomotion.rightFoot, SendMessageOptions.DontRequireReceiver);
						animalNoLocomotion.swapFoot = !animalNoLocomotion.swapFoot;
					}
					
					BroadcastMessage("OnFootStrike", SendMessageOptions.DontRequireReceiver);
					animalNoLocomotion.footstepTimer = Time.time + 0.5f * a[animalNoLocomotion.runAnim.name].length / Mathf.Abs(a[animalNoLocomotion.runAnim.name].speed);
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the motor's forward speed cap, reduced by waterMultiplier in deep water or under water.
	/// At or below minMovementSpeed it clears the move input instead and leaves the cap unchanged;
	/// Idle and RotateTowards stop the body this way.
	/// </summary>
	public virtual void SetSpeed (float speed)
	{
		if (cm == null)
			return;
	
		if (!(speed > animalMovement.minMovementSpeed))
			cm.inputMoveDirection = Vector3.zero;
		else
			cm.movement.maxForwardSpeed = (waterScript != null && waterScript.waterDepth > animalMovement.depthToReduceSpeed || underWater) ? speed * animalMovement.waterMultiplier : speed;
	}
	
	/// <summary>
	/// Steers toward destination in one of three ways, chosen by usePathfinding: the NavMeshAgent's
	/// next steering point, the latest A* waypoint, or a straight line. Both planners get the
	/// destination dropped onto the ground by GridProjection first.
	/// </summary>
	public virtual void FindPath (Vector3 destination)
	{
		if (!enabled)
			return;
			
		Vector3 projected;
		
		if (usePathfinding == AnimalPathType.Internal)
		{
			projected = GridProjection(destination, 50.0f);
			// The agent does not move the body, so it is kept where the body is.
			agent.nextPosition = t.position;
			// The destination is reassigned only every internalRepathRate seconds, with 0.75–1.25
			// jitter.
			if (Time.time > internalRepathTimer)
			{
				agent.destination = projected;
				internalRepathTimer = Time.time + Random.Range(0.75f, 1.25f) * internalRepathRate;
			}
			
			foreach (Vector3 corner in agent.path.corners)
				Debug.DrawRay(corner, Vector3.up * 2, Color.yellow);
				
			MoveTowards(agent.steeringTarget);
		}
		else if (usePathfinding == AnimalPathType.AStar)
		{
			projected = GridProjection(destination, 50.0f);
			// currentWaypoint changes only through CurrentWaypoint; until it does, the animal
			// keeps heading for its latest value.
			SendMessage("TargetPosition", projected, SendMessageOptions.DontRequireReceiver);
			MoveTowards(currentWaypoint);
		}
		else
			MoveTowards(destination);
	}
	
	public virtual void CurrentWaypoint (Vector3 position) {currentWaypoint = position;}
	
	/// <summary>
	/// Each frame this refreshes the target and reacts to a visible hostile by fleeing or
	/// attacking, or, for a friend, to the player. It then walks or panic-runs between waypoints.
	/// AttackPlayer, GoTogether and Idle are awaited, so patrol pauses until they end; StopAttack
	/// is not awaited and runs alongside it, setting danger.
	/// </summary>
	public virtual IEnumerator Patrol ()
	{
		// Starts from the waypoint of the named group closest to the spawn point. Null means the
		// group has none, and the animal walks back to its start position.
		var closestWaypoint = AutoWayPoint.FindClosest(t.position, waypointsGroupName);
		
		while (true)
		{
			
			if (target == null || !target.gameObject.activeInHierarchy)
				wasDetected = false;

			// FindClosest returns only visible candidates. When none is visible, target keeps its
			// previous value.
			if (FindClosest() != null)
				target = FindClosest().transform;

			if (!danger && CanSeeTarget(target, sightRange))
			{
				if (barkSound.Length != 0 && Time.time > barkTimer && !playing)
				{
					StartCoroutine(PlaySounds(barkSound[Random.Range(0, barkSound.Length)], vol));
					barkTimer = Time.time + Random.Range(0.75f, 1.25f) * barkInterval;
				}
				
				wasDetected = true;

				// With fleeProbability 0.3, roughly three sightings in ten lead to flight.
				if (Random.value <= Mathf.Clamp01(fleeProbability))
					StartCoroutine(StopAttack());
				else
					yield return StartCoroutine("AttackPlayer");
			}
			else if (friendly && !danger && (playerDetected || (!playerDetected && CanSeeTarget(player,sightRange))))
			{
				playerDetected = true;
				yield return StartCoroutine("GoTogether");
			}

			// Lerping by deltaTime × 3 toward 0 eases every head segment back to rest while
			// patrolling.
			if (headLookControl != null)
			{
				headLookControl.targetTransform = target;
			
				for (int i = 0; i < headLookControl.segments.Length; i++)
					headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, 0.0f, Time.deltaTime * 3.0f);
			}

			Vector3 waypointPosition;
			
			if (closestWaypoint == null)
				waypointPosition = initialPosition;
			else	
			{
				waypointPosition = closestWaypoint.transform.position;
				patrolPauseTime = closestWaypoint.pauseTime;
			}
			
			// A calm animal advances once within pickNextWaypointDistance of its waypoint and then
			// idles there. A fleeing one picks a new waypoint every jittered panicRepathInterval
			// regardless of distance.
			if ((!danger && Vector3.Distance(waypointPosition, t.position) < pickNextWaypointDistance) || (danger && Time.time > panicRepathTimer))
			{
				if (closestWaypoint != null)
					closestWaypoint = PickNextWaypoint(closestWaypoint);

				if (danger)
					panicRepathTimer = Time.time + Random.Range(0.75f, 1.25f) * panicRepathInterval;
				else
					yield return StartCoroutine("Idle");
			}
			
			SetSpeed(!danger ? animalMovement.walkSpeed : animalMovement.runSpeed);
			FindPath(waypointPosition);
			yield return null;
		}
	}
	
	/// <summary>
	/// Stands still for patrolPauseTime × 0.75–1.25 seconds, so a 10 s pause lasts 7.5–12.5 s. It
	/// ends early on danger or when a target becomes visible.
	/// </summary>
	public virtual IEnumerator Idle ()
	{
		var timeout = Random.Range(0.75f, 1.25f) * patrolPauseTime;
		
		while (timeout > 0)
		{
			if (FindClosest() != null)
				target = FindClosest().transform;
			
			if (danger || CanSeeTarget(target, sightRange))
				yield break;
			
			SetSpeed(0);
			timeout -= Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Ends the current idle clip: spine-masked or no-locomotion rigs stop the overlay, and other
	/// rigs fade locomotion back in when grounded. The idle timer restarts on every call, so
	/// Update's idleTimeThreshold counts from the last interruption.
	/// </summary>
	public virtual void StopIdle ()
	{
		if (waiting)
		{
			if (animalIdle.idleAnimSpine != null || animalNoLocomotion.hasNoLocomotion)
				a.Stop(animalIdle.waitingAnimation);
			else if (grounded)
				a.CrossFade(locomotionAnim, 0.3f);

			if (animalIdle.idleSounds.Length != 0)
			{
				audio.Stop();
				playing = false;
			}
		}
		
		animalIdle.idleTimer = Time.time;
		waiting = false;
	}
	
	/// <summary>
	/// danger stays true for minFleeTime seconds on land, or 2–4 s under water, while panic sounds
	/// play at jittered intervals. A call while already in danger does nothing, so flee timers
	/// never stack.
	/// </summary>
	public virtual IEnumerator StopAttack ()
	{
		if (!danger)
		{
			float timeout = !underWater ? minFleeTime : Random.Range(2f, 4f);
			
			while (timeout > 0)
			{
				danger = true;
				
				if (!underWater && panicSound.Length != 0 && Time.time > panicTimer && !playing)
				{
					StartCoroutine(PlaySounds(panicSound[Random.Range(0, panicSound.Length)], vol));
					panicTimer = Time.time + Random.Range(0.75f, 1.25f) * panicInterval;
				}
				
				timeout -= Time.deltaTime;
				
				if (timeout <= 0)
					danger = false;
					
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Follows the player for a friendly animal and returns when a hostile is visible within
	/// attackRange. It also returns when the player is gone, danger starts or the player leaves
	/// sightRange, clearing playerDetected in those three cases. When the player is out of sight,
	/// SearchPlayer is awaited.
	/// </summary>
	public virtual IEnumerator GoTogether ()
	{
		reached = false;
		
		while (true)
		{
			if (player == null || !player.gameObject.activeInHierarchy  || danger)
			{
				playerDetected = false;
				yield break;
			}

			if (FindClosest() != null)
				target = FindClosest().transform;
			
			if (CanSeeTarget(target, attackRange))
				yield break;
						
			var distance = Vector3.Distance(t.position, player.position);
			
			if (!(distance <= sightRange))
			{
				playerDetected = false;
				yield break;
			}
			
			if (headLookControl != null)
			{
				headLookControl.targetTransform = player;
			
				for (int i = 0; i < headLookControl.segments.Length; i++)
					headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, headLookControl.segments[i].useForAiming ? 0.0f : 1.0f, Time.deltaTime * 3.0f);
			}
			
			// Runs to catch up beyond attackRange and walks when closer.
			SetSpeed(!(distance <= attackRange) ? animalMovement.runSpeed: animalMovement.walkSpeed);
		
			if (CanSeeTarget(player, sightRange))
			{
				var forward = t.TransformDirection(Vector3.forward);
				Vector3 targetDirection = player.position - t.position;
				targetDirection.y = 0;
				var angle = Vector3.Angle(targetDirection, forward);
							
				// Stops within 5 units and sets reached. Once reached, a new path is set only
				// beyond 15 units, so at 10 units the animal stays put, and at 16 it moves and
				// reached clears.
				if (!(distance >= 5.0f))
				{
					reached = true;
					SetSpeed(0);
				}
				
				if (!reached ? distance > 5.0f : distance > 15.0f)
				{
					FindPath(player.position);
					
					if (!(distance <= 15.0f))
						reached = false;
				}
			}
			else
			{
				yield return StartCoroutine("SearchPlayer", player);
				// Cleared so that following restarts under the 5-unit rule after the search.
				reached = false;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// True only when target exists, is active and lies within distanceToTarget. The line cast from
	/// lookFrom must also hit the target's own transform first; a hit on one of its child colliders
	/// returns false.
	/// </summary>
	public virtual bool CanSeeTarget (Transform target, float distanceToTarget)
	{
		if (target == null || !target.gameObject.activeInHierarchy || !(Vector3.Distance(t.position, target.position) <= distanceToTarget))
			return false;
		
		RaycastHit hit;
		
		return Physics.Linecast(lookFrom.position, target.position, out hit, lookFromLayerMask.value) && (hit.transform==target);
	}
	
	/// <summary>
	/// Raises attack, plays an attack sound and asks the motor to jump when jumpWhenAttack is set.
	/// With attack animations enabled, it plays a random "UpperBody" clip for its length while
	/// easing aiming head segments on. It is skipped while busy and aborts the clip if damage makes
	/// it busy mid-attack.
	/// </summary>
	public virtual IEnumerator Shoot ()
	{
		if (!busy)
		{
			attack = true;

			if (attackSound.Length != 0 && !playing)
				StartCoroutine(PlaySounds(attackSound[Random.Range(0, attackSound.Length)], vol));
			
			if (jumpWhenAttack)
				cm.inputJump = true;
			
			if (attackAnim.Length != 0 && useAttackAnim)
			{
				attackAnimation = attackAnim[Random.Range(0, attackAnim.Length)];
				a.CrossFade(attackAnimation.name + "UpperBody", 0.2f);
				var attackAnimationLength = a[attackAnimation.name + "UpperBody"].length;
			
				while (attackAnimationLength > 0)
				{
					if (busy)
					{
						a.Stop(attackAnimation.name + "UpperBody");
						yield break;
					}
					
					if (headLookControl != null)
					{
						for (int i = 0; i < headLookControl.segments.Length; i++)
							headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, headLookControl.segments[i].useForAiming ? 1.0f : 0.0f, Time.deltaTime * 3.0f);
					}
		
					attackAnimationLength -= Time.deltaTime;
					yield return null;
				}
				
				// Only rigs with a locomotion clip fade back to it, and only while alive.
				if (!animalNoLocomotion.hasNoLocomotion && cd.hitPoints > 0)
					a.CrossFade(locomotionAnim, 0.1f);
			}
			
			if (!jumpWhenAttack)
				attack = false;
		}
	}
	
	/// <summary>
	/// Walks toward the target beyond attackRange while growling and runs inside it. Within
	/// jumpRange it faces or moves onto the target and calls Shoot when within attackAngle, at most
	/// once per jittered attackInterval. Losing sight starts SearchPlayer; the loop ends on danger,
	/// a vanished target, distance beyond sightRange, a failed search, or a backward retreat.
	/// </summary>
	public virtual IEnumerator AttackPlayer ()
	{
		var retreated = false;
		var targetPosition = target.position;
		
		while (true)
		{
			if (danger) yield break;
		
			if (target == null || !target.gameObject.activeInHierarchy)
			{
				wasDetected = false;
				yield break;
			}
			
			if (FindClosest() != null)
				target = FindClosest().transform;
						
			var distance = Vector3.Distance(t.position, target.position);
			
			if (!(distance <= sightRange))
				yield break;
				
			if (CanSeeTarget(target, sightRange))
			{
				if (barkSound.Length != 0 && Time.time > barkTimer && !playing)
				{
					StartCoroutine(PlaySounds(barkSound[Random.Range(0, barkSound.Length)], vol));
					barkTimer = Time.time + Random.Range(0.75f, 1.25f) * barkInterval;
				}				
				
				wasDetected = true;				
				targetPosition = target.position;
				var forward = t.TransformDirection(Vector3.forward);
				Vector3 targetDirection = targetPosition - t.position;
				targetDirection.y = 0;
				var angle = Vector3.Angle(targetDirection, forward);
				
				if (!(distance <= attackRange))
				{
					SetSpeed(animalMovement.walkSpeed);
					
					if (growlSound.Length != 0 && Time.time > growlTimer && !playing)
					{
						StartCoroutine(PlaySounds(growlSound[Random.Range(0, growlSound.Length)], vol));
						growlTimer = Time.time + Random.Range(0.75f, 1.25f) * growlInterval;
					}
				}
				else
					SetSpeed(animalMovement.runSpeed);
				
				if (!(distance <= jumpRange))
				{
					retreated = false;
					
					if (jumpWhenAttack)
						attack = false;
					
					if (headLookControl != null)
					{
						headLookControl.targetTransform = target;
					
						for (int i = 0; i < headLookControl.segments.Length; i++)
							headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, headLookControl.segments[i].useForAiming ? 0.0f : 1.0f, Time.deltaTime * 3.0f);
					}
					
					FindPath(targetPosition);
				}
				else
				{
					if (headLookControl != null)
					{
						for (int i = 0; i < headLookControl.segments.Length; i++)
							headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, headLookControl.segments[i].useForAiming ? 1.0f : 0.0f, Time.deltaTime * 3.0f);
					}
	
					if (stopWhenAttack)
						RotateTowards(targetPosition);
					else
						MoveTowards(targetPosition);
					
					// angle lies between the flat direction to the target and the body's forward,
					// so Shoot waits until the body has turned within attackAngle degrees.
					if (angle < attackAngle)
					{
						if (Time.time > attackTimer)
						{
							yield return StartCoroutine("Shoot");
							attackTimer = Time.time + Random.Range(0.75f, 1.25f) * attackInterval;
						}
					}
					else if (!retreated)
					{
						retreated = true;
						
						if (Random.value <= Mathf.Clamp01(retreatProbability))
						{
							// Backs off along the line away from the target by retreatDistance
							// minus the current distance. retreatDistance 3 at distance 1 gives a
							// point 2 units behind the body.
							var retreatPosition = t.position - targetDirection.normalized * (retreatDistance - distance);
							yield return StartCoroutine("Retreat", retreatPosition);
					
							// After a backward retreat control returns to Patrol, which resumes
							// the fight if the target is still visible.
							if (retreatBackwards)
								yield break;
						}
					}
				}
			}
			else
			{
				// The attack continues only if the target is visible once the search ends.
				yield return StartCoroutine("SearchPlayer", target);
				
				if (!CanSeeTarget(target, sightRange))
					yield break;
			}

			yield return null;
		}
	}
	
	/// <summary>
	/// Runs for retreatDistance / runSpeed seconds, so 3 / 6 gives 0.5 s. The animal either backs
	/// up while keeping its facing or paths to position.
	/// </summary>
	public virtual IEnumerator Retreat (Vector3 position)
	{
		var timeout = retreatDistance / animalMovement.runSpeed;
		
		while (timeout > 0)
		{
			if (headLookControl != null)
			{
				for (int i = 0; i < headLookControl.segments.Length; i++)
					headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, headLookControl.segments[i].useForAiming ? 0.0f : 1.0f, Time.deltaTime * 3.0f);
			}

			SetSpeed(animalMovement.runSpeed);
			
			if (retreatBackwards)
				MoveBackwards(position);
			else
				FindPath(position);
			
			timeout -= Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Hunts a lost transform for a random time, ending early when it disappears, danger starts or
	/// a hostile becomes visible. A friend searching for the player also stops once the player is
	/// seen again or is out of sightRange.
	/// </summary>
	public virtual IEnumerator SearchPlayer (Transform searchTarget)
	{
		// The int overload of Random.Range excludes its maximum, so this gives 60–119.
		float targetSearchTime = searchTarget != target ? Random.Range(60, 120) : Random.Range(searchTimeMin, searchTimeMax);
		// Search time 40 with intuitiveSearchTime 4 and factor 1 gives a threshold of 36. The live
		// target position is followed for the first 4 s, then the last recorded one.
		var targetSearchTimeThreshold = targetSearchTime - Random.Range(0.8f, 1.25f) * intuitiveSearchTime;
		Vector3 searchPosition = Vector3.zero;
		
		while (targetSearchTime > 0)
		{
			if (searchTarget == null || !searchTarget.gameObject.activeInHierarchy || danger)
				yield break;
				
			if (friendly && searchTarget == player && (CanSeeTarget(player, sightRange) || !(Vector3.Distance(t.position, player.position) <= sightRange)))
				yield break;
			
			if (FindClosest() != null)
				target = FindClosest().transform;
			
			if (CanSeeTarget(target, sightRange))
				yield break;
			
				
			// Searching a hostile tracks its live position only during that opening window; any
			// other search heads for the player's position.
			if (searchTarget == target)
			{
				if (targetSearchTime > targetSearchTimeThreshold)
					searchPosition = target.position;
			}
			else
				searchPosition = player.position;
			
			if (headLookControl != null)
			{
				headLookControl.targetTransform = searchTarget;
			
				for (int i = 0; i < headLookControl.segments.Length; i++)
					headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, headLookControl.segments[i].useForAiming ? 0.0f : 1.0f, Time.deltaTime * 3.0f);
			}
			
			if (searchTarget == target && barkSound.Length != 0 && Time.time > barkTimer && !attack && !playing)
			{
				StartCoroutine(PlaySounds(barkSound[Random.Range(0, barkSound.Length)], vol));
				barkTimer = Time.time + Random.Range(0.75f, 1.25f) * barkInterval;
			}
			
			SetSpeed(animalMovement.runSpeed);
			FindPath(searchPosition);
			targetSearchTime -= Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Turns in place: it stops movement and points facingDirection at position on the flat plane.
	/// </summary>
	public virtual void RotateTowards (Vector3 position)
	{
		SetSpeed(0);
		var direction = position - t.position;
		direction.y = 0;
		Debug.DrawRay(t.position, direction * direction.magnitude, Color.magenta);
		facingDirection = direction;
		
		if (facingDirection.magnitude > 1) facingDirection = facingDirection.normalized;
	}
	
	/// <summary>
	/// The body always moves along its own forward, so it curves onto position as
	/// UpdateFacingDirection turns it. Nothing happens during a heavy damage reaction.
	/// </summary>
	public virtual void MoveTowards (Vector3 position)
	{
		if (animalDamage.noRepeat)
			return;
		
		var direction = position - t.position;
		direction.y = 0;
		Debug.DrawRay(t.position, direction * direction.magnitude, Color.green);
		facingDirection = direction;
		
		if (facingDirection.magnitude > 1) 
			facingDirection = facingDirection.normalized;
		
		// The speed cap is scaled by how directly the body faces the goal, using the dot product
		// clamped to 0–1. At 60° off this gives 0.5 and halves the cap. Facing away gives 0, which
		// drops below minMovementSpeed, clears the move input and lets the animal turn in place.
		if (animalMovement.minMovementSpeed > 0)
		{
			Vector3 forward = t.TransformDirection(Vector3.forward);
			float velocityAnimDampening = Vector3.Dot(forward, direction.normalized);
			velocityAnimDampening = Mathf.Clamp01(velocityAnimDampening);
			cm.movement.maxForwardSpeed = cm.movement.maxForwardSpeed * velocityAnimDampening;
		}
		
		Vector3 moveDirection = Vector3.forward;
		
		if (moveDirection.magnitude > 1) 
			moveDirection = moveDirection.normalized;
		
		if (!(cm.movement.maxForwardSpeed >= animalMovement.minMovementSpeed))
			cm.inputMoveDirection = Vector3.zero;
		else
			cm.inputMoveDirection = t.TransformDirection(moveDirection);
	}
	
	/// <summary>
	/// Pushes the body backwards along its own axis without touching facingDirection, so it keeps
	/// facing where it did. It is skipped during a heavy damage reaction.
	/// </summary>
	public virtual void MoveBackwards (Vector3 position)
	{
		if (animalDamage.noRepeat)
			return;
		
		var direction = position - t.position;
		direction.y = 0;
		var moveDirection = -Vector3.forward;
		
		if (moveDirection.magnitude > 1) 
			moveDirection = moveDirection.normalized;
		
		cm.inputMoveDirection = t.TransformDirection(moveDirection);
	}
	
	/// <summary>
	/// Turns the body toward facingDirection at maxRotationSpeed degrees per second, scaled in the
	/// air by air over ground acceleration; 360 with accelerations 5 and 20 gives 90°/s airborne.
	/// Directions shorter than 0.1 leave the rotation alone.
	/// </summary>
	public virtual void UpdateFacingDirection ()
	{
		if (!cm.canControl || animalDamage.noRepeat)
			return;

		if (!(facingDirection.sqrMagnitude <= 0.01f))
		{
			var rotationSpeed = !cm.grounded ? animalMovement.maxRotationSpeed * cm.movement.maxAirAcceleration / cm.movement.maxGroundAcceleration : animalMovement.maxRotationSpeed;
			var newDir = ConstantSlerp(t.forward, facingDirection, rotationSpeed * Time.deltaTime);
			// Projecting onto the plane of the body's up keeps the turn a pure yaw.
			newDir = ProjectOntoPlane(newDir, t.up);
			t.rotation = Quaternion.LookRotation(newDir, t.up);
		}
	}
	
	public virtual Vector3 ProjectOntoPlane (Vector3 v, Vector3 normal) {return v - Vector3.Project(v, normal);}
	
	/// <summary>
	/// Rotates from toward to by at most angle degrees: a 10° step between vectors 40° apart gives
	/// fraction 0.25. When the vectors are aligned, the division yields infinity and Min caps it at
	/// 1.
	/// </summary>
	public virtual Vector3 ConstantSlerp (Vector3 from, Vector3 to, float angle)
	{
		var value = Mathf.Min(1f, angle / Vector3.Angle(from, to));
		return Vector3.Slerp(from, to, value);
	}
	
	/// <summary>
	/// A calm animal ranks the current waypoint's connections against its own forward. One fleeing
	/// on land ranks all waypoints against the direction away from target. The current waypoint is
	/// returned only when no other candidate beats the starting score.
	/// </summary>
	public virtual AutoWayPoint PickNextWaypoint (AutoWayPoint currentWaypoint)
	{
		var forward = !(target != null && danger && !underWater) ? t.TransformDirection(Vector3.forward) : t.position - target.position;
			
		AutoWayPoint best = currentWaypoint;
		var bestDot = -10.0f;
		IEnumerable candidates = !danger ? currentWaypoint.connected : AutoWayPoint.waypoints;
		
		foreach (AutoWayPoint waypoint in candidates)
		{
			Vector3 direction = (waypoint.transform.position - t.position).normalized;
			float dot = Vector3.Dot(direction, forward);
			
			if (dot > bestDot && waypoint != currentWaypoint)
			{
				bestDot = dot;
				best = waypoint;
			}
		}

		return best;
	}
	
	/// <summary>
	/// A hostile animal's candidates are the player plus every "Friend"-tagged object; a friendly
	/// one's are every "Enemy"-tagged object. The nearest candidate that CanSeeTarget accepts
	/// within sightRange wins, and null means none is visible.
	/// </summary>
	public virtual GameObject FindClosest ()
	{
		var candidates = new List<GameObject>();
		
		if (!friendly)
		{
			if (LevelStatus.playerObject != null)
				candidates.Add(LevelStatus.playerObject);

			foreach (GameObject go in GameObject.FindGameObjectsWithTag("Friend"))
				candidates.Add(go);
		}
		else
		{
			foreach (GameObject go in GameObject.FindGameObjectsWithTag("Enemy"))
				candidates.Add(go);
		}
		
		GameObject closest = null;
		var distance = Mathf.Infinity;
		var position = t.position;
		
		foreach (GameObject go in candidates)
		{
			var diff = go.transform.position - position;
			// Squared distances sort the same as distances, so no square root is taken.
			var curDistance = diff.sqrMagnitude;
			
			if (curDistance < distance && CanSeeTarget(go.transform, sightRange))
			{
				closest = go;
				distance = curDistance;
			}
		}
		
		return closest;
	}
	
	/// <summary>
	/// While grounded and moving faster than 0.3, plays a random walk or run step clip chosen by
	/// comparing the speed cap with walkSpeed. Each clip starts at a random point in its first half
	/// and the loop waits for the rest, so a 1 s clip started at 0.3 s waits 0.7 s.
	/// </summary>
	public virtual IEnumerator PlayStepSounds ()
	{
		while (true)
		{
			if (controller.isGrounded && velocityMagnitude > 0.3f && (walkSounds.Length != 0 || runSounds.Length != 0))
			{
				if (walkSounds.Length != 0 && !(cm.movement.maxForwardSpeed > animalMovement.walkSpeed))
					audio.clip = walkSounds[Random.Range(0, walkSounds.Length)];
				
				if (runSounds.Length != 0 && !(cm.movement.maxForwardSpeed <= animalMovement.walkSpeed))
					audio.clip = runSounds[Random.Range(0, runSounds.Length)];
				
				audio.volume = vol * 0.5f;
				audio.Play();
				float timeOffset = Random.Range(0.0f, audio.clip.length * 0.5f);
				audio.time = timeOffset;
				yield return new WaitForSeconds(audio.clip.length - timeOffset);
			}
			else
				yield return null;
		}
	}

	/// <summary>
	/// Keeps playing true for the clip's length, which is the flag the bark, growl, panic and
	/// attack checks wait on.
	/// </summary>
	public virtual IEnumerator PlaySounds (AudioClip sound, float soundVolume)
	{
		playing = true;
		audio.PlayOneShot(sound, soundVolume);
		yield return new WaitForSeconds(sound.length);
		playing = false;
	}
	
	/// <summary>
	/// Drops a point onto the first gridProjectionMask surface within gridProjectionDist below it,
	/// and returns it unchanged when nothing is hit.
	/// </summary>
	public virtual Vector3 GridProjection (Vector3 target, float gridProjectionDist)
	{
		RaycastHit hit;
		
		if (Physics.Raycast(target, -Vector3.up, out hit, gridProjectionDist, gridProjectionMask.value))
		{
			Debug.DrawRay(target, -Vector3.up * hit.distance, Color.cyan);
			return hit.point;
		}
		else
			return target;
	}
	
	/// <summary>
	/// Plays a directional hit or death reaction. It needs a CharacterDamage, requires the animal
	/// to be dead or not already in a heavy reaction, and requires the matching clip set: light or
	/// heavy impacts for the living, death clips for the dead.
	/// </summary>
	public virtual IEnumerator PlayDamageAnim (DamageInfo damageInfo)
	{
		if (cd != null && (cd.hitPoints <= 0 || !animalDamage.noRepeat) && (cd.hitPoints > 0 ? (animalDamage.impactFront.Length != 0 || animalDamage.impactHeavyFront.Length != 0) : animalDamage.deathFront.Length != 0))
		{
			// Heavy clips serve heavy damage, and also light damage when only heavy clips exist. A
			// heavy reaction sets noRepeat, which blocks moving, turning and further living
			// reactions until it ends.
			var damageReaction = damageInfo.heavyDamage && animalDamage.impactHeavyFront.Length != 0 || !damageInfo.heavyDamage && animalDamage.impactFront.Length == 0 && animalDamage.impactHeavyFront.Length != 0;
			
			if (damageReaction)
				animalDamage.noRepeat = true;
			
			busy = true;
			StopIdle();
			
			// The flattened damage direction is reversed, and one Move shoves the body by
			// impactForce along the direction of the hit.
			Vector3 directionToDamage = -damageInfo.direction;
			directionToDamage.y = 0;
			directionToDamage = directionToDamage.normalized;
			controller.Move(controller.velocity * Time.deltaTime - directionToDamage * animalDamage.impactForce);
			
			// In local space z is front and back, x is left and right.
			directionToDamage = t.InverseTransformDirection(directionToDamage);
			
			if (cd.hitPoints <= 0 || animalDamage.stopOnImpact)
				cm.canControl = false;
			
			// The larger of |z| and |x| picks the side, and ties go to front or back; local (0.6,
			// 0, -0.8) selects a back clip. Each death branch checks deathFront because Start
			// empties it whenever any side lacks death clips.
			if (!(Mathf.Abs(directionToDamage.z) < Mathf.Abs(directionToDamage.x)))
			{
				if (directionToDamage.z > 0)
				{
					if (cd.hitPoints > 0)
						animalDamage.damageAnimation = !damageReaction ? a["impactFront" + Random.Range(0, animalDamage.impactFront.Length)].clip : a["impactHeavyFront" + Random.Range(0, animalDamage.impactHeavyFront.Length)].clip;
					else if (animalDamage.deathFront.Length != 0)
						animalDamage.damageAnimation = a["deathFront" + Random.Range(0, animalDamage.deathFront.Length)].clip;
				}
				else 
				{
					if (cd.hitPoints > 0)
						animalDamage.damageAnimation = !damageReaction ? a["impactBack" + Random.Range(0, animalDamage.impactBack.Length)].clip : a["impactHeavyBack" + Random.Range(0, animalDamage.impactHeavyBack.Length)].clip;
					else if (animalDamage.deathFront.Length != 0)
						animalDamage.damageAnimation = a["deathBack" + Random.Range(0, animalDamage.deathBack.Length)].clip;
				}
			}
			else if (!(directionToDamage.x >= 0))
			{
				if (cd.hitPoints > 0)
					animalDamage.damageAnimation = !damageReaction ? a["impactLeft" + Random.Range(0, animalDamage.impactLeft.Length)].clip : a["impactHeavyLeft" + Random.Range(0, animalDamage.impactHeavyLeft.Length)].clip;
				else if (animalDamage.deathFront.Length != 0)
					animalDamage.damageAnimation = a["deathLeft" + Random.Range(0, animalDamage.deathLeft.Length)].clip;
			}
			else
			{
				if (cd.hitPoints > 0)
					animalDamage.damageAnimation = !damageReaction ? a["impactRight" + Random.Range(0, animalDamage.impactRight.Length)].clip : a["impactHeavyRight" + Random.Range(0, animalDamage.impactHeavyRight.Length)].clip;
				else if (animalDamage.deathFront.Length != 0)
					animalDamage.damageAnimation = a["deathRight" + Random.Range(0, animalDamage.deathRight.Length)].clip;
			}
			
			var animState = a[animalDamage.damageAnimation.name];
			// CharacterDamage gets the clip length as deathTime for a dead animal and 0 otherwise.
			cd.deathTime = cd.hitPoints <= 0 ? animState.length : 0;
			animState.time = 0;
			animState.wrapMode = WrapMode.ClampForever;
			a.CrossFade(animalDamage.damageAnimation.name, 0.1f);
			yield return new WaitForSeconds(animState.length);
			
			// Survivors return to locomotion, regain control and may react again. A dead animal
			// keeps busy set and holds the last frame.
			if (cd.hitPoints > 0)
			{
				if (animalNoLocomotion.hasNoLocomotion)
					a.Stop(animalDamage.damageAnimation.name);
				else if (grounded)
					a.CrossFade(locomotionAnim, 0.1f);
				
				if (animalDamage.stopOnImpact)
					cm.canControl = true;
					
				busy = false;
				animalDamage.noRepeat = false;
			}
		}
	}	
	
	/// <summary>
	/// Clears every behaviour flag and reaction so a re-enabled animal starts fresh. It runs from
	/// OnEnable, before Start on the first enable, which is why it uses transform and checks cm and
	/// a for null.
	/// </summary>
	public virtual void IsDead ()
	{
		currentWaypoint = transform.position;
		playerDetected = false;
		busy = false;
		attack = false;
		danger = false;
		playing = false; 
		animalDamage.noRepeat = false;
		
		if (animalJumping.doJumping)
		{
			// Update then treats the next grounded frame as a landing and resets the fall state.
			grounded = false;
			animalJumping.landSound = false;
			animalJumping.injured = false;
			animalJumping.dead = false;
		}
		
		StopIdle();

		if (cm != null)
			cm.canControl = true;
		
		if (attackAnimation != null)
			animation.Stop(attackAnimation.name + "UpperBody");
		
		if (animalDamage.damageAnimation != null)
			a.Stop(animalDamage.damageAnimation.name);
			
		if (a != null && !animalNoLocomotion.hasNoLocomotion)
			a.Play(locomotionAnim);
	}
}

/// <summary>
/// None steers straight at the destination, Internal uses the NavMeshAgent, and AStar sends targets
/// by TargetPosition message and follows currentWaypoint.
/// </summary>
public enum AnimalPathType { None, Internal, AStar }

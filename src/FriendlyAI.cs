using UnityEngine;
using System;
using System.Collections;

[Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Friendly AI")]

public class FriendlyAI : MonoBehaviour {

public float attackRange = 50.0f;				    // If distance between target are less than this, target is detected
public float fleeProbability;				// Probability character will flee when target is detected in range
public float minFleeTime = 15.0f;				// Minimum flee time when running away
public float shootRange = 30.0f;			    // The max range the character shoot the target if target is detected.
public float shootDistStep = 5.0f;	        // The minimum distance between character and target before repositioning again
public float shootTimeStep = 5.0f;			// Time before character reposition
public float shootAngle = 4.0f;			    // Angle before character can shoot target while running
public float dontComeCloserRange = 5.0f;	// The character does not approach the target over this range
public bool shootEnemies = true;			// If true, characters can shoot enemies when detected
public bool moveTowardsEnemies = true;		// If true, characters can move towards enemy. May be handy if target are separated from character and need assistance
public bool searchForEnemies = true;		// If true, characters will search for target when target is not found
public float moveOnRange = 10.0f;			// If target is further away than this, characters become aggressive to attack target. Also characters will search for target after this distance
public float searchTimeMin = 15.0f;			// Character wait before it stop searching for player
public float searchTimeMax = 30.0f;			// Character wait before it stop searching for player
public float burstIntervalMin = 0.5f;		// Minimum wait time for shooting at enemy
public float burstIntervalMax = 1.0f;		// Maximum wait time for shooting at enemy
public float burstTimeMin = 0.05f;			// Minimum shoot time at enemy
public float burstTimeMax = 0.3f;			// Maximum shoot time at enemy
public string waypointsGroupName = "Shared";// Waypoint group names for mooving friendly AI
public float pickNextWaypointDistance = 2.0f;// Move distance from waypoint before AI move to next waypoint

// Player settings
public Transform player;					// Player is where the hand that hold the weapon is
public Vector3 offsetFromPlayer;			// Offset from player where local AI for moving towards
public float minDistanceToPlayer = 3.0f;	// Minimum distance to player before local AI would move towards player
public float maxDistanceToPlayer = 6.0f;	// Maximum distance to player before local AI would move towards player again
public float playerLostDistance = 50.0f;	// If player is further away than this, and follow the player

// Audio
public AudioClip[] playerDetectionSound;	// Character response clips when player detected
public AudioClip[] playerDetectionTransmit;	// Character response clips when player is detected over radio transmitter
public AudioClip[] conversationSound;		// Random character converstions clips they will come with from time to time
public AudioClip[] conversationTransmit;	// Random character conversation clips transmitted from time to time
public AudioClip[] enemyDetectionSound;		// Character responce when enemy is detected
public AudioClip[] enemyDetectionTransmit;	// Character response when enemy is detected over radio transmitter
public float enemyDetectionInterval = 10.0f;// Enemy detection speaking interval
public AudioClip[] panicSound;				// Character panic clips when they are in danger
public AudioClip[] panicTransmit;			// Character panic clips transmitted from time to time
public float panicInterval = 6.0f;			// Character panic speaking interval
public float panicRepathInterval = 1.0f;	// When character is in danger, they will try to find new cover position
public AudioClip[] beforeShootSound;		// Character heads up before shoot clips
public AudioClip[] beforeShootTransmit;		// Character heads up before shoot clips transmitted from time to time
public float beforeShootInterval = 10.0f;	// Before shoot speaking interval
public AudioClip[] playerSearchSound;		// Player search clips
public AudioClip[] playerSearchTransmit;	// Player search clips transmitted from time to time
public float playerSearchInterval = 30.0f;	// Character player searching speaking interval
public AudioClip[] enemySearchSound;		// Enemy search clips
public AudioClip[] enemySearchTransmit;		// Enemy search clips transmitted from time to time
public float enemySearchInterval = 30.0f;	// Character enemy searching speaking interval
public AudioClip[] enemyDeadSound;			// Enemy dead clips
public AudioClip[] enemyDeadTransmit;		// Enemy dead clips transmitted fro time to time
public float enemyDeadInterval = 10.0f;		// Character enemy dead speaking interval

public Transform lookFrom;					// Specifies if character can see through walls or through geometries by mooving LookFrom object via scripting
public LayerMask lookFromLayerMask = -1;	// To specifies if character can see through walls or through geometries by using layermask
public LayerMask gridProjectionMask;		// To specify for what type of mask friendly AI should project target position on to

// Friendly AI pathfinding
public FriendlyPathType usePathfinding = FriendlyPathType.None; // Use or don't use pathfinding
public float internalRepathRate = 0.5f;		// Internal pathfinding recalculate navmesh repath rate

[HideInInspector]
public bool wasDetected;
[HideInInspector]
public bool danger;

private Transform t;
private AIAnimation aiAnim;
private HeadLookController headLookControl;
private AIWeapons aiWeapons;
private AimWeapons[] aimWeapons;
private AimOffscreen aimOffscreen;
private NavMeshAgent agent;
private Transform closestEnemy;
private Vector3 initialPosition;
private Vector3 currentWaypoint;
private Vector3 lastVisiblePlayerPosition;
private Vector3 lastVisibleEnemyPosition;
private float currDistance;
/// <summary>
/// Overwritten by each waypoint's pauseTime. This default applies only when no waypoint was found.
/// </summary>
private float patrolPauseTime = 10.0f;
private float intuitiveSearchTime = 4.0f;
/// <summary>
/// Timers start at -1 so the first check against Time.time passes at once.
/// </summary>
private float internalRepathTimer = -1.0f;
private float enemyDetectionTimer = -1.0f;
private float panicTimer = -1.0f;
private float panicRepathTimer = -1.0f;
private float shootTimer = -1;
private float beforeShootTimer = -1;
private float playerSearchTimer = -1;
private float enemySearchTimer = -1;
private float enemyDeadTimer = -1;
private float turnToPlayerAngle = 90;
private bool playerDetection;
private bool playerDetected;
private bool reached;
private bool playing;
private float vol;

public virtual 
void Start () {
	
	t = transform;
	
	initialPosition = t.position;
	
	player = LevelStatus.playerObject.transform;
	
	aiAnim = GetComponent<AIAnimation>();
	
	headLookControl = GetComponent<HeadLookController>();
	
	aiWeapons = GetComponent<AIWeapons>();
	
	aimWeapons = GetComponentsInChildren<AimWeapons>(true);
	
	aimOffscreen = GetComponentInChildren<AimOffscreen>();
	
	agent = GetComponent<NavMeshAgent>();
	
	if(agent!=null)
	{
		// The agent only plans the path. Position and rotation are driven through aiAnim by
		// steering at agent.steeringTarget, so the agent must not move the transform itself.
		agent.updatePosition = false;
		agent.updateRotation = false;
	}
	
	// Captured once so each voice line can reset the volume to this level.
	vol = audio.volume;
}

// Raw starting condition
public virtual 
void OnEnable () {
	
	// Resets the stored waypoint so steering never heads to a point left over from before the
	// disable.
	currentWaypoint = transform.position;
	currDistance = shootRange;
	playerDetected = false;
	danger = false;
	playing = false;
	StartCoroutine(FindPlayer());
}

public virtual 
void OnDisable () {
	
	wasDetected = false;
	// OnEnable starts the loops again.
	StopAllCoroutines();
}

// Find player
public virtual 
IEnumerator FindPlayer () {
	
	// Waits at least one frame, so Start has run even when enabled after the level loaded.
	do yield return true; while(Time.timeSinceLevelLoad <= 0);
	
	// Aim behaviours are switched off before patrolling, since only Shoot turns them on.
	if(aimWeapons.Length!=0)	// We need to disable all aim weapon behaviours at this time
	{
		foreach(AimWeapons aim in aimWeapons)
		{
			aim.on = false;
		}
	}

	StartCoroutine(Patrol());
}

public virtual 
void Update () {
	
	aiAnim.stopWaiting = danger||wasDetected;
	
	if(usePathfinding == FriendlyPathType.AStar) Debug.DrawLine(t.position, currentWaypoint, Color.blue);
	if(closestEnemy != null && closestEnemy.gameObject.activeInHierarchy) Debug.DrawLine(t.position, closestEnemy.position, Color.red);
}

// Find path to player
public virtual 
void FindPath (Vector3 destination) {
	
	// Also stops steering while the component is disabled.
	if(!enabled) return;
	
	Vector3 projectedPosition = new Vector3();
	
	if(usePathfinding == FriendlyPathType.Internal)
	{
		projectedPosition = GridProjection(destination, 50);
		// The agent does not move the body, so it is kept where the body is.
		agent.nextPosition = t.position;
		
		if(Time.time > internalRepathTimer)
		{
			agent.destination = projectedPosition;
			// Repaths are jittered to 0.75–1.25 × internalRepathRate, so with 0.5 a new
			// destination is sent every 0.375–0.625 s. Between repaths the agent keeps steering
			// along the old path.
			internalRepathTimer = Time.time + UnityEngine.Random.Range(0.75f,1.25f)  * internalRepathRate;
		}
		
		foreach(Vector3 corner in agent.path.corners)
		{
			Debug.DrawRay(corner, Vector3.up * 2, Color.yellow);
		}
		
		MoveTowards(agent.steeringTarget);
	}
	else if(usePathfinding == FriendlyPathType.AStar)
	{
		projectedPosition = GridProjection(destination, 50);
		
		SendMessage("TargetPosition", projectedPosition, SendMessageOptions.DontRequireReceiver);
		
		// currentWaypoint is only changed by CurrentWaypoint(). Until that is called, the
		// character steers to the position OnEnable stored, its own starting spot.
		MoveTowards(currentWaypoint);
	}
	else MoveTowards(destination);
}

public virtual 
void CurrentWaypoint(Vector3 position) {
	
	currentWaypoint = position;
}

// Patrol
public virtual 
IEnumerator Patrol () {
	
	AutoWayPoint waypoint = AutoWayPoint.FindClosest(t.position, waypointsGroupName);
	
	while(true)
	{
		// Check for closest enemy and removes closest enemy if closest enemy is not there
		if(closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy) wasDetected = false;
		if(FindClosest() != null) closestEnemy = FindClosest().transform;
		
		// Response when enemy is found
		if(!danger && CanSeeTarget(closestEnemy, attackRange))
		{
			if(enemyDetectionSound.Length!=0||enemyDetectionTransmit.Length!=0) if(Time.time > enemyDetectionTimer)
			{
				StartCoroutine(MaySpeak(enemyDetectionSound, enemyDetectionTransmit, 0.3f));
				
				enemyDetectionTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * enemyDetectionInterval;
			}
			
			wasDetected = true;
			
			// StopAttack is started without waiting. It sets danger on its first frame, so Patrol
			// keeps running in panic mode instead of attacking.
			if(UnityEngine.Random.value <= Mathf.Clamp01(fleeProbability)) StartCoroutine(StopAttack());
			else if(shootEnemies) yield return StartCoroutine("AttackPlayer");
		}
		
		else if(!danger) if(playerDetected || (!playerDetected && CanSeeTarget(player, playerLostDistance)))
		{
			playerDetected = true;
			// Patrol is suspended until GoTogether exits, which happens on danger, on losing the
			// player, or when an enemy becomes visible.
			if(!aiAnim.hasWeapon || moveTowardsEnemies) yield return StartCoroutine("GoTogether");
		}
		
		// Response to player and enemies
		if(headLookControl != null) 
		{
			headLookControl.targetTransform = closestEnemy;
			for(int i=0; i < headLookControl.segments.Length; i++)
			headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect,0,Time.deltaTime*3.0f);	// Disable responsive head look at target
		}

		Vector3 lastWaypointPosition = new Vector3();
		
		if(waypoint == null) lastWaypointPosition = initialPosition;
		else
		{
			lastWaypointPosition = waypoint.transform.position;
			patrolPauseTime = waypoint.pauseTime;
		}
		
		// In danger a new waypoint is picked whenever the panic repath timer runs out, however far
		// away the current one is. Otherwise a new one is picked only after arriving within
		// pickNextWaypointDistance.
		if(danger ? Time.time > panicRepathTimer : Vector3.Distance(lastWaypointPosition, t.position) < pickNextWaypointDistance)
		{
			if(waypoint != null) waypoint = PickNextWaypoint(waypoint);
			
			if(danger) panicRepathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicRepathInterval;
			else
			{
				// Wait for a certain amount of time
				yield return StartCoroutine("Idle");
			}
		}
		
		aiAnim.SetSpeed(!danger ? aiAnim.aiMovement.walkSpeed : aiAnim.aiMovement.runSpeed);
		
		FindPath(lastWaypointPosition);
		
		yield return null;
	}
}

// Idle
public virtual 
IEnumerator Idle () {
	
	// The pause is jittered to 0.75–1.25 × patrolPauseTime, so 10 gives 7.5–12.5 s.
	float timeout = UnityEngine.Random.Range(0.75f, 1.25f) * patrolPauseTime;
	while(timeout > 0)
	{
		// Slow down while waiting
		if(FindClosest() != null) closestEnemy = FindClosest().transform;
		if(danger||CanSeeTarget(closestEnemy, attackRange)||CanSeeTarget(player, playerLostDistance)) break;
	
		aiAnim.SetSpeed(0);
		
		timeout -= Time.deltaTime;
		yield return null;
	}
}

// Stop attack because AI are in danger
public virtual 
IEnumerator StopAttack () {
	
	// Only one flee runs at a time, because danger stays true for its whole duration.
	if(danger) yield break;
	
	// Under water the flee lasts 2–4 s. Otherwise it lasts minFleeTime.
	float panicTime = !aiAnim.underWater ? minFleeTime : UnityEngine.Random.Range(2f, 4f);
	
	while(panicTime > 0)
	{
		danger = true;
		
		// Panic sound
		if(!aiAnim.underWater) if(panicSound.Length!=0) if(Time.time > panicTimer) if(!playing)
		{
			StartCoroutine(MaySpeak(panicSound, panicTransmit, 0.3f));
			
			panicTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicInterval;
		}

		panicTime -= Time.deltaTime;
		// danger is cleared on the last frame, so Patrol returns to normal waypoint picking on its
		// next pass.
		if(panicTime <= 0) danger = false;
		yield return null;
	}
}

// Go together
public virtual 
IEnumerator GoTogether()
{
	reached = false;
	
	lastVisiblePlayerPosition = player.position;
		
	while(true)
	{
		if(player == null || !player.gameObject.activeInHierarchy || danger)
		{
			// playerDetection is kept when leaving because of danger, so the greeting line is not
			// replayed after a flee.
			if(!danger) playerDetection = false;
			
			playerDetected = false;
			
			yield break;
		}
		
		if(FindClosest() != null) closestEnemy = FindClosest().transform;
		
		// Cancel if close to enemy and player can see it
		if(CanSeeTarget(closestEnemy, attackRange)) yield break;
		
		float distanceToPlayer = Vector3.Distance(t.position, player.position);
		
		if(distanceToPlayer > playerLostDistance)
		{
			playerDetected = false;
			yield break;
		}

		aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
		
		if(CanSeeTarget(player, playerLostDistance))
		{
			Vector3 forward = t.TransformDirection(Vector3.forward);
			Vector3 playerDirection = player.position - t.position;
			playerDirection.y = 0;
			float angleToPlayer = Vector3.Angle(playerDirection, forward);
		
			if(distanceToPlayer < minDistanceToPlayer)
			{
				reached = true;
				
				aiAnim.SetSpeed(0);
				
				if(angleToPlayer > turnToPlayerAngle) RotateTowards(player.position);
				
				if(headLookControl != null) 
				{
					for(int i=0; i < headLookControl.segments.Length; i++)
					headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect,0,Time.deltaTime*3.0f);	// Disable responsive head look at target
				}
				
				if(playerDetectionSound.Length!=0||playerDetectionTransmit.Length!=0) if(!playerDetection)
				{
					StartCoroutine(MaySpeak(playerDetectionSound, playerDetectionTransmit, 0.5f));
					
					playerDetection = true;
				}
			}
			else
			{
				if(headLookControl != null)
				{
					headLookControl.targetTransform = player;
					for(int i=0; i < headLookControl.segments.Length; i++) headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect,headLookControl.segments[i].useForAiming?0:1, Time.deltaTime*3.0f);
				}
			}
			
			// The follow point is offsetFromPlayer taken in the player's local space, so it moves
			// and turns with the player.
			lastVisiblePlayerPosition = player.TransformPoint(offsetFromPlayer);
			
			// Hysteresis: before arriving, the character moves until closer than
			// minDistanceToPlayer. After arriving, it stays put until the player is beyond
			// maxDistanceToPlayer. With 3 and 6 it stops at 3 and sets off again past 6.
			if(!reached ? distanceToPlayer > minDistanceToPlayer : distanceToPlayer > maxDistanceToPlayer)
			{
				FindPath(lastVisiblePlayerPosition);
				
				if(distanceToPlayer > maxDistanceToPlayer) reached = false;
			}
		}
		else {
			
			// Search player
			yield return StartCoroutine("SearchPlayer", player);
			reached = false;
		}
		
		
		yield return true;
	}
}

// Shoot
public virtual 
IEnumerator Shoot () {
	
	if(aiAnim.busy) yield break;
	
	if(FindClosest() != null) closestEnemy = FindClosest().transform;
	
	aiAnim.aim = true;
	// Enable all aim behaviours
	if(aimWeapons.Length!=0)
	{
		foreach(AimWeapons aim in aimWeapons)
		{
			aim.customTargetSettings.customTarget = closestEnemy;
			aim.on = true;
		}
	}
	
	if(aimOffscreen!=null) aimOffscreen.target = closestEnemy;	// Tells offscreen aim to aim at enemy if enemy is not detected
	if(headLookControl != null) headLookControl.targetTransform = closestEnemy;	// Heads aim at enemy
	// Animation clips must be named "aiming" and "shoot" followed by aiWeapons.weaponIndex, for
	// example "aiming0" and "shoot0".
	animation.CrossFade("aiming" + aiWeapons.weaponIndex, 0.1f);	// Enable aiming animation
	
	float burstTime = 0;

	// Phase one only aims for burstIntervalMin–burstIntervalMax seconds. Firing starts in the
	// second loop.
	burstTime = UnityEngine.Random.Range(burstIntervalMin,burstIntervalMax);
	
	while(burstTime>0)
	{
		if(closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy || aiAnim.busy) yield break;
		
		if(headLookControl != null) 
		{
			for(int i=0; i < headLookControl.segments.Length; i++)
			headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect,!headLookControl.segments[i].useForAiming ? 0 : 1, Time.deltaTime*6.0f);
		}
		
		RotateTowards(closestEnemy.position);
		
		burstTime -= Time.deltaTime;
		
		yield return true;
	}
	
	burstTime = UnityEngine.Random.Range(burstTimeMin,burstTimeMax);
	
	while(burstTime>0)
	{
		// Check if enemy are gone
		if(closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy || (!CanSeeTarget(closestEnemy, shootRange) && UnityEngine.Random.value > 0.25f) || aiAnim.busy)
		{
			animation.Stop("shoot" + aiWeapons.weaponIndex);
			break;
		}
		
		if(aiWeapons.universalWeapons[aiWeapons.weaponIndex]!=null)	// Load thru universal weapons who have shoot animation clips
		{
			if(aiWeapons.universalWeapons[aiWeapons.weaponIndex].shoot) animation.CrossFade("shoot" + aiWeapons.weaponIndex, 0);
			else animation.Stop("shoot" + aiWeapons.weaponIndex);
		}
		
		if(headLookControl != null) 
		{
			for(int i=0; i < headLookControl.segments.Length; i++)
			headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect,!headLookControl.segments[i].useForAiming ? 0 : 1, Time.deltaTime*6.0f);
		}
		
		RotateTowards(closestEnemy.position);
		
		// Fire is sent every frame of the burst. The rate of fire is left to the receivers.
		BroadcastMessage("Fire",SendMessageOptions.DontRequireReceiver);
		
		burstTime -= Time.deltaTime;
		yield return true;
	}
	
	// Disable shoot animation
	animation.Stop("shoot" + aiWeapons.weaponIndex);
}

public virtual 
void StopAim () {
	
	aiAnim.aim = false;
	
	if(aimWeapons.Length!=0) foreach(AimWeapons aim in aimWeapons)
	{
		aim.on = false;
	}
	
	if(headLookControl != null) 
	{
		headLookControl.targetTransform = closestEnemy;
		for(int i=0; i < headLookControl.segments.Length; i++) headLookControl.segments[i].effect = 
			Mathf.Lerp(headLookControl.segments[i].effect,headLookControl.segments[i].useForAiming?0:1,Time.deltaTime*3.0f);	// Disable responsive head look at target
	}
	animation.Stop("aiming" + aiWeapons.weaponIndex);	// Disable aiming animation
}

// Reloading
public virtual 
IEnumerator Reloading (float reloadTime) {

	yield return new WaitForSeconds(reloadTime);
}

// Attack player
public virtual 
IEnumerator AttackPlayer () {
	
	lastVisibleEnemyPosition = closestEnemy.position;
	
	while(true)
	{
		// Aiming is dropped on every pass and only set again inside Shoot, so the weapon is
		// lowered whenever no burst is running.
		StopAim();
		
		// Cancel if in danger
		if(danger)
		{
			// Danger break
			yield break;
		}
		
		// If enemy gone quit attacking
		if(closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy)
		{
			if(enemyDeadSound.Length!=0||enemyDeadTransmit.Length!=0) if(Time.time > enemyDeadTimer)
			{
				StartCoroutine(MaySpeak(enemyDeadSound, enemyDeadTransmit, 0.5f));
				
				enemyDeadTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * enemyDeadInterval;
			}
			
			wasDetected = false;
			yield break;
		}
		
		if(FindClosest() != null) closestEnemy = FindClosest().transform;
		
		float distanceToEnemy = Vector3.Distance(t.position, closestEnemy.position);
		
		if(distanceToEnemy > attackRange) yield break;
		
		aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
		
		if(CanSeeTarget(closestEnemy, attackRange))
		{
			if(enemyDetectionSound.Length!=0||enemyDetectionTransmit.Length!=0) if(Time.time > enemyDetectionTimer)
			{
				StartCoroutine(MaySpeak(enemyDetectionSound, enemyDetectionTransmit, 0.3f));
				
				enemyDetectionTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * enemyDetectionInterval;
			}
			
			wasDetected = true;
			
			lastVisibleEnemyPosition = closestEnemy.position;
			
			Vector3 forward = t.TransformDirection(Vector3.forward);
			Vector3 enemyDirection = lastVisibleEnemyPosition - t.position;
			enemyDirection.y = 0;
			float angleToEnemy = Vector3.Angle(enemyDirection, forward);

			if(distanceToEnemy < moveOnRange)
			{
				// Once an enemy is seen within moveOnRange, both inspector flags are forced on for
				// the rest of this component's life.
				if(!moveTowardsEnemies || !searchForEnemies)
				{
					moveTowardsEnemies = true;
					searchForEnemies = true;
				}
			}
			
			if(moveTowardsEnemies && distanceToEnemy > dontComeCloserRange) FindPath(lastVisibleEnemyPosition);
			
			if(distanceToEnemy < dontComeCloserRange)
			{
				currDistance = dontComeCloserRange;
				
				if(beforeShootSound.Length!=0||beforeShootTransmit.Length!=0) if(Time.time > beforeShootTimer)
				{
					StartCoroutine(MaySpeak(beforeShootSound, beforeShootTransmit, 0.1f));
						
					beforeShootTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * beforeShootInterval;
				}
					
				RotateTowards(lastVisibleEnemyPosition);
				// Bursts at close range are skipped when the enemy is nearer than 2 units. That
				// case is handled by backing away below.
				if(distanceToEnemy > 2 && (angleToEnemy < shootAngle && !aiAnim.busy)) {
				
					yield return StartCoroutine("Shoot");
				}
			}
			else if(distanceToEnemy < shootRange && distanceToEnemy > dontComeCloserRange && (Mathf.Abs(distanceToEnemy - currDistance) > shootDistStep || Time.time > shootTimer))
			{
				if(beforeShootSound.Length!=0||beforeShootTransmit.Length!=0) if(Time.time > beforeShootTimer)
				{
					StartCoroutine(MaySpeak(beforeShootSound, beforeShootTransmit, 0.1f));
						
					beforeShootTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * beforeShootInterval;
				}
				
				RotateTowards(lastVisibleEnemyPosition);
				if((angleToEnemy < shootAngle && !aiAnim.busy)) {
				
					yield return StartCoroutine("Shoot");
			
					currDistance = distanceToEnemy;
					shootTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * shootTimeStep;
				}
			}

			if(distanceToEnemy > shootRange) currDistance = shootRange;
			
			if(distanceToEnemy < 2)
			{
				// Steps back along the flattened enemy direction, scaled by how far inside 2 units
				// the enemy is.
				Vector3 wishPos = t.position - enemyDirection * (2 - distanceToEnemy);
				MoveBackwards(wishPos);
			}
		}
		else
		{
			currDistance = shootRange;
			if(searchForEnemies)	// Search for target
			{
				yield return StartCoroutine("SearchPlayer", closestEnemy);
			}
			
			// After a fruitless search the attack ends and control returns to Patrol.
			if(!CanSeeTarget(closestEnemy, attackRange)) yield break;
		}
		
		yield return true;
	}
}

// Search player
public virtual 
IEnumerator SearchPlayer (Transform target)
{
	// Enemy searches last searchTimeMin–searchTimeMax s. Searches for the player use the integer
	// overload, so they last a whole number of seconds from 60 to 119.
	float searchTime = target == closestEnemy ? UnityEngine.Random.Range(searchTimeMin,searchTimeMax) : UnityEngine.Random.Range(60,120);
	// For the first 3.2–5 s of the search (intuitiveSearchTime 4 × 0.8–1.25), the enemy's real
	// position is tracked. After that the last tracked position is kept.
	float intuitiveTimeout = searchTime - UnityEngine.Random.Range(0.80f, 1.25f) * intuitiveSearchTime;
	Vector3 searchPosition = new Vector3();
	
	while(searchTime > 0)
	{
		if(target == null || !target.gameObject.activeInHierarchy || danger) break;
		
		// Abort search
		if(target == player && (CanSeeTarget(target, playerLostDistance) || Vector3.Distance(t.position, player.position) > playerLostDistance)) break;
		if(FindClosest() != null) closestEnemy = FindClosest().transform;
		if(CanSeeTarget(closestEnemy, attackRange)) break;
		
		if(target == closestEnemy)
		{
			if(searchTime > intuitiveTimeout) searchPosition = closestEnemy.position;
		}
		else searchPosition = player.position;
		
		if(headLookControl != null) 
		{
			headLookControl.targetTransform = closestEnemy;
			for(int i=0; i < headLookControl.segments.Length; i++) headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect,0,Time.deltaTime*3.0f);	// Disable responsive head look at target
		}
		
		if(playerSearchSound.Length!=0||playerSearchTransmit.Length!=0) if(target == player) if(Time.time > playerSearchTimer)
		{
			StartCoroutine(MaySpeak(playerSearchSound, playerSearchTransmit, 0.5f));
			
			playerSearchTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * playerSearchInterval;
		}
		
		if(enemySearchSound.Length!=0||enemySearchTransmit.Length!=0) if(target == closestEnemy) if(Time.time > enemySearchTimer)
		{
			StartCoroutine(MaySpeak(enemySearchSound, enemySearchTransmit, 0.5f));
			
			enemySearchTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * enemySearchInterval;
		}

		aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
		FindPath(searchPosition);
		searchTime -= Time.deltaTime;
		yield return null;
	}
}

// May speak
public virtual 
IEnumerator MaySpeak (AudioClip[] sound, AudioClip[] transmitted, float delay) {
	
	int index;
	
	// The delay runs before the playing check, so a line that finds another line playing is
	// dropped, not queued.
	yield return new WaitForSeconds(delay);
	
	if(!playing)
	{
		playing = true;
		
		// One index serves both arrays, so the entries pair up. When both arrays are filled,
		// transmitted needs at least as many entries as sound.
		if(sound.Length!=0) index = UnityEngine.Random.Range(0,sound.Length);
		else index = UnityEngine.Random.Range(0,transmitted.Length);
		
		if(sound.Length!=0) if(sound[index]!=null)
		{
			audio.clip = sound[index];
			// The volume is restored to the value captured in Start.
			audio.volume = vol;
			audio.Play();
		}
		
		if(transmitted.Length!=0) if(transmitted[index]!=null)
		{
			// Radio clips play on the AudioSource at the player's root, so they are heard at the
			// player regardless of distance.
			player.transform.root.audio.PlayOneShot(transmitted[index]);
		}
		
		if(sound.Length!=0 && sound[index]!=null) yield return new WaitForSeconds(sound[index].length);
		else if(transmitted.Length!=0 && transmitted[index]!=null) yield return new WaitForSeconds(transmitted[index].length);
		
		playing = false;
	}
}

// Conversation
public virtual 
void Conversation (int index, float delay) {
	
	// Conversations are skipped while an enemy is visible. index must be valid for every non-empty
	// conversation array.
	if(conversationSound.Length!=0||conversationTransmit.Length!=0) if(!CanSeeTarget(closestEnemy, attackRange))
	{
		if(conversationSound.Length==0) StartCoroutine(IndexedSpeak(null, conversationTransmit[index], delay + 0.3f));
		else if(conversationTransmit.Length==0) StartCoroutine(IndexedSpeak(conversationSound[index], null, delay + 0.3f));
		else StartCoroutine(IndexedSpeak(conversationSound[index], conversationTransmit[index], delay + 0.3f));
	}
}

// Can target be seen
public virtual 
bool CanSeeTarget (Transform target, float distanceToTarget) {
	
	if(target == null || !target.gameObject.activeInHierarchy) return false;
	
	// Range is measured from the character's position, but line of sight is measured from
	// lookFrom.
	if(!(Vector3.Distance(t.position, target.position) <= distanceToTarget)) return false;
	
	RaycastHit lookFromHit = new RaycastHit();
	
	// Visible only if the first thing hit within lookFromLayerMask resolves to the target's own
	// transform. Anything on that mask in between blocks sight.
	return Physics.Linecast(lookFrom.position, target.position, out lookFromHit, lookFromLayerMask.value) && lookFromHit.transform == target;
}

// Look at target
public virtual 
void RotateTowards(Vector3 position) {
	
	// Stops movement so the character turns in place.
	aiAnim.SetSpeed(0);
	
	Vector3 direction = position - t.position;
	direction.y = 0;
	
	aiAnim.RotateTowards(direction);
}

// Move towards
public virtual 
void MoveTowards(Vector3 position) {
	
	Vector3 direction = position - t.position;
	direction.y = 0;
	
	aiAnim.MoveTowards(direction);
}

// Move backwards
public virtual 
void MoveBackwards(Vector3 position) {
	
	Vector3 direction = position - t.position;
	direction.y = 0;
	
	aiAnim.MoveBackwards(direction);
}

public virtual 
AutoWayPoint PickNextWaypoint(AutoWayPoint currentWaypoint)
{
	// When fleeing, the preferred direction points away from the enemy and is not normalized, so a
	// score can fall below -10 when the enemy is over ten units away: a waypoint lying well toward
	// it is then never picked.
	Vector3 ourDirection = closestEnemy != null && danger && !aiAnim.underWater ? t.position - closestEnemy.position : t.TransformDirection(Vector3.forward);
	AutoWayPoint bestWaypoint = currentWaypoint;
	// Starting at -10, below any possible dot product of -1, means any other candidate wins. With
	// none, the current waypoint is returned.
	float currentScore = -10;
	
	// In danger every waypoint is a candidate. Otherwise only the waypoints connected to the
	// current one are.
	foreach(AutoWayPoint newWaypoint in danger ? AutoWayPoint.waypoints : currentWaypoint.connected)
	{
		Vector3 dirToWaypoint = Vector3.Normalize(newWaypoint.transform.position - t.position);
		float moveScore = Vector3.Dot(dirToWaypoint,ourDirection);
		
		if (moveScore > currentScore && newWaypoint != currentWaypoint)
		{
			currentScore = moveScore;
			bestWaypoint = newWaypoint;
		}
	}
	
	return bestWaypoint;
}

// Find closest of an object
public virtual 
GameObject FindClosest () {
	
	// Each call repeats the tag search and casts one linecast per enemy within attackRange.
	GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
	GameObject closest = null;
	float minimumDistance = Mathf.Infinity;
	Vector3 position = t.position;
	
	foreach(GameObject enemy in enemies)
	{
		Vector3 offset = enemy.transform.position - position;
		// Squared distances avoid a square root and keep the same ordering.
		float curDistance = offset.sqrMagnitude;
		// Only enemies visible within attackRange count. The result is null when none are.
		if(curDistance < minimumDistance && CanSeeTarget(enemy.transform, attackRange))
		{
			closest = enemy;
			minimumDistance = curDistance;
		}
	}

	return closest;
}

// Indexed speak for conversations
public virtual 
IEnumerator IndexedSpeak (AudioClip sound, AudioClip transmitted, float delay) {

	yield return new WaitForSeconds(delay);
	
	if(!playing)
	{
		playing = true;
		
		if(sound != null)
		{
			audio.clip = sound;
			audio.volume = vol;
			audio.Play();
		}
		
		if(transmitted != null)
		{
			player.transform.root.audio.PlayOneShot(transmitted);
		}
		
		if(sound != null) yield return new WaitForSeconds(sound.length);
		else if(transmitted != null) yield return new WaitForSeconds(transmitted.length);
		
		playing = false;
	}
}

public virtual 
Vector3 GridProjection (Vector3 target, float gridProjectionDist) {
	
	Vector3 position = new Vector3();
	
	RaycastHit hit = new RaycastHit();
	
	// Drops the target onto gridProjectionMask surfaces up to gridProjectionDist below it. If
	// nothing is hit, the target is used unchanged.
	if(Physics.Raycast(target, -Vector3.up, out hit, gridProjectionDist, gridProjectionMask.value))
	{
		Debug.DrawRay(target, -Vector3.up * hit.distance , Color.cyan);
		position = hit.point;
	}
	else position = target;
	
	return position;
}
}

public enum FriendlyPathType { None, Internal, AStar }

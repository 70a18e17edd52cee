/*
 * Drives an enemy character through patrol, attack, search and flight, as a set of Unity
 * coroutines that hand control to each other. OnEnable starts FindPath… no: OnEnable starts
 * FindPlayer, which starts Patrol; Patrol walks between waypoints and, when a target is visible,
 * either starts StopAttack (flight) or runs AttackPlayer to completion. AttackPlayer in turn runs
 * Shoot for bursts and SearchPlayer when sight is lost, and each returns to its caller when its
 * condition ends. Their shared state is the target transform, the danger and wasDetected flags,
 * and a set of time stamps that limit voice lines and repaths. Movement always goes through
 * FindPath, which steers the animation component straight, via a NavMeshAgent or via a waypoint
 * supplied by CurrentWaypoint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Enemy AI")]
public class EnemyAI : MonoBehaviour
{
    /// <summary>
    /// Distance within which a visible target is picked up and attacked; beyond it AttackPlayer
    /// ends and FindClosest ignores candidates.
    /// </summary>
    public float attackRange;

    public float fleeProbability;

    public float minFleeTime;

    public float shootRange;

    /// <summary>
    /// A new burst starts early once the distance to the target has changed by more than this since
    /// the last burst.
    /// </summary>
    public float shootDistStep;

    /// <summary>
    /// Base delay between bursts at an unchanged distance, jittered by 0.75 to 1.25 after each
    /// burst.
    /// </summary>
    public float shootTimeStep;

    /// <summary>
    /// Largest angle in degrees between the body's forward and the flattened direction to the
    /// target at which Shoot may start.
    /// </summary>
    public float shootAngle;

    /// <summary>
    /// Inside this distance the enemy stops closing in and fires from where it stands.
    /// </summary>
    public float dontComeCloserRange;

    public bool shootEnemies;

    public bool moveTowardsEnemies;

    public bool searchForEnemies;

    /// <summary>
    /// Once the target is closer than this, moveTowardsEnemies and searchForEnemies are both
    /// switched on and stay on.
    /// </summary>
    public float moveOnRange;

    public float searchTimeMin;

    public float searchTimeMax;

    public float burstIntervalMin;

    public float burstIntervalMax;

    public float burstTimeMin;

    public float burstTimeMax;

    public string waypointsGroupName;

    /// <summary>
    /// Distance to the current waypoint at which a calm patrol picks the next one.
    /// </summary>
    public float pickNextWaypointDistance;

    public AudioClip[] detectionSound;

    public float detectionInterval;

    public AudioClip[] panicSound;

    public float panicInterval;

    public float panicRepathInterval;

    public AudioClip[] beforeShootSound;

    public float beforeShootInterval;

    public AudioClip[] searchSound;

    public float searchInterval;

    public AudioClip[] playerDeadSound;

    public float playerDeadInterval;

    /// <summary>
    /// Origin of the line-of-sight linecast in CanSeeTarget.
    /// </summary>
    public Transform lookFrom;

    public LayerMask lookFromLayerMask;

    /// <summary>
    /// Layers hit by the downward ray in GridProjection when snapping a destination to the ground.
    /// </summary>
    public LayerMask gridProjectionMask;

    public EnemyPathType usePathfinding;

    /// <summary>
    /// Base interval between NavMeshAgent destination updates in Internal mode.
    /// </summary>
    public float internalRepathRate;

    [HideInInspector]
    public bool wasDetected;

    [HideInInspector]
    public bool danger;

    private Transform t;

    private Transform target;

    /// <summary>
    /// Distance at the last burst, compared against shootDistStep; reset to shootRange or
    /// dontComeCloserRange when the target leaves the middle band.
    /// </summary>
    private float currDistance;

    private AIAnimation aiAnim;

    private HeadLookController headLookControl;

    private AIWeapons aiWeapons;

    private AimWeapons[] aimWeapons;

    private AimOffscreen aimOffscreen;

    private NavMeshAgent agent;

    /// <summary>
    /// Next point on the A* path, set by CurrentWaypoint and reset to the own position in OnEnable.
    /// </summary>
    private Vector3 currentWaypoint;

    /// <summary>
    /// Fallback patrol point when no waypoint in the group is found.
    /// </summary>
    private Vector3 initialPosition;

    /// <summary>
    /// Base idle time at a waypoint, overwritten by each waypoint's pauseTime.
    /// </summary>
    private float patrolPauseTime;

    /// <summary>
    /// Length of the start of a search during which the live target position is followed.
    /// </summary>
    private float intuitiveSearchTime;

    private float internalRepathTimer;

    private float detectionTimer;

    private float panicTimer;

    private float panicRepathTimer;

    private float shootTimer;

    private float beforeShootTimer;

    private float searchTimer;

    private float playerDeadTimer;

    /// <summary>
    /// Set while MaySpeak plays a clip, so a second line is dropped rather than cutting the first
    /// off.
    /// </summary>
    private bool playing;

    /// <summary>
    /// Volume read in Start and reapplied before each clip.
    /// </summary>
    private float vol;

    public EnemyAI()
    {
        this.attackRange = 50f;
        this.fleeProbability = 0f;
        this.minFleeTime = 15f;
        this.shootRange = 30f;
        this.shootDistStep = 5f;
        this.shootTimeStep = 5f;
        this.shootAngle = 4f;
        this.dontComeCloserRange = 5f;
        this.shootEnemies = true;
        this.moveTowardsEnemies = true;
        this.searchForEnemies = true;
        this.moveOnRange = 10f;
        this.searchTimeMin = 15f;
        this.searchTimeMax = 30f;
        this.burstIntervalMin = 0.5f;
        this.burstIntervalMax = 1f;
        this.burstTimeMin = 0.05f;
        this.burstTimeMax = 0.3f;
        this.waypointsGroupName = "Shared";
        this.pickNextWaypointDistance = 2f;
        this.detectionInterval = 10f;
        this.panicInterval = 6f;
        this.panicRepathInterval = 1f;
        this.beforeShootInterval = 10f;
        this.searchInterval = 30f;
        this.playerDeadInterval = 10f;
        this.lookFromLayerMask = -1;
        this.usePathfinding = EnemyPathType.None;
        this.internalRepathRate = 0.5f;
        this.patrolPauseTime = 10f;
        this.intuitiveSearchTime = 4f;
        // The time stamps start at -1 so the first check of Time.time against each passes at once.
        this.internalRepathTimer = -1f;
        this.detectionTimer = -1f;
        this.panicTimer = -1f;
        this.panicRepathTimer = -1f;
        this.shootTimer = -1f;
        this.beforeShootTimer = -1f;
        this.searchTimer = -1f;
        this.playerDeadTimer = -1f;
    }

    public virtual void Start()
    {
        // Caches components; the agent, if any, only plans paths, since its position and rotation
        // updates are turned off and aiAnim moves the body.
        this.t = this.transform;
        this.initialPosition = this.t.position;
        this.aiAnim = this.GetComponent<AIAnimation>();
        this.headLookControl = this.GetComponent<HeadLookController>();
        this.aiWeapons = this.GetComponent<AIWeapons>();
        this.aimWeapons = this.GetComponentsInChildren<AimWeapons>(true);
        this.aimOffscreen = this.GetComponentInChildren<AimOffscreen>();
        this.agent = this.GetComponent<NavMeshAgent>();
        if (this.agent != null)
        {
            this.agent.updatePosition = false;
            this.agent.updateRotation = false;
        }
        this.vol = this.audio.volume;
    }

    public virtual void OnEnable()
    {
        // Clearing the A* waypoint to the own position keeps a re-enabled enemy from steering
        // toward a stale point.
        this.currentWaypoint = this.transform.position;
        this.currDistance = this.shootRange;
        this.danger = false;
        this.playing = false;
        this.StartCoroutine(this.FindPlayer());
    }

    public virtual void OnDisable()
    {
        // Detection is cleared so a re-enabled enemy starts undetected, and its loops stop, since
        // OnEnable starts them again.
        this.wasDetected = false;
        this.StopAllCoroutines();
    }

    public virtual IEnumerator FindPlayer()
    {
        // Yields once before the weapons are lowered and patrol starts.
        yield return Time.timeSinceLevelLoad > 0f;
        if (this.aimWeapons.Length != 0)
        {
            foreach (AimWeapons aimWeapon in this.aimWeapons)
            {
                aimWeapon.on = false;
            }
        }
        this.StartCoroutine(this.Patrol());
    }

    public virtual void Update()
    {
        // The animation stops waiting while the enemy is fleeing or has seen its target.
        this.aiAnim.stopWaiting = this.danger || this.wasDetected;
        if (this.usePathfinding == EnemyPathType.AStar)
        {
            Debug.DrawLine(this.t.position, this.currentWaypoint, Color.blue);
        }
    }

    /// <summary>
    /// Steers one frame toward destination; callers invoke it every frame, and it does nothing
    /// while the component is disabled.
    /// </summary>
    public virtual void FindPath(Vector3 destination)
    {
        if (!this.enabled)
        {
            return;
        }
        Vector3 projected;
        if (this.usePathfinding == EnemyPathType.Internal)
        {
            projected = this.GridProjection(destination, 50f);
            // The agent does not move the body, so it is kept where the body is.
            this.agent.nextPosition = this.t.position;
            // The agent destination is refreshed only when the jittered timer has expired; with a
            // rate of 0.5 that is every 0.375 to 0.625 seconds.
            if (Time.time > this.internalRepathTimer)
            {
                this.agent.destination = projected;
                this.internalRepathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * this.internalRepathRate;
            }
            foreach (Vector3 corner in this.agent.path.corners)
            {
                Debug.DrawRay(corner, Vector3.up * 2f, Color.yellow);
            }
            // The body steers toward the agent's steeringTarget, the next corner of its current
            // path.
            this.MoveTowards(this.agent.steeringTarget);
        }
        else if (this.usePathfinding == EnemyPathType.AStar)
        {
            projected = this.GridProjection(destination, 50f);
            // In A* mode the projected goal is sent by message to components on this object, while
            // the body keeps steering toward currentWaypoint, which CurrentWaypoint updates.
            this.SendMessage("TargetPosition", projected, SendMessageOptions.DontRequireReceiver);
            this.MoveTowards(this.currentWaypoint);
        }
        else
        {
            this.MoveTowards(destination);
        }
    }

    /// <summary>
    /// Receiver for the current point on the A* path.
    /// </summary>
    public virtual void CurrentWaypoint(Vector3 position)
    {
        this.currentWaypoint = position;
    }

    public virtual IEnumerator Patrol()
    {
        // The loop runs once per frame; the nearest waypoint of the named group is its start, or
        // initialPosition if none exists.
        AutoWayPoint waypoint = AutoWayPoint.FindClosest(this.t.position, this.waypointsGroupName);
        while (true)
        {
            // A lost or inactive target clears detection; FindClosest may still replace it below.
            if (this.target == null || !this.target.gameObject.activeInHierarchy)
            {
                this.wasDetected = false;
            }
            if (this.FindClosest() != null)
            {
                this.target = this.FindClosest().transform;
            }
            if (!this.danger && this.CanSeeTarget(this.target, this.attackRange))
            {
                // With fleeProbability 0.25, each frame on which a calm enemy sees its target
                // starts flight with a chance of about a quarter; the value is clamped to 0 to 1.
                if (UnityEngine.Random.value <= Mathf.Clamp01(this.fleeProbability))
                {
                    this.StartCoroutine(this.StopAttack());
                }
                else
                {
                    if (this.detectionSound.Length != 0 && Time.time > this.detectionTimer)
                    {
                        this.StartCoroutine(this.MaySpeak(this.detectionSound, 0.3f));
                        this.detectionTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * this.detectionInterval;
                    }
                    if (this.shootEnemies)
                    {
                        // Patrol is suspended until AttackPlayer ends, which happens when the
                        // target is dead, out of range, out of sight after searching, or danger is
                        // set.
                        yield return this.StartCoroutine("AttackPlayer");
                    }
                }
            }
            if (this.headLookControl != null)
            {
                this.headLookControl.targetTransform = this.target;
                for (int i = 0; i < this.headLookControl.segments.Length; i++)
                {
                    // While patrolling, head look effect on every segment eases toward 0.
                    this.headLookControl.segments[i].effect = Mathf.Lerp(this.headLookControl.segments[i].effect, 0f, Time.deltaTime * 3f);
                }
            }
            Vector3 waypointPosition;
            if (waypoint == null)
            {
                waypointPosition = this.initialPosition;
            }
            else
            {
                waypointPosition = waypoint.transform.position;
                this.patrolPauseTime = waypoint.pauseTime;
            }
            // A calm enemy advances when within pickNextWaypointDistance of the waypoint and then
            // idles; a fleeing one repicks whenever panicRepathTimer expires, wherever it is, and
            // never idles.
            if ((!this.danger) ? (Vector3.Distance(waypointPosition, this.t.position) < this.pickNextWaypointDistance) : (Time.time > this.panicRepathTimer))
            {
                if (waypoint != null)
                {
                    waypoint = this.PickNextWaypoint(waypoint);
                }
                if (this.danger)
                {
                    this.panicRepathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * this.panicRepathInterval;
                }
                else
                {
                    yield return this.StartCoroutine("Idle");
                }
            }
            // Walk speed on patrol, run speed while fleeing.
            this.aiAnim.SetSpeed((!this.danger) ? this.aiAnim.aiMovement.walkSpeed : this.aiAnim.aiMovement.runSpeed);
            this.FindPath(waypointPosition);
            yield return null;
        }
    }

    public virtual IEnumerator Idle()
    {
        // Pause length is patrolPauseTime times 0.75 to 1.25; with pauseTime 10 it lasts 7.5 to
        // 12.5 seconds unless danger or a visible target ends it.
        float timeout = UnityEngine.Random.Range(0.75f, 1.25f) * this.patrolPauseTime;
        while (timeout > 0f)
        {
            if (this.FindClosest() != null)
            {
                this.target = this.FindClosest().transform;
            }
            if (this.danger || this.CanSeeTarget(this.target, this.attackRange))
            {
                yield break;
            }
            this.aiAnim.SetSpeed(0f);
            timeout -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Does nothing if a flight is already running, so flights never overlap.
    /// </summary>
    public virtual IEnumerator StopAttack()
    {
        if (this.danger)
        {
            yield break;
        }
        // Flight lasts minFleeTime on land, or 2 to 4 seconds under water, where no panic lines
        // are spoken.
        float timeout = (!this.aiAnim.underWater) ? this.minFleeTime : UnityEngine.Random.Range(2f, 4f);
        while (timeout > 0f)
        {
            // Because StartCoroutine runs up to the first yield at once, danger is already true
            // when the caller continues.
            this.danger = true;
            if (!this.aiAnim.underWater && this.panicSound.Length != 0 && Time.time > this.panicTimer && !this.playing)
            {
                this.StartCoroutine(this.MaySpeak(this.panicSound, 0.3f));
                this.panicTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * this.panicInterval;
            }
            timeout -= Time.deltaTime;
            if (timeout <= 0f)
            {
                this.danger = false;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Returns true only if the target is active, within distanceToTarget of the body, and the
    /// first collider on the linecast from lookFrom belongs to the target itself; any obstacle in
    /// between hides it.
    /// </summary>
    public virtual bool CanSeeTarget(Transform target, float distanceToTarget)
    {
        if (target == null || !target.gameObject.activeInHierarchy)
        {
            return false;
        }
        if (Vector3.Distance(this.t.position, target.position) > distanceToTarget)
        {
            return false;
        }
        RaycastHit hit;
        return Physics.Linecast(this.lookFrom.position, target.position, out hit, this.lookFromLayerMask.value) && hit.transform == target;
    }

    /// <summary>
    /// Does nothing while the animation is busy; otherwise aims at the closest visible target, then
    /// fires one burst.
    /// </summary>
    public virtual IEnumerator Shoot()
    {
        if (this.aiAnim.busy)
        {
            yield break;
        }
        if (this.FindClosest() != null)
        {
            this.target = this.FindClosest().transform;
        }
        this.aiAnim.aim = true;
        if (this.aimWeapons.Length != 0)
        {
            foreach (AimWeapons aimWeapon in this.aimWeapons)
            {
                aimWeapon.customTargetSettings.customTarget = this.target;
                aimWeapon.on = true;
            }
        }
        if (this.aimOffscreen != null)
        {
            this.aimOffscreen.target = this.target;
        }
        if (this.headLookControl != null)
        {
            this.headLookControl.targetTransform = this.target;
        }
        // Animation names end in the weapon index, so weapon 0 uses "aiming0" and "shoot0".
        this.animation.CrossFade("aiming" + this.aiWeapons.weaponIndex, 0.1f);
        // Aiming phase: the body turns toward the target for burstIntervalMin to burstIntervalMax
        // seconds before firing.
        float timer = UnityEngine.Random.Range(this.burstIntervalMin, this.burstIntervalMax);
        while (timer > 0f)
        {
            if (this.target == null || !this.target.gameObject.activeInHierarchy || this.aiAnim.busy)
            {
                yield break;
            }
            if (this.headLookControl != null)
            {
                for (int i = 0; i < this.headLookControl.segments.Length; i++)
                {
                    this.headLookControl.segments[i].effect = Mathf.Lerp(this.headLookControl.segments[i].effect, (!this.headLookControl.segments[i].useForAiming) ? 0f : 1f, Time.deltaTime * 6f);
                }
            }
            this.RotateTowards(this.target.position);
            timer -= Time.deltaTime;
            yield return null;
        }
        // Burst phase: Fire is broadcast every frame for burstTimeMin to burstTimeMax seconds.
        timer = UnityEngine.Random.Range(this.burstTimeMin, this.burstTimeMax);
        while (timer > 0f)
        {
            // Out of sight, each frame ends the burst with a chance of about three in four, so
            // short bursts can run on briefly after cover is taken.
            if (this.target == null || !this.target.gameObject.activeInHierarchy || (!this.CanSeeTarget(this.target, this.shootRange) && UnityEngine.Random.value > 0.25f) || this.aiAnim.busy)
            {
                this.animation.Stop("shoot" + this.aiWeapons.weaponIndex);
                yield break;
            }
            if (this.aiWeapons.universalWeapons[this.aiWeapons.weaponIndex] != null)
            {
                // The shoot animation plays only while the weapon reports shoot; otherwise it is
                // stopped.
                if (this.aiWeapons.universalWeapons[this.aiWeapons.weaponIndex].shoot)
                {
                    this.animation.CrossFade("shoot" + this.aiWeapons.weaponIndex, 0f);
                }
                else
                {
                    this.animation.Stop("shoot" + this.aiWeapons.weaponIndex);
                }
            }
            if (this.headLookControl != null)
            {
                for (int i = 0; i < this.headLookControl.segments.Length; i++)
                {
                    this.headLookControl.segments[i].effect = Mathf.Lerp(this.headLookControl.segments[i].effect, (!this.headLookControl.segments[i].useForAiming) ? 0f : 1f, Time.deltaTime * 6f);
                }
            }
            this.RotateTowards(this.target.position);
            this.BroadcastMessage("Fire", SendMessageOptions.DontRequireReceiver);
            timer -= Time.deltaTime;
            yield return null;
        }
        this.animation.Stop("shoot" + this.aiWeapons.weaponIndex);
    }

    /// <summary>
    /// Lowers the weapons and eases aiming segments of the head look toward 0 and the others toward
    /// 1; AttackPlayer calls it at the start of each frame, so aiming stays on only while Shoot
    /// runs.
    /// </summary>
    public virtual void StopAim()
    {
        this.aiAnim.aim = false;
        if (this.aimWeapons.Length != 0)
        {
            foreach (AimWeapons aimWeapon in this.aimWeapons)
            {
                aimWeapon.on = false;
            }
        }
        if (this.headLookControl != null)
        {
            this.headLookControl.targetTransform = this.target;
            for (int i = 0; i < this.headLookControl.segments.Length; i++)
            {
                this.headLookControl.segments[i].effect = Mathf.Lerp(this.headLookControl.segments[i].effect, (!this.headLookControl.segments[i].useForAiming) ? 1f : 0f, Time.deltaTime * 3f);
            }
        }
        this.animation.Stop("aiming" + this.aiWeapons.weaponIndex);
    }

    /// <summary>
    /// Only waits reloadTime seconds.
    /// </summary>
    public virtual IEnumerator Reloading(float reloadTime)
    {
        yield return new WaitForSeconds(reloadTime);
    }

    public virtual IEnumerator AttackPlayer()
    {
        // Callers start this only after CanSeeTarget has returned true, so target is set here.
        Vector3 lastVisiblePlayerPosition = this.target.position;
        while (true)
        {
            this.StopAim();
            if (this.danger)
            {
                yield break;
            }
            // A dead or disabled target ends the attack with an optional voice line and clears
            // detection.
            if (this.target == null || !this.target.gameObject.activeInHierarchy)
            {
                if (this.playerDeadSound.Length != 0 && Time.time > this.playerDeadTimer)
                {
                    this.StartCoroutine(this.MaySpeak(this.playerDeadSound, 0.3f));
                    this.playerDeadTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * this.playerDeadInterval;
                }
                this.wasDetected = false;
                yield break;
            }
            if (this.FindClosest() != null)
            {
                this.target = this.FindClosest().transform;
            }
            float distance = Vector3.Distance(this.t.position, this.target.position);
            if (distance > this.attackRange)
            {
                yield break;
            }
            this.aiAnim.SetSpeed(this.aiAnim.aiMovement.runSpeed);
            if (this.CanSeeTarget(this.target, this.attackRange))
            {
                this.wasDetected = true;
                lastVisiblePlayerPosition = this.target.position;
                // angle is measured on the horizontal plane between the body's forward and the
                // direction to the target.
                Vector3 forward = this.t.TransformDirection(Vector3.forward);
                Vector3 targetDirection = lastVisiblePlayerPosition - this.t.position;
                targetDirection.y = 0f;
                float angle = Vector3.Angle(targetDirection, forward);
                if (distance < this.moveOnRange && (!this.moveTowardsEnemies || !this.searchForEnemies))
                {
                    this.moveTowardsEnemies = true;
                    this.searchForEnemies = true;
                }
                if (this.moveTowardsEnemies && distance > this.dontComeCloserRange)
                {
                    this.FindPath(lastVisiblePlayerPosition);
                }
                // Close band, below dontComeCloserRange (5 by default): stand, turn and fire,
                // though not within 2 units.
                if (distance < this.dontComeCloserRange)
                {
                    this.currDistance = this.dontComeCloserRange;
                    if (this.beforeShootSound.Length != 0 && Time.time > this.beforeShootTimer)
                    {
                        this.StartCoroutine(this.MaySpeak(this.beforeShootSound, 0.1f));
                        this.beforeShootTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * this.beforeShootInterval;
                    }
                    this.RotateTowards(lastVisiblePlayerPosition);
                    if (distance > 2f && angle < this.shootAngle && !this.aiAnim.busy)
                    {
                        yield return this.StartCoroutine("Shoot");
                    }
                }
                // Middle band, between dontComeCloserRange and shootRange: fire when the distance
                // changed by more than shootDistStep or shootTimer expired; with step 5, a burst
                // at 20 units followed by a move to 14 units gives 6 > 5 and fires again at once.
                if (distance < this.shootRange && distance > this.dontComeCloserRange && (Mathf.Abs(distance - this.currDistance) > this.shootDistStep || Time.time > this.shootTimer))
                {
                    if (this.beforeShootSound.Length != 0 && Time.time > this.beforeShootTimer)
                    {
                        this.StartCoroutine(this.MaySpeak(this.beforeShootSound, 0.1f));
                        this.beforeShootTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * this.beforeShootInterval;
                    }
                    this.RotateTowards(lastVisiblePlayerPosition);
                    if (angle < this.shootAngle && !this.aiAnim.busy)
                    {
                        yield return this.StartCoroutine("Shoot");
                        this.currDistance = distance;
                        this.shootTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * this.shootTimeStep;
                    }
                }
                if (distance > this.shootRange)
                {
                    this.currDistance = this.shootRange;
                }
                if (distance < 2f)
                {
                    // targetDirection has length about equal to the horizontal distance, so at 1.5
                    // units the point lies 0.5 times that vector behind, about 0.75 units away.
                    Vector3 backPosition = this.t.position - targetDirection * (2f - distance);
                    this.MoveBackwards(backPosition);
                }
            }
            else
            {
                // Sight lost: search from the last seen position if allowed, then return to Patrol
                // unless the target is visible again.
                this.currDistance = this.shootRange;
                if (this.searchForEnemies)
                {
                    yield return this.StartCoroutine("SearchPlayer", lastVisiblePlayerPosition);
                }
                if (!this.CanSeeTarget(this.target, this.attackRange))
                {
                    yield break;
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Runs toward position for searchTimeMin to searchTimeMax seconds, ending early on danger, a
    /// lost target, or sight.
    /// </summary>
    public virtual IEnumerator SearchPlayer(Vector3 position)
    {
        float timeout = UnityEngine.Random.Range(this.searchTimeMin, this.searchTimeMax);
        // For example timeout 20 and factor 1 give 16, so for the first 4 seconds the live target
        // position is followed although the target is hidden; after that the last tracked point is
        // kept.
        float intuitiveTimeout = timeout - UnityEngine.Random.Range(0.8f, 1.25f) * this.intuitiveSearchTime;
        while (timeout > 0f)
        {
            if (this.target == null || !this.target.gameObject.activeInHierarchy || this.danger)
            {
                yield break;
            }
            if (this.FindClosest() != null)
            {
                this.target = this.FindClosest().transform;
            }
            if (this.CanSeeTarget(this.target, this.attackRange))
            {
                yield break;
            }
            if (timeout > intuitiveTimeout)
            {
                position = this.target.position;
            }
            if (this.headLookControl != null)
            {
                this.headLookControl.targetTransform = this.target;
                for (int i = 0; i < this.headLookControl.segments.Length; i++)
                {
                    this.headLookControl.segments[i].effect = Mathf.Lerp(this.headLookControl.segments[i].effect, 0f, Time.deltaTime * 3f);
                }
            }
            if (this.searchSound.Length != 0 && Time.time > this.searchTimer)
            {
                this.StartCoroutine(this.MaySpeak(this.searchSound, 0.5f));
                this.searchTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * this.searchInterval;
            }
            this.aiAnim.SetSpeed(this.aiAnim.aiMovement.runSpeed);
            this.FindPath(position);
            timeout -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Stops the body and turns it toward position on the horizontal plane.
    /// </summary>
    public virtual void RotateTowards(Vector3 position)
    {
        this.aiAnim.SetSpeed(0f);
        Vector3 direction = position - this.t.position;
        direction.y = 0f;
        this.aiAnim.RotateTowards(direction);
    }

    public virtual void MoveTowards(Vector3 position)
    {
        Vector3 direction = position - this.t.position;
        direction.y = 0f;
        this.aiAnim.MoveTowards(direction);
    }

    public virtual void MoveBackwards(Vector3 position)
    {
        Vector3 direction = position - this.t.position;
        direction.y = 0f;
        this.aiAnim.MoveBackwards(direction);
    }

    public virtual AutoWayPoint PickNextWaypoint(AutoWayPoint currentWaypoint)
    {
        // A fleeing enemy on land scores waypoints by how far they lie away from the target;
        // otherwise by how far they lie ahead of it.
        Vector3 forward = (this.target != null && this.danger && !this.aiAnim.underWater) ? (this.t.position - this.target.position) : this.t.TransformDirection(Vector3.forward);
        AutoWayPoint best = currentWaypoint;
        // Starting below -1, the lowest possible dot of a unit vector with a unit forward, any
        // other candidate wins; if the current waypoint is the only candidate it is returned.
        float bestDot = -10f;
        // While fleeing, every waypoint is a candidate; otherwise only those connected to the
        // current one.
        IEnumerable candidates = this.danger ? AutoWayPoint.waypoints : currentWaypoint.connected;
        foreach (AutoWayPoint candidate in candidates)
        {
            Vector3 direction = Vector3.Normalize(candidate.transform.position - this.t.position);
            float dot = Vector3.Dot(direction, forward);
            if (dot > bestDot && candidate != currentWaypoint)
            {
                bestDot = dot;
                best = candidate;
            }
        }
        return best;
    }

    /// <summary>
    /// Returns the nearest of the player and all objects tagged Friend that CanSeeTarget sees
    /// within attackRange, or null if none is visible; squared distances are compared, which keeps
    /// the same order.
    /// </summary>
    public virtual GameObject FindClosest()
    {
        List<GameObject> candidates = new List<GameObject>();
        if (LevelStatus.playerObject != null)
        {
            candidates.Add(LevelStatus.playerObject);
        }
        GameObject[] friends = GameObject.FindGameObjectsWithTag("Friend");
        foreach (GameObject friend in friends)
        {
            candidates.Add(friend);
        }
        GameObject closest = null;
        float distance = float.PositiveInfinity;
        Vector3 position = this.t.position;
        foreach (GameObject candidate in candidates)
        {
            Vector3 diff = candidate.transform.position - position;
            float curDistance = diff.sqrMagnitude;
            if (curDistance < distance && this.CanSeeTarget(candidate.transform, this.attackRange))
            {
                closest = candidate;
                distance = curDistance;
            }
        }
        return closest;
    }

    /// <summary>
    /// After delay, plays a random clip from sound if nothing is playing and holds playing for the
    /// clip's length; if a clip is playing, the line is dropped. The array must not be empty, which
    /// callers check.
    /// </summary>
    public virtual IEnumerator MaySpeak(AudioClip[] sound, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (!this.playing)
        {
            this.playing = true;
            this.audio.clip = sound[UnityEngine.Random.Range(0, sound.Length)];
            this.audio.volume = this.vol;
            this.audio.Play();
            yield return new WaitForSeconds(this.audio.clip.length);
            this.playing = false;
        }
    }

    /// <summary>
    /// Casts down from target up to gridProjectionDist against gridProjectionMask and returns the
    /// ground point hit, or target unchanged if nothing is hit, such as when the point already lies
    /// below the floor.
    /// </summary>
    public virtual Vector3 GridProjection(Vector3 target, float gridProjectionDist)
    {
        RaycastHit hit;
        if (Physics.Raycast(target, -Vector3.up, out hit, gridProjectionDist, this.gridProjectionMask.value))
        {
            Debug.DrawRay(target, -Vector3.up * hit.distance, Color.cyan);
            return hit.point;
        }
        return target;
    }
}

/// <summary>
/// Selects the movement mode in FindPath: straight steering, NavMeshAgent, or an A* path fed
/// through messages.
/// </summary>
public enum EnemyPathType
{
    None,
    Internal,
    AStar
}

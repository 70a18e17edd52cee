/*
 * Drives the legacy Animation component of an AI character. Start registers weapon, damage, jump
 * and idle clips under generated names. Each frame Update turns the body toward facingDirection,
 * copies water state, runs a jump, fall and landing state machine, chains random idle clips while
 * standing still, and switches left-hand arm IK on or off; characters without a LegAnimator also
 * get stand, walk or run loops and footstep messages here. Other components steer it through
 * SetSpeed, RotateTowards, MoveTowards and MoveBackwards, which write the CharacterMotor's speed
 * and move input. The Reloading and PlayDamageAnim coroutines hold busy while they run, and IsDead
 * resets the shared flags whenever the component is enabled.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Enemy/AI Animation")]
public class AIAnimation : MonoBehaviour {
    /// <summary>
    /// When false, no aiming, shoot or reload clips are registered, and the clips in aiAnims[0]
    /// stand in wherever a weapon index would be used.
    /// </summary>
    public bool hasWeapon = true;
    public AIMovement aiMovement = new AIMovement();
    public AnimalNoLocomotion aiNoLocomotion = new AnimalNoLocomotion();
    public Transform spine;
    /// <summary>
    /// One entry per weapon, indexed by aiWeapons.weaponIndex; Start registers entry x's clips as
    /// "aiming"+x, "shoot"+x and "reload"+x.
    /// </summary>
    public AIAnims[] aiAnims  = new AIAnims[1];
    public TPSDamage aiDamage = new TPSDamage();
    public TPSJumping aiJumping = new TPSJumping();
    public TPSIdle aiIdle = new TPSIdle();
    public TPSLeftHand aiLeftHand = new TPSLeftHand();
    [HideInInspector]
    public bool aim;
    [HideInInspector]
    public bool busy;
    [HideInInspector]
    public bool stopWaiting;
    [HideInInspector]
    public Vector3 facingDirection;
    [HideInInspector]
    public bool inWater;
    [HideInInspector]
    public bool underWater;

    Transform t;
    Animation a;
    CharacterController controller;
    CharacterMotor cm;
    CharacterDamage cd;
    AIWeapons aiWeapons;
    WaterInteractions waterScript;
    UnderwaterEffects underwaterScript;
    FootPrints footprintsScript;
    LegAnimator la;
    ArmIK armIK;

    float	velocityMagnitude;
    /// <summary>
    /// This script's own ground flag, kept apart from cm.grounded so the jump state machine can see
    /// takeoff and landing as the frames where the two disagree.
    /// </summary>
    bool	grounded = true;
    /// <summary>
    /// True while an idle clip is playing; StopIdle clears it.
    /// </summary>
    bool	waiting;
    /// <summary>
    /// Audio volume captured in Start, reused for the landing sound and restored before each idle
    /// sound.
    /// </summary>
    float	vol;

    public void  Start (){
        t = transform;
        a = animation;
        controller = GetComponent<CharacterController>();
        cm = GetComponent<CharacterMotor>();
        cd = GetComponent<CharacterDamage>();
        aiWeapons = GetComponent<AIWeapons>();
        waterScript = GetComponentInChildren<WaterInteractions>();
        underwaterScript = (UnderwaterEffects)FindObjectOfType(typeof(UnderwaterEffects));
        footprintsScript = GetComponentInChildren<FootPrints>();
        armIK = GetComponent<ArmIK>();
        // Without a LegAnimator the foot transforms come from aiNoLocomotion, so footprints are
        // placed at those feet.
        if (aiNoLocomotion.hasNoLocomotion && footprintsScript != null){
            footprintsScript.leftFoot = aiNoLocomotion.leftFoot;
            footprintsScript.rightFoot = aiNoLocomotion.rightFoot;
            footprintsScript.alternative = false;
        }
        vol = audio.volume;
        if (hasWeapon) {
            for (int x=0; x<aiAnims.Length; x++) {
                // Layers 2, 3 and 4 are mixed from the spine down, so shooting and reloading
                // override aiming on the upper body.
                SetupAnimation(aiAnims[x].aimingAnim, "aiming" + x, 2, spine);
                SetupAnimation(aiAnims[x].shootAnim, "shoot" + x, 3, spine);
                SetupAnimation(aiAnims[x].reloadAnim, "reload" + x, 4, spine);
            }
        }
        // A direction set counts only if back, left and right all have clips; otherwise the front
        // array is emptied, and from here on the front array's length is the single flag for the
        // whole set, both below and in PlayDamageAnim.
        if (aiDamage.impactBack.Length == 0 || aiDamage.impactLeft.Length == 0 || aiDamage.impactRight.Length == 0)
            aiDamage.impactFront = new AnimationClip[0];
        if (aiDamage.impactHeavyBack.Length == 0 || aiDamage.impactHeavyLeft.Length == 0	|| aiDamage.impactHeavyRight.Length == 0)
            aiDamage.impactHeavyFront = new AnimationClip[0];
        if (aiDamage.deathBack.Length == 0 || aiDamage.deathLeft.Length == 0 || aiDamage.deathRight.Length == 0)
            aiDamage.deathFront = new AnimationClip[0];
        if (aiDamage.impactFront.Length != 0) {
            SetupAnimations(aiDamage.impactFront, "impactFront", false);
            SetupAnimations(aiDamage.impactBack, "impactBack", false);
            SetupAnimations(aiDamage.impactLeft, "impactLeft", false);
            SetupAnimations(aiDamage.impactRight, "impactRight", false);
        }
        if (aiDamage.impactHeavyFront.Length != 0) {
            SetupAnimations(aiDamage.impactHeavyFront, "impactHeavyFront", false);
            SetupAnimations(aiDamage.impactHeavyBack, "impactHeavyBack", false);
            SetupAnimations(aiDamage.impactHeavyLeft, "impactHeavyLeft", false);
            SetupAnimations(aiDamage.impactHeavyRight, "impactHeavyRight", false);
        }
        if (aiDamage.deathFront.Length != 0) {
            SetupAnimations(aiDamage.deathFront, "deathFront", false);
            SetupAnimations(aiDamage.deathBack, "deathBack", false);
            SetupAnimations(aiDamage.deathLeft, "deathLeft", false);
            SetupAnimations(aiDamage.deathRight, "deathRight", false);
        }
        // ClampForever holds the last frame while airborne. Setting grounded to false makes the
        // first Update with cm.grounded run the landing branch and sync the flag.
        if (aiJumping.jumpingAnimation != null) {
            a[aiJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
            if (aiNoLocomotion.hasNoLocomotion) a[aiJumping.jumpingAnimation.name].layer = 1;
            aiJumping.doJumping = true;
            grounded = false;
        }
        if (aiIdle.idleAnimations.Length != 0) {
            for (int x=0; x<aiIdle.idleAnimations.Length; x++) {
                // Empty slots are skipped but keep their index, so "idleAnimation"+x still lines
                // up with idleSounds[x].
                if (aiIdle.idleAnimations[x] != null) {
                    a.AddClip(aiIdle.idleAnimations[x], "idleAnimation" + x);
                    // With an idle spine the idle clip plays on layer 2 over the upper body only;
                    // without one but with no locomotion, layer 1 puts it above the layer-0 stand,
                    // walk and run loops.
                    if (aiIdle.idleAnimSpine != null){
                        a["idleAnimation" + x].AddMixingTransform(aiIdle.idleAnimSpine);
                        a["idleAnimation" + x].layer = 2;
                    }
                    else if (aiNoLocomotion.hasNoLocomotion) a["idleAnimation" + x].layer = 1;
                    a["idleAnimation" + x].wrapMode = WrapMode.ClampForever;
                    aiIdle.doWaiting = true;
                }
            }
        }
        a.playAutomatically = false;
        if (aiNoLocomotion.hasNoLocomotion){
            for (int x=0; x<aiAnims.Length; x++) {
                // These clips are looked up by their own names rather than added, so the Animation
                // component must already hold them.
                a[aiAnims[x].noLocomotionStand.name].wrapMode = WrapMode.Loop;
                a[aiAnims[x].noLocomotionWalk.name].wrapMode = WrapMode.Loop;
                a[aiAnims[x].noLocomotionRun.name].wrapMode = WrapMode.Loop;
            }
        } else {
            // Otherwise locomotion is left to the LegAnimator, which is started here.
            la = GetComponent<LegAnimator>();
            la.startAutomatically = true;
        }
    }

    /// <summary>
    /// A null clip is skipped without registering the name, which is why Reloading checks that the
    /// state exists before using it.
    /// </summary>
    public void SetupAnimation (AnimationClip animationClip, string newName, int animLayer, Transform animSpine){
        if (animationClip != null) {
            a.AddClip(animationClip, newName);
            if (animSpine != null) a[newName].AddMixingTransform(animSpine);
            a[newName].wrapMode = WrapMode.Loop;
            a[newName].layer = animLayer;
        }
    }

    /// <summary>
    /// Registers each clip as newName plus its index, e.g. three impactFront clips become
    /// impactFront0 to impactFront2, matching the Random.Range picks in PlayDamageAnim. Layer 100
    /// lets damage clips override every other clip when there is no locomotion.
    /// </summary>
    public void SetupAnimations (AnimationClip[] damageAnimations, string newName, bool additive){
        for (int x=0; x<damageAnimations.Length; x++) {
            a.AddClip(damageAnimations[x], newName + x);
            a[newName + x].wrapMode = WrapMode.ClampForever;
            if (additive) a[newName + x].blendMode = AnimationBlendMode.Additive;
            if (aiNoLocomotion.hasNoLocomotion) a[newName + x].layer = 100;
        }
    }

    /// <summary>
    /// OnEnable runs before Start the first time, when a and cm are still null; IsDead checks for
    /// that.
    /// </summary>
    public void  OnEnable (){
        IsDead();
    }

    public void  Update (){
        UpdateFacingDirection();

        velocityMagnitude = controller.velocity.magnitude;
        if (waterScript != null){
            inWater = waterScript.inWater;
            if (footprintsScript != null) footprintsScript.inWater = inWater;
        }
        // With WaterInteractions its raycast point is tested; otherwise the top of the controller
        // is, e.g. position y 0, height 2 and center y 1 give 2, compared with waterLevel.
        if (underwaterScript != null){
            if (waterScript != null)
                underWater = waterScript.raycastPos.y < underwaterScript.waterLevel;
            else
                underWater = t.position.y + controller.height * 0.5f + controller.center.y < underwaterScript.waterLevel;

            if (footprintsScript != null) footprintsScript.underWater = underWater;
        }
        // The whole else-if chain below belongs to this if. The branches in order are a jump
        // request, leaving the ground, landing, a short fall and a long fall.
        if (aiJumping.doJumping)
            if (cm.inputJump) { /// Jump
                // The motor's jump request is consumed here, so it fires once per request.
                cm.inputJump = false;
                grounded = false;
                aiJumping.jump = true;
                a.CrossFade(aiJumping.jumpingAnimation.name, 0.1f);
                a[aiJumping.jumpingAnimation.name].time = aiJumping.jumpTimeStart;
                a[aiJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
            }
            else if (grounded && !cm.grounded) { /// In air
                grounded = false;
            }
            else if (!grounded && cm.grounded) {
                // Landing effects apply only after falls longer than fallTimeThreshold; the
                // long-fall branch sets their flags.
                if (aiJumping.fallingTimer > aiJumping.fallTimeThreshold) {
                    if (aiJumping.landSound) {
                        if (aiJumping.landingSound != null && !inWater && !underWater) audio.PlayOneShot(aiJumping.landingSound, vol);
                        aiJumping.landSound = false;
                    }
                    if (aiJumping.injured) {
                        // 50 damage for an injuring fall and 150 for a deadly one. Under water
                        // both are skipped, but the flags are still cleared.
                        if (!underWater) BroadcastMessage("ApplyDamage", new DamageInfo(50, controller.velocity, false, false));
                        aiJumping.injured = false;
                    }
                    if (aiJumping.dead) {
                        if (!underWater) BroadcastMessage("ApplyDamage", new DamageInfo(150, Vector3.zero, false, false));
                        aiJumping.dead = false;
                    }
                }
                // Reduces to jump or a long fall, the two cases where the jump clip was shown;
                // short drops leave the current clip alone.
                if (aiJumping.jump || (!aiJumping.jump && aiJumping.fallingTimer > aiJumping.fallTimeThreshold)) {
                    if (!aiNoLocomotion.hasNoLocomotion) {
                        // Without a LegAnimator the jump clip is simply stopped, so the stand,
                        // walk or run loops below show again.
                        if (!hasWeapon) a.CrossFade(aiAnims[0].locomotionAnim, 0.1f);
                        else a.CrossFade(aiAnims[aiWeapons.weaponIndex].locomotionAnim, 0.1f);
                    } else a.Stop(aiJumping.jumpingAnimation.name);
                }
                aiJumping.fallingTimer = 0;
                aiJumping.jump = false;
                grounded = true;
            }
            else if (!grounded && aiJumping.fallingTimer < aiJumping.fallTimeThreshold) {
                // The timer counts from the moment the ground was left. Once it reaches the
                // threshold without a jump, the jump clip starts as a falling pose, e.g. with a
                // 0.3 s threshold, about 0.3 s after stepping off a ledge.
                aiJumping.fallingTimer += Time.deltaTime;

                /// Jump in place if stopped
                if (aiJumping.fallingTimer >= aiJumping.fallTimeThreshold && !aiJumping.jump) {
                    a.CrossFade(aiJumping.jumpingAnimation.name, 0.2f);
                    a[aiJumping.jumpingAnimation.name].time = aiJumping.jumpTimeStart;
                    a[aiJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
                }
            }
            else if (!grounded && aiJumping.fallingTimer >= aiJumping.fallTimeThreshold) {
                aiJumping.fallingTimer += Time.deltaTime;

                // Because the timer includes the first threshold span, injuredTimeThreshold and
                // deadTimeThreshold are measured from leaving the ground.
                if (aiJumping.fallingTimer > 0.5f) aiJumping.landSound = true;
                if (aiJumping.fallingTimer > aiJumping.injuredTimeThreshold && aiJumping.fallingDamage) aiJumping.injured = true;
                if (aiJumping.fallingTimer > aiJumping.deadTimeThreshold && aiJumping.fallingDamage) aiJumping.dead = true;
            }

        if (aiIdle.doWaiting){
            // Any motion, being airborne or stopWaiting restarts the countdown every frame, so
            // idling begins only after idleTimeThreshold seconds of standing still.
            if (velocityMagnitude > 0.01f || !grounded || stopWaiting) StopIdle();
            // && binds tighter than ||: a clip starts when not waiting and the countdown has run
            // out, or when waiting and the current ClampForever clip has passed its length, so
            // random idles chain back to back.
            if (!waiting && Time.time > aiIdle.idleTimer + aiIdle.idleTimeThreshold || waiting && a[aiIdle.waitingAnimation].time >= a[aiIdle.waitingAnimation].length) {

                // Empty slots have no clip, so the pick is drawn again until it lands on a clip.
                int randomIndex;
                do randomIndex = Random.Range(0, aiIdle.idleAnimations.Length);
                while (aiIdle.idleAnimations[randomIndex] == null);
                // The state name is "idleAnimation" plus the index itself.
                aiIdle.waitingAnimation = a["idleAnimation" + randomIndex].name;
                a[aiIdle.waitingAnimation].time = 0;
                a.CrossFade(aiIdle.waitingAnimation, 0.3f);

                // A non-empty idleSounds is indexed by the same slot, so it needs an entry for
                // every idle slot.
                if (aiIdle.idleSounds.Length != 0 && aiIdle.idleSounds[randomIndex] != null) {
                    audio.clip = aiIdle.idleSounds[randomIndex];
                    audio.volume = vol;
                    audio.Play();
                }
                else audio.Stop();

                waiting = true;
            }
        }

        // The left hand snaps (adjustment 1) when a weapon is set and aim is on, or, with
        // alwaysSnapHandToWeapon, when not busy. The pose must also allow it: in the air only with
        // includingJump; on the ground when not idling, or when idling with includingIdle. E.g.
        // grounded, idling and includingIdle false gives 0.
        if (armIK != null && armIK.arms[0].aimWeapon != null
            && (!aiLeftHand.alwaysSnapHandToWeapon ? aim : !busy)
            && ((!grounded ? aiLeftHand.includingJump : !waiting) || (aiLeftHand.includingIdle && waiting)))
            armIK.arms[0].adjustment = 1;
        else if (armIK != null)
            armIK.arms[0].adjustment = 0;

        if (aiNoLocomotion.hasNoLocomotion){
            // Local velocity; the sign of its z decides whether walk and run play forward or in
            // reverse.
            Vector3 relativeVelocity = t.InverseTransformDirection(controller.velocity);
            // Without a weapon the first set of clips is used, as on landing.
            int weaponIndex = hasWeapon ? aiWeapons.weaponIndex : 0;
            // Walk or run is chosen from the speed cap set by SetSpeed, not from the actual
            // velocity.
            if (velocityMagnitude <= aiMovement.minMovementSpeed)
                a.CrossFade(aiAnims[weaponIndex].noLocomotionStand.name, 0.3f);
            else if (cm.movement.maxForwardSpeed <= aiMovement.walkSpeed) {
                a.CrossFade(aiAnims[weaponIndex].noLocomotionWalk.name, 0.3f);
                // Playback rate is velocity over walkSpeed clamped to 0.5 through 2, e.g.
                // walkSpeed 2 at velocity 1 gives 0.5, and at 5 gives 2.5 clamped to 2.
                a[aiAnims[weaponIndex].noLocomotionWalk.name].speed = aiNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / aiMovement.walkSpeed, 0.5f, 2) * Mathf.Sign(relativeVelocity.z);

                if (grounded && Time.time > aiNoLocomotion.footstepTimer){
                    // swapFoot alternates the feet; with no left foot set, every step goes to the
                    // right foot.
                    if (aiNoLocomotion.leftFoot != null && aiNoLocomotion.swapFoot) {
                        BroadcastMessage ("FootPrint", aiNoLocomotion.leftFoot, SendMessageOptions.DontRequireReceiver);
                        aiNoLocomotion.swapFoot = !aiNoLocomotion.swapFoot;
                    } else if (aiNoLocomotion.rightFoot != null) {
                        BroadcastMessage ("FootPrint", aiNoLocomotion.rightFoot, SendMessageOptions.DontRequireReceiver);
                        aiNoLocomotion.swapFoot = !aiNoLocomotion.swapFoot;
                    }
                    BroadcastMessage("OnFootStrike", SendMessageOptions.DontRequireReceiver);
                    // The next step is due after half the clip at its current rate, e.g. a 1.2 s
                    // clip at speed 1.5 gives 0.4 s.
                    aiNoLocomotion.footstepTimer = Time.time + (0.5f * a[aiAnims[weaponIndex].noLocomotionWalk.name].length / Mathf.Abs(a[aiAnims[weaponIndex].noLocomotionWalk.name].speed));
                }
            } else if (cm.movement.maxForwardSpeed > aiMovement.walkSpeed) {
                a.CrossFade(aiAnims[weaponIndex].noLocomotionRun.name, 0.3f);
                a[aiAnims[weaponIndex].noLocomotionRun.name].speed = aiNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / aiMovement.runSpeed, 0.5f, 2) * Mathf.Sign(relativeVelocity.z);

                if (grounded && Time.time > aiNoLocomotion.footstepTimer){
                    if (aiNoLocomotion.leftFoot != null && aiNoLocomotion.swapFoot) {
                        BroadcastMessage ("FootPrint", aiNoLocomotion.leftFoot, SendMessageOptions.DontRequireReceiver);
                        aiNoLocomotion.swapFoot = !aiNoLocomotion.swapFoot;
                    } else if (aiNoLocomotion.rightFoot != null) {
                        BroadcastMessage ("FootPrint", aiNoLocomotion.rightFoot, SendMessageOptions.DontRequireReceiver);
                        aiNoLocomotion.swapFoot = !aiNoLocomotion.swapFoot;
                    }
                    BroadcastMessage("OnFootStrike", SendMessageOptions.DontRequireReceiver);
                    aiNoLocomotion.footstepTimer = Time.time + (0.5f * a[aiAnims[weaponIndex].noLocomotionRun.name].length / Mathf.Abs(a[aiAnims[weaponIndex].noLocomotionRun.name].speed));
                }
            }
        }
    }

    public void  UpdateFacingDirection (){
        // No turning while the motor has no control or during a heavy impact.
        if (!cm.canControl || aiDamage.noRepeat) return;
        // Directions of length 0.1 or less cause no turn.
        if (facingDirection.sqrMagnitude > 0.01f) {
            float maxRotationSpeed;
            // In the air the turn rate scales by air over ground acceleration, e.g. 360 deg/s with
            // 20 and 40 gives 180 deg/s.
            if (!cm.grounded) maxRotationSpeed =  aiMovement.maxRotationSpeed * cm.movement.maxAirAcceleration / cm.movement.maxGroundAcceleration;
            else maxRotationSpeed =  aiMovement.maxRotationSpeed;

            Vector3 newDir = ConstantSlerp(t.forward, facingDirection, maxRotationSpeed* Time.deltaTime);
            // Removing the part along t.up keeps the turn about the character's own up axis.
            newDir = ProjectOntoPlane(newDir, t.up);
            t.rotation = Quaternion.LookRotation(newDir, t.up);
        }
    }

    public Vector3 ProjectOntoPlane (Vector3 v, Vector3 normal){
        return v - Vector3.Project(v, normal);
    }

    public Vector3 ConstantSlerp (Vector3 from, Vector3 to, float angle){
        // The fraction is the step over the remaining angle, capped at 1, so each call turns at
        // most angle degrees, e.g. 9 of 90 degrees gives 0.1.
        float value = Mathf.Min(1, angle / Vector3.Angle(from, to));
        return Vector3.Slerp(from, to, value);
    }

    public void  StopIdle (){
        if (waiting) {
            // Layered idle clips are just stopped, since the loop underneath is still playing; a
            // full-body idle is replaced by cross-fading to the locomotion clip, but only when
            // grounded.
            if (aiIdle.idleAnimSpine != null || aiNoLocomotion.hasNoLocomotion) a.Stop(aiIdle.waitingAnimation);
            else if (grounded && !hasWeapon) a.CrossFade(aiAnims[0].locomotionAnim, 0.3f);
            else if (grounded && hasWeapon) a.CrossFade(aiAnims[aiWeapons.weaponIndex].locomotionAnim, 0.3f);
            if (aiIdle.idleSounds.Length != 0) audio.Stop();
        }
        // Runs even when not waiting, so every call restarts the idle countdown.
        aiIdle.idleTimer = Time.time;
        waiting = false;
    }

    public void  SetSpeed (float speed){
        // At or below minMovementSpeed the move input is cleared and the speed cap is kept;
        // otherwise the cap is set, scaled in deep water or under water, e.g. 4 with
        // waterMultiplier 0.5 gives 2.
        if (cm == null) return;
        if (speed <= aiMovement.minMovementSpeed)
            cm.inputMoveDirection = Vector3.zero;
        else
            cm.movement.maxForwardSpeed = (waterScript != null && waterScript.waterDepth > aiMovement.depthToReduceSpeed || underWater) ? speed * aiMovement.waterMultiplier : speed;
    }

    public void  RotateTowards (Vector3 direction){
        facingDirection = direction;
        // Only vectors longer than 1 are normalized, so short vectors keep their length and may
        // fall under the turn threshold.
        if (facingDirection.magnitude > 1) facingDirection = facingDirection.normalized;
    }

    public void  MoveTowards (Vector3 direction){
        if (aiDamage.noRepeat) return;
        facingDirection = direction;
        if (facingDirection.magnitude > 1) facingDirection = facingDirection.normalized;

        if (aiMovement.minMovementSpeed > 0) { /// Smooth the speed based on the current target direction
            // The cap is scaled by the cosine of the angle to the target, e.g. 60 degrees halves
            // it, and 90 degrees or more makes it 0. Because the current value is multiplied, two
            // calls with no SetSpeed between them apply the factor twice, e.g. 4 to 2 to 1.
            Vector3 curDir = t.TransformDirection(Vector3.forward);

            /// Take the cos of the angle between the direction the AI is facing and the direction it's walking in to get a smooth speed transition
            float directedVelocity = Vector3.Dot(curDir, direction.normalized);

            /// Values between 0.0 and 1.0
            float directedFactor = Mathf.Clamp01(directedVelocity);

            /// Reduce it to the speed that we ideally want along our facing direction
            cm.movement.maxForwardSpeed = cm.movement.maxForwardSpeed * directedFactor;
        }

        /// This value will be used in the character controller to do the actual movement
        Vector3 newMoveDirection = Vector3.forward;
        if (newMoveDirection.magnitude > 1) newMoveDirection = newMoveDirection.normalized;

        // The AI moves along its own forward axis, not along direction; turning toward direction
        // is left to UpdateFacingDirection.
        if (cm.movement.maxForwardSpeed < aiMovement.minMovementSpeed)
            cm.inputMoveDirection = Vector3.zero;
        else /// Set final move direction in world space
            cm.inputMoveDirection = t.TransformDirection(newMoveDirection);
    }

    public void  MoveBackwards (Vector3 direction){
        if (aiDamage.noRepeat) return;
        Vector3 newMoveDirection = -Vector3.forward;
        if (newMoveDirection.magnitude > 1) newMoveDirection = newMoveDirection.normalized;
        // Moves along the character's backward axis; facingDirection and the speed cap are left as
        // they are.
        cm.inputMoveDirection = t.TransformDirection(newMoveDirection);
    }

    public IEnumerator Reloading (float reloadTime){
        busy = true;
        // The reload clip may not exist if its slot was empty; busy is held for reloadTime either
        // way.
        if (a["reload" + aiWeapons.weaponIndex] != null) a.CrossFade("reload" + aiWeapons.weaponIndex, 0.3f);
        yield return new WaitForSeconds(reloadTime);
        if (a["reload" + aiWeapons.weaponIndex] != null) a.Stop("reload" + aiWeapons.weaponIndex);
        busy = false;
    }

    public IEnumerator PlayDamageAnim (DamageInfo damageInfo){
        // Precedence groups this as: no CharacterDamage, or alive during a heavy impact, or the
        // needed set is empty (both light and heavy sets while alive, the death set when dead).
        if (cd == null || cd.hitPoints > 0 && aiDamage.noRepeat
            || (cd.hitPoints > 0 ? aiDamage.impactFront.Length == 0 && aiDamage.impactHeavyFront.Length == 0 : aiDamage.deathFront.Length == 0)) yield break;
        // Heavy when the damage is heavy or no light set exists, but only if a heavy set exists; a
        // heavy impact blocks further damage clips, movement and turning until it ends.
        bool heavyImpact = (damageInfo.heavyDamage || aiDamage.impactFront.Length == 0) && aiDamage.impactHeavyFront.Length != 0;
        if (heavyImpact) aiDamage.noRepeat = true;
        busy = true;

        StopIdle();

        // The attacker lies opposite the damage direction, flattened to the ground. The Move below
        // adds one frame of the current velocity and pushes impactForce away from the attacker.
        Vector3 attackerDirection = - damageInfo.direction;
        attackerDirection.y = 0.0f;
        attackerDirection = attackerDirection.normalized;

        /// Push away from the attacker
        controller.Move(controller.velocity * Time.deltaTime - attackerDirection * aiDamage.impactForce);

        attackerDirection = t.InverseTransformDirection(attackerDirection);
        if (cd.hitPoints <= 0 || aiDamage.stopOnImpact) cm.canControl = false; /// Can't control on impact

        // The dominant local axis picks the set, e.g. (0.3, 0, -0.8) has a larger z that is
        // negative, so the back clips are used. Each death branch checks deathFront because Start
        // empties it whenever any side is missing.
        if (Mathf.Abs(attackerDirection.z) >= Mathf.Abs(attackerDirection.x)) {
            if (attackerDirection.z > 0) {
                if (cd.hitPoints > 0) aiDamage.damageAnimation = !heavyImpact ? a["impactFront" + Random.Range(0, aiDamage.impactFront.Length)].clip : a["impactHeavyFront" + Random.Range(0, aiDamage.impactHeavyFront.Length)].clip;
                else if (aiDamage.deathFront.Length != 0) aiDamage.damageAnimation = a["deathFront" + Random.Range(0, aiDamage.deathFront.Length)].clip;
            } else {
                if (cd.hitPoints > 0) aiDamage.damageAnimation = !heavyImpact ? a["impactBack" + Random.Range(0, aiDamage.impactBack.Length)].clip : a["impactHeavyBack" + Random.Range(0, aiDamage.impactHeavyBack.Length)].clip;
                else if (aiDamage.deathFront.Length != 0) aiDamage.damageAnimation = a["deathBack" + Random.Range(0, aiDamage.deathBack.Length)].clip;
            }
        } else {
            if (attackerDirection.x < 0) {
                if (cd.hitPoints > 0) aiDamage.damageAnimation = !heavyImpact ? a["impactLeft" + Random.Range(0, aiDamage.impactLeft.Length)].clip : a["impactHeavyLeft" + Random.Range(0, aiDamage.impactHeavyLeft.Length)].clip;
                else if (aiDamage.deathFront.Length != 0) aiDamage.damageAnimation = a["deathLeft" + Random.Range(0, aiDamage.deathLeft.Length)].clip;
            } else {
                if (cd.hitPoints > 0) aiDamage.damageAnimation = !heavyImpact ? a["impactRight" + Random.Range(0, aiDamage.impactRight.Length)].clip : a["impactHeavyRight" + Random.Range(0, aiDamage.impactHeavyRight.Length)].clip;
                else if (aiDamage.deathFront.Length != 0) aiDamage.damageAnimation = a["deathRight" + Random.Range(0, aiDamage.deathRight.Length)].clip;
            }
        }
        AnimationState state = a[aiDamage.damageAnimation.name];
        // On death CharacterDamage gets the clip length as deathTime.
        cd.deathTime = cd.hitPoints <= 0 ? state.length : 0;
        state.time = 0;
        state.wrapMode = WrapMode.ClampForever;
        a.CrossFade(aiDamage.damageAnimation.name, 0.1f);
        // The coroutine waits for the whole clip before restoring anything.
        yield return new WaitForSeconds(state.length);

        // After a death busy, noRepeat and the lost control stay set until IsDead runs on the next
        // enable.
        if (cd.hitPoints > 0) {
            // Without locomotion the layer-100 clip is stopped to reveal the loops; otherwise
            // locomotion is faded back in only when grounded.
            if (aiNoLocomotion.hasNoLocomotion) a.Stop(aiDamage.damageAnimation.name);
            else if (grounded)
                if (!hasWeapon) a.CrossFade(aiAnims[0].locomotionAnim, 0.1f);
                else a.CrossFade(aiAnims[aiWeapons.weaponIndex].locomotionAnim, 0.1f);

            if (aiDamage.stopOnImpact) cm.canControl = true;
            busy = false;
            aiDamage.noRepeat = false;
        }
    }

    public void  IsDead (){
        aim = false;
        busy = false;
        aiDamage.noRepeat = false;

        if (aiJumping.doJumping) {
            // Clearing grounded and the fall flags lets the landing branch resync without playing
            // a sound or dealing fall damage.
            grounded = false;
            aiJumping.landSound = false;
            aiJumping.injured = false;
            aiJumping.dead = false;
        }

        StopIdle();
        if (cm != null) cm.canControl = true;
        // Tells other components the weapon changed and stops the current weapon's upper-body
        // clips.
        if (a != null && hasWeapon) {
            BroadcastMessage("WeaponChanged", SendMessageOptions.DontRequireReceiver);
            a.Stop("aiming" + aiWeapons.weaponIndex);
            a.Stop("shoot" + aiWeapons.weaponIndex);
            a.Stop("reload" + aiWeapons.weaponIndex);
        }
        if (aiDamage.damageAnimation != null) a.Stop(aiDamage.damageAnimation.name);
        if (a != null && !aiNoLocomotion.hasNoLocomotion) {
            // Play switches to locomotion at once, without a cross-fade.
            if (!hasWeapon) a.Play(aiAnims[0].locomotionAnim);
            else a.Play(aiAnims[aiWeapons.weaponIndex].locomotionAnim);
        }
    }
}

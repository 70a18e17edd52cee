/*
 * Runs the player's health, oxygen, death and respawn, heads-up display and carried weapons. Awake
 * caches sibling and scene components, sizes the display elements and activates the starting
 * weapon. After that, Update drives regeneration and drowning, LateUpdate redraws the display, and
 * ApplyDamage or UnderwaterDamage starts the Die coroutine when hit points reach zero. Die hides
 * the player, spawns a corpse, moves the player to the current respawn point and, after a wait,
 * ends the game or restores the player. Weapon slots are grouped into primary/secondary pairs by
 * SwitchWeapons, and the ownership and selection methods always treat the two slots of a pair
 * together.
 */
using System;
using UnityEngine;

[System.Serializable()]
[AddComponentMenu("Shooter Engine/Player/Player")]
public class Player : MonoBehaviour {
    
    public PlayerHealth playerHealth = new PlayerHealth();
    
    public PlayerGUI playerGUI = new PlayerGUI();
    
    /// <summary>
    /// Indexed by weapon slot. UpdateGUI reads weapons[currentWeapon] every frame, so currentWeapon
    /// must stay inside this array.
    /// </summary>
    public Weapons[] weapons = new Weapons[2];
    
    /// <summary>
    /// Awake activates this slot through ActivateWeapon. Drop reassigns it to the primary of the
    /// last owned slot.
    /// </summary>
    public int currentWeapon = 1;
    
    /// <summary>
    /// Read only in Awake: a value of exactly 1 turns on weapon autoselect in GameStatus.
    /// </summary>
    public int maxCarriedWeapons = 10;
    
    public AudioClip weaponChangeSound;
    
    public bool hasFirstKey;
    
    public bool firstKeyUsed;
    
    public bool hasSecondKey;
    
    public bool secondKeyUsed;
    
    public bool hasThirdKey;
    
    public bool thirdKeyUsed;
    
    [NonSerialized()]
    public GameStatus gameStatus;
    
    [NonSerialized()]
    public LevelStatus levelStateMachine;
    
    [NonSerialized()]
    public FPSCamera fpsCam;
    
    [NonSerialized()]
    public TPSCamera tpsCam;
    
    [NonSerialized()]
    public FPSAnimation fpsAnim;
    
    [NonSerialized()]
    public TPSAnimation tpsAnim;
    
    [NonSerialized()]
    public PlayerWeapons playerWeapons;
    
    [NonSerialized()]
    public SwitchWeapons[] switchWeapons;
    
    [NonSerialized()]
    public bool primary = true;
    
    /// <summary>
    /// Toggled by the Action coroutine. It stays true for at most one frame unless Action is called
    /// again.
    /// </summary>
    [NonSerialized()]
    public bool action;
    
    [NonSerialized()]
    public bool isDead;
    
    /// <summary>
    /// Seconds Die waits after a directional, non-explosive killing hit, before the player is
    /// hidden.
    /// </summary>
    [NonSerialized()]
    public float deathTime;
    
    [NonSerialized()]
    public Vector3[] path;
    
    private Transform t;
    
    private CharacterController controller;
    
    private SlowMo timeScaler;
    
    /// <summary>
    /// Filled only when HidePlayer hides, so unhiding re-enables exactly the set captured at hide
    /// time.
    /// </summary>
    private Behaviour[] coms;
    
    /// <summary>
    /// Shared cooldown for pain and gasp sounds. A sound plays only once Time.time passes it, and
    /// the starting -1 lets the first sound play at once.
    /// </summary>
    private float gotHitTimer = -1;
    
    private bool underWater;
    
    private bool hidePlayer;
    
    private bool hideGUI;
    
    /// <summary>
    /// The player AudioSource's volume as set in the Inspector. It is used as the base volume for
    /// one-shots and the damage effect.
    /// </summary>
    private float vol;
    
    /// <summary>
    /// Caches components, then reads the full widths of the display bars before UpdateGUI starts
    /// shrinking them each frame.
    /// </summary>
    public virtual void Awake() {
        t = transform;
        controller = GetComponent<CharacterController>();
        fpsCam = GetComponentInChildren<FPSCamera>();
        tpsCam = GetComponentInChildren<TPSCamera>();
        fpsAnim = GetComponent<FPSAnimation>();
        tpsAnim = GetComponent<TPSAnimation>();
        // These are scene-wide lookups; a missing GameStatus or LevelStatus is only logged.
        gameStatus = ((GameStatus)(FindObjectOfType(typeof(GameStatus))));
        levelStateMachine = ((LevelStatus)(FindObjectOfType(typeof(LevelStatus))));
        timeScaler = ((SlowMo)(FindObjectOfType(typeof(SlowMo))));
        playerWeapons = GetComponentInChildren<PlayerWeapons>();
        switchWeapons = GetComponentsInChildren<SwitchWeapons>();
        if ((gameStatus == null)) {
            Debug.Log("GameStatus script not found!");
        }
        if ((levelStateMachine == null)) {
            Debug.Log("LevelStatus script not found!");
        }
        if ((maxCarriedWeapons == 1)) {
            GameStatus.autoselectWeapon = true;
            gameStatus.autoselectWeapons = GameStatus.autoselectWeapon;
        }
        // Sets the corpse prefab's self-destruct time to deadTime, so by default the corpse lasts
        // as long as the respawn wait in Die.
        if (((playerHealth.deadReplacement != null) 
                    && (playerHealth.deadReplacement.GetComponent(typeof(TimedObjectDestructor)) != null))) {
            playerHealth.deadReplacement.GetComponent<TimedObjectDestructor>().timeOut = playerHealth.deadTime;
        }
        // Sizes the scope inset to its texture and stores width/height. For example, a 1024x512
        // texture gives an aspect of 2, so on a 1080-pixel-high screen UpdateGUI draws it
        // 2160x1080.
        if ((playerGUI.scopeGUI != null)) {
            if ((playerGUI.scopeGUI.texture != null)) {
                Rect textureInset = playerGUI.scopeGUI.pixelInset;
                textureInset.width = playerGUI.scopeGUI.texture.width;
                textureInset.height = playerGUI.scopeGUI.texture.height;
                playerGUI.scopeGUI.pixelInset = textureInset;
            }
            playerGUI.scopeAspect = (playerGUI.scopeGUI.pixelInset.width / playerGUI.scopeGUI.pixelInset.height);
            playerGUI.scopePosition = playerGUI.scopeGUI.transform.position;
        }
        if ((playerGUI.healthGUI != null)) {
            // Full bar width, stored once. UpdateGUI scales from this rather than from the
            // current, already shrunk inset.
            playerGUI.healthGUIWidth = playerGUI.healthGUI.pixelInset.width;
        }
        if ((playerGUI.oxigenGUI != null)) {
            playerGUI.oxigenFadeGUI = playerGUI.oxigenGUI.GetComponent<FadeGUITexture>();
            playerGUI.oxigenGUIWidth = playerGUI.oxigenGUI.pixelInset.width;
        }
        vol = audio.volume;
        // The damage-effect audio object exists only when both clips are set and health
        // regenerates. DamageAudioFX checks the same three conditions before touching damageFXau.
        if (((((playerHealth.damageFX != null) 
                    && (playerHealth.explosionFX != null)) 
                    && playerHealth.regenerateHealth) 
                    == true)) {
            playerHealth.damageFXgo = new GameObject("DamageFX");
            // Attached to the first-person camera if one exists, otherwise to the third-person
            // camera.
            playerHealth.damageFXgo.transform.parent = (((fpsCam != null) ? fpsCam.transform : tpsCam.transform));
            playerHealth.damageFXgo.transform.localPosition = Vector3.zero;
            playerHealth.damageFXau = playerHealth.damageFXgo.AddComponent<AudioSource>();
            // Ignoring listener volume keeps this loop audible while DamageAudioFX pulls
            // AudioListener.volume down to muffle everything else.
            playerHealth.damageFXau.ignoreListenerVolume = true;
            playerHealth.damageFXau.volume = vol;
            playerHealth.damageFXau.playOnAwake = false;
            playerHealth.damageFXau.loop = true;
        }
        // Marks the starting slot, and its pair partner, as owned and activates its object.
        ActivateWeapon(currentWeapon, true, true);
    }

    public virtual void Update() {
        // Reads the water state from the first-person animation when present, otherwise from the
        // third-person one.
        underWater = ((fpsAnim != null) ? fpsAnim.underWater : tpsAnim.underWater);
        if (((playerHealth.regenerateHealth 
                    || playerHealth.underwaterDamage) 
                    == true)) {
            UnderwaterDamage();
        }
    }

    /// <summary>
    /// Runs after every Update of the frame, so the display shows this frame's health, oxygen and
    /// ammo changes.
    /// </summary>
    public virtual void LateUpdate() {
        UpdateGUI();
    }

    /// <summary>
    /// Adds to the static counter that itemsGUI shows as found*total.
    /// </summary>
    public virtual void FoundItem(int numFound) {
        GameStatus.itemsFound += numFound;
    }

    public virtual void LevelCompleted() {
        StartCoroutine(levelStateMachine.LevelCompleted());
    }

    public virtual void WeaponChanged() {
        if ((weaponChangeSound != null)) {
            audio.PlayOneShot(weaponChangeSound, vol);
        }
    }

    public virtual void Path(Vector3[] p) {
        path = p;
    }

    /// <summary>
    /// Ignores hits once dead or at zero. A hit is heavy when the remaining hit points fall below
    /// 20% of the maximum or the damage itself exceeds 20%. For example, with a maximum of 100, 50
    /// hit points and a 25-point hit, 25 &gt; 20 makes it heavy.
    /// </summary>
    public virtual void ApplyDamage(DamageInfo damageInfo) {
        if (((playerHealth.hitPoints <= 0) 
                    || (isDead == true))) {
            return;
        }
        playerHealth.hitPoints -= damageInfo.damage;
        playerHealth.hitPoints = Mathf.Clamp(playerHealth.hitPoints, 0, playerHealth.maximumHitPoints);
        if (((playerHealth.hitPoints < (playerHealth.maximumHitPoints * 0.2f)) 
                    || (damageInfo.damage > (playerHealth.maximumHitPoints * 0.2f)))) {
            damageInfo.heavyDamage = true;
            if (((playerHealth.painBig != null) 
                        && (Time.time > gotHitTimer))) {
                audio.PlayOneShot(playerHealth.painBig, (1 / vol));
                // The next pain sound is delayed by two to three times the clip length. A 0.5 s
                // clip blocks further pain sounds for 1 to 1.5 s.
                gotHitTimer = (Time.time + UnityEngine.Random.Range((playerHealth.painBig.length * 2), (playerHealth.painBig.length * 3)));
            }
        }
        else {
            damageInfo.heavyDamage = false;
            if (((playerHealth.painLittle != null) 
                        && (Time.time > gotHitTimer))) {
                audio.PlayOneShot(playerHealth.painLittle, (1 / vol));
                gotHitTimer = (Time.time + UnityEngine.Random.Range((playerHealth.painLittle.length * 2), (playerHealth.painLittle.length * 3)));
            }
        }
        // A surviving player plays the damage animation only when the hit has a direction.
        if ((playerHealth.hitPoints <= 0)) {
            StartCoroutine(Die(damageInfo));
        }
        else {
            if ((damageInfo.direction != Vector3.zero)) {
                SendMessage("PlayDamageAnim", damageInfo, SendMessageOptions.DontRequireReceiver);
            }
            // Starts the muffled-audio effect when health is low, the hit was heavy, or the
            // remaining hit points are under twice this hit. With 30 hit points after a 20-point
            // hit, 30/20 = 1.5 < 2 starts it.
            if ((((playerHealth.hitPoints < (playerHealth.maximumHitPoints * 0.2f)) 
                        || (damageInfo.damage > (playerHealth.maximumHitPoints * 0.2f))) 
                        || ((playerHealth.hitPoints / damageInfo.damage) < 2))) {
                StartCoroutine(DamageAudioFX(damageInfo));
            }
        }
    }

    /// <summary>
    /// Called every frame from Update. Hit points regenerate at regeneratingSpeed per second when
    /// above water or while oxygen remains. Otherwise, with underwater damage on, being submerged
    /// and out of oxygen drains hit points at oxigenSpeed per second.
    /// </summary>
    public virtual void UnderwaterDamage() {
        if (((playerHealth.hitPoints <= 0) 
                    || (isDead == true))) {
            return;
        }
        if (((playerHealth.regenerateHealth == true) 
                    && (((underWater == false) 
                    || (playerHealth.oxigenAmount > 0)) 
                    == true))) {
            playerHealth.hitPoints += (Time.deltaTime * playerHealth.regeneratingSpeed);
            playerHealth.hitPoints = Mathf.Clamp(playerHealth.hitPoints, 0, playerHealth.maximumHitPoints);
        }
        else {
            if ((((playerHealth.underwaterDamage == true) 
                        && (underWater == true)) 
                        && (playerHealth.oxigenAmount <= 0))) {
                playerHealth.hitPoints -= (Time.deltaTime * playerHealth.oxigenSpeed);
                playerHealth.hitPoints = Mathf.Clamp(playerHealth.hitPoints, 0, playerHealth.maximumHitPoints);
                // Gasps need both clips assigned and share the pain-sound cooldown, so gasps and
                // pain cries do not overlap.
                if ((playerHealth.gaspBig != null) 
                            && (playerHealth.gaspLittle != null) 
                            && (Time.time > gotHitTimer)) {
                    if ((playerHealth.hitPoints < (playerHealth.maximumHitPoints * 0.2f))) {
                        audio.PlayOneShot(playerHealth.gaspBig, (1 / vol));
                        gotHitTimer = (Time.time + UnityEngine.Random.Range((playerHealth.gaspBig.length * 2), (playerHealth.gaspBig.length * 3)));
                    }
                    else {
                        audio.PlayOneShot(playerHealth.gaspLittle, (1 / vol));
                        gotHitTimer = (Time.time + UnityEngine.Random.Range((playerHealth.gaspLittle.length * 2), (playerHealth.gaspLittle.length * 3)));
                    }
                }
                if ((playerHealth.hitPoints <= 0)) {
                    // No hit caused this death, so a fresh DamageInfo is built for Die.
                    StartCoroutine(Die(new DamageInfo(0, Vector3.zero, false, true)));
                }
            }
        }
        // Oxygen drains at oxigenSpeed per second while submerged. currAmount records the last
        // drained value, which the surfacing branch uses to detect the first refill frame.
        if ((((underWater 
                    && playerHealth.underwaterDamage) 
                    && (playerHealth.oxigenAmount > 0)) 
                    == true)) {
            playerHealth.oxigenAmount -= (Time.deltaTime * playerHealth.oxigenSpeed);
            playerHealth.oxigenAmount = Mathf.Clamp(playerHealth.oxigenAmount, 0, playerHealth.maxOxigenAmount);
            playerHealth.currAmount = playerHealth.oxigenAmount;
        }
        else {
            if ((((underWater == false) 
                        && playerHealth.underwaterDamage) == true)) {
                // The breath sound plays only on the first refill frame, because refilling then
                // moves oxigenAmount away from currAmount. Surfacing at 30 of 100: on that frame
                // 30 == 30 and 30 < 90, so it plays once, then oxygen climbs at 40 per second.
                if ((((playerHealth.breathSound != null) 
                            && (playerHealth.currAmount == playerHealth.oxigenAmount)) 
                            && (playerHealth.oxigenAmount < (playerHealth.maxOxigenAmount * 0.9f)))) {
                    audio.PlayOneShot(playerHealth.breathSound, (1 / vol));
                }
                playerHealth.oxigenAmount += (Time.deltaTime * 40f);
                playerHealth.oxigenAmount = Mathf.Clamp(playerHealth.oxigenAmount, 0, playerHealth.maxOxigenAmount);
            }
        }
    }
    
    /// <summary>
    /// Plays while the player is badly hurt: after 0.2 s it silences the listener and loops the
    /// damage or explosion clip, chosen by the hit's explosion flag. While hit points stay at or
    /// below 30% the volumes hold. Once above 30%, or dead, the listener fades back and the loop
    /// fades out until the listener passes 0.95, or at once on death. Then everything is restored
    /// and the coroutine ends.
    /// </summary>
    public virtual System.Collections.IEnumerator DamageAudioFX(DamageInfo damageInfo) {
        if ((playerHealth.damageFX == null)
                    || (playerHealth.explosionFX == null)
                    || (playerHealth.regenerateHealth == false)) {
            yield break;
        }
        playerHealth.explosion = damageInfo.explosion;
        yield return new WaitForSeconds(0.2f);
        playerHealth.currListenerVolume = 0;
        playerHealth.currFXVolume = (vol * GameStatus.listenerVolume);
        while (true) {
            if ((((playerHealth.hitPoints > (playerHealth.maximumHitPoints * 0.3f)) 
                        || (playerHealth.hitPoints <= 0)) 
                        || (isDead == true))) {
                playerHealth.currListenerVolume = Mathf.Lerp(playerHealth.currListenerVolume, GameStatus.listenerVolume, (Time.deltaTime * 0.1f));
                playerHealth.currFXVolume = Mathf.Lerp(playerHealth.currFXVolume, 0, (Time.deltaTime * 0.12f));
                if ((((playerHealth.currListenerVolume > 0.95f) 
                            || (playerHealth.hitPoints <= 0)) 
                            || (isDead == true))) {
                    AudioListener.volume = GameStatus.listenerVolume;
                    playerHealth.damageFXau.volume = 0;
                    playerHealth.damageFXau.Stop();
                    PlayerSpeech.playing = false;
                    yield break;
                }
            }
            // When the third-person camera is set to start in third person, the listener stays at
            // normal volume and the loop is muted, so the effect is heard only in first-person
            // play.
            AudioListener.volume = ((tpsCam != null) ? ((!tpsCam.startThirdPerson) ? playerHealth.currListenerVolume : GameStatus.listenerVolume) : playerHealth.currListenerVolume);
            playerHealth.damageFXau.volume = ((tpsCam != null) ? ((!tpsCam.startThirdPerson) ? playerHealth.currFXVolume : 0) : playerHealth.currFXVolume);
            playerHealth.damageFXau.clip = ((!playerHealth.explosion) ? playerHealth.damageFX : playerHealth.explosionFX);
            // The loop is not started while the game is paused.
            if ((((Time.timeScale != 0) 
                        && !playerHealth.damageFXau.isPlaying) 
                        == true)) {
                playerHealth.damageFXau.Play();
            }
            PlayerSpeech.playing = true;
            yield return null;
        }
    }

    /// <summary>
    /// Forces death from outside by zeroing hit points before starting the coroutine.
    /// </summary>
    public virtual void Die() {
        playerHealth.hitPoints = 0;
        StartCoroutine(Die(new DamageInfo(0, Vector3.zero, false, true)));
    }

    /// <summary>
    /// The isDead guard makes repeated calls do nothing until respawn completes. Each death costs
    /// one life and counts toward GameStatus.playerDeaths.
    /// </summary>
    public virtual System.Collections.IEnumerator Die(DamageInfo damageInfo) {
        if ((isDead == true)) {
            yield break;
        }
        isDead = true;
        playerHealth.lives -= 1;
        GameStatus.playerDeaths += 1;
        if ((playerHealth.dieSound.Length != 0)) {
            // Random.Range with integer bounds excludes the upper bound, so any element of
            // dieSound can be picked.
            AudioSource.PlayClipAtPoint(playerHealth.dieSound[UnityEngine.Random.Range(0, playerHealth.dieSound.Length)], t.position, vol);
        }
        InfoText("You are dead");
        // Waits deathTime only after a directional, non-explosive hit, giving the damage animation
        // time to play before the player disappears.
        if (((damageInfo.explosion == false) 
                    && (damageInfo.direction != Vector3.zero))) {
            SendMessage("PlayDamageAnim", damageInfo, SendMessageOptions.DontRequireReceiver);
            yield return new WaitForSeconds(deathTime);
        }
        // Hides the player's behaviours and children and turns off controller collisions, so the
        // corpse and its camera take over.
        HidePlayer(true);
        if ((controller != null)) {
            controller.detectCollisions = false;
        }
        if (playerHealth.deadReplacement) {
            Transform corpse;
            // First-person corpses are lifted by deadOffsetY. Third-person corpses get the
            // player's exact pose copied bone by bone through CopyTransformsRecurse.
            if ((fpsAnim != null)) {
                corpse = Spawner.Spawn(playerHealth.deadReplacement.gameObject, (t.position + (Vector3.up * playerHealth.deadOffsetY)), t.rotation).GetComponent<Transform>();
                corpse.BroadcastMessage("SwitchView", false, SendMessageOptions.DontRequireReceiver);
            }
            else {
                corpse = Spawner.Spawn(playerHealth.deadReplacement.gameObject, t.position, t.rotation).GetComponent<Transform>();
                corpse.BroadcastMessage("SwitchView", tpsCam.startThirdPerson, SendMessageOptions.DontRequireReceiver);
                CopyTransformsRecurse(t, corpse);
            }
            corpse.BroadcastMessage("SelectWeapon", currentWeapon, SendMessageOptions.DontRequireReceiver);
            // The corpse prefab must contain a child Camera, which becomes the active view during
            // the death wait.
            levelStateMachine.ChangeCamera(corpse.GetComponentInChildren(typeof(Camera)).gameObject);
            // On the last life the corpse's self-destruct component is removed, so the body stays
            // for the game-over screen.
            if (((playerHealth.lives <= 0) 
                        && (corpse.GetComponent(typeof(TimedObjectDestructor)) != null))) {
                Destroy(corpse.GetComponent(typeof(TimedObjectDestructor)));
            }
        }
        if (playerHealth.deathHidesGUI) {
            HideGUI(true);
        }
        if (playerHealth.deathSlowsTime) {
            timeScaler.timeMultiplier = 0.25f;
        }
        // Moves the hidden player to the current respawn point and takes the respawn's yaw,
        // keeping the player's own pitch and roll.
        t.position = global::Respawn.currentRespawn.transform.position;
        float respawnYaw = global::Respawn.currentRespawn.transform.rotation.eulerAngles.y;
        Quaternion rotation = t.rotation;
        Vector3 angles = rotation.eulerAngles;
        angles.y = respawnYaw;
        rotation.eulerAngles = angles;
        t.rotation = rotation;
        // On the last life the game-over window is shown and isDead stays true, so the player
        // receives no more damage.
        yield return new WaitForSeconds(playerHealth.deadTime);
        if ((playerHealth.lives <= 0)) {
            ((GameOverWindow)(FindObjectOfType(typeof(GameOverWindow)))).GameOver();
        }
        else {
            // The restore steps undo the hide steps of the death sequence in turn: visibility,
            // display, time scale and collisions.
            HidePlayer(false);
            if (playerHealth.deathHidesGUI) {
                HideGUI(false);
            }
            if (playerHealth.deathSlowsTime) {
                timeScaler.timeMultiplier = 1;
            }
            if ((controller != null)) {
                controller.detectCollisions = true;
            }
            // The true argument includes inactive children, so every child AudioSource gets pitch
            // 1 again.
            AudioSource[] audios = GetComponentsInChildren<AudioSource>(true);
            foreach (AudioSource source in audios) {
                source.pitch = 1;
            }
            InfoText(string.Empty);
            playerHealth.hitPoints = playerHealth.maximumHitPoints;
            playerHealth.oxigenAmount = playerHealth.maxOxigenAmount;
            // These broadcasts use the default receiver requirement, so Unity logs an error if
            // nothing handles them.
            BroadcastMessage("IsDead");
            BroadcastMessage("SelectCurrentWeapon", currentWeapon);
            levelStateMachine.ChangeCamera(((fpsAnim != null) ? fpsCam.gameObject : tpsCam.gameObject));
            StartCoroutine(global::Respawn.currentRespawn.FireEffect());
            // Cleared last, so hits are ignored until the whole respawn sequence has finished.
            isDead = false;
        }
    }

    /// <summary>
    /// Skipped while paused or during zero-length frames, so the display freezes in its last state.
    /// </summary>
    public virtual void UpdateGUI() {
        if (((Time.deltaTime == 0) 
                    || (Time.timeScale == 0))) {
            return;
        }
        // The scope overlay appears only for a scoped weapon that is in scope, while alive and
        // with the display shown.
        if ((((playerGUI.scopeGUI != null) 
                    && (weapons[currentWeapon].weapon != null)) 
                    && (weapons[currentWeapon].weapon.scopeTexture != null) 
                    && (weapons[currentWeapon].weapon.inScope == true) 
                    && (hideGUI == false) 
                    && (isDead == false))) {
            playerGUI.scopeGUI.enabled = true;
            playerGUI.scopeGUI.texture = weapons[currentWeapon].weapon.scopeTexture;
            // The negative half-width and half-height offsets center the overlay. Its height is
            // the full screen height and its width follows the aspect stored in Awake.
            playerGUI.scopeGUI.pixelInset = new Rect((playerGUI.scopeGUI.pixelInset.width * -0.5f), (playerGUI.scopeGUI.pixelInset.height * -0.5f), (Screen.height * playerGUI.scopeAspect), Screen.height);
        }
        else {
            if ((playerGUI.scopeGUI != null)) {
                playerGUI.scopeGUI.enabled = false;
            }
        }
        if ((((playerGUI.crosshairGUI != null) 
                    && (weapons[currentWeapon].crosshairTexture != null)) 
                    && (hideGUI == false) 
                    && (isDead == false))) {
            playerGUI.crosshairGUI.enabled = true;
            playerGUI.crosshairGUI.texture = weapons[currentWeapon].crosshairTexture;
        }
        else {
            if ((playerGUI.crosshairGUI != null)) {
                playerGUI.crosshairGUI.enabled = false;
            }
        }
        if (((playerGUI.weaponGUI != null) 
                    && (weapons[currentWeapon].weaponTexture != null))) {
            playerGUI.weaponGUI.texture = weapons[currentWeapon].weaponTexture;
        }
        // Both fractions are clamped to 0..1 before scaling. For example, 75 of 100 hit points on
        // a 200-pixel bar sets xMax to xMin + 150.
        float barHealth = Mathf.Clamp01((playerHealth.hitPoints / playerHealth.maximumHitPoints));
        float barOxigen = Mathf.Clamp01((playerHealth.oxigenAmount / playerHealth.maxOxigenAmount));
        if ((playerGUI.healthGUI != null)) {
            Rect healthInset = playerGUI.healthGUI.pixelInset;
            healthInset.xMax = (healthInset.xMin + (playerGUI.healthGUIWidth * barHealth));
            playerGUI.healthGUI.pixelInset = healthInset;
        }
        if ((playerGUI.oxigenGUI != null)) {
            // The oxygen bar shows while underwater and keeps showing after surfacing until oxygen
            // is full again. It fades when a FadeGUITexture is present, otherwise it is just
            // switched on or off.
            if ((((underWater == true) 
                        || (playerHealth.oxigenAmount < playerHealth.maxOxigenAmount)) 
                        && (hideGUI == false) 
                        && (isDead == false))) {
                if ((playerGUI.oxigenFadeGUI != null)) {
                    playerGUI.oxigenFadeGUI.Fade(true);
                }
                else {
                    playerGUI.oxigenGUI.enabled = true;
                }
                Rect oxigenInset = playerGUI.oxigenGUI.pixelInset;
                oxigenInset.xMax = (oxigenInset.xMin + (playerGUI.oxigenGUIWidth * barOxigen));
                playerGUI.oxigenGUI.pixelInset = oxigenInset;
            }
            else {
                if ((playerGUI.oxigenFadeGUI != null)) {
                    playerGUI.oxigenFadeGUI.Fade(false);
                }
                else {
                    playerGUI.oxigenGUI.enabled = false;
                }
            }
        }
        if ((playerGUI.livesGUI != null)) {
            playerGUI.livesGUI.text = ((playerHealth.lives > 0) ? playerHealth.lives.ToString() : string.Empty);
        }
        if ((playerGUI.burstModeGUI != null)) {
            playerGUI.burstModeGUI.text = ((weapons[currentWeapon].weapon != null) ? weapons[currentWeapon].weapon.burstMode.ToString() : string.Empty);
        }
        if ((playerGUI.bulletsLeftGUI != null)) {
            // Shows "*" when the magazine is empty but clips remain on an active weapon. Otherwise
            // it shows the weapon's own bullet count.
            playerGUI.bulletsLeftGUI.text = ((weapons[currentWeapon].weapon != null) ? (((((weapons[currentWeapon].weapon.bulletsLeft == 0) 
                        && (weapons[currentWeapon].weapon.clips > 0)) 
                        && weapons[currentWeapon].weapon.gameObject.activeInHierarchy) == true) ? "*" : weapons[currentWeapon].weapon.GetBulletsLeft().ToString()) : string.Empty);
        }
        if ((playerGUI.clipsGUI != null)) {
            playerGUI.clipsGUI.text = ((weapons[currentWeapon].weapon != null) ? weapons[currentWeapon].weapon.GetClips().ToString() : string.Empty);
        }
        if ((playerGUI.itemsGUI != null)) {
            // Each counter is shown only when its level total is positive. Otherwise the text is
            // cleared.
            playerGUI.itemsGUI.text = ((GameStatus.itemsOnLevel > 0) ? (GameStatus.itemsFound + "*" + GameStatus.itemsOnLevel) : string.Empty);
        }
        if ((playerGUI.enemiesGUI != null)) {
            playerGUI.enemiesGUI.text = ((GameStatus.enemiesOnLevel > 0) ? ("Enemies: " + GameStatus.enemiesKilled + "*" + GameStatus.enemiesOnLevel) : string.Empty);
        }
        if ((playerGUI.bossesGUI != null)) {
            playerGUI.bossesGUI.text = ((GameStatus.bossesOnLevel > 0) ? ("Bosses: " + GameStatus.bossesKilled + "*" + GameStatus.bossesOnLevel) : string.Empty);
        }
        if ((playerGUI.scoreGUI != null)) {
            playerGUI.scoreGUI.text = ((GameStatus.levelScore > 0) ? ("Score: " + GameStatus.levelScore) : string.Empty);
        }
    }

    /// <summary>
    /// Needs a TimedFadeText on infoTextGUI. Die passes an empty string to clear the message on
    /// respawn.
    /// </summary>
    public virtual void InfoText(string text) {
        if ((playerGUI.infoTextGUI != null)) {
            playerGUI.infoTextGUI.GetComponent<TimedFadeText>().Fade(text);
        }
    }

    /// <summary>
    /// Disables every Behaviour on this object except this one, so Player keeps updating. It also
    /// toggles all children, such as the model, cameras and weapons. Unhiding enables every
    /// captured behaviour, including any that were already disabled when it was hidden.
    /// </summary>
    public virtual void HidePlayer(bool hide) {
        hidePlayer = hide;
        if ((hide == true)) {
            coms = GetComponents<Behaviour>();
        }
        foreach (Behaviour com in coms) {
            if ((com != this)) {
                com.enabled = !hide;
            }
        }
        int i = 0;
        while ((i < t.childCount)) {
            t.GetChild(i).gameObject.SetActive(!hide);
            ++i;
        }
    }

    /// <summary>
    /// Calls DidPause on every HideGuiWhenPaused in the scene, not only on this player's objects.
    /// </summary>
    public virtual void HideGUI(bool hide) {
        hideGUI = hide;
        HideGuiWhenPaused[] hiders = FindObjectsOfType(typeof(HideGuiWhenPaused)) as HideGuiWhenPaused[];
        foreach (HideGuiWhenPaused hider in hiders) {
            hider.DidPause(hide);
        }
    }

    /// <summary>
    /// Counts owned slots that have a droppable prefab, then subtracts one for each pair whose two
    /// slots are both owned. For example, owned slots 2 and 3 paired together first count as 2,
    /// then the pair subtracts 1.
    /// </summary>
    public virtual int GetWeaponsCount() {
        int count = 0;
        int i = 0;
        while ((i < weapons.Length)) {
            if (((weapons[i].hasWeapon 
                        && (weapons[i].droppableWeapon != null)) 
                        == true)) {
                count += 1;
            }
            ++i;
        }
        foreach (SwitchWeapons wp in switchWeapons) {
            if (((((wp.primaryWeapon != null) 
                        && weapons[wp.primaryIndex].hasWeapon) 
                        && (wp.secondaryWeapon != null)) 
                        && weapons[wp.secondaryIndex].hasWeapon)) {
                count -= 1;
            }
        }
        return count;
    }

    /// <summary>
    /// True when both indices fall in the same pair, counting either slot of it. Equal indices
    /// outside every pair return false.
    /// </summary>
    public virtual bool IsSameWeapon(int index, int otherIndex) {
        foreach (SwitchWeapons wp in switchWeapons) {
            if ((((wp.primaryIndex == index) 
                        || (wp.secondaryIndex == index)) 
                        && ((wp.primaryIndex == otherIndex) 
                        || (wp.secondaryIndex == otherIndex)))) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Maps either slot of a pair to the pair's primary index. Unpaired indices come back
    /// unchanged.
    /// </summary>
    public virtual int FindPrimary(int index) {
        foreach (SwitchWeapons wp in switchWeapons) {
            if (((wp.primaryIndex == index) 
                        || (wp.secondaryIndex == index))) {
                return wp.primaryIndex;
            }
        }
        return index;
    }

    /// <summary>
    /// Owning a slot marks both slots of its pair with the same hasWeapon value, but only the
    /// object for the requested index is activated or deactivated. Indices in no pair are left
    /// untouched.
    /// </summary>
    public virtual void ActivateWeapon(int index, bool has, bool activated) {
        foreach (SwitchWeapons wp in switchWeapons) {
            if (((wp.primaryIndex == index) 
                        || (wp.secondaryIndex == index))) {
                if ((wp.primaryWeapon != null)) {
                    weapons[wp.primaryIndex].hasWeapon = has;
                    if ((wp.primaryIndex == index)) {
                        wp.primaryWeapon.SetActive(activated);
                    }
                }
                if ((wp.secondaryWeapon != null)) {
                    weapons[wp.secondaryIndex].hasWeapon = has;
                    if ((wp.secondaryIndex == index)) {
                        wp.secondaryWeapon.SetActive(activated);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refuses to drop without a droppable prefab, or, when a new selection is required, when fewer
    /// than two weapons are counted. The pickup inherits the controller's velocity plus a forward
    /// push of 0.8 to 1.25 times dropSpeed.
    /// </summary>
    public virtual void Drop(int index, bool doSelect) {
        if (((weapons[index].droppableWeapon == null) 
                    || (doSelect 
                    && (GetWeaponsCount() < 2)) == true)) {
            return;
        }
        ActivateWeapon(index, false, false);
        Rigidbody pickup = Spawner.Spawn(weapons[index].droppableWeapon.gameObject, weapons[index].dropPosition.position, weapons[index].dropPosition.rotation).GetComponent<Rigidbody>();
        pickup.velocity = (controller.velocity + (t.forward * (UnityEngine.Random.Range(0.8f, 1.25f) * weapons[index].dropSpeed)));
        // The spawned pickup is told its amount is 0.
        pickup.BroadcastMessage("SetAmount", 0, SendMessageOptions.DontRequireReceiver);
        // Keeps the fresh pickup from colliding with the player while it leaves the drop position.
        StartCoroutine(HandleCollisions(pickup.gameObject));
        if ((doSelect == false)) {
            return;
        }
        // The last owned slot in index order wins. It is then mapped to its pair's primary before
        // the selection is broadcast.
        int i = 0;
        while ((i < weapons.Length)) {
            if (weapons[i].hasWeapon) {
                currentWeapon = i;
            }
            ++i;
        }
        currentWeapon = FindPrimary(currentWeapon);
        BroadcastMessage("SelectCurrentWeapon", currentWeapon);
    }

    /// <summary>
    /// Collisions between the object and the player root's collider are ignored for two seconds,
    /// then restored unless the object has been destroyed by then.
    /// </summary>
    public virtual System.Collections.IEnumerator HandleCollisions(GameObject go) {
        Collider[] colliders = go.GetComponentsInChildren<Collider>();
        foreach (Collider col in colliders) {
            Physics.IgnoreCollision(col, t.root.collider, true);
        }
        yield return new WaitForSeconds(2);
        if ((go != null)) {
            foreach (Collider col in colliders) {
                Physics.IgnoreCollision(col, t.root.collider, false);
            }
        }
    }

    /// <summary>
    /// A call while action is already true clears it. Otherwise it is set true, and after the yield
    /// the coroutine clears it the next frame.
    /// </summary>
    public virtual System.Collections.IEnumerator Action() {
        if ((action == true)) {
            action = false;
            yield break;
        }
        action = true;
        yield return action;
        action = false;
    }

    /// <summary>
    /// Copies world position and rotation from the player onto the corpse, matching direct children
    /// by name at each level. A corpse child with no same-named source child keeps its pose and its
    /// subtree is skipped. Each corpse collider stops colliding with the player's own collider.
    /// </summary>
    public virtual void CopyTransformsRecurse(Transform src, Transform dst) {
        if ((dst.collider != null)) {
            Physics.IgnoreCollision(dst.collider, collider);
        }
        dst.position = src.position;
        dst.rotation = src.rotation;
        int i = 0;
        while ((i < dst.childCount)) {
            Transform child = dst.GetChild(i);
            Transform curSrc = src.Find(child.name);
            if ((curSrc != null)) {
                CopyTransformsRecurse(curSrc, child);
            }
            ++i;
        }
    }
}

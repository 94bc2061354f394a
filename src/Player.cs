/*
 * Controls the player's car. Awake publishes the static instance that other cars read, Start
 * caches the UI, camera and spark pool, and each Update turns tap input into moveAxis before
 * handing off to the base car. A coroutine shakes the camera near the track edges. Collisions,
 * damage and restored health keep the health slider in step with health. Death stops the audio,
 * switches the camera to its death mode, pays distance-based rewards and fades the screen. Speed
 * and damage boosts start timed coroutines that undo them and flash their effect object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;

public class Player : BaseCar
{
    [Header("Player Properties")]
    public float ForwardSpeed;
    TapMoveZoneManager tapMoveZone;
    CameraShake cameraShake;
    public Slider healthBar;
    Animator healthBarAnimator;
    public GameObject collideSparkParticles;
    Particle collideSparkParticleStats;
    RecycleStack collideSparkPool;
    public GameObject rollSparkParticles;
    Particle rollSparkParticleStats;
    RecycleStack rollSparkPool;
    public float OnCollideShakeDuration;
    public float OnCollideShakeMagnitude;
    public float TrackEdgeShakeDuration;
    public float TrackEdgeShakeMagnitude;
    public float onDeathShakeDuration;
    public float onDeathShakeMagnitude;
    public float rumbleTrackEdgeDistance;
    public float rollProtectAngle;
    /// <summary>
    /// Each shooter's damage as captured in Start, restored when a damage boost ends or is
    /// replaced.
    /// </summary>
    int[] shootersInitialDamage;

    [HideInInspector]
    public bool menuDisplayed = true;
    [HideInInspector]
    public bool gameStarted = false;
    [HideInInspector]
    public bool inputEnabled = true;
    public float postDeathRestartDelay;

    public DifficultyVariableFloat experienceDistanceMultiplier;
    public float cashDistanceMultiplier;

	GameObject currentDamageParticle;
	GameObject currentSpeedParticle;

	Coroutine speedBoostRoutine;
	Coroutine damageBoostRoutine;

	[HideInInspector]
	public float timeSinceTurning;

    public static Player instance;

	public Transform turnAimPoint;

    protected override void Start()
    {
        base.Start();
        Application.targetFrameRate = 60;

        gameStarted = false;
        tapMoveZone = TapMoveZoneManager.instance;
        cameraShake = gameCamera.GetComponent<CameraShake>();
        forwardSpeed = ForwardSpeed;
        // Health at Start sets the slider's range.
        healthBar.maxValue = health;
        healthBar.value = health;
        healthBarAnimator = healthBar.GetComponent<Animator>();

        collideSparkPool = new RecycleStack();

        shootersInitialDamage = new int[shooters.Length];
        for (int i = 0; i < shooters.Length; i++)
        {
            shootersInitialDamage[i] = shooters[i].damage;
        }

        collideSparkParticleStats = collideSparkParticles.GetComponent<Particle>();
        rollSparkParticleStats = rollSparkParticles.GetComponent<Particle>();

        if (bodyAnimator != null)
        {
            bodyAnimator.SetFloat("Speed", 0);
        }

        StartCoroutine(PlayerInfrequentUpdate());
    }

    void Awake()
    {
        // Runs before any Start, so the Start of other components can read Player.instance.
        instance = this;
    }

    public void HandleUpgrades()
    {
        // Adds the upgrade to current health and rescales the slider to it, so the bar shows full.
        health += UpgradeManager.instance.healthUpgradeAmount;

        healthBar.maxValue = health;
        healthBar.value = health;

        foreach (Shooter shooter in shooters)
            shooter.HandleUpgrades();
    }

    protected override void Update()
    {
        if (menuDisplayed)
            return;

		timeSinceTurning += Time.deltaTime;

        if (!animationPlaying && inputEnabled)
        {
            if(!gameStarted)
            {
                // Before the game starts, the car drifts with a fixed 0.3 input whose sign follows
                // which side of x = 0 it is on.
                if (root.position.x < 0)
                    moveAxis = -0.3f;
                else
                    moveAxis = 0.3f;
            }
            else if(isDead)
            {
                moveAxis = 0;
            }
            else if (tapMoveZone.tapState == TapMoveZoneManager.eTapState.LEFT)
            {
                moveAxis = -1;
            }
            else if (tapMoveZone.tapState == TapMoveZoneManager.eTapState.RIGHT)
            {
                moveAxis = 1;
            }
            else if (desiredTurnAngle > 0)
            {
                moveAxis = -1;
            }
            else
            {
                moveAxis = 1;
            }

            if(!isDead)
            {
                // Roll protection caps desired plus collision turn angle at rollProtectAngle by
                // trimming the desired part; e.g. limit 30, desired 25 and collision 10 give
                // desired 20.
                float adjustTurnAngle = desiredTurnAngle + collisionTurnAngle;

                if (Mathf.Abs(adjustTurnAngle) > rollProtectAngle)
                    desiredTurnAngle = rollProtectAngle * (adjustTurnAngle > 0 ? 1 : -1) - collisionTurnAngle;
            }
        }
        else if(!inputEnabled)
        {
            if (desiredTurnAngle > 0)
            {
                moveAxis = -1;
            }
            else
            {
                moveAxis = 1;
            }
        }
        
        
       base.Update();
    }

    IEnumerator PlayerInfrequentUpdate()
    {
        while(true)
        {
            for (int i = 0; i <= INFREQUENT_UPDATE_FRAMES_SKIPPED; i++)
                yield return null;

            // Near either track edge the camera shakes and the body plays a bump. During an active
            // shoot mode, continue goes straight back to waiting instead.
            if (root.position.x < roadManager.GetLeftTrackPoint(root.position.z) + rumbleTrackEdgeDistance ||
                root.position.x > roadManager.GetRightTrackPoint(root.position.z) - rumbleTrackEdgeDistance)
            {
                if (ShootModeManager.instance.shootModeStarted && !ShootModeManager.instance.shootModeFinished)
                    continue;

                if (cameraShake)
                    cameraShake.StartShake(TrackEdgeShakeDuration, TrackEdgeShakeMagnitude);
                
                if(bodyAnimator != null && !roadManager.isTurning)
                {
                    bodyAnimator.SetTrigger("Bump_Pothole");
                }
            }
        }
    }

    public override void SpawnSparks(Vector3 a_spawnPos, Quaternion a_spawnRot)
    {
        // Sparks more than 3 units from the car (squared distance 9) are skipped.
        if((a_spawnPos - transform.position).sqrMagnitude > 9)
            return;

        GameObject particleObject = collideSparkPool.RetrieveOrCreate(collideSparkParticles, true);
        Transform particleTransform = particleObject.transform;

        particleTransform.position = a_spawnPos;
        particleTransform.rotation = collideSparkParticleStats.useParentRotation ? a_spawnRot : Quaternion.identity;

        AudioController.Play("Player_Spark", transform.position, null);

        if(collideSparkParticleStats.attachToParent)
        {
            particleTransform.SetParent(root);
        }
    }

    public override void CarCollision(bool a_pushedRight, float a_speed, float a_otherSpeed, bool a_piercesSpeedBoost)
    {
        AudioController.Play("Player_Vehicle_Impact", root);
        healthBarAnimator.SetTrigger("OnHit");

        // The shake scales with the mean of both speeds plus 0.1, so a zero-speed hit still
        // shakes; e.g. speeds 2 and 4 give 3.1.
        float speedDiff = a_otherSpeed / 2f + a_speed / 2f + 0.1f;

        if (cameraShake)
            cameraShake.StartShake(OnCollideShakeDuration, OnCollideShakeMagnitude * speedDiff);

        base.CarCollision(a_pushedRight, a_speed, a_otherSpeed, a_piercesSpeedBoost);
    }

    public override void OnDeath(bool a_stop)
    {
        // Deaths are ignored while the road is turning, and repeat calls after death do nothing.
        if (RoadManager.instance.isTurning)
            return;

        if (isDead)
            return;

        base.OnDeath(a_stop);

        if (a_stop)
        {
            healthBar.value = 0;
        }

        if (cameraShake)
        {
            cameraShake.StartShake(onDeathShakeDuration, onDeathShakeMagnitude);
        }

        CameraManager cameraManager = gameCamera.GetComponent<CameraManager>();

        // Detached so the chase point stops moving with the car.
        cameraManager.chasePoint.SetParent(null);

        CameraDeath cameraDeath = gameCamera.GetComponent<CameraDeath>();
        cameraDeath.enabled = true;

        AudioController.Stop("Player_Engine_Lp");
        AudioController.Stop("Player_Vehicle_Skid");
        AudioController.Play("Player_Crash");

        AudioController.Play("Music_Fail");
        AudioController.Stop("Music_InGame");

        AudioController.SetCategoryVolume("Player", 0);
        AudioController.SetCategoryVolume("Enemy", 0);
        AudioController.SetCategoryVolume("Weapons", 0);

        // Rewards scale with distance along z and are truncated to int; e.g. multipliers 0.5 and 2
        // at z 1000 give 1000.
        ExperienceManager.instance.AddExperience((int)(experienceDistanceMultiplier.value * DistanceUI.instance.distanceMultiplier * root.position.z));
        CashManager.instance.AddCash((int)(cashDistanceMultiplier * DistanceUI.instance.distanceMultiplier * root.position.z));
        ScreenCover.Instances[(int)ScreenCoverIDs.Main].FadeOn(cameraDeath.outroDuration, Color.black);
    }

    protected override void OnDeathFinished()
    {
        // Does not call the base. It destroys the Shooter components so the car's shooters stop
        // updating.
        Shooter[] shooterComponents = GetComponentsInChildren<Shooter>();

        foreach (Shooter shooterScript in shooterComponents)
        {
            Destroy(shooterScript);
        }
    }

    public void RestoreHealth(int a_healthRestoreAmount)
    {
        // Turns off each damage effect whose threshold the restore lifts health across, strictly
        // from below to above.
        for (int i = 0; i < damageParticleSpawnPercentages.Length; i++)
        {
            if (health < damageParticleSpawnPercentages[i] && health + a_healthRestoreAmount > damageParticleSpawnPercentages[i])
            {
                damageParticles[i].SetActive(false);
            }
        }

        int maxHealth = (int)healthBar.maxValue;
        int healthPlusAdd = health + a_healthRestoreAmount;

        // Health is capped at the slider's max value.
        if (healthPlusAdd > maxHealth)
        {
            health = maxHealth;
        }
        else
        {
            health = healthPlusAdd;
        }

        healthBar.value = healthPlusAdd;
    }

    public void DamageBoost(float a_damageMultiplier, float a_duration, GameObject a_spawnedParticleEffect, float a_effectFlashFrequency, float a_effectFlashStartTime)
    {
		// If an earlier boost still has its effect, destroy it, restore base damage and stop its
		// timer, so boosts replace each other instead of compounding. The earlier FlashEffect ends
		// by itself once its effect is gone.
		if (currentDamageParticle)
		{
			Destroy(currentDamageParticle);
            for (int i = 0; i < shooters.Length; i++)
            {
                shooters[i].damage = shootersInitialDamage[i];
            }

			StopCoroutine(damageBoostRoutine);
		}

        // Truncated to int; e.g. 5 x 1.5 gives 7.
        foreach (Shooter shooter in shooters)
            shooter.damage = (int)(shooter.damage*a_damageMultiplier);

		currentDamageParticle = a_spawnedParticleEffect;
		damageBoostRoutine = StartCoroutine(StopDamageBoost(a_duration));

        StartCoroutine(FlashEffect(a_spawnedParticleEffect, a_duration, a_effectFlashFrequency, a_effectFlashStartTime));
    }

    IEnumerator StopDamageBoost(float a_duration)
    {
        yield return new WaitForSeconds(a_duration);

        for (int i = 0; i < shootersInitialDamage.Length; i ++)
        {
            shooters[i].damage = shootersInitialDamage[i];
        }
    }

    public void SpeedBoost(float a_newSpeed, float a_newHorizontalSpeed, float a_duration, GameObject a_spawnedParticleEffect, float a_effectFlashFrequency, float a_effectFlashStartTime)
    {
        // A repeat while a boost is active keeps the current speeds and only swaps the effect and
        // restarts the timer, so the new speed values are not applied.
        if (!speedBoostActive)
        {
            forwardSpeed = a_newSpeed;
            horizontalSpeed = a_newHorizontalSpeed;
            speedBoostActive = true;
        }
        else
        {
            if (currentSpeedParticle)
                Destroy(currentSpeedParticle);

            StopCoroutine(speedBoostRoutine);
        }
        
        currentSpeedParticle = a_spawnedParticleEffect;
        speedBoostRoutine = StartCoroutine(StopSpeedBoost(a_duration));
        StartCoroutine(FlashEffect(a_spawnedParticleEffect, a_duration, a_effectFlashFrequency, a_effectFlashStartTime));
    }

    IEnumerator FlashEffect(GameObject a_effect, float a_duration, float a_flashFrequency, float a_effectFlashStartTime)
    {
        float timer = 0;

        while(timer < a_duration)
        {
            // Stops once the effect object is destroyed, e.g. when a later boost replaces it.
            if (!a_effect)
                yield break;

            // Progress counts from the flash start time and is floored at 0.01. The effect shows
            // when ceil(frequency x progress²) is odd, so toggles come faster toward the end. E.g.
            // frequency 20, duration 10 and start 0 give 5 at 5 s, which is visible, and 7.2 at 6
            // s, which rounds up to 8 and is hidden.
            float progress = Mathf.Max((timer - a_effectFlashStartTime) / a_duration, 0.01f);
            bool currentFramePass = Mathf.CeilToInt(a_flashFrequency * progress * progress) % 2 == 1;

            if(currentFramePass)
            {
                if(!a_effect.activeSelf)
                {
                    a_effect.SetActive(true);
                }
            }
            else
            {
                if (a_effect.activeSelf)
                {
                    a_effect.SetActive(false);
                }
            }

            yield return null;
            timer += Time.deltaTime;
        }
    }

    IEnumerator StopSpeedBoost(float a_duration)
    {
        yield return new WaitForSeconds(a_duration);

        // Returns both speeds to their base values.
        horizontalSpeed = initialHorizontalSpeed;
        forwardSpeed = ForwardSpeed;
        speedBoostActive = false;
    }

    public override void TakeDamage(int a_damage, bool a_piercesSpeedBoost)
    {
        base.TakeDamage(a_damage, a_piercesSpeedBoost);

        // Keeps the slider in step after the base applies damage.
        healthBar.value = health;
    }
}

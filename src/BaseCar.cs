using DG.Tweening;
using UnityEngine.UI;
using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// Base class for all car control scripts (the player, enemies, and obstacles).
/// 
/// Contains functionality for:
/// - Movement
/// - Colliding with other cars and objects
/// - Car to car interactions like pushbacks and sparks
/// - Damage effects and particles
/// - Death effects and particles
/// - Collision and flipping physics
/// </summary>
public abstract class BaseCar : MonoBehaviour 
{
    #region declaration

    protected int INFREQUENT_UPDATE_FRAMES_SKIPPED = 4;
    private const float COLLISION_RESOLVE_TELEPORT = 0.02f;
    private const float COLLISION_RESOLVE_PUSH = 0.1f;

    #region inspector
    [Header("Base Car Properties")]
    public float horizontalSpeed;
    public float turnRate;
    public float maxTurnAngle;
    [Range(0f, 2f)]
    public float
        bankAmount;

    [HideInInspector]
    public float desiredTurnAngle;
    [HideInInspector]
    public float trackTurnAngle;

    private float trackElevationAngle;

    // How much we have turned as a result of a collision.
    protected float collisionTurnAngle;
    private float initialMaxCollisionAngle;
    public float collisionRecoverySpeed = 0.5f;
    public float maxCollisionTurnAngle = 30f;
    public float wallCollisionImpact = 20f;
    public float collisionForce = 200f;
    public int collisionDamageScale = 5;

    public int health;
    protected int maxHealth;

    public Transform root;
    public Animator bodyAnimator;

    [HideInInspector]
    public Collider carCollider;

    public GameObject[] peoplePrefabs;
    public Vector3 peopleSpawnPos;
    public Transform peopleSpawnParent;

    public Transform rollTarget;
    public Transform[] turningWheels;
    public Transform[] nonTurningWheels;
    public Transform[] wheelSpins;
    public Transform[] wheelGrounding;

    public Vector3[] wheelGroundDefaultOffsets;
    public float wheelRotationRate;
    public float midWheelToGroundDistance;
    public bool useWheelTurning = true;
    public bool useWheelSpin = true;
    public bool useWheelGrounding = true;

    private float wheelInitialHeight;

    protected RoadManager roadManager;
    protected Camera gameCamera;
    protected float moveAxis;

    [HideInInspector]
    public float halfWidth;

    [Space(10)]
    public GameObject wheelSpinParticles;
    private ParticleSystem[] wheelSpinSpawnedParticles;
    private SmoothTrail[] wheelSpinSpawnedTrails;
    public float wheelSpinStartAngle;
    private bool wheelSpinActive;

    public GameObject puddleSplashParticle;

    [HideInInspector]
    public bool
        speedBoostActive;

    public GameObject[]
        damageParticles;
    public float[]
        damageParticleSpawnPercentages;

    protected bool initialised;

    private WaitForSeconds deathCameraCheckWaitTime;
    public GameObject completeStopDeathParticle;

    [Header("Death Roll Properties")]
    public float deathPreRollTurnSpeed;
    protected int deathDirection;
    private bool deathRollIsFlipping;
    public float deathRollStartAngle;
    public float deathRollDistance;
    public float deathRollDuration;
    private WaitForSeconds deathWaitTime;

    [HideInInspector]
    public bool animationPlaying;

    public Shooter[] shooters;

    #endregion

    public float forwardSpeed { get; protected set; }

    protected float initialHorizontalSpeed { get; private set; }
    
    public bool isDead { get; private set; }
    #endregion

    #region initialisation
    protected virtual void Start()
    {
        roadManager = RoadManager.instance;
        maxHealth = health;
        carCollider = GetComponent<Collider>();
        halfWidth = carCollider.bounds.extents.x;
        initialHorizontalSpeed = horizontalSpeed;
        initialMaxCollisionAngle = maxCollisionTurnAngle;
        isDead = false;

        //instantiate the people within the car
        foreach (GameObject charPrefab in peoplePrefabs)
        {
            GameObject spawnedCharacter = Instantiate(charPrefab, peopleSpawnParent);
            spawnedCharacter.transform.localPosition = peopleSpawnPos;
        }

        //instantiate the wheel skid particles and trails
        if (!(this is ObstacleCar))
        {
            Particle particleController = wheelSpinParticles.GetComponent<Particle>();
            bool useRotation = particleController.useParentRotation;
            wheelSpinSpawnedParticles = new ParticleSystem[2];
            wheelSpinSpawnedTrails = new SmoothTrail[2];

            Vector3 posOffset = new Vector3(0, -midWheelToGroundDistance, 0);
            GameObject spawnedRightParticle =
                Instantiate(wheelSpinParticles, nonTurningWheels[0].position + posOffset,
                    useRotation ? nonTurningWheels[0].rotation : Quaternion.identity);
            GameObject spawnedLeftParticle =
                Instantiate(wheelSpinParticles, nonTurningWheels[1].position + posOffset,
                    useRotation ? nonTurningWheels[1].rotation : Quaternion.identity);
            if (particleController.attachToParent)
            {
                spawnedRightParticle.transform.SetParent(nonTurningWheels[0]);
                spawnedLeftParticle.transform.SetParent(nonTurningWheels[1]);
            }

            wheelSpinSpawnedParticles[0] = spawnedRightParticle.GetComponent<ParticleSystem>();
            wheelSpinSpawnedParticles[1] = spawnedLeftParticle.GetComponent<ParticleSystem>();
            ParticleSystem.EmissionModule emissionModule = wheelSpinSpawnedParticles[0].emission;
            emissionModule.enabled = false;
            emissionModule = wheelSpinSpawnedParticles[1].emission;
            emissionModule.enabled = false;

            wheelSpinSpawnedTrails[0] = spawnedRightParticle.GetComponent<SmoothTrail>();
            wheelSpinSpawnedTrails[1] = spawnedLeftParticle.GetComponent<SmoothTrail>();
            wheelSpinSpawnedTrails[0].Emit = false;
            wheelSpinSpawnedTrails[1].Emit = false;
        }

        //iterate over children to attach the puddle splash script and prefab to their wheelcell children
        PuddleSplash[] wheelCells = root.GetComponentsInChildren<PuddleSplash>();
        foreach (PuddleSplash wheelCell in wheelCells)
        {
            wheelCell.Initialise(puddleSplashParticle, -midWheelToGroundDistance);
        }
            

        //instantiate the damage particles
        GameObject[] newParticles = new GameObject[damageParticles.Length];
        for (int i = 0; i < damageParticles.Length; i++)
        {
            Particle particleController = damageParticles[i].GetComponent<Particle>();
            Quaternion rotation = particleController.useParentRotation ? root.rotation : Quaternion.identity;

            newParticles[i] = Instantiate(damageParticles[i], root.position, rotation);
            if (particleController.attachToParent)
            {
                newParticles[i].transform.SetParent(root);
            }
            newParticles[i].SetActive(false);

            //convert percentage to true health values
            damageParticleSpawnPercentages[i] *= health;
        }
        damageParticles = newParticles;

        gameCamera = Camera.main;
        deathCameraCheckWaitTime = new WaitForSeconds(1.5f);

        deathDirection = UnityEngine.Random.value > 0.5f ? -1 : 1;
        deathWaitTime = new WaitForSeconds(deathRollDuration);

        if (wheelGrounding.Length > 0)
        {
            wheelInitialHeight = wheelGrounding[0].position.y;
            wheelGroundDefaultOffsets = new Vector3[wheelGrounding.Length];
            for (int i = 0; i < wheelGrounding.Length; i++)
            {
                wheelGroundDefaultOffsets[i] = wheelGrounding[i].localPosition;
            }
        }

        initialised = true;
        StartCoroutine(InfrequentUpdate());
    }

    // Optimisation: reset various variables when the car is enabled.
    protected virtual void OnEnable()
    {
        if (initialised)
        {
            desiredTurnAngle = 0f;
            collisionTurnAngle = 0f;
            maxCollisionTurnAngle = initialMaxCollisionAngle;
            animationPlaying = false;
            deathRollIsFlipping = false;
            horizontalSpeed = initialHorizontalSpeed;
            health = maxHealth;
            moveAxis = 0f;
            wheelSpinActive = false;
            speedBoostActive = false;
            foreach (GameObject damageParticle in damageParticles)
                damageParticle.SetActive(false);
            isDead = false;
            deathDirection = UnityEngine.Random.value > 0.5f ? -1 : 1;

            StartCoroutine(InfrequentUpdate());
        }
    }

    #endregion

    #region update

    #region infrequent update

    // Performs expensive checks every INFREQUENT_UPDATE_FRAMES_SKIPPED frames to improve performance.
    private IEnumerator InfrequentUpdate()
    {
        if(this is Player)
        {
            WaitForSeconds menuWait = new WaitForSeconds(1);
            while((this as Player).menuDisplayed)
            {
                yield return menuWait;
            }
        }
        while (true)
        {
            for (int i = 0; i <= INFREQUENT_UPDATE_FRAMES_SKIPPED; i++)
            {
                yield return null;
            }
            //Check and clamp x coordinate to left collision point
            if (!isDead && !animationPlaying)
            {
                if (root.position.x < roadManager.GetLeftCollisionPoint(root.position.z))
                {
                    float speed = Mathf.Abs(horizontalSpeed * Vector3.Dot(root.forward, Vector3.right));
                    CarCollision(true, speed, wallCollisionImpact, true);
                }
                //Check and clamp x coordinate to right collision point
                else if (root.position.x > roadManager.GetRightCollisionPoint(root.position.z))
                {
                    float speed = Mathf.Abs(horizontalSpeed * Vector3.Dot(root.forward, Vector3.right));
                    CarCollision(false, speed, wallCollisionImpact, true);
                }

                //Don't let vehicles turn if they are against the walls
                if (!(this is ObstacleCar))
                {
                    float posX = root.position.x;

                    float leftRotClampPoint = roadManager.GetLeftStopTurningPoint(root.position.z);
                    float rightRotClampPoint = roadManager.GetRightStopTurningPoint(root.position.z);

                    if (posX < leftRotClampPoint)
                    {
                        float clampedTurnAmount = Mathf.Lerp(maxTurnAngle, 0, (leftRotClampPoint - posX) / roadManager.stopTurningWidth);
                        if (Mathf.Abs(desiredTurnAngle) > clampedTurnAmount && desiredTurnAngle < 0)
                            desiredTurnAngle = -clampedTurnAmount;
                    }
                    else if (posX > rightRotClampPoint)
                    {
                        float clampedTurnAmount = Mathf.Lerp(maxTurnAngle, 0, (posX - rightRotClampPoint) / roadManager.stopTurningWidth);
                        if (Mathf.Abs(desiredTurnAngle) > clampedTurnAmount && desiredTurnAngle > 0)
                            desiredTurnAngle = clampedTurnAmount;
                    }
                    
                }
            }//end of expensive checks
            // Do less expensive checks as we go

            if (!animationPlaying)
            {
                trackTurnAngle = roadManager.GetTrackAngle(root.position.z, root.position.x) * Mathf.Rad2Deg;
                if (trackTurnAngle < -90f || trackTurnAngle > 90f)  
                {
                    trackTurnAngle = 0f;
                }
            }
            else
            {
                trackTurnAngle = 0f;
            }

            if (!deathRollIsFlipping && !animationPlaying && !(this is ObstacleCar))
            {
                float totalTurnAngle = desiredTurnAngle + collisionTurnAngle;
                if (!wheelSpinActive)
                {
                    if (totalTurnAngle > wheelSpinStartAngle || totalTurnAngle < -wheelSpinStartAngle)
                    {
                        if(!ShootModeManager.instance.shootModeStarted || ShootModeManager.instance.shootModeFinished)
                        {
                            SetWheelSpinActive(true);
                        }
                    }
                }
                else
                {
                    if (totalTurnAngle < wheelSpinStartAngle && totalTurnAngle > -wheelSpinStartAngle)
                    {
                        SetWheelSpinActive(false);
                    }
                }
            }

            //this is to fix the bug of the wheel cells rotating during a 3 point turn
            if (wheelGrounding.Length > 0 && Mathf.Abs(wheelGrounding[0].localPosition.x) < 0.01f)
            {
                ResetWheels();
            }

        }//end of main loop
    }

    #endregion

    private void ResetWheels()
    {
        for (int i = 0; i < wheelGrounding.Length; i++)
        {
            wheelGrounding[i].localPosition = wheelGroundDefaultOffsets[i];
        }
    }

    // Resets the wheels' rotation.
    public void ResetWheelRotation()
    {
        for (int j = 0; j < turningWheels.Length; j++)
            turningWheels[j].rotation = Quaternion.Euler(turningWheels[j].rotation.eulerAngles.x, 0f, 0f);
    }

    // Activates or deactivates wheel skids.
    public void SetWheelSpinActive(bool a_active)
    {
        wheelSpinActive = a_active;
        ParticleSystem.EmissionModule emissionModule = wheelSpinSpawnedParticles[0].emission;
        emissionModule.enabled = a_active;
        emissionModule = wheelSpinSpawnedParticles[1].emission;
        emissionModule.enabled = a_active;
        wheelSpinSpawnedTrails[0].Emit = a_active;
        wheelSpinSpawnedTrails[1].Emit = a_active;

        if (this is Player) AudioController.Play("Player_Vehicle_Skid", transform.position, null);
        if (this is Player && !wheelSpinActive) AudioController.Stop("Player_Vehicle_Skid");
        if (!(this is Player)) AudioController.Play("Enemy_Vehicle_Skid", transform.position, null);
        if (!(this is Player) && !wheelSpinActive) AudioController.Stop("Enemy_Vehicle_Skid");
    }

    protected virtual void Update()
    {
        if (!animationPlaying)
        {
            float xPos = root.position.x + horizontalSpeed * Vector3.Dot(root.forward, Vector3.right) * Time.deltaTime;

            //Check if dead
            if (!isDead)
            {
                //Check if vehicle is past the end of the track. 
                //Die stopped if so and return so vehicle doesn't move past end of track.
                if (roadManager.GetPointPastDeadEnd(root.position.z))
                {
                    OnDeath(true);
                    return;
                }

                //Perform turning
                desiredTurnAngle += moveAxis * turnRate * Time.deltaTime;

                if (!(this is ObstacleCar))
                {
                    desiredTurnAngle = Mathf.Clamp(desiredTurnAngle, -maxTurnAngle, maxTurnAngle);
                }
                else
                {
                    desiredTurnAngle = Mathf.Clamp(desiredTurnAngle, 180f - maxTurnAngle, 180f + maxTurnAngle);
                }

                //Return collision turn angle to zero
                collisionTurnAngle += collisionRecoverySpeed * Time.deltaTime * (collisionTurnAngle > 0 ? -1 : 1);

                //Move the car root (speed is a * x + b * z with x, z being the xz components of the forward vector).
                root.position = new Vector3(xPos, 0, root.position.z + forwardSpeed * Time.deltaTime);

                //Check if the car has bowled over into the rails
                if (xPos < roadManager.GetLeftTrackPoint(root.position.z) ||
                    xPos > roadManager.GetRightTrackPoint(root.position.z))
                {
                    if (ShootModeManager.instance.shootModeFinished)
                    {
                        OnDeath(true);
                    }
                }
            }
            else
            {
                //Check if far on other side of track. If so, stop moving.
                if (xPos < roadManager.GetLeftCollisionPoint(root.position.z) ||
                    xPos > roadManager.GetRightCollisionPoint(root.position.z))
                {
                    forwardSpeed = 0f;
                    horizontalSpeed = 0f;
                }

                if (!deathRollIsFlipping)
                {
                    //Move the car root, but only forwards or backwards (speed is a * z with z meaning the component of the forward vector in the forward direction (either 1 or -1)).
                    root.position = new Vector3(xPos, 0, root.position.z + forwardSpeed * Time.deltaTime * Vector3.Dot(root.forward, Vector3.forward));
                }
            }
            
        }

        //Set front and back wheels rotations. 
        //Only performed when not in a death flip, since in that state, the wheel angles should remain static.
        if (!deathRollIsFlipping && useWheelTurning)
        {
            foreach (Transform t in turningWheels)
                t.rotation = Quaternion.Euler(t.rotation.eulerAngles.x, desiredTurnAngle + trackTurnAngle, 0);

            foreach (Transform t in nonTurningWheels)

                t.rotation = Quaternion.Euler(0, t.rotation.eulerAngles.y, 0);
        }

        //Perform wheel spinning.
        //Only performed when not in a death flip, since in that state, the wheel should remain rotationally static.
        if (!deathRollIsFlipping)
        {
            if (useWheelSpin)
            {
                //Rotate wheels
                for (int i = 0; i < wheelSpins.Length; i++)
                {
                    if (i == 0)
                        wheelSpins[i].Rotate(Time.deltaTime * -wheelRotationRate, 0, 0);
                    else
                        wheelSpins[i].Rotate(Time.deltaTime * wheelRotationRate, 0, 0);
                }
            }

            //Reset height of all wheels every frame. This stops the grounding script from slowly moving the grounding wheels up and down.
            //This is done because the toggle action completes after the instantiation of the wheel (and thus the recalibration).
            if (useWheelGrounding)
            {
                foreach (Transform t in wheelGrounding)
                {
                    t.transform.SetPosY(wheelInitialHeight);
                }
            }



            //Set root rotation (angle is the desiredTurn + collisionTurn) and rollTarget rotaion
            //NOTE: the angle from RoadManager.GetTrackAngle is in radians, not degrees
            if (!animationPlaying)
            {
                float totalRotationAngle = desiredTurnAngle + collisionTurnAngle +
                                           (trackTurnAngle);
                float bankRotationAngle = desiredTurnAngle * bankAmount;

                //Smoothly ease the rotations towards their targets.
                //This is accomplished by lerping the current rotation towards the target.
                //The new rotation when using lerp is stored in these variables
                float lerpAmount = 1 - Mathf.Pow(COLLISION_RESOLVE_PUSH, Time.deltaTime);
                Quaternion rootRotation = Quaternion.Lerp(root.rotation,
                    Quaternion.Euler(new Vector3(0, totalRotationAngle, root.rotation.eulerAngles.z)), lerpAmount);
                root.rotation = rootRotation;


                Quaternion target = Quaternion.Lerp(rollTarget.rotation,
                    Quaternion.Euler(new Vector3(rollTarget.rotation.eulerAngles.x,
                        rollTarget.rotation.eulerAngles.y, bankRotationAngle)),
                    lerpAmount);
                rollTarget.rotation = target;
            }
            
        }
    }

    #endregion
    #region damage

    public virtual void TakeDamage(int a_damage, bool a_piercesSpeedBoost = false)
    {
        if (speedBoostActive && !a_piercesSpeedBoost)
        {
            return;
        }

        //Check for damage particle spawn at/below each percentage health level, then activate.
        for (int i = 0; i < damageParticleSpawnPercentages.Length; i++)
        {
            if (health > damageParticleSpawnPercentages[i] && health - a_damage < damageParticleSpawnPercentages[i])
            {
                damageParticles[i].SetActive(true);
            }
        }

        health -= a_damage;
        if (health <= 0)
            OnDeath(false);
    }
    #endregion

    #region collisions

    // Resolves a client being hit by another car.
    public virtual void CarCollision(bool a_pushedRight, float a_speed, float a_otherSpeed,
        bool a_piercesSpeedBoost = false)
    {
        if (speedBoostActive && !a_piercesSpeedBoost)
        {
            return;
        }

        float otherSpeed = Mathf.Abs(a_otherSpeed + (a_speed / 2f) + 0.5f);

        if (bodyAnimator != null)
            bodyAnimator.SetFloat("BumpStrength", otherSpeed / 10f);

        int directionModifier = 1;
        
        if (a_pushedRight)
        {
            if (bodyAnimator != null) bodyAnimator.SetTrigger("Bump_Right");

            foreach (Shooter shooter in shooters)
            {
                shooter.BumpShooter(otherSpeed / 10f, BaseShooter.BumpDirection.RIGHT);
            }

            directionModifier = 1;
        }
        else
        {
            if (bodyAnimator != null) bodyAnimator.SetTrigger("Bump_Left");

            foreach (Shooter shooter in shooters)
            {
                shooter.BumpShooter(otherSpeed / 10f, BaseShooter.BumpDirection.LEFT);
            }

            directionModifier = -1;
        }

        this.collisionTurnAngle += directionModifier * collisionForce * otherSpeed;
        this.deathDirection = directionModifier;
        if (!isDead) this.collisionTurnAngle = Mathf.Clamp(this.collisionTurnAngle, -maxCollisionTurnAngle, maxCollisionTurnAngle);

        if (a_otherSpeed > a_speed)
            TakeDamage((int) (collisionDamageScale * Mathf.Abs(otherSpeed)), a_piercesSpeedBoost);
        else
            TakeDamage((int) (COLLISION_RESOLVE_PUSH * collisionDamageScale * Mathf.Abs(otherSpeed)),
                a_piercesSpeedBoost);


    }

    // Collision functionality between obstacle cars.
    protected virtual void OnTriggerEnter(Collider a_other)
    {
        if (a_other.CompareTag("Player") || a_other.CompareTag("Enemy"))
        {
            if (transform.position.x < a_other.transform.position.x)
            {
                BaseCar otherCar = a_other.GetComponent<BaseCar>();

                bool thisCarInPositiveX = root.forward.x > 0;
                bool otherCarInPositiveX = otherCar.root.forward.x > 0;

                bool thisCarIncreaseX = thisCarInPositiveX;
                bool otherCarIncreaseX = !otherCarInPositiveX;

                var zDeltaDiff = Mathf.Abs(a_other.bounds.extents.z -
                                           Mathf.Abs(root.position.z - otherCar.root.position.z));

                var minimumHitDistance = 0.3f;

                if (zDeltaDiff > minimumHitDistance && this is ObstacleCar && otherCar is ObstacleCar)
                    return;

                var speed = zDeltaDiff *
                            Mathf.Abs(horizontalSpeed * Vector3.Dot(root.forward, Vector3.right)) *
                            (thisCarIncreaseX ? 1 : -1);

                var otherSpeed = zDeltaDiff *
                                 Mathf.Abs(otherCar.horizontalSpeed *
                                           Vector3.Dot(otherCar.root.forward, Vector3.right)) *
                                 (otherCarIncreaseX ? 1 : -1);

                CarCollision(false, speed, otherSpeed);
                otherCar.CarCollision(true, otherSpeed, speed);

                Plane carSpec = new Plane(-otherCar.root.right, a_other.bounds.min);

                Ray ray = new Ray(carCollider.bounds.max - new Vector3(0, carCollider.bounds.extents.y, 0),
                    -root.forward);
                float distanceToPlane;
                carSpec.Raycast(ray, out distanceToPlane);
                Vector3 spawnPos = ray.GetPoint(distanceToPlane);
                Quaternion spawnRot = Quaternion.LookRotation(root.right);

                SpawnSparks(spawnPos, spawnRot);
            }
        }
        else if (a_other.CompareTag("Bump"))
        {
            if(bodyAnimator != null && !RoadManager.instance.isTurning)
            bodyAnimator.SetTrigger("Bump_Pothole");
        }
            
    }

    public abstract void SpawnSparks(Vector3 a_spawnPos, Quaternion a_spawnRot);

    protected virtual void OnTriggerStay(Collider a_other)
    {
        if (a_other.CompareTag("Player") || a_other.CompareTag("Enemy") || a_other.CompareTag("ObstacleCar"))
        {

            if (speedBoostActive)
            {
                return;
            }

            Vector3 direction = transform.position - a_other.transform.position;
            root.position += direction * COLLISION_RESOLVE_TELEPORT;
            if (Mathf.Abs(direction.z) < Mathf.Abs(direction.x))
            {
                collisionTurnAngle += COLLISION_RESOLVE_PUSH * direction.x;
                collisionTurnAngle = Mathf.Clamp(collisionTurnAngle, -maxCollisionTurnAngle, maxCollisionTurnAngle);
            }
            else
            {
                if (bodyAnimator != null) bodyAnimator.SetTrigger("Bump_Back");
            }
        }
    }
    #endregion

    #region death

        // Handles the client's death.
    public virtual void OnDeath(bool a_stop = false)
    {
        //Set a bool to signal that the vehicle is dead (note, as a result, any further calls to OnDeath will not do anything).
        if (!isDead)
        {
            isDead = true;
            animationPlaying = false;
            StartCoroutine(DeathUpdate(a_stop));

            if (a_stop)
            {
                GameObject particleObj = Instantiate(completeStopDeathParticle);
                Transform particleTransform = particleObj.transform;
                Particle particleController = particleObj.GetComponent<Particle>();
                particleTransform.position = root.position;
                //NOTE: root is the rotated transform, as opposed to the rotation offset.
                //This means that we can spawn the particle and get the offset rotation without further adjustment.
                particleTransform.rotation =
                    particleObj.GetComponent<Particle>().useParentRotation ? root.rotation : Quaternion.identity;

                if (ShootModeManager.instance.shootModeStarted && !ShootModeManager.instance.shootModeFinished)
                {
                    SetWheelSpinActive(false);
                }

                if (particleController.attachToParent)
                {
                    particleTransform.SetParent(root);
                }

                if (bodyAnimator != null) bodyAnimator.SetTrigger("CrashForward");

                for (int i = 0; i < damageParticleSpawnPercentages.Length; i++)
                {
                    damageParticles[i].SetActive(true);
                }

                health = 0;
            }
        }
    }

    // Updates the car's death process.
    private IEnumerator DeathUpdate(bool a_stop)
    {
        if (!a_stop)
        {
            //Wrap the collision angle into the -180 to 180 range.
            if (collisionTurnAngle > 180f)
                collisionTurnAngle -= 360f;
            else if (collisionTurnAngle < -180f)
                collisionTurnAngle += 360f;

            //Perform the death roll (a small turn to indicate player's death / the obstacle car colliding).
            while (collisionTurnAngle < 130f && collisionTurnAngle > -130f)
            {
                collisionTurnAngle += collisionForce * deathDirection * Time.deltaTime * deathPreRollTurnSpeed;
                collisionTurnAngle = Mathf.Clamp(collisionTurnAngle, -180f, 180f);
                yield return null;
            }

            //Wait for target angle.
            while (root.rotation.eulerAngles.y < deathRollStartAngle ||
                   root.rotation.eulerAngles.y > 360 - deathRollStartAngle)
            {
                yield return null;
            }

            //Perform the death flip.
            deathRollIsFlipping = true;

            Sequence flipSequence = DOTween.Sequence();

            //Divide up the forward and right vectors on the xz plane
            Vector3 right = new Vector3(root.right.x, 0, root.right.z);
            Vector3 forward = new Vector3(root.forward.x, 0, root.forward.z);

            Vector3 endFlipPosition = (-deathDirection * right +
                                       forward) *
                                      deathRollDistance + root.position +
                                      Vector3.up * 0.8f;
            Vector3 newRotation = root.rotation.eulerAngles;
            newRotation = new Vector3(newRotation.x,
                newRotation.y,
                newRotation.z - newRotation.z % 90f + 90 * deathDirection);
            if (newRotation.z == 180f)
            {
                newRotation = new Vector3(newRotation.x, newRotation.y, newRotation.z + -deathDirection * 90);
            }

            flipSequence.Append(root.DORotate(newRotation, deathRollDuration).SetEase(Ease.OutBounce))
                .Join(root.DOMove(endFlipPosition, deathRollDuration))
                .Join(DOTween.To(() => collisionTurnAngle, x => collisionTurnAngle = x, collisionTurnAngle,
                        deathRollDuration)
                    .SetEase(Ease.InOutElastic));

            yield return deathWaitTime;
        }
        else
        {
            forwardSpeed = 0f;
            horizontalSpeed = 0f;
        }

        if (!(this is Player))
        {
            //Wait for the death roll / animation of the car to finish, and for the car to fall off screen.
            while (gameCamera.IsPointVisible(root.position))
            {
                yield return deathCameraCheckWaitTime;
            }

            yield return deathCameraCheckWaitTime;
        }

        OnDeathFinished();
    }

    // Do things here to start now that the car has completed his death animation.
    // Empty method to be overridden by subclasses.
    protected virtual void OnDeathFinished()
    {
    }
    #endregion
}

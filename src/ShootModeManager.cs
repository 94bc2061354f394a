/*
 * Runs an on-rails shooting section. When the player passes into a straight bridge track segment
 * and has stopped turning, StartShootMode switches the camera, UI and enemy spawning to a bridge
 * setup. Update then moves the player and one tracked enemy along per-segment splines, while mouse
 * and touch input move a reticle in viewport space. Shoot casts a ray from that reticle, asks the
 * shooter to fire, and applies damage and effects through ShooterManager, which keeps pooled
 * particle prefabs per weapon. StopShootMode restores the saved camera and enemy settings.
 */
using DG.Tweening;
using RootMotion.FinalIK;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Prefab set for one weapon. The three prefab fields are assigned in the inspector. The hidden
/// Particle and pool fields are filled at runtime by ShooterManager.Start, so they are empty before
/// it runs.
/// </summary>
[System.Serializable]
public class GunParticles {
    public GameObject muzzleFlash;
    [HideInInspector]
    public Particle muzzleFlashParticle;
    [HideInInspector]
    public RecycleStack muzzleFlashPool;
    public GameObject bulletImpact;
    [HideInInspector]
    public Particle bulletImpactParticle;
    [HideInInspector]
    public RecycleStack bulletImpactPool;
    public GameObject bulletTrail;
    [HideInInspector]
    public Particle bulletTrailParticle;
    [HideInInspector]
    public RecycleStack bulletTrailPool;
}

public class ShooterManager : MonoBehaviour {
    public GunParticles shotgunParticles;
    public GunParticles machineGunParticles;
    public GunParticles policePistolParticles;
    public static ShooterManager instance;

    /// <summary>
    /// Gives each weapon its own pool per effect and caches the Particle component of each prefab.
    /// The spawn methods read spawn options from these cached prefab components. The singleton is
    /// published only after all pools exist.
    /// </summary>
    private void Start() {
        shotgunParticles.muzzleFlashPool = new RecycleStack();
        shotgunParticles.bulletImpactPool = new RecycleStack();
        shotgunParticles.bulletTrailPool = new RecycleStack();
        shotgunParticles.muzzleFlashParticle = shotgunParticles.muzzleFlash.GetComponent<Particle>();
        shotgunParticles.bulletImpactParticle = shotgunParticles.bulletImpact.GetComponent<Particle>();
        shotgunParticles.bulletTrailParticle = shotgunParticles.bulletTrail.GetComponent<Particle>();
        machineGunParticles.muzzleFlashPool = new RecycleStack();
        machineGunParticles.bulletImpactPool = new RecycleStack();
        machineGunParticles.bulletTrailPool = new RecycleStack();
        machineGunParticles.muzzleFlashParticle = machineGunParticles.muzzleFlash.GetComponent<Particle>();
        machineGunParticles.bulletImpactParticle = machineGunParticles.bulletImpact.GetComponent<Particle>();
        machineGunParticles.bulletTrailParticle = machineGunParticles.bulletTrail.GetComponent<Particle>();
        policePistolParticles.muzzleFlashPool = new RecycleStack();
        policePistolParticles.bulletImpactPool = new RecycleStack();
        policePistolParticles.bulletTrailPool = new RecycleStack();
        policePistolParticles.muzzleFlashParticle = policePistolParticles.muzzleFlash.GetComponent<Particle>();
        policePistolParticles.bulletImpactParticle = policePistolParticles.bulletImpact.GetComponent<Particle>();
        policePistolParticles.bulletTrailParticle = policePistolParticles.bulletTrail.GetComponent<Particle>();

        instance = this;
    }

    public void SpawnMuzzleFlash(bool a_machineGun, Transform a_shooterTransform) {
        // The flag only chooses between the machine gun and shotgun sets; the police pistol set is
        // never selected here.
        GunParticles gunParticles = a_machineGun ? machineGunParticles : shotgunParticles;

        GameObject muzzleFlashGO = gunParticles.muzzleFlashPool.RetrieveOrCreate(gunParticles.muzzleFlash, true);
        Transform muzzleFlashT = muzzleFlashGO.transform;
        muzzleFlashT.position = a_shooterTransform.position;
        // Spawn options come from the prefab's cached Particle, not from the retrieved instance.
        // The effect follows the shooter's rotation only when useParentRotation is set; otherwise
        // it uses identity.
        muzzleFlashT.rotation = gunParticles.muzzleFlashParticle.useParentRotation ? a_shooterTransform.rotation : Quaternion.identity;
        if (gunParticles.muzzleFlashParticle.attachToParent) {
            muzzleFlashT.SetParent(a_shooterTransform);
        }

        // Records on the spawned instance which pool it came from.
        muzzleFlashGO.GetComponent<Particle>().pool = gunParticles.muzzleFlashPool;
    }

    public void SpawnBulletImpact(bool a_machineGun, Vector3 a_shotPos, Quaternion a_shotRot, Transform a_target) {
        GunParticles gunParticles = a_machineGun ? machineGunParticles : shotgunParticles;

        GameObject bulletImpactGO = gunParticles.bulletImpactPool.RetrieveOrCreate(gunParticles.bulletImpact, true);
        Transform bulletImpactT = bulletImpactGO.transform;
        bulletImpactT.position = a_shotPos;
        // a_shotRot is used only when the prefab asks for parent rotation. Attaching to a_target
        // makes the impact move with whatever was hit.
        bulletImpactT.rotation = gunParticles.bulletImpactParticle.useParentRotation ? a_shotRot : Quaternion.identity;
        if (gunParticles.bulletImpactParticle.attachToParent) {
            bulletImpactT.SetParent(a_target);
        }

        bulletImpactGO.GetComponent<Particle>().pool = gunParticles.bulletImpactPool;
    }

    public void SpawnBulletTrail(bool a_machineGun, bool a_isStationary, Vector3 a_inheritedVelocity, Quaternion a_shotRot, Transform a_shooter, Collider a_colliderToIgnore) {
        // Delegates the trail to ProjectileManager as a projectile starting at the shooter's
        // position, inheriting its velocity and ignoring the given collider.
        ProjectileManager.instance.AddProjectile(a_shooter.position, a_shotRot, a_inheritedVelocity, a_colliderToIgnore);
    }
}

public class ShootModeManager : MonoBehaviour {
    public static ShootModeManager instance;

    [Header("Shoot intro")]
    public float introDuration;
    public Spline introCameraSpline;
    public Vector3 introAimPointDefaultOffset;

    [Header("General Shoot Properties")]
    public float cameraSpeed;
    public float cameraFoV;
    /// <summary>
    /// Field of view before shoot mode, captured in Start and restored when the camera switches
    /// back.
    /// </summary>
    float initialFoV;
    [HideInInspector]
    public Camera gameCamera;
    ShootModeTrackSegment currentTrackSegment;
    [HideInInspector]
    public bool shootModeStarted;
    [HideInInspector]
    public bool shootModeFinished;
    /// <summary>
    /// Normalized progress along the current segment's player spline, from 0 to 1. Update carries
    /// any overflow past 1 into the next segment.
    /// </summary>
    float currentMoveSplineProgress;
    Coroutine startShootMode;

    public Shooter shooter;
    public Shooter shooterWeaponToUse;

    public int gunDamage;
    public int enemyGunDamage;

    public float cameraFarPlane;
    float initialCameraFarPlane;

    /// <summary>
    /// Accumulated only while shoot mode runs. Shoot ignores calls until this reaches 2.5 seconds.
    /// </summary>
    float timeSinceShootModeStarted;

    public float randomShotOffset;

    public float shootCameraShakeDuration;
    public float shootCameraShakeMagnitude;

    /// <summary>
    /// Enemy limit saved when shoot mode starts, so StopShootMode can set the limit from it.
    /// </summary>
    int initialEnemiesAtOnce;
    EnemyCar currentEnemy;
    float enemyMoveSplineProgress;
    ShootModeTrackSegment enemyCurrentTrackSegment;
    public float enemyMinSpeedMultiplier;
    public float enemyMaxSpeedMultiplier;
    public float enemySpeedMultiplierChangeSpeed;
    /// <summary>
    /// Scales how fast the tracked enemy moves along its spline. It starts at the midpoint of the
    /// min and max multipliers and is kept between them.
    /// </summary>
    float enemyCurrentSpeedMultiplier;
    public float bridgeEnemySpawnDistance;
    float initialEnemySpawnDistance;
    public float bridgeEnemyKillDistance;

    /// <summary>
    /// Sliding windows of recent input samples, averaged to smooth aiming.
    /// </summary>
    Queue<Vector2> mouseInputFrames;
    Queue<Vector2> touchInputFrames;
    /// <summary>
    /// Touch position from the previous frame. It is null while no aiming touch exists, so the
    /// first frame of a touch produces no delta.
    /// </summary>
    Vector2? lastInput;
    public float touchMinDelta; // Minimum delta between inputs for input to be valid.
    /// <summary>
    /// Index into Input.touches of the aiming touch, or -1 when none qualifies.
    /// </summary>
    public int AimTouchNum { get; private set; }
    public float buttonScreenSectionSize; // Percent of right side of screen that is used for buttons.

    Vector2 aimRotVel;
    public float aimDamping;
    public Vector2 AimRot { get; private set; }
    [HideInInspector]
    public Vector3 reticleScreenPos;
    public float mouseSensitivity;
    public float aimSensitivity;
    public float cannonSensitivity;
    /// <summary>
    /// Static and shared. Update adds it, scaled by touchRecoilMultiplier, to the reticle position
    /// every frame.
    /// </summary>
    public static Vector3 RecoilVec;
    public float aimMaxDelta;
    public float touchRecoilMultiplier;

    public Transform cameraPivot;
    public Vector2 minRotation;
    public Vector2 maxRotation;
    public float shootExtraAimAmount = 2;
    /// <summary>
    /// True while a ray through the reticle hits an enemy layer within 15 units. RotateCannon uses
    /// it to tint the reticle.
    /// </summary>
    public bool Target {
        get;
        private set;
    }
    public RaycastHit hit;
    public LayerMask enemyLayers;
    public RectTransform reticleT;

    /// <summary>
    /// Smoothed copy of AimRot that drives the camera pivot.
    /// </summary>
    private Vector2 curAimRot;
    public float cameraXDamping;
    public float cameraYDamping;
    public float camYRotOffset;

    [Header("Pan copied properties")]
    public int mouseSmoothingFrames = 5;
    public int touchSmoothingFrames = 10;
    public float smoothing = 1f;

    Image[] reticleImages;
    public Animator reticleAnimator {
        get;
        private set;
    }
    public Animator reticleHitAnimator {
        get;
        private set;
    }

    private void Start() {
        gameCamera = Camera.main;
        initialFoV = gameCamera.fieldOfView;
        enemyCurrentSpeedMultiplier = Mathf.Lerp(enemyMinSpeedMultiplier, enemyMaxSpeedMultiplier, 0.5f);

        // Viewport centre. The z of 0 also keeps the value usable as a UI anchor.
        reticleScreenPos = new Vector3(0.5f, 0.5f, 0);
        mouseInputFrames = new Queue<Vector2>();
        touchInputFrames = new Queue<Vector2>();
        RecoilVec = Vector3.zero;
        reticleImages = reticleT.GetComponentsInChildren<Image>();
        reticleAnimator = reticleT.GetComponent<Animator>();
        // Requires a child named Hit under the reticle carrying an Animator.
        reticleHitAnimator = reticleT.transform.FindChild("Hit").GetComponent<Animator>();
    }

    private void Awake() {
        // The singleton is set in Awake, so other components' Start methods can already reach it.
        instance = this;
    }

    public void CheckForStartShootMode(ShootModeTrackSegment a_bridgeStart) {
        // Guards against starting twice: neither while running nor while the start coroutine is
        // still pending.
        if (!shootModeStarted && startShootMode == null) {
            if (Player.instance.root.position.z > a_bridgeStart.BackZ) {
                // eulerAngles.y lies in 0..360, so this accepts segments within 3 degrees of
                // facing straight along +Z; for example, 358 and 2 both pass.
                if (Mathf.Abs(a_bridgeStart.transform.rotation.eulerAngles.y) < 3f || a_bridgeStart.transform.rotation.eulerAngles.y > 357f) {
                    currentTrackSegment = a_bridgeStart;
                    startShootMode = StartCoroutine(StartShootMode());
                }
            }
        }
    }

    IEnumerator StartShootMode() {
        // Wait until the player has not turned for the past 1 second.
        while (Player.instance.timeSinceTurning < 1f)
            yield return new WaitForSeconds(1f);

        // Setting this first lets Update begin moving the player and reading input during the
        // camera intro.
        shootModeStarted = true;

        // The far plane is saved before being overridden; SwitchBackToNormalCameraCoroutine
        // restores it.
        initialCameraFarPlane = gameCamera.farClipPlane;
        gameCamera.farClipPlane = cameraFarPlane;
        gameCamera.fieldOfView = cameraFoV;
        CameraManager.instance.useAimPoint = true;
        CameraManager.instance.aimPoint.localPosition = introAimPointDefaultOffset;
        CameraManager.instance.SetCameraSpeed(cameraSpeed);
        CameraManager.instance.SetBridgeSceneColors(introDuration);
        ScreenCover.Instances[(int)ScreenCoverIDs.Vignette].FadeOn(introDuration, CameraManager.instance.bridgeVignetteColor);
        ScreenCover.Instances[(int)ScreenCoverIDs.TopGlow].FadeOn(introDuration, CameraManager.instance.bridgeGlowColor);
        PanelManager.Instance.EnableOnlyScreens(new List<PanelID>() { 
            PanelID.Revive, 
            PanelID.HUD
        });

        // From now on every spawned enemy passes through OnEnemySpawned. Limiting spawns to one
        // matches the single currentEnemy this class tracks.
        EnemyManager.instance.onEnemySpawned = OnEnemySpawned;
        initialEnemiesAtOnce = EnemyManager.instance.maxEnemiesAtOnce.value;
        EnemyManager.instance.maxEnemiesAtOnce.value = 1;
        initialEnemySpawnDistance = EnemyManager.instance.spawnDistanceFromPlayer;
        EnemyManager.instance.spawnDistanceFromPlayer = bridgeEnemySpawnDistance;

        for (int j = 0; j < EnemyManager.instance.enemies.Count; j++) {
            SetCarToAnimationMode(EnemyManager.instance.enemies[j]);
            EnemyManager.instance.enemies[j].ResetWheelRotation();
            for (int i = 0; i < EnemyManager.instance.enemies[j].shooters.Length; i++) {
                EnemyManager.instance.enemies[j].shooters[i].character.characterAnimator.SetTrigger("Leanout");
            }
        }

        SetCarToAnimationMode(Player.instance);
        foreach (Shooter item in Player.instance.shooters) {
            item.LeanIn();
        }

        shooter.SwitchWeapons(shooterWeaponToUse);
        shooter.EnterManualMode();

        introCameraSpline.updateMode = Spline.UpdateMode.EveryFrame;
        introCameraSpline.UpdateSpline();

        Player.instance.bodyAnimator.SetFloat("RoadRoughness", 0f);
        foreach (Shooter item in Player.instance.shooters) {
            if (item.targetDirection == BaseShooter.TargetDirection.BEHIND) {
                item.character.characterAnimator.SetTrigger("Drive");
            }
        }

        // Pins the first node of the player spline to where the player already is, so the
        // spline-driven movement in Update starts from the car's current position.
        currentTrackSegment.playerMoveSpline.splineNodesArray[0].Position = Player.instance.root.position;

        // Moves the camera chase point along the intro spline with a parameter normalized to 0..1.
        // For example, with introDuration 2 it is 0.5 after about one second.
        for (float i = 0; i < introDuration; i += Time.deltaTime) {
            CameraManager.instance.chasePoint.position = introCameraSpline.GetPositionOnSpline(i / introDuration);
            yield return null;
        }

        // Shows the third tutorial once, tracked by a PlayerPrefs key, and pauses the game by
        // setting timeScale to 0 until something else resumes it.
        if (PlayerPrefs.GetInt("Tutorial3Played", 0) <= 0) {
            PanelManager.Instance.EnableScreen(PanelID.Tutorial_3);
            Time.timeScale = 0f;
            PlayerPrefs.SetInt("Tutorial3Played", 1);
        }
    }

    public void Shoot() {
        if (timeSinceShootModeStarted < 2.5f)
            return;

        // Adds a random jitter of up to randomShotOffset to each component of the reticle's
        // viewport position before building the ray.
        Ray ray = gameCamera.ViewportPointToRay(reticleScreenPos + new Vector3(Random.Range(-randomShotOffset, randomShotOffset), Random.Range(-randomShotOffset, randomShotOffset), Random.Range(-randomShotOffset, randomShotOffset)));

        // Effects and damage apply only when the shooter reports that it actually fired.
        if (shooter.ManualShoot(ray)) {
            AudioController.Play("Wep_Shooter");

            reticleAnimator.SetTrigger("ShootSmall");

            // A separate 15-unit raycast against enemy layers decides impacts and damage,
            // independently of whatever ManualShoot did with the same ray.
            if (Physics.Raycast(ray, out hit, 15f, enemyLayers)) {
                // The impact is rotated to face back toward the character's projectile spawn point
                // and is passed the collider's transform so it can attach to it.
                ShooterManager.instance.SpawnBulletImpact(false, hit.point, Quaternion.LookRotation(shooter.character.projectileSpawnPoint.position - hit.point), hit.collider.transform);

                BaseCar carHit = hit.collider.GetComponent<BaseCar>();
                if (carHit != null) {
                    AudioController.Play("Shooter_Impact");
                    AudioController.Play("Shooter_Rico");

                    carHit.TakeDamage(gunDamage, false);
                    carHit.bodyAnimator.SetFloat("BumpStrength", 0.1f);
                    carHit.bodyAnimator.SetTrigger("Bump_Right");

                    reticleHitAnimator.SetTrigger("OnHit");
                }
            }

            CameraShake.instance.StartShake(shootCameraShakeDuration, shootCameraShakeMagnitude);
        }
    }

    /// <summary>
    /// Hands the car over to script- and animation-driven movement by turning off wheel grounding,
    /// spin and steering.
    /// </summary>
    void SetCarToAnimationMode(BaseCar a_car) {
        a_car.animationPlaying = true;
        a_car.useWheelGrounding = false;
        a_car.useWheelSpin = false;
        a_car.useWheelTurning = false;
        a_car.SetWheelSpinActive(false);
    }

    void SetCarToNormalMode(BaseCar a_car) {
        a_car.animationPlaying = false;
        a_car.useWheelGrounding = true;
        a_car.useWheelSpin = true;
        a_car.useWheelTurning = true;
    }

    void OnEnemySpawned(EnemyCar a_car) {
        if (shootModeFinished)
            return;

        // Only enemies spawning inside a shoot-mode segment get tracked and driven along its enemy
        // spline; any other enemy is merely switched to animation mode.
        TrackSegment newTrackSegment = RoadManager.instance.GetCurrentTrackSegment(a_car.root.position.z);
        if (newTrackSegment is ShootModeTrackSegment) {
            enemyCurrentTrackSegment = newTrackSegment as ShootModeTrackSegment;
            // Plane(Vector3.back, z) holds all points whose world z equals the car's z. The spline
            // parameter nearest that plane places the enemy on the spline at the same depth it
            // spawned at.
            enemyMoveSplineProgress = enemyCurrentTrackSegment.enemyMoveSpline.GetClosestPointParamToPlane(new Plane(Vector3.back, a_car.root.position.z), 2, 0f, 1f, 0.01f);
            a_car.root.position = enemyCurrentTrackSegment.enemyMoveSpline.GetPositionOnSpline(enemyMoveSplineProgress);
            SetCarToAnimationMode(a_car);

            // Replaces any previously tracked enemy, since Update drives only one.
            currentEnemy = a_car;
            a_car.killDistanceFromPlayer = bridgeEnemyKillDistance;
        }
        else {
            SetCarToAnimationMode(a_car);
        }
    }

    private void Update() {
        if (shootModeStarted && !shootModeFinished) {
            timeSinceShootModeStarted += Time.deltaTime;

            UpdateMouseInput();

            // Decays the aim velocity toward zero each frame by the aimDamping lerp factor.
            aimRotVel = Vector2.Lerp(aimRotVel, Vector2.zero, aimDamping);

            UpdateTouchInput();

            if (Input.touchCount > 0 && AimTouchNum != -1) {
                // Moves the reticle by the averaged touch delta, divided by screen DPI so the
                // motion is similar across screen densities, and limited to aimMaxDelta per frame.
                reticleScreenPos += Vector3.ClampMagnitude(GetTouchInput() * aimSensitivity / Screen.dpi, aimMaxDelta);
            }

            reticleScreenPos += RecoilVec * touchRecoilMultiplier;

            RotateCannon();

            for (int x = 0; x < Player.instance.shooters.Length; x++) {
                if (Player.instance.shooters[x].targetDirection == BaseShooter.TargetDirection.BEHIND) {
                    Player.instance.shooters[x].character.aimIK.solver.IKPositionWeight = 0;
                }
            }

            if (!Player.instance.isDead) {
                // Advances by one segment per moveSplineTimeToComplete seconds. For example, with
                // 4 seconds and a frame of 0.02 seconds, progress rises by 0.005.
                currentMoveSplineProgress += 1 / currentTrackSegment.moveSplineTimeToComplete * Time.deltaTime;
                Player.instance.root.position = currentTrackSegment.playerMoveSpline.GetPositionOnSpline(currentMoveSplineProgress);

                if (currentMoveSplineProgress + 0.02f < 1) {
                    // Faces a point 0.02 further along the spline. Near the end, that look-ahead
                    // point lies on the next segment at progress + 0.02 - 1; for example, progress
                    // 0.99 looks at 0.01 on the next spline.
                    Player.instance.root.LookAt(currentTrackSegment.playerMoveSpline.GetPositionOnSpline(currentMoveSplineProgress + 0.02f));
                }
                else {
                    ShootModeTrackSegment newSegment = RoadManager.instance.GetTrackAfterTrackSegment(currentTrackSegment);
                    if (newSegment != null) {
                        Player.instance.root.LookAt(newSegment.playerMoveSpline.GetPositionOnSpline(currentMoveSplineProgress - 0.98f));
                    }
                }

                if (currentMoveSplineProgress >= 1) {
                    // Subtracts 1 rather than resetting to 0, so the overshoot carries into the
                    // next segment. Running out of segments ends shoot mode.
                    currentMoveSplineProgress--;
                    currentTrackSegment = RoadManager.instance.GetTrackAfterTrackSegment(currentTrackSegment);
                    if (currentTrackSegment == null) {
                        StopShootMode();
                    }
                }
            }

            if (currentEnemy != null && !currentEnemy.isDead) {
                // Same movement as the player's, scaled by the enemy's speed multiplier.
                enemyMoveSplineProgress += 1 / enemyCurrentTrackSegment.moveSplineTimeToComplete * Time.deltaTime * enemyCurrentSpeedMultiplier;
                currentEnemy.root.position = enemyCurrentTrackSegment.enemyMoveSpline.GetPositionOnSpline(enemyMoveSplineProgress);

                if (enemyMoveSplineProgress + 0.02f < 1) {
                    currentEnemy.root.LookAt(enemyCurrentTrackSegment.enemyMoveSpline.GetPositionOnSpline(enemyMoveSplineProgress + 0.02f));
                }
                else {
                    ShootModeTrackSegment newSegment = RoadManager.instance.GetTrackAfterTrackSegment(enemyCurrentTrackSegment);
                    if (newSegment != null) {
                        currentEnemy.root.LookAt(newSegment.enemyMoveSpline.GetPositionOnSpline(enemyMoveSplineProgress - 0.98f));
                    }
                }

                // Speeds the enemy up while it is behind the player in z and slows it down while
                // it is ahead, so it hovers near the player within the clamp range.
                enemyCurrentSpeedMultiplier += enemySpeedMultiplierChangeSpeed * Time.deltaTime * (currentEnemy.root.position.z < Player.instance.root.position.z ? 1 : -1);
                enemyCurrentSpeedMultiplier = Mathf.Clamp(enemyCurrentSpeedMultiplier, enemyMinSpeedMultiplier, enemyMaxSpeedMultiplier);

                if (enemyMoveSplineProgress >= 1) {
                    enemyMoveSplineProgress--;
                    enemyCurrentTrackSegment = RoadManager.instance.GetTrackAfterTrackSegment(enemyCurrentTrackSegment);
                    if (enemyCurrentTrackSegment == null) {
                        // With no further segment, the enemy is no longer driven by this class.
                        currentEnemy = null;
                    }
                }
            }
        }
    }

    void StopShootMode() {
        // Setting this stops Update's shoot-mode work and makes OnEnemySpawned ignore new enemies.
        shootModeFinished = true;

        SetCarToNormalMode(Player.instance);
        RoadManager.instance.collisionDistance = 0f;
        shooter.SwitchWeapons(shooterWeaponToUse);
        foreach (Shooter item in Player.instance.shooters) {
            if (item.targetDirection == BaseShooter.TargetDirection.BEHIND) {
                item.character.characterAnimator.SetTrigger("Normal");
            }
        }

        foreach (EnemyCar item in EnemyManager.instance.enemies) {
            SetCarToNormalMode(item);
        }
        // Sets the enemy limit from the value saved in StartShootMode, minus one.
        EnemyManager.instance.maxEnemiesAtOnce.value = initialEnemiesAtOnce - 1;

        shooter.LeaveManualMode();
        EnemyManager.instance.spawnDistanceFromPlayer = initialEnemySpawnDistance;

        CameraManager.instance.SetForestSceneColors(1.5f);
        ScreenCover.Instances[(int)ScreenCoverIDs.Vignette].FadeOff(1.5f, CameraManager.instance.forestVignetteColor);
        ScreenCover.Instances[(int)ScreenCoverIDs.TopGlow].FadeOff(1.5f, CameraManager.instance.forestGlowColor);

        PanelManager.Instance.SwitchToScreen(PanelID.Revive, PanelID.HUD);
    }

    public void SwitchBackToNormalCamera() {
        StartCoroutine(SwitchBackToNormalCameraCoroutine());
    }

    IEnumerator SwitchBackToNormalCameraCoroutine() {
        for (float i = introDuration; i > 0; i -= Time.deltaTime) {
            // Runs the intro in reverse. The parameter falls from 1 to 0, so the field of view
            // returns from cameraFoV to initialFoV as the chase point travels back along the intro
            // spline.
            gameCamera.fieldOfView = Mathf.Lerp(initialFoV, cameraFoV, i / introDuration);
            CameraManager.instance.chasePoint.position = introCameraSpline.GetPositionOnSpline(i / introDuration);
            // Keeps the aim point 5 units ahead of the player along world z during the transition.
            CameraManager.instance.aimPoint.position = Player.instance.root.position + new Vector3(0, 0, 5);
            yield return null;
        }
        gameCamera.farClipPlane = initialCameraFarPlane;
        gameCamera.fieldOfView = initialFoV;

        CameraManager.instance.LerpToNoAimPoint(0);
        CameraManager.instance.ResetCameraSpeed();
        StopShootMode();
    }

    public void UpdateMouseInput() {
        mouseInputFrames.Enqueue(new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")));
        // Keeps only the most recent mouseSmoothingFrames samples.
        while (mouseInputFrames.Count > mouseSmoothingFrames) {
            mouseInputFrames.Dequeue();
        }
    }

    public Vector3 GetMouseInput() {
        Vector3 sum = Vector3.zero;

        foreach (Vector2 v in mouseInputFrames) {
            sum += (Vector3)v;
        }

        // Averages the queued samples.
        return sum / mouseInputFrames.Count;
    }

    public void UpdateTouchInput() {
        // Without a qualifying touch, clears the history so a new touch starts fresh instead of
        // jumping from an old position.
        if (GetAimTouchNum() == false) {
            lastInput = null;
            touchInputFrames.Clear();
            return;
        }

        if (lastInput != null) {
            Vector2 v = Input.touches[AimTouchNum].position - lastInput.Value;
            if (v.magnitude > touchMinDelta) {
                // Stores the delta scaled by frame time and keeps at most touchSmoothingFrames
                // entries.
                touchInputFrames.Enqueue(v * Time.deltaTime);
                while (touchInputFrames.Count > touchSmoothingFrames) {
                    touchInputFrames.Dequeue();
                }
            }
            else {
                if (touchInputFrames.Count > 0) {
                    // While the finger stays within touchMinDelta, one old sample is dropped per
                    // frame, so the smoothed movement drains to zero instead of continuing.
                    touchInputFrames.Dequeue();
                }
            }
        }

        lastInput = Input.touches[AimTouchNum].position;
    }

    public Vector3 GetTouchInput() {
        Vector3 sum = Vector3.zero;

        foreach (Vector2 v in touchInputFrames) {
            sum += (Vector3)v;
        }

        // Dividing by at least 1 makes an empty queue return zero.
        return sum / (touchInputFrames.Count > 1 ? touchInputFrames.Count : 1);
    }

    public bool GetAimTouchNum() {
        for (int i = 0; i < Input.touches.Length; i++) {
            // Accepts the first touch left of the button area. For example, with
            // buttonScreenSectionSize 0.25, touches in the left 75% of the screen count.
            if (Input.touches[i].position.x / Screen.width < 1 - buttonScreenSectionSize) {
                AimTouchNum = i;
                return true;
            }
        }

        AimTouchNum = -1;
        return false;
    }

    public float GetTouchDt() {
        // Ratio of the frame time to the touch's own delta time. A zero touch delta time gives
        // Infinity or NaN, which is replaced by 1.
        float val = Time.deltaTime / Input.touches[AimTouchNum].deltaTime;
        if (float.IsNaN(val) || float.IsInfinity(val))
            val = 1f;
        return val;
    }

    private void RotateCannon(bool clamp = true, bool justUpdateRotationValue = false) {
        // Integrates the aim velocity within the min/max rotation limits. This value only drives
        // the animation parameter below, because AimRot is recomputed from the reticle afterwards.
        AimRot = new Vector2(Mathf.Clamp(AimRot.x + aimRotVel.x * Time.deltaTime * smoothing, minRotation.x, maxRotation.x),
                             Mathf.Clamp(AimRot.y + aimRotVel.y * Time.deltaTime * smoothing, minRotation.y, maxRotation.y));

        // Maps AimRot.x from the min..max range to -1..1. For example, with limits -30 and 30, a
        // value of 15 gives 0.75, and then 0.5.
        float animFloat = (AimRot.x - minRotation.x) / (maxRotation.x - minRotation.x);
        shooter.character.characterAnimator.SetFloat("3PDirection", animFloat * 2 - 1);

        reticleScreenPos = new Vector3(Mathf.Clamp(reticleScreenPos.x, 0, 1f),
                                   Mathf.Clamp(reticleScreenPos.y, 0, 1f),
                                   0);

        bool lastTarget = Target;
        Target = ScreenSpaceCheckTarget(Vector3.zero);


        reticleT.anchorMin = reticleScreenPos;
        reticleT.anchorMax = reticleScreenPos;

        // The reticle colour changes only when the target state switches: red on gaining a target,
        // white on losing it.
        if (Target && !lastTarget) {
            foreach (Image img in reticleImages) {
                img.color = Color.red;
            }
        }
        else if (!Target && lastTarget) {
            for (int i = 0; i < reticleImages.Length; i++) {
                reticleImages[i].color = Color.white;
            }
        }

        // Maps the reticle linearly onto the rotation limits. For example, x = 0.5 with limits -30
        // and 30 gives 0.
        AimRot = new Vector3((maxRotation.x - minRotation.x) * reticleScreenPos.x + minRotation.x,
                            (maxRotation.y - minRotation.y) * reticleScreenPos.y + minRotation.y, 0);

        if (clamp) {
            // clamp selects smoothing. curAimRot moves by the cannonSensitivity fraction toward
            // AimRot each frame instead of snapping to it.
            curAimRot = Vector2.Lerp(curAimRot, AimRot, cannonSensitivity);
        }
        else {
            curAimRot = AimRot;
        }

        if (!justUpdateRotationValue) {
            // The camera pivot's yaw and z rotation are the smoothed aim divided by the damping
            // factors, plus camYRotOffset on z.
            cameraPivot.localRotation = Quaternion.Euler(new Vector3(0, curAimRot.x / cameraXDamping, curAimRot.y / cameraYDamping + camYRotOffset));
        }
    }

    /// <summary>
    /// Casts up to 15 units from the reticle, plus an optional viewport offset, against enemy
    /// layers only.
    /// </summary>
    public bool ScreenSpaceCheckTarget(Vector3 offset) {
        Ray ray = gameCamera.ViewportPointToRay(reticleScreenPos + offset);
        return Physics.Raycast(ray, 15f, enemyLayers);
    }
}

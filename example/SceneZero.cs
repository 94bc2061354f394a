// Scene 0, built in code on the stand-in engine: what Unity would load from the scene file. It holds
// the game's own classes wired as the scene wires them, in the order their scripts run; art is blank.
using System.Collections.Generic;
using DG.Tweening;
using PigeonCoopToolkit.Effects.Trails;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;
using Width = TrackSegment.WidthType;

public static class SceneZero
{
    /// <summary>
    /// Player and police cars go on separate layers. shootMode.enemyLayers is later built from
    /// EnemyLayer as a bit mask.
    /// </summary>
    const int PlayerLayer = 8, EnemyLayer = 9;
    /// <summary>
    /// A width is the distance between a segment's left spline at x 0 and its right spline at x w.
    /// Every segment runs SegmentLength, 40, along z.
    /// </summary>
    const float NormalWidth = 12f, ThinWidth = 8f, BridgeWidth = 10f, SegmentLength = 40f;

    /// <summary>
    /// The parent is set with worldPositionStays false, so the coordinates are local to the parent;
    /// with no parent they are world coordinates. The active state is set last, after placing.
    /// </summary>
    static GameObject Obj(string name, Transform parent, float x = 0, float y = 0, float z = 0, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Like Obj, but with a RectTransform for UI. The parent is required, and the object keeps its
    /// default local position.
    /// </summary>
    static GameObject Ui(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

    /// <summary>
    /// The default centre is the object's own origin.
    /// </summary>
    static BoxCollider Box(GameObject go, Vector3 size, Vector3 center = default)
    {
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.center = center;
        return box;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        var t = Add<Text>(Ui(name, parent));
        t.text = text;
        return t;
    }

    static Button Btn(string name, Transform parent, UnityAction onClick)
    {
        var b = Add<Button>(Ui(name, parent));
        b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>
    /// The named states are appended to the Animator's states list in the order given.
    /// </summary>
    static Animator Anim(GameObject go, params string[] states)
    {
        var a = Add<Animator>(go);
        a.states.AddRange(states);
        return a;
    }

    /// <summary>
    /// Each point becomes a child node named Node0, Node1 and so on, in the order passed. The nodes
    /// are children of a new object parented to the given transform.
    /// </summary>
    static Spline MakeSpline(string name, Transform parent, params Vector3[] nodes)
    {
        var go = Obj(name, parent);
        var spline = Add<Spline>(go);
        for (int i = 0; i < nodes.Length; i++)
            Add<SplineNode>(Obj("Node" + i, go.transform, nodes[i].x, nodes[i].y, nodes[i].z));
        return spline;
    }

    /// <summary>
    /// The object is registered as a prefab at once. The three settings go to its Particle
    /// component, and trail adds a SmoothTrail.
    /// </summary>
    static GameObject Effect(string name, bool attachToParent, bool useParentRotation, float duration, bool trail = false)
    {
        var go = Engine.Prefab(new GameObject(name));
        Add<ParticleSystem>(go);
        if (trail) Add<SmoothTrail>(go);
        var p = Add<Particle>(go);
        p.attachToParent = attachToParent;
        p.useParentRotation = useParentRotation;
        p.duration = duration;
        return go;
    }

    /// <summary>
    /// The values are stored in easy, medium, hard order, as the parameter names give them.
    /// </summary>
    static DifficultyVariableInt Ints(int easy, int medium, int hard) => new DifficultyVariableInt { values = new[] { easy, medium, hard } };
    static DifficultyVariableFloat Floats(float easy, float medium, float hard) => new DifficultyVariableFloat { values = new[] { easy, medium, hard } };

    class Effects
    {
        /// <summary>
        /// These effect prefabs are made once in Build and shared by every car built from them.
        /// </summary>
        public GameObject wheelSpin, splash, smoke, fire, crash, sparks, rollSparks;
    }

    /// <summary>A car with the body, wheels, wheel cells and effects every BaseCar reads.</summary>
    static T Car<T>(string name, string tag, int layer, Vector3 size, int health, Effects fx, Transform parent = null) where T : BaseCar
    {
        var go = Obj(name, parent);
        go.tag = tag;
        go.layer = layer;
        // The collider's centre is raised by half the height so its bottom sits at the car's
        // origin. For height 1.5, the centre is at y 0.75.
        Box(go, size, new Vector3(0, size.y / 2, 0));
        var car = Add<T>(go);
        car.root = go.transform;
        car.health = health;
        car.horizontalSpeed = 12f;
        car.turnRate = 60f;
        car.maxTurnAngle = 30f;
        car.bankAmount = 0.5f;
        car.collisionRecoverySpeed = 60f;
        car.maxCollisionTurnAngle = 45f;
        car.wallCollisionImpact = 1f;
        car.collisionDamageScale = 3;
        var body = Obj("Body", go.transform);
        car.rollTarget = body.transform;
        car.bodyAnimator = Anim(body, "Drive");
        car.peopleSpawnParent = Obj("People", body.transform).transform;
        car.peoplePrefabs = new GameObject[0];
        var wheels = new Transform[4];
        var cells = new Transform[4];
        // Cells 0 and 2 sit on the +x side and 1 and 3 on -x; 0 and 1 sit at -z/3, and 2 and 3 at
        // +z/3. For size (2, 1.5, 4) that gives x ±1 and z ±1.33.
        float[] xs = { size.x / 2, -size.x / 2, size.x / 2, -size.x / 2 }, zs = { -size.z / 3, -size.z / 3, size.z / 3, size.z / 3 };
        for (int i = 0; i < 4; i++)
        {
            // Each cell sits 0.4 up, the same as midWheelToGroundDistance set below, and carries
            // its own collider and PuddleSplash.
            var cell = Obj("WheelCell" + i, go.transform, xs[i], 0.4f, zs[i]);
            Box(cell, new Vector3(0.3f, 0.6f, 0.6f));
            Add<PuddleSplash>(cell);
            cells[i] = cell.transform;
            wheels[i] = Obj("Wheel" + i, cell.transform).transform;
        }
        // The pair at -z/3 is non-turning and the pair at +z/3 turns. All four wheels spin, and
        // all four cells are used for grounding.
        car.nonTurningWheels = new[] { wheels[0], wheels[1] };
        car.turningWheels = new[] { wheels[2], wheels[3] };
        car.wheelSpins = wheels;
        car.wheelGrounding = cells;
        car.wheelRotationRate = 720f;
        car.midWheelToGroundDistance = 0.4f;
        car.wheelSpinStartAngle = 20f;
        car.wheelSpinParticles = fx.wheelSpin;
        car.puddleSplashParticle = fx.splash;
        // These pair by index with the percentages below: smoke with 0.5, fire with 0.25.
        car.damageParticles = new[] { fx.smoke, fx.fire };
        car.damageParticleSpawnPercentages = new[] { 0.5f, 0.25f };
        car.completeStopDeathParticle = fx.crash;
        car.deathPreRollTurnSpeed = 1f;
        car.deathRollStartAngle = 60f;
        car.deathRollDistance = 4f;
        car.deathRollDuration = 1f;
        // This is an empty default; the police and player setups in Build replace it with their
        // own shooters.
        car.shooters = new Shooter[0];
        return car;
    }

    /// <summary>A gangster or police officer: the character and the shooter that uses it.</summary>
    static Shooter Gunman(BaseCar car, string name, BaseShooter.TargetDirection direction, bool withPlayer, float x, float z, bool ownRoot = false)
    {
        // The shooter object sits 1.2 above the car's origin at (x, z).
        var shooterGo = Obj(name, car.transform, x, 1.2f, z);
        // With ownRoot, the character is a child of the shooter at its origin. Otherwise it is the
        // shooter's sibling under the car at the same offset. Either way it ends up in the same
        // place.
        var character = Obj(name + "Character", ownRoot ? shooterGo.transform : car.transform, ownRoot ? 0 : x, ownRoot ? 0 : 1.2f, ownRoot ? 0 : z);
        var sc = Add<ShooterCharacter>(character);
        sc.targetDirection = direction;
        sc.characterAnimator = Anim(character, "Idle_Normal", "Leanout", "Shoot");
        // Triggers and target states pair by index: Leanout leads to the Leanout state, and Normal
        // back to Idle_Normal.
        sc.characterAnimator.transitionTriggers.AddRange(new[] { "Leanout", "Normal" });
        sc.characterAnimator.transitionStates.AddRange(new[] { "Leanout", "Idle_Normal" });
        Add<AimIK>(character);
        var hand = Obj("Hand", character.transform, 0, 0.3f, 0.3f);
        var gun = Obj("Gun", hand.transform);
        sc.gun = gun.transform;
        // The muzzle sits 0.5 ahead of the gun along its local z.
        sc.projectileSpawnPoint = Obj("Muzzle", gun.transform, 0, 0, 0.5f).transform;
        var shooter = Add<Shooter>(shooterGo);
        shooter.targetDirection = direction;
        // The root is the whole car unless ownRoot is set, in which case the shooter's own object
        // is the root.
        shooter.root = ownRoot ? shooterGo : car.gameObject;
        shooter.directionCheckPoint = shooterGo.transform;
        shooter.withPlayer = withPlayer;
        shooter.maxShootAngle = 60f;
        shooter.shotEndPointVariance = 0.3f;
        return shooter;
    }

    static GameObject TurnSplinePrefab(string name, bool left, float sideWidth)
    {
        var go = Engine.Prefab(new GameObject(name));
        var turn = Add<TurnSpline>(go);
        turn.turnRoadProportion = 0.6f;
        turn.splineEntryLength = 6f;
        // Both turns start at the origin. A left turn of width 8 goes through (-4, 0, 4) to (-8,
        // 0, 4), ending sideWidth to the left. A right turn goes through (w/2, 0, 0) to (w, 0, 0),
        // along x only.
        turn.moveSpline = MakeSpline("MoveSpline", go.transform, Vector3.zero,
            left ? new Vector3(-sideWidth * 0.5f, 0, sideWidth * 0.5f) : new Vector3(sideWidth * 0.5f, 0, 0),
            left ? new Vector3(-sideWidth, 0, sideWidth * 0.5f) : new Vector3(sideWidth, 0, 0));
        return go;
    }

    static TrackSegment Segment(string name, Width width, float w, bool forest = false, bool killAtEnd = false, bool bridge = false)
    {
        var go = Engine.Prefab(new GameObject(name));
        // Bridge segments get the ShootModeTrackSegment subclass so Bridge in Build can cast the
        // result. They get no obstacle car lane.
        var seg = bridge ? Add<ShootModeTrackSegment>(go) : Add<TrackSegment>(go);
        seg.width = width;
        seg.forest = forest;
        seg.killAtEnd = killAtEnd;
        seg.leftSpline = MakeSpline("LeftSpline", go.transform, Vector3.zero, new Vector3(0, 0, SegmentLength));
        seg.rightSpline = MakeSpline("RightSpline", go.transform, new Vector3(w, 0, 0), new Vector3(w, 0, SegmentLength));
        // The list starts empty; Junction adds to it.
        seg.connectionPoints = new List<TrackSegment.ConnectionPoint>();
        if (!bridge)
            seg.obstacleCarSpline = MakeSpline("ObstacleCarLane", go.transform, new Vector3(w * 0.2f, 0, 0), new Vector3(w * 0.2f, 0, SegmentLength));
        return seg;
    }

    static void Junction(TrackSegment seg, bool left, float x, float z, Width width, GameObject turnSpline)
    {
        // Each junction point is a child of the segment at (x, 0, z). Its width is the width type
        // of the road it leads onto.
        seg.connectionPoints.Add(new TrackSegment.ConnectionPoint
        {
            point = Obj(left ? "LeftJunction" : "RightJunction", seg.transform, x, 0, z).transform,
            width = width,
            transitionDuration = 1f,
            turnSpline = turnSpline,
            allowSwipeDistanceBackwards = 15f,
            allowSwipeDistanceForwards = 3f
        });
    }

    static void Trigger(TrackSegment seg, string name, string tag, float x, float z, Vector3 size)
    {
        var go = Obj(name, seg.transform, x, 0, z);
        go.tag = tag;
        // The trigger box rises from the ground, centred at half its height.
        Box(go, size, new Vector3(0, size.y / 2, 0));
    }

    public static void Build()
    {
        // ---- managers ----
        var managers = Obj("Managers", null);
        // The managers share one root object and are added before any other object in the scene.
        Add<DifficultyManager>(managers);
        Add<LocManager>(managers);
        var experience = Add<ExperienceManager>(managers);
        // Ten thresholds, starting at 0.
        experience.experienceToLevel = new[] { 0, 100, 250, 450, 700, 1000, 1400, 1900, 2500, 3200 };
        experience.levelCompleteExperienceGain = Ints(100, 150, 200);
        Add<CashManager>(managers).levelCompleteCashGain = Ints(100, 200, 300);
        var upgrades = Add<UpgradeManager>(managers);
        // Each upgrade has four costs and five amounts, one more amount than costs. There are five
        // icons per upgrade on the upgrades screen below.
        upgrades.healthCosts = new[] { 100, 200, 400, 800 };
        upgrades.extraHealthAmounts = new[] { 0, 25, 50, 75, 100 };
        upgrades.damageCosts = new[] { 100, 200, 400, 800 };
        upgrades.extraDamageAmounts = new[] { 0, 2, 4, 6, 8 };
        upgrades.speedCosts = new[] { 100, 200, 400, 800 };
        upgrades.extraSpeedAmounts = new[] { 1f, 1.2f, 1.4f, 1.6f, 1.8f };
        Add<SwipeManager>(managers).minSwipeLength = 100f;

        var fx = new Effects
        {
            wheelSpin = Effect("WheelSpin", true, true, 1f, trail: true),
            splash = Effect("PuddleSplash", true, false, 1f),
            smoke = Effect("Smoke", true, false, 1f),
            fire = Effect("Fire", true, false, 1f),
            crash = Effect("CrashExplosion", false, true, 2f),
            sparks = Effect("Sparks", false, true, 0.5f),
            rollSparks = Effect("RollSparks", true, false, 0.5f),
        };

        var projectiles = Add<ProjectileManager>(managers);
        projectiles.projectilePrefab = Effect("Bullet", false, true, 1f);
        // ~0 sets every bit, so the mask includes all layers.
        projectiles.hitLayers = ~0;

        var shooterManager = Add<ShooterManager>(managers);
        // A local function, so each of the three gun kinds gets its own muzzle flash, impact and
        // trail prefabs, named by kind.
        GunParticles Gun(string kind) => new GunParticles
        {
            muzzleFlash = Effect(kind + "MuzzleFlash", true, true, 0.1f),
            bulletImpact = Effect(kind + "BulletImpact", true, true, 0.3f),
            bulletTrail = Effect(kind + "BulletTrail", false, true, 0.2f)
        };
        shooterManager.shotgunParticles = Gun("Shotgun");
        shooterManager.machineGunParticles = Gun("MachineGun");
        shooterManager.policePistolParticles = Gun("Pistol");

        // ---- the police car and the obstacle car (prefabs) ----
        var enemyManager = Add<EnemyManager>(managers);
        enemyManager.maxEnemiesAtOnce = Ints(2, 3, 4);
        enemyManager.spawnDistanceFromPlayer = 20f;
        enemyManager.timeBetweenEnemySpawns = 4f;
        enemyManager.maxObstacleCarsAtOnce = 2;
        enemyManager.obstacleCarSpawnDistance = 70f;
        enemyManager.timeBetweenObstacleCarSpawns = 5f;
        enemyManager.sparksPrefab = fx.sparks;

        // The police car is built as a scene object by Car and then registered as a prefab. Its
        // base health of 30 is set next to a per-difficulty enemyHealth of 30, 40 and 50.
        var police = Car<EnemyCar>("PoliceCar", "Enemy", EnemyLayer, new Vector3(2f, 1.5f, 4f), 30, fx);
        Engine.Prefab(police.gameObject);
        police.initialForwardSpeed = 22f;
        police.enemyHealth = Ints(30, 40, 50);
        police.slowDistance = 10f;
        police.killDistanceFromPlayer = 40f;
        police.experienceGain = Ints(20, 25, 30);
        police.cashGain = 10;
        police.obstacleDetectDistance = 10f;
        var policeShooters = new List<Shooter>();
        // One officer on each side, at x ±0.6 and z 0.5, both with withPlayer false.
        foreach (var (side, dir, x) in new[] { ("Left", BaseShooter.TargetDirection.LEFT, -0.6f), ("Right", BaseShooter.TargetDirection.RIGHT, 0.6f) })
        {
            var s = Gunman(police, "Officer" + side, dir, false, x, 0.5f);
            s.enemyDamage = Ints(1, 2, 3);
            s.timeBetweenShots = 1f;
            s.clipSize = 6;
            s.reloadTime = 2f;
            s.shootRange = 10f;
            s.useShotgunParticles = true;
            policeShooters.Add(s);
        }
        police.shooters = policeShooters.ToArray();
        enemyManager.enemyPrefab = police;

        // Layer 0 keeps the obstacle car out of both PlayerLayer and EnemyLayer, so the enemy mask
        // built later does not include it.
        var obstacle = Car<ObstacleCar>("ObstacleCar", "ObstacleCar", 0, new Vector3(2f, 1.5f, 4f), 20, fx);
        Engine.Prefab(obstacle.gameObject);
        obstacle.backwardSpeed = 8f;
        obstacle.killDistance = 30f;
        obstacle.collisionAddition = 2f;
        obstacle.instantKillWidth = 1.2f;
        enemyManager.obstacleCarPrefab = obstacle;

        // ---- camera rig ----
        var cameraGo = Obj("MainCamera", null, 0, 5, -5);
        cameraGo.tag = "MainCamera";
        // The camera is pitched 15 degrees about x.
        cameraGo.transform.rotation = Quaternion.Euler(15, 0, 0);
        var camera = Add<Camera>(cameraGo);
        camera.farClipPlane = 300f;
        var cameraManager = Add<CameraManager>(cameraGo);
        cameraManager.cameraSpeed = 20f;
        cameraManager.cityVignetteColor = new Color(0.1f, 0.1f, 0.2f, 0.5f);
        cameraManager.cityGlowColor = new Color(1f, 0.6f, 0.2f, 0.3f);
        cameraManager.cityFogColor = new Color(0.5f, 0.5f, 0.6f);
        cameraManager.citySkyColor = new Color(0.4f, 0.6f, 0.9f);
        cameraManager.bridgeFogFar = 150f;
        cameraManager.bridgeVignetteColor = new Color(0.2f, 0f, 0f, 0.6f);
        cameraManager.bridgeGlowColor = new Color(1f, 0.3f, 0.1f, 0.4f);
        cameraManager.bridgeFogColor = new Color(0.7f, 0.4f, 0.3f);
        cameraManager.bridgeSkyColor = new Color(0.9f, 0.5f, 0.3f);
        cameraManager.forestFogFar = 80f;
        cameraManager.forestVignetteColor = new Color(0f, 0.1f, 0f, 0.5f);
        cameraManager.forestGlowColor = new Color(0.3f, 0.8f, 0.3f, 0.2f);
        cameraManager.forestFogColor = new Color(0.2f, 0.4f, 0.2f);
        cameraManager.forestSkyColor = new Color(0.3f, 0.5f, 0.4f);
        Add<CameraShake>(cameraGo);
        var cameraDeath = Add<CameraDeath>(cameraGo);
        // Disabled at build time.
        cameraDeath.enabled = false;
        cameraDeath.outroDuration = 3f;
        // The spline's points are local to the camera object, so the path moves with it.
        cameraDeath.moveSpline = MakeSpline("DeathSpline", cameraGo.transform, new Vector3(0, 5, -10), new Vector3(5, 6, -6), new Vector3(8, 8, 0));
        Add<CameraIntro>(cameraGo);
        var introRig = Obj("CameraIntroRig", null);
        var accessor = Add<CameraIntroAnimatorAccessor>(introRig);
        accessor.animator = Anim(introRig, "Idle", "Intro");
        accessor.animator.clipTrigger = "StartIntro";
        // The intro clip fires StartDriving at 1 second and EndIntro at 3. The events hold method
        // names as strings, matched by name.
        accessor.animator.clip.Add(new AnimationEvent { time = 1f, functionName = "StartDriving" });
        accessor.animator.clip.Add(new AnimationEvent { time = 3f, functionName = "EndIntro" });
        Add<CameraIntroNotifyReceiver>(introRig);
        // The intro's starting pose is 30 ahead and 8 up, pitched like the camera.
        var introStart = Obj("IntroStart", null, 0, 8, 30);
        introStart.transform.rotation = Quaternion.Euler(15, 0, 0);
        accessor.startTransform = introStart.transform;

        var sun = Obj("Sun", null, 0, 20, 0);
        sun.transform.rotation = Quaternion.Euler(50, 30, 0);
        Add<Light>(sun);

        // ---- road ----
        var roadGo = Obj("Road", null);
        var road = Add<RoadManager>(roadGo);
        road.stopTurningWidth = 2f;
        road.collisionDistance = 0.5f;
        road.spawnDistance = 90f;
        road.removeDistance = 30f;
        road.timeBeforeGameEndToSpawnOnlyStraightForests = 6f;
        // One width per width type. NORMAL segments below use 12 and THIN use 8, the first two
        // entries.
        road.widthTypeWidths = new List<float> { NormalWidth, ThinWidth, 6f };
        road.numberOfBridgeChunksToSpawn = 4;
        road.timeBeforeBridge = Floats(20f, 30f, 40f);
        road.timeInForestBeforeEnd = Floats(20f, 25f, 30f);
        // This works because the Light was added to the sun just above.
        road.directionalLight = sun.GetComponent<Light>();

        var leftThinTurn = TurnSplinePrefab("LeftTurnSplineThin", true, ThinWidth);
        var leftNormalTurn = TurnSplinePrefab("LeftTurnSplineNormal", true, NormalWidth);
        var rightNormalTurn = TurnSplinePrefab("RightTurnSplineNormal", false, NormalWidth);

        TrackSegment CityStraight(bool inScene = false)
        {
            var seg = Segment("CityStraight", Width.NORMAL, NormalWidth);
            // The parked car sits at x 10.5, which is 1.5 in from the right spline at 12, and 30
            // into the 40-long segment. That matches SideOfRoad.RIGHT.
            var parked = Obj("ParkedCar", seg.transform, NormalWidth - 1.5f, 0, 30);
            Box(parked, new Vector3(2f, 1.5f, 4f), new Vector3(0, 0.75f, 0));
            var parkedCar = Add<ParkedCar>(parked);
            parkedCar.root = parked.transform;
            parkedCar.artContainer = Obj("Art", parked.transform).transform;
            parkedCar.artPrefabs = new GameObject[0];
            parkedCar.sideOfRoad = ParkedCar.SideOfRoad.RIGHT;
            parkedCar.collisionPush = 3f;
            Add<RoadObstacle>(parked).root = parked.transform;
            // The triggers are told apart by tag: Water for the puddle and Bump for the bump.
            Trigger(seg, "Puddle", "Water", 3f, 12f, new Vector3(3f, 0.2f, 3f));
            Trigger(seg, "Bump", "Bump", 8f, 20f, new Vector3(3f, 0.2f, 1f));
            return seg;
        }

        // One CityStraight prefab serves both the random pool and the three starting copies.
        var cityStraight = CityStraight();
        var cityJunction = Segment("CityJunction", Width.NORMAL, NormalWidth);
        // The left junction sits half a unit outside the left edge at z 20 and leads onto a thin
        // road. The right one sits half a unit past the right edge (x 12.5) at z 32 and leads onto
        // normal width.
        Junction(cityJunction, true, -0.5f, 20f, Width.THIN, leftThinTurn);
        Junction(cityJunction, false, NormalWidth + 0.5f, 32f, Width.NORMAL, rightNormalTurn);
        var thin = Segment("Thin", Width.THIN, ThinWidth);
        // This segment is kept only as the road's T-intersection prefab, outside the random pool,
        // and has killAtEnd set.
        road.thinTIntersectionSegment = Segment("ThinTIntersection", Width.THIN, ThinWidth, killAtEnd: true).gameObject;
        // The TrackSegment is fetched back from the stored GameObject so junctions can be added to
        // it.
        var tJunction = road.thinTIntersectionSegment.GetComponent<TrackSegment>();
        // The left exit is at z 40 - 12 = 28 and the right exit at the very end, z 40. Both lead
        // back to normal width.
        Junction(tJunction, true, -0.5f, SegmentLength - NormalWidth, Width.NORMAL, leftNormalTurn);
        Junction(tJunction, false, ThinWidth + 0.5f, SegmentLength, Width.NORMAL, rightNormalTurn);

        ShootModeTrackSegment Bridge(string name)
        {
            var seg = (ShootModeTrackSegment)Segment(name, Width.NORMAL, BridgeWidth, bridge: true);
            // The player lane is at x 3 and the enemy lane at x 7, inside the 10-wide bridge.
            seg.playerMoveSpline = MakeSpline("PlayerMoveSpline", seg.transform, new Vector3(3, 0, 0), new Vector3(3, 0, SegmentLength));
            seg.enemyMoveSpline = MakeSpline("EnemyMoveSpline", seg.transform, new Vector3(7, 0, 0), new Vector3(7, 0, SegmentLength));
            // 40 / 15 ≈ 2.67, shared by both move splines of every bridge segment.
            seg.moveSplineTimeToComplete = SegmentLength / 15f;
            return seg;
        }

        // The start and middle segments are stored as they are; the end segment gets a collider
        // first.
        road.bridgeStartSegment = Bridge("BridgeStart").gameObject;
        road.bridgeMiddleSegment = Bridge("BridgeMiddle").gameObject;
        var bridgeEnd = Bridge("BridgeEnd");
        // The collider sits at the bridge middle, x 5, and 4 into the end segment. The box is the
        // full bridge width, so it spans x 0 to 10.
        var returnCollider = Obj("ReturnToNormalCamera", bridgeEnd.transform, BridgeWidth / 2, 0, 4);
        Box(returnCollider, new Vector3(BridgeWidth, 2f, 1f), new Vector3(0, 1f, 0));
        Add<ReturnToNormalCameraCollider>(returnCollider);
        road.bridgeEndSegment = bridgeEnd.gameObject;
        var forest = Segment("ForestStraight", Width.NORMAL, NormalWidth, forest: true);
        // This segment is held only by its own road field, not by the pool.
        road.firstForestSegment = Segment("FirstForest", Width.NORMAL, NormalWidth, forest: true).gameObject;

        var pool = new List<GameObject>();
        // The array holds 19 entries, each prefab repeated: 5 city straights, 4 junctions, 5 thin
        // and 5 forest. An index picked evenly lands on each kind in proportion to its count.
        for (int i = 0; i < 5; i++) pool.Add(cityStraight.gameObject);
        for (int i = 0; i < 4; i++) pool.Add(cityJunction.gameObject);
        for (int i = 0; i < 5; i++) pool.Add(thin.gameObject);
        for (int i = 0; i < 5; i++) pool.Add(forest.gameObject);
        road.trackSegments = pool.ToArray();

        road.existingTrackSegments = new List<TrackSegment>();
        for (int i = 0; i < 3; i++)
        {
            // Instantiating the component copies its whole object. The three copies are laid end
            // to end: x -6 centres the 12-wide road on x 0, and z -20, 20 and 60, each 40 long,
            // cover z -20 to 100. The player at z 5 starts inside the first.
            var seg = Object.Instantiate(cityStraight);
            seg.name = "CityStraight" + i;
            seg.transform.position = new Vector3(-NormalWidth / 2, 0, -20 + i * SegmentLength);
            road.existingTrackSegments.Add(seg);
        }

        // ---- UI ----
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        // Four covers start clear, each given its ScreenCoverIDs value.
        foreach (var (name, id) in new[] { ("CoverMain", ScreenCoverIDs.Main), ("CoverScene", ScreenCoverIDs.Scene), ("CoverGlow", ScreenCoverIDs.TopGlow), ("CoverVignette", ScreenCoverIDs.Vignette) })
        {
            var cover = Ui(name, canvas.transform);
            Add<Image>(cover).color = Color.clear;
            Add<ScreenCover>(cover).id = id;
        }
        var bars = Add<CinematicBars>(Ui("CinematicBars", canvas.transform));
        // The bars' own object starts inactive under the CinematicBars component's object.
        bars.bars = Ui("Bars", bars.transform, active: false);
        var sounds = Add<PlayClip>(Ui("UISounds", canvas.transform));
        Add<Framerate>(Ui("FPS", canvas.transform));

        var tapZones = Add<TapMoveZoneManager>(Ui("TapZones", canvas.transform));
        tapZones.leftTapZone = Add<TapMoveZone>(Ui("LeftTapZone", tapZones.transform));
        tapZones.rightTapZone = Add<TapMoveZone>(Ui("RightTapZone", tapZones.transform));

        var swipe = Add<SwipeIndicator>(Ui("SwipeIndicator", canvas.transform));
        swipe.leftArrow = Add<Image>(Ui("LeftArrow", swipe.transform, active: false));
        swipe.rightArrow = Add<Image>(Ui("RightArrow", swipe.transform, active: false));
        swipe.turnAheadLeft = Ui("TurnAheadLeft", swipe.transform, active: false);
        swipe.turnAheadRight = Ui("TurnAheadRight", swipe.transform, active: false);
        Label("LeftArrowLabel", swipe.leftArrow.transform, "<");
        Label("RightArrowLabel", swipe.rightArrow.transform, ">");
        Label("TurnAheadLeftLabel", swipe.turnAheadLeft.transform, "TURN AHEAD <");
        Label("TurnAheadRightLabel", swipe.turnAheadRight.transform, "TURN AHEAD >");

        // One UI object per PanelID from 0 up to Tutorial_3, indexed by the enum value and named
        // after it.
        var panels = new GameObject[(int)PanelID.Tutorial_3 + 1];
        for (int i = 0; i < panels.Length; i++) panels[i] = Ui(((PanelID)i).ToString(), canvas.transform);
        Transform Panel(PanelID id) => panels[(int)id].transform;
        // PanelManager.Instance is read only when a button runs this, after Build has finished and
        // added the PanelManager at the end.
        void Switch(PanelID from, PanelID to) => PanelManager.Instance.SwitchToScreen(from, to);

        // HUD
        Add<CashText>(Label("Cash", Panel(PanelID.HUD)).gameObject);
        Add<LevelText>(Label("Level", Panel(PanelID.HUD)).gameObject);
        var healthBarGo = Ui("HealthBar", Panel(PanelID.HUD));
        var healthBar = Add<Slider>(healthBarGo);
        Anim(healthBarGo, "Idle");
        Add<DistanceUI>(Label("Distance", Panel(PanelID.HUD), "0").gameObject);
        var pauseButton = Add<PauseButton>(Ui("PauseControl", Panel(PanelID.HUD)));
        Btn("Pause", Panel(PanelID.HUD), pauseButton.Pause);

        // Splash
        var tapToPlay = Add<TapToPlay>(Ui("TapToPlayPrompt", Panel(PanelID.Splash)));
        tapToPlay.tapToPlayFlash = Add<Image>(Ui("TapToPlayFlash", tapToPlay.transform));
        tapToPlay.fadeDuration = 0.8f;
        tapToPlay.fadeMinAlpha = 0.2f;
        tapToPlay.fadeEase = Ease.InOutSine;
        Btn("TapToPlay", Panel(PanelID.Splash), () => { sounds.Play2DAudio("UI_Click"); Switch(PanelID.Splash, PanelID.Difficulty); });
        Btn("UpgradesMenu", Panel(PanelID.Splash), () => Switch(PanelID.Splash, PanelID.Upgrades));
        Btn("SettingsMenu", Panel(PanelID.Splash), () => Switch(PanelID.Splash, PanelID.Settings));
        var logo = Add<LocalisedImageSwitch>(Ui("Logo", Panel(PanelID.Splash)));
        logo.Category = LocManager.Categories.Images;
        logo.imageToSwitch = Add<Image>(logo.gameObject);
        Add<DisableIfNonUS>(Label("ReleaseText", Panel(PanelID.Splash), "COMING SOON").gameObject);

        // Difficulty
        // Side by side on the screen; each lock lies over its button, drawn later, and takes its taps.
        var selector = Add<DifficultySelector>(Ui("DifficultySelector", Panel(PanelID.Difficulty)));
        GameObject Place(Component c, int d)
        {
            var rect = (RectTransform)c.transform;
            // Each column is 0.2 wide with 0.1 gaps: d 0 spans 0.1–0.3, d 1 spans 0.4–0.6 and d 2
            // spans 0.7–0.9, all between 0.4 and 0.6 in height.
            rect.anchorMin = new Vector2(0.1f + 0.3f * d, 0.4f);
            rect.anchorMax = new Vector2(0.3f + 0.3f * d, 0.6f);
            return c.gameObject;
        }
        for (int d = 0; d < 3; d++)
        {
            // This copies the loop variable. The for loop shares one d across iterations, so
            // without the copy every button would pass 3, its final value.
            int difficulty = d;
            // Each button plays the start sound, then starts the game with its own index: 0 for
            // Easy, 1 for Medium, 2 for Hard.
            Place(Btn(new[] { "Easy", "Medium", "Hard" }[d], selector.transform, () => { sounds.Play3DAudio("UI_Start"); TapToPlay.instance.StartGame(difficulty); }), d);
        }
        // Locks are placed over Medium (1) and Hard (2); Easy has none.
        selector.mediumLock = Place(Label("MediumLock", selector.transform, "LOCKED"), 1);
        selector.hardLock = Place(Label("HardLock", selector.transform, "LOCKED"), 2);

        // Upgrades
        var upgradesScreen = Add<UpgradesScreen>(Ui("UpgradesScreen", Panel(PanelID.Upgrades)));
        GameObject[] Icons(string kind)
        {
            // Five icons per upgrade, one for each of the five amounts set on UpgradeManager.
            var icons = new GameObject[5];
            for (int i = 0; i < 5; i++) icons[i] = Ui(kind + "Icon" + i, upgradesScreen.transform);
            return icons;
        }
        upgradesScreen.healthUpgradeIcons = Icons("Health");
        upgradesScreen.damageUpgradeIcons = Icons("Damage");
        upgradesScreen.speedUpgradeIcons = Icons("Speed");
        upgradesScreen.healthCost = Label("HealthCost", upgradesScreen.transform);
        upgradesScreen.damageCost = Label("DamageCost", upgradesScreen.transform);
        upgradesScreen.speedCost = Label("SpeedCost", upgradesScreen.transform);
        upgradesScreen.healthUpgradeButton = Btn("BuyHealth", upgradesScreen.transform, upgradesScreen.UpgradeHealth).gameObject;
        upgradesScreen.damageUpgradeButton = Btn("BuyDamage", upgradesScreen.transform, upgradesScreen.UpgradeDamage).gameObject;
        upgradesScreen.speedUpgradeButton = Btn("BuySpeed", upgradesScreen.transform, upgradesScreen.UpgradeSpeed).gameObject;
        upgradesScreen.healthFullyUpgraded = Ui("HealthFull", upgradesScreen.transform, active: false);
        upgradesScreen.damageFullyUpgraded = Ui("DamageFull", upgradesScreen.transform, active: false);
        upgradesScreen.speedFullyUpgraded = Ui("SpeedFull", upgradesScreen.transform, active: false);
        Btn("UpgradesBack", Panel(PanelID.Upgrades), () => Switch(PanelID.Upgrades, PanelID.Splash));

        // Settings
        var music = Add<MusicMuteFunctionality>(Ui("MusicSettings", Panel(PanelID.Settings)));
        // The mixer and the fader use the same name.
        music.masterMixer = new AudioMixer("MusicVolume");
        music.faderName = "MusicVolume";
        music.slider = Add<Slider>(Ui("MusicSlider", music.transform));
        // The music slider spans -80 to 0.
        music.slider.minValue = -80f;
        music.slider.maxValue = 0f;
        // Framerate.Instance is looked up only when the toggle is tapped.
        Btn("FpsToggle", Panel(PanelID.Settings), () => Framerate.Instance.Toggle());
        var moreGames = Add<URLOpener>(Ui("MoreGamesLink", Panel(PanelID.Settings)));
        moreGames.urlToOpen = "https://example.com/more-games";
        Btn("MoreGames", Panel(PanelID.Settings), moreGames.UrlToOpen);
        var trailer = Add<LocalisedURLOpener>(Ui("TrailerLink", Panel(PanelID.Settings)));
        trailer.Category = LocManager.Categories.URLs;
        trailer.defaultUrlToOpen = "https://example.com/trailer";
        Btn("Trailer", Panel(PanelID.Settings), trailer.OpenURL);
        Btn("SettingsBack", Panel(PanelID.Settings), () => Switch(PanelID.Settings, PanelID.Splash));

        // Pause
        var pause = Add<PauseScript>(Ui("PauseScript", Panel(PanelID.Pause)));
        Btn("Resume", Panel(PanelID.Pause), pause.Resume);
        Btn("Menu", Panel(PanelID.Pause), pause.ToMenu);
        Btn("Reset", Panel(PanelID.Pause), pause.Reset);
        var reload = Add<ResetButton>(Ui("ReloadControl", Panel(PanelID.Pause)));
        Btn("Reload", Panel(PanelID.Pause), reload.Reset);

        // Tutorials
        foreach (var id in new[] { PanelID.Tutorial_1, PanelID.Tutorial_2, PanelID.Tutorial_3 })
        {
            // Each screen is named after its panel, for example Tutorial_1Screen, and tutorialID
            // ties it to that panel.
            var tutorial = Add<TutorialScreen>(Ui(id + "Screen", Panel(id)));
            tutorial.tutorialID = id;
            Btn(id + "Close", Panel(id), tutorial.Deactivate);
        }

        // End of round
        var eor = Add<EndOfRound>(Ui("EndOfRound", Panel(PanelID.EOR)));
        eor.completeHeirarchy = Ui("Complete", eor.transform);
        eor.failedHeirarchy = Ui("Failed", eor.transform);
        // The failed distance label is a child of the failed hierarchy, so it is active only while
        // that hierarchy is.
        eor.failedDistance = Label("FailedDistance", eor.failedHeirarchy.transform);
        eor.experienceFillBar = Add<Image>(Ui("XPBar", eor.transform));
        eor.levelText = Label("EORLevel", eor.transform);
        eor.carsDestroyedText = Label("CarsDestroyed", eor.transform);
        eor.carsTotalText = Label("CarsTotal", eor.transform);
        eor.cashGainText = Label("CashGain", eor.transform);
        eor.bonusCashGainText = Label("BonusCash", eor.transform);
        eor.experienceFillDuration = 1.5f;
        Btn("Continue", Panel(PanelID.EOR), eor.ContinueToMenu);
        Btn("Restart", Panel(PanelID.EOR), eor.RestartGame);
        Btn("Upgrades", Panel(PanelID.EOR), eor.GoToUpgrades);

        // Shoot mode (the Revive panel)
        var shootButton = Add<ShootButton>(Ui("ShootButton", Panel(PanelID.Revive)));
        shootButton.spreadSpeed = 2f;
        var reticle = Ui("Reticle", Panel(PanelID.Revive));
        Add<Image>(reticle);
        Anim(reticle, "Idle");
        var hit = Ui("Hit", reticle.transform);
        Add<Image>(hit);
        Anim(hit, "Idle");

        // ---- shoot mode, the player's car, the bank ----
        var shootMode = Add<ShootModeManager>(Obj("ShootMode", null));
        // The reticle's RectTransform is handed to shoot mode.
        shootMode.reticleT = (RectTransform)reticle.transform;

        // The player is slightly longer than the other cars (4.4 against 4) and sits on
        // PlayerLayer. Its health bar is the HUD slider built earlier.
        var player = Car<Player>("PlayerCar", "Player", PlayerLayer, new Vector3(2f, 1.5f, 4.4f), 100, fx);
        // The player starts at z 5, inside the first starting segment.
        player.transform.position = new Vector3(0, 0, 5);
        player.ForwardSpeed = 15f;
        player.healthBar = healthBar;
        player.collideSparkParticles = fx.sparks;
        player.rollSparkParticles = fx.rollSparks;
        player.OnCollideShakeDuration = 0.3f;
        player.OnCollideShakeMagnitude = 0.05f;
        player.TrackEdgeShakeDuration = 0.2f;
        player.TrackEdgeShakeMagnitude = 0.05f;
        player.onDeathShakeDuration = 0.5f;
        player.onDeathShakeMagnitude = 0.3f;
        player.rumbleTrackEdgeDistance = 1.5f;
        player.rollProtectAngle = 45f;
        player.postDeathRestartDelay = 1f;
        player.experienceDistanceMultiplier = Floats(0.01f, 0.015f, 0.02f);
        player.cashDistanceMultiplier = 0.01f;
        player.turnAimPoint = Obj("TurnAimPoint", player.transform, 0, 1, 10).transform;
        var gangsters = new List<Shooter>();
        // Three gangsters: left and right at x ±0.6 on the car's centre line, and one behind at z
        // -1.5.
        foreach (var (side, dir, x, z) in new[] { ("Left", BaseShooter.TargetDirection.LEFT, -0.6f, 0f), ("Right", BaseShooter.TargetDirection.RIGHT, 0.6f, 0f), ("Back", BaseShooter.TargetDirection.BEHIND, 0f, -1.5f) })
        {
            var s = Gunman(player, "Gangster" + side, dir, true, x, z);
            s.damage = 10;
            s.timeBetweenShots = 0.6f;
            s.clipSize = 6;
            s.reloadTime = 1.5f;
            s.shootRange = 14f;
            gangsters.Add(s);
        }
        player.shooters = gangsters.ToArray();
        // With ownRoot, this weapon's character hangs under its own object, and its root is that
        // object rather than the car. It is not placed in player.shooters.
        var weapon = Gunman(player, "ShootModeWeapon", BaseShooter.TargetDirection.RIGHT, true, 0.6f, 0.5f, ownRoot: true);
        weapon.autoShoot = false;
        weapon.timeBetweenShots = 0.1f;
        weapon.clipSize = 30;
        weapon.reloadTime = 1f;
        weapon.shootRange = 15f;
        // The chase point is 5 up and 10 behind the player. The aim point is relative to it, so
        // (0, -4, 12) lands at (0, 1, 2) from the player.
        var chase = Obj("ChasePoint", player.transform, 0, 5, -10);
        cameraManager.chasePoint = chase.transform;
        cameraManager.aimPoint = Obj("AimPoint", chase.transform, 0, -4, 12).transform;
        // The turn points are 6 to each side, 5 up and 6 behind the player.
        cameraManager.leftTurnPoint = Obj("LeftTurnPoint", player.transform, -6, 5, -6).transform;
        cameraManager.rightTurnPoint = Obj("RightTurnPoint", player.transform, 6, 5, -6).transform;

        shootMode.introDuration = 2f;
        shootMode.introCameraSpline = MakeSpline("ShootIntroSpline", player.transform, new Vector3(0, 5, -10), new Vector3(-2, 4, -7), new Vector3(-1, 3, -5));
        shootMode.introAimPointDefaultOffset = new Vector3(5, -2.5f, 6);
        shootMode.cameraSpeed = 10f;
        shootMode.cameraFoV = 50f;
        // gangsters[1] is the right-side gangster, the same side as the shoot mode weapon.
        shootMode.shooter = gangsters[1];
        shootMode.shooterWeaponToUse = weapon;
        shootMode.gunDamage = 5;
        shootMode.enemyGunDamage = 1;
        shootMode.cameraFarPlane = 200f;
        shootMode.randomShotOffset = 0.005f;
        shootMode.shootCameraShakeDuration = 0.1f;
        shootMode.shootCameraShakeMagnitude = 0.02f;
        shootMode.enemyMinSpeedMultiplier = 0.8f;
        shootMode.enemyMaxSpeedMultiplier = 1.2f;
        shootMode.enemySpeedMultiplierChangeSpeed = 0.2f;
        shootMode.bridgeEnemySpawnDistance = 10f;
        shootMode.bridgeEnemyKillDistance = 60f;
        shootMode.touchMinDelta = 1f;
        shootMode.buttonScreenSectionSize = 0.3f;
        shootMode.aimDamping = 0.2f;
        shootMode.aimSensitivity = 40f;
        shootMode.cannonSensitivity = 0.3f;
        shootMode.aimMaxDelta = 0.05f;
        shootMode.cameraPivot = Obj("AimPivot", player.transform, 0, 1.5f, 0).transform;
        // Aim rotation is limited to ±60 on x and ±20 on y.
        shootMode.minRotation = new Vector2(-60, -20);
        shootMode.maxRotation = new Vector2(60, 20);
        // 1 << 9 = 512, a mask with only the enemy layer set.
        shootMode.enemyLayers = 1 << EnemyLayer;
        shootMode.cameraXDamping = 4f;
        shootMode.cameraYDamping = 4f;

        // The sun tracks the player's position.
        Add<UseObjectPosition>(sun).objectToTrack = player.transform;

        var bank = Add<BankSwitchModel>(Obj("Bank", null, 8, 0, 0));
        // One model per difficulty, in easy, medium, hard order, all inactive at the start.
        bank.bankModels = new[] { Obj("BankEasy", bank.transform, active: false), Obj("BankMedium", bank.transform, active: false), Obj("BankHard", bank.transform, active: false) };

        // ---- last: the panels' manager, then the first panel switch ----
        Add<PanelManager>(Obj("PanelManager", null)).panels = panels;
        Add<InitialPanelSwitch>(Obj("InitialPanelSwitch", null));
    }
}

/*
 * Runs an oncoming obstacle car that moves toward decreasing z. Each frame Update sets its
 * steering from the road's desired x, and a slower coroutine removes it once it is far enough
 * behind the player. Trigger contact with the player or an enemy either kills both cars in a
 * head-on hit or pushes both sideways and spawns sparks. Slow zones bleed off its speed, and
 * EnemyManager removes the car when its death sequence ends.
 */
using UnityEngine;
using System.Collections;

public class ObstacleCar : BaseCar
{
    public float backwardSpeed;
    public float killDistance;
    public float collisionAddition;
    public float instantKillWidth;
    public float slowZoneSlowPerSecond = 3;
	Player player;
	EnemyManager enemyManager;
	float timeSinceSpawn;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

		player = Player.instance;

        // Set together with the negative forwardSpeed below.
        desiredTurnAngle = 180;

        enemyManager = EnemyManager.instance;

        collisionTurnAngle = 0;

        StartCoroutine(ObstacleCarInfrequentUpdate());

        forwardSpeed = -backwardSpeed;
		timeSinceSpawn = 0;

        // Assigned after the coroutine has started; the loop rereads the field on each comparison,
        // so the new value takes effect within the first wait.
        INFREQUENT_UPDATE_FRAMES_SKIPPED = 20;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (initialised)
        {
            desiredTurnAngle = 180;
            collisionTurnAngle = 0;
            forwardSpeed = -backwardSpeed;
            timeSinceSpawn = 0;
            StartCoroutine(ObstacleCarInfrequentUpdate());
        }
    }

    protected override void Update()
    {
		timeSinceSpawn += Time.deltaTime;

        bool worldBoundsOverlapping;
        float roadDesiredXPos = RoadManager.instance.GetObstacleCarDesiredX(root.position.z, out worldBoundsOverlapping);

        // With road overlap, the input is the signed x distance from the road's desired x, not
        // clamped to ±1; e.g. x 3 and desired 1 give 2. Otherwise the side of 180 that the turn
        // angle lies on picks full left or right.
        if (worldBoundsOverlapping)
            moveAxis = root.position.x - roadDesiredXPos;
        else if (desiredTurnAngle > 180)
            moveAxis = -1;
        else
            moveAxis = 1;

        base.Update();
    }

    IEnumerator ObstacleCarInfrequentUpdate()
    {
        while (true)
        {
            for (int i = 0; i <= INFREQUENT_UPDATE_FRAMES_SKIPPED; i++)
                yield return null;            

            float playerDistance = player.root.position.z - root.position.z;

            // Removed once more than killDistance behind the player, unless the player is dead.
            if (playerDistance > killDistance && !player.isDead)
                enemyManager.RemoveObstacleCar(this);
        }
    }

    protected override void OnTriggerEnter(Collider a_other)
    {
        if (a_other.CompareTag("Player") || a_other.CompareTag("Enemy"))
        {
            BaseCar hitCar = a_other.GetComponent<BaseCar>();

            // Head-on check: this car is ahead of the other by nearly its whole collider length (a
            // 4-unit collider needs more than 3.7). If they are also within instantKillWidth
            // sideways, both cars die and no push is applied.
            if ((root.position.z - hitCar.root.position.z) > carCollider.bounds.size.z - 0.3f)
            {
                if (Mathf.Abs(root.position.x - hitCar.root.position.x) < instantKillWidth)
                {
                    OnDeath(true);
                    hitCar.OnDeath(true);
                    return;
                }
            }

            bool pushedRight = (root.position.x - hitCar.root.position.x) > 0.0f;
            bool thisCarRight = root.forward.x > 0.0f;
            bool hitCarRight = hitCar.root.forward.x > 0.0f;
            // Each car's push is collisionAddition plus the sideways part of its horizontal speed,
            // added or subtracted depending on whether its facing matches the push side.
            bool rightest = thisCarRight == pushedRight;
            bool notRightest = hitCarRight != pushedRight;

            float thisCarAddition = collisionAddition + Mathf.Abs(horizontalSpeed * Vector3.Dot(root.forward * -1, Vector3.right)) * (rightest ? 1 : -1);
            float otherCarAddition = collisionAddition + Mathf.Abs(hitCar.horizontalSpeed * Vector3.Dot(hitCar.root.forward, Vector3.right)) * (notRightest ? 1 : -1);

            // Each call gets its own push as a_speed and the other car's push as a_otherSpeed.
            CarCollision(!pushedRight, thisCarAddition, otherCarAddition, false);
            hitCar.CarCollision(!pushedRight, otherCarAddition, thisCarAddition, false);

            // Sparks go where a ray meets a plane: the ray starts at mid-height of this collider's
            // max corner and runs along -forward, and the plane passes through the other
            // collider's min corner, facing along the hit car's -right.
            Plane collisionPlane = new Plane(-hitCar.root.right, a_other.bounds.min);

            Ray sparkSpawnRay = new Ray(carCollider.bounds.max - new Vector3(0, carCollider.bounds.extents.y, 0), -root.forward);

            float distance;
            collisionPlane.Raycast(sparkSpawnRay, out distance);

            Vector3 sparkSpawnPoint = sparkSpawnRay.GetPoint(distance);
            Quaternion sparkSpawnRotation = Quaternion.LookRotation(root.right);

            SpawnSparks(sparkSpawnPoint, sparkSpawnRotation);
        }
    }

    protected override void OnTriggerStay(Collider a_other)
    {
        base.OnTriggerStay(a_other);

        if(a_other.CompareTag("ObstacleCarSlowZone"))
        {
            // A car that spawns already inside a slow zone is removed.
            if (timeSinceSpawn < 0.1f)
            {
                enemyManager.RemoveObstacleCar(this);
            }

            // The speed is negative and rises toward zero at slowZoneSlowPerSecond per second, but
            // only while it stays below zero; e.g. -10 at rate 3 with 0.02 s frames becomes -9.94.
            if (forwardSpeed + Time.deltaTime * slowZoneSlowPerSecond < 0)
                forwardSpeed += Time.deltaTime * slowZoneSlowPerSecond;
        }
    }

    protected override void OnDeathFinished()
    {
        base.OnDeathFinished();
        enemyManager.RemoveObstacleCar(this);
    }

    public override void SpawnSparks(Vector3 a_spawnPos, Quaternion a_spawnRot)
    {
        enemyManager.SpawnSparks(a_spawnPos, a_spawnRot, root);
    }
}

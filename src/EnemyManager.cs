/*
 * Each frame, Update counts down two timers, one for police cars and one for traffic. It does so
 * only while the player drives and lives and the road is not turning; otherwise both timers stand
 * still. A spawn takes a random lateral position from GetSpawnPosition and reuses a pooled car or
 * instantiates a new one. It then adds the car to the live list that the Remove methods shrink.
 * Sparks effects come from their own RecycleStack and go back to it by themselves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the police cars behind the player and the oncoming obstacle cars ahead, on the road
/// between RoadManager's track points, once the player drives and is alive. Cars are pooled:
/// removed ones are deactivated and reused, and a removed police car that is dead counts as killed.
/// </summary>
public class EnemyManager : MonoBehaviour
{
    public static EnemyManager instance;

    public EnemyCar enemyPrefab;
    public ObstacleCar obstacleCarPrefab;
    public GameObject sparksPrefab;

    /// <summary>
    /// Read through value, so the cap follows the current difficulty.
    /// </summary>
    public DifficultyVariableInt maxEnemiesAtOnce;
    public float spawnDistanceFromPlayer = 20f;
    public float timeBetweenEnemySpawns = 3f;

    public int maxObstacleCarsAtOnce = 2;
    public float obstacleCarSpawnDistance = 60f;
    public float timeBetweenObstacleCarSpawns = 4f;

    // Spawned cars keep this far from the road's edges.
    public float spawnEdgeMargin = 1.5f;

    [HideInInspector]
    public List<EnemyCar> enemies = new List<EnemyCar>();
    [HideInInspector]
    public List<ObstacleCar> obstacleCars = new List<ObstacleCar>();
    [HideInInspector]
    public int enemiesSpawned;
    [HideInInspector]
    public int enemiesKilled;

    // Called with each new police car, one frame after it spawned (once it has started).
    public System.Action<EnemyCar> onEnemySpawned;

    Stack<EnemyCar> enemyPool = new Stack<EnemyCar>();
    Stack<ObstacleCar> obstacleCarPool = new Stack<ObstacleCar>();
    RecycleStack sparksPool = new RecycleStack();

    /// <summary>
    /// Both timers start at zero, so the first car of each kind spawns on the first frame that
    /// Update gets past its gate.
    /// </summary>
    float enemySpawnTimer;
    float obstacleCarSpawnTimer;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        Player player = Player.instance;
        if (!player.gameStarted || player.isDead || RoadManager.instance.isTurning)
        {
            return;
        }

        enemySpawnTimer -= Time.deltaTime;
        // At the cap the timer keeps falling below zero, so the next police car spawns on the
        // first frame a slot frees up.
        if (enemySpawnTimer <= 0f && enemies.Count < maxEnemiesAtOnce.value)
        {
            enemySpawnTimer = timeBetweenEnemySpawns;
            SpawnEnemy(player.root.position.z - spawnDistanceFromPlayer);
        }

        // This timer also runs down during shoot mode, so traffic can spawn as soon as shoot mode
        // finishes.
        obstacleCarSpawnTimer -= Time.deltaTime;
        // No traffic while shoot mode runs: the cars still on the road are taken off.
        if (ShootModeManager.instance.shootModeStarted && !ShootModeManager.instance.shootModeFinished)
        {
            RemoveAllObstacleCars();
        }
        else if (obstacleCarSpawnTimer <= 0f && obstacleCars.Count < maxObstacleCarsAtOnce)
        {
            // The timer is reset before the segment check, so a skipped spawn waits a full
            // interval.
            obstacleCarSpawnTimer = timeBetweenObstacleCarSpawns;
            float spawnZ = player.root.position.z + obstacleCarSpawnDistance;
            TrackSegment segment = RoadManager.instance.GetCurrentTrackSegment(spawnZ);
            // No traffic comes over the bridge.
            if (segment != null && !(segment is ShootModeTrackSegment))
            {
                SpawnObstacleCar(spawnZ);
            }
        }
    }

    Vector3 GetSpawnPosition(float a_z)
    {
        // Example: edges at -5 and 5 with a margin of 1.5 give an x between -3.5 and 3.5; y is
        // always 0.
        float left = RoadManager.instance.GetLeftTrackPoint(a_z) + spawnEdgeMargin;
        float right = RoadManager.instance.GetRightTrackPoint(a_z) - spawnEdgeMargin;
        return new Vector3(Random.Range(left, right), 0f, a_z);
    }

    void SpawnEnemy(float a_z)
    {
        Vector3 position = GetSpawnPosition(a_z);
        EnemyCar enemy;
        if (enemyPool.Count > 0)
        {
            enemy = enemyPool.Pop();
            // A pooled car is placed and turned before it is activated, so it does not show at its
            // old spot.
            enemy.root.position = position;
            enemy.root.rotation = Quaternion.identity;
            enemy.gameObject.SetActive(true);
        }
        else
        {
            enemy = Instantiate(enemyPrefab, position, Quaternion.identity);
        }

        enemies.Add(enemy);
        enemiesSpawned++;
        StartCoroutine(AnnounceEnemy(enemy));
    }

    IEnumerator AnnounceEnemy(EnemyCar a_enemy)
    {
        // Waits one frame so the car has started; a car removed in the meantime is no longer in
        // enemies and is not announced.
        yield return null;

        if (onEnemySpawned != null && enemies.Contains(a_enemy))
        {
            onEnemySpawned(a_enemy);
        }
    }

    void SpawnObstacleCar(float a_z)
    {
        Vector3 position = GetSpawnPosition(a_z);
        // Turned 180 degrees about y, so traffic faces down the track toward the player.
        Quaternion rotation = Quaternion.Euler(0f, 180f, 0f);
        ObstacleCar obstacleCar;
        if (obstacleCarPool.Count > 0)
        {
            obstacleCar = obstacleCarPool.Pop();
            obstacleCar.root.position = position;
            obstacleCar.root.rotation = rotation;
            obstacleCar.gameObject.SetActive(true);
        }
        else
        {
            obstacleCar = Instantiate(obstacleCarPrefab, position, rotation);
        }

        obstacleCars.Add(obstacleCar);
    }

    public void RemoveEnemy(EnemyCar a_enemy)
    {
        // Remove fails for a car that is not live, so a second removal neither pushes it into the
        // pool twice nor counts a second kill.
        if (!enemies.Remove(a_enemy))
        {
            return;
        }

        if (a_enemy.isDead)
        {
            enemiesKilled++;
        }

        a_enemy.gameObject.SetActive(false);
        enemyPool.Push(a_enemy);
    }

    public void RemoveObstacleCar(ObstacleCar a_obstacleCar)
    {
        if (!obstacleCars.Remove(a_obstacleCar))
        {
            return;
        }

        a_obstacleCar.gameObject.SetActive(false);
        obstacleCarPool.Push(a_obstacleCar);
    }

    public void RemoveAllEnemies()
    {
        // Walks backwards because each RemoveEnemy call takes the car out of this list.
        for (int i = enemies.Count - 1; i >= 0; i--)
        {
            RemoveEnemy(enemies[i]);
        }
    }

    public void RemoveAllObstacleCars()
    {
        // Backwards for the same reason.
        for (int i = obstacleCars.Count - 1; i >= 0; i--)
        {
            RemoveObstacleCar(obstacleCars[i]);
        }
    }

    public void SpawnSparks(Vector3 a_position, Quaternion a_rotation, Transform a_parent)
    {
        GameObject sparks = sparksPool.RetrieveOrCreate(sparksPrefab, true);
        Particle particle = sparks.GetComponent<Particle>();
        sparks.transform.position = a_position;
        sparks.transform.rotation = particle.useParentRotation ? a_rotation : Quaternion.identity;
        if (particle.attachToParent)
        {
            sparks.transform.SetParent(a_parent);
        }
        // Setting the pool after activation still works, because Particle reads it only after
        // waiting its duration; Return then unparents the effect.
        particle.pool = sparksPool;
    }
}

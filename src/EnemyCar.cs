/*
 * Drives an AI car that comes up on the player from behind. Start and OnEnable set its lane target
 * and speed. A coroutine then runs every eighth frame: it steers toward the target, moves away
 * from lanes that other enemies hold, eases its speed toward the player's as it closes in, and
 * asks EnemyManager to remove it once it falls too far behind. The lane target is an offset from
 * the road's left track point, and both the coroutine and CarCollision shift it through
 * MoveDesiredXPos. Death grants experience and cash once, and the car is removed when the death
 * sequence finishes.
 */
using UnityEngine;
using System.Collections;

public class EnemyCar : BaseCar
{
    /// <summary>
    /// Lane-shift rate in units per second; each MoveDesiredXPos call scales it by a single frame's
    /// deltaTime, so at 60 fps one call moves desiredX by about 0.5.
    /// </summary>
    private const int BEHIND_PLAYER_MOVE_RATE = 30;
    /// <summary>
    /// The AI coroutine waits this many frames plus one between passes, so it runs every 8th frame
    /// whatever the inherited INFREQUENT_UPDATE_FRAMES_SKIPPED is.
    /// </summary>
    private const int AI_INFREQUENT_UPDATE_FRAMES_SKIPPED = 7;

    [Header("Enemy Car Properties")]
    public float initialForwardSpeed;
    public DifficultyVariableInt enemyHealth;
    public float slowDistance;
    public float killDistanceFromPlayer = 40;
    float initialKillDistance;
    /// <summary>
    /// Lane target measured from the road's left track point rather than in world x, so it stays
    /// meaningful as the road edges shift along z.
    /// </summary>
    float desiredX;
    Player player;
    EnemyManager enemyManager;
    bool isBehindPlayer = true;
    public DifficultyVariableInt experienceGain;
    public int cashGain;
    /// <summary>
    /// True grows desiredX toward the right track point; false shrinks it toward zero.
    /// </summary>
    bool desiredXMoveDir;
    public float obstacleDetectDistance;

    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        INFREQUENT_UPDATE_FRAMES_SKIPPED = 10;

        enemyManager = EnemyManager.instance;
        player = Player.instance;
        forwardSpeed = initialForwardSpeed;
        desiredX = root.position.x - roadManager.GetLeftTrackPoint(root.position.z);
        desiredXMoveDir = Random.value > 0.5f;
        initialKillDistance = killDistanceFromPlayer;

        health = enemyHealth.value;

        StartCoroutine(InfrequentUpdate());
    }

    /// <summary>
    /// Resets the per-run state when a pooled car is re-enabled. It only runs once initialised is
    /// set, leaving first-time setup to Start, and it keeps the previous desiredXMoveDir.
    /// </summary>
    protected override void OnEnable()
    {
        AudioController.Play("Enemy_Vehicle_Loop", root);

        base.OnEnable();

        if (initialised)
        {
            health = enemyHealth.value;
            desiredX = root.position.x - roadManager.GetLeftTrackPoint(root.position.z);
            forwardSpeed = initialForwardSpeed;
            isBehindPlayer = true;
            killDistanceFromPlayer = initialKillDistance;
            StartCoroutine(InfrequentUpdate());
        }
    }

    IEnumerator InfrequentUpdate()
    {
        while(true)
        {
            for (int i = 0; i <= AI_INFREQUENT_UPDATE_FRAMES_SKIPPED; i++)
                yield return null;

            // Positive while this car is behind the player; the removal check at the end uses it
            // even after death.
            float playerCurrentDistance = player.root.position.z - root.position.z;

            if(!isDead)
            {
                float leftTrackPoint = roadManager.GetLeftTrackPoint(root.position.z);
                float worldDesiredX = leftTrackPoint + desiredX;

                bool behindEnemy = false;

                // Another car blocks when its own offset from its left track point is within 4
                // units of this car's target; this car then heads away from it, and only the first
                // blocking car is handled.
                foreach (EnemyCar otherCar in enemyManager.enemies)
                {
                    if (otherCar == this)
                        continue;
                    else if (Mathf.Abs(otherCar.root.position.x - roadManager.GetLeftTrackPoint(otherCar.root.position.z) - desiredX) < 4)
                    {
                        if (otherCar.root.position.x > root.position.x)
                        {
                            desiredXMoveDir = false;
                        }
                        else
                        {
                            desiredXMoveDir = true;
                        }

                        MoveDesiredXPos(leftTrackPoint);

                        behindEnemy = true;

                        break;

                    }
                }

                if (isBehindPlayer)
                {
                    if (!behindEnemy)
                    {
                        float toPlayer = player.root.position.x - transform.position.x;


                        // The cars overlap sideways, so the car holds the player's speed to avoid
                        // ramming from behind while its target lane slides aside.
                        if (Mathf.Abs(toPlayer) < halfWidth + player.halfWidth)
                        {
                            MoveDesiredXPos(leftTrackPoint);


                            forwardSpeed = player.ForwardSpeed;
                        }
                        else
                        {
                            // Lerp clamps its factor to 0..1, so at or beyond slowDistance the car
                            // keeps initialForwardSpeed and near zero distance it matches the
                            // player; e.g. slowDistance 20 and distance 5 give factor 0.75.
                            forwardSpeed = Mathf.Lerp(initialForwardSpeed, player.ForwardSpeed, 1f - (playerCurrentDistance) / slowDistance);

                            // Once level with or ahead of the player, the car stops adjusting its
                            // speed and keeps the last value set.
                            if (playerCurrentDistance < 0.1f)
                            {
                                isBehindPlayer = false;
                            }
                        }
                    }

                }

                // Full left or right input toward the target x, with no dead zone.
                if (root.position.x > worldDesiredX)
                {
                    moveAxis = -1;
                }
                else
                {
                    moveAxis = 1;
                }
            }

            if(playerCurrentDistance > killDistanceFromPlayer && !player.isDead)
            {
                enemyManager.RemoveEnemy(this);
            }
        }
    }

    /// <summary>
    /// Steps desiredX in the current direction. The direction reverses once the target passes the
    /// right track point or drops below zero, but the crossing step is kept, so the target can sit
    /// briefly beyond an edge.
    /// </summary>
    void MoveDesiredXPos(float a_leftTrackPoint)
    {
        if (desiredXMoveDir)
        {
            desiredX += Time.deltaTime * BEHIND_PLAYER_MOVE_RATE;

            if (a_leftTrackPoint + desiredX > roadManager.GetRightTrackPoint(root.position.z))
            {
                desiredXMoveDir = false;
            }
        }
        else
        {
            desiredX -= Time.deltaTime * BEHIND_PLAYER_MOVE_RATE;

            if (desiredX < 0)
            {
                desiredXMoveDir = true;
            }
        }
    }

    public override void OnDeath(bool a_stop)
    {
        // Guard so the rewards are granted only once per death.
        if (isDead)
            return;

        // +1 when the car is right of the player, otherwise -1.
        deathDirection = root.position.x - player.root.position.x > 0 ? 1 : -1;

        ExperienceManager.instance.AddExperience(experienceGain.value);
        CashManager.instance.AddCash(cashGain);

        base.OnDeath(a_stop);

        AudioController.Play("Enemy_Crash", transform.position, null);
    }

    protected override void OnDeathFinished()
    {
        base.OnDeathFinished();
        enemyManager.RemoveEnemy(this);
    }

    public override void SpawnSparks(Vector3 a_spawnPos, Quaternion a_spawnRot)
    {
        enemyManager.SpawnSparks(a_spawnPos, a_spawnRot, root);
    }

    public override void CarCollision(bool a_pushedRight, float a_speed, float a_otherSpeed, bool a_piercesSpeedBoost)
    {
        float carX = root.position.x;
        float playerX = player.root.position.x;
        float leftTrackPoint = roadManager.GetLeftTrackPoint(root.position.z);
        float worldDesiredX = leftTrackPoint + desiredX;

        AudioController.Play("Enemy_Vehicle_Impact", root);

        // Sends the target away from the player: right if the player is on the left.
        desiredXMoveDir = playerX < carX;

        MoveDesiredXPos(leftTrackPoint);

        // This check and the two below use the target from before the move above. If the player
        // lies between the car and that target, desiredX resets to the car's current offset so it
        // holds its lane instead of cutting across; e.g. car x 2, player x 4 and target 6 trigger
        // the reset.
        bool initialDirectionRight = (worldDesiredX - carX) > 0.0f;
        bool findFreeSpace = ((playerX - carX) > 0.0f) == initialDirectionRight;
        bool needJumpNow = initialDirectionRight ? worldDesiredX > playerX : worldDesiredX < playerX;

        if (findFreeSpace && needJumpNow)
        {
            desiredX = carX - leftTrackPoint;
        }

        base.CarCollision(a_pushedRight, a_speed, a_otherSpeed, a_piercesSpeedBoost);
    }
}

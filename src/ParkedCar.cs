/*
 * A static roadside car. It shows a random art variant, and it pushes any player or enemy car that
 * touches its trigger away sideways and spawns sparks between the two.
 */
using UnityEngine;

public class ParkedCar : MonoBehaviour
{
    public enum SideOfRoad
    {
        RIGHT,
        LEFT,
        OTHER
    };

    public GameObject[] artPrefabs;
    public Transform root;
    public Transform artContainer;
    BoxCollider boxCollider;
    public float instantKillWidth;
    [Header("(particularly with large objects),")]
    [Header("turn this up!")]
    [Header("If the player isn't being instant killed when they should")]
    public float instantKillLength = 0.1f;
    public float collisionPush;


    public SideOfRoad sideOfRoad;

    void Awake()
    {
        boxCollider = GetComponent<BoxCollider>();

        if(artPrefabs.Length > 0)
        {

            // Picks one art variant per instance; parenting with worldPositionStays false keeps
            // the prefab's local pose under artContainer.
            GameObject artObject = GameObject.Instantiate(artPrefabs[Random.Range(0, artPrefabs.Length)]);
            artObject.transform.SetParent(artContainer, false);
        }
    }

    void OnTriggerEnter(Collider a_other)
    {
        if (a_other.CompareTag("Player") || a_other.CompareTag("Enemy"))
        {
            BaseCar hitCar = a_other.GetComponent<BaseCar>();

            // Pushes right when the hit car is right of this one. a_speed is 0, and the other
            // speed is collisionPush plus the sideways part of the hit car's horizontal speed,
            // with piercing set.
            bool pushedRight = root.position.x < hitCar.root.position.x;
            bool pushedSideOfRoad = sideOfRoad == SideOfRoad.RIGHT && pushedRight || sideOfRoad == SideOfRoad.LEFT && !pushedRight;

            hitCar.CarCollision(pushedRight, 0, collisionPush + Mathf.Abs(hitCar.horizontalSpeed*Vector3.Dot(hitCar.root.forward, Vector3.right)), true);
            hitCar.SpawnSparks(Vector3.Lerp(hitCar.root.position, root.position, 0.5f), Quaternion.LookRotation(hitCar.root.position - root.position));
        }
    }
}

using UnityEngine;

/// <summary>
/// An obstacle on a track segment; a reused segment shows its root again.
/// </summary>
public class RoadObstacle : MonoBehaviour
{
    public Transform root;
}

using System.Collections;
using UnityEngine;

/// <summary>
/// Spawn settings of a particle effect. An effect that came from a pool goes back to it once it
/// has played for its duration.
/// </summary>
public class Particle : MonoBehaviour
{
    public bool useParentRotation;
    public bool attachToParent;
    public float duration = 1f;

    [HideInInspector]
    public RecycleStack pool;

    void OnEnable()
    {
        StartCoroutine(ReturnToPool());
    }

    IEnumerator ReturnToPool()
    {
        yield return new WaitForSeconds(duration);

        if (pool != null)
        {
            pool.Return(gameObject);
        }
    }
}

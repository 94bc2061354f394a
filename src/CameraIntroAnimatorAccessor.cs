/*
 * Exposes an intro animator and start transform through a static instance that Awake sets.
 */
using UnityEngine;

public class CameraIntroAnimatorAccessor : MonoBehaviour
{
    public static CameraIntroAnimatorAccessor instance;
    public Animator animator;
    public Transform startTransform;

    void Awake() {
        instance = this;
    }
}

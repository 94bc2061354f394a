/*
 * Shakes the camera from a coroutine by adding a random x/y offset to its position each frame,
 * with the offset fading out over the last quarter of the duration.
 */
using System.Collections;

using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public static CameraShake instance;
    void Awake() {
        instance = this;
    }

    // Start the camera shake
    public void StartShake(float a_duration, float a_magnitude)
    {
        StartCoroutine(Shake(a_duration, a_magnitude));
    }
    
    // Shake the camera
    private IEnumerator Shake(float duration, float magnitude)
    {
        float elapsed = 0.0f;
        // A negative duration shakes at full strength until time is paused, since the damper then
        // stays 1.
        while(duration < 0 || elapsed < duration)
        {
            //don't shake when paused
            if(Time.timeScale < 0.01f)
                yield break;

            elapsed += Time.deltaTime;

            float percentComplete = elapsed / duration;
            // The damper stays 1 until 75% complete, then falls linearly to 0; at 87.5%, 4 * 0.875
            // - 3 = 0.5 gives a damper of 0.5.
            float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

            //randomize values
            //values between -1 and 1
            float x = Random.value * 2.0f - 1.0f;
            float y = Random.value * 2.0f - 1.0f;
            x *= magnitude * damper;
            y *= magnitude * damper;

            transform.position += new Vector3(x, y, 0.0f);

            yield return null;
        }
    }
}

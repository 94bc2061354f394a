/*
 * Plays named clips through AudioController, either at this object's position or without a
 * position.
 */
using UnityEngine;

public class PlayClip : MonoBehaviour
{
    AudioController audioController;

    public void Play3DAudio (string clip)
    {
        AudioController.Play (clip, transform.position, null);
    }
    
    public void Play2DAudio (string clip)
    {
        AudioController.Play (clip);
    }
}

/*
 * Forwards StartDriving and EndIntro calls to the static CameraIntro instance.
 */
using UnityEngine;

public class CameraIntroNotifyReceiver : MonoBehaviour
{
    public void StartDriving() {
        CameraIntro.instance.StartDriving();
    }

    public void EndIntro() {
        CameraIntro.instance.OnIntroFinish();
    }
}

using UnityEngine;

/// <summary>
/// The camera intro at the start of a round. The intro animator's clip calls StartDriving and
/// then EndIntro through CameraIntroNotifyReceiver.
/// </summary>
public class CameraIntro : MonoBehaviour
{
    public static CameraIntro instance;

    public float fadeDuration = 1f;

    void Awake()
    {
        instance = this;
    }

    public void StartIntro()
    {
        Transform startTransform = CameraIntroAnimatorAccessor.instance.startTransform;
        transform.position = startTransform.position;
        transform.rotation = startTransform.rotation;

        ScreenCover.Instances[(int)ScreenCoverIDs.Main].FadeOff(fadeDuration, Color.black);
        CameraIntroAnimatorAccessor.instance.animator.SetTrigger("StartIntro");
    }

    public void StartDriving()
    {
        Player.instance.gameStarted = true;
        AudioController.Play("Player_Engine_Lp", Player.instance.root);
    }

    /// <summary>
    /// Tutorial_1 opens on the first round only, with time frozen until TutorialScreen resumes it.
    /// </summary>
    public void OnIntroFinish()
    {
        CameraManager.instance.gameStarted = true;
        CinematicBars.Instance.StartOff();
        PanelManager.Instance.EnableScreen(PanelID.HUD);

        if (PlayerPrefs.GetInt("Tutorial1Played", 0) <= 0)
        {
            PanelManager.Instance.EnableScreen(PanelID.Tutorial_1);
            Time.timeScale = 0f;
            PlayerPrefs.SetInt("Tutorial1Played", 1);
        }
    }
}

/*
 * Plays a timed camera outro around the player. It puts the camera manager in aim mode, then each
 * frame moves the chase point along a spline that is kept on the player. When the time runs out,
 * it switches from the HUD to the end-of-round screen.
 */
using UnityEngine;

public class CameraDeath : MonoBehaviour
{
    public Spline moveSpline;
    Transform splineTransform;
    Player player;
    CameraManager chase;

    public float outroDuration;
    float outroProgress;

    // Start is called before the first frame update
    void Start()
    {
        chase = GetComponent<CameraManager>();

        chase.useAimPoint = true;

        chase.aimPoint.position = Player.instance.root.position;

        splineTransform = moveSpline.transform;
        // Unparented so the former parent's rotation and scale no longer carry over; only its
        // position is set, each frame.
        splineTransform.SetParent(null);
        player = Player.instance;

        moveSpline.updateMode = Spline.UpdateMode.EveryFrame;
        moveSpline.UpdateSpline();
    }

    // Update is called once per frame
    void Update()
    {
        if(outroProgress < outroDuration)
        {
            outroProgress += Time.deltaTime;
            splineTransform.position = player.transform.position;

            float progress = outroProgress / outroDuration;

            chase.chasePoint.position = moveSpline.GetPositionOnSpline(progress);
            chase.aimPoint.position = player.transform.position;
            // Runs once, on the first frame the progress passes the duration; after that the outer
            // check stops all updates.
            if(outroProgress > outroDuration)
            {
                OnOutroFinish();
            }
        }
    }

    void OnOutroFinish()
    {
        PanelManager.Instance.SwitchToScreen(PanelID.HUD, PanelID.EOR);
        EndOfRound.instance.GameFinished(true);
    }
}

/*
 * Hold-to-fire button. While it is pressed, Update calls ShootModeManager.Shoot every frame and
 * the reticle's Spread parameter eases toward 1. On release, Spread eases back to 0 ten times as
 * fast. Press and release also set the character's 3PShooting animator flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ShootButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public static ShootButton instance;

    [HideInInspector]
    public bool shooting;

    public float spreadSpeed;
    float spreadAmount;
    float spreadTarget;
    float spreadSpeedMult;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        if (shooting)
            ShootModeManager.instance.Shoot();

        // MoveTowards caps each step; with spreadSpeed 2 at 60 fps, spreading takes about 0.5 s
        // and recovering about 0.05 s.
        spreadAmount = Mathf.MoveTowards(spreadAmount, spreadTarget, Time.deltaTime * spreadSpeed * spreadSpeedMult);
        ShootModeManager.instance.reticleAnimator.SetFloat("Spread", spreadAmount);
    }

    public void OnPointerDown(PointerEventData a_data)
    {
        shooting = true;
        ShootModeManager.instance.shooter.character.characterAnimator.SetBool("3PShooting", true);

        spreadTarget = 1;
        spreadSpeedMult = 1;
    }

    public void OnPointerUp(PointerEventData a_data)
    {
        shooting = false;
        ShootModeManager.instance.shooter.character.characterAnimator.SetBool("3PShooting", false);

        spreadTarget = 0;
        spreadSpeedMult = 10;
    }
}

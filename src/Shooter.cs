/*
 * Adds lean-out animation to a shooter. Outside shoot mode, facing a target makes the character
 * lean out, and ShootCondition stays false for a short delay afterward. Losing the target starts a
 * grace timer before the character leans back in, and leaningOut is resynced from the animator
 * every frame. During shoot mode the base update runs alone, and the character leans in when there
 * is no target direction.
 */
using UnityEngine;

public class Shooter : BaseShooter
{
    /// <summary>
    /// Seconds after leaning out or in during which ShootCondition stays false.
    /// </summary>
    const float LEAN_OUT_TIME = 0.4f;

    float leaningOutTimer;
    bool leaningOut;

    public float postTargetLossRemainLeaningOutTime = 1f;
    float postTargetLossLeanTimer;

    protected override void Update()
    {
        if (ShootModeManager.instance.shootModeStarted && !ShootModeManager.instance.shootModeFinished)
        {
            base.Update();

            // In shoot mode, lean back in when targetDirection is TOTAL.
            if(withPlayer && leaningOut && targetDirection == TargetDirection.TOTAL)
            {
                LeanIn();
            }

            return;
        }

		leaningOutTimer -= Time.deltaTime;

        // Grace timer after losing a target; the character leans in on the frame it drops below
        // zero. -1 means no timer is pending.
        if (postTargetLossLeanTimer > 0)
        {
            postTargetLossLeanTimer -= Time.deltaTime;

            if(postTargetLossLeanTimer < 0)
            {
                LeanIn();
            }
        }

        // Keeps leaningOut in step with the animator: the Idle_Normal state means not leaning out.
        if(character.characterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle_Normal") == leaningOut)
        {
            leaningOut = !leaningOut;
        }

        base.Update();
    }

    protected override bool ShootCondition()
    {
        return base.ShootCondition() && leaningOutTimer < 0;
    }

    public void LeanIn()
    {
        leaningOut = false;
		leaningOutTimer = LEAN_OUT_TIME;
        character.characterAnimator.SetTrigger("Normal");
        
    }

    public void HandleUpgrades()
    {
        damage += UpgradeManager.instance.damageUpgradeAmount;
        // Reload time is divided by the speed upgrade, e.g. 1 s at 1.25 becomes 0.8 s, and the
        // animator's reload speed is set to match.
        reloadTime /= UpgradeManager.instance.speedUpgradeAmount;

        character.characterAnimator.SetFloat("ReloadSpeed", UpgradeManager.instance.speedUpgradeAmount);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if(ShootModeManager.instance.shootModeStarted && !ShootModeManager.instance.shootModeFinished && character != null)
        {
            character.characterAnimator.SetTrigger("Leanout");
        }
    }

    protected override void OnTargetSelected(bool a_facingTarget)
    {
        base.OnTargetSelected(a_facingTarget);

        if (ShootModeManager.instance.shootModeStarted && !ShootModeManager.instance.shootModeFinished)
            return;

        if (character.characterAnimator != null)
        {
            if (a_facingTarget && !leaningOut)
            {
                character.characterAnimator.SetTrigger("Leanout");
                leaningOutTimer = LEAN_OUT_TIME;
                leaningOut = true;
                postTargetLossLeanTimer = -1f;
            }
            else if(!a_facingTarget && leaningOut && postTargetLossLeanTimer < 0f)
            {
                postTargetLossLeanTimer = postTargetLossRemainLeaningOutTime;
            }
        }
    }

    public override void BumpShooter(float a_forceNormalized, BumpDirection a_direction)
    {
        // Bumps only animate while leaning out with autoShoot on.
        if(leaningOut && autoShoot)
        {
            character.characterAnimator.SetFloat("BumpStrength", a_forceNormalized);

            switch(a_direction)
            {
                case BumpDirection.LEFT:
                    character.characterAnimator.SetTrigger("Bump_Left");
                    break;

                case BumpDirection.RIGHT:
                    character.characterAnimator.SetTrigger("Bump_Right");
                    break;

                case BumpDirection.BACK:
                    character.characterAnimator.SetTrigger("Bump_Back");
                    break;
            }
        }
    }
}

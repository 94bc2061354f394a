/*
 * Runs the end-of-round screen. GameFinished freezes time, shows the completed or failed panel,
 * fills the round's stats and starts an experience-bar animation that runs on real time. The
 * navigation methods restore time, wait briefly, then record in static fields which panel and
 * difficulty the reloaded scene 0 should open with; InitialPanelSwitch reads these statics after
 * the reload.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class EndOfRound : MonoBehaviour
{
    /// <summary>
    /// Static, so the value survives reloading scene 0; InitialPanelSwitch reads it in Start to
    /// choose the first panel.
    /// </summary>
    public static PanelID panelToLoadOnRestart = PanelID.Splash;

    public GameObject completeHeirarchy;
    public GameObject failedHeirarchy;

    public Image experienceFillBar;
    public Text failedDistance;
    public Text levelText;
    public Text carsDestroyedText;
    public Text carsTotalText;
    public Text cashGainText;
    public Text bonusCashGainText;

    public float experienceFillDuration;

    public static EndOfRound instance;

    /// <summary>
    /// Difficulty carried across the reload; it is read only when panelToLoadOnRestart is HUD.
    /// </summary>
    public static int restartDifficulty;

    private void Awake()
    {
        instance = this;
    }

    public void GameFinished(bool a_died)
    {
        // With timeScale at 0, gameplay stops, so everything after this point waits on realtime or
        // unscaled time to keep running.
        Time.timeScale = 0;

        if (a_died)
        {
            completeHeirarchy.SetActive(false);
            failedHeirarchy.SetActive(true);

            // Same calculation as the DistanceUI readout: z position times the multiplier,
            // truncated to an int, with "M" appended.
            failedDistance.text = ((int)(DistanceUI.instance.distanceMultiplier * Player.instance.root.position.z)).ToString() + "M";
        }
        else
        {
            completeHeirarchy.SetActive(true);
            failedHeirarchy.SetActive(false);
        }

        // The bar starts at the progress within the level held before this round; for example,
        // thresholds of 100 and 250 with lastExperience 160 give (160-100)/(250-100) = 0.4.
        var intialLevelXP = ExperienceManager.instance.GetExperienceToLevel(ExperienceManager.instance.GetLevelAtExperience(ExperienceManager.instance.lastExperience));
        var lastLevelXP = ExperienceManager.instance.GetExperienceToLevel(ExperienceManager.instance.GetLevelAtExperience(ExperienceManager.instance.lastExperience) + 1);
        experienceFillBar.fillAmount = (float)(ExperienceManager.instance.lastExperience - intialLevelXP) / (lastLevelXP - intialLevelXP);

        levelText.text = ExperienceManager.instance.GetLevelAtExperience(ExperienceManager.instance.lastExperience).ToString();

        StartCoroutine(LerpExperienceBar());

        // At max level the label is pinned to "10" instead of the computed level.
        if (ExperienceManager.instance.maxLevel)
        {
            levelText.text = "10";
        }
        else
        {
            levelText.text = ExperienceManager.instance.GetLevelAtExperience(ExperienceManager.instance.lastExperience).ToString();
        }

        carsDestroyedText.text = EnemyManager.instance.enemiesKilled.ToString();
        carsTotalText.text = EnemyManager.instance.enemiesSpawned.ToString();

        // Gain is cash minus initialCash. On completion, the bonus is subtracted out and shown on
        // its own line, so a gain of 500 with a 200 bonus shows 300 and 200.
        if (a_died)
        {
            cashGainText.text = (CashManager.instance.cash - CashManager.instance.initialCash).ToString();
            bonusCashGainText.text = "0";
        }
        else
        {
            cashGainText.text = (CashManager.instance.cash - CashManager.instance.initialCash - CashManager.instance.levelCompleteCashGain.value).ToString();
            bonusCashGainText.text = CashManager.instance.levelCompleteCashGain.value.ToString();
        }

        CashManager.instance.SaveCash();
    }

    /// <summary>
    /// Animates from lastExperience to experience over experienceFillDuration real seconds, after a
    /// 1.5 s realtime pause.
    /// </summary>
    IEnumerator LerpExperienceBar()
    {
        yield return new WaitForSecondsRealtime(1.5f);

        ExperienceManager em = ExperienceManager.instance;

        float t = 0;
        while (t < experienceFillDuration)
        {
            // The interpolated XP is truncated and the level is recomputed every frame, so the bar
            // wraps and the label ticks up as thresholds are crossed.
            int currentXP = (int)Mathf.Lerp(em.lastExperience, em.experience, t / experienceFillDuration);
            int currentLevel = em.GetLevelAtExperience(currentXP);
            int currentXPToLevel = em.GetExperienceToLevel(currentLevel);
            float barFillAmount = (float)(currentXP - currentXPToLevel) / (em.GetExperienceToLevel(currentLevel + 1) - currentXPToLevel);
            // A computed fill of 1 or more is shown as empty.
            if (barFillAmount < 1)
            {
                experienceFillBar.fillAmount = barFillAmount;
            }
            else
            {
                experienceFillBar.fillAmount = 0;
            }
            levelText.text = em.GetLevelAtExperience(currentXP).ToString();

            yield return null;
            // Uses unscaled time because timeScale is 0 while this runs; with scaled deltaTime, t
            // would never advance.
            t += Time.unscaledDeltaTime;
        }

        // After the loop, the bar snaps to the exact final value, since the last frame of the loop
        // stops short of the full interpolation.
        int level = em.GetLevelAtExperience(em.experience);
        int xpToLevel = em.GetExperienceToLevel(level);
        float fillAmount = (float)(em.experience - xpToLevel) / (em.GetExperienceToLevel(level + 1) - xpToLevel);
        if (!ExperienceManager.instance.maxLevel)
        {
            experienceFillBar.fillAmount = fillAmount;
            levelText.text = em.level.ToString();
        }
        else
        {
            experienceFillBar.fillAmount = 0;
            levelText.text = "10";
        }

        // Experience is saved only once the animation has run to the end.
        ExperienceManager.instance.SaveExperience();
    }

    /// <summary>
    /// Each navigation button restores timeScale first, then waits 0.1 s of real time before
    /// setting the static panel and reloading scene 0.
    /// </summary>
    public void ContinueToMenu()
    {
        Time.timeScale = 1;
        StartCoroutine(ContinueCoroutine());
    }

    IEnumerator ContinueCoroutine()
    {
        yield return new WaitForSecondsRealtime(0.1f);

        panelToLoadOnRestart = PanelID.Splash;
        SceneManager.LoadScene(0);
    }

    public void RestartGame()
    {
        Time.timeScale = 1;
        StartCoroutine(RestartGameCoroutine());
    }

    IEnumerator RestartGameCoroutine()
    {
        yield return new WaitForSecondsRealtime(0.1f);

        panelToLoadOnRestart = PanelID.HUD;
        // Remembers the current difficulty so that, after the reload, InitialPanelSwitch starts
        // the next round at the same difficulty.
        restartDifficulty = DifficultyManager.instance.currentDifficulty;
        SceneManager.LoadScene(0);
    }

    public void GoToUpgrades()
    {
        Time.timeScale = 1;
        StartCoroutine(GoToUpgradesCoroutine());
    }

    IEnumerator GoToUpgradesCoroutine()
    {
        yield return new WaitForSecondsRealtime(0.1f);

        panelToLoadOnRestart = PanelID.Upgrades;
        SceneManager.LoadScene(0);
    }
}

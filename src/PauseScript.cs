/*
 * Pause menu actions. Resume restores time and returns to the HUD. ToMenu and Reset reload scene 0
 * after setting which panel EndOfRound tells the reloaded scene to open.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class PauseScript : MonoBehaviour
{
    public void Resume()
    {
        StartCoroutine(ResumeCoroutine());
    }

    IEnumerator ResumeCoroutine()
    {
        Time.timeScale = 1;
        PanelManager.Instance.SwitchToScreen(PanelID.Pause, PanelID.HUD);
        PanelManager.Instance.DisableScreen(PanelID.Currency);
        // This wait is scaled, so it only elapses because timeScale was set to 1 above; the same
        // three steps then run again.
        yield return new WaitForSeconds(0.1f);
        Time.timeScale = 1;
        PanelManager.Instance.SwitchToScreen(PanelID.Pause, PanelID.HUD);
        PanelManager.Instance.DisableScreen(PanelID.Currency);
    }

    public void ToMenu()
    {
        EndOfRound.panelToLoadOnRestart = PanelID.Splash;
        StartCoroutine(ToMenuCoroutine());
    }

    IEnumerator ToMenuCoroutine()
    {
        Time.timeScale = 1;
        yield return new WaitForSeconds(0.1f);
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Reuses the menu reload but requests the HUD, so a new round starts with whatever
    /// EndOfRound.restartDifficulty currently holds.
    /// </summary>
    public void Reset()
    {
        EndOfRound.panelToLoadOnRestart = PanelID.HUD;
        StartCoroutine(ToMenuCoroutine());
    }
}

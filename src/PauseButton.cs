/*
 * Freezes time and swaps the HUD panel for the pause panel.
 */
using UnityEngine;

public class PauseButton : MonoBehaviour
{
    public void Pause()
    {
        Time.timeScale = 0;
        PanelManager.Instance.SwitchToScreen(PanelID.HUD, PanelID.Pause);
    }
}

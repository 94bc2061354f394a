/*
 * On scene load, starts a round at EndOfRound's saved difficulty if HUD was requested; otherwise
 * switches from Splash to the requested panel.
 */
using UnityEngine;

public class InitialPanelSwitch : MonoBehaviour
{
    private void Start()
    {
        if (EndOfRound.panelToLoadOnRestart == PanelID.HUD)
        {
            TapToPlay.instance.StartGame(EndOfRound.restartDifficulty);
        }
        else
        {
            PanelManager.Instance.SwitchToScreen(PanelID.Splash, EndOfRound.panelToLoadOnRestart);
        }
    }
}

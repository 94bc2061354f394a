/*
 * Closing tutorial 1 opens tutorial 2; closing any other tutorial screen restores time scale 1 to
 * resume play.
 */
using UnityEngine;

public class TutorialScreen : MonoBehaviour
{
    public PanelID tutorialID;

    public void Deactivate()
    {
        PanelManager.Instance.DisableScreen(tutorialID);

        if(tutorialID == PanelID.Tutorial_1)
        {
            PanelManager.Instance.EnableScreen(PanelID.Tutorial_2);
        }
        else
        {
            Time.timeScale = 1;
        }
    }
}

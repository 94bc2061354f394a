using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows and hides the UI panels, one GameObject per PanelID (indexed by the ID). The scene keeps
/// every panel active so that their scripts wake; at the start only Splash stays shown.
/// </summary>
public class PanelManager : MonoBehaviour
{
    public static PanelManager Instance;

    public GameObject[] panels;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        EnableOnlyScreens(new List<PanelID>() { PanelID.Splash });
    }

    public void SwitchToScreen(PanelID a_from, PanelID a_to)
    {
        DisableScreen(a_from);
        EnableScreen(a_to);
    }

    public void EnableScreen(PanelID a_panel)
    {
        panels[(int)a_panel].SetActive(true);
    }

    public void DisableScreen(PanelID a_panel)
    {
        panels[(int)a_panel].SetActive(false);
    }

    public void DisableAllScreens(bool a_includeHUD)
    {
        for (int i = 0; i < panels.Length; i++)
        {
            if (a_includeHUD || i != (int)PanelID.HUD)
            {
                panels[i].SetActive(false);
            }
        }
    }

    public void EnableOnlyScreens(List<PanelID> a_panels)
    {
        for (int i = 0; i < panels.Length; i++)
        {
            panels[i].SetActive(a_panels.Contains((PanelID)i));
        }
    }
}

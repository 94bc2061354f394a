/*
 * Identifiers for UI panels, including three numbered tutorial panels.
 */
using UnityEngine;

public enum PanelID
{
    HUD,
    EOR,
    Currency,
    Pause,
    Revive,
    Loading,
    Splash,
    Settings,
    Localisation,
    Difficulty,
    Upgrades,
    Tutorial_1,
    Tutorial_2,
    Tutorial_3,
}

using UnityEngine;

/// <summary>
/// The letterbox bars shown during the camera intro.
/// </summary>
public class CinematicBars : MonoBehaviour
{
    public static CinematicBars Instance;

    public GameObject bars;

    void Awake()
    {
        Instance = this;
    }

    public void StartOn()
    {
        bars.SetActive(true);
    }

    public void StartOff()
    {
        bars.SetActive(false);
    }
}

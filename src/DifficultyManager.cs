using UnityEngine;

/// <summary>
/// Holds the difficulty chosen for the round: 0 easy, 1 medium, 2 hard.
/// </summary>
public class DifficultyManager : MonoBehaviour
{
    public static DifficultyManager instance;

    [HideInInspector]
    public int currentDifficulty;

    void Awake()
    {
        instance = this;
    }
}

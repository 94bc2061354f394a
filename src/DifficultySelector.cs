/*
 * Unlocks difficulty choices by player level: reaching levelToHard hides both lock overlays, and
 * reaching only levelToMedium hides the medium lock.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultySelector : MonoBehaviour
{
    public GameObject mediumLock;
    public GameObject hardLock;

    public int levelToMedium = 5;
    public int levelToHard = 10;

    private void Start()
    {
        // With the defaults, level 7 hides only the medium lock and level 12 hides both.
        if (ExperienceManager.instance.level >= levelToHard)
        {
            hardLock.SetActive(false);
            mediumLock.SetActive(false);
        }
        else if (ExperienceManager.instance.level >= levelToMedium)
        {
            mediumLock.SetActive(false);
        }
    }
}

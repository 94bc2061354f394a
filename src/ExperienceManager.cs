using UnityEngine;

/// <summary>
/// Player experience and level. Experience is loaded from PlayerPrefs on each scene load, so
/// lastExperience is the experience at the round's start.
/// </summary>
public class ExperienceManager : MonoBehaviour
{
    public static ExperienceManager instance;

    // Experience needed to reach each level, from level 1 (0 XP) up to the top level.
    public int[] experienceToLevel;

    public DifficultyVariableInt levelCompleteExperienceGain;

    [HideInInspector]
    public int experience;
    [HideInInspector]
    public int lastExperience;

    public int level
    {
        get { return GetLevelAtExperience(experience); }
    }

    public bool maxLevel
    {
        get { return level >= experienceToLevel.Length; }
    }

    void Awake()
    {
        instance = this;
        experience = PlayerPrefs.GetInt("Experience", 0);
        lastExperience = experience;
    }

    void Start()
    {
        LevelText.instance.UpdateLevel();
    }

    /// <summary>
    /// Past the top level this gives the top level's experience.
    /// </summary>
    public int GetExperienceToLevel(int a_level)
    {
        return experienceToLevel[Mathf.Clamp(a_level - 1, 0, experienceToLevel.Length - 1)];
    }

    public int GetLevelAtExperience(int a_experience)
    {
        int level = 1;
        while (level < experienceToLevel.Length && a_experience >= experienceToLevel[level])
        {
            level++;
        }
        return level;
    }

    public void AddExperience(int a_experience)
    {
        experience += a_experience;
        LevelText.instance.UpdateLevel();
    }

    public void SaveExperience()
    {
        PlayerPrefs.SetInt("Experience", experience);
    }
}

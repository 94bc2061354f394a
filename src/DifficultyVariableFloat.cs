using System;

/// <summary>
/// A float with one value per difficulty; value reads and writes the current difficulty's entry.
/// </summary>
[Serializable]
public class DifficultyVariableFloat
{
    public float[] values = new float[3];

    public float value
    {
        get { return values[DifficultyManager.instance.currentDifficulty]; }
        set { values[DifficultyManager.instance.currentDifficulty] = value; }
    }
}

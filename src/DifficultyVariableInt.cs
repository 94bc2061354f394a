using System;

/// <summary>
/// An int with one value per difficulty; value reads and writes the current difficulty's entry.
/// </summary>
[Serializable]
public class DifficultyVariableInt
{
    public int[] values = new int[3];

    public int value
    {
        get { return values[DifficultyManager.instance.currentDifficulty]; }
        set { values[DifficultyManager.instance.currentDifficulty] = value; }
    }
}

using UnityEngine;

/// <summary>
/// Player cash. Cash is loaded from PlayerPrefs on each scene load, so initialCash is the cash at
/// the round's start.
/// </summary>
public class CashManager : MonoBehaviour
{
    public static CashManager instance;

    public DifficultyVariableInt levelCompleteCashGain;

    [HideInInspector]
    public int cash;
    [HideInInspector]
    public int initialCash;

    void Awake()
    {
        instance = this;
        cash = PlayerPrefs.GetInt("Cash", 0);
        initialCash = cash;
    }

    void Start()
    {
        CashText.instance.UpdateCash();
    }

    public void AddCash(int a_cash)
    {
        cash += a_cash;
        CashText.instance.UpdateCash();
    }

    /// <summary>
    /// Spends and saves the cash; false and no change when there is not enough.
    /// </summary>
    public bool SpendCash(int a_cost)
    {
        if (cash < a_cost)
        {
            return false;
        }

        cash -= a_cost;
        SaveCash();
        CashText.instance.UpdateCash();
        return true;
    }

    public void SaveCash()
    {
        PlayerPrefs.SetInt("Cash", cash);
    }
}

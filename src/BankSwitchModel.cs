using UnityEngine;

/// <summary>
/// Shows the bank model of the chosen difficulty; the last step of starting a round.
/// </summary>
public class BankSwitchModel : MonoBehaviour
{
    public static BankSwitchModel instance;

    // One bank model per difficulty: easy, medium, hard.
    public GameObject[] bankModels;

    void Awake()
    {
        instance = this;
    }

    public void OnDifficultySelected()
    {
        for (int i = 0; i < bankModels.Length; i++)
        {
            bankModels[i].SetActive(i == DifficultyManager.instance.currentDifficulty);
        }

        CameraIntro.instance.StartIntro();
    }
}

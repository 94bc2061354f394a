/*
 * Shows CashManager's cash in the attached Text whenever UpdateCash is called through the static
 * instance set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class CashText : MonoBehaviour
{
    public static CashText instance;
    Text text;

    private void Awake()
    {
        instance = this;
        text = GetComponent<Text>();
    }
    public void UpdateCash()
    {
        text.text = CashManager.instance.cash.ToString();
    }
}

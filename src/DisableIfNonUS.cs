/*
 * Replaces the attached Text's content only when the stored "Reg" preference equals "US";
 * otherwise the text is left as authored.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableIfNonUS : MonoBehaviour
{
    void Start()
    {
        if (PlayerPrefs.GetString("Reg") == "US")
        {
            GetComponent<Text>().text = "I N  C I N E M A S   J A N U A R Y  1 3";
        }
    }
}

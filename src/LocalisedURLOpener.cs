using UnityEngine;
using UnityEngine.UI;

public class LocalisedURLOpener : MonoBehaviour
{
    public LocManager.Categories Category; //For game strings, which category should we look for a game string in the CSV
    public int CSVLineNo = 1; //For game strings, the line we're looking for in the CSV file, where 1 is the first line
    private string urlToOpen;
    public string defaultUrlToOpen;

    void Start()
    {
        RefreshText();
    }

    /// <summary>
    /// defaultUrlToOpen is used when the entry is missing or empty.
    /// </summary>
    public void RefreshText()
    {
        bool BoolVal;
        float? FloatVal;
        if (!LocManager.Instance.Get(Category, CSVLineNo, out urlToOpen, out BoolVal, out FloatVal) || string.IsNullOrEmpty(urlToOpen))
        {
            urlToOpen = defaultUrlToOpen;
        }
    }

    public void OpenURL()
    {
        Application.OpenURL(urlToOpen);
    }
}

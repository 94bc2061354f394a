using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Localised entries. Each category is a CSV file in Resources/Localisation: line 1 is the file's
/// first line, and each column holds one language, in the order of Languages.
/// </summary>
public class LocManager : MonoBehaviour
{
    public enum Languages
    {
        English,
        French,
        German,
        Spanish
    }

    public enum Categories
    {
        Images,
        URLs
    }

    public static LocManager Instance;

    public Languages language;

    Dictionary<Categories, string[]> loadedCategories = new Dictionary<Categories, string[]>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// True when the line exists, even if its text is empty. The bool and float are parsed from the
    /// text; the float is null when the text is no number.
    /// </summary>
    public bool Get(Categories a_category, int a_lineNo, out string a_value, out bool a_bool, out float? a_float)
    {
        a_value = null;
        a_bool = false;
        a_float = null;

        string[] lines;
        if (!loadedCategories.TryGetValue(a_category, out lines))
        {
            TextAsset csv = Resources.Load<TextAsset>("Localisation/" + a_category);
            lines = csv == null ? new string[0] : csv.text.Replace("\r", "").Split('\n');
            loadedCategories[a_category] = lines;
        }

        if (a_lineNo < 1 || a_lineNo > lines.Length)
        {
            return false;
        }

        string[] columns = lines[a_lineNo - 1].Split(',');
        a_value = (int)language < columns.Length ? columns[(int)language] : "";

        bool.TryParse(a_value, out a_bool);
        float number;
        if (float.TryParse(a_value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
        {
            a_float = number;
        }
        return true;
    }
}

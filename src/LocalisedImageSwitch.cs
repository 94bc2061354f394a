/*
 * Sets an Image's override sprite from a localisation entry, using the entry's value string as a
 * Resources path.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalisedImageSwitch : MonoBehaviour
{
    public LocManager.Categories Category;
    public Image imageToSwitch;
    public int CSVLineNo = 1;

    bool loadedImage;

    void Start()
    {
        UpdateImage();
    }

    /// <summary>
    /// The sprite loaded last time is unloaded first, and loadedImage records whether there is one
    /// to unload.
    /// </summary>
    public void UpdateImage()
    {
        if (loadedImage)
        {
            Resources.UnloadAsset(imageToSwitch.overrideSprite);
        }

        string ValueStr;
        bool BoolVal;
        float? FloatVal;
        if (LocManager.Instance.Get(Category, CSVLineNo, out ValueStr, out BoolVal, out FloatVal))
        {
            loadedImage = true;
            imageToSwitch.overrideSprite = Resources.Load<Sprite>(ValueStr);
        }
        else
        {
            // A missing entry clears the override, so the Image falls back to its own sprite.
            loadedImage = false;
            imageToSwitch.overrideSprite = null;
        }
    }
}

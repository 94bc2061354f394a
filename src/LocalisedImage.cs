/*
 * Serializable pair that maps a language to the sprite shown for it.
 */
using UnityEngine;

[System.Serializable]
public class LocalisedImage
{
    public LocManager.Languages language;
    public Sprite localisedImage;
}

/*
 * Marks whether an audio sub-item is a clip or an item.
 */
using UnityEngine;

public enum AudioSubItemType
{
   Clip,
   Item
}

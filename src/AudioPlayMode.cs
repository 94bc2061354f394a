/*
 * Named playback modes for world, screen, music and global audio, mostly with looping variants.
 */
using UnityEngine;

public enum AudioPlayMode
{
    World,
    WorldLooping,
    Screen,
    ScreenLooping,
    ScreenWithCenterChannel,
    ScreenWithCenterChannelLooping,
    Music,
    MusicLooping,
    Global,
    GlobalPersistent,
    GlobalLooping
}

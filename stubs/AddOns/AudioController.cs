// Stand-in for the audio add-on's AudioController: keeps what is playing and the category volumes,
// so that the host can print them. It makes no sound.
using System.Collections.Generic;
using UnityEngine;

public class AudioController
{
    /// <summary>Stand-in's own: names played and not stopped, in the order first played.</summary>
    public static readonly List<string> Playing = new List<string>();
    /// <summary>Stand-in's own: every name played, in order.</summary>
    public static readonly List<string> Played = new List<string>();
    public static readonly Dictionary<string, float> CategoryVolumes = new Dictionary<string, float>();

    public static void Play(string audioID)
    {
        Played.Add(audioID);
        if (!Playing.Contains(audioID)) Playing.Add(audioID);
    }

    public static void Play(string audioID, Transform parent) => Play(audioID);
    public static void Play(string audioID, Vector3 worldPosition, Transform parent) => Play(audioID);
    public static void Stop(string audioID) => Playing.Remove(audioID);
    public static void Stop(string audioID, float fadeOut) => Playing.Remove(audioID);
    public static void SetCategoryVolume(string name, float volume) => CategoryVolumes[name] = volume;
}

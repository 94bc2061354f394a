// Test helper: starts scene 0 through the example's own start, with fresh PlayerPrefs and the
// statics that survive a scene load put back as at launch.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
    public static void Launch(int seed = 0, params (string key, object value)[] prefs)
    {
        string file = Path.Combine(Path.GetTempPath(), "getaway-test-" + Environment.ProcessId + ".txt");
        File.Delete(file);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", file);
        PlayerPrefs.Reload();
        foreach (var (key, value) in prefs)
            if (value is string text) PlayerPrefs.SetString(key, text);
            else PlayerPrefs.SetInt(key, (int)value);
        Time.timeScale = 1f;
        EndOfRound.panelToLoadOnRestart = PanelID.Splash;
        EndOfRound.restartDifficulty = 0;
        AudioController.Playing.Clear();
        AudioController.Played.Clear();
        Application.LastURL = null;
        Engine.Errors.Clear();
        Program.Start(seed);
    }

    public static string Run(string command) => Program.Run(command);

    public static void Frames(int n) => Engine.Frames(n);

    /// <summary>Menu, difficulty, intro and both tutorials: the round is running. Without traffic
    /// no oncoming car comes, so that no head-on crash ends a test about something else.</summary>
    public static void StartRound(string difficulty = "Easy", bool traffic = false)
    {
        Assert.Equal("clicked TapToPlay", Run("click TapToPlay"));
        Assert.Equal("clicked " + difficulty, Run("click " + difficulty));
        if (!traffic) EnemyManager.instance.maxObstacleCarsAtOnce = 0;
        Frames(260);
        if (Run("click Tutorial_1Close").StartsWith("clicked")) Run("click Tutorial_2Close");
    }

    /// <summary>Runs frames until the condition holds; false if it never does within the limit.</summary>
    public static bool Until(Func<bool> condition, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            Engine.Frame();
        }
        return condition();
    }

    public static string[] Panels => PanelManager.Instance.panels.Where(p => p.activeSelf).Select(p => p.name).ToArray();

    public static string Text(string name) => Engine.Find(name)?.GetComponent<UnityEngine.UI.Text>()?.text;

    public static void NoErrors() => Assert.Empty(Engine.Errors.Select(e => e.ToString()));
}

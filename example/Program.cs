// The start: builds scene 0 on the stand-in engine and runs the game on typed commands, one a line.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        // The seed defaults to 0. The loop stops one short of the last argument, so a trailing
        // "--seed" with no value after it is ignored. A later "--seed" pair overrides an earlier
        // one.
        int seed = 0;
        for (int i = 0; i + 1 < args.Length; i++)
            if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
        // The scene is built and one frame has run before the prompt appears, so the first command
        // acts on a loaded scene.
        Start(seed);
        Console.WriteLine("scene 0 loaded; commands: frames N, click NAME, press NAME, release NAME, swipe left|right, drag DX DY, slide NAME VALUE, show, quit");
        string line;
        // Reading stops at end of input, when ReadLine returns null, or at a "quit" line. Blank
        // lines are skipped, so Run always gets at least one word.
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            if (line.Trim() != "") Console.WriteLine(Run(line));
        }
        return 0;
    }

    /// <summary>Registers scene 0 and loads it, as Unity does at launch.</summary>
    public static void Start(int seed)
    {
        // Seeding happens before the scene is built, so everything drawn from UnityEngine.Random,
        // during Build and in later frames, starts from the same state for a given seed.
        UnityEngine.Random.InitState(seed);
        // Scene 0 is registered before LoadFirstScene runs, and one frame is run after the load.
        Engine.RegisterScene(0, SceneZero.Build);
        Engine.LoadFirstScene();
        Engine.Frame();
    }

    /// <summary>Runs one command and returns what it prints.</summary>
    public static string Run(string line)
    {
        // RemoveEmptyEntries lets the words be separated by any number of spaces.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (w[0])
        {
            case "frames":
                Engine.Frames(int.Parse(w[1]));
                return $"ran {w[1]} frames";
            case "click":
                // When Click fails, taker tells a tap caught by another object (such as a lock
                // drawn over a button) apart from a name with no button.
                if (Engine.Click(w[1], out GameObject taker)) return $"clicked {w[1]}";
                return taker != null ? $"{taker.name} took the tap on {w[1]}" : $"no active button {w[1]}";
            case "press":
            case "release":
                // Press and release share one call; the bool is true for press and false for
                // release.
                return Engine.Press(w[1], w[0] == "press") ? $"{(w[0] == "press" ? "pressed" : "released")} {w[1]}" : $"no active object {w[1]}";
            case "swipe":
                // Any word other than "left" counts as right. For left, dx = -1: the finger starts
                // at 0.7 of the width and moves -0.4 of it to 0.3. Right mirrors this, from 0.3 to
                // 0.7, at half height over five steps.
                float dx = w[1] == "left" ? -1 : 1;
                Drag(new Vector2(Screen.width * (0.5f - 0.2f * dx), Screen.height * 0.5f), new Vector2(dx * Screen.width * 0.4f, 0), 5);
                return $"swiped {w[1]}";
            case "drag":
                // The drag starts at 0.3 of the width and half the height, and moves by the typed
                // offsets in ten steps.
                Drag(new Vector2(Screen.width * 0.3f, Screen.height * 0.5f), new Vector2(float.Parse(w[1]), float.Parse(w[2])), 10);
                return $"dragged {w[1]} {w[2]}";
            case "slide":
                // When Find returns null, the null-conditional gives null, so a missing object and
                // one without a Slider both reach the message below.
                var slider = Engine.Find(w[1])?.GetComponent<Slider>();
                if (slider == null) return $"no active slider {w[1]}";
                slider.value = float.Parse(w[2]);
                // This prints the value read back from the slider, not the typed text.
                return $"{w[1]} = {slider.value}";
            case "show":
                return Show();
            default:
                return $"unknown command {w[0]}";
        }
    }

    /// <summary>A finger put down, moved in equal steps over the frames, then lifted.</summary>
    static void Drag(Vector2 from, Vector2 by, int steps)
    {
        // The loop runs steps + 1 frames: i = 0 puts the finger at from, and i = steps puts it at
        // from + by. With steps 5 and a move of 100, the finger goes 20 pixels a frame.
        for (int i = 0; i <= steps; i++)
        {
            Input.SetFinger(from + by * ((float)i / steps));
            Engine.Frame();
        }
        // A null finger lifts it; then two frames run with no finger down before the next command.
        Input.SetFinger(null);
        Engine.Frames(2);
    }

    public static string Show()
    {
        // Only objects active in the hierarchy give texts. Panels are filtered by activeSelf,
        // their own flag.
        var scene = Engine.SceneObjects.Where(g => g.activeInHierarchy).ToList();
        var panels = PanelManager.Instance.panels.Where(p => p.activeSelf).Select(p => p.name);
        var texts = scene.Select(g => g.GetComponent<Text>()).Where(t => t != null).Select(t => $"{t.gameObject.name}={t.text}");
        var player = Player.instance;
        var enemies = EnemyManager.instance;
        var shoot = ShootModeManager.instance;
        // Each part becomes one output line. Newlines in FPS labels are replaced so each label
        // stays on that line.
        return string.Join("\n",
            "panels: " + string.Join(", ", panels),
            "texts: " + string.Join(" | ", texts),
            $"player: position {player.root.position} health {player.health} gameStarted {player.gameStarted} isDead {player.isDead}",
            $"enemies: {enemies.enemies.Count} [{string.Join(", ", enemies.enemies.Select(e => e.health))}] obstacle cars: {enemies.obstacleCars.Count} spawned: {enemies.enemiesSpawned} killed: {enemies.enemiesKilled}",
            $"shoot mode: started {shoot.shootModeStarted} finished {shoot.shootModeFinished}",
            $"time scale: {Time.timeScale}",
            "audio playing: " + string.Join(", ", AudioController.Playing),
            $"cash: {CashManager.instance.cash} xp: {ExperienceManager.instance.experience} level: {ExperienceManager.instance.level}",
            "last address: " + (Application.LastURL ?? "none"),
            "fps labels: " + (GUI.Labels.Count == 0 ? "none" : string.Join(" / ", GUI.Labels.Select(l => l.Replace("\n", " ")))));
    }
}

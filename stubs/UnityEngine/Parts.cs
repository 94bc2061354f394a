// Stand-in for the Unity engine's parts that keep state for the scripts: Time, Input, Debug, the
// inspector attributes, Camera, Light, RenderSettings, Screen, Animator, ParticleSystem, colliders
// and raycasts, PlayerPrefs, Resources, Application, SceneManager, AudioMixer, GUI and iOS.
// Written from the game's calls; nothing is drawn, heard or simulated beyond what they read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        internal static double timeAsDouble;
        /// <summary>
        /// Simply the scaled total time, not Unity's value, which moves in whole fixed-timestep
        /// steps.
        /// </summary>
        public static float fixedTime => (float)timeAsDouble;
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            // Every frame lasts exactly Engine.FrameStep, so realtimeSinceStartup also counts
            // frames rather than wall-clock time as in Unity.
            unscaledDeltaTime = Engine.FrameStep;
            deltaTime = Engine.FrameStep * timeScale;
            timeAsDouble += deltaTime;
            realtimeSinceStartup += Engine.FrameStep;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public float deltaTime;
        public TouchPhase phase;
    }

    /// <summary>Input as the host sets it before each frame: one finger. The host has no mouse.</summary>
    public static class Input
    {
        public static Touch[] touches { get; private set; } = new Touch[0];
        public static int touchCount => touches.Length;
        public static Vector3 mousePosition => Vector3.zero;
        static Vector2? fingerLast;
        static Vector2? fingerNext;

        /// <summary>Host: where the one finger is this frame (null: lifted).</summary>
        public static void SetFinger(Vector2? position) => fingerNext = position;

        internal static void BeginFrame()
        {
            if (fingerNext != null)
            {
                var pos = fingerNext.Value;
                var phase = fingerLast == null ? TouchPhase.Began : TouchPhase.Moved;
                touches = new[] { new Touch { position = pos, deltaTime = Engine.FrameStep, phase = phase } };
            }
            else if (fingerLast != null)
                touches = new[] { new Touch { position = fingerLast.Value, deltaTime = Engine.FrameStep, phase = TouchPhase.Ended } };
            else touches = new Touch[0];
            fingerLast = fingerNext;
        }

        /// <summary>
        /// Always false, while Unity by default also reports the first touch as mouse button 0.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axis) => 0f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }

    public static class Screen
    {
        /// <summary>
        /// Fixed values; Unity reports the actual display.
        /// </summary>
        public const int width = 1920;
        public const int height = 1080;
        public const float dpi = 400f;
    }

    public static class RenderSettings
    {
        public static Color fogColor;
        public static float fogStartDistance, fogEndDistance;
    }

    public class Light : Behaviour { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f, farClipPlane = 1000f;
        public Color backgroundColor;

        public static Camera main => Engine.components.OfType<Camera>()
            .FirstOrDefault(c => c.enabled && !c.destroyed && c.CompareTag("MainCamera") && c.gameObject.inScene && c.gameObject.activeInHierarchy);

        float HalfHeight => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        const float Aspect = (float)Screen.width / Screen.height;

        public Ray ViewportPointToRay(Vector3 p)
        {
            var local = new Vector3((p.x - 0.5f) * 2f * HalfHeight * Aspect, (p.y - 0.5f) * 2f * HalfHeight, 1f);
            // The ray starts at the camera position, whereas Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            if (Mathf.Abs(l.z) < 1e-6f) return new Vector3(0.5f, 0.5f, 0);
            return new Vector3(l.x / (l.z * HalfHeight * Aspect) * 0.5f + 0.5f, l.y / (l.z * HalfHeight) * 0.5f + 0.5f, l.z);
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    /// <summary>An animation event: at time, the function is sent to the animator's object.</summary>
    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    /// <summary>Keeps parameters and triggers; states, trigger transitions and one clip come from the scene.</summary>
    public class Animator : Behaviour
    {
        public List<string> states = new List<string>();
        public List<string> transitionTriggers = new List<string>();
        public List<string> transitionStates = new List<string>();
        public string clipTrigger;
        public List<AnimationEvent> clip = new List<AnimationEvent>();
        internal string currentState;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>Stand-in's own: every trigger set so far, in order.</summary>
        public readonly List<string> triggers = new List<string>();
        float clipTime = -1f;
        int nextEvent;

        /// <summary>
        /// Uses string.GetHashCode, which .NET Core varies between runs, so these hashes match
        /// Unity's only by chance and stay stable only within one run.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();
        public bool HasState(int layer, int hash) => states.Any(s => StringToHash(s) == hash);
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { state = currentState ?? states.FirstOrDefault() };
        public void SetFloat(string name, float v) => floats[name] = v;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetBool(string name, bool v) => bools[name] = v;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;

        /// <summary>
        /// A trigger switches state at once and is never left pending or reset, unlike Unity, where
        /// it waits to be consumed by a transition.
        /// </summary>
        public void SetTrigger(string name)
        {
            triggers.Add(name);
            int i = transitionTriggers.IndexOf(name);
            if (i >= 0) currentState = transitionStates[i];
            if (name == clipTrigger) { clipTime = 0f; nextEvent = 0; }
        }

        internal static void StepAll(float dt)
        {
            foreach (var a in Engine.components.OfType<Animator>().Where(a => a.clipTime >= 0 && a.enabled && a.gameObject.inScene).ToList())
            {
                a.clipTime += dt;
                while (a.clipTime >= 0 && a.nextEvent < a.clip.Count && a.clip[a.nextEvent].time <= a.clipTime)
                    a.gameObject.SendMessage(a.clip[a.nextEvent++].functionName);
                if (a.nextEvent >= a.clip.Count) a.clipTime = -1f;
            }
        }
    }

    public class ParticleSystem : Behaviour
    {
        [SerializeField] internal bool emitting = true;

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get => system.emitting; set => system.emitting = value; }
        }

        public EmissionModule emission => new EmissionModule { system = this };
    }

    public class Collider : Component
    {
        [SerializeField] internal bool enabledField = true;
        public bool enabled { get => enabledField; set => enabledField = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 r = t.right, u = t.up, f = t.forward, h = size * 0.5f;
                var ext = new Vector3(
                    Mathf.Abs(r.x) * h.x + Mathf.Abs(u.x) * h.y + Mathf.Abs(f.x) * h.z,
                    Mathf.Abs(r.y) * h.x + Mathf.Abs(u.y) * h.y + Mathf.Abs(f.y) * h.z,
                    Mathf.Abs(r.z) * h.x + Mathf.Abs(u.z) * h.y + Mathf.Abs(f.z) * h.z);
                return new Bounds(t.TransformPoint(center), ext * 2f);
            }
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
        public float distance;
    }

    /// <summary>
    /// Tests each collider's world axis-aligned bounds, so a rotated box is hit wherever its
    /// enclosing box is, not by its own shape as in Unity.
    /// </summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (var c in Engine.components.OfType<Collider>())
            {
                if (!c.enabled || c.destroyed || !c.gameObject.inScene || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.bounds.IntersectRay(ray, out float d) && d <= maxDistance && d < best)
                {
                    best = d;
                    hit = new RaycastHit { point = ray.GetPoint(d), collider = c, distance = d };
                }
            }
            return hit.collider != null;
        }
    }

    /// <summary>PlayerPrefs in a plain text file: $PLAYERPREFS_FILE, else a file in the user's data folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        public static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string p && p != ""
            ? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "getaway-standin", "PlayerPrefs.txt");

        static Dictionary<string, string> Values()
        {
            if (values != null) return values;
            values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
                }
            return values;
        }

        /// <summary>
        /// Each write rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, string value)
        {
            Values()[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, values.Select(kv => kv.Key + "\t" + kv.Value.Replace("\n", "\\n")));
        }

        /// <summary>Stand-in's own: forget what was read, so the file is read again (a new run).</summary>
        public static void Reload() => values = null;

        /// <summary>
        /// Ints and strings share one store, so GetString on a key set by SetInt returns its
        /// digits, where Unity returns the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Values().TryGetValue(key, out var v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static string GetString(string key, string defaultValue = "") => Values().TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Sprite : Object { }

    /// <summary>Loads from the Resources folder that the game ships beside the program.</summary>
    public static class Resources
    {
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            if (string.IsNullOrEmpty(path)) return null;
            string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null) return null;
            // Only TextAsset and Sprite come back; any other type gives null even when the file
            // exists, and a Sprite holds no image.
            Object asset = typeof(T) == typeof(TextAsset) ? new TextAsset { text = File.ReadAllText(file) }
                : typeof(T) == typeof(Sprite) ? new Sprite() : null;
            if (asset != null) asset.name = Path.GetFileNameWithoutExtension(file);
            return asset as T;
        }

        public static void UnloadAsset(Object asset)
        {
            if (asset != null) asset.destroyed = true;
        }
    }

    public static class Application
    {
        public static int targetFrameRate;
        /// <summary>Stand-in's own: the last address opened.</summary>
        public static string LastURL;

        /// <summary>
        /// Prints the address instead of opening it.
        /// </summary>
        public static void OpenURL(string url)
        {
            LastURL = url;
            Console.WriteLine("OpenURL: " + url);
        }
    }

    public class GUIStyle
    {
        public int fontSize;
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin { get; } = new GUISkin();
        /// <summary>Stand-in's own: the labels drawn in the last OnGUI pass.</summary>
        public static List<string> Labels { get; private set; } = new List<string>();
        static List<string> drawing = new List<string>();

        internal static void BeginPass() => drawing = new List<string>();
        internal static void EndPass() => Labels = drawing;

        /// <summary>
        /// Keeps only the text; position and style are ignored.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => drawing.Add(text);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int index) => Engine.RequestLoad(index);
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the values of the parameters the mixer exposes.</summary>
    public class AudioMixer : Object
    {
        public readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        public AudioMixer(params string[] parameters)
        {
            foreach (var p in parameters) exposed[p] = 0f;
        }

        public bool SetFloat(string name, float value)
        {
            if (name == null || !exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }
    }
}

namespace UnityEngine.iOS
{
    public enum DeviceGeneration { Unknown, iPhone6, iPhone7, iPhoneX, iPadPro10Inch2Gen }
}

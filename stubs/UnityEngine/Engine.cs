// Stand-in for the Unity engine's player loop. Not a Unity API: the stand-in's own host-facing part
// (register a scene builder, load it, run one frame, inject input, press or click UI objects) and
// the lifecycle, coroutines, Instantiate's copy rules, destruction, scene loading and trigger
// messages that it runs, as Unity would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameStep = 1f / 60f;

        internal static int nextId;
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool building;
        static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
        static int? sceneToLoad;
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        /// <summary>Exceptions thrown by the game's scripts, logged and passed over as Unity does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        // ---- host-facing ----

        public static void RegisterScene(int index, Action builder) => builders[index] = builder;

        /// <summary>Builds scene 0 now and starts its lifecycle, as Unity does at launch.</summary>
        public static void LoadFirstScene()
        {
            sceneToLoad = 0;
            LoadPending();
        }

        /// <summary>Marks a built GameObject as a prefab: outside the scene, no messages.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.prefab = true;
            return go;
        }

        /// <summary>Runs one frame: Start, Update, coroutines, tweens, triggers, OnGUI, destruction, scene load.</summary>
        public static void Frame()
        {
            // Unlike Unity's player loop, no FixedUpdate or LateUpdate is ever called here.
            // Trigger messages are worked out once per frame, after Update, coroutines and tweens,
            // whereas Unity sends them in the physics step before Update.
            Time.Advance();
            Input.BeginFrame();
            StartPending();
            foreach (var mb in Live().ToList())
                if (mb.live && mb.started) Call(mb, "Update");
            foreach (var c in coroutines.ToList())
                if (!c.done && c.lastFrame < Time.frameCount && Ready(c)) Advance(c);
            coroutines.RemoveAll(c => c.done);
            DG.Tweening.DOTween.Step(Time.deltaTime);
            Animator.StepAll(Time.deltaTime);
            StartPending();
            Triggers();
            GUI.BeginPass();
            foreach (var mb in Live().ToList()) if (mb.live) Call(mb, "OnGUI");
            GUI.EndPass();
            DestroyPending();
            LoadPending();
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        /// <summary>The active scene GameObject named so, or null.</summary>
        public static GameObject Find(string name) =>
            all.FirstOrDefault(g => g.name == name && g.inScene && g.activeInHierarchy);

        public static IEnumerable<GameObject> SceneObjects => all.Where(g => g.inScene).ToList();

        /// <summary>Clicks the active button so named where it lies; false when there is none, or when
        /// the topmost raycast target there, <paramref name="takenBy"/>, is not the button's.</summary>
        public static bool Click(string name, out GameObject takenBy)
        {
            // Only the button's enabled flag is checked here. Unity's Button also ignores a click
            // unless it is interactable.
            var b = all.Where(g => g.name == name && g.inScene && g.activeInHierarchy)
                .Select(g => g.GetComponent<Button>()).FirstOrDefault(x => x != null && x.enabled);
            takenBy = b == null ? null : TopmostAt(b.transform as RectTransform);
            if (b == null || takenBy != null && takenBy.transform.GetComponentInParent<Button>() != b) return false;
            Guard(() => b.onClick.Invoke());
            return true;
        }

        /// <summary>The last drawn active Graphic (a raycast target) whose anchors, taken as a screen
        /// rect, hold the centre of the given rect; null when the rect has no area or nothing is there.</summary>
        static GameObject TopmostAt(RectTransform place)
        {
            // Hit testing here takes each RectTransform's anchors as its screen rectangle and
            // ignores offsets. Unity's graphic raycaster instead tests the rect as it is drawn.
            if (place == null || place.anchorMin.x >= place.anchorMax.x || place.anchorMin.y >= place.anchorMax.y) return null;
            Vector2 point = (place.anchorMin + place.anchorMax) * 0.5f;
            GameObject top = null;
            void Walk(Transform t)
            {
                if (!t.gameObject.activeSelf) return;
                if (t is RectTransform r && r.GetComponent<Graphic>() is Graphic g && g.enabled && r.anchorMin.x <= point.x && point.x <= r.anchorMax.x
                    && r.anchorMin.y <= point.y && point.y <= r.anchorMax.y) top = t.gameObject;
                foreach (var child in t.children) Walk(child);
            }
            foreach (var root in all.Where(g => g.inScene && g.transform.parent == null)) Walk(root.transform);
            return top;
        }

        public static bool Press(string name, bool down)
        {
            var go = Find(name);
            if (go == null) return false;
            // Pointer events go straight to the named object's own handlers, with no raycast.
            // Unity's event system would instead deliver them to the first handler found walking
            // up from the hit object.
            foreach (var c in go.components.ToList())
            {
                if (down && c is IPointerDownHandler d) Guard(() => d.OnPointerDown(new PointerEventData()));
                if (!down && c is IPointerUpHandler u) Guard(() => u.OnPointerUp(new PointerEventData()));
            }
            return true;
        }

        // ---- lifecycle ----

        /// <summary>Start, once, for live behaviours that have not had it: before Update, and before
        /// the first trigger message of an object created this frame, as Unity does.</summary>
        static void StartPending()
        {
            foreach (var mb in Live().Where(m => !m.started).ToList())
                if (mb.live && !mb.started) { mb.started = true; Call(mb, "Start"); }
        }

        static IEnumerable<MonoBehaviour> Live() => components.OfType<MonoBehaviour>().Where(m => m.live);

        internal static void Register(Component c) => components.Add(c);

        internal static void RefreshTree(GameObject go)
        {
            if (building || !go.inScene) return;
            var list = new List<MonoBehaviour>();
            void Walk(Transform t)
            {
                list.AddRange(t.gameObject.components.OfType<MonoBehaviour>());
                foreach (var ch in t.children) Walk(ch);
            }
            Walk(go.transform);
            foreach (var mb in list.OrderBy(m => m.id)) Refresh(mb);
        }

        internal static void Refresh(MonoBehaviour mb)
        {
            if (building || mb.destroyed || !mb.gameObject.inScene) return;
            bool active = mb.gameObject.activeInHierarchy;
            if (active && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            if (mb.destroyed) return;
            bool shouldLive = mb.gameObject.activeInHierarchy && mb.enabledField && mb.awoken;
            if (shouldLive && !mb.live) { mb.live = true; Call(mb, "OnEnable"); }
            else if (!shouldLive && mb.live) { mb.live = false; Call(mb, "OnDisable"); }
            if (!mb.gameObject.activeInHierarchy) StopAll(mb);
        }

        static void StopAll(MonoBehaviour mb)
        {
            foreach (var c in coroutines) if (c.owner == mb) c.done = true;
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Calls a message by name, private or not, the most derived declaration.</summary>
        internal static void Call(MonoBehaviour mb, string name, object[] args = null)
        {
            var key = (mb.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = mb.GetType(); t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                methods[key] = m;
            }
            if (m == null) return;
            var parameters = m.GetParameters().Length == 0 ? null : args ?? new object[] { null };
            Guard(() => m.Invoke(mb, parameters));
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Errors.Add(e);
                Console.Error.WriteLine("Exception: " + e);
            }
        }

        // ---- coroutines ----

        static bool Ready(Coroutine c) =>
            c.realtime ? Time.realtimeSinceStartup >= c.waitUntil - 1e-6 : Time.timeAsDouble >= c.waitUntil - 1e-6;

        internal static void Advance(Coroutine c)
        {
            c.lastFrame = Time.frameCount;
            c.waitUntil = 0;
            c.realtime = false;
            while (!c.done && c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more = false;
                try { more = top.MoveNext(); }
                catch (Exception e) { Guard(() => throw e); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: c.waitUntil = Time.timeAsDouble + w.seconds; return;
                    case WaitForSecondsRealtime w: c.realtime = true; c.waitUntil = Time.realtimeSinceStartup + w.seconds; return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    // Any yielded value not matched above, null included, resumes on the next
                    // frame.
                    default: return;
                }
            }
            c.done = true;
        }

        // ---- Instantiate: Unity's copy rules ----

        internal static T Instantiate<T>(T original, Transform parent, bool place, Vector3 pos, Quaternion rot) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            var order = new List<(Component from, Component to)>();
            GameObject Copy(GameObject g, Transform newParent)
            {
                var n = new GameObject(g.name) { tag = g.tag, layer = g.layer, activeSelfField = g.activeSelfField };
                if (g.transform is RectTransform)
                {
                    n.components.Clear();
                    components.Remove(n.transform);
                    n.Attach(new RectTransform());
                }
                map[g] = n;
                map[g.transform] = n.transform;
                order.Add((g.transform, n.transform));
                n.transform.parentField = newParent;
                newParent?.children.Add(n.transform);
                n.transform.localPos = g.transform.localPos;
                n.transform.localRot = g.transform.localRot;
                foreach (var c in g.components.Where(c => !(c is Transform) && !c.destroyed))
                {
                    var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.Attach(nc);
                    map[c] = nc;
                    order.Add((c, nc));
                }
                foreach (var ch in g.transform.children) Copy(ch.gameObject, n.transform);
                return n;
            }
            bool was = building;
            building = true;
            var root = Copy(source, null);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in order) CopyFields(from, to, from.GetType(), map);
            if (place) { root.transform.localPos = pos; root.transform.localRot = rot; }
            if (parent != null)
            {
                root.transform.parentField = parent;
                parent.children.Add(root.transform);
                if (!place) { root.transform.localPos = source.transform.localPos; root.transform.localRot = source.transform.localRot; }
            }
            building = was;
            RefreshTree(root);
            return (T)map[original];
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f) || !Copyable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
                }
        }

        static bool Copyable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
            (t.IsValueType && t.Namespace == "UnityEngine") || (t.IsValueType && t.IsDefined(typeof(SerializableAttribute))) ||
            (t.IsArray && Copyable(t.GetElementType())) ||
            (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Copyable(t.GetGenericArguments()[0])) ||
            (t.IsClass && t.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(int).Assembly);

        static object CopyValue(object v, Type t, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map), i);
                return na;
            }
            if (v is IList l && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in l) nl.Add(CopyValue(x, t.GetGenericArguments()[0], map));
                return nl;
            }
            if (t.IsClass && t != typeof(string))
            {
                var n = Activator.CreateInstance(t, true);
                CopyFields(v, n, t, map);
                return n;
            }
            if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Namespace != "UnityEngine")
            {
                object n = Activator.CreateInstance(t);
                CopyFields(v, n, t, map);
                return n;
            }
            return v;
        }

        // ---- destruction and scenes ----

        internal static void DestroyPending()
        {
            while (destroyQueue.Count > 0)
            {
                var o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (var ch in g.transform.children.ToList()) DestroyNow(ch.gameObject);
                foreach (var c in g.components.ToList()) DestroyNow(c);
                g.transform.parentField?.children.Remove(g.transform);
                g.destroyed = true;
                all.Remove(g);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
                    if (mb.awoken) Call(mb, "OnDestroy");
                    StopAll(mb);
                }
                c.destroyed = true;
                if (!(c is Transform)) c.gameObject.components.Remove(c);
                components.Remove(c);
            }
            else o.destroyed = true;
        }

        internal static void RequestLoad(int index) => sceneToLoad = index;

        static void LoadPending()
        {
            if (sceneToLoad == null) return;
            int index = sceneToLoad.Value;
            sceneToLoad = null;
            foreach (var g in all.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
            coroutines.Clear();
            touching.Clear();
            DG.Tweening.DOTween.KillAll();
            building = true;
            try { builders[index](); }
            finally { building = false; }
            foreach (var mb in components.OfType<MonoBehaviour>().OrderBy(m => m.id).ToList()) Refresh(mb);
        }

        // ---- trigger messages ----

        static void Triggers()
        {
            // Here any two enabled, active colliders under different roots whose bounding boxes
            // overlap form a pair, with no isTrigger or Rigidbody check. Unity tests the real
            // shapes and sends trigger messages only when a trigger and a Rigidbody are involved.
            var cols = components.OfType<Collider>().Where(c => c.enabled && !c.destroyed && c.gameObject.inScene && c.gameObject.activeInHierarchy).ToList();
            var boxes = cols.Select(c => c.bounds).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                    if (boxes[i].Intersects(boxes[j]) && cols[i].transform.root != cols[j].transform.root)
                        now.Add(cols[i].id < cols[j].id ? (cols[i], cols[j]) : (cols[j], cols[i]));
            foreach (var p in now) Send(p, touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var p in touching.Where(p => !now.Contains(p)).ToList())
                if (cols.Contains(p.Item1) && cols.Contains(p.Item2)) Send(p, "OnTriggerExit");
            touching = now;
        }

        static void Send((Collider a, Collider b) p, string message)
        {
            foreach (var (self, other) in new[] { (p.a, p.b), (p.b, p.a) })
                if (!self.destroyed && !other.destroyed && self.gameObject.activeInHierarchy)
                    foreach (var mb in self.gameObject.components.OfType<MonoBehaviour>().Where(m => m.awoken).ToList())
                        Call(mb, message, new object[] { other });
        }
    }
}

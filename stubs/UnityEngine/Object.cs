// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour and coroutines. Written from the game's calls; the lifecycle and the
// copy rules of Instantiate live in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model. A destroyed Object compares equal to null and is false as a
    /// bool, and Destroy only adds the object to Engine's queue. A GameObject keeps its components
    /// in a list that GetComponent searches in order. Transform composes position and rotation
    /// through its parents. MonoBehaviour coroutines are stacks of enumerators handed to Engine.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;
        internal readonly int id = ++Engine.nextId;

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => id;
        /// <summary>
        /// Gives only the name, where Unity adds the type in parentheses.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object o)
        {
            if (!Dead(o) && !Engine.destroyQueue.Contains(o)) Engine.destroyQueue.Add(o);
        }

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Instantiate(original, null, true, position, rotation);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool prefab;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            Engine.all.Add(this);
            var t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(t);
            foreach (var c in components.Where(c => c != typeof(RectTransform))) AddComponent(c);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            // The name is copied once here, so renaming the GameObject later leaves its
            // components' names unchanged; in Unity a component's name is always its GameObject's
            // name.
            c.name = name;
            components.Add(c);
            if (c is Transform t) transform = t;
            Engine.Register(c);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => !destroyed && !transform.root.gameObject.prefab;

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) Engine.Refresh(mb);
            return c;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();
        public bool CompareTag(string t) => tag == t;

        /// <summary>
        /// A tag nobody uses gives null in this stub, unlike Unity, which throws for a tag that is
        /// not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.all.FirstOrDefault(g => g.tag == tag && g.inScene && g.activeInHierarchy);

        public void SendMessage(string method, object value = null)
        {
            foreach (var mb in components.OfType<MonoBehaviour>().ToList())
                Engine.Call(mb, method, value == null ? null : new[] { value });
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public bool CompareTag(string t) => gameObject.tag == t;

        public T GetComponent<T>()
        {
            foreach (var c in gameObject.components) if (c is T t && !c.destroyed) return t;
            return default;
        }

        /// <summary>
        /// Walks up through inactive objects too, unlike Unity, which by default skips inactive
        /// GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeInHierarchy) return;
                foreach (var c in t.gameObject.components) if (c is T x && !c.destroyed) list.Add(x);
                foreach (var ch in t.children) Walk(ch);
            }
            Walk(transform);
            return list.ToArray();
        }
    }

    public class Transform : Component
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }

        public Vector3 position
        {
            // This Transform keeps no scale, so positions are composed from rotation and offset
            // only, where Unity also applies the parents' scale; TransformPoint below does the
            // same.
            get => parentField == null ? localPos : parentField.position + parentField.rotation * localPos;
            set => localPos = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * (value - parentField.position);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRot : parentField.rotation * localRot;
            set => localRot = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => parentField; set => SetParent(value); }
        public Transform root => parentField == null ? this : parentField.root;
        public Transform FindChild(string n) => children.FirstOrDefault(c => c.name == n);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            Engine.RefreshTree(gameObject);
        }

        public void Rotate(float x, float y, float z) => localRot = localRot * Quaternion.Euler(x, y, z);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 target)
        {
            Vector3 dir = target - position;
            if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir);
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax;
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (this is MonoBehaviour mb) Engine.Refresh(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy || destroyed)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            Engine.coroutines.Add(c);
            Engine.Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine c)
        {
            if (c != null) c.done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Engine.coroutines) if (c.owner == this && c.stack.Contains(routine)) c.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double waitUntil;
        internal bool realtime, done;
        internal int lastFrame = -1;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }
}

// Stand-in for the Unity engine's object model: objects, components, the transform tree and the
// frame loop. Nothing is rendered; positions are plain offsets without rotation or scale.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        internal bool destroyed;

        // Unity destroys at the end of the frame; here it happens at once.
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                go.Kill();
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                c.Kill();
            }
        }

        // Copies the object tree with its components' fields; the copies' Awake runs afterwards.
        public static GameObject Instantiate(GameObject original)
        {
            List<MonoBehaviour> woken = new List<MonoBehaviour>();
            GameObject copy = original.Copy(null, woken);
            copy.name = original.name + "(Clone)";
            // Awake runs for every copied behaviour, even on a copy that is inactive, whereas
            // Unity runs Awake only once the object is active in the hierarchy.
            foreach (MonoBehaviour b in woken) b.Call("Awake");
            return copy;
        }

        internal Object Clone() => (Object)MemberwiseClone();

        // A destroyed object compares equal to null, as in Unity.
        private static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => a is null || b is null ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (Type t in types) AddComponent(t);
        }

        /// <summary>
        /// Only the flag changes; Unity also runs Awake on first activation and sends OnEnable or
        /// OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Awake runs at once, as Unity does.
            if (c is MonoBehaviour b)
            {
                MonoBehaviour.Live.Add(b);
                // This happens even on an inactive object, where Unity would wait until the object
                // becomes active.
                b.Call("Awake");
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            // This tests activeSelf only, so an active object under an inactive parent is still
            // searched; Unity checks activeInHierarchy and would skip it.
            if (!includeInactive && !activeSelf) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Collect(found, includeInactive);
        }

        internal void Kill()
        {
            destroyed = true;
            // No OnDestroy message is sent, while Unity calls OnDestroy on the behaviours of a
            // destroyed object that had been active.
            foreach (Component c in components) c.Kill();
            foreach (Transform child in transform.children) child.gameObject.Kill();
        }

        internal GameObject Copy(Transform parent, List<MonoBehaviour> woken)
        {
            GameObject go = (GameObject)Clone();
            go.components = new List<Component>();
            foreach (Component c in components)
            {
                // The clone is shallow, so lists, arrays and references to objects inside the
                // copied tree still point at the original's; Unity deep-copies serialized fields
                // and remaps references within the tree to the new copies.
                Component cc = (Component)c.Clone();
                cc.gameObject = go;
                go.components.Add(cc);
                if (cc is Transform t)
                {
                    t.parentTransform = null;
                    t.children = new List<Transform>();
                    go.transform = t;
                }
                else if (cc is MonoBehaviour b)
                {
                    b.started = false;
                    MonoBehaviour.Live.Add(b);
                    woken.Add(b);
                }
            }
            go.transform.SetParent(parent, false);
            foreach (Transform child in transform.children) child.gameObject.Copy(go.transform, woken);
            return go;
        }
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        // As in Unity, a destroyed component can't be used.
        public GameObject gameObject
        {
            get => destroyed ? throw new MissingReferenceException("The " + GetType().Name + " has been destroyed.") : _gameObject;
            internal set => _gameObject = value;
        }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public bool CompareTag(string value) => gameObject.CompareTag(value);

        internal virtual void Kill() => destroyed = true;
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays) position = world;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // Every behaviour in the scene, in the order it was made.
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        // Unity's messages (Awake, Start, Update) are found by name, whatever their access.
        internal void Call(string message)
        {
            if (!Messages.TryGetValue((GetType(), message), out MethodInfo m))
            {
                for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(GetType(), message)] = m;
            }
            try { m?.Invoke(this, null); }
            // As in Unity, an exception is logged and the loop goes on.
            catch (TargetInvocationException e) { System.Console.WriteLine(GetType().Name + "." + message + ": " + e.InnerException); }
        }

        internal override void Kill()
        {
            base.Kill();
            Live.Remove(this);
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public static class Time
    {
        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        // One frame: Start once for each new active behaviour, then Update for every active one.
        public static void Step(float seconds = 0.02f)
        {
            frameCount++;
            time += seconds;
            deltaTime = seconds;
            // Only Start and Update are called; FixedUpdate, LateUpdate and Unity's other
            // per-frame messages never run here.
            foreach (MonoBehaviour b in MonoBehaviour.Live.ToArray())
                if (Runs(b) && !b.started) { b.started = true; b.Call("Start"); }
            foreach (MonoBehaviour b in MonoBehaviour.Live.ToArray())
                if (Runs(b)) b.Call("Update");
        }

        private static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
    }
}

// Stand-in for the Unity 5 engine: objects, components, scene and player loop (UnityEngine).
// Plain code written from the game's calls; the host drives it through the static class Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's object model and player loop. A destroyed Object compares equal to
    /// null. A GameObject holds its Transform first and then its other components. The static
    /// Engine keeps the scene roots, sends each frame's messages by reflection, advances coroutines
    /// and applies queued destroys at the end of Step. Activation changes and AddComponent go
    /// through Refresh and RefreshBehaviour, which send Awake, OnEnable and OnDisable to objects in
    /// the scene. Instantiate copies an object tree and its serialized fields, and points
    /// references inside the copied tree at their copies.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    /// <summary>Base of everything the engine owns. A destroyed object compares equal to null and is false.</summary>
    public class Object
    {
        internal string _name = "";
        [NonSerialized] internal bool _destroyed;

        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject._name : _name;
            set { if (this is Component c && c.gameObject is not null) c.gameObject._name = value; else _name = value; }
        }

        public static implicit operator bool(Object o) => o is not null && !o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) { if (obj is not null) Engine.PendingDestroy.Add(obj); }
        public static Object Instantiate(Object original) => Engine.Instantiate(original, null);
        /// <summary>
        /// The rotation argument is ignored here, unlike Unity, which gives the clone that
        /// rotation; only the position reaches the copy.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Instantiate(original, position);
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjectsOfType<T>();

        internal Object ShallowCopy() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal bool _active = true;
        internal bool _isPrefab;
        internal readonly List<Component> components = new List<Component>();
        private Transform _transform;

        public GameObject(string name) : this(name, new Transform()) { Engine.Roots.Add(this); }

        internal GameObject(string name, Transform transform)
        {
            _name = name;
            SetTransform(transform);
            components.Add(transform);
        }

        public Transform transform => _transform;
        public bool activeSelf => _active;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = _transform; t is not null; t = t._parent)
                    if (!t.gameObject._active) return false;
                return true;
            }
        }

        internal bool InScene
        {
            get
            {
                var t = _transform;
                while (t._parent is not null) t = t._parent;
                return !t.gameObject._isPrefab && !t.gameObject._destroyed;
            }
        }

        internal void SetTransform(Transform t) { _transform = t; t.gameObject = this; }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform)) return _transform as RectTransform ?? ReplaceTransform();
            if (type == typeof(Transform)) return _transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour b) Engine.RefreshBehaviour(b);
            return c;
        }

        private RectTransform ReplaceTransform()
        {
            var old = _transform;
            var rt = new RectTransform { _parent = old._parent, localPosition = old.localPosition, localScale = old.localScale };
            rt.children.AddRange(old.children);
            foreach (var child in rt.children) child._parent = rt;
            if (old._parent is not null) old._parent.children[old._parent.children.IndexOf(old)] = rt;
            components[components.IndexOf(old)] = rt;
            SetTransform(rt);
            old._destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            foreach (var c in go.components)
                if (c is T t) list.Add(t);
            foreach (var child in go._transform.children)
                if (includeInactive || child.gameObject._active) Collect(child.gameObject, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t is not null; t = t._parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        [NonSerialized] internal bool _awoken, _live, _started;

        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; Engine.RefreshBehaviour(this); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> _routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal double resumeAt;
        internal int lastFrame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Parent, ordered children and a position that is the parent's position plus the local one.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        internal Transform() { }

        public Transform parent { get => _parent; set => SetParent(value); }

        /// <summary>
        /// The world position here is just the parent's position plus the local one. Parent
        /// rotation and scale are not applied, unlike Unity, where a child at local (1, 0, 0) under
        /// a parent scaled by 2 sits 2 units away rather than 1.
        /// </summary>
        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent is null ? value : value - _parent.position;
        }

        internal Vector3 LossyScale => _parent is null ? localScale : Mul(_parent.LossyScale, localScale);

        private static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        private static float Div(float a, float b) => b == 0 ? 0 : a / b;

        /// <summary>Re-parents keeping the world position and world scale, as Unity's parent setter does.</summary>
        public void SetParent(Transform newParent)
        {
            if (ReferenceEquals(newParent, _parent)) return;
            for (var t = newParent; t is not null; t = t._parent)
                if (ReferenceEquals(t, this)) return;
            var world = position;
            var lossy = LossyScale;
            if (_parent is not null) _parent.children.Remove(this); else Engine.Roots.Remove(gameObject);
            _parent = newParent;
            if (newParent is not null) newParent.children.Add(this);
            else if (!gameObject._isPrefab) Engine.Roots.Add(gameObject);
            position = world;
            var ps = newParent is null ? Vector3.one : newParent.LossyScale;
            localScale = new Vector3(Div(lossy.x, ps.x), Div(lossy.y, ps.y), Div(lossy.z, ps.z));
            Engine.Refresh(gameObject);
        }

        /// <summary>Direct child by name (a '/'-separated path walks down), null if none.</summary>
        public Transform FindChild(string name)
        {
            var current = this;
            foreach (var part in name.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject._name == part);
                if (current is null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        internal RectTransform() { }
        /// <summary>
        /// The rect is always centred on the transform, as if the pivot were (0.5, 0.5). Unity
        /// derives it from the pivot and anchors, so a non-centred pivot gives a different rect
        /// there.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam is null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);

        /// <summary>
        /// This always returns true and only subtracts the rect's position, ignoring its rotation
        /// and scale. Unity returns false when the screen ray misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world = cam is null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
            localPoint = world - rect.position;
            return true;
        }
    }

    /// <summary>The player loop and scene, driven by the host (plays Unity's part).</summary>
    public static class Engine
    {
        public static int FrameCount { get; private set; }
        public static readonly List<Exception> Errors = new List<Exception>();

        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
        private static readonly Dictionary<(Type, string, int), MethodInfo> Messages = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, physics, OnGUI, then pending Destroys.</summary>
        public static void Step(float deltaTime)
        {
            FrameCount++;
            var behaviours = LiveBehaviours();
            foreach (var b in behaviours)
                if (b._live && !b._started) { b._started = true; Send(b, "Start"); }
            foreach (var b in behaviours)
                if (b._live && b._started) Send(b, "FixedUpdate");
            foreach (var b in behaviours)
                if (b._live && b._started) Send(b, "Update");
            RunCoroutines();
            Physics2DWorld.Step(LiveObjects(), deltaTime);
            foreach (var b in behaviours)
                if (b._live && b._started) Send(b, "OnGUI");
            ApplyDestroys();
            Input.EndFrame();
        }

        /// <summary>Destroys every scene object at once and clears all engine state between runs.</summary>
        public static void Reset()
        {
            foreach (var root in Roots.ToArray()) DestroyNow(root);
            Roots.Clear();
            PendingDestroy.Clear();
            foreach (var c in Coroutines) c.done = true;
            Coroutines.Clear();
            Errors.Clear();
            Input.EndFrame();
            Input.mousePosition = Vector3.zero;
            Camera.ClearMain();
            UnityEngine.EventSystems.EventSystem.current = null;
            PlayerPrefs.ClearCache();
            Physics2DWorld.Reset();
            Application.QuitRequested = false;
            FrameCount = 0;
        }

        /// <summary>Takes go out of the scene: no life cycle, not found, not swept; still a source for Instantiate.</summary>
        public static void MakePrefab(GameObject go)
        {
            var t = go.transform;
            if (t._parent is not null) { t._parent.children.Remove(t); t._parent = null; }
            Roots.Remove(go);
            go._isPrefab = true;
            Refresh(go);
        }

        /// <summary>Calls the message on every behaviour of every active scene object.</summary>
        public static void SendMessageToAll(string method, params object[] args)
        {
            foreach (var b in LiveBehaviours()) if (!b._destroyed) Send(b, method, args);
        }

        internal static List<GameObject> LiveObjects()
        {
            var list = new List<GameObject>();
            foreach (var root in Roots.ToArray()) if (root._active) Walk(root, list);
            return list;
        }

        private static void Walk(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.children)
                if (child.gameObject._active) Walk(child.gameObject, list);
        }

        private static List<Behaviour> LiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in LiveObjects())
                foreach (var c in go.components)
                    if (c is Behaviour b) list.Add(b);
            return list;
        }

        internal static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in LiveObjects())
            {
                if (go is T t) list.Add(t);
                foreach (var c in go.components)
                    if (c is T tc && !(c is Behaviour b && !b.enabled)) list.Add(tc);
            }
            return list.ToArray();
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b) RefreshBehaviour(b);
            foreach (var child in go.transform.children.ToArray())
                Refresh(child.gameObject);
        }

        /// <summary>Brings a behaviour's Awake / OnEnable / OnDisable state in line with its object.</summary>
        internal static void RefreshBehaviour(Behaviour b)
        {
            var go = b.gameObject;
            if (b._destroyed || go is null) return;
            bool active = go.activeInHierarchy && go.InScene;
            if (active && !b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake");
                active = !b._destroyed && go.activeInHierarchy && go.InScene;
            }
            bool want = active && b.enabled;
            if (want && !b._live) { b._live = true; Send(b, "OnEnable"); }
            else if (!want && b._live) { b._live = false; Send(b, "OnDisable"); }
            if (!active && b is MonoBehaviour m) StopCoroutines(m);
        }

        internal static void Send(Behaviour b, string name, object[] args = null)
        {
            var method = FindMessage(b.GetType(), name, args?.Length ?? 0);
            if (method is null) return;
            try { method.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Report(e); }
        }

        private static MethodInfo FindMessage(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (Messages.TryGetValue(key, out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; found is null && t is not null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc);
            Messages[key] = found;
            return found;
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine("Exception: " + e.GetType().FullName + ": " + e.Message);
            foreach (var line in (e.StackTrace ?? "").Split('\n').Take(4))
                Console.Error.WriteLine(line.TrimEnd());
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            Coroutines.Add(c);
            owner._routines.Add(c);
            Advance(c);
            return c;
        }

        private static void Advance(Coroutine c)
        {
            c.lastFrame = FrameCount;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (!more) { c.done = true; c.owner._routines.Remove(c); return; }
            // A WaitForSeconds here counts real time from a stopwatch. Unity counts scaled game
            // time, so pausing or scaling time changes when the routine resumes there but not
            // here.
            c.resumeAt = c.routine.Current is WaitForSeconds w ? Clock.Elapsed.TotalSeconds + w.seconds : 0;
        }

        private static void RunCoroutines()
        {
            foreach (var c in Coroutines.ToArray())
            {
                if (c.done || c.lastFrame == FrameCount || c.resumeAt > Clock.Elapsed.TotalSeconds) continue;
                if (c.owner._destroyed) { c.done = true; continue; }
                Advance(c);
            }
            Coroutines.RemoveAll(c => c.done);
        }

        private static void StopCoroutines(MonoBehaviour m)
        {
            foreach (var c in m._routines) c.done = true;
            m._routines.Clear();
        }

        // ---- destruction ----

        private static void ApplyDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                var batch = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (var o in batch)
                {
                    if (o._destroyed) continue;
                    if (o is GameObject go) DestroyNow(go);
                    else if (o is Transform) continue;
                    else if (o is Component c) { c.gameObject.components.Remove(c); Kill(c); }
                    else o._destroyed = true;
                }
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go._destroyed) return;
            var t = go.transform;
            if (t._parent is not null) t._parent.children.Remove(t); else Roots.Remove(go);
            KillTree(go);
        }

        private static void KillTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Kill(c);
            go._destroyed = true;
            foreach (var child in go.transform.children.ToArray()) KillTree(child.gameObject);
        }

        /// <summary>
        /// No OnDestroy is sent here, only OnDisable. Unity also calls OnDestroy on each destroyed
        /// behaviour.
        /// </summary>
        private static void Kill(Component c)
        {
            if (c is Behaviour b && b._live) { b._live = false; Send(b, "OnDisable"); }
            if (c is MonoBehaviour m) StopCoroutines(m);
            c._destroyed = true;
        }

        // ---- instantiation (copies like Unity's serialisation) ----

        internal static Object Instantiate(Object original, Vector3? position)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                var copy = original.ShallowCopy();
                copy._destroyed = false;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(source, null, map);
            root._name = source._name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && c is not Transform) CopyFields(c, (Component)pair.Value, map);
            if (position.HasValue) root.transform.localPosition = position.Value;
            Roots.Add(root);
            Refresh(root);
            return map[original];
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var st = src.transform;
            var t = st is RectTransform srt ? new RectTransform { sizeDelta = srt.sizeDelta } : new Transform();
            t.localPosition = st.localPosition;
            t.localScale = st.localScale;
            var go = new GameObject(src._name, t) { _active = src._active };
            map[src] = go;
            map[st] = t;
            if (parent is not null) { t._parent = parent; parent.children.Add(t); }
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in st.children) CopyTree(child.gameObject, t, map);
            return go;
        }

        /// <summary>Public fields and [SerializeField] ones of the game's types, all data fields of the stand-in's own types.</summary>
        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = src.GetType(); type != typeof(Component); type = type.BaseType)
            {
                bool builtIn = type.Assembly == typeof(Object).Assembly;
                foreach (var f in type.GetFields(flags))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !Serializable(f.FieldType)) continue;
                    if (!builtIn && !f.IsPublic && f.GetCustomAttribute<SerializeField>() is null) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        /// <summary>
        /// Only primitives, enums, strings, engine Objects, engine value types and one-dimensional
        /// arrays or Lists of these count. Unity also serializes the game's own [Serializable]
        /// classes and structs, which a clone here leaves at their constructor defaults.
        /// </summary>
        private static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Assembly == typeof(Object).Assembly);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    var copy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
                default:
                    return value;
            }
        }
    }
}

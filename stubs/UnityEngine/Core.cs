// Stand-in for the game's engine (Unity): objects, GameObject, components, Transform, life cycle loop, time, input and logging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal static int NewId() => ++nextId;
        internal static readonly Dictionary<int, GameObject> registry = new Dictionary<int, GameObject>();
        internal int id = NewId();
        internal bool destroyed;
        string objName = "";

        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool Dead(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var c = (T)Engine.Clone(original, parent, false, null, t => { t.position = position; t.rotation = rotation; });
            return c;
        }
        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(g => !g.destroyed && g.IsLive && g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject pendingOwner;
        internal GameObject go;
        protected Component() { go = pendingOwner; }
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set { if (go != null) go.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && go.activeInHierarchy && go.IsLive) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            // Only Awake runs on creation here; Unity also calls OnEnable on a newly created
            // ScriptableObject.
            Engine.Call(so, "Awake");
            return so;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;
        bool active = true;
        public Transform transform { get; private set; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name, params Type[] components) : this(name, false, components != null && components.Contains(typeof(RectTransform)))
        {
            foreach (var t in components ?? Type.EmptyTypes) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool prefab, bool rect)
        {
            this.name = name; this.prefab = prefab;
            registry[id] = this;
            Engine.objects.Add(this);
            transform = (Transform)NewComponent(rect ? typeof(RectTransform) : typeof(Transform));
        }

        internal GameObject Root => transform.root.gameObject;
        internal bool IsLive => !Root.prefab;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (IsLive && was != activeInHierarchy) Engine.ActivationChanged(this, value);
        }

        internal Component NewComponent(Type type)
        {
            var prev = Component.pendingOwner;
            Component.pendingOwner = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.go = this;
                components.Add(c);
                return c;
            }
            finally { Component.pendingOwner = prev; }
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = NewComponent(type);
            if (IsLive && activeInHierarchy && c is MonoBehaviour mb) Engine.Wake(mb);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (!c.destroyed && c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        /// <summary>
        /// includeInactive is ignored here and in the next method, so components on inactive
        /// children are returned too, while Unity skips inactive children unless it is true.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive = false) { foreach (var g in Engine.Hierarchy(this)) { var c = g.GetComponent<T>(); if (c != null) return c; } return default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Engine.Hierarchy(this).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>() { for (var t = transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; } return default; }

        public static GameObject Find(string name)
        {
            foreach (var g in Engine.objects)
            {
                if (g.destroyed || !g.IsLive || !g.activeInHierarchy) continue;
                var path = name.TrimStart('/');
                int i = path.IndexOf('/');
                if (i < 0) { if (g.name == path) return g; continue; }
                if (g.transform.parent == null && g.name == path.Substring(0, i)) { var t = g.transform.Find(path.Substring(i + 1)); if (t) return t.gameObject; }
            }
            return null;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.Normalized(); }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 lossyScale => parentT == null ? m_LocalScale : Vector3.Scale(parentT.lossyScale, m_LocalScale);
        public Vector3 position
        {
            get => parentT == null ? m_LocalPosition : parentT.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? m_LocalRotation : parentT.rotation * m_LocalRotation;
            set => m_LocalRotation = (parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value).Normalized();
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale; var q = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : q.x / s.x, s.y == 0 ? 0 : q.y / s.y, s.z == 0 ? 0 : q.z / s.z);
        }
        public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                if (p != null) { var ps = p.lossyScale; m_LocalScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z); }
                else m_LocalScale = scale;
            }
        }
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => !c.destroyed && c.go.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        Alpha1, Alpha2, Alpha3
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        /// <summary>Stand-in: the key goes down on the next frame (one Tick).</summary>
        public static void PressKey(KeyCode key) => pressed.Add(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        internal static void BeginFrame() { down.Clear(); down.UnionWith(pressed); pressed.Clear(); }
        internal static void Clear() { pressed.Clear(); down.Clear(); }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard output with a bracketed level prefix instead of to the Unity
        /// console and log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }

    public sealed class AnimationEvent
    {
        public string functionName;
    }

    /// <summary>Stand-in-only entry points: the engine loop the host and tests drive.</summary>
    public static class StandInEngine
    {
        /// <summary>One fixed step: Start (once) and FixedUpdate on every live active behaviour, then Update, then end-of-frame destroys; time advances.</summary>
        public static void Tick() => Engine.Tick();
        /// <summary>
        /// The duration is rounded to whole fixed steps: Run(1) at the default 0.02 s step makes 50
        /// ticks, and a duration under half a step makes none.
        /// </summary>
        public static void Run(float seconds) { int n = (int)Math.Round(seconds / Time.fixedDeltaTime); for (int i = 0; i < n; i++) Engine.Tick(); }
        /// <summary>Destroys every live object, resets time, input and the random seed.</summary>
        public static void Reset() => Engine.Reset();
        /// <summary>Ends a frame without a step (the host's loading frame): the destroys that are due take effect.</summary>
        public static void EndFrame() => Engine.EndFrame();
        /// <summary>Clones a hierarchy as a prefab: no life cycle calls.</summary>
        public static GameObject ClonePrefab(GameObject original, string name) => (GameObject)Engine.Clone(original, null, true, name);
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }
        internal static void Call(object target, string name)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return;
            // The return value is discarded, so an IEnumerator Start only builds its enumerator
            // and none of its body runs, whereas Unity runs such a Start as a coroutine.
            try { m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogError(target.GetType().Name + "." + name + " threw " + e.InnerException); }
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform.children.ToArray()) if (!c.destroyed) foreach (var x in Hierarchy(c.gameObject)) yield return x;
        }

        static IEnumerable<GameObject> ActiveHierarchy(GameObject g)
        {
            yield return g;
            foreach (var c in g.transform.children.ToArray()) if (!c.destroyed && c.gameObject.activeSelf) foreach (var x in ActiveHierarchy(c.gameObject)) yield return x;
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed) Call(mb, "OnEnable");
        }
        internal static void ActivationChanged(GameObject g, bool active)
        {
            foreach (var x in ActiveHierarchy(g).ToArray())
                foreach (var mb in x.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (active && !mb.awoken) Wake(mb);
                    else if (mb.awoken && mb.enabled) Call(mb, active ? "OnEnable" : "OnDisable");
                }
        }

        static List<MonoBehaviour> Running() =>
            objects.Where(g => !g.destroyed && g.IsLive && g.activeInHierarchy)
                   .SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled && b.awoken).ToList();

        internal static void Tick()
        {
            Input.BeginFrame();
            Time.deltaTime = Time.fixedDeltaTime;
            // Each tick runs exactly one FixedUpdate pass and one Update pass and no LateUpdate;
            // Unity can run zero or several FixedUpdates per frame and calls LateUpdate after
            // Update. Start is called lazily, just before a behaviour's own first FixedUpdate, so
            // behaviours earlier in the list may already have run FixedUpdate by then.
            foreach (var phase in new[] { "FixedUpdate", "Update" })
                foreach (var b in Running())
                {
                    if (b.destroyed || !b.enabled || !b.go.activeInHierarchy) continue;
                    if (!b.started) { b.started = true; Call(b, "Start"); if (b.destroyed) continue; }
                    Call(b, phase);
                }
            Time.time += Time.fixedDeltaTime;
            Time.frameCount++;
            EndFrame();
        }

        internal static void EndFrame()
        {
            // Destroy(obj) with no delay during a tick at time 1.00 is queued for 1.00; by this
            // point time has advanced to 1.02, so it takes effect at the end of that same tick.
            var due = destroyQueue.Where(d => d.time <= Time.time + 1e-4f).ToList();
            foreach (var d in due) { destroyQueue.Remove(d); DestroyNow(d.obj); }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (!obj) return;
            destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject g)
            {
                foreach (var c in g.transform.children.ToArray()) DestroyNow(c.gameObject);
                bool wasLive = g.IsLive && g.activeInHierarchy;
                foreach (var c in g.components.ToArray().Reverse()) if (!(c is Transform)) DestroyComponent(c, wasLive);
                g.transform.parentT?.children.Remove(g.transform);
                g.transform.parentT = null;
                g.transform.destroyed = true;
                objects.Remove(g);
            }
            else if (obj is Component c) { if (c is Transform) return; DestroyComponent(c, c.go.IsLive && c.go.activeInHierarchy); return; }
            obj.destroyed = true;
            Object.registry.Remove(obj.id);
        }
        static void DestroyComponent(Component c, bool running)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (running && mb.enabled) Call(mb, "OnDisable");
                Call(mb, "OnDestroy");
            }
            c.go.components.Remove(c);
            if (c is Collider col) Collider.all.Remove(col);
            c.destroyed = true;
        }

        internal static void Reset()
        {
            // Root live objects are destroyed together with their children, which runs OnDisable
            // and OnDestroy on awoken behaviours; prefab clones are not live and survive the
            // reset.
            foreach (var g in objects.Where(g => g.IsLive && g.transform.parent == null).ToList()) DestroyNow(g);
            destroyQueue.Clear();
            Time.time = 0; Time.frameCount = 0; Time.deltaTime = Time.fixedDeltaTime = 0.02f;
            Input.Clear();
            Random.InitState(0);
            Networking.NetworkServer.active = true;
        }

        // ---- cloning ----
        internal static Object Clone(Object original, Transform parent, bool asPrefab, string name, Action<Transform> place = null)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is Component comp) { CloneTree(comp.gameObject, parent, asPrefab, name, place, map); return map[comp]; }
            if (original is GameObject src) return CloneTree(src, parent, asPrefab, name, place, map);
            Object copy;
            if (original is Material m) copy = new Material(m);
            else if (original is ScriptableObject)
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, null);
            }
            else { copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType()); CopyAllFields(original, copy); copy.id = 0; }
            if (copy.id == 0) copy.id = Object.NewId();
            copy.destroyed = false;
            copy.name = name ?? original.name + "(Clone)";
            if (copy is ScriptableObject) Call(copy, "Awake");
            return copy;
        }

        static GameObject CloneTree(GameObject src, Transform parent, bool asPrefab, string name, Action<Transform> place, Dictionary<Object, Object> map)
        {
            var root = CloneNode(src, null, map, asPrefab);
            root.name = name ?? src.name + "(Clone)";
            if (src.transform.parent != null) { root.transform.localPosition = src.transform.position; root.transform.localRotation = src.transform.rotation; }
            foreach (var pair in map) if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, map);
            if (place != null) place(root.transform);
            if (parent != null) root.transform.SetParent(parent, place != null);
            if (!asPrefab && root.IsLive && root.activeInHierarchy) foreach (var g in ActiveHierarchy(root).ToArray()) foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) Wake(mb);
            return root;
        }

        static GameObject CloneNode(GameObject src, Transform parent, Dictionary<Object, Object> map, bool asPrefab)
        {
            var g = new GameObject(src.name, asPrefab, src.transform is RectTransform) { layer = src.layer, tag = src.tag };
            if (!src.activeSelf) g.SetActive(false);
            map[src] = g; map[src.transform] = g.transform;
            CopyFields(src.transform, g.transform, map);
            if (parent != null) { g.transform.parentT = parent; parent.children.Add(g.transform); }
            foreach (var c in src.components) if (!(c is Transform) && !c.destroyed) map[c] = g.NewComponent(c.GetType());
            foreach (var ct in src.transform.children) if (!ct.destroyed) CloneNode(ct.gameObject, g.transform, map, asPrefab);
            return g;
        }

        // Public or [SerializeField] fields, and (more lenient than the engine) backing fields of auto-properties with a public getter.
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField)) ||
            f.Name.EndsWith(">k__BackingField") && f.DeclaringType.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)?.GetMethod?.IsPublic == true);

        internal static IEnumerable<FieldInfo> Fields(Type t)
        {
            for (; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return f;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType())) if (IsSerialized(f)) { var v = CloneValue(f.GetValue(src), map, depth); if (v != Skip) f.SetValue(dst, v); }
        }
        static void CopyAllFields(object src, object dst) { foreach (var f in Fields(src.GetType())) f.SetValue(dst, f.GetValue(src)); }

        static readonly object Skip = new object();
        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 12) return v;
            if (v is Object o) return map != null && map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type || v is decimal) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = CloneValue(a.GetValue(i), map, depth + 1); if (e != Skip) na.SetValue(e, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var x = CloneValue(e, map, depth + 1); nl.Add(x == Skip ? null : x); }
                return nl;
            }
            if (t.IsValueType) { var boxed = RuntimeHelpers.GetUninitializedObject(t); CopyAllFields(v, boxed); CopyFields(v, boxed, map, depth + 1); return boxed; }
            if ((t.Attributes & TypeAttributes.Serializable) == 0 || typeof(Delegate).IsAssignableFrom(t) || t.Namespace?.StartsWith("System") == true) return Skip;
            object n;
            try { n = Activator.CreateInstance(t, true); } catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(t); }
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}

// Stand-in for the game's engine (Unity): assets, renderers, particles, lights, animators, colliders, rigidbodies and a flat-world physics query.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> named = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name yields a shader here: an unknown name creates and caches a new Shader with that
        /// name, whereas Unity's Shader.Find returns null when no such shader exists.
        /// </summary>
        public static Shader Find(string name) { if (!named.TryGetValue(name, out var s)) named[name] = s = new Shader { name = name }; return s; }
    }
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class Mesh : Object { }
    public class PhysicMaterial : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
        }
        public Shader shader { get; set; }
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetColor(string name, Color value) => colors[name] = value;
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        /// <summary>
        /// The getter hands back the assigned material itself; Unity's Renderer.material instead
        /// creates and assigns a per-renderer copy of the shared material on first access.
        /// </summary>
        public Material material { get => m_Material; set => m_Material = value; }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { [SerializeField] Mesh m_Mesh; public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; } }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[2];
        [SerializeField] Color m_StartColor = Color.white, m_EndColor = Color.white;
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f;
        public void SetPositions(Vector3[] positions) => m_Positions = (Vector3[])positions.Clone();
        public Vector3 GetPosition(int index) => m_Positions[index];
        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
    }

    public class TrailRenderer : Renderer
    {
        [SerializeField] bool m_Emitting = true;
        [SerializeField] float m_Time = 5f, m_StartWidth = 1f, m_EndWidth = 1f;
        public bool emitting { get => m_Emitting; set => m_Emitting = value; }
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
        public float time { get => m_Time; set => m_Time = value; }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        [SerializeField] bool m_Playing, m_Emitting;
        public bool isEmitting => m_Emitting;
        public void Play(bool withChildren = true) { foreach (var p in Each(withChildren)) p.m_Playing = p.m_Emitting = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Each(withChildren)) { p.m_Emitting = false; p.m_Playing = stopBehavior == ParticleSystemStopBehavior.StopEmitting && p.m_Playing; }
        }
        IEnumerable<ParticleSystem> Each(bool children) => children ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public class Camera : Behaviour { }

    public enum LightType { Point }
    public class Light : Behaviour
    {
        [SerializeField] float m_SpotAngle = 30f, m_Range = 10f, m_Intensity = 1f;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] LightType m_Type = LightType.Point;
        public float spotAngle { get => m_SpotAngle; set => m_SpotAngle = value; }
        public float range { get => m_Range; set => m_Range = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public LightType type { get => m_Type; set => m_Type = value; }
    }

    public class Animator : Behaviour
    {
        readonly List<string> layers = new List<string> { "Base Layer" };
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<int, string> states = new Dictionary<int, string>();
        public int GetLayerIndex(string layerName)
        {
            int i = layers.IndexOf(layerName);
            // An unknown layer name is appended and gets the next index, so this stub never
            // returns -1, unlike Unity, whose GetLayerIndex returns -1 for a layer the controller
            // does not have.
            if (i < 0) { layers.Add(layerName); i = layers.Count - 1; }
            return i;
        }
        public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => weights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => states[Math.Max(layer, 0)] = stateName;
    }

    // ---- physics ----
    public enum RigidbodyInterpolation { None }
    public enum CollisionDetectionMode { Discrete }
    [Flags] public enum RigidbodyConstraints { None = 0 }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 velocity { get; set; }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        [SerializeField] bool m_Enabled = true, m_IsTrigger;
        [SerializeField] PhysicMaterial m_Material;
        public Collider() { all.Add(this); }
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public PhysicMaterial material { get => m_Material; set => m_Material = value; }
        public PhysicMaterial sharedMaterial { get => m_Material; set => m_Material = value; }
        /// <summary>
        /// The base ignores the point and returns the transform position; Unity returns the nearest
        /// point on the collider's own shape.
        /// </summary>
        public virtual Vector3 ClosestPoint(Vector3 p) => transform.position;
        internal virtual float BoundRadius => 0f;
        internal virtual Vector3 BoundCenter => transform.position;
        internal Vector3 Center(Vector3 local) => transform.TransformPoint(local);
        internal float MaxScale { get { var s = transform.lossyScale; return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f, m_Height = 2f;
        [SerializeField] int m_Direction = 1;
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        internal override Vector3 BoundCenter => Center(m_Center);
        internal override float BoundRadius => Math.Max(m_Radius, m_Height / 2) * MaxScale;
        public override Vector3 ClosestPoint(Vector3 p)
        {
            var axis = m_Direction == 0 ? Vector3.right : m_Direction == 2 ? Vector3.forward : Vector3.up;
            float s = MaxScale, r = m_Radius * s, half = Math.Max(0, m_Height / 2 * s - r);
            var c = Center(m_Center); var a = transform.rotation * axis;
            var onAxis = c + a * Mathf.Clamp(Vector3.Dot(p - c, a), -half, half);
            var d = p - onAxis;
            return d.sqrMagnitude <= r * r ? p : onAxis + d.normalized * r;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Vector3 BoundCenter => Center(m_Center);
        internal override float BoundRadius => Vector3.Scale(m_Size, transform.lossyScale).magnitude / 2;
        public override Vector3 ClosestPoint(Vector3 p)
        {
            var c = Center(m_Center); var rot = transform.rotation; var s = transform.lossyScale;
            var q = Quaternion.Inverse(rot) * (p - c);
            var h = new Vector3(Math.Abs(m_Size.x * s.x) / 2, Math.Abs(m_Size.y * s.y) / 2, Math.Abs(m_Size.z * s.z) / 2);
            var k = new Vector3(Mathf.Clamp(q.x, -h.x, h.x), Mathf.Clamp(q.y, -h.y, h.y), Mathf.Clamp(q.z, -h.z, h.z));
            return c + rot * k;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        /// <summary>The flat ground: y = 0, layer 11 (world).</summary>
        static BoxCollider ground;
        internal static BoxCollider Ground
        {
            get
            {
                if (ground) return ground;
                // Unity has no built-in ground. This stub makes an invisible box 1e5 units across
                // and 10 tall on layer 11, with its top face at y = 0. It is taken out of the
                // object list, so FindObjectsOfType and GameObject.Find never see it.
                var g = new GameObject("Ground", true, false) { layer = 11 };
                Engine.objects.Remove(g);
                ground = g.AddComponent<BoxCollider>();
                ground.size = new Vector3(1e5f, 10f, 1e5f);
                ground.center = new Vector3(0, -5f, 0);
                return ground;
            }
        }

        static IEnumerable<Collider> Candidates(int mask)
        {
            var g = Ground;
            if ((mask & (1 << 11)) != 0) yield return g;
            foreach (var c in Collider.all.ToArray())
                if (c != g && !c.destroyed && c.enabled && c.go != null && (mask & (1 << c.go.layer)) != 0 && c.go.IsLive && c.go.activeInHierarchy) yield return c;
        }

        static bool Cast(Collider c, Ray ray, float max, out RaycastHit hit)
        {
            hit = default;
            Vector3 o = ray.origin, d = ray.direction;
            float t;
            if (c == ground)
            {
                // The ground is hit only by rays that start at or above y = 0 and head downward;
                // for example, origin (0, 4, 0) with direction (0, -1, 0) gives t = 4.
                if (o.y < 0 || d.y >= 0) return false;
                t = o.y / -d.y;
            }
            else
            {
                var bc = c.BoundCenter; float along = Vector3.Dot(bc - o, d), br = c.BoundRadius;
                var near = o + d * Mathf.Clamp(along, 0, Math.Min(max, 1e5f));
                if ((near - bc).magnitude > br + 1e-3f) return false;
                float Dist(float x) { var p = o + d * x; return (c.ClosestPoint(p) - p).magnitude; }
                float lo = Math.Max(0, along - br), hi = Math.Min(Math.Min(max, 1e5f), along + br);
                if (Dist(0) <= 1e-5f) return false;   // a ray starting inside a collider does not hit it
                if (hi < lo) return false;
                // Other colliders are found numerically rather than exactly as in Unity. A ternary
                // search finds the ray distance closest to the shape, then a bisection walks back
                // toward where the gap drops to 1e-4, so hit distances and points are approximate.
                for (int i = 0; i < 60; i++) { float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3; if (Dist(m1) <= Dist(m2)) hi = m2; else lo = m1; }
                float tmin = (lo + hi) / 2;
                if (Dist(tmin) > 1e-3f) return false;
                lo = 0; hi = tmin;
                for (int i = 0; i < 40; i++) { float m = (lo + hi) / 2; if (Dist(m) > 1e-4f) lo = m; else hi = m; }
                t = hi;
            }
            if (t > max) return false;
            var point = o + d * t;
            hit = new RaycastHit { point = point, distance = t, collider = c };
            return true;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        /// <summary>Every hit along the ray, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1)
        {
            var list = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask)) if (Cast(c, ray, maxDistance, out var h)) list.Add(h);
            // Hits come back sorted by distance; Unity's RaycastAll returns them in no guaranteed
            // order.
            return list.OrderBy(h => h.distance).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1) =>
            Candidates(layerMask).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
    }
}

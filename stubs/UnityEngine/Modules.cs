// Stand-in for the game's engine (Unity): networking in one process, UI graphics, scenes, render enums and events.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>True while this process acts as the server; callers may set it false to run a client's side.</summary>
        public static bool active { get; set; } = true;
        /// <summary>
        /// This only logs the object's name and spawns nothing on any client. UNET's
        /// NetworkServer.Spawn creates the object on connected clients.
        /// </summary>
        public static void Spawn(GameObject obj) => Debug.Log("NetworkServer.Spawn " + (obj ? obj.name : "null"));
    }

    public static class ClientScene
    {
        /// <summary>
        /// The empty body registers nothing. UNET records the prefab so that clients can spawn it.
        /// </summary>
        public static void RegisterPrefab(GameObject prefab) { }
    }

    public class NetworkIdentity : Behaviour
    {
        [SerializeField] bool m_LocalPlayerAuthority;
        public bool localPlayerAuthority { get => m_LocalPlayerAuthority; set => m_LocalPlayerAuthority = value; }
    }

    public class NetworkWriter
    {
        internal readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;
        public NetworkWriter() { w = new BinaryWriter(stream); }
        public void Write(GameObject value) => w.Write(value ? value.GetInstanceID() : 0);
        public void Write(int value) => w.Write(value);
        public void Write(float value) => w.Write(value);
        public void Write(bool value) => w.Write(value);
        public void Write(Vector3 value) { w.Write(value.x); w.Write(value.y); w.Write(value.z); }
        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public GameObject ReadGameObject() => Object.registry.TryGetValue(r.ReadInt32(), out var o) ? o as GameObject : null;
        public int ReadInt32() => r.ReadInt32();
        public float ReadSingle() => r.ReadSingle();
        public bool ReadBoolean() => r.ReadBoolean();
        public Vector3 ReadVector3() => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        static Material defaultMat;
        public static Material defaultGraphicMaterial => defaultMat ?? (defaultMat = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" });
        [SerializeField] Material m_Material;
        public virtual Material material { get => m_Material ?? defaultGraphicMaterial; set => m_Material = value; }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }
    }

    public class RawImage : Graphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static string active = "";
        public static Scene GetActiveScene() => new Scene { name = active };
        /// <summary>Stand-in: makes the named scene the active one.</summary>
        public static void LoadScene(string sceneName) => active = sceneName;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

// Stand-in for the Unity engine: a plain one, with no GPU and no real frame loop. Objects, components, materials
// and textures live in memory; Time.Step plays one frame for the host's part (example/ and tests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int s_nextId;
        private int m_id = ++s_nextId;
        public string name;

        public int GetInstanceID() { return m_id; }

        // the component leaves its GameObject at the end of the frame, then gets OnDestroy
        public static void Destroy(Object obj)
        {
            // A GameObject passed here or to DestroyImmediate is ignored in this stub, unlike
            // Unity, which destroys the whole object with its components.
            Component component = obj as Component;
            if (component != null && !component.m_destroyed)
            {
                component.m_destroyed = true;
                Time.s_destroyed.Add(component);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            Component component = obj as Component;
            if (component != null) component.Remove();
        }

        // each component is copied field by field and bound to the clone
        public static GameObject Instantiate(GameObject original)
        {
            GameObject clone = new GameObject(original.name + "(Clone)");
            clone.m_active = original.m_active;
            clone.transform.position = original.transform.position;
            clone.transform.localScale = original.transform.localScale;
            foreach (Component component in original.m_components)
            {
                // MemberwiseClone leaves list and array fields shared with the original and copies
                // internal state too, such as m_awake and m_invokes. Unity gives a clone its own
                // copies of serialized fields and fresh private ones.
                Component copy = (Component)component.MemberwiseClone();
                copy.m_id = ++s_nextId;
                copy.gameObject = clone;
                clone.m_components.Add(copy);
            }
            if (clone.m_active) clone.AwakeAll();
            return clone;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.s_all.Where(go => go.m_active).SelectMany(go => go.m_components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;
        public readonly Transform transform = new Transform();

        public GameObject(string name)
        {
            this.name = name;
            s_all.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            m_components.Add(component);
            if (m_active) component.Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        // no child objects here: the object's own components
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_components.OfType<T>().ToArray();
        }

        public void SetActive(bool value)
        {
            m_active = value;
            if (value) AwakeAll();
        }

        internal void AwakeAll()
        {
            foreach (Component component in m_components.ToArray()) component.Wake();
        }
    }

    public class Component : Object
    {
        internal bool m_awake, m_destroyed;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        internal void Wake()
        {
            if (m_awake) return;
            m_awake = true;
            Send("Awake");
        }

        internal void Remove()
        {
            if (gameObject.m_components.Remove(this)) Send("OnDestroy");
        }

        // Unity's messages are found by name, private ones and those of base classes included
        internal void Send(string method)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null) { info.Invoke(this, null); return; }
            }
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal List<KeyValuePair<string, float[]>> m_invokes;   // method, { next time, rate }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (m_invokes == null) m_invokes = new List<KeyValuePair<string, float[]>>();
            m_invokes.Add(new KeyValuePair<string, float[]>(methodName, new[] { Time.time + time, repeatRate }));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    public class Transform
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

        public static Vector3 operator *(Vector3 v, float d) { return new Vector3(v.x * d, v.y * d, v.z * d); }
        /// <summary>
        /// The comparison is exact in this stub, whereas Unity's == counts vectors within about
        /// 1e-5 of each other as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object other) { return other is Vector3 && this == (Vector3)other; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1f, 1f, 1f); } }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() { return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a); }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Time
    {
        internal static readonly List<Component> s_destroyed = new List<Component>();

        public static float time { get; private set; }

        // one frame: due InvokeRepeating calls, Update on each live component of active objects, then the
        // components destroyed in that frame leave
        public static void Step(float deltaTime)
        {
            time += deltaTime;
            Component[] live = UnityEngine.Object.FindObjectsOfType<Component>();
            foreach (MonoBehaviour behaviour in live.OfType<MonoBehaviour>().Where(b => b.m_invokes != null))
            {
                foreach (KeyValuePair<string, float[]> invoke in behaviour.m_invokes.Where(i => i.Value[0] <= time).ToArray())
                {
                    invoke.Value[0] += invoke.Value[1];
                    behaviour.Send(invoke.Key);
                }
            }
            foreach (Component component in live) if (!component.m_destroyed) component.Send("Update");
            foreach (Component component in s_destroyed.ToArray()) component.Remove();
            s_destroyed.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }
    }

    public class Renderer : Component
    {
        // set by whoever builds the object, and shared by its clones until materials is first read
        public Material[] sharedMaterials = new Material[0];
        private bool m_instanced;

        public Material[] materials
        {
            get
            {
                // The copies keep the source's name in this stub, while Unity appends "
                // (Instance)" to instanced materials.
                if (!m_instanced) sharedMaterials = Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m));
                m_instanced = true;
                return (Material[])sharedMaterials.Clone();
            }
            set { sharedMaterials = value; m_instanced = true; }
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum RenderTextureFormat { ARGB32 }

    public class Texture : Object
    {
        internal Color32[] m_pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color32[width * height];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { }

        /// <summary>
        /// The rect and destination offset are ignored here and the whole active render texture is
        /// copied, whereas Unity reads only the given rect into the given position.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { Array.Copy(RenderTexture.active.m_pixels, m_pixels, m_pixels.Length); }
        public void Apply(bool updateMipmaps) { }
        public Color32[] GetPixels32() { return (Color32[])m_pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, m_pixels, m_pixels.Length); }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height) { }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing in this stub, while
        /// Unity pools and reuses temporary render textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height); }
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Pixels are copied index by index with no scaling, so a smaller source throws here.
        /// Unity's Blit instead draws the source stretched over the whole destination.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { Array.Copy(source.m_pixels, dest.m_pixels, dest.m_pixels.Length); }
    }
}

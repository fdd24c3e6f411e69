// Stand-in for the Unity engine (namespace UnityEngine), which can't run here. It is not the
// engine: only the members that src/ and example/ call, nothing is drawn, rotations are turns
// about the vertical axis, scale moves nothing and colliders are boxes round their positions.
// Engine is the host's side: it runs the scripts' messages frame by frame as Unity would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class SerializeField : Attribute { }

public class Object
{
    public string name;
    internal bool destroyed;

    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    // The object stops at once; it leaves the scene at the end of the frame.
    public static void Destroy(Object o)
    {
        // In Unity a destroyed object still tests as alive until the frame ends; here it tests
        // false at once.
        o.destroyed = true;
        if (o is GameObject g) foreach (var c in g.Tree().SelectMany(t => t.components.Prepend<Object>(t))) c.destroyed = true;
    }

    // Copies the whole hierarchy; references inside it point at the copy.
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        var copies = new Dictionary<Object, Object>();
        // Only a GameObject can be copied here. Unity's Instantiate also accepts a component and
        // copies its GameObject, but this cast throws for anything else.
        var copy = ((GameObject)(Object)original).Copy(null, copies);
        Object Swap(Object o) => o is not null && copies.TryGetValue(o, out var n) ? n : o;
        foreach (var c in copies.Values.OfType<Component>())
            for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) is Object o) f.SetValue(c, Swap(o));
                    if (f.GetValue(c) is Object[] a)
                    {
                        a = (Object[])a.Clone();
                        for (int i = 0; i < a.Length; i++) a[i] = Swap(a[i]);
                        f.SetValue(c, a);
                    }
                }
        copy.transform.position = position;
        copy.transform.eulerAngles = new Vector3(0, rotation.y, 0);
        Engine.Refresh(copy);
        return (T)(Object)copy;
    }

    public static T[] FindObjectsOfType<T>() where T : Component =>
        Engine.scene.Where(g => g.active && !g.destroyed).SelectMany(g => g.components.OfType<T>()).ToArray();
}

public class GameObject : Object
{
    public string tag = "Untagged";
    public readonly Transform transform;
    internal readonly List<Component> components = new();
    bool activeSelf = true;

    public GameObject(string name)
    {
        this.name = name;
        transform = Add(new Transform());
        Engine.scene.Add(this);
    }

    public bool active => activeSelf && (transform.parent == null || transform.parent.gameObject.active);

    public void SetActive(bool value)
    {
        activeSelf = value;
        Engine.Refresh(this);
    }

    public T AddComponent<T>() where T : Component, new() => Add(new T());
    public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// Inactive children are searched too. Unity's GetComponentInChildren skips them unless it is
    /// asked to include inactive objects.
    /// </summary>
    public T GetComponentInChildren<T>() where T : Component =>
        GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

    /// <summary>
    /// A tag that no object carries gives null here, while Unity throws when the tag is not
    /// defined.
    /// </summary>
    public static GameObject FindGameObjectWithTag(string tag) => Engine.scene.FirstOrDefault(g => g.tag == tag && g.active && !g.destroyed);

    T Add<T>(T c) where T : Component
    {
        c.gameObject = this;
        components.Add(c);
        return c;
    }

    internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

    internal GameObject Copy(Transform parent, Dictionary<Object, Object> copies)
    {
        var g = new GameObject(name) { tag = tag, activeSelf = activeSelf };
        copies[this] = g;
        copies[transform] = g.transform;
        g.transform.parent = parent;
        g.transform.Set(transform);
        foreach (var c in components.Where(c => c is not Transform)) copies[c] = g.Add(c.Clone());
        foreach (var child in transform.children) child.gameObject.Copy(g.transform, copies);
        return g;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
    internal virtual Component Clone() => (Component)MemberwiseClone();
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    Transform above;
    Vector3 local;
    float yaw;
    public Vector3 localScale = new Vector3(1, 1, 1);

    float Yaw => yaw + (above == null ? 0 : above.Yaw);

    public Vector3 position
    {
        get => above == null ? local : above.position + Turn(local, above.Yaw);
        set => local = above == null ? value : above.InverseTransformPoint(value);
    }

    public Vector3 eulerAngles
    {
        get => new Vector3(0, (Yaw % 360 + 360) % 360, 0);
        set => yaw = value.y - (above == null ? 0 : above.Yaw);
    }

    public Quaternion rotation => new Quaternion { y = Yaw };

    // Setting the parent keeps the world position and turn.
    public Transform parent
    {
        get => above;
        set
        {
            var p = position;
            var e = eulerAngles;
            above?.children.Remove(this);
            above = value;
            value?.children.Add(this);
            position = p;
            eulerAngles = e;
        }
    }

    public Vector3 forward => Turn(new Vector3(0, 0, 1), Yaw);
    public Vector3 right => Turn(new Vector3(1, 0, 0), Yaw);
    public Vector3 up => new Vector3(0, 1, 0);

    public Vector3 InverseTransformPoint(Vector3 p) => Turn(p - position, -Yaw);
    public Vector3 InverseTransformDirection(Vector3 d) => Turn(d, -Yaw);

    internal void Set(Transform t) => (local, yaw, localScale) = (t.local, t.yaw, t.localScale);

    static Vector3 Turn(Vector3 v, float degrees)
    {
        double r = degrees * Math.PI / 180;
        float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
        return new Vector3(v.x * c + v.z * s, v.y, v.z * c - v.x * s);
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, on, started;
    public static void print(object message) => Debug.Log(message);
}

/// <summary>The host's side: loads and unloads the scene, runs frames and sends messages.</summary>
public static class Engine
{
    internal static readonly List<GameObject> scene = new();
    static HashSet<(Collider, Collider)> touching = new();

    public static void Clear()
    {
        scene.Clear();
        touching.Clear();
        Resources.prefabs.Clear();
        Input.touching = Input.wasTouching = false;
        GoogleMobileAds.Api.RewardBasedVideoAd.instance = null;
    }

    // Starts, Updates, the host's input (as the event system's Update), a physics step,
    // LateUpdates, then destroys.
    public static void Frame(Action input = null)
    {
        // Unity runs physics and sends trigger messages before Update; here they come after Update
        // and the host's input.
        Debug.lines.Clear();
        foreach (var g in scene.Where(g => g.transform.parent == null).ToArray()) Refresh(g);
        foreach (var b in Behaviours().Where(b => !b.started && Alive(b)))
        {
            b.started = true;
            Call(b, "Start");
        }
        foreach (var b in Behaviours()) if (b.started) Call(b, "Update");
        input?.Invoke();
        Physics();
        foreach (var b in Behaviours()) if (b.started) Call(b, "LateUpdate");
        scene.ForEach(g => g.components.RemoveAll(c => c.destroyed));
        foreach (var g in scene.Where(g => g.destroyed)) g.transform.parent?.children.Remove(g.transform);
        scene.RemoveAll(g => g.destroyed);
        Input.wasTouching = Input.touching;
    }

    public static void Send(string message, params object[] args)
    {
        foreach (var b in Behaviours()) Call(b, message, args);
    }

    public static void Quit()
    {
        Send("OnApplicationQuit");
        PlayerPrefs.Save();
    }

    // Awake and OnEnable for the behaviours under g that have come alive.
    internal static void Refresh(GameObject g)
    {
        foreach (var b in g.components.OfType<MonoBehaviour>().ToArray())
        {
            bool wasOn = b.on, awoken = b.awoken;
            // Awake waits until the behaviour is enabled, while Unity calls it on an active object
            // even when the script is disabled. No OnDisable is sent when a behaviour goes off,
            // unlike Unity.
            b.on = Alive(b);
            b.awoken |= b.on;
            if (b.on && !awoken) Call(b, "Awake");
            if (b.on && !wasOn) Call(b, "OnEnable");
        }
        foreach (var t in g.transform.children.ToArray()) Refresh(t.gameObject);
    }

    static IEnumerable<MonoBehaviour> Behaviours() => scene.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray());

    static bool Alive(MonoBehaviour b) => b.enabled && !b.destroyed && b.gameObject.active;

    static void Call(Component c, string message, params object[] args)
    {
        if (c is not MonoBehaviour b || !Alive(b)) return;
        var m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
    }

    static void Physics()
    {
        var live = scene.Where(g => g.active && !g.destroyed).ToArray();
        foreach (var rb in live.Select(g => g.GetComponent<Rigidbody>()).Where(rb => rb != null))
        {
            if (rb.useGravity) rb.velocity += new Vector3(0, -9.81f, 0) * Time.deltaTime;
            rb.transform.position += rb.velocity * Time.deltaTime;
        }
        var colliders = live.Select(g => g.GetComponent<Collider>()).Where(c => c != null).ToArray();
        var now = new HashSet<(Collider, Collider)>();
        foreach (var a in colliders.Where(a => a.GetComponent<Rigidbody>() != null))
            foreach (var b in colliders)
                if (a != b && (a.isTrigger || b.isTrigger) && Overlap(a, b) && !now.Contains((b, a))) now.Add((a, b));
        foreach (var p in now.Except(touching).ToArray()) Pair(p, "OnTriggerEnter");
        foreach (var p in touching.Except(now).ToArray()) Pair(p, "OnTriggerExit");
        touching = now;
    }

    static bool Overlap(Collider a, Collider b)
    {
        Vector3 d = a.transform.position - b.transform.position, s = (a.size + b.size) * 0.5f;
        return Math.Abs(d.x) < s.x && Math.Abs(d.y) < s.y && Math.Abs(d.z) < s.z;
    }

    static void Pair((Collider a, Collider b) p, string message)
    {
        foreach (var c in p.a.gameObject.components.ToArray()) Call(c, message, p.b);
        foreach (var c in p.b.gameObject.components.ToArray()) Call(c, message, p.a);
    }
}

public static class Time
{
    /// <summary>
    /// Fixed at one sixtieth of a second; in Unity it changes from frame to frame.
    /// </summary>
    public static float deltaTime => 1 / 60f;
}

public enum TouchPhase { Began, Stationary }

public struct Touch
{
    public TouchPhase phase;
}

public static class Input
{
    // Set by the host: the finger is down.
    public static bool touching;
    internal static bool wasTouching;
    public static int touchCount => touching ? 1 : 0;
    /// <summary>
    /// The index is ignored and the phase is only Began or Stationary. Unity rejects an index
    /// beyond touchCount and also reports Moved and Ended.
    /// </summary>
    public static Touch GetTouch(int index) => new Touch { phase = wasTouching ? TouchPhase.Stationary : TouchPhase.Began };
}

public enum ForceMode { Impulse }
public enum RigidbodyInterpolation { Interpolate }

public class Rigidbody : Component
{
    public Vector3 velocity;
    public bool useGravity = true;
    public RigidbodyInterpolation interpolation;

    // A mass of 1.
    public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    /// <summary>
    /// Does nothing here; in Unity a torque sets the body spinning.
    /// </summary>
    public void AddTorque(Vector3 torque, ForceMode mode) { }
}

public class Collider : Component
{
    public bool isTrigger;
    // Set by the host: the box round the object's position.
    public Vector3 size;
}

public class MeshCollider : Collider { }

public class Material
{
    public Color color = Color.white;
    readonly Dictionary<string, Color> colors = new();

    public Material() { }
    public Material(Material source) => (color, colors) = (source.color, new(source.colors));

    public void SetColor(string name, Color value) => colors[name] = value;
    public Color GetColor(string name) => colors[name];
}

public class Renderer : Component
{
    public Material material = new Material();

    internal override Component Clone()
    {
        var r = (Renderer)base.Clone();
        r.material = new Material(material);
        return r;
    }
}

public class MeshRenderer : Renderer { }

public class SkinnedMeshRenderer : Renderer
{
    public Transform[] bones;
}

public class Mesh
{
    public Vector3[] vertices;
    public int[] triangles;
}

public class MeshFilter : Component
{
    public Mesh mesh;
}

public class Texture2D
{
    readonly Color[] pixels;

    public Texture2D(int width, int height) => (this.width, this.height, pixels) = (width, height, new Color[width * height]);

    public int width { get; }
    public int height { get; }
    /// <summary>
    /// A coordinate out of range throws or reads another row here. Unity clamps or repeats it by
    /// the texture's wrap mode.
    /// </summary>
    public Color GetPixel(int x, int y) => pixels[y * width + x];
    public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
}

public static class Resources
{
    internal static readonly Dictionary<string, Object> prefabs = new();

    // The host's prefabs: kept out of the scene.
    public static void Register(string path, GameObject prefab)
    {
        prefabs[path] = prefab;
        foreach (var g in prefab.Tree()) Engine.scene.Remove(g);
    }

    public static T Load<T>(string path) where T : Object => prefabs.TryGetValue(path, out var o) ? o as T : null;
}

public static class PlayerPrefs
{
    static Dictionary<string, int> ints = new();
    static string file;

    public static int GetInt(string key, int defaultValue) => ints.TryGetValue(key, out var v) ? v : defaultValue;
    public static void SetInt(string key, int value) => ints[key] = value;

    // The host names the file.
    public static void Load(string path)
    {
        file = path;
        ints = File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split(' ')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new();
    }

    public static void Save() => File.WriteAllLines(file, ints.Select(p => p.Key + " " + p.Value));
}

public static class Random
{
    static readonly System.Random random = new();
    public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
}

public static class Debug
{
    // The frame's lines, for the host to show.
    public static readonly List<(Vector3 start, Vector3 end)> lines = new();

    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
    public static void DrawLine(Vector3 start, Vector3 end, Color color) => lines.Add((start, end));
}

public static class Application
{
    public static void OpenURL(string url) => Console.WriteLine("open " + url);
}

public class AudioClip : Object
{
    public AudioClip(string name) => this.name = name;
}

public class AudioSource : Component
{
    public void Play() => Console.WriteLine("play " + gameObject.name);
    public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound " + clip.name);
}

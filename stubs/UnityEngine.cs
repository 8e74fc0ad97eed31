// Stand-in for the Unity engine (UnityEngine): a plain in-process object model, no rendering or physics. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum FindObjectsSortMode { None }

public class Object
{
    internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", Members);
    static readonly Dictionary<Type, FieldInfo[]> s_fields = new();
    internal bool destroyed;

    public virtual string name { get; set; } = "";
    public override string ToString() => name;
    public override int GetHashCode() => base.GetHashCode();

    // Unity's fake null: a destroyed Object equals null.
    public override bool Equals(object o) => o is null ? destroyed : ReferenceEquals(this, o);
    public static bool operator ==(Object a, Object b) => a is null ? !b : a.Equals(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o is not null && !o.destroyed;

    public static T Instantiate<T>(T original) where T : Object => Clone(original, null, 0);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, 1);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays ? 0 : 1);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, 2, position, rotation);

    // Deferred to the end of the current (or next) Frame.Step.
    public static void Destroy(Object obj)
    {
        if (obj && !Frame.s_pending.Contains(obj)) Frame.s_pending.Add(obj);
    }

    public static void DestroyImmediate(Object obj)
    {
        if (!obj) return;
        if (obj is GameObject g)
        {
            Retire(g);
            Mark(g);
            g.transform.parent?.children.Remove(g.transform);
            return;
        }
        (obj as MonoBehaviour)?.Retire();
        (obj as Component)?.gameObject.components.Remove((Component)obj);
        // A Transform passed here is removed and marked destroyed like any other component. Unity
        // refuses to destroy a Transform and logs an error.
        obj.destroyed = true;
    }

    static void Retire(GameObject g)
    {
        foreach (var c in g.components.ToArray()) (c as MonoBehaviour)?.Retire();
        foreach (var t in g.transform.children.ToArray()) Retire(t.gameObject);
    }

    static void Mark(GameObject g)
    {
        foreach (var c in g.components) c.destroyed = true;
        foreach (var t in g.transform.children) Mark(t.gameObject);
        g.destroyed = true;
        GameObject.s_all.Remove(g);
    }

    public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object =>
        GameObject.s_all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

    // mode 0: the original's world pose, then parent keeping it; 1: under parent, locals kept; 2: the given world pose.
    static T Clone<T>(T original, Transform parent, int mode, Vector3 position = default, Quaternion rotation = default) where T : Object
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<Object, Object>();
        GameObject src = original as GameObject ?? (original as Component)?.gameObject;
        if (src is null)
        {
            var copy = (T)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, map[original] = copy, map, 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        GameObject.s_suspend++;
        try
        {
            Transform clone = CloneTree(src, map).transform;
            foreach (var (from, to) in map.ToArray())
                if (from is Component and not Transform) CopyFields(from, to, map, 0);
            clone.name = src.name + "(Clone)";
            if (mode == 0)
            {
                clone.localPosition = src.transform.position;
                clone.localRotation = src.transform.rotation;
            }
            clone.SetParent(parent, mode == 0);
            if (mode == 2) clone.SetPositionAndRotation(position, rotation);
        }
        finally
        {
            GameObject.s_suspend--;
        }
        GameObject.Refresh((GameObject)map[src]);
        return (T)map[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var g = new GameObject(src.name) { activeSelf = src.activeSelf, layer = src.layer };
        Transform st = src.transform, t = g.transform;
        t.localPosition = st.localPosition;
        t.localRotation = st.localRotation;
        t.localScale = st.localScale;
        map[src] = g;
        map[st] = t;
        foreach (var c in src.components.Where(c => c is not Transform)) map[c] = g.AddComponent(c.GetType());
        foreach (var child in st.children) CloneTree(child.gameObject, map).transform.SetParent(t, false);
        return g;
    }

    // Copies serialized fields the way Unity's Instantiate does.
    static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
    {
        for (Type t = from.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
        {
            if (!s_fields.TryGetValue(t, out var fields)) s_fields[t] = fields = t.GetFields(Members).Where(Serialized).ToArray();
            foreach (var f in fields) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }
    }

    static bool Serialized(FieldInfo f) =>
        !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Storable(f.FieldType);

    static bool Storable(Type t)
    {
        if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object)) return false;
        if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>);
        return t.IsArray || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false);
    }

    static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
    {
        if (v is Object o) return map.GetValueOrDefault(o, o);
        if (v is Array a)
        {
            var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map, depth), i);
            return array;
        }
        Type t = v?.GetType();
        if (v is IList list && t.IsGenericType)
        {
            var copy = (IList)Activator.CreateInstance(t);
            foreach (var e in list) copy.Add(CopyValue(e, map, depth));
            return copy;
        }
        if (v is null || v is string || t.IsPrimitive || t.IsEnum || !t.IsDefined(typeof(SerializableAttribute), false) || depth > 10 || t.Namespace == "System") return v;
        // A [Serializable] struct (already a boxed copy) or class (cloned): its fields by the same rule.
        object clone = t.IsValueType ? v : s_memberwiseClone.Invoke(v, null);
        CopyFields(v, clone, map, depth + 1);
        return clone;
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> s_all = new();
    internal static int s_suspend;
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        components.Add(transform = new Transform { gameObject = this });
        s_all.Add(this);
    }

    public Transform transform { get; }
    public int layer { get; set; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (activeSelf == value) return;
        activeSelf = value;
        Refresh(this);
    }

    // Runs Awake, or stops coroutines, over the hierarchy after an activation change.
    internal static void Refresh(GameObject g)
    {
        if (s_suspend > 0 || g.destroyed) return;
        foreach (var c in g.components.ToArray()) (c as MonoBehaviour)?.Sync();
        foreach (var t in g.transform.children.ToArray()) Refresh(t.gameObject);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        c.gameObject = this;
        components.Add(c);
        (c as MonoBehaviour)?.Sync();
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => Tree(this, includeInactive).OfType<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(this, includeInactive).OfType<T>().ToArray();

    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t is not null; t = t.parent)
        {
            if (t.gameObject.activeInHierarchy && t.GetComponent<T>() is T c) return c;
        }
        return default;
    }

    // Components depth first, the object itself first (lazily, so First stops early).
    static IEnumerable<Component> Tree(GameObject g, bool inactive)
    {
        if (!inactive && !g.activeInHierarchy) return [];
        return g.components.Concat(g.transform.children.SelectMany(t => Tree(t.gameObject, inactive)));
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    /// <summary>
    /// This is a plain field, so setting it sends no OnEnable or OnDisable, unlike Unity's enabled
    /// property. It still gates Start and the update messages through live.
    /// </summary>
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    static readonly Dictionary<(Type, string), MethodInfo> s_messages = new();
    internal bool awoken, started;
    internal bool live => awoken && enabled && gameObject.activeInHierarchy;

    // Unity messages, found by reflection and cached per type.
    internal void Send(string message)
    {
        var key = (GetType(), message);
        if (!s_messages.TryGetValue(key, out var m)) s_messages[key] = m = Find(GetType(), message);
        try
        {
            m?.Invoke(this, null);
        }
        catch (Exception ex)
        {
            System.Console.Error.WriteLine((ex as TargetInvocationException)?.InnerException ?? ex);
        }
    }

    static MethodInfo Find(Type t, string n) => t == typeof(MonoBehaviour) ? null : t.GetMethod(n, Members, null, Type.EmptyTypes, null) ?? Find(t.BaseType, n);

    // Sends Awake when first active; stops the coroutines when inactive.
    internal void Sync()
    {
        // Only Awake is sent on activation. Unity also sends OnEnable after Awake, and OnDisable
        // on deactivation, and neither message is sent anywhere in this stub.
        if (destroyed || GameObject.s_suspend > 0) return;
        if (!gameObject.activeInHierarchy) StopAllCoroutines();
        else if (!awoken)
        {
            awoken = true;
            Send("Awake");
        }
    }

    internal void Retire()
    {
        // Only OnDestroy is sent. Unity sends OnDisable before OnDestroy for a behaviour that was
        // active and enabled.
        if (awoken)
        {
            awoken = false;
            Send("OnDestroy");
        }
        StopAllCoroutines();
    }

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!gameObject.activeInHierarchy)
        {
            System.Console.Error.WriteLine("Error: Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        var c = new Coroutine(this, routine ?? throw new NullReferenceException());
        Coroutine.s_all.Add(c);
        c.Resume();
        return c;
    }

    public void StopAllCoroutines() => Coroutine.s_all.Where(c => c.owner == this).ToList().ForEach(c => c.Stop());
}

public sealed class WaitForSeconds(float seconds)
{
    internal readonly float seconds = seconds;
}

// Runs a routine up to what it waits for: the next frame (null) or WaitForSeconds.
public sealed class Coroutine(MonoBehaviour owner, IEnumerator routine)
{
    internal static readonly List<Coroutine> s_all = new();
    internal readonly MonoBehaviour owner = owner;
    int frame;
    double until;

    internal void Stop() => s_all.Remove(this);

    internal void Resume()
    {
        try
        {
            if (routine.MoveNext())
            {
                frame = Time.frameCount + 1;
                // Any yielded value other than WaitForSeconds, such as WaitForEndOfFrame or a
                // nested coroutine, waits a single frame here. Unity waits for what such a value
                // stands for, for example the whole nested coroutine.
                until = routine.Current is WaitForSeconds w ? Time.s_time + w.seconds - 1e-6 : 0;
                return;
            }
        }
        catch (Exception e)
        {
            System.Console.Error.WriteLine(e);
        }
        Stop();
    }

    internal static void Advance()
    {
        foreach (var c in s_all.ToArray())
        {
            if (!s_all.Contains(c)) continue;
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.Stop();
            else if (Time.frameCount >= c.frame && Time.s_time >= c.until) c.Resume();
        }
    }
}

// Stand-in API: the host drives the frames.
public static class Frame
{
    internal static readonly List<Object> s_pending = new();

    public static void Step(float dt = 0.02f)
    {
        Time.s_time += dt;
        Time.deltaTime = dt;
        Time.fixedDeltaTime = dt;
        Time.frameCount++;
        var live = GameObject.s_all.SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.live).ToList();
        foreach (var b in live.Where(b => !b.started).ToList())
        {
            b.started = true;
            if (b.live) b.Send("Start");
        }
        // FixedUpdate runs exactly once per Step with fixedDeltaTime equal to dt. Unity runs it on
        // its own fixed timestep, which can mean zero or several calls per frame.
        Each(live, "FixedUpdate");
        Each(live, "Update");
        Coroutine.Advance();
        Each(live, "LateUpdate");
        while (s_pending.Count > 0)
        {
            var pending = s_pending.ToArray();
            s_pending.Clear();
            foreach (var o in pending) Object.DestroyImmediate(o);
        }
        Input.EndStep();
    }

    static void Each(List<MonoBehaviour> live, string message)
    {
        foreach (var b in live.Where(b => b.live)) b.Send(message);
    }

    public static void Run(float seconds, float dt = 0.02f)
    {
        for (double end = Time.s_time + seconds - 1e-6; Time.s_time < end;) Step(dt);
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    Quaternion _localRotation = Quaternion.identity;

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get => _localRotation; set => _localRotation = value.normalized; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 localEulerAngles => localRotation.eulerAngles;
    public Transform parent { get; private set; }
    public Transform root => parent is null ? this : parent.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public Vector3 position
    {
        get => parent is null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent is null ? value : parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => parent is null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 eulerAngles => rotation.eulerAngles;
    public Vector3 lossyScale => parent is null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public void SetPositionAndRotation(Vector3 p, Quaternion r)
    {
        position = p;
        rotation = r;
    }

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
        return parent is null ? v : parent.TransformPoint(v);
    }

    public Vector3 InverseTransformPoint(Vector3 p) =>
        Div(Quaternion.Inverse(localRotation) * ((parent is null ? p : parent.InverseTransformPoint(p)) - localPosition), localScale);

    static Vector3 Div(Vector3 a, Vector3 b) => new(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

    /// <summary>
    /// This matches direct children by their exact name only. Unity's Transform.Find also takes
    /// slash-separated paths into deeper descendants.
    /// </summary>
    public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (!p) p = null;
        Vector3 wp = position, ls = lossyScale;
        Quaternion wr = rotation;
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            localScale = p is null ? ls : Div(ls, p.lossyScale);
        }
        GameObject.Refresh(gameObject);
    }
}

public class ScriptableObject : Object
{
    /// <summary>
    /// The instance is only constructed. Unity also sends Awake and OnEnable to a new
    /// ScriptableObject.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
}

public class Collider : Component
{
    public bool enabled = true, isTrigger;
}

public class BoxCollider : Collider
{
    public Vector3 center, size = Vector3.one;
}

public class CapsuleCollider : Collider
{
    public Vector3 center;
    public float radius = 0.5f, height = 2;
}

public class Renderer : Component
{
    public bool enabled = true;
}

public class MeshRenderer : Renderer { }
public class SkinnedMeshRenderer : Renderer { }
public class ParticleSystemRenderer : Renderer { }
public class ParticleSystem : Component { }
public class Light : Behaviour { }

public class ParticleSystemForceField : Behaviour
{
    public float endRange = 1;
}

public class Rigidbody : Component
{
    public float mass = 1;
    public Vector3 velocity;
}

public class Mesh : Object
{
    public Bounds bounds;
}

public class MeshFilter : Component
{
    public Mesh sharedMesh;
}

[Serializable]
public struct LOD
{
    public Renderer[] renderers;
}

public class LODGroup : Component
{
    [SerializeField] LOD[] _lods = [];
    public LOD[] GetLODs() => (LOD[])_lods.Clone();
    public void SetLODs(LOD[] lods) => _lods = (LOD[])lods.Clone();
    public void RecalculateBounds() { }
}

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public float volume = 1;
    public bool loop;
    bool playing;
    double started;

    public bool isPlaying => playing && clip && (loop || Time.s_time < started + clip.length - 1e-6);
    public void Stop() => playing = false;

    public void Play()
    {
        playing = clip;
        started = Time.s_time;
    }
}

public class AudioClip : Object
{
    public float length { get; private set; }
    /// <summary>
    /// Length is given in seconds. Unity's AudioClip.Create instead takes a sample count, channels
    /// and frequency, and the length follows from those.
    /// </summary>
    public static AudioClip Create(string name, float length) => new() { name = name, length = length };
}

public class Texture2D : Object
{
    public Texture2D(int width, int height) { }
}

public class Sprite : Object
{
    /// <summary>
    /// The texture, rect and pivot are ignored and the sprite holds no image. Unity builds the
    /// sprite from that region of the texture.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new();
}

public class Shader : Object
{
    static readonly Dictionary<string, Shader> s_shaders = new();
    /// <summary>
    /// Any name gives a shader, created on first use and shared afterwards. Unity's Shader.Find
    /// returns null for a shader it does not have.
    /// </summary>
    public static Shader Find(string name) => s_shaders.TryGetValue(name, out var s) ? s : s_shaders[name] = new() { name = name };
}

public class Material(Shader shader) : Object
{
    public Shader shader = shader;
}

// Text bundles: a node per line, 2 spaces of indent per depth: "Name [at x,y,z] [scale s] [mesh] [light] [audio]".
public class AssetBundle : Object
{
    static readonly string[] s_keys = { "at", "scale", "mesh", "light", "audio" };
    static readonly Mesh s_unitMesh = new() { name = "unit", bounds = new(Vector3.zero, Vector3.one) };
    readonly List<Object> assets = new();

    public static AssetBundle LoadFromFile(string path)
    {
        if (!File.Exists(path))
        {
            System.Console.Error.WriteLine("Error: Unable to open archive file: " + path);
            return null;
        }
        var bundle = new AssetBundle { name = Path.GetFileName(path) };
        // The loaded objects are live scene objects under an inactive holder. Unity's bundle
        // prefabs are assets outside any scene. They stay out of FindObjectsByType and get no
        // Awake only because the holder is inactive.
        var holder = new GameObject(path);
        holder.SetActive(false);
        var stack = new List<Transform> { holder.transform };
        foreach (var line in File.ReadAllLines(path))
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0][0] == '#') continue;
            int depth = Math.Min((line.Length - line.TrimStart().Length) / 2, stack.Count - 1);
            int k = 1;
            while (k < w.Length && !s_keys.Contains(w[k])) k++;
            var go = new GameObject(string.Join(" ", w, 0, k));
            Transform tr = go.transform;
            tr.SetParent(stack[depth], false);
            stack.RemoveRange(depth + 1, stack.Count - depth - 1);
            stack.Add(tr);
            if (depth == 0) bundle.assets.Add(go);
            for (; k < w.Length; k++)
            {
                if (w[k] == "at") tr.localPosition = Vec(w[++k]);
                else if (w[k] == "scale") tr.localScale = Vector3.one * float.Parse(w[++k], CultureInfo.InvariantCulture);
                else if (w[k] == "light") go.AddComponent<Light>();
                else if (w[k] == "audio") go.AddComponent<AudioSource>().clip = AudioClip.Create(go.name, 1);
                else if (w[k] == "mesh")
                {
                    go.AddComponent<MeshFilter>().sharedMesh = s_unitMesh;
                    go.AddComponent<MeshRenderer>();
                    bundle.assets.Add(new Material(Shader.Find("Custom/Creature")) { name = go.name });
                }
            }
        }
        return bundle;
    }

    static Vector3 Vec(string s)
    {
        float[] p = s.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        return new(p[0], p[1], p[2]);
    }

    public T LoadAsset<T>(string name) where T : Object =>
        assets.Where(a => string.Equals(a.name, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase))
            .Select(a => a as T ?? (a as GameObject)?.GetComponent<T>())
            .FirstOrDefault(a => a != null);

    public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();
}

public static class ScreenCapture
{
    /// <summary>
    /// This writes the same fixed bytes at once on every call. Unity captures the rendered screen,
    /// and writes the file at the end of the frame.
    /// </summary>
    public static void CaptureScreenshot(string path) =>
        File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNgYGAAAAAEAAH2FzhVAAAAAElFTkSuQmCC"));
}

public static class Application
{
    /// <summary>
    /// This path is settable so the host can move it. In Unity it is read-only and its location
    /// depends on the platform.
    /// </summary>
    public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "saves");
}

public static class Time
{
    internal static double s_time;
    public static float time => (float)s_time;
    public static float deltaTime { get; internal set; } = 0.02f;
    public static float fixedDeltaTime { get; internal set; } = 0.02f;
    public static int frameCount { get; internal set; }
}

public static class Input
{
    static readonly HashSet<KeyCode> s_down = new();

    public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

    // Stand-in API for the host: the key is down until the end of the step.
    public static void Tap(KeyCode key) => s_down.Add(key);

    internal static void EndStep() => s_down.Clear();
}

public enum KeyCode { None = 0, B = 98, UpArrow = 273, DownArrow, RightArrow, LeftArrow }

// Only the game's layers that the mod uses.
public struct LayerMask
{
    static readonly Dictionary<int, string> s_layers = new() { [0] = "Default", [16] = "piece_nonsolid" };

    public static int NameToLayer(string name) => s_layers.FirstOrDefault(l => l.Value == name, new(-1, "")).Key;
    public static string LayerToName(int layer) => s_layers.GetValueOrDefault(layer, "");
}

public sealed class SerializeField : Attribute { }

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;

    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 up => new(0, 1, 0);
    public static Vector3 forward => new(0, 0, 1);
    public static Vector3 right => new(1, 0, 0);
    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => (float)Math.Sqrt(sqrMagnitude);
    public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => a * d;
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object o) => o is Vector3 v && x == v.x && y == v.y && z == v.z;
    public override int GetHashCode() => (x, y, z).GetHashCode();
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Min(Vector3 a, Vector3 b) => new(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    public static Vector3 Max(Vector3 a, Vector3 b) => new(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
    public static Vector3 ClampMagnitude(Vector3 v, float max) => v.sqrMagnitude > max * max ? v.normalized * max : v;

    public static float Angle(Vector3 a, Vector3 b)
    {
        float den = (float)Math.Sqrt(a.sqrMagnitude * b.sqrMagnitude);
        return den < 1e-15f ? 0 : (float)Math.Acos(Mathf.Clamp(Dot(a, b) / den, -1, 1)) * Mathf.Rad2Deg;
    }

    // Rotates the direction of a toward b, interpolating the lengths.
    public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
    {
        t = Mathf.Clamp01(t);
        float angle = Angle(a, b);
        if (a.sqrMagnitude < 1e-12f || b.sqrMagnitude < 1e-12f || angle < 1e-3f) return Lerp(a, b, t);
        Vector3 axis = Cross(a, b);
        if (axis.sqrMagnitude < 1e-12f) axis = Cross(a, Math.Abs(a.normalized.x) < 0.9f ? right : up);
        return Quaternion.AngleAxis(angle * t, axis) * a.normalized * Mathf.Lerp(a.magnitude, b.magnitude, t);
    }

    public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
    {
        smoothTime = Math.Max(0.0001f, smoothTime);
        float omega = 2 / smoothTime;
        float k = omega * deltaTime;
        float e = 1 / (1 + k + 0.48f * k * k + 0.235f * k * k * k);
        Vector3 change = ClampMagnitude(current - target, maxSpeed * smoothTime);
        Vector3 temp = (currentVelocity + omega * change) * deltaTime;
        currentVelocity = (currentVelocity - omega * temp) * e;
        Vector3 output = current - change + (change + temp) * e;
        if (Dot(target - current, output - target) <= 0) return output;
        currentVelocity = zero;
        return target;
    }
}

public record struct Vector2(float x, float y);

public record struct Vector2Int(int x, int y)
{
    public static Vector2Int zero => new(0, 0);
    public override string ToString() => $"({x}, {y})";
}

public struct Quaternion(float x, float y, float z, float w)
{
    public float x = x, y = y, z = z, w = w;

    public static Quaternion identity => new(0, 0, 0, 1);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        Vector3 t = 2 * Vector3.Cross(u, v);
        return v + q.w * t + Vector3.Cross(u, t);
    }

    static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
    static Quaternion Mul(Quaternion q, float s) => new(q.x * s, q.y * s, q.z * s, q.w * s);
    public Quaternion normalized => Dot(this, this) < 1e-20f ? identity : Mul(this, 1 / (float)Math.Sqrt(Dot(this, this)));
    public static Quaternion Inverse(Quaternion q) => Mul(new(-q.x, -q.y, -q.z, q.w), 1 / Math.Max(Dot(q, q), 1e-20f));
    public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

    // Unity order: Z first, then X, then Y.
    public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
        Vector3 n = axis.normalized;
        double h = angle * Math.PI / 360;
        float s = (float)Math.Sin(h);
        return new(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
    }

    public Vector3 eulerAngles
    {
        get
        {
            Quaternion q = normalized;
            float m12 = 2 * (q.y * q.z - q.w * q.x);
            if (Math.Abs(m12) > 0.999999f)
                return N(new Vector3(m12 < 0 ? 90 : -90, Mathf.Atan2(2 * (q.w * q.y - q.x * q.z), 1 - 2 * (q.y * q.y + q.z * q.z)) * Mathf.Rad2Deg, 0));
            return N(new Vector3((float)Math.Asin(-m12), Mathf.Atan2(2 * (q.x * q.z + q.w * q.y), 1 - 2 * (q.x * q.x + q.y * q.y)),
                Mathf.Atan2(2 * (q.x * q.y + q.w * q.z), 1 - 2 * (q.x * q.x + q.z * q.z))) * Mathf.Rad2Deg);
        }
    }

    static Vector3 N(Vector3 v) => new(N(v.x), N(v.y), N(v.z));
    static float N(float d) => (d = Mathf.Repeat(d, 360)) >= 360 ? 0 : d;

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    // The Euler angles that turn Vector3.forward to forward, with the roll that brings Vector3.up nearest to upwards.
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        Vector3 f = forward.normalized;
        if (f == Vector3.zero) return identity;
        float pitch = (float)Math.Asin(-Mathf.Clamp(f.y, -1, 1));
        float yaw = Mathf.Atan2(f.x, f.z);
        Vector3 right = Vector3.Cross(upwards, f), level = new((float)Math.Cos(yaw), 0, -(float)Math.Sin(yaw));
        float roll = Mathf.Atan2(Vector3.Dot(right, Vector3.Cross(f, level)), Vector3.Dot(right, level));
        return Euler(new Vector3(pitch, yaw, roll) * Mathf.Rad2Deg);
    }
}

public static class Mathf
{
    public const float Rad2Deg = 180 / (float)Math.PI;

    public static float Min(float a, float b) => a < b ? a : b;
    public static int Min(int a, int b) => a < b ? a : b;
    public static float Max(float a, float b) => a > b ? a : b;
    public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
    public static float Clamp01(float v) => Clamp(v, 0, 1);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0;
    public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0, length);
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    public static int RoundToInt(float f) => (int)Math.Round(f);

    public static float DeltaAngle(float current, float target)
    {
        float d = Repeat(target - current, 360);
        return d > 180 ? d - 360 : d;
    }

    public static float SmoothStep(float from, float to, float t)
    {
        t = Clamp01(t);
        t = t * t * (3 - 2 * t);
        return to * t + from * (1 - t);
    }
}

public struct Bounds(Vector3 center, Vector3 size)
{
    public Vector3 center = center, extents = size * 0.5f;

    public Vector3 size => extents * 2;
    public Vector3 min => center - extents;
    public Vector3 max => center + extents;

    public void Encapsulate(Vector3 p)
    {
        Vector3 min = Vector3.Min(this.min, p), max = Vector3.Max(this.max, p);
        extents = (max - min) * 0.5f;
        center = min + extents;
    }

    public void Encapsulate(Bounds b)
    {
        Encapsulate(b.min);
        Encapsulate(b.max);
    }
}

public record struct Rect(float x, float y, float width, float height);

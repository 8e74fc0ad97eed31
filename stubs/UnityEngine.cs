// Stand-in for the Unity engine (UnityEngine): a plain in-process object model, no rendering or physics. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum FindObjectsSortMode { None, InstanceID }

public class Object
{
    static int s_nextId;
    readonly int id = ++s_nextId;
    internal bool destroyed;

    public virtual string name { get; set; } = "";
    public int GetInstanceID() => id;
    public override string ToString() => name;
    public override int GetHashCode() => id;
    public override bool Equals(object o) => o is null ? destroyed : ReferenceEquals(this, o);

    // Unity's fake null: a destroyed Object equals null.
    public static bool operator ==(Object a, Object b) => a is null ? b is null || b.destroyed : b is null ? a.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

    public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, 0, default, default);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, 1, default, default);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
        (T)Clone(original, parent, worldPositionStays ? 0 : 1, default, default);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, 2, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
        (T)Clone(original, parent, 2, position, rotation);
    public static Object Instantiate(Object original) => Clone(original, null, 0, default, default);
    public static void DontDestroyOnLoad(Object target) { }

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
            g.transform._parent?.children.Remove(g.transform);
        }
        else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
        else
        {
            (obj as MonoBehaviour)?.Retire();
            (obj as Component)?.gameObject.components.Remove((Component)obj);
            obj.destroyed = true;
        }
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

    public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();

    public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
    {
        var list = new List<T>();
        foreach (var g in GameObject.s_all.Where(g => g.activeInHierarchy).ToArray())
            list.AddRange(g.components.Prepend<Object>(g).OfType<T>());
        return mode == FindObjectsSortMode.None ? list.ToArray() : list.OrderBy(o => o.GetInstanceID()).ToArray();
    }

    // mode 0: the original's world pose, then parent keeping it; 1: under parent, locals kept; 2: the given world pose.
    static Object Clone(Object original, Transform parent, int mode, Vector3 pos, Quaternion rot)
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<Object, Object>();
        GameObject src = original as GameObject ?? (original as Component)?.gameObject;
        if (src is null)
        {
            Type t = original.GetType();
            var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? (Object)Activator.CreateInstance(t, true) : (Object)Serial.s_clone.Invoke(original, null);
            Serial.CopyFields(original, map[original] = copy, map, 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        GameObject.s_suspend++;
        try
        {
            Transform st = src.transform, tr = CloneTree(src, map).transform;
            foreach (var kv in map.ToArray())
                if (kv.Key is Component && !(kv.Key is Transform)) Serial.CopyFields(kv.Key, kv.Value, map, 0);
            tr.name = src.name + "(Clone)";
            if (mode == 0) { tr.localPosition = st.position; tr.localRotation = st.rotation; }
            tr.SetParent(parent, mode == 0);
            if (mode == 2) tr.SetPositionAndRotation(pos, rot);
        }
        finally { GameObject.s_suspend--; }
        GameObject.Refresh((GameObject)map[src]);
        return map[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var g = new GameObject(src.name) { activeSelf = src.activeSelf, layer = src.layer, tag = src.tag };
        Transform st = src.transform, t = g.transform;
        t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
        map[src] = g;
        map[st] = t;
        foreach (var c in src.components.Where(c => !(c is Transform)))
        {
            var n = (Component)Activator.CreateInstance(c.GetType(), true);
            n._go = g;
            g.components.Add(n);
            map[c] = n;
        }
        foreach (var ch in st.children)
        {
            var ct = CloneTree(ch.gameObject, map).transform;
            ct._parent = t;
            t.children.Add(ct);
        }
        return g;
    }
}

// Copies serialized fields the way Unity's Instantiate does.
static class Serial
{
    internal static readonly MethodInfo s_clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

    internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
    {
        for (Type t = from.GetType(); t != typeof(Object) && t != typeof(object) && t != null; t = t.BaseType)
        {
            if (!s_fields.TryGetValue(t, out var fs))
                s_fields[t] = fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Storable(f.FieldType))
                    .ToArray();
            foreach (var f in fs) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }
    }

    static bool Storable(Type t)
    {
        if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object)) return false;
        if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>);
        return t.IsArray || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false);
    }

    static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
    {
        if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
        if (v is Array a)
        {
            var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
            return arr;
        }
        Type t = v?.GetType();
        if (v is IList l && t.IsGenericType)
        {
            var nl = (IList)Activator.CreateInstance(t);
            foreach (var e in l) nl.Add(CopyValue(e, map, depth));
            return nl;
        }
        if (v is null || v is string || t.IsPrimitive || t.IsEnum || !t.IsDefined(typeof(SerializableAttribute), false) || depth > 10 || t.Namespace == "System") return v;
        // A [Serializable] struct (already a boxed copy) or class (cloned): its fields by the same rule.
        object copy = t.IsValueType ? v : s_clone.Invoke(v, null);
        CopyFields(v, copy, map, depth + 1);
        return copy;
    }
}

public class GameObject : Object
{
    internal static readonly List<GameObject> s_all = new List<GameObject>();
    internal static int s_suspend;
    internal readonly List<Component> components = new List<Component>();

    public GameObject() : this("New Game Object") { }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        this.components.Add(transform = new Transform { _go = this });
        s_all.Add(this);
        foreach (var t in components) AddComponent(t);
    }

    public Transform transform { get; }
    public GameObject gameObject => this;
    public int layer { get; set; }
    public string tag { get; set; } = "Untagged";
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && !destroyed && (transform._parent is null || transform._parent.gameObject.activeInHierarchy);
    public bool CompareTag(string t) => tag == t;

    public void SetActive(bool value)
    {
        if (activeSelf == value) return;
        activeSelf = value;
        Refresh(this);
    }

    // Runs Awake/OnEnable/OnDisable over the hierarchy after an activation change.
    internal static void Refresh(GameObject g)
    {
        if (s_suspend > 0 || g.destroyed) return;
        foreach (var c in g.components.ToArray()) (c as MonoBehaviour)?.Sync();
        foreach (var t in g.transform.children.ToArray()) Refresh(t.gameObject);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (GetComponent(rc.type) == null) AddComponent(rc.type);
        var c = (Component)Activator.CreateInstance(type, true);
        c._go = this;
        components.Add(c);
        (c as MonoBehaviour)?.Sync();
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    public T GetComponentInChildren<T>(bool includeInactive = false) => Tree(this, includeInactive).OfType<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(this, includeInactive).OfType<T>().ToArray();
    public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

    public T[] GetComponentsInParent<T>()
    {
        var l = new List<T>();
        for (Transform t = transform; !(t is null); t = t._parent)
            if (t.gameObject.activeInHierarchy) l.AddRange(t.gameObject.components.OfType<T>());
        return l.ToArray();
    }

    // Components depth first, the object itself first (lazily, so First stops early).
    static IEnumerable<Component> Tree(GameObject g, bool inactive)
    {
        if (!inactive && !g.activeInHierarchy) yield break;
        foreach (var c in g.components) yield return c;
        foreach (var ch in g.transform.children)
            foreach (var c in Tree(ch.gameObject, inactive)) yield return c;
    }
}

public class Component : Object
{
    internal GameObject _go;

    public GameObject gameObject => _go;
    public Transform transform => _go.transform;
    public override string name { get => _go.name; set => _go.name = value; }
    public string tag { get => _go.tag; set => _go.tag = value; }
    public bool CompareTag(string t) => _go.CompareTag(t);
    public T GetComponent<T>() => _go.GetComponent<T>();
    public Component GetComponent(Type type) => _go.GetComponent(type);
    public T[] GetComponents<T>() => _go.GetComponents<T>();
    public bool TryGetComponent<T>(out T component) => _go.TryGetComponent(out component);
    public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
    public T[] GetComponentsInParent<T>() => _go.GetComponentsInParent<T>();
}

public class Behaviour : Component
{
    [SerializeField] bool _enabled = true;

    public bool enabled { get => _enabled; set { _enabled = value; (this as MonoBehaviour)?.Sync(); } }
    public bool isActiveAndEnabled => _enabled && _go.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, live, started;

    // Sends Awake/OnEnable/OnDisable as the active and enabled state now requires.
    internal void Sync()
    {
        if (destroyed || GameObject.s_suspend > 0) return;
        if (!awoken && _go.activeInHierarchy) { awoken = true; Msg.Send(this, Msg.Awake); }
        bool want = !destroyed && awoken && enabled && _go.activeInHierarchy;
        if (want == live) return;
        live = want;
        Msg.Send(this, want ? Msg.OnEnable : Msg.OnDisable);
        if (!_go.activeInHierarchy) StopAllCoroutines();
    }

    internal void Retire()
    {
        if (live) { live = false; Msg.Send(this, Msg.OnDisable); }
        if (awoken) { awoken = false; Msg.Send(this, Msg.OnDestroy); }
        StopAllCoroutines();
    }

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!_go.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
            return null;
        }
        var c = new Coroutine(this, routine ?? throw new NullReferenceException());
        c.Resume();
        return c;
    }

    public void StopCoroutine(Coroutine routine) => routine?.Stop();
    public void StopAllCoroutines() => Coroutine.s_all.Where(c => c.owner == this).ToList().ForEach(c => c.Stop());
}

// Unity messages, found by reflection and cached per type.
static class Msg
{
    internal const int Awake = 0, OnEnable = 1, OnDisable = 2, OnDestroy = 3, Start = 4, FixedUpdate = 5, Update = 6, LateUpdate = 7;
    static readonly string[] s_names = { "Awake", "OnEnable", "OnDisable", "OnDestroy", "Start", "FixedUpdate", "Update", "LateUpdate" };
    static readonly Dictionary<Type, MethodInfo[]> s_cache = new Dictionary<Type, MethodInfo[]>();

    internal static void Send(MonoBehaviour b, int msg)
    {
        if (!s_cache.TryGetValue(b.GetType(), out var ms))
            s_cache[b.GetType()] = ms = s_names.Select(n => Find(b.GetType(), n)).ToArray();
        try
        {
            if (ms[msg]?.Invoke(b, null) is IEnumerator e && msg == Start) b.StartCoroutine(e);
        }
        catch (Exception ex) { System.Console.Error.WriteLine((ex as TargetInvocationException)?.InnerException ?? ex); }
    }

    static MethodInfo Find(Type t, string n) => t == typeof(MonoBehaviour) ? null
        : t.GetMethod(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null)
            ?? Find(t.BaseType, n);
}

public class YieldInstruction { }
public sealed class WaitForEndOfFrame : YieldInstruction { }
public sealed class WaitForFixedUpdate : YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed class Coroutine : YieldInstruction
{
    internal static readonly List<Coroutine> s_all = new List<Coroutine>();
    internal readonly MonoBehaviour owner;
    readonly IEnumerator routine;
    bool done, endOfFrame;
    Coroutine waiter, waitingOn;
    int frame;
    double until;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
        this.owner = owner;
        this.routine = routine;
        s_all.Add(this);
    }

    internal void Stop() { done = true; s_all.Remove(this); }

    // Runs up to the next yield and records what it waits for.
    internal void Resume()
    {
        while (!done)
        {
            waitingOn = null; endOfFrame = false; until = 0;
            object y;
            try
            {
                if (!routine.MoveNext()) { Finish(); return; }
                y = routine.Current;
            }
            catch (Exception e) { System.Console.Error.WriteLine(e); Finish(); return; }
            frame = Time.frameCount + 1;
            if (y is WaitForSeconds w) until = Time.s_time + w.seconds - 1e-6;
            else if (y is WaitForEndOfFrame) { endOfFrame = true; if (Frame.s_inStep && !Frame.s_endPhase) frame--; }
            else if (y is IEnumerator || y is Coroutine)
            {
                var c = y as Coroutine;
                if (c == null) (c = new Coroutine(owner, (IEnumerator)y)).Resume();
                if (c.done) continue;
                c.waiter = this;
                waitingOn = c;
            }
            return;
        }
    }

    void Finish()
    {
        Stop();
        if (waiter != null && !waiter.done && waiter.waitingOn == this) waiter.Resume();
    }

    internal static void Advance(bool endPhase)
    {
        foreach (var c in s_all.ToArray())
        {
            if (c.done) continue;
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.Stop();
            else if (c.waitingOn == null && c.endOfFrame == endPhase && Time.frameCount >= c.frame && Time.s_time >= c.until) c.Resume();
        }
    }
}

// Stand-in API: the host drives the frames.
public static class Frame
{
    internal static bool s_inStep, s_endPhase;
    internal static readonly List<Object> s_pending = new List<Object>();

    public static void Step(float dt = 0.02f)
    {
        s_inStep = true;
        try
        {
            Time.s_time += dt;
            Time.deltaTime = Time.fixedDeltaTime = dt;
            Time.frameCount++;
            var live = GameObject.s_all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.live).ToList();
            foreach (var b in live.Where(b => !b.started).ToList())
            {
                b.started = true;
                if (b.live) Msg.Send(b, Msg.Start);
            }
            Each(live, Msg.FixedUpdate);
            Each(live, Msg.Update);
            Coroutine.Advance(false);
            Each(live, Msg.LateUpdate);
            s_endPhase = true;
            Coroutine.Advance(true);
            s_endPhase = false;
            while (s_pending.Count > 0)
            {
                var a = s_pending.ToArray();
                s_pending.Clear();
                foreach (var o in a) Object.DestroyImmediate(o);
            }
            Input.EndStep();
        }
        finally { s_inStep = s_endPhase = false; }
    }

    static void Each(List<MonoBehaviour> live, int msg)
    {
        foreach (var b in live) if (b.live) Msg.Send(b, msg);
    }

    public static void Run(float seconds, float dt = 0.02f)
    {
        for (double end = Time.s_time + seconds - 1e-6; Time.s_time < end;) Step(dt);
    }
}

public class Transform : Component, IEnumerable
{
    internal Transform _parent;
    internal readonly List<Transform> children = new List<Transform>();
    Quaternion _localRotation = Quaternion.identity;

    internal Transform() { }

    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get => _localRotation; set => _localRotation = value.normalized; }
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    public Transform parent { get => _parent; set => SetParent(value, true); }
    public Transform root => _parent is null ? this : _parent.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public Vector3 position
    {
        get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
        set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent is null ? localRotation : _parent.rotation * localRotation;
        set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    public void Rotate(Vector3 eulers) => localRotation *= Quaternion.Euler(eulers);
    public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    public bool IsChildOf(Transform p) => ReferenceEquals(this, p) || _parent?.IsChildOf(p) == true;
    public void SetParent(Transform p) => SetParent(p, true);

    public Vector3 TransformPoint(Vector3 p)
    {
        Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
        return _parent is null ? v : _parent.TransformPoint(v);
    }

    public Vector3 InverseTransformPoint(Vector3 p) =>
        Div(Quaternion.Inverse(localRotation) * ((_parent is null ? p : _parent.InverseTransformPoint(p)) - localPosition), localScale);

    static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

    public Transform Find(string n)
    {
        Transform t = this;
        foreach (var part in n.Split('/'))
            if ((t = t.children.FirstOrDefault(c => c.name == part)) is null) return null;
        return t;
    }

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (!p) p = null;
        if (p?.IsChildOf(this) == true) { Debug.LogError("Can't parent '" + name + "' under itself."); return; }
        Vector3 wp = position, ls = lossyScale;
        Quaternion wr = rotation;
        _parent?.children.Remove(this);
        (_parent = p)?.children.Add(this);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            localScale = p is null ? ls : Div(ls, p.lossyScale);
        }
        GameObject.Refresh(gameObject);
    }

    // World-space box around a local box.
    internal Bounds WorldBox(Bounds local)
    {
        var b = new Bounds(TransformPoint(local.center), Vector3.zero);
        for (int i = 0; i < 8; i++)
            b.Encapsulate(TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
        return b;
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}

// Components that are plain state.
public class Collider : Component
{
    public bool enabled = true, isTrigger;
}

public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }
public class CapsuleCollider : Collider { public Vector3 center; public float radius = 0.5f, height = 2; public int direction = 1; }
public class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }
public class MeshCollider : Collider { public Mesh sharedMesh; }
public class MeshRenderer : Renderer { }
public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
public class ParticleSystemRenderer : Renderer { }
public class Mesh : Object { public Bounds bounds; }
public class Light : Behaviour { public float intensity = 1, range = 10; public Color color = Color.white; }
public class ParticleSystemForceField : Behaviour { public float startRange, endRange = 1; }

public class Rigidbody : Component
{
    public float mass = 1;
    public Vector3 velocity, angularVelocity;
    public bool isKinematic, useGravity = true;
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    public void MovePosition(Vector3 p) => position = p;
    public void MoveRotation(Quaternion r) => rotation = r;
}

public class Renderer : Component
{
    public bool enabled = true;
    public Material[] sharedMaterials = new Material[0];
    public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
    public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    public Material sharedMaterial { get => sharedMaterials.FirstOrDefault(); set => sharedMaterials = new[] { value }; }

    public Bounds bounds
    {
        get
        {
            Mesh m = (this as SkinnedMeshRenderer)?.sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
            return transform.WorldBox(m ? m.bounds : new Bounds());
        }
    }
}

public class ParticleSystem : Component
{
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
}

public class MeshFilter : Component
{
    public Mesh sharedMesh;
    public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
}

[Serializable]
public struct LOD
{
    public float screenRelativeTransitionHeight;
    public Renderer[] renderers;

    public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
    {
        this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
        this.renderers = renderers;
    }
}

public class LODGroup : Component
{
    [SerializeField] LOD[] _lods = new LOD[0];
    public LOD[] GetLODs() => (LOD[])_lods.Clone();
    public void SetLODs(LOD[] lods) => _lods = (LOD[])lods.Clone();
    public void RecalculateBounds() { }
}

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public float volume = 1, pitch = 1;
    public bool loop;
    bool playing;
    double started;

    public void Play() { playing = clip; started = Time.s_time; }
    public void Stop() => playing = false;
    public bool isPlaying => playing && clip && (loop || Time.s_time < started + clip.length - 1e-6);
}

public class AudioClip : Object
{
    public float length { get; private set; }
    public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
}

// Plain assets.
public class Texture2D : Object
{
    public int width, height;
    Texture2D() { }
    public Texture2D(int width, int height) { this.width = width; this.height = height; }
}

public class Sprite : Object
{
    public Texture2D texture;
    public Rect rect;
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
}

public class Shader : Object
{
    static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
    public static Shader Find(string name) => s_shaders.TryGetValue(name, out var s) ? s : s_shaders[name] = new Shader { name = name };
}

public class Material : Object
{
    public Shader shader;
    public Color color = Color.white;
    Material() { }
    public Material(Shader shader) { this.shader = shader; }
}

// Text bundles: a node per line, 2 spaces of indent per depth: "Name [at x,y,z] [rot x,y,z] [scale s] [mesh] [light] [audio] [inactive]".
public class AssetBundle : Object
{
    static readonly string[] s_keys = { "at", "rot", "scale", "mesh", "light", "audio", "inactive" };
    static readonly Mesh s_unitMesh = new Mesh { name = "unit", bounds = new Bounds(Vector3.zero, Vector3.one) };
    readonly List<Object> assets = new List<Object>();
    GameObject holder;

    public static AssetBundle LoadFromFile(string path)
    {
        if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
        var b = new AssetBundle { name = Path.GetFileName(path), holder = new GameObject(path) };
        b.holder.SetActive(false);
        var stack = new List<Transform> { b.holder.transform };
        foreach (var line in File.ReadAllLines(path))
        {
            string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0][0] == '#') continue;
            int depth = Math.Min((line.Length - line.TrimStart().Length) / 2, stack.Count - 1), k = 1;
            while (k < w.Length && !s_keys.Contains(w[k])) k++;
            var go = new GameObject(string.Join(" ", w, 0, k));
            Transform tr = go.transform;
            tr.SetParent(stack[depth], false);
            stack.RemoveRange(depth + 1, stack.Count - depth - 1);
            stack.Add(tr);
            if (depth == 0) b.assets.Add(go);
            for (; k < w.Length; k++)
            {
                if (w[k] == "at") tr.localPosition = Vec(w[++k]);
                else if (w[k] == "rot") tr.localEulerAngles = Vec(w[++k]);
                else if (w[k] == "scale") tr.localScale = Vector3.one * float.Parse(w[++k], CultureInfo.InvariantCulture);
                else if (w[k] == "light") go.AddComponent<Light>();
                else if (w[k] == "audio") go.AddComponent<AudioSource>().clip = AudioClip.Create(go.name, 1);
                else if (w[k] == "inactive") go.SetActive(false);
                else if (w[k] == "mesh")
                {
                    go.AddComponent<MeshFilter>().sharedMesh = s_unitMesh;
                    b.assets.Add(go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/Creature")) { name = go.name });
                }
            }
        }
        return b;
    }

    static Vector3 Vec(string s)
    {
        float[] p = s.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(p[0], p[1], p[2]);
    }

    public T LoadAsset<T>(string name) where T : Object =>
        assets.Where(a => string.Equals(a.name, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase))
            .Select(a => a as T ?? (a as GameObject)?.GetComponent<T>()).FirstOrDefault(a => a != null);

    public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

    public void Unload(bool unloadAllLoadedObjects)
    {
        if (unloadAllLoadedObjects) DestroyImmediate(holder);
        destroyed = true;
    }
}

public static class ScreenCapture
{
    public static void CaptureScreenshot(string path) => File.WriteAllBytes(path,
        Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNgYGAAAAAEAAH2FzhVAAAAAElFTkSuQmCC"));
}

public static class Application
{
    public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "saves");
    public static bool isBatchMode => true;
    public static void Quit() { }
}

public static class Debug
{
    public static void Log(object message) => System.Console.WriteLine(message);
    public static void LogWarning(object message) => System.Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => System.Console.Error.WriteLine("Error: " + message);
}

public static class Time
{
    internal static double s_time;
    public static float time => (float)s_time;
    public static float unscaledTime => (float)s_time;
    public static float deltaTime { get; internal set; } = 0.02f;
    public static float fixedDeltaTime { get; internal set; } = 0.02f;
    public static int frameCount { get; internal set; }
    public static float timeScale { get; internal set; } = 1;
}

public static class Input
{
    static readonly HashSet<KeyCode> s_held = new(), s_down = new(), s_up = new(), s_tap = new();

    public static bool GetKey(KeyCode key) => s_held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
    public static bool GetMouseButton(int button) => false;
    public static float GetAxis(string axisName) => 0;

    // Stand-in API for the host.
    public static void Press(KeyCode key) { if (s_held.Add(key)) s_down.Add(key); }
    public static void Release(KeyCode key) { if (s_held.Remove(key)) s_up.Add(key); }
    public static void Tap(KeyCode key) { Press(key); s_tap.Add(key); }

    internal static void EndStep()
    {
        s_down.Clear();
        s_up.Clear();
        foreach (var k in s_tap) Release(k);
        s_tap.Clear();
    }
}

public enum KeyCode
{
    None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
    Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
    A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
    UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0 = 323, Mouse1, Mouse2,
}

public struct LayerMask
{
    static readonly string[] s_layers =
    {
        "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "effect", "character", "piece", "terrain",
        "item", "ghost", "character_trigger", "static_solid", "piece_nonsolid", "character_ghost", "hitbox", "skybox",
        "Default_small", "WaterVolume", "weapon", "blocker", "pathblocker", "viewblock", "character_net", "character_noenv", "vehicle",
    };

    public int value;

    public static implicit operator int(LayerMask m) => m.value;
    public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    public static int NameToLayer(string name) => string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(s_layers, name);
    public static string LayerToName(int layer) => layer >= 0 && layer < s_layers.Length ? s_layers[layer] : "";
    public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
}

public static class Random
{
    static readonly System.Random s_rng = new System.Random(0);
    public static float value => (float)s_rng.NextDouble();
    public static float Range(float min, float max) => min + value * (max - min);
    public static int Range(int min, int max) => max <= min ? min : s_rng.Next(min, max);
}

public sealed class SerializeField : Attribute { }
public sealed class HideInInspector : Attribute { }
public sealed class DisallowMultipleComponent : Attribute { }
public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    internal readonly Type type;
    public RequireComponent(Type type) { this.type = type; }
}

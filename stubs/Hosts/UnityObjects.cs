// Stand-in for the Unity engine (UnityEngine): objects, the scene hierarchy, components and audio.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public class Object
{
    static int _ids;
    int _id = ++_ids;
    internal bool dead;
    public virtual string name { get; set; } = "";
    public HideFlags hideFlags;
    public int GetInstanceID() => _id;
    static bool Alive(Object o) => o is not null && !o.dead;
    /// <summary>As in Unity: a destroyed object equals null.</summary>
    public static bool operator ==(Object a, Object b) => a is null ? !Alive(b) : b is null ? !Alive(a) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => Alive(o);
    public override bool Equals(object o) => ReferenceEquals(this, o);
    public override int GetHashCode() => _id;
    internal virtual Object Dup() { var o = (Object)MemberwiseClone(); o._id = ++_ids; return o; }
    internal virtual void Kill() => dead = true;
    /// <summary>Destroys at once, whatever the delay.</summary>
    public static void Destroy(Object o, float t = 0f) { if (Alive(o)) o.Kill(); }
    /// <summary>Marks the root GameObject to survive the game stand-in's unload (GameObject.KeepOnLoad).</summary>
    public static void DontDestroyOnLoad(Object o)
    {
        // Unity honors DontDestroyOnLoad only for a root GameObject or a component on one, and
        // warns otherwise. This stub climbs from any object to its root and marks that root
        // instead.
        var t = (o as GameObject ?? (o as Component)?.gameObject)?.transform;
        while (t?.parent_ is not null) t = t.parent_;
        if (t) t.gameObject.KeepOnLoad = true;
    }
    public static T Instantiate<T>(T original) where T : Object => Copy(original, null, false);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, parent, true);
    /// <summary>Copies the hierarchy and its components (meshes and materials stay shared), pointing
    /// references inside it at the copies, as Unity does.</summary>
    static T Copy<T>(T o, Transform parent, bool under) where T : Object
    {
        var g = o as GameObject ?? (o as Component)?.gameObject;
        if (g is null) return (T)o.Dup();
        var map = new Dictionary<Object, Object>();
        void Walk(GameObject x)
        {
            foreach (var c in x.comps.Prepend<Object>(x)) map[c] = c.Dup();
            foreach (var k in x.transform.kids) Walk(k.gameObject);
        }
        Walk(g);
        foreach (var c in map.Values)
        {
            for (var t = c.GetType(); t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(c) is Object v && map.TryGetValue(v, out var n)) f.SetValue(c, n);
            if (c is GameObject x) { x.comps = x.comps.ConvertAll(k => (Component)map[k]); x.KeepOnLoad = false; GameObject.All.Add(x); }
            if (c is Transform tr) tr.kids = tr.kids.ConvertAll(k => (Transform)map[k]);
        }
        var root = ((GameObject)map[g]).transform;
        root.parent_ = null;
        root.gameObject.name += "(Clone)";
        if (under) root.SetParent(parent, false);
        else root.SetPositionAndRotation(g.transform.position, g.transform.rotation);
        return (T)map[o];
    }
}

public class GameObject : Object
{
    /// <summary>Stand-in only: every live GameObject.</summary>
    public static readonly List<GameObject> All = new();
    /// <summary>Stand-in only: set on a root by DontDestroyOnLoad.</summary>
    public bool KeepOnLoad;
    internal List<Component> comps = new();
    Transform _tr;
    public int layer;
    public bool activeSelf { get; private set; } = true;
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        comps.Add(_tr = new Transform { go = this });
        All.Add(this);
        foreach (var t in components) AddComponent(t);
    }
    public Transform transform => _tr;
    public bool activeInHierarchy => activeSelf && (_tr.parent_ is null || _tr.parent_.gameObject.activeInHierarchy);
    /// <summary>
    /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
    /// behaviours.
    /// </summary>
    public void SetActive(bool on) => activeSelf = on;
    public Component AddComponent(Type t)
    {
        // The stub only constructs the component, including through a non-public constructor;
        // Unity would also run Awake and OnEnable on a new MonoBehaviour.
        var c = (Component)Activator.CreateInstance(t, true);
        c.go = this;
        comps.Add(c);
        return c;
    }
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var l = new List<T>();
        void Walk(GameObject g)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            l.AddRange(g.comps.OfType<T>());
            foreach (var k in g._tr.kids) Walk(k.gameObject);
        }
        Walk(this);
        return l.ToArray();
    }
    internal override void Kill()
    {
        base.Kill();
        foreach (var k in _tr.kids.ToArray()) k.gameObject.Kill();
        foreach (var c in comps) c.dead = true;
        All.Remove(this);
        _tr.parent_?.kids.Remove(_tr);
    }
    /// <summary>A unit cube or quad (facing -Z) with a default material and a BoxCollider around it.</summary>
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var go = new GameObject(type.ToString());
        var v = new List<Vector3>();
        var tris = new List<int>();
        var cube = type == PrimitiveType.Cube;
        foreach (var n in cube ? new[] { Vector3.right, -Vector3.right, Vector3.up, Vector3.down, Vector3.forward, Vector3.back } : new[] { Vector3.back })
        {
            // Corners -u-w, +u-w, -u+w, +u+w; Cross(w, u) = n, so the faces wind clockwise seen from outside.
            Vector3 u = new Vector3(n.y, n.z, n.x) / 2f, w = Vector3.Cross(u, n), c = cube ? n / 2f : Vector3.zero;
            var k = v.Count;
            v.AddRange(new[] { c - u - w, c + u - w, c - u + w, c + u + w });
            tris.AddRange(new[] { k, k + 3, k + 1, k + 3, k, k + 2 });
        }
        var m = new Mesh { name = go.name, vertices = v.ToArray(), triangles = tris.ToArray() };
        go.AddComponent<MeshFilter>().sharedMesh = m;
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        // Every primitive gets a BoxCollider sized to the mesh bounds here, while Unity gives a
        // Quad a MeshCollider.
        var bc = go.AddComponent<BoxCollider>();
        (bc.center, bc.size) = (m.bounds.center, m.bounds.size);
        return go;
    }
}

public class Component : Object
{
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public override string name { get => go.name; set => go.name = value; }
    public T GetComponent<T>() => go.GetComponent<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    internal override void Kill()
    {
        // Destroying a Transform is silently ignored here, while Unity refuses it with an error.
        if (this is Transform) return;
        base.Kill();
        go.comps.Remove(this);
    }
}

public class Transform : Component
{
    internal Transform parent_;
    internal List<Transform> kids = new();
    public Vector3 localPosition, localScale = Vector3.one;
    public Quaternion localRotation = Quaternion.identity;
    public Transform parent { get => parent_; set => SetParent(value); }
    public int childCount => kids.Count;
    public Transform GetChild(int i) => kids[i];
    /// <summary>
    /// Only direct children whose name matches exactly are found here; Unity's Find also accepts a
    /// path such as "a/b" and searches down it.
    /// </summary>
    public Transform Find(string n) => kids.Find(k => k.name == n);
    public bool IsChildOf(Transform p) => this == p || parent_ is not null && parent_.IsChildOf(p);
    public Vector3 position
    {
        get => parent_ is null ? localPosition : parent_.localToWorldMatrix.MultiplyPoint3x4(localPosition);
        set => localPosition = parent_ is null ? value : parent_.worldToLocalMatrix.MultiplyPoint3x4(value);
    }
    public Quaternion rotation
    {
        get => parent_ is null ? localRotation : parent_.rotation * localRotation;
        set => localRotation = parent_ is null ? value : Quaternion.Inverse(parent_.rotation) * value;
    }
    public Vector3 lossyScale => parent_ is null ? localScale : Vector3.Scale(parent_.lossyScale, localScale);
    public Vector3 eulerAngles => rotation.eulerAngles;
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;
    public Matrix4x4 localToWorldMatrix => parent_ is null ? Local : parent_.localToWorldMatrix * Local;
    Matrix4x4 Local => Matrix4x4.TRS(localPosition, localRotation, localScale);
    /// <summary>The inverse of each level's TRS: 1/scale, then the inverse rotation, then -position.</summary>
    public Matrix4x4 worldToLocalMatrix
    {
        get
        {
            var m = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(localRotation), Vector3.one);
            for (var r = 0; r < 3; r++)
                for (var c = 0; c < 3; c++) m[r, c] /= localScale[r];
            var t = m.MultiplyVector(-localPosition);
            (m.m03, m.m13, m.m23) = (t.x, t.y, t.z);
            return parent_ is null ? m : m * parent_.worldToLocalMatrix;
        }
    }
    public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
    public void SetParent(Transform p, bool worldPositionStays = true)
    {
        if (!p) p = null;
        var (wp, wr, ws) = (position, rotation, lossyScale);
        if (!ReferenceEquals(p, parent_)) { parent_?.kids.Remove(this); p?.kids.Add(this); }
        parent_ = p;
        if (!worldPositionStays) return;
        SetPositionAndRotation(wp, wr);
        var s = p is null ? Vector3.one : p.lossyScale;
        localScale = new Vector3(s.x == 0f ? 0f : ws.x / s.x, s.y == 0f ? 0f : ws.y / s.y, s.z == 0f ? 0f : ws.z / s.z);
    }
}

public class Behaviour : Component { public bool enabled = true; }

public class MonoBehaviour : Behaviour { }

public class Renderer : Component
{
    Material[] _mats = new Material[0];
    public bool enabled = true;
    public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
    public Material sharedMaterial
    {
        get => _mats.Length > 0 ? _mats[0] : null;
        set { var a = _mats.Length > 0 ? (Material[])_mats.Clone() : new Material[1]; a[0] = value; _mats = a; }
    }
    public Material[] sharedMaterials { get => (Material[])_mats.Clone(); set => _mats = (Material[])value.Clone(); }
    public Bounds bounds
    {
        get
        {
            var mb = GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? default;
            var m = transform.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(mb.min), Vector3.zero);
            for (var i = 1; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? mb.min.x : mb.max.x, (i & 2) == 0 ? mb.min.y : mb.max.y, (i & 4) == 0 ? mb.min.z : mb.max.z)));
            return b;
        }
    }
}

public class MeshRenderer : Renderer { }

public class MeshFilter : Component
{
    public Mesh sharedMesh;
}

public class Mesh : Object
{
    Vector3[] _v = new Vector3[0];
    public Bounds bounds { get; private set; }
    /// <summary>Setting the vertices recalculates the bounds, as in Unity.</summary>
    public Vector3[] vertices { get => (Vector3[])_v.Clone(); set { _v = (Vector3[])value.Clone(); RecalculateBounds(); } }
    public int[] triangles { get; set; } = new int[0];
    public void RecalculateBounds()
    {
        var b = new Bounds(_v.Length > 0 ? _v[0] : default, Vector3.zero);
        foreach (var p in _v) b.Encapsulate(p);
        bounds = b;
    }
    /// <summary>Nothing here shades meshes, so no normals are kept.</summary>
    public void RecalculateNormals() { }
}

public class Collider : Component { public bool enabled = true; }

public class BoxCollider : Collider { public Vector3 center, size = Vector3.one; }

public class Light : Behaviour
{
    public LightType type = LightType.Point;
    public float range = 10f, intensity = 1f;
    public Color color = Color.white;
    public LightShadows shadows;
}

public class AudioClip : Object
{
    float[] _data;
    int _ch, _freq;
    public float length => _data.Length / (float)(_ch * _freq);
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
        new() { name = name, _ch = channels, _freq = frequency, _data = new float[lengthSamples * channels] };
    public bool SetData(Il2CppStructArray<float> data, int offsetSamples)
    {
        float[] d = data;
        var at = offsetSamples * _ch;
        Array.Copy(d, 0, _data, at, Math.Min(d.Length, _data.Length - at));
        return true;
    }
}

/// <summary>Plays by printing "[sound] NAME".</summary>
public class AudioSource : Behaviour
{
    public AudioClip clip;
    public float volume = 1f, spatialBlend;
    /// <summary>
    /// The delay is ignored and the clip is announced at once, where Unity starts playback after
    /// delay seconds.
    /// </summary>
    public void PlayDelayed(float delay) => PlayClipAtPoint(clip, default);
    /// <summary>
    /// Position and volume are ignored and only the clip's name is printed, while Unity plays the
    /// clip from a temporary object placed at that point.
    /// </summary>
    public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) => Console.Out.WriteLine("[sound] " + clip?.name);
}

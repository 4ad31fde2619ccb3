// Stand-in for the Unity engine (UnityEngine): materials, textures, PNG conversion, a plain sky/ground camera and box raycasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine;

public class Shader : Object
{
    static readonly Dictionary<string, Shader> Known = new();
    /// <summary>Any name is found.</summary>
    public static Shader Find(string name) => Known.TryGetValue(name, out var s) ? s : Known[name] = new Shader { name = name };
}

public class Material : Object
{
    static readonly HashSet<string> Props = new() { "_Color", "_BaseColor", "_BaseMap", "_MainTex", "_Smoothness", "_Metallic" };
    Dictionary<string, Color> _col = new() { ["_Color"] = Color.white, ["_BaseColor"] = Color.white };
    Dictionary<string, float> _num = new();
    Dictionary<string, Texture> _tex = new();
    public Shader shader;
    public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
    public Material(Material m) { shader = m.shader; name = m.name; _col = new(m._col); _num = new(m._num); _tex = new(m._tex); }
    internal override Object Dup() => new Material(this);
    /// <summary>True for a lit shader's properties.</summary>
    public bool HasProperty(string p) => Props.Contains(p);
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
    public void SetColor(string p, Color c) => _col[p] = c;
    public Color GetColor(string p) => _col.GetValueOrDefault(p);
    public void SetFloat(string p, float f) => _num[p] = f;
    public void SetTexture(string p, Texture t) => _tex[p] = t;
    public Texture GetTexture(string p) => _tex.GetValueOrDefault(p);
}

/// <summary>Pixels are kept as Color32, rows from the bottom as in Unity.</summary>
public class Texture : Object
{
    internal Color32[] px = new Color32[0];
    public int width { get; private set; }
    public int height { get; private set; }
    internal void Init(int w, int h) { width = w; height = h; px = new Color32[w * h]; }
}

public class Texture2D : Texture
{
    public TextureFormat format { get; internal set; }
    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
    public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height); format = textureFormat; }
    static Texture2D _white;
    public static Texture2D whiteTexture { get { if (!_white) { _white = new Texture2D(4, 4) { name = "UnityWhite" }; Array.Fill(_white.px, new Color32(255, 255, 255, 255)); } return _white; } }
    Color32 Fit(Color32 c) { if (format == TextureFormat.RGB24) c.a = 255; return c; }
    public void SetPixels(Color[] c) => SetPixels32(Array.ConvertAll(c, x => (Color32)x));
    public Color32[] GetPixels32() => (Color32[])px.Clone();
    public void SetPixels32(Color32[] c) { for (var i = 0; i < px.Length; i++) px[i] = Fit(c[i]); }
    public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
    {
        var s = RenderTexture.active;
        // With no active render texture this stub reads nothing, whereas Unity reads from the
        // screen.
        if (!s) return;
        for (var y = 0; y < (int)source.height; y++)
            for (var x = 0; x < (int)source.width; x++)
            {
                int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                if (sx >= 0 && sy >= 0 && sx < s.width && sy < s.height && dx < width && dy < height)
                    px[dy * width + dx] = Fit(s.px[sy * s.width + sx]);
            }
    }
    /// <summary>
    /// Empty in this stub because pixels live only in px; Unity uploads the changed pixels to the
    /// GPU.
    /// </summary>
    public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
}

public class RenderTexture : Texture
{
    public static RenderTexture active { get; set; }
    public RenderTexture(int width, int height, int depth, RenderTextureFormat format) => Init(width, height);
    /// <summary>
    /// Frees nothing in this stub, and the constructor ignores depth and format; Unity frees the
    /// texture's GPU memory here.
    /// </summary>
    public void Release() { }
}

public class Sprite : Object
{
    public Texture2D texture { get; private set; }
    /// <summary>
    /// Rect and pivot are ignored in this stub; Unity cuts the sprite from rect and places its
    /// pivot from the argument.
    /// </summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, name = texture.name };
}

/// <summary>PNG work goes to StbImageWriteSharp/StbImageSharp, always as RGBA; PNG rows start at the top, Unity's at the bottom.</summary>
public static class ImageConversion
{
    static Color32[] Flip(Color32[] p, int w, int h)
    {
        var d = new Color32[p.Length];
        for (var y = 0; y < h; y++) Array.Copy(p, (h - 1 - y) * w, d, y * w, w);
        return d;
    }
    public static byte[] EncodeToPNG(this Texture2D t)
    {
        using var ms = new MemoryStream();
        new ImageWriter().WritePng(MemoryMarshal.AsBytes(Flip(t.px, t.width, t.height).AsSpan()).ToArray(), t.width, t.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
        return ms.ToArray();
    }
    public static bool LoadImage(this Texture2D t, byte[] data)
    {
        ImageResult img;
        try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
        catch { return false; }
        t.Init(img.Width, img.Height);
        t.px = Flip(MemoryMarshal.Cast<byte, Color32>(img.Data).ToArray(), img.Width, img.Height);
        t.format = TextureFormat.RGBA32;
        return true;
    }
}

public class Camera : Behaviour
{
    /// <summary>
    /// Settable in this stub; Unity's Camera.main is read-only and returns the first enabled camera
    /// tagged MainCamera.
    /// </summary>
    public static Camera main { get; set; }
    float? _aspect;
    public float fieldOfView = 60f;
    public float aspect
    {
        get => _aspect ?? (targetTexture ? (float)targetTexture.width / targetTexture.height : (float)Screen.width / Screen.height);
        set => _aspect = value;
    }
    public int cullingMask = -1;
    public RenderTexture targetTexture;
    public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
    public Color backgroundColor = new(0.19f, 0.3f, 0.47f, 0f);
    /// <summary>Takes the other camera's settings and its place, as Unity does.</summary>
    public void CopyFrom(Camera o)
    {
        (fieldOfView, _aspect, cullingMask, clearFlags, backgroundColor) = (o.fieldOfView, o._aspect, o.cullingMask, o.clearFlags, o.backgroundColor);
        transform.SetPositionAndRotation(o.transform.position, o.transform.rotation);
    }
    /// <summary>Draws no meshes: the clear colour, or sky above the horizon and ground below,
    /// from each pixel's ray.</summary>
    public void Render()
    {
        var rt = targetTexture;
        if (!rt) return;
        if (clearFlags == CameraClearFlags.SolidColor) { Array.Fill(rt.px, (Color32)backgroundColor); return; }
        var q = transform.rotation;
        float th = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), tw = th * aspect;
        int w = rt.width, h = rt.height;
        for (var y = 0; y < h; y++)
            for (var x = 0; x < w; x++)
            {
                var d = (q * new Vector3(((x + 0.5f) / w * 2f - 1f) * tw, ((y + 0.5f) / h * 2f - 1f) * th, 1f)).normalized;
                rt.px[y * w + x] = d.y > 0f
                    ? Color.Lerp(new Color(0.78f, 0.88f, 0.97f), new Color(0.34f, 0.56f, 0.88f), d.y)
                    : Color.Lerp(new Color(0.46f, 0.47f, 0.38f), new Color(0.33f, 0.31f, 0.25f), -d.y);
            }
    }
}

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
    public Transform transform => collider ? collider.transform : null;
}

public static class Physics
{
    /// <summary>Hits the enabled BoxColliders of active objects, each a slab test in its own space;
    /// the nearest wins. Like Unity, a ray starting inside a box does not hit it.</summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity)
    {
        hit = default;
        var dir = direction.normalized;
        var best = maxDistance;
        foreach (var go in GameObject.All)
        {
            if (!go.activeInHierarchy) continue;
            foreach (var c in go.comps)
            {
                if (c is not BoxCollider bc || !bc.enabled) continue;
                var inv = go.transform.worldToLocalMatrix;
                if (!float.IsFinite(inv.m00 + inv.m11 + inv.m22)) continue;
                Vector3 o = inv.MultiplyPoint3x4(origin), d = inv.MultiplyVector(dir), lo = bc.center - bc.size * 0.5f, hi = bc.center + bc.size * 0.5f;
                float t0 = 0f, t1 = best;
                int axis = -1;
                var ok = true;
                for (var i = 0; i < 3 && ok; i++)
                {
                    if (MathF.Abs(d[i]) < 1E-12f) { ok = o[i] >= lo[i] && o[i] <= hi[i]; continue; }
                    float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
                    if (a > b) (a, b) = (b, a);
                    if (a > t0) { t0 = a; axis = i; }
                    t1 = MathF.Min(t1, b);
                    ok = t0 <= t1;
                }
                if (!ok || axis < 0) continue;
                // The face's normal: the inverse transpose of the box's matrix applied to the local axis.
                var s = d[axis] > 0f ? -1f : 1f;
                best = t0;
                hit = new RaycastHit { point = origin + dir * t0, distance = t0, collider = bc,
                    normal = new Vector3(inv[axis, 0] * s, inv[axis, 1] * s, inv[axis, 2] * s).normalized };
            }
        }
        return hit.collider is not null;
    }
}

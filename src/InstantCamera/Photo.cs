using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace InstantCamera;

// Taking, developing, mounting and keeping photos. Pixels are RGBA bytes in Unity's row order:
// row 0 is the bottom row, so the card's "from the top" layout is turned around here.
internal static class Photo
{
    public const int PicSize = 948, W = 1056, H = 1284, Left = 54, Top = 72;
    // The wide bottom border is rows 0..Bottom-1; the mark stays below MarkTop.
    const int Bottom = H - Top - PicSize, MarkTop = 48;
    static readonly Color32 Cream = new(245, 242, 235, 255), Ink = new(28, 33, 77, 255), Muted = new(158, 153, 143, 255);

    public static readonly string[] Filters = { "Instant" };

    static readonly Dictionary<string, Texture2D> Cache = new();
    static Dictionary<string, string> _caps;
    static string _capsIn;

    public static string Folder
    {
        get
        {
            var f = CamCore.FolderPref?.Value;
            if (!string.IsNullOrWhiteSpace(f)) return f;
            // MyPictures can be empty off Windows; then it is ~/Pictures.
            var pics = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (string.IsNullOrEmpty(pics))
                pics = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Pictures");
            return Path.Combine(pics, "Hyland Point Photos");
        }
    }

    // Names are time stamps, so name order is oldest first.
    public static List<string> All()
    {
        var dir = Folder;
        if (!Directory.Exists(dir)) return new List<string>();
        return Directory.GetFiles(dir, "ic_*.png").Select(Path.GetFileName)
            .OrderBy(n => n, StringComparer.Ordinal).ToList();
    }

    public static Texture2D Load(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        if (Cache.TryGetValue(name, out var t) && t != null) return t;
        t = Read(Path.Combine(Folder, name));
        if (t == null) return null;
        t.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return Cache[name] = t;
    }

    // The saved card at path, or null when there is none or it doesn't decode.
    static Texture2D Read(string path)
    {
        if (!File.Exists(path)) return null;
        var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (ImageConversion.LoadImage(t, File.ReadAllBytes(path))) return t;
        Object.Destroy(t);
        return null;
    }

    public static void Remember(string name, Texture2D tex) { if (name != null) Cache[name] = tex; }

    // Captions live in captions.json beside the photos: { "ic_....png": "TEXT" }.
    static Dictionary<string, string> Caps()
    {
        var dir = Folder;
        if (_caps != null && _capsIn == dir) return _caps;
        _capsIn = dir;
        try { _caps = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(dir, "captions.json"))); }
        catch { _caps = null; }
        return _caps ??= new Dictionary<string, string>();
    }

    static void SaveCaps()
    {
        try { File.WriteAllText(Path.Combine(Folder, "captions.json"), JsonSerializer.Serialize(Caps())); }
        catch { }
    }

    public static string Caption(string name) =>
        name != null && Caps().TryGetValue(name, out var c) ? c : "";

    public static bool SetCaption(string name, string text)
    {
        if (string.IsNullOrEmpty(name)) return false;
        var path = Path.Combine(Folder, name);
        var t = Read(path);
        if (t == null) return false;
        if (t.width != W || t.height != H) { Object.Destroy(t); return false; }
        var card = Bytes(t.GetPixels32());
        Object.Destroy(t);
        // Fresh cream over the old caption; the mark stays.
        for (var y = MarkTop; y < Bottom; y++)
            for (var x = 0; x < W; x++) Put(card, (y * W + x) * 4, Cream, 1f);
        text = (text ?? "").Trim();
        Caption(card, text);
        var tex = ToTexture(card);
        File.WriteAllBytes(path, ImageConversion.EncodeToPNG(tex));
        Remember(name, tex);
        if (text.Length > 0) Caps()[name] = text; else Caps().Remove(name);
        SaveCaps();
        return true;
    }

    // A square frame through a temporary camera, rows bottom first as ReadPixels gives them.
    public static byte[] Render(Camera cam, Vector3 at, Quaternion rot, float fov, int culling)
    {
        var go = new GameObject("ic_Shot");
        var rt = new RenderTexture(PicSize, PicSize, 24, RenderTextureFormat.ARGB32);
        var tex = new Texture2D(PicSize, PicSize, TextureFormat.RGBA32, false);
        var was = RenderTexture.active;
        try
        {
            var rc = go.AddComponent<Camera>();
            // CopyFrom also moves it onto cam, so the pose comes after.
            rc.CopyFrom(cam);
            rc.enabled = false;
            go.transform.SetPositionAndRotation(at, rot);
            rc.fieldOfView = fov;
            rc.aspect = 1f;
            rc.cullingMask |= culling;
            rc.targetTexture = rt;
            rc.Render();
            RenderTexture.active = rt;
            tex.ReadPixels(new Rect(0, 0, PicSize, PicSize), 0, 0, false);
            rc.targetTexture = null;
            return Bytes(tex.GetPixels32());
        }
        finally
        {
            RenderTexture.active = was;
            rt.Release();
            Object.Destroy(rt); Object.Destroy(tex); Object.Destroy(go);
        }
    }

    // "Instant": lifted blacks, softer whites, a warm cast, a vignette and grain.
    public static void Develop(byte[] frame, int filter, int seed)
    {
        var rnd = new System.Random(seed);
        float h = PicSize / 2f;
        float[] mul = { 1.07f, 1.01f, 0.87f }, add = { 0.02f, 0.01f, 0.03f };
        for (var y = 0; y < PicSize; y++)
            for (var x = 0; x < PicSize; x++)
            {
                var i = (y * PicSize + x) * 4;
                float dx = (x - h) / h, dy = (y - h) / h, d = (dx * dx + dy * dy) * 0.5f;
                // 1 in the middle, 0.88 at the middle of an edge, 0.56 in a corner.
                float vig = 1f - 0.4f * d * d - 0.04f * d;
                float grain = (float)(rnd.NextDouble() - 0.5) * 0.07f;
                for (var k = 0; k < 3; k++)
                {
                    var c = 0.06f + frame[i + k] / 255f * 0.86f;
                    c = (c * mul[k] + add[k]) * vig + grain;
                    frame[i + k] = (byte)(Mathf.Clamp01(c) * 255f + 0.5f);
                }
                frame[i + 3] = 255;
            }
    }

    public static byte[] Card(byte[] frame, string caption, bool mark)
    {
        var card = new byte[W * H * 4];
        for (var i = 0; i < card.Length; i += 4) Put(card, i, Cream, 1f);
        // Frame row y sits at card row Bottom + y: its top row meets the top border.
        for (var y = 0; y < PicSize; y++)
            Buffer.BlockCopy(frame, y * PicSize * 4, card, ((Bottom + y) * W + Left) * 4, PicSize * 4);
        Caption(card, caption);
        if (mark)
        {
            // Letters 18 px high, right-aligned with the picture, low in the border.
            const float u = 3.6f;
            Text(card, "EldeLio", W - Left - Measure("EldeLio") * u, 22f, u, 1.6f, Muted);
        }
        return card;
    }

    public static string Save(byte[] card)
    {
        var dir = Folder;
        Directory.CreateDirectory(dir);
        var stamp = "ic_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture);
        var name = stamp + ".png";
        // A second shot in the same second gets _2, then _3...
        for (var n = 2; File.Exists(Path.Combine(dir, name)); n++) name = stamp + "_" + n + ".png";
        var tex = ToTexture(card);
        File.WriteAllBytes(Path.Combine(dir, name), ImageConversion.EncodeToPNG(tex));
        Object.Destroy(tex);
        // No caption left by a deleted photo of that name.
        if (Caps().Remove(name)) SaveCaps();
        Cache.Remove(name);
        return name;
    }

    public static Texture2D ToTexture(byte[] card)
    {
        var t = new Texture2D(W, H, TextureFormat.RGBA32, false);
        var px = new Color32[W * H];
        for (var i = 0; i < px.Length; i++)
            px[i] = new Color32(card[i * 4], card[i * 4 + 1], card[i * 4 + 2], card[i * 4 + 3]);
        t.SetPixels32(px);
        t.Apply();
        t.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return t;
    }

    static byte[] Bytes(Color32[] px)
    {
        var b = new byte[px.Length * 4];
        for (var i = 0; i < px.Length; i++)
        { b[i * 4] = px[i].r; b[i * 4 + 1] = px[i].g; b[i * 4 + 2] = px[i].b; b[i * 4 + 3] = px[i].a; }
        return b;
    }

    // In capitals, centred in the bottom border; long ones shrink to fit.
    static void Caption(byte[] card, string text)
    {
        if (string.IsNullOrEmpty(text)) return;
        text = text.ToUpperInvariant();
        var w = Measure(text);
        // 12 px per unit makes letters 60 px high.
        var u = Mathf.Min(12f, (PicSize - 20f) / w);
        Text(card, text, (W - w * u) / 2f, Bottom / 2f - 2.5f * u, u, Mathf.Max(2f, u * 0.42f), Ink);
    }

    // In label units, with a one-unit gap between letters.
    static float Measure(string s) => s.Sum(Glyphs.Width) + Mathf.Max(0, s.Length - 1);

    static void Text(byte[] card, string s, float x, float baseY, float u, float thick, Color32 col)
    {
        foreach (var c in s)
        {
            foreach (var line in Glyphs.Lines(c))
                for (var j = 1; j < line.Length; j++)
                    Stroke(card, x + line[j - 1].x * u, baseY + line[j - 1].y * u,
                        x + line[j].x * u, baseY + line[j].y * u, thick / 2f, col);
            x += (Glyphs.Width(c) + 1f) * u;
        }
    }

    // A round-capped line of radius r with a one-pixel soft edge.
    static void Stroke(byte[] card, float x0, float y0, float x1, float y1, float r, Color32 col)
    {
        float dx = x1 - x0, dy = y1 - y0, len2 = Mathf.Max(dx * dx + dy * dy, 1e-6f);
        int xa = Mathf.Max(0, (int)(Mathf.Min(x0, x1) - r - 1)), xb = Mathf.Min(W - 1, (int)(Mathf.Max(x0, x1) + r + 1));
        int ya = Mathf.Max(0, (int)(Mathf.Min(y0, y1) - r - 1)), yb = Mathf.Min(H - 1, (int)(Mathf.Max(y0, y1) + r + 1));
        for (var y = ya; y <= yb; y++)
            for (var x = xa; x <= xb; x++)
            {
                float px = x + 0.5f - x0, py = y + 0.5f - y0;
                var t = Mathf.Clamp01((px * dx + py * dy) / len2);
                float ex = px - t * dx, ey = py - t * dy;
                var a = Mathf.Clamp01(r + 0.5f - Mathf.Sqrt(ex * ex + ey * ey));
                if (a > 0f) Put(card, (y * W + x) * 4, col, a);
            }
    }

    static void Put(byte[] px, int i, Color32 col, float a)
    {
        px[i] = (byte)(px[i] + (col.r - px[i]) * a);
        px[i + 1] = (byte)(px[i + 1] + (col.g - px[i + 1]) * a);
        px[i + 2] = (byte)(px[i + 2] + (col.b - px[i + 2]) * a);
        px[i + 3] = 255;
    }
}

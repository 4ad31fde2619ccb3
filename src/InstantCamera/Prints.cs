using System.Collections.Generic;
using UnityEngine;
using LORNETRO.ZenroLix;

namespace InstantCamera;

/// <summary>Hung prints: which photo each shows, flipping them, and the album on a table.</summary>
internal static class Prints
{
    /// <summary>The photo the next hung print shows; null means the newest.</summary>
    public static string Next;

    sealed class Hung { public GameObject Go; public Renderer Pic; public string Name; public Texture2D Tex; public Material Mat; }
    static readonly List<Hung> All = new();

    public static void Created(ItemSpec spec, GameObject placed)
    {
        if (spec == null || spec.Id != CamCore.PrintId || placed == null) return;
        var names = Photo.All();
        var name = Next != null && names.Contains(Next) ? Next : names.Count > 0 ? names[^1] : null;
        var h = Track(placed);
        if (h != null && name != null) Show(h, name);
    }

    /// <summary>E on a hung print: the next of your photos, round to the first.</summary>
    public static void UsePrint(GameObject placed)
    {
        var h = All.Find(p => p.Go == placed) ?? Track(placed);
        var names = Photo.All();
        if (h == null || names.Count == 0) return;
        Show(h, names[(names.IndexOf(h.Name) + 1) % names.Count]);
    }

    public static void UseAlbum(GameObject placed) { Album.Show(); }

    /// <summary>Re-textures prints whose photo changed (a new caption) and drops destroyed ones.</summary>
    public static void Update()
    {
        for (var i = All.Count - 1; i >= 0; i--)
        {
            var h = All[i];
            if (h.Go == null || h.Pic == null)
            {
                if (h.Mat != null) Object.Destroy(h.Mat);
                All.RemoveAt(i);
                continue;
            }
            if (h.Name == null) continue;
            var tex = Photo.Load(h.Name);
            if (tex != null && tex != h.Tex) Show(h, h.Name);
        }
    }

    public static void Reset()
    {
        foreach (var h in All) if (h.Mat != null) Object.Destroy(h.Mat);
        All.Clear();
    }

    static Hung Track(GameObject placed)
    {
        var pic = placed == null ? null : CamModels.Pic(placed.transform)?.GetComponent<Renderer>();
        if (pic == null) return null;
        var h = new Hung { Go = placed, Pic = pic };
        All.Add(h);
        return h;
    }

    static void Show(Hung h, string name)
    {
        var tex = Photo.Load(name);
        if (tex == null) return;
        // Each print has its own material; the one it had is let go.
        if (h.Mat != null) Object.Destroy(h.Mat);
        h.Mat = CamModels.Textured(tex);
        h.Pic.sharedMaterial = h.Mat;
        h.Name = name;
        h.Tex = tex;
    }
}

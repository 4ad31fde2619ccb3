/*
 * Builds the instant-camera scene objects: it loads embedded glTF models, gamma-corrects their
 * shared materials and fits box colliders to their mesh bounds. It also assembles a photo print
 * card with a picture quad, an icon variant that shows a drawn sample texture, and a backing block
 * for wall-mounted models, and it clones templates without colliders or shadows. The static cached
 * blank and sample materials and the set of corrected material IDs are shared by every call.
 * Textured and Sample build on Blank, so Blank's material is created the first time any of them
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace InstantCamera;

internal static class CamModels
{
    /// <summary>
    /// Card picture size in local units; the quad scale and the print collider both use it, and its
    /// 0.088 to 0.107 ratio matches the 88×107 sample texture.
    /// </summary>
    public const float CardW = 0.088f;
    public const float CardH = 0.107f;

    static Material _blank, _sample;
    /// <summary>
    /// Instance IDs of materials already corrected; HashSet.Add returns false for one already seen,
    /// so a material shared by several renderers or by several loads is shifted to gamma only once.
    /// </summary>
    static readonly HashSet<int> Fixed = new();

    // glTF colors are linear; each shared material is gamma-corrected once.
    public static GameObject Load(string name, string file, bool collider)
    {
        var go = new GameObject(name);
        // The loaded model is renamed "Model" so that OffWall can find it with transform.Find.
        var mdl = LORNETRO.ZenroLix.GltfLoader.LoadEmbedded(file, go.transform);
        mdl.name = "Model";
        foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            foreach (var m in r.sharedMaterials)
                if (m != null && Fixed.Add(m.GetInstanceID()))
                {
                    var c = m.color.gamma;
                    m.color = c;
                    if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", c);
                }
        if (collider)
        {
            // Bounds are in go's own space, and each axis is raised to at least 0.03, so a flat
            // 0.2×0.1×0 model still gets a 0.2×0.1×0.03 hit box.
            var lb = LocalBounds(go);
            var bc = go.AddComponent<BoxCollider>();
            bc.center = lb.center;
            bc.size = Vector3.Max(lb.size, new Vector3(0.03f, 0.03f, 0.03f));
        }
        return go;
    }

    public static GameObject Print()
    {
        var go = Load("ic_Print", "PC_Photo.glb", false);
        // The quad's own collider is removed so the card's single BoxCollider is the only hit box.
        var pic = GameObject.CreatePrimitive(PrimitiveType.Quad);
        Object.Destroy(pic.GetComponent<Collider>());
        pic.name = "ic_Pic";
        pic.transform.SetParent(go.transform, false);
        // The picture sits 0.0014 along +Z from the card model and is turned 180° about Y so its
        // visible face points that way.
        pic.transform.localPosition = new Vector3(0f, 0f, 0.0014f);
        pic.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        pic.transform.localScale = new Vector3(CardW, CardH, 1f);
        var rend = pic.GetComponent<Renderer>();
        rend.sharedMaterial = Blank();
        rend.shadowCastingMode = ShadowCastingMode.Off;
        // The collider is centered at half its depth, so it spans z 0 to 0.008 in go's space.
        var bc = go.AddComponent<BoxCollider>();
        bc.center = new Vector3(0f, 0f, 0.004f);
        bc.size = new Vector3(CardW, CardH, 0.008f);
        // The 1.6 scale and offset sit on the inner object, so callers can set the root's
        // transform freely; this leaves the picture two levels deep, which Pic searches for.
        var root = new GameObject("ic_PrintRoot");
        go.transform.SetParent(root.transform, false);
        go.transform.localScale = Vector3.one * 1.6f;
        go.transform.localPosition = new Vector3(0f, 0f, 0.012f);
        return root;
    }

    /// <summary>
    /// Moves the model `by` along +Z and grows the collider over the gap: with by 0.04, a collider
    /// at center 0.01 and size 0.02 becomes center 0.03 and size 0.06, spanning z 0 to 0.06. Bounds
    /// are read after the move, and the cube fills z 0 to `by` at 96% by 94% of the model's width
    /// and height.
    /// </summary>
    public static GameObject OffWall(GameObject go, float by)
    {
        var mdl = go.transform.Find("Model");
        if (mdl != null) mdl.localPosition += new Vector3(0f, 0f, by);
        var bc = go.GetComponent<BoxCollider>();
        if (bc != null)
        {
            bc.center += new Vector3(0f, 0f, by / 2f);
            bc.size += new Vector3(0f, 0f, by);
        }
        var b = LocalBounds(go);
        var back = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Object.Destroy(back.GetComponent<Collider>());
        back.name = "ic_Back";
        back.transform.SetParent(go.transform, false);
        back.transform.localPosition = new Vector3(b.center.x, b.center.y, by / 2f);
        back.transform.localScale = new Vector3(b.size.x * 0.96f, b.size.y * 0.94f, by);
        back.GetComponent<Renderer>().sharedMaterial =
            LORNETRO.FybCommon.FortifyApi.Mat("ic_backing", new Color(0.12f, 0.08f, 0.05f), 0f, 0.3f);
        return go;
    }

    /// <summary>
    /// Depth-first search by name; it returns the first match, or null.
    /// </summary>
    public static Transform Pic(Transform root)
    {
        if (root.name == "ic_Pic") return root;
        for (var i = 0; i < root.childCount; i++)
        {
            var f = Pic(root.GetChild(i));
            if (f != null) return f;
        }
        return null;
    }

    public static GameObject PrintIcon()
    {
        var root = new GameObject("ic_PrintIcon");
        var card = Print();
        card.transform.SetParent(root.transform, false);
        card.transform.localRotation = Quaternion.Euler(0f, 180f, 8f);
        card.transform.localScale = Vector3.one * 1.4f;
        // Pic can return null, hence the null-conditional.
        var pic = Pic(card.transform)?.GetComponent<Renderer>();
        if (pic != null) pic.sharedMaterial = Sample();
        return root;
    }

    static Material Blank()
    {
        // DontUnloadUnusedAsset keeps Resources.UnloadUnusedAssets from destroying the material
        // while the static field still holds it.
        if (_blank == null)
        {
            _blank = new Material(LORNETRO.FybCommon.FortifyApi.Mat("ic_blank", new Color(0.96f, 0.95f, 0.92f), 0f, 0.3f));
            _blank.hideFlags = HideFlags.DontUnloadUnusedAsset;
        }
        return _blank;
    }

    static Material Sample()
    {
        if (_sample != null) return _sample;
        const int w = 88, h = 107;
        var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
        var cream = new Color(0.96f, 0.95f, 0.92f);
        var px = new Color[w * h];
        for (var y = 0; y < h; y++)
            for (var x = 0; x < w; x++)
            {
                var c = cream;
                // Leaves a cream border of 5 px at left and right, 22 at the bottom and 7 at the
                // top. The gradient factor runs from 0 at row 22 to 77/78 at row 99. The disc has
                // radius √120 ≈ 11 around (44, 48), and the dark band over rows 22 to 39 covers
                // its lowest rows.
                if (x >= 5 && x < w - 5 && y >= 22 && y < h - 7)
                {
                    var f = (y - 22f) / 78f;
                    c = Color.Lerp(new Color(1f, 0.55f, 0.2f), new Color(0.2f, 0.25f, 0.55f), f);
                    var dx = x - w / 2f;
                    var dy = y - 48f;
                    if (dx * dx + dy * dy < 120f) c = new Color(1f, 0.85f, 0.4f);
                    if (y < 40) c = new Color(0.1f, 0.12f, 0.2f);
                }
                // Row-major, and SetPixels fills from the bottom-left, so y = 0 is the bottom row.
                px[y * w + x] = c;
            }
        t.SetPixels(px);
        t.Apply();
        _sample = Textured(t);
        return _sample;
    }

    /// <summary>
    /// Each call makes a new copy of Blank, keeping its shader. The tint is set to white so the
    /// texture shows unchanged, and both the legacy and _BaseMap/_BaseColor properties are set to
    /// suit either shader.
    /// </summary>
    public static Material Textured(Texture2D t)
    {
        var m = new Material(Blank());
        m.color = Color.white;
        if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", Color.white);
        m.mainTexture = t;
        if (m.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", t);
        if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", 0.55f);
        m.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return m;
    }

    /// <summary>
    /// Each bit of i chooses min or max on one axis, giving the mesh box's 8 corners mapped into
    /// go's space. With no mesh, the result is a zero-size Bounds at the origin.
    /// </summary>
    public static Bounds LocalBounds(GameObject go)
    {
        var any = false;
        var b = new Bounds();
        var toLocal = go.transform.worldToLocalMatrix;
        foreach (var mf in go.GetComponentsInChildren<MeshFilter>(true))
        {
            if (mf.sharedMesh == null) continue;
            var mb = mf.sharedMesh.bounds;
            // Maps mesh-local points to world space and then into go's local space.
            var m = toLocal * mf.transform.localToWorldMatrix;
            for (var i = 0; i < 8; i++)
            {
                var c = new Vector3((i & 1) == 0 ? mb.min.x : mb.max.x,
                    (i & 2) == 0 ? mb.min.y : mb.max.y, (i & 4) == 0 ? mb.min.z : mb.max.z);
                var p = m.MultiplyPoint3x4(c);
                if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
                else b.Encapsulate(p);
            }
        }
        return b;
    }

    /// <summary>
    /// The clone is activated even if the template was inactive, and its colliders are destroyed so
    /// the copy takes no part in physics or raycasts.
    /// </summary>
    public static GameObject Plain(GameObject template, string name)
    {
        var go = Object.Instantiate(template);
        go.name = name;
        go.SetActive(true);
        foreach (var c in go.GetComponentsInChildren<Collider>(true)) Object.Destroy(c);
        foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            r.shadowCastingMode = ShadowCastingMode.Off;
        return go;
    }
}

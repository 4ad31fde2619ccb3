/*
 * Turns a binary glTF resource into a tree of GameObjects. LoadEmbedded reads the whole file into
 * _b, parses the JSON chunk into _j, records where the binary chunk starts in _bin, then walks the
 * chosen scene's nodes. Node recurses through children and gives each primitive its own child
 * object; Build and Read supply its mesh and the cached Mat supplies its material. Every read
 * indexes into _b with offsets taken from _j, so both must come from the same file.
 */
using System;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace LORNETRO.ZenroLix
{
    /// <summary>
    /// Reads the embedded .glb models: nodes with their transforms, triangle meshes (positions and
    /// indices, tightly packed) and base-colour materials. glTF is right-handed, so X is mirrored
    /// and the winding reversed.
    /// </summary>
    internal sealed class GltfLoader
    {
        /// <summary>
        /// Root of the parsed JSON chunk; every lookup of nodes, meshes, accessors and materials
        /// goes through it.
        /// </summary>
        JsonElement _j;
        byte[] _b;
        /// <summary>
        /// Offset in _b where the binary chunk's data begins; accessor and view offsets are added
        /// to it.
        /// </summary>
        int _bin;
        /// <summary>
        /// One slot per glTF material index, filled on first use by Mat.
        /// </summary>
        Material[] _mats;

        /// <summary>Builds the model in the embedded file under parent and returns its root.</summary>
        public static GameObject LoadEmbedded(string file, Transform parent)
        {
            var g = new GltfLoader();
            // A null stream means no such resource and throws; the stream is copied whole because
            // chunk offsets index into one byte array.
            using (var s = Schedule2.Res.Open(file) ?? throw new FileNotFoundException("No embedded model " + file))
            using (var m = new MemoryStream()) { s.CopyTo(m); g._b = m.ToArray(); }
            var b = g._b;
            // Twenty bytes is the 12-byte header plus one 8-byte chunk header; the first four
            // bytes must be the GLB magic.
            if (b.Length < 20 || BitConverter.ToUInt32(b, 0) != 0x46546C67) throw new InvalidDataException(file);
            // Chunks follow the 12-byte header: JSON, then the binary buffer.
            for (int p = 12; p + 8 <= b.Length; p += 8 + BitConverter.ToInt32(b, p))
            {
                // Each chunk is a 4-byte length, a 4-byte type and its data, so p moves by 8 plus
                // the length: a 1000-byte JSON chunk at 12 puts the next chunk at 1020. Other
                // chunk types are skipped.
                uint type = BitConverter.ToUInt32(b, p + 4);
                if (type == 0x4E4F534A) g._j = JsonDocument.Parse(new ReadOnlyMemory<byte>(b, p + 8, BitConverter.ToInt32(b, p))).RootElement;
                else if (type == 0x004E4942) g._bin = p + 8;
            }
            // Sized from the materials array, or 0 when the file has none.
            g._mats = new Material[g._j.TryGetProperty("materials", out var ms) ? ms.GetArrayLength() : 0];

            var root = new GameObject(Path.GetFileNameWithoutExtension(file));
            root.transform.SetParent(parent, false);
            // A missing scene property gives 0, the first scene.
            var scene = g._j.GetProperty("scenes")[Int(g._j, "scene")];
            if (scene.TryGetProperty("nodes", out var nodes))
                foreach (var n in nodes.EnumerateArray()) g.Node(n.GetInt32(), root.transform);
            return root;
        }

        void Node(int i, Transform parent)
        {
            var n = _j.GetProperty("nodes")[i];
            var go = new GameObject(n.TryGetProperty("name", out var nm) ? nm.GetString() : "Node");
            var t = go.transform;
            t.SetParent(parent, false);
            var v = Floats(n, "translation");
            // X is negated to mirror glTF's right-handed space into Unity's left-handed one; scale
            // needs no change.
            if (v != null) t.localPosition = new Vector3(-v[0], v[1], v[2]);
            v = Floats(n, "rotation");
            // Mirroring X flips the rotation's handedness, which for a quaternion (x, y, z, w)
            // means negating y and z.
            if (v != null) t.localRotation = new Quaternion(v[0], -v[1], -v[2], v[3]);
            v = Floats(n, "scale");
            if (v != null) t.localScale = new Vector3(v[0], v[1], v[2]);
            if (n.TryGetProperty("mesh", out var mi))
                foreach (var p in _j.GetProperty("meshes")[mi.GetInt32()].GetProperty("primitives").EnumerateArray())
                {
                    // Each primitive gets its own child object, since one MeshRenderer here
                    // carries one material.
                    var part = new GameObject(go.name + "_mesh");
                    part.transform.SetParent(t, false);
                    part.AddComponent<MeshFilter>().sharedMesh = Build(p, go.name);
                    // A primitive without a material gets index 0 through Int.
                    part.AddComponent<MeshRenderer>().sharedMaterial = Mat(Int(p, "material"));
                }
            if (n.TryGetProperty("children", out var ch))
                foreach (var c in ch.EnumerateArray()) Node(c.GetInt32(), t);
        }

        Mesh Build(JsonElement p, string name)
        {
            var pos = Read(p.GetProperty("attributes").GetProperty("POSITION").GetInt32());
            var verts = new Vector3[pos.Length / 3];
            // Positions come as flat triples; X is negated as for node translations so meshes and
            // transforms agree.
            for (int i = 0; i < verts.Length; i++) verts[i] = new Vector3(-pos[i * 3], pos[i * 3 + 1], pos[i * 3 + 2]);
            // Indices come back as floats from Read and are cast back to int, exact while below
            // 2^24.
            var idx = Read(p.GetProperty("indices").GetInt32());
            var tris = new int[idx.Length];
            // 0, 2, 1: the mirror turns the faces inside out, so each triangle is turned back.
            for (int i = 0; i < tris.Length; i++) tris[i] = (int)idx[i + (i % 3 == 1 ? 1 : i % 3 == 2 ? -1 : 0)];
            var m = new Mesh { name = name, vertices = verts, triangles = tris };
            // Normals are not read from the file, so they are recomputed from the mirrored,
            // re-wound triangles.
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>An accessor's components (float, uint or ushort) as floats.</summary>
        float[] Read(int accessor)
        {
            var a = _j.GetProperty("accessors")[accessor];
            var bv = _j.GetProperty("bufferViews")[a.GetProperty("bufferView").GetInt32()];
            // Element size is 2 bytes for the type read as ushort and 4 for the float and uint
            // types.
            int type = a.GetProperty("componentType").GetInt32(), size = type == 5123 ? 2 : 4;
            // VEC3 gives three components per element and every other type one: 24 VEC3 positions
            // make 72 floats.
            var f = new float[a.GetProperty("count").GetInt32() * (a.GetProperty("type").GetString() == "VEC3" ? 3 : 1)];
            // Start is the binary chunk plus the view offset plus the accessor offset, each
            // missing one counting as 0: offsets 100 and 24 give _bin + 124. Elements are then
            // read back to back.
            int o = _bin + Int(bv, "byteOffset") + Int(a, "byteOffset");
            for (int i = 0; i < f.Length; i++, o += size)
                f[i] = type == 5126 ? BitConverter.ToSingle(_b, o) : type == 5125 ? BitConverter.ToUInt32(_b, o) : BitConverter.ToUInt16(_b, o);
            return f;
        }

        /// <summary>One lit material per glTF material, with its base colour, shared by its meshes.</summary>
        Material Mat(int i)
        {
            // Cached per index, so every primitive using one material shares one Material.
            if (_mats[i] != null) return _mats[i];
            var m = _j.GetProperty("materials")[i];
            var f = m.TryGetProperty("pbrMetallicRoughness", out var pbr) ? Floats(pbr, "baseColorFactor") : null;
            // baseColorFactor is RGBA; without it the colour is white.
            var c = f != null ? new Color(f[0], f[1], f[2], f[3]) : Color.white;
            var mat = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = m.TryGetProperty("name", out var nm) ? nm.GetString() : "Material", color = c };
            // URP Lit reads _BaseColor, so the colour goes there as well as through color.
            mat.SetColor("_BaseColor", c);
            // Keeps Resources.UnloadUnusedAssets from freeing a material that _mats still holds.
            mat.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return _mats[i] = mat;
        }

        /// <summary>
        /// Missing keys give 0, which serves as the default scene, material and byte offsets.
        /// </summary>
        static int Int(JsonElement e, string key) => e.TryGetProperty(key, out var v) ? v.GetInt32() : 0;

        static float[] Floats(JsonElement e, string key)
        {
            // Null lets Node leave Unity's default transform values in place.
            if (!e.TryGetProperty(key, out var a)) return null;
            var f = new float[a.GetArrayLength()];
            for (int i = 0; i < f.Length; i++) f[i] = a[i].GetSingle();
            return f;
        }
    }
}

/*
 * Res opens embedded resources and transparently decompresses gzip-compressed ones. Sfx wraps
 * Unity's AudioClip creation and data setting.
 */
using System;
using System.IO;
using System.IO.Compression;
using MelonLoader;
using UnityEngine;
using LORNETRO.FybCommon;
using LORNETRO.ZenroLix;
using Schedule2.Game;

namespace Schedule2
{
    internal static class Res
    {
        static readonly System.Reflection.Assembly Asm = typeof(Res).Assembly;

        public static Stream Open(string name)
        {
            var s = Asm.GetManifestResourceStream(name);
            if (s == null) return null;
            // Peeks at the first two bytes and rewinds, returning the stream as is unless they
            // match the gzip header.
            int a = s.ReadByte(), b = s.ReadByte();
            s.Position = 0;
            if (a != 0x1f || b != 0x8b) return s;
            var m = new MemoryStream();
            // Decompresses the whole resource into memory. Disposing the GZipStream also closes
            // the original resource stream.
            using (var gz = new GZipStream(s, CompressionMode.Decompress)) gz.CopyTo(m);
            m.Position = 0;
            return m;
        }
    }
}

namespace Schedule2.Game
{
    internal static class Sfx
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        { return AudioClip.Create(name, lengthSamples, channels, frequency, stream); }

        /// <summary>
        /// Returns false for a null clip instead of calling SetData.
        /// </summary>
        public static bool SetData(AudioClip clip, Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppStructArray<float> data, int offset)
        { return clip != null && clip.SetData(data, offset); }
    }
}

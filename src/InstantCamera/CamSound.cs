using System;
using UnityEngine;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace InstantCamera
{
    /// <summary>
    /// The shutter and the print coming out, both made procedurally.
    /// </summary>
    internal static class CamSound
    {
        private const float Tau = Mathf.PI * 2f;

        /// <summary>
        /// Each clip is built on first use. A null from Make is tried again on the next use.
        /// </summary>
        private static AudioClip _shutter;
        private static AudioClip _eject;

        /// <summary>The shutter - a hard first click, a softer second one and a short ring
        /// underneath.</summary>
        public static AudioClip Shutter => _shutter ??= Make("ic_shutter", 0.22f, (t, r) =>
        {
            // Two noise clicks, the second at 70 ms, over a 2100 Hz ring that dies quickly.
            float n = (float)(r.NextDouble() * 2 - 1);
            return n * (Mathf.Exp(-t * 120f) * 0.7f + (t > 0.07f ? Mathf.Exp(-(t - 0.07f) * 140f) * 0.55f : 0f))
                 + Mathf.Sin(Tau * 2100f * t) * Mathf.Exp(-t * 70f) * 0.20f;
        });

        /// <summary>The print coming out - a whir with a little noise.</summary>
        public static AudioClip Eject => _eject ??= Make("ic_eject", 0.90f, (t, r) =>
            (Mathf.Sin(Tau * 310f * t + Mathf.Sin(Tau * 47f * t) * 2f) * 0.22f + (float)(r.NextDouble() * 2 - 1) * 0.08f)
            * Mathf.Clamp01(t * 20f) * Mathf.Clamp01((0.9f - t) * 10f));

        private static AudioClip Make(string name, float seconds, Func<float, System.Random, float> f)
        {
            // Any failure gives null, which Play ignores.
            try
            {
                // Mono at 22050 Hz, so 0.22 s makes 4851 samples.
                int rate = 22050, n = Mathf.CeilToInt(seconds * rate);
                // string.GetHashCode is randomised per process in .NET 6, so the noise differs
                // each run but stays fixed within one.
                var r = new System.Random(name.GetHashCode());
                var d = new Il2CppStructArray<float>(n);
                for (int i = 0; i < n; i++)
                    d[i] = Mathf.Clamp(f(i / (float)rate, r), -1f, 1f);
                var c = Schedule2.Game.Sfx.Create(name, n, 1, rate, false);
                Schedule2.Game.Sfx.SetData(c, d, 0);
                c.hideFlags = HideFlags.DontUnloadUnusedAsset;
                return c;
            }
            catch { return null; }
        }

        /// <summary>One-shot at a world position.</summary>
        public static void Play(AudioClip c, Vector3 at, float volume, float delay = 0f)
        {
            if (c == null) return;
            try
            {
                // Without a delay a plain one-shot will do; either way it plays at half the volume.
                if (delay <= 0f) { AudioSource.PlayClipAtPoint(c, at, volume * 0.5f); return; }
                var go = new GameObject("ic_Snd") { transform = { position = at } };
                var src = go.AddComponent<AudioSource>();
                src.clip = c; src.volume = volume * 0.5f; src.spatialBlend = 0.6f;
                src.PlayDelayed(delay);
                // The object is destroyed 0.2 s after the clip ends.
                UnityEngine.Object.Destroy(go, delay + c.length + 0.2f);
            }
            catch { }
        }
    }
}

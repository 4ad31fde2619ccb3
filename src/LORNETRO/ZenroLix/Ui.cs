/*
 * Draws a texture over a GUI rectangle, skipping a null texture.
 */
using UnityEngine;

namespace LORNETRO.ZenroLix
{
    internal static class Ui
    {
        public static void Image(Rect r, Texture t) { if (t != null) GUI.DrawTexture(r, t); }
    }
}

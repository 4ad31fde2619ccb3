// Stand-in for the Unity engine (UnityEngine): time, screen, input, IMGUI (recorded, not drawn), Application and the enums.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The start advances it with Step.</summary>
    public static class Time
    {
        public static float time, unscaledTime, deltaTime = 1f / 60f;
        public static int frameCount;
        public static void Step(float dt) { time += dt; unscaledTime += dt; deltaTime = dt; frameCount++; }
    }

    /// <summary>
    /// Screen size is fixed at 1920 by 1080 and can be written here, while Unity's Screen.width and
    /// Screen.height are read-only and report the real window.
    /// </summary>
    public static class Screen { public static int width = 1920, height = 1080; }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    /// <summary>The start sets Down, Held, MouseDown and mousePosition (pixels, y up) each frame.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> Down = new(), Held = new();
        public static readonly bool[] MouseDown = new bool[3];
        public static Vector3 mousePosition;
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static bool GetKey(KeyCode k) => Held.Contains(k) || Down.Contains(k);
        public static bool GetMouseButtonDown(int b) => MouseDown[b];
    }

    /// <summary>mousePosition is in GUI space: y down from the top.</summary>
    public class Event
    {
        public static Event current;
        public EventType type;
        public Vector2 mousePosition;
        public int button;
        public void Use() => type = EventType.Used;
    }

    /// <summary>Records each draw in Drawn (the start clears it before each Repaint).</summary>
    public static class GUI
    {
        public record Item(Rect rect, string text, Texture tex, Color color, int size);
        public static readonly List<Item> Drawn = new();
        public static Color color = Color.white;
        public static void Label(Rect position, string text, GUIStyle style) =>
            Drawn.Add(new Item(position, text, null, style.normal.textColor * color, style.fontSize));
        public static void DrawTexture(Rect position, Texture image) => Drawn.Add(new Item(position, null, image, color, 0));
    }

    public class GUIStyleState { public Color textColor = Color.black; }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public bool wordWrap;
        public GUIStyleState normal = new();
        /// <summary>About 0.55 em a character (longest line) and 1.2 em a line; 13 px when fontSize is 0.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            // Unity measures the font's glyphs and adds the style's padding; this stub estimates
            // from character counts only and adds no padding, so a null text measures 0 wide and
            // one line tall.
            var lines = (content.text ?? "").Split('\n');
            float fs = fontSize > 0 ? fontSize : 13;
            return new Vector2(0.55f * fs * lines.Max(l => l.Length), 1.2f * fs * lines.Length);
        }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) => this.text = text;
    }

    public static class Application
    {
        /// <summary>Prints "[open] URL".</summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("[open] " + url);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39, Comma = 44, Minus, Period, Slash,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Semicolon = 59, Equals = 61,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        RightShift = 303, LeftShift,
    }
    public enum EventType { MouseDown, MouseUp, Repaint = 7, Layout, Used = 12 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold }
    public enum CursorLockMode { None, Locked }
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum RenderTextureFormat { ARGB32 }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum PrimitiveType { Cube = 3, Quad = 5 }
    [Flags] public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

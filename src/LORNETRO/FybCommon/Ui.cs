using UnityEngine;

namespace LORNETRO.FybCommon
{
    /// <summary>Plain IMGUI drawing, in screen pixels.</summary>
    internal static class Ui
    {
        static GUIStyle _style;

        /// <summary>The mod's UI holds the mouse this frame: the cursor is free and shown.</summary>
        public static void Capture()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public static void Fill(Rect r, Color c)
        {
            var was = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = was;
        }

        public static void Frame(Rect r, Color c, float t)
        {
            Fill(new Rect(r.x, r.y, r.width, t), c);
            Fill(new Rect(r.x, r.yMax - t, r.width, t), c);
            Fill(new Rect(r.x, r.y + t, t, r.height - 2 * t), c);
            Fill(new Rect(r.xMax - t, r.y + t, t, r.height - 2 * t), c);
        }

        /// <summary>fit shrinks the font until the text fits the rect.</summary>
        public static void Text(Rect r, string s, int size, Color c, TextAnchor anchor, bool bold = false, bool fit = false)
        {
            _style ??= new GUIStyle { wordWrap = false };
            _style.fontSize = size;
            _style.alignment = anchor;
            _style.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            _style.normal.textColor = c;
            if (fit)
            {
                var gc = new GUIContent(s);
                while (_style.fontSize > 6)
                {
                    var sz = _style.CalcSize(gc);
                    if (sz.x <= r.width && sz.y <= r.height) break;
                    _style.fontSize--;
                }
            }
            GUI.Label(r, s, _style);
        }

        public static bool Hover(Rect r)
        {
            return Event.current != null && r.Contains(Event.current.mousePosition);
        }

        /// <summary>A left mouse-down in the rect; the event is used up.</summary>
        public static bool Click(Rect r)
        {
            var e = Event.current;
            if (e == null || e.type != EventType.MouseDown || e.button != 0 || !r.Contains(e.mousePosition)) return false;
            e.Use();
            return true;
        }

        /// <summary>A box, lit when on or hovered; size is given for a 1080-pixel-high screen.</summary>
        public static bool Button(Rect r, string label, bool on = false, int size = 18)
        {
            bool hover = Hover(r);
            Fill(r, on ? new Color(1f, 0.55f, 0.12f) : hover ? new Color(0.48f, 0.13f, 0.10f) : new Color(0.32f, 0.07f, 0.06f));
            Text(r, label, Mathf.RoundToInt(size * Screen.height / 1080f), on ? new Color(0.15f, 0.05f, 0.02f) : Color.white,
                 TextAnchor.MiddleCenter, true, true);
            return Click(r);
        }
    }
}

using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace LORNETRO.FybCommon
{
    /// <summary>Keyboard and mouse as they are, and typing for the mod's text boxes.</summary>
    internal static class Keys
    {
        // Key, character, character with shift (US layout). Letters and digits are added below.
        static readonly (KeyCode k, char lo, char hi)[] Map = Build();

        static (KeyCode, char, char)[] Build()
        {
            var m = new List<(KeyCode, char, char)> { (KeyCode.Backspace, '\b', '\b') };
            for (int i = 0; i < 26; i++) m.Add((KeyCode.A + i, (char)('a' + i), (char)('A' + i)));
            const string shifted = ")!@#$%^&*(";
            for (int i = 0; i < 10; i++) m.Add((KeyCode.Alpha0 + i, (char)('0' + i), shifted[i]));
            for (int i = 0; i < 10; i++) m.Add((KeyCode.Keypad0 + i, (char)('0' + i), (char)('0' + i)));
            m.Add((KeyCode.Space, ' ', ' '));
            m.Add((KeyCode.Minus, '-', '_'));
            m.Add((KeyCode.Equals, '=', '+'));
            m.Add((KeyCode.Period, '.', '>'));
            m.Add((KeyCode.Comma, ',', '<'));
            m.Add((KeyCode.Quote, '\'', '"'));
            m.Add((KeyCode.Slash, '/', '?'));
            m.Add((KeyCode.Semicolon, ';', ':'));
            return m.ToArray();
        }

        /// <summary>A text box has the keyboard this frame: the game's own input stands still.</summary>
        public static void MarkTextBox() { Il2CppScheduleOne.GameInput.IsTyping = true; }

        public static bool RawDown(KeyCode k) => Input.GetKeyDown(k);

        public static bool RawHeld(KeyCode k) => Input.GetKey(k);

        public static bool MouseDown(int button) => Input.GetMouseButtonDown(button);

        /// <summary>The characters typed this frame; Backspace gives '\b'.</summary>
        public static string Typed(bool shift)
        {
            var sb = new StringBuilder();
            foreach (var (k, lo, hi) in Map)
                if (Input.GetKeyDown(k)) sb.Append(shift ? hi : lo);
            return sb.ToString();
        }
    }
}

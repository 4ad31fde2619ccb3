/*
 * Runs a modal photo album in two passes that share static state. Show opens it on the last grid
 * page. Update handles caption typing and Escape or Tab each frame, and Draw paints an empty
 * notice, a page of up to eight thumbnails, or one selected photo with its actions. A null _sel
 * means the grid is shown, and clicking a thumbnail sets it. While _typing is on, keystrokes go
 * into Buf until Enter saves them through Photo.SetCaption or Escape cancels. Say stores a message
 * with its time, and Draw shows it for 2.5 seconds.
 */
using System;
using System.Linq;
using System.Text;
using MelonLoader;
using UnityEngine;
using LORNETRO.FybCommon;

namespace InstantCamera
{
    // ===================================================================
    // Album UI - click a photo to write a caption on it, or to make it
    // the one your next print shows.
    // ===================================================================
    internal static class Album
    {
        /// <summary>
        /// Public so other code can read it, and CamCore's Kit.Busy reports the player as busy
        /// while this is true.
        /// </summary>
        public static bool Open;
        /// <summary>
        /// Caption being edited, kept to at most 26 characters by Update. It stores the typed case,
        /// and Draw only displays it uppercased.
        /// </summary>
        static readonly StringBuilder Buf = new StringBuilder();
        static string _msg = "";
        /// <summary>
        /// Starting at -10 keeps the message strip hidden at startup, because unscaledTime minus
        /// -10 is already past the 2.5-second window.
        /// </summary>
        static float _msgAt = -10f;
        static int _page;
        static string _sel;       // file name of the photo being looked at
        static bool _typing;

        public static void Show()
        {
            Open = true;
            // Opens on the last page, for example 17 photos gives (17-1)/8 = 2, the third page,
            // which holds only the seventeenth photo. With no photos Max keeps it at 0.
            _page = Mathf.Max(0, (Photo.All().Count - 1) / 8);
            _sel = null;
            _typing = false;
            FortifyApi.OpenMenu(CamCore.AlbumId);
        }

        public static void Close()
        {
            // The early return lets Close be called repeatedly, as Unloaded does, without a second
            // CloseMenu.
            if (!Open) return;
            Open = false;
            _typing = false;
            FortifyApi.CloseMenu(CamCore.AlbumId);
        }

        public static void Update()
        {
            if (!Open) return;
            if (_typing)
            {
                Keys.MarkTextBox();
                if (Keys.RawDown(KeyCode.Return) || Keys.RawDown(KeyCode.KeypadEnter))
                {
                    _typing = false;
                    // Typing ends whether or not the save works, but the message appears only when
                    // SetCaption reports success.
                    if (Photo.SetCaption(_sel, Buf.ToString())) Say("Caption written on the photo.");
                }
                else if (Keys.RawDown(KeyCode.Escape)) { _typing = false; }
                else
                {
                    // Typed returns the characters entered this frame, and the shift state is
                    // passed in with it.
                    string t = Keys.Typed(Keys.RawHeld(KeyCode.LeftShift) || Keys.RawHeld(KeyCode.RightShift));
                    for (int i = 0; i < t.Length; i++)
                    {
                        char c = t[i];
                        // Backspace trims one character. Other characters are added only under 26
                        // and only if Glyphs.CanShow accepts them. A space is dropped at the start
                        // or after another space, so a caption never begins with a space or holds
                        // double spaces.
                        if (c == '\b') { if (Buf.Length > 0) Buf.Length--; }
                        else if (Buf.Length < 26 && (c == ' ' || Glyphs.CanShow(c)))
                        { if (c != ' ' || (Buf.Length > 0 && Buf[Buf.Length - 1] != ' ')) Buf.Append(c); }
                    }
                }
                // Returning here stops an Escape that cancelled typing from also leaving the photo
                // view or closing the album in the same frame.
                return;
            }
            if (Keys.RawDown(KeyCode.Escape) || Keys.RawDown(KeyCode.Tab))
            {
                // Steps back one level: from a single photo to the grid, or from the grid to
                // closed.
                if (_sel != null) _sel = null; else Close();
            }
            // Re-applied every frame while open and not typing, so the cursor stays free for
            // clicking.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        static void Say(string s) { _msg = s; _msgAt = Time.unscaledTime; }

        public static void Draw()
        {
            if (!Open) return;
            Ui.Capture();
            // S scales a layout drawn for 1080 pixels of height, so at 720 pixels tall every size
            // is multiplied by about 0.667.
            float w = Screen.width, h = Screen.height, S = h / 1080f;
            Ui.Fill(new Rect(0, 0, w, h), new Color(0, 0, 0, 0.6f));
            var win = new Rect(w / 2 - 820 * S, h / 2 - 470 * S, 1640 * S, 940 * S);
            Ui.Fill(new Rect(win.x - 14 * S, win.y - 14 * S, win.width + 28 * S, win.height + 28 * S),
                    new Color(0.32f, 0.07f, 0.06f));
            Ui.Fill(win, new Color(0.95f, 0.93f, 0.86f));
            // Thin strip down the middle that splits the window into a left and a right page.
            Ui.Fill(new Rect(win.center.x - 2 * S, win.y, 4 * S, win.height), new Color(0.78f, 0.75f, 0.68f));
            Ui.Text(new Rect(win.x, win.y + 14 * S, win.width, 40 * S), "PHOTO ALBUM",
                    Mathf.RoundToInt(28 * S), new Color(0.32f, 0.07f, 0.06f), TextAnchor.MiddleCenter, fit: true);

            var all = Photo.All();
            var ink = new Color(0.20f, 0.18f, 0.16f);

            if (all.Count == 0)
            {
                Ui.Text(win, "No photos yet.\nHold your instant camera and click to take one.",
                        Mathf.RoundToInt(24 * S), ink, TextAnchor.MiddleCenter, fit: true);
            }
            else if (_sel == null)
            {
                // Ceiling division, so 9 photos give (9+7)/8 = 2 pages.
                int pages = (all.Count + 7) / 8;
                // Pulls _page back into range when the photo count has dropped since it was set.
                _page = Mathf.Clamp(_page, 0, pages - 1);
                // Thumbnail height follows the photo aspect ratio Photo.W by Photo.H.
                float thW = 300 * S, thH = thW * Photo.H / Photo.W;
                for (int s = 0; s < 8; s++)
                {
                    int idx = _page * 8 + s;
                    if (idx >= all.Count) break;
                    // Slots 0 to 3 form the top row and 4 to 7 the bottom row. Columns 0 and 1 sit
                    // on the left page and 2 and 3 on the right, and col % 2 offsets within a
                    // page, so slot 6 (col 2, row 1) starts at the right page's left edge.
                    int col = s % 4, row = s / 4;
                    float x = (col < 2 ? win.x + 70 * S : win.center.x + 70 * S) + col % 2 * (thW + 60 * S);
                    float y = win.y + 70 * S + row * (thH + 30 * S);
                    var cell = new Rect(x, y, thW, thH);
                    // Fixed offset derived from the index so it does not change between frames.
                    // (idx*37)%7 is 0 to 6, minus 3 gives -3 to 3, for example idx 1 gives 37%7 =
                    // 2, which becomes -1.2*S.
                    float tilt = ((idx * 37) % 7 - 3) * 1.2f * S;
                    Ui.Fill(new Rect(cell.x + 5 * S, cell.y + 6 * S + tilt, cell.width, cell.height),
                            new Color(0, 0, 0, 0.22f));
                    var tex = Photo.Load(all[idx]);
                    // When Load returns null the slot shows only its shadow and tape.
                    if (tex != null) LORNETRO.ZenroLix.Ui.Image(new Rect(cell.x, cell.y + tilt, cell.width, cell.height), tex);
                    // tape
                    var tape = new Color(0.15f, 0.12f, 0.10f);
                    Ui.Fill(new Rect(cell.x - 6 * S, cell.y + tilt - 6 * S, 26 * S, 6 * S), tape);
                    Ui.Fill(new Rect(cell.xMax - 20 * S, cell.yMax + tilt, 26 * S, 6 * S), tape);
                    if (Ui.Hover(cell)) Ui.Frame(new Rect(cell.x - 3 * S, cell.y + tilt - 3 * S,
                                                          cell.width + 6 * S, cell.height + 6 * S),
                                                 new Color(1f, 0.55f, 0.12f), 3 * S);
                    // Choosing a thumbnail switches Draw to the single-photo view from the next
                    // call.
                    if (Ui.Click(cell)) _sel = all[idx];
                }
                var pageRow = new Rect(win.x, win.yMax - 50 * S, win.width, 30 * S);
                Ui.Text(pageRow, "Page " + (_page + 1) + " of " + pages + "   -   " + all.Count
                                 + " photo" + (all.Count == 1 ? "" : "s"),
                        Mathf.RoundToInt(17 * S), ink, TextAnchor.MiddleCenter, false, true);
                // Back and Next appear only when there is a page in that direction.
                if (_page > 0 && Ui.Button(new Rect(win.x + 40 * S, win.yMax - 60 * S, 150 * S, 44 * S), "< Back", size: 17)) _page--;
                if (_page < pages - 1 && Ui.Button(new Rect(win.xMax - 190 * S, win.yMax - 60 * S, 150 * S, 44 * S), "Next >", size: 17)) _page++;
            }
            else
            {
                var tex = Photo.Load(_sel);
                // Large view is 800 units tall, with width taken from the photo aspect ratio.
                float ph = 800 * S, pw = ph * Photo.W / Photo.H;
                var big = new Rect(win.x + 120 * S, win.y + 70 * S, pw, ph);
                Ui.Fill(new Rect(big.x + 8 * S, big.y + 10 * S, big.width, big.height), new Color(0, 0, 0, 0.25f));
                if (tex != null) LORNETRO.ZenroLix.Ui.Image(big, tex);
                float rx = win.center.x + 80 * S, rw = 560 * S, y = win.y + 120 * S;
                string cap = Photo.Caption(_sel);
                Ui.Text(new Rect(rx, y, rw, 40 * S), cap.Length > 0 ? "\"" + cap + "\"" : "No caption",
                        Mathf.RoundToInt(26 * S), ink, TextAnchor.MiddleLeft, true, false);
                // Shows the date and time read from the file name, or the raw name if that fails.
                Ui.Text(new Rect(rx, y + 44 * S, rw, 30 * S), Nice(_sel), Mathf.RoundToInt(17 * S),
                        new Color(0.4f, 0.38f, 0.35f), TextAnchor.MiddleLeft, false, false);
                y += 110 * S;
                if (_typing)
                {
                    var box = new Rect(rx, y, rw, 50 * S);
                    Ui.Fill(box, Color.white); Ui.Frame(box, new Color(1f, 0.55f, 0.12f), 2 * S);
                    // Cursor blinks, visible for the first half of each second.
                    string cur = Time.unscaledTime % 1f < 0.5f ? "|" : " ";
                    Ui.Text(box, Buf.ToString().ToUpperInvariant() + cur, Mathf.RoundToInt(24 * S),
                            new Color(0.11f, 0.13f, 0.30f), TextAnchor.MiddleCenter, fit: true);
                    Ui.Text(new Rect(rx, y + 56 * S, rw, 26 * S), "Enter to write it on the photo  -  Esc to cancel",
                            Mathf.RoundToInt(15 * S), ink, TextAnchor.MiddleLeft, false, false);
                }
                else
                {
                    if (Ui.Button(new Rect(rx, y, rw, 54 * S), cap.Length > 0 ? "Rewrite the caption" : "Write a caption", size: 17))
                    { _typing = true; Buf.Length = 0; Buf.Append(cap); }
                    // Highlighted when this photo is already the one queued in Prints.Next.
                    // Clicking sets it either way.
                    if (Ui.Button(new Rect(rx, y + 70 * S, rw, 54 * S),
                                  Prints.Next == _sel ? "Next print shows this one" : "Use for my next print",
                                  on: Prints.Next == _sel, size: 17))
                    { Prints.Next = _sel; Say("The next photo you hang will show this one."); }
                    if (Ui.Button(new Rect(rx, y + 140 * S, rw, 54 * S), "Open the photo folder", size: 17))
                    {
                        // Opens the folder as a file URL with forward slashes, and any failure to
                        // open it is ignored.
                        try { Application.OpenURL("file:///" + Photo.Folder.Replace('\\', '/')); }
                        catch { }
                    }
                    if (Ui.Button(new Rect(rx, y + 210 * S, rw, 54 * S), "Back to all photos", size: 17)) _sel = null;
                }
                Ui.Text(new Rect(rx, win.yMax - 160 * S, rw, 80 * S),
                        "Saved as a PNG in\n" + Photo.Folder, Mathf.RoundToInt(15 * S),
                        new Color(0.4f, 0.38f, 0.35f), TextAnchor.UpperLeft, false, true);
            }
            // Close button drawn in every view, including the empty and typing states.
            if (Ui.Button(new Rect(win.xMax - 70 * S, win.y + 12 * S, 52 * S, 44 * S), "X", size: 17)) Close();
            // Message strip stays for 2.5 seconds after the last Say.
            if (Time.unscaledTime - _msgAt < 2.5f)
            {
                var t = new Rect(w / 2 - 300 * S, win.yMax + 24 * S, 600 * S, 40 * S);
                Ui.Fill(t, new Color(0.03f, 0.06f, 0.13f, 0.85f));
                Ui.Text(t, _msg, Mathf.RoundToInt(18 * S), Color.white, TextAnchor.MiddleCenter, fit: true);
            }
        }

        /// <summary>"ic_2026-11-04_22-05-12.png" -> "Nov 4, 2026  10:05 PM".</summary>
        static string Nice(string name)
        {
            try
            {
                // Expects a 3-character prefix followed by a 19-character timestamp. A shorter
                // name or a non-matching timestamp throws, and the catch returns the name
                // unchanged.
                var d = DateTime.ParseExact(name.Substring(3, 19), "yyyy-MM-dd_HH-mm-ss",
                    System.Globalization.CultureInfo.InvariantCulture);
                return d.ToString("MMM d, yyyy  h:mm tt", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch { return name; }
        }
    }
}

/*
 * Drives a holdable instant camera from per-frame calls. Held records the frame and the camera
 * each frame the item is in hand. Update then treats the camera as held for that frame or the
 * next, shows and poses the view model, loads film and, on a click, runs TakePhoto. TakePhoto
 * renders through Photo, saves the print, plays the sounds and tries to add a print item to the
 * inventory. Draw reads the same static timestamps (_flashAt, _printAt, _noteAt, _readyAt) to
 * animate the flash, the sliding print, the caption box and the notes, so these fields are the
 * only link between the logic and the drawing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LORNETRO.ZenroLix;
using LORNETRO.FybCommon;
using Ui = LORNETRO.FybCommon.Ui;

namespace InstantCamera
{
    /// <summary>
    /// The camera. Hold it and click: it takes a picture of whatever you are looking at, fires a
    /// short flash, develops the print and puts it in your pockets.
    /// </summary>
    internal static class Snap
    {
        /// <summary>
        /// Frame of the last Held call. Starting at -10 keeps the held test, _heldFrame &gt;=
        /// frameCount - 1, false until Held runs.
        /// </summary>
        private static int _heldFrame = -10;
        private static Camera _cam;
        private static GameObject _view;
        private static bool _selfie;

        private static bool _aiming;
        private static float _readyAt;
        /// <summary>
        /// Starting values lie well in the past, so every fade based on elapsed time has already
        /// finished when the game starts.
        /// </summary>
        private static float _flashAt = -10f;
        private static Light _flash;
        private static Texture2D _print;
        private static float _printAt = -100f;
        private static string _printName;

        /// <summary>True while the caption box is open.</summary>
        public static bool Typing;
        /// <summary>
        /// Caption being typed, capped at 26 characters by TypeCaption; reused for each caption.
        /// </summary>
        private static readonly System.Text.StringBuilder Buf = new System.Text.StringBuilder();

        private static string _note = "";
        private static float _noteAt = -100f;

        /// <summary>
        /// Text of the most recent TakePhoto result: the saved name plus whether the print reached
        /// the pockets.
        /// </summary>
        public static string Last = "";

        /// <summary>Called when a new game loads: drops the view model and the last print, and closes
        /// the caption box if it is open.</summary>
        public static void Reset()
        {
            // Setting _printAt to -100 makes the print's age far above Draw's 10-second window, so
            // the old print stops drawing at once.
            if (_view != null) UnityEngine.Object.Destroy(_view);
            _view = null;
            _print = null;
            _printAt = -100f;
            if (Typing) StopTyping(false);
        }

        private static int Filter
        {
            // Clamps the stored preference into the index range of Photo.Filters. For example, a
            // stored 7 with five filters gives 4, and -1 gives 0.
            get { return Mathf.Clamp(CamCore.FilterPref.Value, 0, Photo.Filters.Length - 1); }
            set { CamCore.FilterPref.Value = value; CamCore.SavePrefs(); }
        }

        /// <summary>
        /// Must be called every frame the item is held; it always returns true. The hint is null
        /// while typing, otherwise the click prompt plus the film state.
        /// </summary>
        public static bool Held(ItemSpec spec, Camera cam, Il2CppScheduleOne.PlayerScripts.Player pl, out string hint)
        {
            _heldFrame = Time.frameCount;
            _cam = cam;
            int left = CamCore.Shots.Value;
            uint film = Count(CamCore.FilmId);
            // With shots left: "1 shot left" or "3 shots left". With none: "loading film" if a
            // pack is in the inventory, since Update loads it on its next held frame, or else
            // where to buy film.
            string shots = left > 0
                ? left + " shot" + (left == 1 ? "" : "s") + " left"
                : (film > 0 ? "loading film" : "No film - Gas-Marts and hardware stores sell it");
            hint = Typing ? null : "[Click] Take photo    " + shots;
            return true;
        }

        /// <summary>Runs every frame; does its work only while the camera is held.</summary>
        public static void Update()
        {
            // Runs before the held check, so the caption box keeps taking keys even after the
            // camera is put away.
            if (Typing) TypeCaption();

            // Accepts the previous frame too, so it does not matter whether Held runs before or
            // after Update within a frame.
            bool holding = _heldFrame >= Time.frameCount - 1 && _cam != null;

            if (_flash != null)
            {
                // Linear fade over 0.12 s. At 0.06 s after the shot, k = 0.5 and intensity = 4.5;
                // from 0.12 s on, the light is disabled.
                float k = Mathf.Clamp01(1f - (Time.time - _flashAt) / 0.12f);
                _flash.intensity = k * 9f;
                _flash.enabled = k > 0f;
            }

            if (!holding)
            {
                // When the camera is not held, the view model is only hidden, not destroyed, so
                // ShowView can reuse it later.
                if (_view != null && _view.activeSelf) _view.SetActive(false);
                _aiming = false;
                return;
            }

            ShowView();

            // While typing, with the album open or with the cursor free, the view still shows but
            // no film loading or shooting happens.
            if (Typing || Album.Open || Cursor.visible) return;

            // Both pose flags are cleared here on every held frame, before input is read.
            _aiming = false;
            _selfie = false;

            // An empty camera with a pack in your pockets loads it and keeps going.
            if (CamCore.Shots.Value <= 0 && Count(CamCore.FilmId) > 0 && Take(CamCore.FilmId))
            {
                // Runs only after Count found a pack and Take reported no exception. The counter
                // is then set to 10, not added to.
                CamCore.Shots.Value = 10;
                CamCore.SavePrefs();
                Note("Loaded a new film pack - 10 shots");
            }

            bool click = false;
            // The game's input call is tried first; Keys.MouseDown(0) is used only if that call
            // throws.
            try { click = Il2CppScheduleOne.GameInput.GetButtonDown(Il2CppScheduleOne.GameInput.ButtonCode.PrimaryClick); }
            catch { click = Keys.MouseDown(0); }

            // _readyAt acts as a cooldown: 1.4 s after a shot and 0.5 s after the out-of-film
            // message, so holding the button does not repeat either.
            if (click && Time.time >= _readyAt)
            {
                if (CamCore.Shots.Value <= 0)
                {
                    Note("Out of film. The Gas-Marts and hardware stores sell film packs.");
                    _readyAt = Time.time + 0.5f;
                }
                else
                {
                    TakePhoto();
                    // With the captions preference on, the box opens straight after the shot, and
                    // the caption goes on the print just taken.
                    if (CamCore.Captions.Value) StartTyping();
                }
            }
        }

        /// <summary>Takes the picture, saves the print and hands it over.</summary>
        public static string TakePhoto()
        {
            // Falls back to Camera.main when no camera was recorded; with neither, nothing is shot
            // and no film is used.
            Camera cam = _cam != null ? _cam : Camera.main;
            if (cam == null) return "no camera";

            _readyAt = Time.time + 1.4f;   // the next shot waits for the print

            // Where the picture is taken from and which way it points.
            Vector3 from = cam.transform.position;
            Vector3 at;
            Quaternion rot;
            // Extra layers for Photo.Render. It stays 0 for a normal shot; for a selfie it gains
            // one bit per player renderer layer, e.g. a layer 9 renderer adds 512.
            int culling = 0;
            var hidden = new List<(Renderer r, UnityEngine.Rendering.ShadowCastingMode m)>();
            if (_selfie)
            {
                // The lens sits out in front of you and looks back at your face - the same spot the
                // preview uses, so what you framed is what you get.
                Vector3 look = cam.transform.forward;
                // Lens position: 0.62 ahead, 0.12 to the right and 0.06 up from the eye.
                // SelfiePreview uses the same formula, and the two must change together to keep
                // the preview matching the shot.
                Vector3 origin = from + look * 0.62f + cam.transform.right * 0.12f + Vector3.up * 0.06f;
                at = origin;
                // Points back at a spot 0.08 below the eye, roughly the face.
                rot = Quaternion.LookRotation((from + Vector3.down * 0.08f) - origin, Vector3.up);

                // In first person your own body only casts shadows - make it visible for the shot
                // and put it back afterwards.
                try
                {
                    var pl = Il2CppScheduleOne.PlayerScripts.Player.Local;
                    if (pl != null)
                        foreach (var r in pl.GetComponentsInChildren<Renderer>(true))
                        {
                            culling |= 1 << r.gameObject.layer;
                            if (r.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly)
                            {
                                // The original mode is stored so it can be restored after the
                                // render.
                                hidden.Add((r, r.shadowCastingMode));
                                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                            }
                        }
                }
                catch { }
            }
            else
            {
                at = from;
                rot = cam.transform.rotation;
            }

            // The held view model is hidden so it does not appear in its own photo. The finally
            // block below restores its earlier state even if Render throws.
            bool viewOn = _view != null && _view.activeSelf;
            if (_view != null) _view.SetActive(false);
            // Flash position: at the lens for a selfie, otherwise 0.25 in front of the eye.
            Fire(_selfie ? at : from + cam.transform.forward * 0.25f);

            byte[] frame;
            // Field of view: 72 for a selfie; otherwise 0.92 times the game camera's, clamped to
            // 45..75. Example: 60 gives 55.2, and 90 gives 82.8, clamped to 75.
            try { frame = Photo.Render(cam, at, rot, _selfie ? 72f : Mathf.Clamp(cam.fieldOfView * 0.92f, 45f, 75f), culling); }
            finally
            {
                foreach (var h in hidden) if (h.r != null) h.r.shadowCastingMode = h.m;
                if (_view != null) _view.SetActive(viewOn);
            }

            // Developed, mounted on a card, saved and kept for the album.
            Photo.Develop(frame, Filter, Environment.TickCount);
            // The card is made with an empty caption; a caption is written later through
            // Photo.SetCaption.
            byte[] card = Photo.Card(frame, "", CamCore.Mark.Value);
            // Saving happens before the print item is handed over, so a full inventory loses only
            // the item, not the photo.
            string name = Photo.Save(card);
            Texture2D tex = Photo.ToTexture(card);
            Photo.Remember(name, tex);
            _print = tex;
            _printName = name;
            // Starts Draw's slide-in and develop animation for this print.
            _printAt = Time.time;

            // Film is used only after the photo is saved, and the count is floored at 0.
            CamCore.Shots.Value = Mathf.Max(0, CamCore.Shots.Value - 1);
            CamCore.SavePrefs();

            // The shutter, then the print coming out.
            CamSound.Play(CamSound.Shutter, from, 0.50f, 0.00f);
            // The eject whir starts 0.15 s after the shutter click.
            CamSound.Play(CamSound.Eject,   from, 0.35f, 0.15f);

            // Give returns false when the inventory is full or the item cannot be found; the photo
            // is already saved either way.
            bool handed = Give(CamCore.PrintId);
            Prints.Next = name;
            Last = name + (handed ? " (print in your pockets)" : " (pockets full - still saved)");
            if (!handed) Note("Your pockets are full - the photo is still saved in your album.");
            return Last;
        }

        /// <summary>A brief bright light just in front of the camera.</summary>
        private static void Fire(Vector3 at)
        {
            // One flash light is made on first use and reused after that. DontDestroyOnLoad keeps
            // it across scene loads.
            if (_flash == null)
            {
                var go = new GameObject("ic_Flash");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _flash = go.AddComponent<Light>();
                _flash.type = LightType.Point;
                _flash.range = 14f;
                _flash.color = new Color(1f, 0.98f, 0.94f);
                _flash.shadows = LightShadows.None;
            }
            _flash.transform.position = at;
            // Starts at full intensity; Update fades it back to off.
            _flash.intensity = 9f;
            _flash.enabled = true;
            _flashAt = Time.time;
        }

        //--- captions ---------------------------------------------------------

        /// <summary>Opens an empty caption box for the last print.</summary>
        private static void StartTyping()
        {
            Typing = true;
            // Clears any earlier text so each print starts with an empty caption.
            Buf.Length = 0;
            FortifyApi.OpenMenu("ic_caption");
        }

        /// <summary>Closes the caption box and, when saving, writes the caption on the last print.</summary>
        private static void StopTyping(bool save)
        {
            Typing = false;
            FortifyApi.CloseMenu("ic_caption");
            // Nothing is written on cancel, or when no photo has been taken in this session.
            if (save && _printName != null)
            {
                string c = Buf.ToString().Trim();
                // Only if the caption was stored does the shown print update. An empty, trimmed
                // caption is still sent and reported as cleared.
                if (Photo.SetCaption(_printName, c))
                {
                    // Reloads the print so the corner image shows the written caption.
                    _print = Photo.Load(_printName);
                    // Sets the print's age to 1.5 s: it is fully raised, the hint text shows, and
                    // the dark cover comes back at about 0.9 alpha, fading over the next 4 s.
                    _printAt = Time.time - 1.5f;
                    Note(c.Length > 0 ? "Caption written." : "Caption cleared.");
                }
            }
        }

        /// <summary>
        /// Called every frame while Typing is set. Enter saves, Escape cancels, and other input
        /// edits Buf.
        /// </summary>
        private static void TypeCaption()
        {
            Keys.MarkTextBox();
            if (Keys.RawDown(KeyCode.Return) || Keys.RawDown(KeyCode.KeypadEnter)) { StopTyping(true); return; }
            if (Keys.RawDown(KeyCode.Escape)) { StopTyping(false); return; }

            string s = Keys.Typed(Keys.RawHeld(KeyCode.LeftShift) || Keys.RawHeld(KeyCode.RightShift));
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Backspace removes the last character and does nothing on an empty buffer.
                if (c == '\b') { if (Buf.Length > 0) Buf.Length--; }
                else if (Buf.Length < 26 && (c == ' ' || Glyphs.CanShow(c)))
                {
                    // Leading spaces and repeated spaces are dropped, so typing "  a  b" gives "a
                    // b". Trim removes a trailing space when the caption is saved.
                    if (c == ' ' && (Buf.Length == 0 || Buf[Buf.Length - 1] == ' ')) continue;
                    Buf.Append(c);
                }
            }
        }

        /// <summary>
        /// Puts text straight into the buffer, skipping the 26-character cap and the character
        /// filter, then saves it as a caption on the last print.
        /// </summary>
        public static string DevCaption(string text)
        {
            Buf.Length = 0;
            Buf.Append(text);
            StopTyping(true);
            return "caption " + text + " on " + _printName;
        }

        //--- inventory helpers ------------------------------------------------

        private static uint Count(string id)
        {
            try
            {
                var inv = Il2CppScheduleOne.DevUtilities.PlayerSingleton<
                    Il2CppScheduleOne.PlayerScripts.PlayerInventory>.Instance;
                // Reports 0 both when the inventory is missing and when the call throws.
                return inv != null ? inv.GetAmountOfItem(id) : 0u;
            }
            catch { return 0u; }
        }

        private static bool Take(string id)
        {
            try
            {
                // Returns true whenever the call does not throw; Update checks Count first, so a
                // pack is known to be there.
                Il2CppScheduleOne.DevUtilities.PlayerSingleton<
                    Il2CppScheduleOne.PlayerScripts.PlayerInventory>.Instance.RemoveAmountOfItem(id, 1u);
                return true;
            }
            catch { return false; }
        }

        public static bool Give(string id)
        {
            try
            {
                var inv = Il2CppScheduleOne.DevUtilities.PlayerSingleton<
                    Il2CppScheduleOne.PlayerScripts.PlayerInventory>.Instance;
                var def = Il2CppScheduleOne.Registry.GetItem<Il2CppScheduleOne.ItemFramework.ItemDefinition>(id);
                // Gives false, with no change to the inventory, if the inventory or the item
                // definition is missing.
                if (inv == null || def == null) return false;
                var inst = def.GetDefaultInstance(1);
                // Checks for room before adding, so a full inventory returns false instead of
                // adding.
                if (inst == null || !inv.CanItemFitInInventory(inst, 1)) return false;
                inv.AddItemToInventory(inst);
                return true;
            }
            catch { return false; }
        }

        //--- first-person camera ---------------------------------------------

        private static void ShowView()
        {
            // Rebuilds the view model when there is none or when it hangs under a different camera
            // than the one Held last reported.
            if (_view == null || _view.transform.parent != _cam.transform)
            {
                if (_view != null) UnityEngine.Object.Destroy(_view);
                var tpl = Catalog.Get(CamCore.CameraId)?.Template;
                // Without a model template for the camera item, nothing is built this frame.
                if (tpl == null) return;
                _view = CamModels.Plain(tpl, "ic_CameraView");
                _view.transform.SetParent(_cam.transform, false);
            }
            if (!_view.activeSelf) _view.SetActive(true);

            // Time since the last shot, because TakePhoto sets _readyAt to the shot time plus 1.4.
            // After the out-of-film cooldown this is negative, so there is no kick.
            float shake = Time.time - (_readyAt - 1.4f);
            // A sine bump over 0.25 s; at 0.125 s, k = 1.
            float k = shake >= 0f && shake < 0.25f ? Mathf.Sin(shake / 0.25f * Mathf.PI) : 0f;

            // Three poses: turned round for a selfie, held to the eye, or lowered.
            Vector3 pos;
            Quaternion rot;
            if (_selfie)
            {
                // Turned round to face you, just below your chin.
                pos = new Vector3(0.05f, -0.12f, 0.50f);
                rot = Quaternion.Euler(-6f, 180f, 0f);
            }
            else if (_aiming)
            {
                // Held to your eye, so what you see is what gets taken.
                pos = new Vector3(0.03f, -0.105f, 0.16f);
                rot = Quaternion.Euler(0f, 0f, 0f);
            }
            else
            {
                pos = new Vector3(0.19f, -0.20f, 0.36f);
                rot = Quaternion.Euler(4f, -12f, 0f);
            }

            // The recoil lifts the model by up to 0.012 and pulls it back by up to 0.020.
            Vector3 target = pos + new Vector3(0f, k * 0.012f, -k * 0.020f);
            var t = _view.transform;
            // Eases a fixed share of the remaining distance each frame, whatever the frame rate.
            // At 60 fps, 1 - exp(-14/60) ≈ 0.21.
            t.localPosition = Vector3.Lerp(t.localPosition, target,
                1f - Mathf.Exp(-Time.deltaTime * 14f));
            t.localRotation = Quaternion.Slerp(t.localRotation, rot,
                1f - Mathf.Exp(-Time.deltaTime * 14f));
        }

        /// <summary>
        /// Shows a message for 2.5 s in Draw; a newer note replaces the current one.
        /// </summary>
        private static void Note(string s) { _note = s; _noteAt = Time.time; }

        //--- on-screen --------------------------------------------------------

        public static void Draw()
        {
            float W = Screen.width, H = Screen.height;
            // UI scale relative to a 1080-pixel-high screen; at 1440 it is about 1.33.
            float s = H / 1080f;

            // The flash - one quick white flash over the screen.
            float fa = 1f - (Time.time - _flashAt) / 0.35f;
            if (fa > 0f) Ui.Fill(new Rect(0, 0, W, H), new Color(1f, 1f, 1f, fa * 0.85f));

            // The finder frame and the selfie preview only show while you're actually looking through
            // the camera - not while the cursor is free.
            bool eyeThere = _selfie || _aiming;
            // Uses the same held test as Update.
            if (_heldFrame >= Time.frameCount - 1 && !Cursor.visible && eyeThere && !Typing)
                Viewfinder(W, H, s);

            // The new print slides up into the corner and later slides away again.
            float age = Time.time - _printAt;
            if (_print != null && age < 10f)
            {
                float drop = Mathf.Clamp01(age / 0.7f);
                // Ease-out curve. At age 0.35 s the linear value is 0.5 and drop is 0.75; at 0.7 s
                // the print is fully up.
                drop = 1f - (1f - drop) * (1f - drop);
                // Slide-away runs from 9.2 s to 10 s, when the print stops drawing.
                float fade = Mathf.Clamp01((age - 9.2f) / 0.8f);

                // The print is 380 px tall at 1080p, with its width set by the card's aspect
                // ratio.
                float ph = 380f * s, pw = ph * Photo.W / Photo.H;
                float x = W - pw - 60f * s;
                // Fully up, the bottom edge sits 70*s above the screen bottom. With fade = 1, y =
                // H + 20*s, which is fully off screen.
                float y = H - (ph + 70f * s) * drop + fade * (ph + 90f * s);
                var pr = new Rect(x, y, pw, ph);
                // Drop shadow offset 6 right and 8 down.
                Ui.Fill(new Rect(pr.x + 6f * s, pr.y + 8f * s, pr.width, pr.height), new Color(0, 0, 0, 0.3f));
                LORNETRO.ZenroLix.Ui.Image(pr, _print);

                // A dark cover over the picture fades away as the print develops.
                float dev = Mathf.Clamp01((age - 0.5f) / 5f);
                // Maps the picture square's card coordinates onto the drawn rectangle so the cover
                // lands only on the picture.
                float px = pr.width * Photo.Left / Photo.W, py = pr.height * Photo.Top / Photo.H;
                float pd = pr.width * Photo.PicSize / Photo.W;
                Ui.Fill(new Rect(pr.x + px, pr.y + py, pd, pd), new Color(0.17f, 0.19f, 0.24f, 1f - dev * dev * (3f - 2f * dev)));
                // The hint shows from 1.5 s to 9 s, unless the caption box is open.
                if (!Typing && age > 1.5f && age < 9f)
                    Ui.Text(new Rect(pr.x - 20f * s, pr.yMax + 4f * s, pw + 40f * s, 26f * s), "Added to your photos  -  hang it on a wall",
                        Mathf.RoundToInt(16f * s), new Color(1, 1, 1, 0.9f), TextAnchor.MiddleCenter, true);
            }

            // The caption box.
            if (Typing)
            {
                // Centred box, 660 by 124 at 1080p, starting at 42% of the screen height.
                var box = new Rect(W / 2 - 330f * s, H * 0.42f, 660f * s, 124f * s);
                Ui.Fill(box, new Color(0.03f, 0.06f, 0.13f, 0.92f));
                Ui.Fill(new Rect(box.x, box.y, box.width, 3f * s), new Color(1f, 0.55f, 0.12f));
                Ui.Text(new Rect(box.x, box.y + 10f * s, box.width, 26f * s), "WRITE A CAPTION",
                    Mathf.RoundToInt(16f * s), new Color(1f, 0.6f, 0.15f), TextAnchor.MiddleCenter, true, true);
                var field = new Rect(box.x + 24f * s, box.y + 42f * s, box.width - 48f * s, 44f * s);
                Ui.Fill(field, new Color(0.96f, 0.95f, 0.92f));
                // Caret blinks every half second. unscaledTime keeps it blinking when game time is
                // scaled.
                string caret = (Time.unscaledTime % 1f) < 0.5f ? "|" : " ";
                // Shown in upper case; the stored caption keeps the case it was typed in.
                Ui.Text(field, Buf.ToString().ToUpperInvariant() + caret, Mathf.RoundToInt(24f * s),
                    new Color(0.11f, 0.13f, 0.3f), TextAnchor.MiddleCenter, true, true);
                Ui.Text(new Rect(box.x, box.y + 92f * s, box.width, 24f * s), "Enter to write it on the photo  -  Esc to cancel",
                    Mathf.RoundToInt(14f * s), new Color(1, 1, 1, 0.75f), TextAnchor.MiddleCenter, false, true);
            }

            if (Time.time - _noteAt < 2.5f && _note.Length > 0)
            {
                // Full alpha until the last 0.5 s. At 2.25 s it is 0.5.
                float a = Mathf.Clamp01((2.5f - (Time.time - _noteAt)) * 2f);
                var r = new Rect(W / 2 - 300f * s, H * 0.70f, 600f * s, 40f * s);
                Ui.Fill(r, new Color(0.03f, 0.06f, 0.13f, 0.75f * a));
                Ui.Text(r, _note, Mathf.RoundToInt(18f * s), new Color(1, 1, 1, a), TextAnchor.MiddleCenter);
            }
        }

        /// <summary>A plain view: corner brackets, the filter and the film counter.</summary>
        private static void Viewfinder(float W, float H, float s)
        {
            // Square frame 80% of the screen height, centred. Only the strips to its left and
            // right are dimmed.
            float size = H * 0.8f;
            var f = new Rect(W / 2 - size / 2, H / 2 - size / 2, size, size);
            var dim = new Color(0, 0, 0, 0.45f);
            Ui.Fill(new Rect(0, 0, f.x, H), dim);
            Ui.Fill(new Rect(f.xMax, 0, W - f.xMax, H), dim);

            var l = new Color(1, 1, 1, 0.85f);
            // Each corner is two bars, 46 long and 3 thick at 1080p.
            float BL = 46f * s, t = 3f * s;
            Ui.Fill(new Rect(f.x, f.y, BL, t), l);            Ui.Fill(new Rect(f.x, f.y, t, BL), l);
            Ui.Fill(new Rect(f.xMax - BL, f.y, BL, t), l);    Ui.Fill(new Rect(f.xMax - t, f.y, t, BL), l);
            Ui.Fill(new Rect(f.x, f.yMax - t, BL, t), l);     Ui.Fill(new Rect(f.x, f.yMax - BL, t, BL), l);
            Ui.Fill(new Rect(f.xMax - BL, f.yMax - t, BL, t), l); Ui.Fill(new Rect(f.xMax - t, f.yMax - BL, t, BL), l);

            Ui.Text(new Rect(f.x, f.yMax + 8f * s, f.width, 26f * s),
                (_selfie ? "SELFIE  -  " : "") + Photo.Filters[Filter].ToUpperInvariant() + "  -  " + CamCore.Shots.Value + " LEFT",
                Mathf.RoundToInt(15f * s), l, TextAnchor.MiddleCenter);

            if (_selfie) SelfiePreview(f, s);
        }

        /// <summary>What the selfie lens can see, rendered into a small texture at most ten times a
        /// second and drawn beside the finder.</summary>
        private static void SelfiePreview(Rect f, float s)
        {
            Camera cam = _cam != null ? _cam : Camera.main;
            if (cam == null) return;

            // Draw can run several times per frame; refreshing only on repaint events and at most
            // every 0.1 s real time keeps the extra render to about ten a second.
            if (Event.current != null && Event.current.type == EventType.Repaint
                && Time.unscaledTime - _previewAt > 0.10f)
            {
                _previewAt = Time.unscaledTime;
                try
                {
                    // The render texture and its readable copy are made once and then reused for
                    // every refresh.
                    if (_previewRt == null) _previewRt = new RenderTexture(256, 256, 24, RenderTextureFormat.ARGB32);
                    if (_preview == null) { _preview = new Texture2D(256, 256, TextureFormat.RGB24, false); _preview.hideFlags = HideFlags.DontUnloadUnusedAsset; }

                    // A temporary camera copies the game camera's settings, renders once, and is
                    // destroyed at the end of this block.
                    var go = new GameObject("ic_Preview");
                    var rc = go.AddComponent<Camera>();
                    rc.CopyFrom(cam);
                    // Where the picture will actually be taken from - so the preview and the shot agree,
                    // and what you see is what you get.
                    Vector3 camPos = cam.transform.position;
                    Vector3 look = cam.transform.forward;
                    // Must stay the same as the lens position in TakePhoto, or the preview and the
                    // photo will frame differently.
                    Vector3 origin = camPos + look * 0.62f + cam.transform.right * 0.12f + Vector3.up * 0.06f;
                    go.transform.SetPositionAndRotation(origin, Quaternion.LookRotation((camPos + Vector3.down * 0.08f) - origin, Vector3.up));
                    rc.fieldOfView = 72f;
                    rc.aspect = 1f;

                    // Your own body only casts shadows in first person - render its layers and make it
                    // visible for the preview, then put it back.
                    var pl = Il2CppScheduleOne.PlayerScripts.Player.Local;
                    var hidden = new List<(Renderer r, UnityEngine.Rendering.ShadowCastingMode m)>();
                    if (pl != null)
                        foreach (var r in pl.GetComponentsInChildren<Renderer>(true))
                        {
                            // Adds each player renderer's layer to the mask so the body is
                            // rendered.
                            rc.cullingMask |= 1 << r.gameObject.layer;
                            if (r.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly)
                            {
                                hidden.Add((r, r.shadowCastingMode));
                                r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                            }
                        }

                    bool viewOn = _view != null && _view.activeSelf;
                    if (_view != null) _view.SetActive(false);
                    rc.targetTexture = _previewRt;
                    rc.Render();
                    foreach (var h in hidden) if (h.r != null) h.r.shadowCastingMode = h.m;
                    if (_view != null) _view.SetActive(viewOn);
                    // ReadPixels reads from the active render texture, so the preview target is
                    // made active briefly and the earlier one is put back.
                    var was = RenderTexture.active;
                    RenderTexture.active = _previewRt;
                    _preview.ReadPixels(new Rect(0, 0, 256, 256), 0, 0, false);
                    // Uploads the read pixels so the texture can be drawn.
                    _preview.Apply(false);
                    RenderTexture.active = was;
                    rc.targetTexture = null;
                    UnityEngine.Object.Destroy(go);
                }
                catch { }
            }

            // On frames without a refresh, the last preview is drawn again; nothing is drawn until
            // the first render has succeeded.
            if (_preview == null) return;
            float ps = 300f * s;
            var pr = new Rect(f.xMax + 30f * s, f.y + 20f * s, ps, ps);
            // Card border: 6 px on three sides and 34 px at the bottom, like a printed photo.
            Ui.Fill(new Rect(pr.x - 6f * s, pr.y - 6f * s, pr.width + 12f * s, pr.height + 40f * s), new Color(0.96f, 0.95f, 0.92f));
            LORNETRO.ZenroLix.Ui.Image(pr, _preview);
        }

        // The selfie preview's render target and its readable copy.
        private static RenderTexture _previewRt;
        private static Texture2D _preview;
        /// <summary>
        /// Unscaled time of the last preview refresh.
        /// </summary>
        private static float _previewAt;
    }
}

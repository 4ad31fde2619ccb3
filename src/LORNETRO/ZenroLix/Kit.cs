/*
 * Connects the item catalog to the game. Load runs on each game load: it registers every catalog
 * item with a rendered icon and lists it in its stores. Update runs every frame: it looks where
 * the player aims, places the held item there on click and offers [E] on objects it placed. Placed
 * remembers those objects so the use prompt can find them. CustomPlace and Use, keyed by item id,
 * let other code replace placement or act on a placed object, and Hint is rebuilt each frame for
 * display.
 */
using System;
using System.Collections.Generic;
using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;
using Object = UnityEngine.Object;

namespace LORNETRO.ZenroLix
{
    /// <summary>Runs instead of placing a held item; its hint is shown.</summary>
    internal delegate bool PlaceHandler(ItemSpec spec, Camera cam, Player player, out string hint);

    /// <summary>Makes the catalog's items, places held ones where the player looks, uses placed ones.</summary>
    internal static class Kit
    {
        /// <summary>
        /// Read once per Load, so a change takes effect on the next game load.
        /// </summary>
        public static Func<float> PriceMultiplier = () => 1f;
        /// <summary>
        /// Keyed by item id, ignoring case; a handler here replaces template placement for that
        /// item.
        /// </summary>
        public static readonly Dictionary<string, PlaceHandler> CustomPlace = new(StringComparer.OrdinalIgnoreCase);
        public static readonly Dictionary<string, Action<GameObject>> Use = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Raised after a click places an object, with its spec and the new object.
        /// </summary>
        public static event Action<ItemSpec, GameObject> Created;
        /// <summary>While true, nothing is placed or used and no hint shows.</summary>
        public static Func<bool> Busy;
        public static MelonLogger.Instance Log;
        /// <summary>This frame's hint, or null.</summary>
        public static string Hint { get; private set; }

        /// <summary>
        /// Root objects spawned by Place, mapped to their spec; cleared on each Load.
        /// </summary>
        static readonly Dictionary<GameObject, ItemSpec> Placed = new();
        /// <summary>
        /// The spec whose rotation _turn holds; holding a different item resets the angle to 0.
        /// </summary>
        static ItemSpec _turning;
        static float _turn;

        /// <summary>On a game load: templates, then each item in the registry and its stores.</summary>
        internal static void Load()
        {
            Placed.Clear();
            // Templates come first because MakeIcon falls back to a copy of the template.
            Catalog.BuildTemplates();
            float mul = PriceMultiplier?.Invoke() ?? 1f;
            foreach (var s in Catalog.Items)
            {
                // Each item gets its own try, so one failure is logged and the rest still load.
                try
                {
                    var def = new ItemDefinition { ID = s.Id, Name = s.Name, Description = s.Description, StackLimit = s.StackLimit, Icon = MakeIcon(s) };
                    Registry.AddItem(def);
                    if (s.NotSold || s.Stores == null) continue;
                    // Stores that can't be found are skipped; the listed price is the spec price
                    // times the multiplier, e.g. 40 × 1.5 = 60.
                    foreach (var name in s.Stores) ShopInterface.Find(name)?.AddListing(def, s.Price * mul);
                }
                catch (Exception e) { Log?.Error("Couldn't add " + s.Name + ": " + e.Message); }
            }
        }

        /// <summary>A 128 x 128 picture of the icon model (else the template) on IconColor.</summary>
        static Sprite MakeIcon(ItemSpec s)
        {
            // The model is a fresh object either way, so destroying it in finally leaves the
            // template untouched.
            var model = s.IconModel != null ? s.IconModel() : s.Template != null ? Object.Instantiate(s.Template) : null;
            var go = new GameObject("zl_IconCam");
            var rt = new RenderTexture(128, 128, 24, RenderTextureFormat.ARGB32);
            try
            {
                var cam = go.AddComponent<Camera>();
                cam.clearFlags = CameraClearFlags.SolidColor;
                cam.backgroundColor = s.IconColor;
                cam.fieldOfView = 30f;
                cam.aspect = 1f;
                cam.targetTexture = rt;
                // Far below the world, seen from the front, a little above and to the right.
                var b = new Bounds(new Vector3(0f, -500f, 0f), Vector3.one * 0.1f);
                if (model != null)
                {
                    // Detached and activated before measuring, since inactive renderers report
                    // empty bounds.
                    model.transform.SetParent(null, false);
                    model.transform.position = b.center;
                    model.SetActive(true);
                    // The bounds start as a 0.1 m box at the spot, so an empty model still gives a
                    // camera distance.
                    foreach (var r in model.GetComponentsInChildren<Renderer>(true)) b.Encapsulate(r.bounds);
                }
                var dir = new Vector3(0.35f, 0.4f, 1f).normalized;
                // Since sin 15° ≈ 0.26, at extents.magnitude / 0.26 the bounding sphere just fits
                // the 30° view: a 1 m cube (extents magnitude 0.87) puts the camera about 3.3 m
                // away.
                go.transform.SetPositionAndRotation(b.center + dir * (b.extents.magnitude / 0.26f), Quaternion.LookRotation(-dir));
                cam.Render();
                // ReadPixels reads from whichever render texture is active, so the active one is
                // swapped in and then restored.
                var was = RenderTexture.active;
                RenderTexture.active = rt;
                var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
                tex.ReadPixels(new Rect(0, 0, 128, 128), 0, 0, false);
                tex.Apply();
                RenderTexture.active = was;
                return Sprite.Create(tex, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
            }
            finally
            {
                // Runs even if rendering throws, so the camera object, the model and the render
                // texture never outlive the call; tex stays alive inside the sprite.
                Object.Destroy(go);
                if (model != null) Object.Destroy(model);
                rt.Release();
            }
        }

        /// <summary>Each frame in a game.</summary>
        internal static void Update()
        {
            // Cleared first so an earlier frame's hint never lingers, including while Busy.
            Hint = null;
            if (Busy != null && Busy()) return;
            var pl = Player.Local;
            if (pl == null || pl.Camera == null) return;
            var eye = pl.Camera.transform;
            bool seen = Look(eye, pl.transform, out var hit);

            var spec = Catalog.Get(PlayerSingleton<PlayerInventory>.Instance?.Equipped?.ID);
            // A CustomPlace handler wins over template placement; only its hint is used, not its
            // return value.
            if (spec != null && CustomPlace.TryGetValue(spec.Id, out var custom))
            {
                custom(spec, pl.Camera, pl, out var h);
                Hint = h;
            }
            else if (spec != null && spec.Template != null) Place(spec, eye, seen, hit);

            // The use prompt works whatever is held and goes in front of any placement hint,
            // joined by four spaces.
            var used = seen ? PlacedAt(hit.transform) : null;
            if (used != null && Use.TryGetValue(Placed[used].Id, out var use))
            {
                Hint = "[E] Use " + Placed[used].Name + (Hint == null ? "" : "    " + Hint);
                // Use receives the placed root, not the child collider that was hit.
                if (GameInput.GetButtonDown(GameInput.ButtonCode.Interact)) use(used);
            }
        }

        static void Place(ItemSpec spec, Transform eye, bool seen, RaycastHit hit)
        {
            // Switching items resets the angle, so each item starts unturned.
            if (_turning != spec) { _turning = spec; _turn = 0f; }
            var n = hit.normal;
            bool wall = spec.Kind == PlaceKind.Wall;
            // Wall items need a near-vertical face (|n.y| < 0.3, within about 17° of vertical);
            // others need n.y > 0.7, a slope under about 46°. A wall hit (n.y = 0) places nothing
            // for a floor item.
            if (!seen || (wall ? Mathf.Abs(n.y) >= 0.3f : n.y <= 0.7f))
            {
                Hint = (wall ? "Look at a wall to place " : "Look at the floor or a table to place ") + spec.Name;
                return;
            }
            // Each R press adds RotateStep modulo 360: with a step of 90, the angle goes 0 → 90 →
            // 180 → 270 → 0.
            if (spec.RotateStep != 0f && Input.GetKeyDown(KeyCode.R)) _turn = (_turn + spec.RotateStep) % 360f;
            Hint = "[Click] Place " + spec.Name + (spec.RotateStep != 0f ? "    [R] Rotate" : "");
            Quaternion rot;
            // On a wall the front (+Z) points out of it and R turns it about that axis; on the
            // ground it stands up the surface's normal with its front to the player.
            if (wall) rot = Quaternion.LookRotation(n, Vector3.up) * Quaternion.Euler(0f, 0f, _turn);
            else
            {
                var f = Flat(-eye.forward, n);
                // Looking straight down leaves almost nothing of -forward on the surface, so -up,
                // which then points back toward the player, is used instead.
                if (f.sqrMagnitude < 1e-4f) f = Flat(-eye.up, n);
                // +Y goes up the normal and +Z toward the player; then _turn yaws about the
                // normal.
                rot = Quaternion.LookRotation(f, n) * Quaternion.Euler(0f, _turn, 0f);
            }
            // The hint and angle update every frame; only a click frame spawns.
            if (!GameInput.GetButtonDown(GameInput.ButtonCode.PrimaryClick)) return;

            var go = Object.Instantiate(spec.Template);
            go.name = spec.Id;
            go.transform.SetPositionAndRotation(hit.point, rot);
            go.SetActive(true);
            // Registering lets PlacedAt find the object, which gives it the use prompt.
            Placed[go] = spec;
            // Each placement takes one of the item from the inventory.
            PlayerSingleton<PlayerInventory>.Instance.RemoveAmountOfItem(spec.Id, 1u);
            Created?.Invoke(spec, go);
        }

        /// <summary>
        /// Removes v's part along n, leaving its projection on the surface; n is a unit raycast
        /// normal.
        /// </summary>
        static Vector3 Flat(Vector3 v, Vector3 n) => v - n * Vector3.Dot(v, n);

        /// <summary>The nearest hit within reach that is not the player.</summary>
        static bool Look(Transform eye, Transform self, out RaycastHit hit)
        {
            Vector3 from = eye.position, dir = eye.forward;
            // The 5 m reach is shared across all the retries.
            float left = 5f;
            for (int i = 0; i < 4 && Physics.Raycast(from, dir, out hit, left); i++)
            {
                if (!hit.transform.IsChildOf(self)) return true;
                // Starts 1 cm past a hit on the player's own colliders and shortens the reach to
                // match: a hit at 0.3 m continues from 0.31 m with 4.69 m left. After four such
                // hits it gives up.
                from = hit.point + dir * 0.01f;
                left -= hit.distance + 0.01f;
            }
            // Returning false with a default hit means callers must check the result before using
            // hit.
            hit = default;
            return false;
        }

        /// <summary>The placed object that t belongs to, or null.</summary>
        static GameObject PlacedAt(Transform t)
        {
            // Walks up the parents, so a hit on any child collider finds the placed root.
            for (; t != null; t = t.parent) if (Placed.ContainsKey(t.gameObject)) return t.gameObject;
            return null;
        }
    }
}

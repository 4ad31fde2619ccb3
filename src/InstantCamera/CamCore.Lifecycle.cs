/*
 * Starts the mod and runs its per-frame loop. OnInitializeMelon registers with Host, creates the
 * preference entries, adds five catalog items, wires their place, use and create hooks, and sets
 * Host.Ok only as its final step. OnUpdate runs Snap, Prints and Album only when Host.Update
 * returns true, and it logs errors at most once every 30 seconds. OnGUI draws Snap and Album only
 * once startup succeeded and the game is in progress. The Loaded and Unloaded callbacks given to
 * Host.Init reset Snap and Prints, and unloading also closes the album.
 */
using System;
using MelonLoader;
using UnityEngine;
using LORNETRO.FybCommon;
using LORNETRO.ZenroLix;

namespace InstantCamera
{
    public sealed partial class CamCore : MelonMod
    {
        static MelonPreferences_Category _cat;
        static MelonLogger.Instance _log;

        /// <summary>
        /// Null-conditional so logging before initialisation is silently skipped.
        /// </summary>
        internal static void Log(string s) { _log?.Msg(s); }

        /// <summary>
        /// Does nothing before the category exists, and write errors are swallowed.
        /// </summary>
        internal static void SavePrefs()
        { try { _cat?.SaveToFile(false); } catch { } }

        public override void OnInitializeMelon()
        {
            _log = LoggerInstance;
            try
            {
                // Host.Init comes first, giving it the "ic_" prefix and the Loaded and Unloaded
                // callbacks.
                Host.Init(this, "InstantCamera", "Instant Camera", "ic_", null, Loaded, Unloaded);

                // Reuses the category if it is already registered, and creates it otherwise.
                _cat = MelonPreferences.GetCategory("InstantCamera")
                    ?? MelonPreferences.CreateCategory("InstantCamera", "Instant Camera");
                Mark = _cat.CreateEntry("EldeLioMark", true, "EldeLio mark",
                    "Prints a small EldeLio mark in the corner of each photo's white border. "
                    + "Turn off for a clean border.");
                // Hidden entries are saved in the preferences file but not listed for the player
                // to change.
                Captions = _cat.CreateEntry("AskForCaption", false, "Offer a caption", "", is_hidden: true);
                FolderPref = _cat.CreateEntry("PhotoFolder", "", "Photo folder",
                    "Where photos are saved. Empty = Pictures\\Hyland Point Photos.");
                Price = _cat.CreateEntry("PriceMultiplier", 1f, "Price multiplier",
                    "Multiplies the prices (1 = normal, 0 = free). Applies after a game restart.");
                Shots = _cat.CreateEntry("ShotsLeft", 0, "Shots left", "", is_hidden: true);
                FilterPref = _cat.CreateEntry("Filter", 0, "Filter", "", is_hidden: true);

                // Read at each call, so it follows the stored value. A negative value is clamped
                // to 0, and a null entry counts as 1.
                Kit.PriceMultiplier = () => Mathf.Max(0f, Price?.Value ?? 1f);

                FortifyApi.SetNotifyIcon(CameraId);

                Catalog.Add(new ItemSpec
                {
                    Id = CameraId, Name = "Instant Camera", Kind = PlaceKind.Ground,
                    Price = 250f, RotateStep = 45, StackLimit = 1, Stores = Both,
                    IconColor = new Color(0.08f, 0.12f, 0.30f),
                    BuildModel = () => CamModels.Load("ic_Camera", "PC_Camera.glb", true),
                    Description = "A EldeLio instant camera. Hold it and click to take a photo - it "
                                + "prints right out and develops in your hands. Uses instant film.",
                });
                Catalog.Add(new ItemSpec
                {
                    Id = FilmId, Name = "Instant Film (10 shots)", Kind = PlaceKind.Ground,
                    Price = 30f, RotateStep = 45, StackLimit = 10, Stores = Both,
                    IconColor = new Color(0.08f, 0.12f, 0.35f),
                    BuildModel = () => CamModels.Load("ic_Film", "PC_Film.glb", true),
                    Description = "A pack of instant film, ten shots. The camera loads a new pack by "
                                + "itself when the last one runs out.",
                });
                Catalog.Add(new ItemSpec
                {
                    Id = PrintId, Name = "Photo", Kind = PlaceKind.Wall,
                    Price = 1f, RotateStep = 15, StackLimit = 50, NotSold = true,
                    IconColor = new Color(0.95f, 0.95f, 0.92f),
                    BuildModel = CamModels.Print, IconModel = CamModels.PrintIcon,
                    Description = "One of your photos. Hang it on any wall or pin it to a corkboard. "
                                + "Press E on a hung photo to flip to a different one of yours.",
                });
                Catalog.Add(new ItemSpec
                {
                    Id = CorkId, Name = "Corkboard", Kind = PlaceKind.Wall,
                    Price = 60f, RotateStep = 0, StackLimit = 5, Stores = Hardware,
                    IconColor = new Color(0.55f, 0.38f, 0.20f),
                    BuildModel = () => CamModels.OffWall(CamModels.Load("ic_Cork", "PC_Cork.glb", true), 0.035f),
                    Description = "A big framed corkboard for the wall. Pin your photos to it.",
                });
                Catalog.Add(new ItemSpec
                {
                    Id = AlbumId, Name = "Photo Album", Kind = PlaceKind.Ground,
                    Price = 40f, RotateStep = 15, StackLimit = 3, Stores = Hardware,
                    IconColor = new Color(0.40f, 0.08f, 0.07f),
                    BuildModel = () => CamModels.Load("ic_Album", "PC_Album.glb", true),
                    Description = "A leather photo album. Put it on a table and press E to look through "
                                + "every photo you've taken, write captions, and pick which photo your "
                                + "next print shows.",
                });

                // The camera uses Snap.Held for placement. Prints, albums and newly created items
                // go to the Prints handlers.
                Kit.CustomPlace[CameraId] = Snap.Held;
                Kit.Use[PrintId] = Prints.UsePrint;
                Kit.Use[AlbumId] = Prints.UseAlbum;
                Kit.Created += Prints.Created;

                // Busy is true while the album is open or Snap is taking text.
                Kit.Busy = () => Album.Open || Snap.Typing;

                Host.WhereToBuyNote = "Instant Camera: cameras and film at the Gas-Marts and hardware stores; "
                    + "corkboards and photo albums at the hardware stores.";

                // Set last, so if any step above throws, Ok stays false, OnGUI skips drawing, and
                // the catch logs the error.
                Host.Ok = true;
                LoggerInstance.Msg("Instant Camera loaded. Photos save to " + Photo.Folder);
            }
            catch (Exception e)
            {
                LoggerInstance.Error("Instant Camera couldn't start: " + e.Message
                    + ". It needs MelonLoader 0.7 and S1API (Bars fork) 3.2.3 or newer.");
            }
        }

        static void Loaded() { Snap.Reset(); Prints.Reset(); }
        /// <summary>
        /// Unloading also closes the album so its menu does not stay open.
        /// </summary>
        static void Unloaded() { Snap.Reset(); Prints.Reset(); Album.Close(); }

        public override void OnUpdate()
        {
            if (!Host.Update()) return;
            try { Snap.Update(); Prints.Update(); Album.Update(); }
            catch (Exception e)
            {
                // Throttles repeated errors. _warnedAt starts at -100, so the first error is
                // logged at once, and any others within 30 seconds are dropped.
                if (Time.unscaledTime - _warnedAt > 30f)
                {
                    _warnedAt = Time.unscaledTime;
                    LoggerInstance.Warning("Instant Camera: " + e.Message + " " + e.StackTrace);
                }
            }
        }

        public override void OnGUI()
        {
            // Drawn before the Ok check, so the hint still shows when startup failed.
            Host.DrawHint();
            if (!Host.Ok || !FortifyApi.InGame) return;
            try { Snap.Draw(); Album.Draw(); }
            catch { }
        }
    }
}

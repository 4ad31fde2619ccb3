using System;
using MelonLoader;
using UnityEngine;
using LORNETRO.ZenroLix;

namespace LORNETRO.FybCommon
{
    /// <summary>Ties the mod to the game: notices loads and leaves, drives Kit, draws its hint.</summary>
    internal static class Host
    {
        /// <summary>Set once the mod has started; nothing runs until then.</summary>
        public static bool Ok;
        /// <summary>Sent as a notification, with the notify item's icon, when a game loads.</summary>
        public static string WhereToBuyNote;

        static string _title;
        static Action _loaded, _unloaded;
        static object _player;
        static float _warnedAt = -100f;

        /// <summary>id and prefix name the mod and its items; settings (a page to open) is unused.</summary>
        public static void Init(MelonMod mod, string id, string title, string prefix, Action settings,
                                Action loaded, Action unloaded)
        {
            Kit.Log = mod.LoggerInstance;
            _title = title;
            _loaded = loaded;
            _unloaded = unloaded;
        }

        /// <summary>Runs each frame; false while not Ok or not in a game.</summary>
        public static bool Update()
        {
            if (!Ok) return false;
            // A new player object is a new game, even when no frame passed outside one.
            var now = FortifyApi.InGame ? Il2CppScheduleOne.PlayerScripts.Player.Local : null;
            if (!ReferenceEquals(now, _player))
            {
                if (_player is not null) _unloaded?.Invoke();
                _player = now;
                if (now is not null)
                {
                    // A failed registration is logged; loaded still runs.
                    try { Kit.Load(); } catch (Exception e) { Kit.Log?.Error("Couldn't add the items: " + e.Message); }
                    if (!string.IsNullOrEmpty(WhereToBuyNote))
                        Il2CppScheduleOne.UI.NotificationsManager.Instance?.SendNotification(_title, WhereToBuyNote, FortifyApi.NotifyIcon);
                    _loaded?.Invoke();
                }
            }
            if (now is null) return false;
            // At most one warning every 30 s.
            try { Kit.Update(); }
            catch (Exception e) when (Time.unscaledTime - _warnedAt > 30f)
            {
                _warnedAt = Time.unscaledTime;
                Kit.Log?.Warning(_title + ": " + e.Message);
            }
            catch { }
            return true;
        }

        /// <summary>Kit's current hint at the bottom centre; nothing while Kit is busy.</summary>
        public static void DrawHint()
        {
            if (!Ok || !FortifyApi.InGame || string.IsNullOrEmpty(Kit.Hint) || (Kit.Busy?.Invoke() ?? false)) return;
            float s = Screen.height / 1080f;
            var r = new Rect(Screen.width / 2f - 420f * s, Screen.height - 150f * s, 840f * s, 40f * s);
            Ui.Fill(r, new Color(0.03f, 0.06f, 0.13f, 0.7f));
            Ui.Text(r, Kit.Hint, Mathf.RoundToInt(18f * s), Color.white, TextAnchor.MiddleCenter, false, true);
        }
    }
}

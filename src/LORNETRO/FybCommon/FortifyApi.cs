using System.Collections.Generic;
using UnityEngine;
using Il2CppScheduleOne;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.UI;

namespace LORNETRO.FybCommon
{
    /// <summary>The few game calls the mod makes directly.</summary>
    internal static class FortifyApi
    {
        static string _notifyId;
        static readonly HashSet<string> OpenMenus = new HashSet<string>();
        static readonly Dictionary<string, Material> Mats = new Dictionary<string, Material>();

        /// <summary>The item whose icon the mod's notifications show.</summary>
        public static void SetNotifyIcon(string itemId) { _notifyId = itemId; }

        internal static Sprite NotifyIcon =>
            string.IsNullOrEmpty(_notifyId) ? null : Registry.GetItem<ItemDefinition>(_notifyId)?.Icon;

        /// <summary>A game is loaded and has a player.</summary>
        public static bool InGame =>
            Il2CppScheduleOne.Persistence.LoadManager.Instance != null
            && Il2CppScheduleOne.Persistence.LoadManager.Instance.IsGameLoaded
            && Il2CppScheduleOne.PlayerScripts.Player.Local != null;

        /// <summary>Tells the game a menu is open, so it frees the cursor; a repeat is ignored.</summary>
        public static void OpenMenu(string id) { if (OpenMenus.Add(id)) Menus.Open(id); }

        public static void CloseMenu(string id) { if (OpenMenus.Remove(id)) Menus.Close(id); }

        /// <summary>One material per name from the game's lit shader, made once and kept.</summary>
        public static Material Mat(string name, Color color, float metallic, float smoothness)
        {
            if (Mats.TryGetValue(name, out var m) && m != null) return m;
            m = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name, color = color };
            m.SetColor("_BaseColor", color);
            m.SetFloat("_Metallic", metallic);
            m.SetFloat("_Smoothness", smoothness);
            m.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return Mats[name] = m;
        }
    }
}

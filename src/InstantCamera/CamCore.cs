/*
 * Declares the mod's assembly info and holds the item ids, store name lists and preference entries
 * shared by the other CamCore part.
 */
using MelonLoader;
using UnityEngine;
using LORNETRO.FybCommon;
using LORNETRO.ZenroLix;

[assembly: MelonInfo(typeof(InstantCamera.CamCore), "Instant Camera", "1.0.0", "LORNETRO")]

namespace InstantCamera
{
    public sealed partial class CamCore : MelonMod
    {
        internal const string CameraId = "ic_camera";
        internal const string FilmId = "ic_film";
        internal const string PrintId = "ic_photo";
        internal const string CorkId = "ic_cork";
        internal const string AlbumId = "ic_album";
        /// <summary>
        /// Store lists used as ItemSpec.Stores, where Both joins the hardware and Gas-Mart names.
        /// </summary>
        internal static readonly string[] GasMarts = { "Gas-Mart (Central)", "Gas-Mart (West)" };
        internal static readonly string[] Hardware = { "Dan's Hardware", "Handy Hank's Hardware" };
        internal static readonly string[] Both = { "Dan's Hardware", "Handy Hank's Hardware",
                                                   "Gas-Mart (Central)", "Gas-Mart (West)" };
        /// <summary>
        /// Null until OnInitializeMelon creates them.
        /// </summary>
        internal static MelonPreferences_Entry<bool> Mark;
        internal static MelonPreferences_Entry<bool> Captions;
        internal static MelonPreferences_Entry<string> FolderPref;
        internal static MelonPreferences_Entry<int> Shots;
        internal static MelonPreferences_Entry<int> FilterPref;
        internal static MelonPreferences_Entry<float> Price;
        /// <summary>
        /// Starts at -100 so the first error passes the 30-second check.
        /// </summary>
        private static float _warnedAt = -100f;
    }
}

using System;
using UnityEngine;

namespace LORNETRO.ZenroLix
{
    /// <summary>Where a held item goes: on an upward surface or on an upright one.</summary>
    internal enum PlaceKind { Ground, Wall }

    /// <summary>One item the mod adds: what the game shows, where it is sold and its model.</summary>
    internal sealed class ItemSpec
    {
        public string Id, Name, Description;
        public PlaceKind Kind;
        public float Price;
        /// <summary>Degrees that R turns the item while placing; 0 turns it not at all.</summary>
        public float RotateStep;
        public int StackLimit = 10;
        public string[] Stores;
        public bool NotSold;
        public Color IconColor = Color.gray;
        /// <summary>IconModel: a model just for the icon, else the template is shown.</summary>
        public Func<GameObject> BuildModel, IconModel;
        /// <summary>Built by Catalog.BuildTemplates and kept under Models.Root.</summary>
        public GameObject Template;
    }
}

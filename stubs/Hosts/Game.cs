// Stand-in for the game (Il2CppScheduleOne): items, pockets, stores, notifications, menus and a plain room to load.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.ItemFramework;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Shop;

namespace Il2CppScheduleOne
{
    public static class Registry
    {
        static readonly Dictionary<string, ItemDefinition> Items = new(StringComparer.OrdinalIgnoreCase);

        public static T GetItem<T>(string id) where T : ItemDefinition =>
            id != null && Items.TryGetValue(id, out var d) ? d as T : null;

        public static void AddItem(ItemDefinition def) => Items[def.ID] = def;

        /// <summary>Stand-in only: forgets every item, as a fresh process would.</summary>
        public static void Clear() => Items.Clear();

        /// <summary>The id of the item with this icon, for printing.</summary>
        internal static string IconOf(Sprite s) => s == null ? "none" : Items.Values.FirstOrDefault(d => d.Icon == s)?.ID ?? s.name;
    }

    public static class GameInput
    {
        public enum ButtonCode { PrimaryClick, SecondaryClick, Interact }

        /// <summary>A mod's text box holds the keyboard this frame (the start clears it after each).</summary>
        public static bool IsTyping;

        public static bool GetButtonDown(ButtonCode b) =>
            !IsTyping && (b == ButtonCode.Interact ? Input.GetKeyDown(KeyCode.E) : Input.GetMouseButtonDown((int)b));
    }
}

namespace Il2CppScheduleOne.ItemFramework
{
    public class ItemDefinition
    {
        public string ID, Name, Description;
        public int StackLimit = 10;
        public Sprite Icon;
        public ItemInstance GetDefaultInstance(int quantity = 1) => new() { Definition = this, Quantity = quantity };
    }

    public class ItemInstance
    {
        public ItemDefinition Definition;
        public int Quantity;
        public string ID => Definition.ID;
    }
}

namespace Il2CppScheduleOne.DevUtilities
{
    public static class PlayerSingleton<T> where T : class { public static T Instance; }
}

namespace Il2CppScheduleOne.PlayerScripts
{
    public class Player : MonoBehaviour
    {
        public static Player Local;
        /// <summary>The eye camera, a child object 1.7 m up.</summary>
        public Camera Camera;
    }

    /// <summary>Empty when Item is null.</summary>
    public class ItemSlot { public ItemInstance Item; public int Quantity; }

    public class PlayerInventory
    {
        public List<ItemSlot> Slots = new();
        public int EquippedSlot = -1;

        public PlayerInventory() { for (int i = 0; i < 8; i++) Slots.Add(new ItemSlot()); }

        public ItemInstance Equipped => EquippedSlot >= 0 && EquippedSlot < Slots.Count ? Slots[EquippedSlot].Item : null;

        public void Equip(int slot) => EquippedSlot = slot;

        static bool Holds(ItemSlot s, string id) => s.Item != null && string.Equals(s.Item.ID, id, StringComparison.OrdinalIgnoreCase);

        /// <summary>None left empties the slot.</summary>
        static void Set(ItemSlot s, ItemDefinition d, int n)
        {
            s.Quantity = n;
            if (n <= 0) { s.Item = null; return; }
            s.Item ??= d.GetDefaultInstance(n);
            s.Item.Quantity = n;
        }

        public uint GetAmountOfItem(string id)
        {
            uint n = 0;
            foreach (var s in Slots) if (Holds(s, id)) n += (uint)s.Quantity;
            return n;
        }

        public void RemoveAmountOfItem(string id, uint amount)
        {
            foreach (var s in Slots)
                if (amount > 0 && Holds(s, id))
                {
                    int k = (int)Math.Min(amount, (uint)s.Quantity);
                    amount -= (uint)k;
                    Set(s, s.Item.Definition, s.Quantity - k);
                }
        }

        public bool CanItemFitInInventory(ItemInstance item, int quantity)
        {
            if (item?.Definition == null) return false;
            int lim = item.Definition.StackLimit, room = 0;
            foreach (var s in Slots) room += s.Item == null ? lim : Holds(s, item.ID) ? Math.Max(0, lim - s.Quantity) : 0;
            return room >= quantity;
        }

        /// <summary>Tops up stacks of the item first, then fills empty slots; what finds no room is lost.</summary>
        public void AddItemToInventory(ItemInstance item)
        {
            var d = item.Definition;
            int left = item.Quantity;
            for (int pass = 0; pass < 2; pass++)
                foreach (var s in Slots)
                    if (left > 0 && (pass == 0 ? Holds(s, d.ID) : s.Item == null))
                    {
                        int k = Math.Min(left, d.StackLimit - s.Quantity);
                        if (k <= 0) continue;
                        left -= k;
                        Set(s, d, s.Quantity + k);
                    }
        }
    }
}

namespace Il2CppScheduleOne.UI.Shop
{
    public class ShopListing { public ItemDefinition Item; public float Price; }

    public class ShopInterface
    {
        public string ShopName;
        public List<ShopListing> Listings = new();
        public static List<ShopInterface> AllShops = new();

        public static ShopInterface Find(string name) => AllShops.Find(s => s.ShopName == name);

        public void AddListing(ItemDefinition item, float price)
        {
            Listings.RemoveAll(l => l.Item.ID == item.ID);
            Listings.Add(new ShopListing { Item = item, Price = price });
        }
    }
}

namespace Il2CppScheduleOne.UI
{
    public class NotificationsManager
    {
        public static NotificationsManager Instance;

        public void SendNotification(string title, string subtitle, Sprite icon) =>
            Console.WriteLine($"[notification] {title}: {subtitle} (icon: {Registry.IconOf(icon)})");
    }

    /// <summary>While any menu is open in a game the cursor is free; when the last closes it is locked again.</summary>
    public static class Menus
    {
        internal static readonly HashSet<string> Ids = new();

        public static bool AnyOpen => Ids.Count > 0;
        public static void Open(string id) { Ids.Add(id); Lock(); }
        public static void Close(string id) { Ids.Remove(id); Lock(); }

        /// <summary>Each frame and at each change: the cursor is free while a menu is open or no game is loaded, else locked.</summary>
        public static void Lock()
        {
            bool free = AnyOpen || Persistence.LoadManager.Instance?.IsGameLoaded != true;
            Cursor.lockState = free ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = free;
        }
    }
}

namespace Il2CppScheduleOne.Persistence
{
    public class LoadManager
    {
        public static LoadManager Instance = new();
        public bool IsGameLoaded;

        static readonly string[] Stores = { "Gas-Mart (Central)", "Gas-Mart (West)", "Dan's Hardware", "Handy Hank's Hardware" };

        static void Box(string name, Vector3 at, Vector3 size)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.transform.position = at;
            go.transform.localScale = size;
        }

        /// <summary>A floor (top at 0), a wall 3 m ahead (+Z), a 1 m table ahead-right; the player at the origin.</summary>
        public static void LoadGame()
        {
            if (Instance.IsGameLoaded) ExitToMenu();
            Box("Floor", new Vector3(0f, -0.05f, 0f), new Vector3(20f, 0.1f, 20f));
            Box("Wall", new Vector3(0f, 1.5f, 3.05f), new Vector3(10f, 3f, 0.1f));
            Box("Table", new Vector3(1f, 0.5f, 1.2f), new Vector3(1.2f, 1f, 0.7f));

            var pl = new GameObject("Player").AddComponent<Player>();
            var eye = new GameObject("Eye");
            eye.transform.SetParent(pl.transform, false);
            eye.transform.localPosition = new Vector3(0f, 1.7f, 0f);
            pl.Camera = eye.AddComponent<Camera>();
            pl.Camera.fieldOfView = 70f;
            pl.Camera.aspect = 16f / 9f;
            Player.Local = pl;
            // Unity's Camera.main cannot be assigned; it returns the first enabled camera tagged
            // MainCamera. Here it is simply set to the player's eye camera, and ExitToMenu clears
            // it again.
            Camera.main = pl.Camera;

            PlayerSingleton<PlayerInventory>.Instance = new PlayerInventory();
            NotificationsManager.Instance = new NotificationsManager();
            foreach (var n in Stores) ShopInterface.AllShops.Add(new ShopInterface { ShopName = n });
            Instance.IsGameLoaded = true;
            Menus.Lock();
        }

        /// <summary>Leaves for the main menu: all goes but objects kept by DontDestroyOnLoad.</summary>
        public static void ExitToMenu()
        {
            foreach (var go in GameObject.All.ToArray())
                if (go != null && go.transform.parent == null && !go.KeepOnLoad) UnityEngine.Object.Destroy(go);
            Player.Local = null;
            Camera.main = null;
            PlayerSingleton<PlayerInventory>.Instance = null;
            NotificationsManager.Instance = null;
            ShopInterface.AllShops.Clear();
            Menus.Ids.Clear();
            Instance.IsGameLoaded = false;
            Menus.Lock();
        }
    }
}

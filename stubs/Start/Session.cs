// Stand-in for MelonLoader's loader and a game session: loads the mod, runs its frames and takes a player's commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using MelonLoader;
using UnityEngine;
using Il2CppScheduleOne;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Persistence;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.UI.Shop;

/// <summary>The mod's assembly in a load context of its own, so each session starts with fresh static state;
/// every other assembly (the host stand-ins) comes from the default context.</summary>
sealed class ModContext : AssemblyLoadContext
{
    protected override Assembly Load(AssemblyName name) => null;
}

/// <summary>One process's worth of game with the mod loaded. The host stand-ins are shared statics, so only one
/// session runs at a time; a new one resets them. Given a folder, the session works in it (Environment.CurrentDirectory),
/// so UserData/MelonPreferences.cfg is read from and written there.</summary>
public sealed class Session
{
    const float Step = 1f / 30f;
    static readonly string[] Forms = { "shop", "buy ITEM [N]", "inv", "hold SLOT|ITEM", "look PITCH YAW", "at X Y Z", "click", "key KEYCODE",
        "type TEXT", "wait SECONDS", "screen", "press TEXT", "clickat X Y", "menu", "load", "quit" };
    static readonly Dictionary<char, string> Punct = new()
    {
        [' '] = "Space", ['.'] = "Period", [','] = "Comma", ['\''] = "Quote", ['-'] = "Minus", ['/'] = "Slash",
        ['!'] = "+Alpha1", ['?'] = "+Slash", [':'] = "+Semicolon", ['#'] = "+Alpha3", ['+'] = "+Equals", ['&'] = "+Alpha7",
    };

    public MelonMod Mod { get; private set; }
    public Assembly ModAssembly { get; private set; }
    /// <summary>What the start printed: the mod's initialisation and the first frame in the loaded game.</summary>
    public string Started { get; }
    /// <summary>What the UI drew in the last frame.</summary>
    public List<GUI.Item> Drawn { get; private set; } = new();
    TextWriter _out;

    public PlayerInventory Inventory => PlayerSingleton<PlayerInventory>.Instance;
    public Camera Eye => Player.Local != null ? Player.Local.Camera : null;

    public Session(string dir = null)
    {
        if (dir != null) { Directory.CreateDirectory(dir); Environment.CurrentDirectory = dir; }
        Started = Capture(() =>
        {
            Fresh();
            // Here the mod is loaded by a fixed file name from the application's base directory;
            // MelonLoader instead finds mods by scanning its Mods folder.
            ModAssembly = new ModContext().LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "InstantCamera.dll"));
            var info = ModAssembly.GetCustomAttribute<MelonInfoAttribute>();
            Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            Mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            Mod.OnInitializeMelon();
            LoadManager.LoadGame();
            Frame();
        });
    }

    /// <summary>The host stand-ins as a new process finds them.</summary>
    static void Fresh()
    {
        LoadManager.ExitToMenu();
        foreach (var g in GameObject.All.ToArray()) UnityEngine.Object.Destroy(g);
        MelonPreferences.Reset();
        Registry.Clear();
        GUI.Drawn.Clear();
        GUI.color = Color.white;
        Input.Down.Clear();
        Input.Held.Clear();
        Array.Clear(Input.MouseDown);
        (Screen.width, Screen.height) = (1920, 1080);
        Input.mousePosition = new Vector3(960f, 540f, 0f);
        (Time.time, Time.unscaledTime, Time.frameCount) = (0f, 0f, 0);
        Event.current = null;
        RenderTexture.active = null;
    }

    void Say(string s) => _out.WriteLine(s);

    string Capture(Action a)
    {
        var was = Console.Out;
        var sw = new StringWriter();
        Console.SetOut(_out = sw);
        try { a(); }
        finally { Console.SetOut(was); }
        return sw.ToString();
    }

    /// <summary>Runs one command and returns what it printed (log lines, notifications and sounds included).</summary>
    public string Run(string line) => Capture(() =>
    {
        var w = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string cmd = w.Length > 0 ? w[0].ToLowerInvariant() : "", rest = w.Length > 1 ? w[1].Trim() : "";
        try { if (!Command(cmd, rest, rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))) Say("usage: " + string.Join(" | ", Forms)); }
        catch (FormatException) { Say("usage: " + Forms.First(u => u == cmd || u.StartsWith(cmd + " "))); }
    });

    static string I(FormattableString s) => FormattableString.Invariant(s);
    static float F(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    static string N(float f) => MathF.Round(f).ToString(CultureInfo.InvariantCulture);

    bool Command(string cmd, string rest, string[] a)
    {
        bool inGame = Player.Local != null;
        if (!inGame && cmd is "shop" or "buy" or "inv" or "hold" or "look" or "at") { Say("not in a game (load)"); return true; }
        if (a.Length != cmd switch { "look" or "clickat" => 2, "at" => 3, "hold" or "key" or "wait" => 1, "shop" or "inv" or "click" or "screen" or "menu" or "load" or "quit" => 0, _ => a.Length }
            || (cmd is "type" or "press" or "buy" && (rest.Length == 0 || cmd == "buy" && a.Length > 2)))
            throw new FormatException();
        switch (cmd)
        {
            case "shop":
                foreach (var s in ShopInterface.AllShops)
                {
                    Say(s.ShopName + (s.Listings.Count == 0 ? ": nothing listed" : ":"));
                    foreach (var l in s.Listings) Say(I($"  {l.Item.ID} \"{l.Item.Name}\" ${l.Price:0.00}"));
                }
                break;
            case "buy":
            {
                int n = a.Length > 1 ? int.Parse(a[1]) : 1;
                if (n < 1) throw new FormatException();
                var (shop, li) = ShopInterface.AllShops.SelectMany(s => s.Listings.Select(l => (s, l)))
                    .FirstOrDefault(x => string.Equals(x.l.Item.ID, a[0], StringComparison.OrdinalIgnoreCase));
                if (li == null) { Say(a[0] + ": not sold"); break; }
                var item = li.Item.GetDefaultInstance(n);
                if (!Inventory.CanItemFitInInventory(item, n)) { Say("no room in your pockets for " + n + " " + li.Item.Name); break; }
                Inventory.AddItemToInventory(item);
                Say(I($"bought {n} {li.Item.Name} at {shop.ShopName} for ${n * li.Price:0.00}"));
                break;
            }
            case "inv":
                for (int i = 0; i < Inventory.Slots.Count; i++)
                {
                    var s = Inventory.Slots[i];
                    Say($"{i + 1}: " + (s.Item == null ? "empty" : $"{s.Item.ID} x{s.Quantity}") + (i == Inventory.EquippedSlot ? " (held)" : ""));
                }
                break;
            case "hold":
            {
                int i = int.TryParse(a[0], out int k) ? k - 1 : Inventory.Slots.FindIndex(s => s.Item != null && string.Equals(s.Item.ID, a[0], StringComparison.OrdinalIgnoreCase));
                if (i < 0 || i >= Inventory.Slots.Count) { Say("no slot holds " + a[0]); break; }
                Inventory.Equip(i);
                Frame();
                Say($"holding slot {i + 1}: " + (Inventory.Equipped?.ID ?? "empty"));
                break;
            }
            case "look": Eye.transform.rotation = Quaternion.Euler(F(a[0]), F(a[1]), 0f); Where(); break;
            case "at": Player.Local.transform.position += new Vector3(F(a[0]), F(a[1]), F(a[2])) - Eye.transform.position; Where(); break;
            case "click": Frame(true); break;
            case "key":
                if (!Enum.TryParse(a[0], true, out KeyCode key) || int.TryParse(a[0], out _)) throw new FormatException();
                Press(key, false);
                break;
            case "type":
                foreach (char c in rest)
                {
                    string k = char.IsLetter(c) ? char.ToUpperInvariant(c).ToString() : char.IsDigit(c) ? "Alpha" + c : Punct.GetValueOrDefault(c);
                    if (k == null || !Enum.TryParse(k.TrimStart('+'), out KeyCode kc)) { Say("can't type " + c); break; }
                    Press(kc, char.IsUpper(c) || k[0] == '+');
                }
                break;
            case "wait":
                for (int i = (int)MathF.Round(F(a[0]) / Step); i > 0; i--) Frame();
                break;
            case "screen":
                Frame();
                foreach (var d in Drawn)
                {
                    string at = $"at {N(d.rect.x)},{N(d.rect.y)} {N(d.rect.width)}x{N(d.rect.height)}";
                    Say(d.tex != null ? $"image {d.tex.width}x{d.tex.height} {at}" : $"text \"{d.text.Replace("\n", "\\n")}\" {at}");
                }
                break;
            case "press":
            {
                var d = Drawn.FirstOrDefault(x => string.Equals(x.text, rest, StringComparison.OrdinalIgnoreCase))
                    ?? Drawn.FirstOrDefault(x => x.text != null && x.text.Contains(rest, StringComparison.OrdinalIgnoreCase));
                if (d == null) { Say("nothing on screen says " + rest); break; }
                ClickAt(d.rect.center.x, d.rect.center.y);
                break;
            }
            case "clickat": ClickAt(F(a[0]), F(a[1])); break;
            case "menu" or "load":
                // A frame between, so that the mod sees the game left even when it is loaded again at once.
                LoadManager.ExitToMenu();
                Frame();
                if (cmd == "load") { LoadManager.LoadGame(); Frame(); }
                Say(cmd == "load" ? "game loaded" : "at the main menu");
                break;
            case "quit": break;
            default: return false;
        }
        return true;
    }

    void Where()
    {
        var t = Eye.transform;
        Vector3 p = t.position, e = t.eulerAngles;
        static float A(float a) => a > 180.01f ? a - 360f : a;
        Say(I($"eye at {p.x:0.##},{p.y:0.##},{p.z:0.##} looking {A(e.x):0.#},{A(e.y):0.#}: ")
            + (Physics.Raycast(p, t.forward, out var hit, 100f) ? I($"{hit.collider.gameObject.name} {hit.distance:0.##} m away") : "nothing"));
    }

    void ClickAt(float x, float y)
    {
        Input.mousePosition = new Vector3(x, Screen.height - y, 0f);
        Frame(true);
    }

    void Press(KeyCode k, bool shift)
    {
        Input.Down.Add(k);
        Input.Held.Add(k);
        if (shift) Input.Held.Add(KeyCode.LeftShift);
        Frame();
        Input.Held.Remove(k);
        Input.Held.Remove(KeyCode.LeftShift);
    }

    /// <summary>One frame: time steps, OnUpdate, OnGUI for the click (if any) and for Repaint; then this frame's input is spent.</summary>
    public void Frame(bool click = false)
    {
        Input.MouseDown[0] = click;
        // Time always advances by a fixed 1/30 s a frame here, so "wait 2" is 60 frames; in a
        // running game the frame time varies.
        Time.Step(Step);
        Il2CppScheduleOne.UI.Menus.Lock();
        // Only OnUpdate and OnGUI are called each frame; MelonLoader also calls hooks such as
        // OnFixedUpdate and OnLateUpdate, which never run here.
        Mod.OnUpdate();
        var m = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        // OnGUI runs only for a MouseDown event when there is a click and then for Repaint;
        // Unity's IMGUI also sends a Layout event before these, which this stub never sends.
        if (click)
        {
            Event.current = new Event { type = EventType.MouseDown, mousePosition = m, button = 0 };
            Mod.OnGUI();
        }
        GUI.Drawn.Clear();
        Event.current = new Event { type = EventType.Repaint, mousePosition = m };
        Mod.OnGUI();
        Drawn = new List<GUI.Item>(GUI.Drawn);
        Input.Down.Clear();
        Input.MouseDown[0] = false;
        GameInput.IsTyping = false;
    }
}

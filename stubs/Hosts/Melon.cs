// Stand-in for MelonLoader: the mod base class, loggers, preferences kept in UserData/MelonPreferences.cfg, and MelonInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelonLoader;

[AttributeUsage(AttributeTargets.Assembly)]
public sealed class MelonInfoAttribute : Attribute
{
    public Type SystemType { get; }
    public string Name { get; }
    /// <summary>
    /// Version and author are dropped in this stub; MelonLoader's attribute keeps them.
    /// </summary>
    public MelonInfoAttribute(Type type, string name, string version, string author) => (SystemType, Name) = (type, name);
}

public abstract class MelonMod
{
    public MelonLogger.Instance LoggerInstance { get; set; }
    public virtual void OnInitializeMelon() { }
    public virtual void OnUpdate() { }
    public virtual void OnGUI() { }
}

public static class MelonLogger
{
    /// <summary>Prints "[name] text" to Console.Out.</summary>
    public class Instance
    {
        readonly string _name;
        public Instance(string name) => _name = name;
        public void Msg(string s) => Console.Out.WriteLine($"[{_name}] {s}");
        public void Warning(string s) => Msg("WARNING: " + s);
        public void Error(string s) => Msg("ERROR: " + s);
    }
}

public static class MelonPreferences
{
    static readonly List<MelonPreferences_Category> Cats = new();
    static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "UserData", "MelonPreferences.cfg");
    public static MelonPreferences_Category GetCategory(string id) => Cats.Find(c => c.Identifier == id);
    /// <summary>
    /// display_name is ignored in this stub; MelonLoader stores it as the category's display name.
    /// </summary>
    public static MelonPreferences_Category CreateCategory(string id, string display_name = null)
    {
        var c = GetCategory(id);
        if (c == null) Cats.Add(c = new MelonPreferences_Category { Identifier = id });
        return c;
    }
    /// <summary>Stand-in only: forgets every category, as a fresh process would.</summary>
    public static void Reset() => Cats.Clear();

    /// <summary>The file as category -> key -> raw TOML value.</summary>
    internal static Dictionary<string, Dictionary<string, string>> Read()
    {
        var all = new Dictionary<string, Dictionary<string, string>>();
        Dictionary<string, string> cur = null;
        foreach (var l in File.Exists(FilePath) ? File.ReadAllLines(FilePath).Select(x => x.Trim()) : Array.Empty<string>())
        {
            if (l.StartsWith('[') && l.EndsWith(']')) all[l[1..^1].Trim().Trim('"')] = cur = new();
            else if (cur != null && !l.StartsWith('#') && l.IndexOf('=') is var i and > 0) cur[l[..i].Trim()] = l[(i + 1)..].Trim();
        }
        return all;
    }
    internal static void Write(Dictionary<string, Dictionary<string, string>> all)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllText(FilePath, string.Concat(all.Select(c => $"[{c.Key}]\n" + string.Concat(c.Value.Select(e => $"{e.Key} = {e.Value}\n")) + "\n")));
    }
}

public class MelonPreferences_Category
{
    readonly List<MelonPreferences_Entry> _entries = new();
    public string Identifier { get; init; }
    /// <summary>Takes the value saved in the file, when there is one that parses.</summary>
    public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null, bool is_hidden = false)
    {
        if (_entries.Find(e => e.Identifier == identifier) is MelonPreferences_Entry<T> old) return old;
        // The display name, description and hidden flag are dropped in this stub, whereas
        // MelonLoader keeps them on the entry.
        var e = new MelonPreferences_Entry<T> { Identifier = identifier, Value = default_value };
        _entries.Add(e);
        if (MelonPreferences.Read().TryGetValue(Identifier, out var kv) && kv.TryGetValue(identifier, out var raw)) e.Load(raw);
        return e;
    }
    /// <summary>Writes this category's values, keeping the rest of the file.</summary>
    public void SaveToFile(bool printmsg = true)
    {
        var all = MelonPreferences.Read();
        if (!all.TryGetValue(Identifier, out var kv)) all[Identifier] = kv = new();
        foreach (var e in _entries) kv[e.Identifier] = e.Raw;
        MelonPreferences.Write(all);
        if (printmsg) Console.Out.WriteLine($"[MelonPreferences] Saved {Identifier}");
    }
}

public abstract class MelonPreferences_Entry
{
    public string Identifier { get; init; }
    internal abstract string Raw { get; }
    internal abstract void Load(string raw);
}

public class MelonPreferences_Entry<T> : MelonPreferences_Entry
{
    public T Value { get; set; }
    internal override string Raw => Value switch
    {
        string s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"",
        bool b => b ? "true" : "false",
        float f when f.ToString(CultureInfo.InvariantCulture) is var t => t.IndexOfAny(new[] { '.', 'E', 'n', 'N' }) < 0 ? t + ".0" : t,
        IFormattable x => x.ToString(null, CultureInfo.InvariantCulture),
        _ => "\"\"",
    };
    /// <summary>A value that doesn't parse keeps the current one.</summary>
    internal override void Load(string raw)
    {
        try
        {
            if (typeof(T) != typeof(string)) Value = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
            else if (raw.Length >= 2 && raw[0] == '\'' && raw[^1] == '\'') Value = (T)(object)raw[1..^1];
            else if (raw.Length >= 2 && raw[0] == '"' && raw[^1] == '"') Value = (T)(object)Regex.Unescape(raw[1..^1]);
        }
        catch { }
    }
}

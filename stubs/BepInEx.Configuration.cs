// Stand-in for BepInEx: see BepInEx.cs and README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration;

public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
{
    public string Section { get; }
    public string Key { get; }
    public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
    public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
    public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();
}

public abstract class AcceptableValueBase
{
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    private readonly T m_min, m_max;
    public AcceptableValueRange(T min, T max) { m_min = min; m_max = max; }
    public override object Clamp(object value)
    {
        var v = (T)value;
        return v.CompareTo(m_min) < 0 ? m_min : v.CompareTo(m_max) > 0 ? m_max : v;
    }
}

public class ConfigDescription
{
    public string Description { get; }
    public AcceptableValueBase AcceptableValues { get; }
    /// <summary>
    /// Tags are dropped in this stub, while BepInEx's ConfigDescription keeps them in its Tags
    /// property.
    /// </summary>
    public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        Description = description;
        AcceptableValues = acceptableValues;
    }
}

public abstract class ConfigEntryBase
{
    public ConfigDescription Description { get; }
    public object DefaultValue { get; }
    public abstract object BoxedValue { get; set; }

    protected ConfigEntryBase(object defaultValue, ConfigDescription desc)
    {
        DefaultValue = defaultValue;
        Description = desc;
    }

    public string GetSerializedValue() => BoxedValue is float f ? f.ToString(CultureInfo.InvariantCulture) : BoxedValue.ToString();

    // A value that doesn't parse keeps the old one.
    public void SetSerializedValue(string value)
    {
        Type type = DefaultValue.GetType();
        try
        {
            BoxedValue = type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(value)
                : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        catch (Exception) { }
    }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    private readonly ConfigFile m_file;
    private T m_value;
    public event EventHandler SettingChanged;

    internal ConfigEntry(ConfigFile file, T defaultValue, ConfigDescription desc)
        : base(defaultValue, desc)
    {
        m_file = file;
        m_value = Clamp(defaultValue);
    }

    private T Clamp(T v) => Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(v) : v;

    public T Value
    {
        get => m_value;
        set
        {
            value = Clamp(value);
            if (Equals(m_value, value)) return;
            m_value = value;
            SettingChanged?.Invoke(this, EventArgs.Empty);
            m_file.Save();
        }
    }

    public override object BoxedValue { get => Value; set => Value = (T)value; }
}

// BepInEx's file format: [Section], "## description" lines, "Key = Value".
public class ConfigFile
{
    private readonly Dictionary<ConfigDefinition, ConfigEntryBase> m_entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
    private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();
    private readonly string m_path;

    // Every value read stays an orphan until a Bind claims it.
    public ConfigFile(string configPath, bool saveOnInit)
    {
        m_path = configPath;
        if (!File.Exists(configPath))
        {
            if (saveOnInit) Save();
            return;
        }
        string section = "";
        foreach (string line in File.ReadAllLines(configPath).Select(l => l.Trim()))
        {
            int eq = line.IndexOf('=');
            if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
            else if (!line.StartsWith("#") && eq > 0)
                OrphanedEntries[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
        }
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
        Bind(section, key, defaultValue, new ConfigDescription(description));

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        // Binding a key that is already bound replaces its entry with a new one here, while
        // BepInEx returns the entry already bound.
        var def = new ConfigDefinition(section, key);
        var entry = new ConfigEntry<T>(this, defaultValue, description);
        m_entries[def] = entry;
        if (OrphanedEntries.TryGetValue(def, out string saved))
        {
            entry.SetSerializedValue(saved);
            OrphanedEntries.Remove(def);
        }
        Save();
        return entry;
    }

    public bool ContainsKey(ConfigDefinition key) => m_entries.ContainsKey(key);
    public ConfigEntryBase this[ConfigDefinition key] => m_entries[key];

    /// <summary>
    /// Only description and value lines are written here, while BepInEx also writes a header and
    /// comments giving each setting's type and default value.
    /// </summary>
    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(m_path));
        var lines = new List<string>();
        var all = m_entries.Select(e => (e.Key, Text: "## " + e.Value.Description.Description + "\n" + e.Key.Key + " = " + e.Value.GetSerializedValue()))
            .Concat(OrphanedEntries.Select(o => (o.Key, Text: o.Key.Key + " = " + o.Value)));
        foreach (var section in all.GroupBy(x => x.Key.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            lines.Add("[" + section.Key + "]\n");
            lines.AddRange(section.Select(x => x.Text + "\n"));
        }
        File.WriteAllLines(m_path, lines);
    }
}

/// <summary>
/// This stub holds a single key, while BepInEx's KeyboardShortcut also holds modifier keys and
/// checks them in IsDown.
/// </summary>
public struct KeyboardShortcut
{
    public KeyCode MainKey { get; }
    public KeyboardShortcut(KeyCode mainKey) { MainKey = mainKey; }

    // Down in the frame the key goes down.
    public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey);
    public override string ToString() => MainKey.ToString();
    public static KeyboardShortcut Deserialize(string text) => new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text, true));
}

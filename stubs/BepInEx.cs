// Stand-in for BepInEx (outside code, not served by any registry here): a small working
// replacement for the plugin base class, the config file, keyboard shortcuts and logging.
// See README.md.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public string GUID, Name, Version;
    public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
}

public static class Paths
{
    // The host may move the root; by default it sits beside the running program.
    public static string BepInExRootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx");
    public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
}

public abstract class BaseUnityPlugin : MonoBehaviour
{
    public ConfigFile Config { get; }
    protected ManualLogSource Logger { get; }

    protected BaseUnityPlugin()
    {
        BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        Logger = new ManualLogSource(info.Name);
    }
}

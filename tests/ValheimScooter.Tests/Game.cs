/*
 * Builds the world that every test shares, once, in the static constructor: a fresh temporary
 * root, a config in the old layout, a log capture, then the host's boot. Its helpers spawn
 * scooters and players, drive input frame by frame, give items and read the newest HUD message.
 * Parallel test runs are turned off because all tests act on this single world and local player.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;
using ValheimScooter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimScooter.Tests;

// The stand-in world is static: the plugin is loaded and the world started once, by the
// example's host, from a config file of an older version with DevKit's automation on.
internal static class Game
{
    /// <summary>
    /// A new GUID per run keeps each run's config and saves apart from earlier runs.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "cg350-tests-" + System.Guid.NewGuid().ToString("N"));
    public static readonly List<string> Log = new List<string>();
    public static string ConfigText;

    static Game()
    {
        // The paths are set before Host.Boot, because BaseUnityPlugin's constructor reads
        // Paths.ConfigPath to find the config file.
        Paths.BepInExRootPath = Path.Combine(Root, "BepInEx");
        Application.persistentDataPath = Path.Combine(Root, "saves");
        Directory.CreateDirectory(Paths.ConfigPath);
        File.WriteAllText(Path.Combine(Paths.ConfigPath, Plugin.ModGuid + ".cfg"),
            "[Scooter]\nWalkSpeed = 6.5\nRunSpeed = 11\nPriceCoins = 500\nTrample = true\nModelYaw = 90\n\n"
            + "[Server]\nHareSpeed = 12\n\n"
            + "[Dev]\nAutoStart = true\nCheatsOnSpawn = true\nAutoCommands = cg350_build\nShotOnSpawnDelay = 2\n");
        // Subscribed before booting, so the log lines DevKit writes during startup are captured.
        ManualLogSource.LogEvent += (s, e) => Log.Add(e.Data.ToString());
        Host.Boot();
        // Read after Boot, so it holds the file as the plugin left it after binding the config.
        ConfigText = File.ReadAllText(Path.Combine(Paths.ConfigPath, Plugin.ModGuid + ".cfg"));
    }

    public static Player Player => Player.m_localPlayer;

    public static ScooterController Scooter()
    {
        Transform p = Player.transform;
        // Spawned two units ahead of the player, facing the same way, and one frame is stepped
        // before the scooter is returned.
        GameObject go = Object.Instantiate(ZNetScene.instance.GetPrefab(ScooterSetup.PrefabName), p.position + p.forward * 2f, p.rotation);
        Frame.Step();
        return go.GetComponent<ScooterController>();
    }

    public static Player SecondPlayer()
    {
        GameObject go = Object.Instantiate(ZNetScene.instance.GetPrefab("Player"), Player.transform.position, Quaternion.identity);
        return go.GetComponent<Player>();
    }

    public static void Remove(params Component[] things)
    {
        // The player stops controlling and detaches first, so nothing is left attached to an
        // object about to be destroyed.
        if (Player.GetDoodadController() != null) Player.StopDoodadControl();
        Player.AttachStop();
        foreach (Component c in things) Object.DestroyImmediate(c.gameObject);
    }

    public static Sadle Seat(ScooterController c) => c.GetComponent<Tameable>().m_saddle;

    public static void Mount(ScooterController c)
    {
        Assert.True(c.GetComponent<Tameable>().Interact(Player, false, false));
    }

    // Holds the input for that long, as the host calls SetControls every frame.
    public static void Hold(Vector3 move, bool run, float seconds, bool attack = false)
    {
        // Counts frames of 0.02 s each: 2 seconds is 100 frames, and 0.1 rounds to 5.
        for (int frame = Mathf.RoundToInt(seconds / 0.02f); frame > 0; frame--)
        {
            Player.SetControls(move, attack, false, false, false, false, false, false, false, run, false, false);
            Frame.Step();
        }
    }

    public static ItemDrop.ItemData Give(Humanoid who, string prefab, int amount = 1)
    {
        who.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(prefab), amount);
        // Returns the last entry of the inventory list, taken to be the item just added.
        return who.GetInventory().GetAllItems()[who.GetInventory().NrOfItems() - 1];
    }

    /// <summary>
    /// The last entry of the message queue, the newest one; on an empty queue the index is -1 and
    /// this throws.
    /// </summary>
    public static string LastMessage => MessageHud.instance.m_msgQeue.ToArray()[MessageHud.instance.m_msgQeue.Count - 1];
}

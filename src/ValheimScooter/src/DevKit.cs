/*
 * Sets up developer tooling. Bind creates the "Dev" config entries and registers the screenshot
 * and build console commands. Bind has to run before the two Harmony postfixes fire, because both
 * read these entries. The main-menu postfix runs AutoStartRoutine once per process. That routine
 * creates the character and world when they are missing, selects them and starts a private local
 * game. The spawn postfix enables cheats for the local player, fixes time and weather, and can
 * schedule config-driven commands and a delayed screenshot.
 */
using System;
using System.Collections;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimScooter
{
    /// <summary>
    /// Developer support: automatic character + world creation/loading and a
    /// screenshot command, so the mod can be tested and screenshotted without
    /// touching the main menu. Everything is configured in the BepInEx config
    /// file under the "Dev" section; automation is off by default.
    /// </summary>
    internal static class DevKit
    {
        internal static ConfigEntry<bool> AutoStart;
        internal static ConfigEntry<string> CharacterFile;
        internal static ConfigEntry<string> CharacterName;
        internal static ConfigEntry<string> WorldName;
        internal static ConfigEntry<string> WorldSeed;
        internal static ConfigEntry<bool> CheatsOnSpawn;
        internal static ConfigEntry<string> ShotDir;
        internal static ConfigEntry<float> ShotOnSpawnDelay;
        internal static ConfigEntry<string> AutoCommands;

        /// <summary>
        /// Set on the first main-menu start, so later runs of FejdStartup.Start in the same process
        /// never auto-start again, for example after logging out to the menu.
        /// </summary>
        private static bool s_autoStarted;

        public static void Bind(ConfigFile cfg)
        {
            AutoStart = cfg.Bind("Dev", "AutoStart", false,
                "Skip the main menu: create/select the test character and world below and load in immediately.");
            CharacterFile = cfg.Bind("Dev", "CharacterFile", "scootertester",
                "Character save file name (lowercase, no spaces).");
            CharacterName = cfg.Bind("Dev", "CharacterName", "Tester", "Character display name.");
            WorldName = cfg.Bind("Dev", "WorldName", "ScooterTest", "World save name.");
            WorldSeed = cfg.Bind("Dev", "WorldSeed", "ScooterTest",
                "World seed (fixed so the test area is reproducible).");
            CheatsOnSpawn = cfg.Bind("Dev", "CheatsOnSpawn", false,
                "Enable devcommands, debugmode (free building) and god mode when the player spawns.");
            ShotDir = cfg.Bind("Dev", "ScreenshotDir", "",
                "Folder for the scooter_shot command. Empty = <game>/BepInEx/shots.");
            ShotOnSpawnDelay = cfg.Bind("Dev", "ShotOnSpawnDelay", 0f,
                "Seconds after spawning to save an automatic screenshot ('spawn.png'). 0 = off.");
            AutoCommands = cfg.Bind("Dev", "AutoCommands", "",
                "Console commands (semicolon separated) run 3 s after the player spawns, e.g. 'cg350_spawn'.");

            // Turns the in-game console on for this session, so the registered commands can be
            // typed without any launch option.
            Console.SetConsoleEnabledForThisSession();
            CommandManager.Instance.AddConsoleCommand(new ShotCommand());
            CommandManager.Instance.AddConsoleCommand(new BuildCommand());
        }

        private static IEnumerator AutoStartRoutine(FejdStartup fejd)
        {
            yield return null; // let the main menu finish showing
            yield return null;

            try
            {
                // Lowercased so the profile lookup, creation and selection all use the same file
                // name.
                string file = CharacterFile.Value.ToLowerInvariant();
                if (!PlayerProfile.HaveProfile(file))
                {
                    var profile = new PlayerProfile(file, FileHelpers.FileSource.Local);
                    profile.SetName(CharacterName.Value);
                    profile.m_firstSpawn = false;
                    profile.Save();
                    Plugin.Log.LogInfo($"DevKit: created character '{CharacterName.Value}' ({file}.fch)");
                }
                fejd.SelectCharacter(file, FileHelpers.FileSource.Local);

                if (!World.HaveWorld(WorldName.Value))
                {
                    var world = new World(WorldName.Value, WorldSeed.Value);
                    world.m_fileSource = FileHelpers.FileSource.Local;
                    // Writes the new world's metadata and then clears the cached world list, so
                    // GetCreateWorld below finds the world instead of working from a stale list.
                    SaveSystem.SetSaveNumber(0u);
                    world.SaveWorldFWLData(DateTime.Now);
                    SaveSystem.ClearWorldListCache(true);
                    Plugin.Log.LogInfo($"DevKit: created world '{WorldName.Value}' seed '{WorldSeed.Value}'");
                }

                fejd.m_world = World.GetCreateWorld(WorldName.Value, FileHelpers.FileSource.Local);
                fejd.m_profiles = null; // force the hidden vanilla profile list to be rebuilt
                fejd.SetSelectedProfile(file);
                // Starts as a closed, non-public session with an empty password, and skips the
                // server setup screen through instant start.
                fejd.m_openServerToggle.isOn = false;
                fejd.m_publicServerToggle.isOn = false;
                fejd.m_serverPassword.text = "";
                fejd.m_instantStart = true;
                Plugin.Log.LogInfo("DevKit: auto-starting world");
                fejd.OnWorldStart();
            }
            catch (Exception ex)
            {
                // Any failure is logged and the main menu stays up for manual use.
                Plugin.Log.LogError("DevKit auto-start failed: " + ex);
            }
        }

        [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.Start))]
        private static class FejdStartup_Start
        {
            private static void Postfix(FejdStartup __instance)
            {
                if (!AutoStart.Value || s_autoStarted) return;
                s_autoStarted = true;
                __instance.StartCoroutine(AutoStartRoutine(__instance));
            }
        }

        /// <summary>
        /// Runs semicolon-separated commands in order, skipping blank entries. "wait N" pauses N
        /// seconds and every other command is followed by 0.5 s. For example, "cg350_spawn; wait 2;
        /// cg350_build" runs the spawn, waits 2.5 s and then builds. A "wait" entry whose number
        /// fails to parse is run as an ordinary command.
        /// </summary>
        private static IEnumerator RunAfter(float seconds, string commands)
        {
            yield return new WaitForSeconds(seconds);
            foreach (string raw in commands.Split(';'))
            {
                string command = raw.Trim();
                if (command.Length == 0) continue;
                if (command.StartsWith("wait ") && float.TryParse(command.Substring(5), out float waitSeconds))
                {
                    yield return new WaitForSeconds(waitSeconds);
                    continue;
                }
                Plugin.Log.LogInfo($"DevKit: running '{command}'");
                Console.instance.TryRunCommand(command, false, true);
                yield return new WaitForSeconds(0.5f);
            }
        }

        private static IEnumerator ShotAfter(float seconds, string name)
        {
            yield return new WaitForSeconds(seconds);
            ShotCommand.Capture(name);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
        private static class Player_OnSpawned
        {
            private static void Postfix(Player __instance)
            {
                // AutoCommands and the spawn screenshot are scheduled only after this check, so
                // neither runs unless CheatsOnSpawn is on and this is the local player.
                if (!CheatsOnSpawn.Value || __instance != Player.m_localPlayer) return;
                Terminal.m_cheat = true;
                Player.m_debugMode = true;
                __instance.SetGodMode(true);
                // mid-day so models and textures are readable, with all the
                // weather effects (rain, mist, clouds) off so every screenshot
                // compares true colors
                Console.instance.TryRunCommand("tod 0.5", true, true);
                Console.instance.TryRunCommand("env Clear", true, true);
                Plugin.Log.LogInfo("DevKit: devcommands + debugmode + god enabled, tod 0.5, env Clear");
                if (!string.IsNullOrWhiteSpace(AutoCommands.Value))
                    __instance.StartCoroutine(RunAfter(3f, AutoCommands.Value));
                if (ShotOnSpawnDelay.Value > 0f)
                    __instance.StartCoroutine(ShotAfter(ShotOnSpawnDelay.Value, "spawn"));
            }
        }

        private class ShotCommand : ConsoleCommand
        {
            public override string Name => "scooter_shot";
            public override string Help => "[name] save a screenshot for the scooter project tooling";
            /// <summary>
            /// Not a cheat, so it works without devcommands.
            /// </summary>
            public override bool IsCheat => false;

            public override void Run(string[] args)
            {
                string path = Capture(args.Length > 0 ? args[0] : null);
                Console.instance.Print($"Screenshot -> {path}");
            }

            public static string Capture(string name)
            {
                // An empty setting falls back to a "shots" folder under the BepInEx root; the
                // folder is created if it does not exist.
                string dir = string.IsNullOrEmpty(ShotDir.Value)
                    ? System.IO.Path.Combine(Paths.BepInExRootPath, "shots")
                    : ShotDir.Value;
                System.IO.Directory.CreateDirectory(dir);
                // Without a name, a sortable local timestamp is used, and ".png" is always
                // appended.
                name = string.IsNullOrEmpty(name) ? DateTime.Now.ToString("yyyyMMdd-HHmmss") : name;
                string path = System.IO.Path.Combine(dir, name + ".png");
                // Unity writes the file after the current frame renders, so the returned path can
                // point to a file that does not exist yet.
                ScreenCapture.CaptureScreenshot(path);
                Plugin.Log.LogInfo($"DevKit: screenshot -> {path}");
                return path;
            }
        }
    }
}

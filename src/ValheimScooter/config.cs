using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using UnityEngine;

namespace ValheimScooter
{
    /// <summary>
    /// Tunables. Admin-only values come from the server on a server.
    /// </summary>
    internal static class ScooterConfig
    {
        /// <summary>
        /// The model yaws 180 degrees into its authored frame.
        /// </summary>
        public const float ModelYaw = 180f;

        /// <summary>
        /// The mount point, in the saddle's local space.
        /// </summary>
        public const float SeatDrop = -0.4f;
        /// <summary>
        /// SeatDrop and SeatForward are multiplied by hullScale (1.2) in Configure, so the attach
        /// point lands at (0, -0.48, 0.024) in the saddle's space.
        /// </summary>
        public const float SeatForward = 0.02f;

        /// <summary>
        /// Full-size model, in scale with Valheim's player (and the sidecar pod).
        /// </summary>
        public const float ModelScale = 1.2f;

        /// <summary>
        /// The driver sits with legs out ahead, like the Lox (attach_chair).
        /// </summary>
        public const string SitAnimation = "attach_chair";

        /// <summary>
        /// Configure copies these three values into the prefab's Character when the creature is
        /// registered.
        /// </summary>
        public static ConfigEntry<float> TortoiseSpeed;
        public static ConfigEntry<float> HareSpeed;
        public static ConfigEntry<float> Health;

        public static ConfigEntry<float> HeadlightDemistRange;

        public static ConfigEntry<int> ScooterPriceCoins;
        public static ConfigEntry<int> SidecarPriceCoins;
        public static ConfigEntry<int> Row1PriceCoins;

        public static ConfigEntry<KeyboardShortcut> KeyLeft;
        public static ConfigEntry<KeyboardShortcut> KeyRight;
        public static ConfigEntry<KeyboardShortcut> KeyHazard;
        public static ConfigEntry<KeyboardShortcut> KeyHeadlight;
        public static ConfigEntry<KeyboardShortcut> KeyEject;

        public static ConfigEntry<float> HornVolume;
        public static ConfigEntry<float> MotorVolume;

        // The server tunables change how the scooter behaves for everyone riding
        // a shared server, so they are admin-only: on a server only an admin
        // gets a writable entry, and every client gets the server's copy. On a
        // single player world you admin yourself, so nothing changes.
        private const string Server = "Server";
        private const string ServerNote = " Server-controlled: on a server, the server's value applies to everyone.";

        /// <summary>
        /// Every Server entry is bound through here, so each gets the note and the admin-only flag.
        /// MigrateAndClean builds its new keys with the same Server section.
        /// </summary>
        private static ConfigEntry<T> Admin<T>(ConfigFile cfg, string key, T value, string text, AcceptableValueBase range)
        {
            return cfg.Bind(Server, key, value,
                new ConfigDescription(text + ServerNote, range, new ConfigurationManagerAttributes { IsAdminOnly = true }));
        }

        public static void Bind(ConfigFile cfg)
        {
            TortoiseSpeed = Admin(cfg, "TortoiseSpeed", 5.5f,
                "Scooter speed on the tortoise setting, m/s. The catalog says 1.35 (3 mph); this is a video game.",
                new AcceptableValueRange<float>(1f, 15f));
            HareSpeed = Admin(cfg, "HareSpeed", 9.5f,
                "Scooter speed on the hare setting (hold Run), m/s. A Lox gallops at about 8.",
                new AcceptableValueRange<float>(1f, 20f));
            Health = Admin(cfg, "Health", 400f,
                "The scooter's health. It heals itself slowly, like a fed tame.",
                new AcceptableValueRange<float>(50f, 5000f));

            HeadlightDemistRange = Admin(cfg, "HeadlightDemistRange", 40f,
                "How far ahead (m) the headlight clears Mistlands mist. A wisplight clears 15 m around you; the headlight clears the road. 0 turns it off.",
                new AcceptableValueRange<float>(0f, 100f));

            ScooterPriceCoins = Admin(cfg, "ScooterPriceCoins", 750,
                "MSRP in coins for the CG-350 (plus bronze and leather scraps).",
                new AcceptableValueRange<int>(0, 100000));
            SidecarPriceCoins = Admin(cfg, "SidecarPriceCoins", 300,
                "MSRP in coins for the Co-Pilot sidecar (plus bronze and leather scraps).",
                new AcceptableValueRange<int>(0, 100000));
            Row1PriceCoins = Admin(cfg, "Row1PriceCoins", 750,
                "MSRP in coins for the ROW-1 Right-of-Way Assist (plus bronze, iron and leather scraps).",
                new AcceptableValueRange<int>(0, 100000));

            // Controls and Audio are bound directly, not through Admin, so each player keeps their
            // own values.
            KeyLeft = cfg.Bind("Controls", "IndicatorLeft", new KeyboardShortcut(KeyCode.LeftArrow), "Left turn signal (press again to cancel).");
            KeyRight = cfg.Bind("Controls", "IndicatorRight", new KeyboardShortcut(KeyCode.RightArrow), "Right turn signal.");
            KeyHazard = cfg.Bind("Controls", "Hazards", new KeyboardShortcut(KeyCode.DownArrow), "Hazard lights.");
            KeyHeadlight = cfg.Bind("Controls", "Headlight", new KeyboardShortcut(KeyCode.UpArrow), "Headlight override (auto at night otherwise).");
            KeyEject = cfg.Bind("Controls", "EjectoSeato", new KeyboardShortcut(KeyCode.B), "Ejecto Seato: launches whoever is in the sidecar.");

            HornVolume = cfg.Bind("Audio", "HornVolume", 0.45f, "Horn volume 0-1.");
            MotorVolume = cfg.Bind("Audio", "MotorVolume", 0.45f, "Motor whine volume 0-1.");

            // This runs after every Bind because migration looks up the new keys with ContainsKey.
            // Run earlier, it would find no new entry, and the saved value would be dropped with
            // its orphan.
            MigrateAndClean(cfg);
        }

        // Settings that moved between sections. The old keys stay in the file's
        // orphaned entries, which BepInEx writes back on every save. Carry the
        // value over, drop the old key, and write the file once.
        private static readonly (string OldSection, string OldKey, string NewKey)[] Moved =
        {
            ("Scooter", "WalkSpeed", "TortoiseSpeed"),
            ("Scooter", "RunSpeed", "HareSpeed"),
            ("Scooter", "PriceCoins", "ScooterPriceCoins"),
            ("Scooter", "SidecarPriceCoins", "SidecarPriceCoins"),
            ("Scooter", "HeadlightDemistRange", "HeadlightDemistRange"),
        };

        // Retired: nothing to carry over, just stop re-recording them.
        private static readonly (string Section, string Key)[] Retired =
        {
            ("Scooter", "Trample"),
            ("Scooter", "ModelYaw"), ("Scooter", "SeatDrop"), ("Scooter", "SeatForward"),
            ("Scooter", "ModelScale"), ("Scooter", "SitAnimation"),
        };

        private static void MigrateAndClean(ConfigFile cfg)
        {
            // OrphanedEntries is not public, so it is reached by reflection. If the property is
            // missing or has another type, the cast yields null and migration and cleanup are
            // skipped.
            var orphaned = (AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")?.GetValue(cfg)) as System.Collections.Generic.Dictionary<ConfigDefinition, string>;
            if (orphaned == null) return;

            bool changed = false;
            foreach (var (oldSection, oldKey, newKey) in Moved)
            {
                var oldDef = new ConfigDefinition(oldSection, oldKey);
                if (!orphaned.TryGetValue(oldDef, out string saved)) continue;

                // Keep a value the player already typed into the new section.
                var newDef = new ConfigDefinition(Server, newKey);
                // If the new key is not bound, the old value is still removed below and is not
                // carried over.
                if (cfg.ContainsKey(newDef))
                {
                    var entry = cfg[newDef];
                    // The saved value is applied only while the entry still holds its default. A
                    // new value that happens to equal the default counts as untouched.
                    if (object.Equals(entry.BoxedValue, entry.DefaultValue))
                        entry.SetSerializedValue(saved);
                }
                orphaned.Remove(oldDef);
                changed = true;
            }

            // Remove returns false for a key that is not there, so only a real removal marks the
            // file as changed.
            foreach (var (section, key) in Retired)
                changed |= orphaned.Remove(new ConfigDefinition(section, key));

            // The file is written only when something was carried over or dropped, not on every
            // start.
            if (changed) cfg.Save();
        }
    }
}

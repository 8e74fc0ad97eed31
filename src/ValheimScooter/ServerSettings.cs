/*
 * Pushes configured coin prices and scooter stats into the running game: the sidecar and row-one
 * recipes, the scooter piece's Coins requirement, the creature prefab, and every loaded scooter.
 * Apply runs when config is synchronized from the server, once items are registered, and when any
 * of six listed entries changes locally. Parts whose ObjectDB or ZNetScene isn't there yet are
 * skipped.
 */
using System.Linq;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimScooter
{
    // Stats and prices are written onto the live prefabs, recipes and instances,
    // then re-applied whenever they could have changed.
    internal static class ServerSettings
    {
        public static void Init()
        {
            SynchronizationManager.OnConfigurationSynchronized += delegate { Apply("synced from the server"); };
            ItemManager.OnItemsRegistered += delegate { Apply("items registered"); };
            foreach (ConfigEntryBase e in new ConfigEntryBase[]
                     { ScooterConfig.TortoiseSpeed, ScooterConfig.HareSpeed, ScooterConfig.Health,
                       ScooterConfig.ScooterPriceCoins, ScooterConfig.SidecarPriceCoins, ScooterConfig.Row1PriceCoins })
            {
                // SettingChanged belongs to the generic ConfigEntry, so each entry is cast to its
                // float or int form before subscribing.
                if (e is ConfigEntry<float> f) f.SettingChanged += delegate { Apply("changed"); };
                else if (e is ConfigEntry<int> n) n.SettingChanged += delegate { Apply("changed"); };
            }
        }

        /// <summary>
        /// Sets the amount on every requirement whose resource item is named Coins. Null arrays,
        /// null entries and requirements without an item are skipped.
        /// </summary>
        private static void SetCoins(Piece.Requirement[] reqs, int coins)
        {
            if (reqs == null) return;
            foreach (Piece.Requirement r in reqs)
                if (r?.m_resItem != null && r.m_resItem.name == "Coins") r.m_amount = coins;
        }

        private static void SetRecipeCoins(string itemName, int coins)
        {
            if (ObjectDB.instance == null) return;
            // Every recipe producing the named item is updated, not just the first.
            foreach (Recipe r in ObjectDB.instance.m_recipes.Where(r => r?.m_item != null && r.m_item.name == itemName))
                SetCoins(r.m_resources, coins);
        }

        /// <summary>
        /// Base, walk and crouch speed take TortoiseSpeed, run speed takes HareSpeed, and base
        /// health takes Health. With live false, as for the prefab, only these fields are written.
        /// For live instances, only the ZDO owner also changes health.
        /// </summary>
        private static void ApplyStats(Character ch, bool live)
        {
            if (ch == null) return;
            ch.m_speed = ScooterConfig.TortoiseSpeed.Value;
            ch.m_walkSpeed = ScooterConfig.TortoiseSpeed.Value;
            ch.m_crouchSpeed = ScooterConfig.TortoiseSpeed.Value;
            ch.m_runSpeed = ScooterConfig.HareSpeed.Value;
            ch.m_health = ScooterConfig.Health.Value;
            if (!live) return;
            ZNetView z = ch.GetComponent<ZNetView>();
            if (z == null || !z.IsValid() || !z.IsOwner()) return;
            // Max health always; current health only if currently over the new cap.
            ch.SetMaxHealth(ScooterConfig.Health.Value);
            if (ch.GetHealth() > ScooterConfig.Health.Value) ch.SetHealth(ScooterConfig.Health.Value);
        }

        internal static void Apply(string why)
        {
            SetRecipeCoins(Accessory.Sidecar.ItemName, ScooterConfig.SidecarPriceCoins.Value);
            SetRecipeCoins(Accessory.Row1.ItemName, ScooterConfig.Row1PriceCoins.Value);
            if (ZNetScene.instance != null)
            {
                SetCoins(ZNetScene.instance.GetPrefab(ScooterPiece.PieceName)?.GetComponent<Piece>()?.m_resources, ScooterConfig.ScooterPriceCoins.Value);
                ApplyStats(ZNetScene.instance.GetPrefab(ScooterSetup.PrefabName)?.GetComponent<Character>(), false);
            }
            // FindObjectsByType without an include-inactive argument returns only active
            // ScooterControllers.
            foreach (ScooterController cs in UnityEngine.Object.FindObjectsByType<ScooterController>(FindObjectsSortMode.None))
                ApplyStats(cs.GetComponent<Character>(), true);
        }
    }
}

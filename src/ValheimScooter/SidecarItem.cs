/*
 * Registers the sidecar as a workbench-crafted item and adds the Ejected status effect, along with
 * English strings for the sidecar, its seat and trunk. Init wires the sidecar accessory's removal
 * rules to ScooterController and defers item and effect setup until vanilla prefabs exist. Add
 * unhooks itself, so it runs once. The effect's icon comes from the item's shared data, which
 * Accessory.RegisterItem hands back through its callback.
 */
using System;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimScooter
{
    internal static class SidecarItem
    {
        public static string ItemName { get { return Accessory.Sidecar.ItemName; } }

        public static string SharedName { get { return Accessory.Sidecar.SharedName; } }

        public const string EjectedEffect = "SE_CG350_Ejected";
        /// <summary>
        /// Hash of the effect name, computed once for look-ups by hash.
        /// </summary>
        public static readonly int EjectedEffectHash = EjectedEffect.GetStableHashCode();

        public static void Init()
        {
            LocalizationManager.Instance.GetLocalization().AddTranslation("English", new System.Collections.Generic.Dictionary<string, string>
            {
                ["cg350_sidecar"] = "Co-Pilot sidecar",
                ["cg350_sidecar_desc"] = "Comfort-Glide Co-Pilot sidecar, model CG-SC1. Fits CG-350 series only. "
                                         + "Quick-release mounts. Hold it on your hotbar and use it on a parked scooter.",
                ["cg350_sit"] = "Sit",
                ["cg350_unbolt"] = "Unbolt",
                ["cg350_trunk"] = "Trunk",
                ["cg350_trunk_notempty"] = "Empty the trunk first",
                ["cg350_sidecar_fit"] = "fit the Co-Pilot sidecar",
                ["cg350_sidecar_fitted"] = "Co-Pilot sidecar fitted",
                ["cg350_ejected"] = "Ejecto Seato",
                ["cg350_ejected_name"] = "Ejected",
            });

            // Removal is delegated to each scooter's controller: CanRemove asks whether this user
            // may unbolt the sidecar, and OnRemoved reports that it is gone.
            Accessory.Sidecar.CanRemove = (c, user) => c.SidecarCanRemove(user);
            Accessory.Sidecar.OnRemoved = c => c.SidecarRemoved();

            PrefabManager.OnVanillaPrefabsAvailable += Add;
        }
        private static void Add()
        {
            PrefabManager.OnVanillaPrefabsAvailable -= Add;
            try
            {
                var config = new ItemConfig
                {
                    Name = SharedName,
                    Description = "$cg350_sidecar_desc",
                    CraftingStation = CraftingStations.Workbench,
                    Weight = 50f,
                    StackSize = 1
                };
                // The coin cost is read from config at registration; ServerSettings.Apply later
                // rewrites it on the recipe.
                config.AddRequirement(new RequirementConfig("Coins", ScooterConfig.SidecarPriceCoins.Value));
                config.AddRequirement(new RequirementConfig("Bronze", 4));
                config.AddRequirement(new RequirementConfig("LeatherScraps", 6));

                // Filled by the RegisterItem callback and read below for the effect icon, so the
                // callback has to run before RegisterItem returns.
                ItemDrop.ItemData.SharedData shared = null;
                Accessory.RegisterItem(Accessory.Sidecar, config, Quaternion.Euler(18f, 215f, 0f),
                    sh => shared = sh);

                // Ejecto Seato
                SE_Stats eject = ScriptableObject.CreateInstance<SE_Stats>();
                eject.name = EjectedEffect;
                eject.m_name = "$cg350_ejected_name";
                // Lasts 60 seconds, caps fall speed at 5 and sets the fall damage modifier to -1.
                eject.m_ttl = 60f;
                eject.m_maxMaxFallSpeed = 5f;
                eject.m_fallDamageModifier = -1f;
                eject.m_icon = shared.m_icons[0];
                ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(eject, false));
            }
            catch (Exception e)
            {
                // A failure is logged rather than thrown out of the prefab event handler.
                Plugin.Log.LogError("Failed to register the sidecar item: " + e);
            }
        }
    }
}

/*
 * Adds the ROW-1 bull bar: its English strings, a Workbench recipe registered once Jotunn reports
 * vanilla prefabs ready, and the bar on the scooter model, hidden until fitted. A Harmony prefix
 * on Aoe.OnHit splits a scooter's trample hit in two so chop and pickaxe damage each carry their
 * own tool tier. The tier comes from the front slot of the scooter's ZDO, read through
 * ScooterController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimScooter
{
    /// <summary>
    /// The ROW-1 Right-of-Way Assist: the bull bar on the scooter's nose, its item,
    /// and the tool tiers it lends the trample.
    /// </summary>
    internal static class FrontBars
    {
        public static void Init()
        {
            LocalizationManager.Instance.GetLocalization().AddTranslation("English", new Dictionary<string, string>
            {
                ["cg350_row1"] = "ROW-1 Right-of-Way Assist",
                ["cg350_row1_desc"] = "Comfort-Glide ROW-1 bull bar. Fits CG-350 series only. "
                                      + "Hold it on your hotbar and use it on a parked scooter.",
                ["cg350_row1_fit"] = "fit the ROW-1 Right-of-Way Assist",
                ["cg350_row1_fitted"] = "ROW-1 Right-of-Way Assist fitted",
            });

            // Registration waits for this event because the recipe names vanilla items such as
            // Coins and Bronze.
            PrefabManager.OnVanillaPrefabsAvailable += Add;
        }

        private static void Add()
        {
            // Unsubscribing first makes the item register once, even if the event fires again or
            // registration throws.
            PrefabManager.OnVanillaPrefabsAvailable -= Add;
            try
            {
                var config = new ItemConfig
                {
                    Name = Accessory.Row1.SharedName,
                    Description = "$cg350_row1_desc",
                    CraftingStation = CraftingStations.Workbench,
                    Weight = 40f,
                    StackSize = 1
                };
                // The coin price is read from the config once, at registration, so a later change
                // to it doesn't alter this recipe.
                config.AddRequirement(new RequirementConfig("Coins", ScooterConfig.Row1PriceCoins.Value));
                config.AddRequirement(new RequirementConfig("Bronze", 4));
                config.AddRequirement(new RequirementConfig("Iron", 4));
                config.AddRequirement(new RequirementConfig("LeatherScraps", 4));

                Accessory.RegisterItem(Accessory.Row1, config, Quaternion.Euler(18f, 215f, 0f));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Failed to register the ROW-1: " + e);
            }
        }

        /// <summary>Readies the bull bar on the scooter's model, hidden until fitted.</summary>
        public static void ConfigureModel(GameObject model)
        {
            // The search includes inactive children, so a bar already hidden is still found.
            Transform bar = model.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == Accessory.Row1.ModelRoot);
            if (bar != null) bar.gameObject.SetActive(false);
            else Plugin.Log.LogWarning("CG-350: no " + Accessory.Row1.ModelRoot + " in the model, no ROW-1");
        }

        /// <summary>
        /// A scooter's trample hit carries the fitted ROW-1's chop tier for chop damage
        /// and its pick tier for pickaxe damage; without one, tool tier 0.
        /// </summary>
        [HarmonyPatch(typeof(Aoe), nameof(Aoe.OnHit))]
        private static class Aoe_OnHit
        {
            /// <summary>
            /// Re-entry guard: the prefix calls OnHit itself, and those inner calls must run the
            /// game's method rather than split again.
            /// </summary>
            private static bool s_split;

            private static bool Prefix(Aoe __instance, Collider collider, Vector3 hitPoint, ref bool __result)
            {
                if (s_split || !ScooterSetup.IsScooter(__instance)) return true;
                ScooterController c = ScooterController.Of(__instance);
                bool row1 = c != null && c.Fitted(Slot.Front) == Accessory.Row1;
                // The full damage is kept so that the finally block can put it back after both
                // partial hits.
                HitData.DamageTypes all = __instance.m_damage;
                s_split = true;
                try
                {
                    __instance.m_damage.m_pickaxe = 0f;
                    __instance.m_toolTier = row1 ? Accessory.Row1.ChopTier : 0;
                    // First hit: all damage but pickaxe, at the chop tier. With chop 40 and
                    // pickaxe 30, this hit deals chop 40 and the next deals pickaxe 30 alone.
                    __result = __instance.OnHit(collider, hitPoint);
                    __instance.m_damage = new HitData.DamageTypes { m_pickaxe = all.m_pickaxe };
                    __instance.m_toolTier = row1 ? Accessory.Row1.PickTier : 0;
                    // The hit counts if either part hit anything.
                    __result |= __instance.OnHit(collider, hitPoint);
                }
                finally
                {
                    __instance.m_damage = all;
                    s_split = false;
                }
                return false;
            }
        }
    }
}

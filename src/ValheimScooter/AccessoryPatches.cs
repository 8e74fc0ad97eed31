using System.Linq;
using HarmonyLib;

namespace ValheimScooter
{
    // A build slot on the scooter; an accessory's value in its slot is kept in the scooter's ZDO.
    internal enum Slot
    {
        Side,
        Front
    }

    /// <summary>
    /// Fitting an accessory: its item used from the hotbar on a parked scooter, and the
    /// hover hints for the ones the local player carries.
    /// </summary>
    internal static class AccessoryPatches
    {
        internal static string FitHints(ScooterController controller)
        {
            Player p = Player.m_localPlayer;
            if (controller == null || p == null) return "";
            string hints = "";
            foreach (Accessory a in Accessory.All)
                if (controller.Fitted(a.Slot) == null && p.GetInventory().GetAllItems().Any(i => Accessory.ByItem(i) == a))
                    hints += "\n[<color=yellow><b>1-8</b></color>] $cg350_" + a.Id + "_fit";
            return hints;
        }

        private static bool Fit(UnityEngine.Component target, Humanoid user, ItemDrop.ItemData item, ref bool result)
        {
            Accessory a = Accessory.ByItem(item);
            ScooterController controller = ScooterSetup.IsScooter(target) ? ScooterController.Of(target) : null;
            if (a == null || controller == null) return true;
            result = controller.Fit(a, user, item);
            return false;
        }

        [HarmonyPatch(typeof(Tameable), nameof(Tameable.UseItem))]
        private static class Tameable_UseItem
        {
            private static bool Prefix(Tameable __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
            {
                return Fit(__instance, user, item, ref __result);
            }
        }

        [HarmonyPatch(typeof(Sadle), nameof(Sadle.UseItem))]
        private static class Sadle_UseItem
        {
            private static bool Prefix(Sadle __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
            {
                return Fit(__instance, user, item, ref __result);
            }
        }
    }
}

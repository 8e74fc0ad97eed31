/*
 * Harmony patches that let a scooter go through portals with its rider. Teleport refuses the jump
 * when this client doesn't own the scooter's network object or when its storage holds items the
 * portal won't pass. It also reports the portal to ScooterController. UpdateTeleport is sampled
 * before and after each vanilla frame, so the controller gets PortalTick calls for every frame of
 * teleporting, including the frame it ends.
 */
using HarmonyLib;
using UnityEngine;

namespace ValheimScooter
{
    internal static class ScooterPortalPatches
    {
        [HarmonyPatch(typeof(TeleportWorld), nameof(TeleportWorld.Teleport))]
        private static class TeleportWorld_Teleport
        {
            private static bool Prefix(TeleportWorld __instance, Player player)
            {
                ScooterController ctrl = Ridden(player);
                // When Ridden finds no controller, vanilla teleport runs unless the player is
                // still attached at a scooter attach point, which blocks it.
                if (ctrl == null) return player == null || !player.IsAttached()
                    || player.GetAttachPoint() == null || !ScooterSetup.IsScooter(player.GetAttachPoint());

                // The portal is noted before the checks below, so it is recorded even when the
                // teleport is then refused.
                ScooterController.NotePortal(__instance);
                ZNetView nview = ctrl.GetComponent<ZNetView>();
                // Only the owner of the scooter's ZDO may take it through; anyone else gets the
                // storage-open message and stays.
                if (nview != null && nview.IsValid() && !nview.IsOwner())
                {
                    player.Message(MessageHud.MessageType.Center, "$cg350_storage_open");
                    return false;
                }
                if (!ctrl.StorageTeleportable(__instance.m_allowAllItems))
                {
                    player.Message(MessageHud.MessageType.Center, "$msg_noteleport");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Reflection accessors for Player's teleport fields, read every frame by the
        /// UpdateTeleport patch below.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, bool> s_teleporting = AccessTools.FieldRefAccess<Player, bool>("m_teleporting");
        private static readonly AccessTools.FieldRef<Player, float> s_teleportTimer = AccessTools.FieldRefAccess<Player, float>("m_teleportTimer");
        private static readonly AccessTools.FieldRef<Player, Vector3> s_targetPos = AccessTools.FieldRefAccess<Player, Vector3>("m_teleportTargetPos");
        private static readonly AccessTools.FieldRef<Player, Quaternion> s_targetRot = AccessTools.FieldRefAccess<Player, Quaternion>("m_teleportTargetRot");

        // Latch the teleporting state before the vanilla frame, act on it after.
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateTeleport))]
        private static class Player_UpdateTeleport
        {
            private static void Prefix(Player __instance, out bool __state)
            {
                __state = s_teleporting(__instance);
            }

            private static void Postfix(Player __instance, bool __state)
            {
                bool now = s_teleporting(__instance);
                // Frames where the player is teleporting neither before nor after return at once.
                // The frame where teleporting just ended still reaches PortalTick, with now false.
                if (!__state && !now) return;

                ScooterController ctrl = Ridden(__instance);
                if (ctrl == null) return;
                // The third argument is true only while teleporting and once the vanilla timer
                // exceeds 2 seconds.
                ctrl.PortalTick(__instance, now, now && s_teleportTimer(__instance) > 2f,
                    s_targetPos(__instance), s_targetRot(__instance));
            }
        }

        /// <summary>
        /// Returns the controller of the scooter whose saddle the player currently controls. It
        /// gives null for a null player, a controller that isn't a saddle, or a saddle that isn't a
        /// scooter.
        /// </summary>
        internal static ScooterController Ridden(Player p)
        {
            if (p == null || !(p.GetDoodadController() is Sadle s) || !ScooterSetup.IsScooter(s)) return null;
            return ScooterController.Of(s);
        }
    }
}

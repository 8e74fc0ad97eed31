/*
 * Harmony patches that take over riding, camera and interaction for scooter characters and fall
 * through to the game's own methods for anything else. Each patch first checks
 * ScooterSetup.IsScooter on the saddle, tameable, character or attach point, and it also falls
 * back when a ScooterController can't be found. Steering input goes to ScooterController.SendDrive
 * and the per-frame ride update to ScooterController.Drive. Attack and jump presses become a horn
 * and a jump request. Camera patches refresh the eye and replace the boat-style tilt, and the
 * tameable's hover, interact and status text are answered from the saddle.
 */
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimScooter
{
    // Characters that aren't scooters are left entirely alone.
    internal static class ScooterDrivePatches
    {
        /// <summary>
        /// Returns true only when the user is a Player whose current doodad controller is this very
        /// saddle, after stopping that control. Any other humanoid, or a player controlling
        /// something else, is left alone and gets false.
        /// </summary>
        internal static bool DismountIfRider(Sadle sadle, Humanoid user)
        {
            Player p = user as Player;
            if (p == null || p.GetDoodadController() != (IDoodadController)sadle) return false;
            p.StopDoodadControl();
            return true;
        }

        [HarmonyPatch(typeof(Sadle), nameof(Sadle.ApplyControlls))]
        private static class Sadle_ApplyControlls
        {
            /// <summary>
            /// The move vector is packed as x clamped to -1..1, y = 1 while running else 0, and z
            /// clamped to -1..1, then sent with the local player's Ride skill factor. For example,
            /// moveDir (1.4, 0, -0.3) with run held sends (1, 1, -0.3). Returning false skips the
            /// vanilla ApplyControlls.
            /// </summary>
            private static bool Prefix(Sadle __instance, Vector3 moveDir, bool run)
            {
                if (!ScooterSetup.IsScooter(__instance)) return true;
                ScooterController ctrl = ScooterController.Of(__instance);
                if (ctrl == null || Player.m_localPlayer == null) return true;
                float skill = Player.m_localPlayer.GetSkills().GetSkillFactor(Skills.SkillType.Ride);
                ctrl.SendDrive(new Vector3(Mathf.Clamp(moveDir.x, -1f, 1f), run ? 1f : 0f, Mathf.Clamp(moveDir.z, -1f, 1f)), skill);
                return false;
            }
        }

        [HarmonyPatch(typeof(Sadle), nameof(Sadle.UpdateRiding))]
        private static class Sadle_UpdateRiding
        {
            /// <summary>
            /// The ride update is handed wholly to ScooterController.Drive, whose return value
            /// becomes UpdateRiding's result. With no controller on the scooter, the vanilla update
            /// runs instead.
            /// </summary>
            private static bool Prefix(Sadle __instance, float dt, ref bool __result)
            {
                if (!ScooterSetup.IsScooter(__instance)) return true;
                ScooterController ctrl = ScooterController.Of(__instance);
                if (ctrl == null) return true;
                __result = ctrl.Drive(__instance, dt);
                return false;
            }
        }

        [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.LateUpdate))]
        private static class GameCamera_LevelEye
        {
            /// <summary>
            /// Runs ahead of the camera's own LateUpdate and updates the local player's eye
            /// rotation while the player is attached to a scooter. It does nothing for any other
            /// attach point.
            /// </summary>
            private static void Prefix()
            {
                Player p = Player.m_localPlayer;
                if (p == null || !p.IsAttached()) return;
                Transform a = p.GetAttachPoint();
                if (a == null || !ScooterSetup.IsScooter(a)) return;

                p.UpdateEyeRotation();
            }
        }

        [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.ApplyCameraTilt))]
        private static class GameCamera_ScooterTilt
        {
            private static bool Prefix(GameCamera __instance, Player player, float dt, ref Quaternion rot)
            {
                if (player == null || player.InIntro() || !player.IsAttached()) return true;
                Transform anchor = player.GetAttachPoint();
                if (anchor == null || !ScooterSetup.IsScooter(anchor)) return true;

                // t is the zoom fraction between m_minDistance and m_maxDistanceBoat, clamped to
                // 0..1 and then squared. With min 1, max 11 and distance 6 it is 0.5, then 0.25.
                // It picks the smoothing time from the ship tilt range.
                float t = Mathf.Clamp01((__instance.m_distance - __instance.m_minDistance)
                                        / (__instance.m_maxDistanceBoat - __instance.m_minDistance));
                t = Mathf.Pow(t, 2f);
                float smooth = Mathf.Lerp(__instance.m_tiltSmoothnessShipMin, __instance.m_tiltSmoothnessShipMax, t);

                Vector3 facing = player.m_eye.transform.forward;
                // At full zoom-out (t = 1) the scooter's up vector is only half blended toward
                // world up, so some tilt remains at every zoom.
                Vector3 normal = Vector3.Lerp(player.GetVisual().transform.up, Vector3.up, t * 0.5f);
                // strong rises from 0 to 1 as -facing.y goes from 0.5 to 0.85; at 0.675 it is 0.5.
                // It pulls both the target and the final up vector toward world up, so the roll
                // fades out as the view points down.
                float strong = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.5f, 0.85f, -facing.y));
                normal = Vector3.Slerp(normal, Vector3.up, strong);
                __instance.m_smoothedCameraUp = Vector3.SmoothDamp(__instance.m_smoothedCameraUp, normal,
                    ref __instance.m_smoothedCameraUpVel, smooth, 99f, dt);
                // m_smoothedCameraUp and its velocity persist on the camera between frames, and
                // the rotation always faces along the eye's forward. Returning false skips the
                // vanilla tilt.
                rot = Quaternion.LookRotation(facing,
                    Vector3.Slerp(__instance.m_smoothedCameraUp, Vector3.up, strong));
                return false;
            }
        }

        [HarmonyPatch(typeof(Character), nameof(Character.AlwaysRotateCamera))]
        private static class Character_AlwaysRotateCamera
        {
            /// <summary>
            /// Only turns a false result into true, and only for a scooter whose controller reports
            /// Driving. A true vanilla result and every non-scooter stay as they were.
            /// </summary>
            private static void Postfix(Character __instance, ref bool __result)
            {
                if (__result || !ScooterSetup.IsScooter(__instance)) return;
                var c = __instance.GetComponent<ScooterController>();
                if (c != null && c.Driving) __result = true;
            }
        }

        // The hover prompt and interact press belong to the seat, not the scooter base:
        // route both to the seat itself without changing any other tameable in the game.
        [HarmonyPatch(typeof(Tameable), nameof(Tameable.GetHoverText))]
        private static class Tameable_GetHoverText
        {
            private static bool Prefix(Tameable __instance, ref string __result)
            {
                if (!ScooterSetup.IsScooter(__instance)) return true;
                Sadle s = __instance.m_saddle;
                // An empty string is shown when the tameable has no saddle set.
                __result = s != null ? s.GetHoverText() : "";
                return false;
            }
        }

        [HarmonyPatch(typeof(Tameable), nameof(Tameable.Interact))]
        private static class Tameable_Interact
        {
            private static bool Prefix(Tameable __instance, Humanoid user, bool hold, bool alt, ref bool __result)
            {
                if (!ScooterSetup.IsScooter(__instance)) return true;
                Sadle s = __instance.m_saddle;
                // Only a plain press reaches the saddle. Alt or hold yields false without calling
                // it, and the saddle is called with alt false.
                __result = s != null && !alt && !hold && s.Interact(user, hold, false);
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
        private static class Player_SetControls
        {
            private static void Prefix(Player __instance,
                ref bool attack, ref bool attackHold, ref bool secondaryAttack, ref bool secondaryAttackHold,
                ref bool jump, ref bool dodge)
            {
                // While the player drives a scooter saddle that has a controller, attack or
                // attack-hold honks and jump requests a jump. Every attack, secondary attack, jump
                // and dodge flag is then cleared before vanilla SetControls reads them.
                Sadle s = __instance.GetDoodadController() as Sadle;
                if (s == null || !ScooterSetup.IsScooter(s)) return;
                ScooterController ctrl = ScooterController.Of(s);
                if (ctrl == null) return;
                if (attack || attackHold) ctrl.Honk();
                if (jump) ctrl.RequestJump();
                attack = attackHold = secondaryAttack = secondaryAttackHold = jump = dodge = false;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.AttachStart))]
        private static class Player_AttachStart
        {
            private static void Prefix(Transform attachPoint, ref bool hideWeapons)
            {
                // Weapons are forced hidden for scooter attach points. Other attach points keep
                // the caller's hideWeapons value.
                if (attachPoint != null && ScooterSetup.IsScooter(attachPoint)) hideWeapons = true;
            }
        }

        [HarmonyPatch(typeof(Tameable), nameof(Tameable.GetStatusString))]
        private static class Tameable_GetStatusString
        {
            private static bool Prefix(Tameable __instance, ref string __result)
            {
                if (!ScooterSetup.IsScooter(__instance)) return true;
                Sadle s = __instance.m_saddle;
                // Stamina is shown as a charge percentage, and a missing saddle reads 100.
                // Mathf.Max keeps the divisor at least 1. For example, stamina 37.4 of 50 gives
                // 74.8, rounded to 75.
                int percent = s != null ? Mathf.RoundToInt(100f * s.GetStamina() / Mathf.Max(1f, s.GetMaxStamina())) : 100;
                __result = "$cg350_charge " + percent + "%";
                return false;
            }
        }
    }
}

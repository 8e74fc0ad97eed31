/*
 * Hover and interact handler for the sidecar seat, which finds its ScooterController on a parent
 * each time it is needed. A plain use seats the player at m_attachPoint with the configured
 * animation. Alt-use asks the controller to remove the sidecar.
 */
using UnityEngine;

namespace ValheimScooter
{
    // The passenger seat of a fitted sidecar.
    public class SidecarSeat : MonoBehaviour, Hoverable, Interactable
    {
        /// <summary>
        /// Passed unchanged to Player.AttachStart when someone sits.
        /// </summary>
        public Transform m_attachPoint;
        public string m_attachAnimation = "attach_chair";
        public Vector3 m_detachOffset = new Vector3(0.75f, 0.3f, 0f);

        private ScooterController Controller
        {
            get { return GetComponentInParent<ScooterController>(); }
        }

        public string GetHoverName()
        {
            return "$cg350_sidecar";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverText()
        {
            Player p = Player.m_localPlayer;
            // Beyond 3 m the prompt is the grey too-far text. Otherwise the sit line appears only
            // while no passenger is seated, and the unbolt line always appears.
            if (p == null || Vector3.Distance(p.transform.position, transform.position) > 3f)
                return Localization.instance.Localize("<color=#888888>$piece_toofar</color>");
            ScooterController c = Controller;
            bool occupied = c != null && c.Passenger() != null;
            return Localization.instance.Localize("$cg350_sidecar" + (occupied ? "" : "\n[<color=yellow><b>$KEY_Use</b></color>] $cg350_sit")
                + "\n[<color=yellow><b>$KEY_AltPlace + $KEY_Use</b></color>] $cg350_unbolt");
        }

        /// <summary>
        /// Static, so the 1-second gate is shared by every sidecar seat on this client.
        /// </summary>
        static float s_lastSit;

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold) return false;
            ScooterController c = Controller;
            if (c == null || !c.SidecarFitted) return false;
            if (alt) { c.RequestRemove(Accessory.Sidecar, user); return true; }
            Player p = user as Player;
            if (p == null || Time.time - s_lastSit < 1f) return false;   // one click, one seat transition
            // Riding or encumbered players can't sit. A different occupant blocks with a message,
            // while the seated player may sit again.
            if (p.IsRiding() || p.IsEncumbered()) return false;
            Player occ = c.Passenger();
            if (occ != null && occ != p) { p.Message(MessageHud.MessageType.Center, "$msg_blocked"); return false; }
            p.AttachStart(m_attachPoint, c.gameObject, false, false, false, m_attachAnimation, m_detachOffset, null);
            s_lastSit = Time.time;
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }
}

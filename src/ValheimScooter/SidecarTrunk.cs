/*
 * Hover and interact handler for the sidecar trunk, which opens the Trunk compartment of the
 * ScooterController found on a parent.
 */
using UnityEngine;

namespace ValheimScooter
{
    // The sidecar trunk is the scooter's own storage.
    public class SidecarTrunk : MonoBehaviour, Hoverable, Interactable
    {
        private ScooterController Controller
        {
            get { return GetComponentInParent<ScooterController>(); }
        }

        public string GetHoverName()
        {
            return "$cg350_trunk";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        /// <summary>
        /// _countRev starts at uint.MaxValue, so the first hover with a ZDO reads the count. With
        /// no ZDO, the last count (initially 0) is shown.
        /// </summary>
        uint _countRev = uint.MaxValue; int _count;

        public string GetHoverText()
        {
            // Occupancy read off the ZDO, cached by data revision.
            ScooterController c = Controller;
            ZDO zdo = c != null ? c.GetComponent<ZNetView>()?.GetZDO() : null;
            if (zdo != null && zdo.DataRevision != _countRev)
            {
                _countRev = zdo.DataRevision;
                _count = c.ReadCompartment(Compartment.Trunk).NrOfItems();
            }
            string s = "$cg350_trunk" + (_count == 0 ? " ( $piece_container_empty )" : "");
            s += "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_container_open $msg_stackall_hover";
            return Localization.instance.Localize(s);
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            ScooterController c = Controller;
            // Alt-use does nothing and returns false; hold is passed on to OpenCompartment.
            return c != null && !alt && c.OpenCompartment(Compartment.Trunk, user, hold);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }
    }
}

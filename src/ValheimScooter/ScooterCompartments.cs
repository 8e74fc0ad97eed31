using HarmonyLib;
using UnityEngine;

namespace ValheimScooter
{
    internal enum Compartment
    {
        Basket,
        Trunk
    }

    /// <summary>
    /// One Container serves the basket and the trunk. Each compartment's items are
    /// kept apart in the scooter's ZDO; the container holds the one last opened.
    /// </summary>
    public class ScooterCompartments : MonoBehaviour
    {
        // The container's own key, and the key the loaded compartment is named under.
        private const string ItemsKey = "items";
        private const string LoadedKey = "cg350_compartment";

        private Container m_container;
        private ZNetView m_nview;
        private Compartment m_request = Compartment.Basket;

        private void Awake()
        {
            m_container = GetComponent<Container>();
            m_nview = m_container.m_rootObjectOverride != null ? m_container.m_rootObjectOverride : GetComponentInParent<ZNetView>();
        }

        internal Container Container
        {
            get { return m_container; }
        }

        internal Compartment Loaded
        {
            get { return (Compartment)m_nview.GetZDO().GetInt(LoadedKey); }
        }

        private static string Key(Compartment c)
        {
            return "cg350_items_" + c;
        }

        // A compartment's items, read off the ZDO.
        internal Inventory Read(Compartment c)
        {
            var inventory = new Inventory(m_container.m_name, m_container.m_bkg, m_container.m_width, m_container.m_height);
            inventory.Load(new ZPackage(m_nview.GetZDO().GetString(c == Loaded ? ItemsKey : Key(c))));
            return inventory;
        }

        internal bool Open(Compartment c, Humanoid user)
        {
            m_request = c;
            try
            {
                return m_container.Interact(user, false, false);
            }
            finally
            {
                m_request = Compartment.Basket;
            }
        }

        // Stash the loaded compartment's items under its own key, and load the asked one.
        private void Load(Compartment c)
        {
            Compartment loaded = Loaded;
            if (c == loaded) return;
            ZDO zdo = m_nview.GetZDO();
            zdo.Set(Key(loaded), zdo.GetString(ItemsKey));
            zdo.Set(ItemsKey, zdo.GetString(Key(c)));
            zdo.Set(LoadedKey, (int)c);
            m_container.GetInventory().Load(new ZPackage(zdo.GetString(ItemsKey)));
        }

        // Use on the basket opens the basket; the trunk opens through Open.
        [HarmonyPatch(typeof(Container), nameof(Container.Interact))]
        private static class Container_Interact
        {
            private static void Prefix(Container __instance, bool hold)
            {
                ScooterCompartments compartments = __instance.GetComponent<ScooterCompartments>();
                if (compartments != null && !hold) compartments.Load(compartments.m_request);
            }
        }
    }
}

/*
 * Checks that a scooter's basket and sidecar trunk keep separate inventories, and that what the
 * trunk holds decides whether a mounted driver can use a portal. Each test spawns a scooter
 * through Game and removes it, and any portals, in finally so a failed assert still cleans up.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimScooter.Tests;

public class StorageTests
{
    /// <summary>
    /// Takes the first Container under the scooter, inactive ones included; the first test shows
    /// the trunk opens this same Container.
    /// </summary>
    private static Container Basket(ScooterController c) => c.GetComponentInChildren<Container>(true);

    [Fact]
    public void BasketAndTrunkKeepTheirOwnItemsInTheZdo()
    {
        ScooterController c = Game.Scooter();
        Player p = Game.Player;
        SidecarTrunk trunk = c.GetComponentInChildren<SidecarTrunk>(true);
        try
        {
            Assert.True(Basket(c).Interact(p, false, false));
            Basket(c).GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Coins"), 5);
            // The coins went in through the basket, yet the trunk still reads as empty.
            Assert.Contains("$piece_container_empty", trunk.GetHoverText());

            // Holding interact on the trunk does nothing; a plain press opens the shared
            // Container, which now shows the trunk's own empty stock.
            Assert.False(trunk.Interact(p, true, false));
            Assert.True(trunk.Interact(p, false, false));
            Assert.Same(Basket(c), InventoryGui.instance.m_currentContainer);
            Assert.Equal(0, Basket(c).GetInventory().NrOfItems());
            Basket(c).GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("LeatherScraps"), 3);
            Assert.DoesNotContain("$piece_container_empty", trunk.GetHoverText());
            InventoryGui.instance.Hide();

            // Reopening the basket after Hide brings back its 5 coins and none of the 3 scraps,
            // and ReadCompartment confirms each lot stayed in its compartment.
            Assert.True(Basket(c).Interact(p, false, false));
            Assert.Equal(5, Basket(c).GetInventory().CountItems("$item_coins"));
            Assert.Equal(0, Basket(c).GetInventory().CountItems("$item_leatherscraps"));
            Assert.Equal(3, c.ReadCompartment(Compartment.Trunk).CountItems("$item_leatherscraps"));
            Assert.Equal(5, c.ReadCompartment(Compartment.Basket).CountItems("$item_coins"));
            InventoryGui.instance.Hide();
        }
        finally { Game.Remove(c); }
    }

    /// <summary>
    /// Both portals built here share one tag.
    /// </summary>
    private static TeleportWorld Portal(Vector3 at)
    {
        var portal = new GameObject("portal").AddComponent<TeleportWorld>();
        portal.transform.position = at;
        portal.m_tag = "scooter";
        return portal;
    }

    [Fact]
    public void DriverArrivesMountedUnlessTheStorageMayNotTeleport()
    {
        ScooterController c = Game.Scooter();
        Player p = Game.Player;
        TeleportWorld from = Portal(c.transform.position), to = Portal(c.transform.position + new Vector3(500f, 0f, 0f));
        try
        {
            Game.Mount(c);
            // The Bronze lands in the trunk through the shared Container, and with it aboard the
            // teleport is refused.
            c.OpenCompartment(Compartment.Trunk, p, false);
            Basket(c).GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Bronze"), 1);
            InventoryGui.instance.Hide();
            from.Teleport(p);
            Assert.Equal("$msg_noteleport", Game.LastMessage);
            Assert.False(p.IsTeleporting());

            c.OpenCompartment(Compartment.Trunk, p, false);
            Basket(c).GetInventory().RemoveItem("$item_bronze", 1);
            InventoryGui.instance.Hide();
            from.Teleport(p);
            // With the Bronze removed, 2.5 s of frames let the trip finish: the scooter ends
            // within 2 units of the portal 500 units away, the driver still seated.
            Frame.Run(2.5f);
            Assert.False(p.IsTeleporting());
            Assert.True(p.IsRiding());
            Assert.True(Vector3.Distance(c.transform.position, to.transform.position) < 2f);
            Assert.Equal(Game.Seat(c).m_attachPoint.position, p.transform.position);
        }
        finally { Game.Remove(c, from, to); }
    }
}

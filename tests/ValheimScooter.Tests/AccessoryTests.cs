/*
 * Tests the two accessories on a freshly spawned scooter: fitting the sidecar and ROW1 by using
 * their items from the hotbar, the hover hint that offers a fit, unbolting the sidecar, the
 * trample hits ROW1 changes, and the sidecar's eject. Every test removes what it spawned in a
 * finally block, because all tests share the one static world and local player that Game sets up,
 * so leftovers would leak into later tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimScooter.Tests;

public class AccessoryTests
{
    /// <summary>
    /// Searches under the model node "CG350", including inactive children, but counts a node only
    /// if it is active in the hierarchy, so a node that exists but is hidden reads as not shown.
    /// </summary>
    private static bool Shown(ScooterController c, string node) =>
        c.transform.Find("CG350").GetComponentsInChildren<Transform>(true)
            .Any(t => t.name == node && t.gameObject.activeInHierarchy);

    // Fits from the hotbar, as the host hands the used item to what the player hovers.
    private static void UseOn(ScooterController c, ItemDrop.ItemData item)
    {
        // Hovering the scooter makes the host hand the used item to it; UseHotbarItem takes a
        // 1-based slot, so grid column 0 is key 1. One frame is stepped so the fit takes effect
        // before the caller asserts.
        Game.Player.m_hovering = c.gameObject;
        Game.Player.UseHotbarItem(item.m_gridPos.x + 1);
        Frame.Step();
    }

    [Fact]
    public void SidecarFitsFromTheHotbarOnceAndShowsSeatAndTrunk()
    {
        ScooterController c = Game.Scooter();
        Inventory inv = Game.Player.GetInventory();
        try
        {
            ItemDrop.ItemData kit = Game.Give(Game.Player, "CG350_Sidecar");
            // The hover hint appears only while the slot is empty and the player carries the kit.
            Assert.Contains("fit the Co-Pilot sidecar", Game.Seat(c).GetHoverText());
            UseOn(c, kit);
            Assert.True(c.SidecarFitted);
            Assert.Equal("$cg350_sidecar_fitted", Game.LastMessage);
            Assert.DoesNotContain(kit, inv.GetAllItems());
            Assert.True(Shown(c, "SidecarSeat") && Shown(c, "SidecarTrunk") && !Shown(c, "EjectoPod"));

            // With the Side slot already taken, the hint is gone and using a second kit leaves it
            // in the inventory; it is then removed by hand so later tests start with the same
            // inventory.
            ItemDrop.ItemData second = Game.Give(Game.Player, "CG350_Sidecar");
            Assert.DoesNotContain("fit the Co-Pilot sidecar", Game.Seat(c).GetHoverText());
            UseOn(c, second);
            Assert.Contains(second, inv.GetAllItems());
            inv.RemoveItem(second);
        }
        finally { Game.Remove(c); }
    }

    private static ScooterController WithSidecar()
    {
        ScooterController c = Game.Scooter();
        UseOn(c, Game.Give(Game.Player, "CG350_Sidecar"));
        return c;
    }

    [Fact]
    public void UnbolitingWaitsForAnEmptySeatAndTrunk()
    {
        ScooterController c = WithSidecar();
        SidecarSeat seat = c.GetComponentInChildren<SidecarSeat>();
        Player passenger = Game.SecondPlayer(), p = Game.Player;
        try
        {
            Frame.Run(1.1f);
            // Just over a second of game time is stepped before each seat use; the driver cannot
            // take the seat while the passenger sits in it.
            Assert.True(seat.Interact(passenger, false, false));
            Assert.Same(passenger, c.Passenger());
            Frame.Run(1.1f);
            Assert.False(seat.Interact(p, false, false));
            // A hold-use is the unbolt gesture; with a passenger aboard the sidecar stays fitted.
            seat.Interact(p, false, true);
            Assert.True(c.SidecarFitted);
            passenger.AttachStop();

            // Opening the trunk loads that compartment into the shared Container, so the coin
            // added next goes into the trunk and must block unbolting.
            c.OpenCompartment(Compartment.Trunk, p, false);
            c.GetComponentInChildren<Container>(true).GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Coins"), 1);
            seat.Interact(p, false, true);
            Assert.Equal("$cg350_trunk_notempty", Game.LastMessage);
            Assert.True(c.SidecarFitted);

            // Once the trunk is empty, the hold-use unbolts: after a frame the sidecar is gone,
            // its seat hidden, the container closed, and the kit back in the player's inventory.
            c.GetComponentInChildren<Container>(true).GetInventory().RemoveItem("$item_coins", 1);
            seat.Interact(p, false, true);
            Frame.Step();
            Assert.False(c.SidecarFitted || seat.gameObject.activeInHierarchy || InventoryGui.instance.IsContainerOpen());
            Assert.NotNull(p.GetInventory().GetItem("$cg350_sidecar"));
            p.GetInventory().RemoveItem(p.GetInventory().GetItem("$cg350_sidecar"));
        }
        finally { Game.Remove(c, passenger); }
    }

    /// <summary>
    /// Records every HitData it receives, so the test can read the trample's damage and tool tiers.
    /// </summary>
    private class Target : MonoBehaviour, IDestructible
    {
        public readonly List<HitData> Hits = new List<HitData>();
        public void Damage(HitData hit) => Hits.Add(hit);
    }

    [Fact]
    public void Row1LendsTheTrampleItsToolTiers()
    {
        ScooterController c = Game.Scooter();
        Aoe trample = c.GetComponentInChildren<Aoe>(true);
        Target tree = new GameObject("tree").AddComponent<Target>();
        Collider bark = tree.gameObject.AddComponent<BoxCollider>();
        try
        {
            Assert.False(Shown(c, "BullBarRoot"));
            // Without ROW1, any hit the trample sends has tool tier 0.
            trample.OnHit(bark, Vector3.zero);
            Assert.All(tree.Hits, h => Assert.Equal(0, h.m_toolTier));

            UseOn(c, Game.Give(Game.Player, "CG350_ROW1"));
            Assert.Equal("$cg350_row1_fitted", Game.LastMessage);
            Assert.True(Shown(c, "BullBarRoot"));
            tree.Hits.Clear();
            // With ROW1 fitted, the trample sends separate chop and pickaxe hits: chop 90 at tier
            // 2 and pickaxe 30 at tier 1.
            trample.OnHit(bark, Vector3.zero);
            Assert.Contains(tree.Hits, h => h.m_damage.m_chop == 90f && h.m_damage.m_pickaxe == 0f && h.m_toolTier == 2);
            Assert.Contains(tree.Hits, h => h.m_damage.m_pickaxe == 30f && h.m_damage.m_chop == 0f && h.m_toolTier == 1);
        }
        finally { Game.Remove(c, tree); }
    }

    [Fact]
    public void EjectoSeatoLaunchesThePassenger()
    {
        ScooterController c = WithSidecar();
        SidecarSeat seat = c.GetComponentInChildren<SidecarSeat>();
        Player passenger = Game.SecondPlayer();
        try
        {
            // The driver mounts and taps B once while the sidecar is empty; the second tap, with
            // the passenger seated, must throw the passenger above the seat and give the ejected
            // effect while the driver keeps riding.
            Game.Mount(c);
            Input.Tap(KeyCode.B);
            Frame.Step();
            Frame.Run(1.1f);
            Assert.True(seat.Interact(passenger, false, false));
            Input.Tap(KeyCode.B);
            Frame.Step();
            Assert.False(passenger.IsAttached());
            Assert.True(passenger.transform.position.y > seat.m_attachPoint.position.y);
            Assert.True(passenger.GetSEMan().HaveStatusEffect(SidecarItem.EjectedEffectHash));
            Assert.True(Game.Player.IsRiding());
        }
        finally { Game.Remove(c, passenger); }
    }
}

/*
 * Tests mounting and driving: use on the scooter mounts and hides the weapon, and use on the
 * saddle dismounts. Speed, stopping and turning are measured under held input, and the hare speed
 * uses up the saddle's stamina as the charge, falling back to tortoise speed when it is empty.
 * Distances come from Ride, which holds input through Game.Hold and measures how far the scooter
 * got.
 */
using UnityEngine;
using Xunit;

namespace ValheimScooter.Tests;

public class DriveTests
{
    [Fact]
    public void UseMountsHidingWeaponsAndUseAgainDismounts()
    {
        ScooterController c = Game.Scooter();
        Player p = Game.Player;
        Sadle seat = Game.Seat(c);
        try
        {
            p.EquipItem(p.GetInventory().GetItem("$item_hammer"));
            // A hold-use on the saddle does not mount, and the hover text offers Ride.
            Assert.False(seat.Interact(p, false, true));
            Assert.False(p.IsAttached());
            Assert.EndsWith("</b></color>] Ride", seat.GetHoverText());

            Game.Mount(c);
            Frame.Step();
            Assert.True(p.IsRiding() && c.Driving && c.GetComponent<Character>().AlwaysRotateCamera());
            // Mounting puts away the equipped hammer and places the rider at the attach point.
            Assert.Null(p.GetRightItem());
            Assert.Equal(seat.m_attachPoint.position, p.transform.position);

            Assert.True(seat.Interact(p, false, false));
            Assert.False(p.IsAttached() || c.Driving);
        }
        finally { Game.Remove(c); }
    }

    /// <summary>
    /// Returns the straight-line distance from start to end, not the path length, so any turn
    /// during the hold shortens it.
    /// </summary>
    private static float Ride(ScooterController c, Vector3 move, bool run, float seconds)
    {
        Vector3 start = c.transform.position;
        Game.Hold(move, run, seconds);
        return Vector3.Distance(start, c.transform.position);
    }

    [Fact]
    public void ForwardGoesAtTortoiseSpeedAndRunAtHareSpeedThenStops()
    {
        ScooterController c = Game.Scooter();
        try
        {
            Game.Mount(c);
            Vector3 facing = c.transform.forward, start = c.transform.position;
            float tortoise = Ride(c, Vector3.forward, false, 2f);
            // Over 2 seconds at speed v, the distance must lie between 1.8v and 2v; the 10% margin
            // allows for speeding up from standstill.
            Assert.InRange(tortoise, 1.8f * ScooterConfig.TortoiseSpeed.Value, 2f * ScooterConfig.TortoiseSpeed.Value);
            Assert.True(Vector3.Dot((c.transform.position - start).normalized, facing) > 0.99f);

            // Half a second of coasting lets it stop, after which one more idle second must move
            // it less than 0.0005.
            Ride(c, Vector3.zero, false, 0.5f);
            Assert.Equal(0f, Ride(c, Vector3.zero, false, 1f), 3);

            float hare = Ride(c, Vector3.forward, true, 2f);
            Assert.InRange(hare, 1.8f * ScooterConfig.HareSpeed.Value, 2f * ScooterConfig.HareSpeed.Value);

            float yaw = c.transform.eulerAngles.y;
            // Half a second of diagonal input must turn it by 60 to 70 degrees, with the rider
            // still at the attach point.
            Ride(c, new Vector3(1f, 0f, 1f), false, 0.5f);
            Assert.InRange(Mathf.DeltaAngle(yaw, c.transform.eulerAngles.y), 60f, 70f);
            Assert.Equal(Game.Seat(c).m_attachPoint.position, Game.Player.transform.position);
        }
        finally { Game.Remove(c); }
    }

    [Fact]
    public void HareDrainsTheChargeAndAnEmptyChargeFallsBackToTortoise()
    {
        ScooterController c = Game.Scooter();
        Sadle seat = Game.Seat(c);
        Tameable tame = c.GetComponent<Tameable>();
        try
        {
            Game.Mount(c);
            // One Drive call at full run over 1 second drains half of m_runStaminaDrain: a drain
            // of 10, for example, leaves max minus 5.
            c.SendDrive(new Vector3(0f, 1f, 1f), 1f);       // the full ride skill halves the drain
            c.Drive(seat, 1f);
            Assert.Equal(seat.GetMaxStamina() - 0.5f * seat.m_runStaminaDrain, seat.GetStamina(), 3);
            Ride(c, Vector3.forward, true, 1f);
            Assert.NotEqual("$cg350_charge 100%", tame.GetStatusString());

            // With the charge empty, half a second lets it settle; then, already moving, 2 seconds
            // must cover 1.9 to 2.01 times the tortoise speed.
            seat.UseStamina(seat.GetStamina());
            Ride(c, Vector3.forward, true, 0.5f);
            float flat = Ride(c, Vector3.forward, true, 2f);
            Assert.InRange(flat, 1.9f * ScooterConfig.TortoiseSpeed.Value, 2.01f * ScooterConfig.TortoiseSpeed.Value);

            // Three idle seconds must recharge some of the charge, so the status is no longer 0%.
            Ride(c, Vector3.zero, false, 3f);
            Assert.NotEqual("$cg350_charge 0%", tame.GetStatusString());
        }
        finally { Game.Remove(c); }
    }
}

/*
 * Tests the turn signals, hazards, headlight with its demister, horn and motor sound. Each lamp
 * check goes through Press, which taps a key and then samples the indicator lights frame by frame,
 * so a blinking lamp is seen even if it is dark on the frame the test looks.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ValheimScooter.Tests;

public class LightsTests
{
    private static T Node<T>(ScooterController c, string name) where T : Component =>
        c.transform.Find("CG350").GetComponentsInChildren<T>(true).Single(n => n.name == name);

    // Which lamps blink over one second: "L", "R", "LR" or "".
    private static string Blinking(ScooterController c)
    {
        // Fifty steps of 0.02 s cover one second; a lamp counts as blinking if it is lit on any
        // sampled frame.
        bool left = false, right = false;
        for (int i = 0; i < 50; i++)
        {
            Frame.Step();
            left |= Node<Light>(c, "IndicatorLeft").enabled;
            right |= Node<Light>(c, "IndicatorRight").enabled;
        }
        return (left ? "L" : "") + (right ? "R" : "");
    }

    private static string Press(ScooterController c, KeyCode key)
    {
        Input.Tap(key);
        return Blinking(c);
    }

    [Fact]
    public void SignalsToggleSwitchAndHazardsBlinkBoth()
    {
        ScooterController c = Game.Scooter();
        try
        {
            // Not yet mounted, so the key does nothing.
            Assert.Equal("", Press(c, KeyCode.LeftArrow));      // only the driver signals
            Game.Mount(c);
            // A second press of the same arrow turns the signal off, the other arrow switches
            // sides, and Down toggles both lamps for hazards.
            Assert.Equal("L", Press(c, KeyCode.LeftArrow));
            Assert.Equal("", Press(c, KeyCode.LeftArrow));
            Assert.Equal("L", Press(c, KeyCode.LeftArrow));
            Assert.Equal("R", Press(c, KeyCode.RightArrow));
            Assert.Equal("LR", Press(c, KeyCode.DownArrow));
            Assert.Equal("", Press(c, KeyCode.DownArrow));
        }
        finally { Game.Remove(c); }
    }

    [Fact]
    public void HeadlightFollowsTheNightUnlessOverriddenAndClearsMistAhead()
    {
        ScooterController c = Game.Scooter();
        Light lamp = Node<Light>(c, "Headlight");
        Demister demister = c.GetComponentInChildren<Demister>(true);
        float range = ScooterConfig.HeadlightDemistRange.Value;
        try
        {
            Game.Mount(c);
            // Time of day 0.9 is night, so the headlight and demister turn on.
            Host.Run("tod 0.9");
            Assert.True(lamp.enabled && demister.gameObject.activeInHierarchy);
            // The demister's far edge sits on the scooter's forward axis, at the configured range
            // from the scooter.
            Vector3 reach = demister.transform.position + c.transform.forward * demister.m_forceField.endRange;
            Assert.Equal(range, Vector3.Distance(c.transform.position, reach), 3);

            // Up toggles the lamp off against the night, and a second press brings it back.
            Press(c, KeyCode.UpArrow);
            Assert.False(lamp.enabled || demister.gameObject.activeInHierarchy);
            Press(c, KeyCode.UpArrow);
            Assert.True(lamp.enabled);

            // A range of 0 turns off the demister while the lamp stays on.
            ScooterConfig.HeadlightDemistRange.Value = 0f;
            Frame.Step();
            Assert.True(lamp.enabled && !demister.gameObject.activeInHierarchy);

            // At midday the lamp goes off, and Up forces it on again.
            Host.Run("tod 0.5");
            Assert.False(lamp.enabled);
            Press(c, KeyCode.UpArrow);
            Assert.True(lamp.enabled);
        }
        finally
        {
            // Restored in finally, since ScooterConfig is shared by every test.
            ScooterConfig.HeadlightDemistRange.Value = range;
            Game.Remove(c);
        }
    }

    [Fact]
    public void HornAndMotorPlayAtTheirVolumes()
    {
        ScooterController c = Game.Scooter();
        AudioSource horn = Node<AudioSource>(c, "Horn"), motor = Node<AudioSource>(c, "Motor");
        try
        {
            // The motor is silent until someone drives.
            Assert.False(motor.isPlaying);
            Game.Mount(c);
            // Holding attack for 0.1 s sounds the horn and starts the motor, each at its
            // configured volume.
            Game.Hold(Vector3.zero, false, 0.1f, attack: true);
            Assert.True(horn.isPlaying && motor.isPlaying);
            Assert.Equal(ScooterConfig.HornVolume.Value, horn.volume);
            Assert.Equal(ScooterConfig.MotorVolume.Value, motor.volume);

            // Keeping attack held for 0.7 s does not restart the horn; after 0.3 s released it has
            // stopped.
            Game.Hold(Vector3.zero, false, 0.7f, attack: true);   // held: no restart
            Game.Hold(Vector3.zero, false, 0.3f);
            Assert.False(horn.isPlaying);

            // Using the saddle dismounts, and one frame later the motor is silent.
            Game.Seat(c).Interact(Game.Player, false, false);
            Frame.Step();
            Assert.False(motor.isPlaying);
        }
        finally { Game.Remove(c); }
    }
}

/*
 * Tests what the plugin sets up at boot and what its settings and commands change: the registered
 * prefab, piece and recipes, DevKit's automatic start from the config that Game writes, the build
 * and screenshot console commands, moving the old config over, and settings pushed to prefabs,
 * live scooters and recipes. All of it reads the shared world that Game boots.
 */
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

namespace ValheimScooter.Tests;

public class StartAndSettingsTests
{
    [Fact]
    public void PluginRegistersTheScooterThePieceAndTheAccessories()
    {
        Assert.NotNull(ZNetScene.instance.GetPrefab("CG350_Scooter").GetComponent<ScooterController>());
        PieceTable hammer = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
        // The piece is found in the hammer's piece table by name, and its coin cost must match the
        // config.
        Piece piece = hammer.m_pieces.Single(p => p.name == ScooterPiece.PieceName).GetComponent<Piece>();
        Assert.Equal(ScooterConfig.ScooterPriceCoins.Value, piece.m_resources.Single(r => r.m_resItem.name == "Coins").m_amount);
        Recipe sidecar = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "CG350_Sidecar");
        Recipe row1 = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "CG350_ROW1");
        Assert.Equal("$piece_workbench", sidecar.m_craftingStation.m_name);
        // ROW1's resources are listed in order: Coins, Bronze, Iron, LeatherScraps.
        Assert.Equal("Coins Bronze Iron LeatherScraps", string.Join(" ", row1.m_resources.Select(r => r.m_resItem.name)));
    }

    [Fact]
    public void AutoStartCreatesTheWorldAndRunsTheAutoCommandsWithCheatsOn()
    {
        // The character 'Tester' is made by DevKit, not the host's 'player', so DevKit's automatic
        // start ran.
        Assert.Contains(Game.Log, l => l.StartsWith("DevKit: created character 'Tester'"));
        Assert.Contains(Game.Log, l => l == "DevKit: auto-starting world");
        Assert.True(Terminal.m_cheat && Player.m_debugMode && Game.Player.InGodMode());
        Assert.Equal(0.5f, EnvMan.instance.GetDayFraction());
        // AutoCommands ran cg350_build and it delivered one scooter; ShotOnSpawnDelay left
        // spawn.png under the root.
        Assert.Contains(Game.Log, l => l.StartsWith("cg350_build: delivery check: scooters 0 -> 1, leftover piece objects=0"));
        Assert.True(File.Exists(Path.Combine(Paths.BepInExRootPath, "shots", "spawn.png")));
    }

    [Fact]
    public void BuildCommandNeedsDevcommandsThenPaysForAnotherScooter()
    {
        int before = Object.FindObjectsByType<ScooterController>(FindObjectsSortMode.None).Length;
        // With cheats off, the build command spawns nothing and its chat reply names devcommands.
        Terminal.m_cheat = false;
        Host.Run("cg350_build");
        Assert.Equal(before, Object.FindObjectsByType<ScooterController>(FindObjectsSortMode.None).Length);
        Assert.Contains("devcommands", Console.instance.m_chatBuffer.Last());

        // devcommands turns cheats back on, so the next build adds exactly one scooter and leaves
        // no bronze in the inventory.
        Host.Run("devcommands");
        Host.Run("cg350_build");
        Assert.Equal(before + 1, Object.FindObjectsByType<ScooterController>(FindObjectsSortMode.None).Length);
        Assert.Equal(0, Game.Player.GetInventory().CountItems("$item_bronze"));
    }

    [Fact]
    public void ScooterShotSavesWhereItSays()
    {
        // The file lands in shots under the root, and the last chat line reports that path.
        Host.Run("scooter_shot test");
        string path = Path.Combine(Paths.BepInExRootPath, "shots", "test.png");
        Assert.True(File.Exists(path));
        Assert.Equal("Screenshot -> " + path, Console.instance.m_chatBuffer.Last());
    }

    [Fact]
    public void OldConfigIsMigratedAndCleaned()
    {
        // Game wrote WalkSpeed 6.5 under [Scooter], and it now shows as TortoiseSpeed; HareSpeed
        // keeps the [Server] value 12 rather than the old RunSpeed 11, and the [Scooter] section
        // is gone from the file.
        Assert.Equal(6.5f, ScooterConfig.TortoiseSpeed.Value);      // carried over
        Assert.Equal(12f, ScooterConfig.HareSpeed.Value);           // the player's new value kept
        Assert.Equal(500, ScooterConfig.ScooterPriceCoins.Value);
        Assert.DoesNotContain("[Scooter]", Game.ConfigText);
    }

    [Fact]
    public void ServerSettingsReachPrefabsLiveScootersAndRecipes()
    {
        ScooterController c = Game.Scooter();
        Character ch = c.GetComponent<Character>();
        float speed = ScooterConfig.TortoiseSpeed.Value, health = ScooterConfig.Health.Value;
        int coins = ScooterConfig.SidecarPriceCoins.Value;
        try
        {
            // The new values must reach the live scooter, the prefab and the sidecar recipe
            // without a frame being stepped.
            ScooterConfig.TortoiseSpeed.Value = 7f;
            ScooterConfig.Health.Value = 100f;
            ScooterConfig.SidecarPriceCoins.Value = 123;
            Assert.Equal(7f, ch.m_walkSpeed);
            Assert.Equal(7f, ZNetScene.instance.GetPrefab("CG350_Scooter").GetComponent<Character>().m_walkSpeed);
            Assert.Equal(100f, ch.GetHealth());
            Assert.Equal(123, ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "CG350_Sidecar")
                .m_resources.Single(r => r.m_resItem.name == "Coins").m_amount);
        }
        finally
        {
            // Restored in finally so later tests see the shared config unchanged.
            ScooterConfig.TortoiseSpeed.Value = speed;
            ScooterConfig.Health.Value = health;
            ScooterConfig.SidecarPriceCoins.Value = coins;
            Game.Remove(c);
        }
    }
}

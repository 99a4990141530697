/*
 * Loading and settings: the plug-in loads and patches the game, and the local player's first
 * Update writes the armour and scythe ability settings files, whose edited values are used.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using WarriorGloryPlus.Example;
using Xunit;

namespace WarriorGloryPlus.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void LoadingPatchesTheGameAndLogs()
        {
            GameRun run = new GameRun();

            run.Start();

            Assert.Contains("Warrior Glory Plus 1.0.2 yuklendi!", run.Log.ToString());
            Assert.Contains(
                Harmony.GetAllPatchedMethods(),
                method => method.DeclaringType == typeof(Player) && method.Name == "Update");
            // Set-piece armour is already replaced right after loading, before any frame runs.
            Assert.Equal(85f, Host.Item(Host.SetPieces[1], 4, 28f, 2f).GetArmor());
        }

        [Fact]
        public void FirstLocalUpdateWritesTheSettingsFilesWithDefaults()
        {
            GameRun run = new GameRun();
            Player player = run.Start();
            Player other = new UnityEngine.GameObject("Other").AddComponent<Player>();

            // The other player's Update writes no file; only the local player's first frame
            // creates both settings files with their defaults.
            other.Update();
            Assert.Empty(Directory.GetFiles(run.Folder));

            Host.Frame(player, 0.1f);

            string armour = System.IO.File.ReadAllText(run.File("WarriorGloryPlus.Frostfire.cfg"));
            string abilities = System.IO.File.ReadAllText(run.File("WarriorGloryPlus.Frostfire.ScytheAbilities.cfg"));
            Assert.Contains("MovementSpeed = 7.5", armour);
            Assert.Contains("AbilityKey = G", armour);
            Assert.Contains("FallDamageReduction = 100", armour);
            Assert.Contains("LifeStealPercent = 5", abilities);
            Assert.Contains("Name = Frostfire Storm", abilities);
            Assert.Contains("[Frostfire] CFG sistemi hazir.", run.Log.ToString());
            Assert.Contains("[Frostfire Scythe] Life Steal: %5", run.Log.ToString());
        }

        [Fact]
        public void EditedValuesAreUsedAndPercentsClampTo100()
        {
            GameRun run = new GameRun();
            System.IO.File.WriteAllText(
                run.File("WarriorGloryPlus.Frostfire.cfg"),
                "[02 - Stats]\nMovementSpeed = 20\n\n[03 - Resistances]\nFire = 150\n");
            System.IO.File.WriteAllText(
                run.File("WarriorGloryPlus.Frostfire.ScytheAbilities.cfg"),
                "[04 - Freeze]\nChance = 120\n");
            Player player = run.Start();

            Host.Frame(player, 0.1f);

            // A MovementSpeed of 20 gives a modifier of 0.2, so the setting is read as a percent.
            // Fire at 150 is clamped to 100 and written back. The missing BonusHealth key is
            // filled into the existing [02 - Stats] section, not into a second copy of it.
            Assert.Equal(0.2f, player.GetEquipmentMovementModifier(), 4);
            Assert.Equal(100f, FrostfireConfig.FireResistance.Value);
            Assert.Equal(100f, FrostfireScytheConfig.FreezeChance.Value);
            string armour = System.IO.File.ReadAllText(run.File("WarriorGloryPlus.Frostfire.cfg"));
            Assert.Contains("Fire = 100", armour);
            Assert.Contains("BonusHealth = 100", armour);
            Assert.Equal(1, armour.Split('\n').Count(line => line.StartsWith("[02 - Stats]")));
        }
    }
}

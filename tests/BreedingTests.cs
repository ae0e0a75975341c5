/*
 * Checks the bear's breeding setup and debug log: each test writes a [Breeding] config, then
 * raises the vanilla-prefabs event so the plug-in fits the bear, and inspects its Procreation and
 * Tameable or the log.
 */
using System.Text.RegularExpressions;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

public class BreedingTests
{
    [Theory]
    [InlineData(true, 12, 100f)]
    [InlineData(false, 4, 600f)]
    public void TheBearBreedsWithTheWolfsProcreationUnderTheBreedingSettings(bool enabled, int maxCreatures, float fedDuration)
    {
        // Only Enabled varies; with it off, the test expects 4 and 600 instead of the configured
        // 12 and 100.
        using (World world = new World("[Breeding]\nEnabled = " + enabled + "\nMaxCreatures = 12\nFedDuration = 100\n"))
        {
            PrefabManager.RaiseVanillaPrefabsAvailable();

            Procreation procreation = world.Bear.GetComponent<Procreation>();
            Assert.Same(world.Bear, procreation.m_offspring);
            Assert.Equal(maxCreatures, procreation.m_maxCreatures);
            Assert.Equal(fedDuration, world.Bear.GetComponent<Tameable>().m_fedDuration);
        }
    }

    [Theory]
    [InlineData(true, 2)]
    [InlineData(false, 0)]
    public void DebugLogsTamedBearsOfThePrefabOnlyAndAtMostOncePer20Seconds(bool debug, int lines)
    {
        using (World world = new World("[Breeding]\nDebugLog = " + debug + "\n"))
        {
            PrefabManager.RaiseVanillaPrefabsAvailable();
            // A tamed bear, an untamed bear and a tamed wolf; only the tamed bear should log.
            Program.Spawn(world.Bear, true);
            Program.Spawn(world.Bear, false);
            Program.Spawn(world.Wolf, true);

            Program.Run(30f);

            // Thirty seconds at most one line per 20 seconds gives two lines; pair=2 and total=2
            // match the two bears spawned.
            Assert.Equal(lines, Regex.Matches(world.Log.ToString(), @"\[Breeding\] Bjorn: .*love=0/5 .*pair=2 total=2/30").Count);
            Assert.DoesNotContain("[Breeding] Wolf", world.Log.ToString());
        }
    }
}

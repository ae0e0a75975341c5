/*
 * Checks how BearBabySizer scales tamed bears: each test builds a World from config text, raises
 * the prefabs-available event, spawns from world.Bear and steps one-second frames. A cub starts at
 * BabyScale, reaches 1 after GrowTime and then loses the sizer; a minute-old bear keeps full size
 * with no stamp; a stamped bear resumes.
 */
using Jotunn.Managers;
using TameableBears;
using UnityEngine;
using Xunit;

public class BearBabySizerTests
{
    private static long Stamp(GameObject bear) { return bear.GetComponent<ZNetView>().GetZDO().GetLong("bear_baby_start", 0L); }

    /// <summary>
    /// BabyScale 0 comes out as 0.05. The scale is exactly BabyScale after the first frame and
    /// halfway after 50 more, so growth counts from that frame: 0.3 + 0.7 × 50/100 = 0.65.
    /// </summary>
    [Theory]
    [InlineData("0.3", 0.3f)]
    [InlineData("0", 0.05f)]
    public void ACubSpawnsAtBabyScaleAndGrowsWhileAnOlderBearKeepsFullSize(string babyScale, float scale)
    {
        using (World world = new World("[Appearance]\nBabyScale = " + babyScale + "\n[Growth]\nGrowTime = 100\n"))
        {
            PrefabManager.RaiseVanillaPrefabsAvailable();
            // a tamed bear loaded from a save, spawned a minute ago
            GameObject adult = Program.Spawn(world.Bear, true);
            adult.GetComponent<ZNetView>().GetZDO().Set("spawntime", ZNet.instance.GetTime().AddSeconds(-60).Ticks);
            GameObject cub = Program.Spawn(world.Bear, true);

            Program.Run(1f);
            Assert.Equal(scale, cub.transform.localScale.x, 3);
            Assert.Null(adult.GetComponent<BearBabySizer>());
            Program.Run(50f);
            Assert.Equal(scale + (1f - scale) / 2f, cub.transform.localScale.x, 3);
            Program.Run(50f);

            Assert.Equal(1f, cub.transform.localScale.x);
            Assert.Null(cub.GetComponent<BearBabySizer>());
            Assert.Equal(1f, adult.transform.localScale.x);
            Assert.Equal(0L, Stamp(adult));
        }
    }

    [Fact]
    public void ABearCarryingTheStampResumesFromIt()
    {
        using (World world = new World("[Growth]\nGrowTime = 100\n"))
        {
            PrefabManager.RaiseVanillaPrefabsAvailable();
            GameObject bear = Program.Spawn(world.Bear, true);
            long stamp = ZNet.instance.GetTime().AddSeconds(-49).Ticks;
            bear.GetComponent<ZNetView>().GetZDO().Set("bear_baby_start", stamp);

            Program.Run(1f);

            // The stamp is 49 s old, and one frame makes it 50 of 100 s, so 0.65 is 0.3 + 0.7 ×
            // 0.5, the default BabyScale acting as 0.3.
            Assert.Equal(0.65f, bear.transform.localScale.x, 3);
            Assert.Equal(stamp, Stamp(bear));
        }
    }
}

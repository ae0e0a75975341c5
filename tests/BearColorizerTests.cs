/*
 * Checks the colour roll and recolouring through the bear_variant code read back from the ZDO: 1
 * Cinnamon, 2 Black, 3 White, 4 natural, and 0 when nothing was written. Each test builds a World
 * from config text and one tamed cub; a chance of 1 picks its colour and all-zero chances give 4.
 * The recolouring works on the cub's own copies, since the prefab keeps the same fur texture with
 * natural texels.
 */
using System;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

public class BearColorizerTests
{
    // a natural, a Cinnamon and a White first fur texel: target x (0.45 + 0.55 x luminance), alpha kept
    private static readonly Color32 Natural = new Color32(100, 60, 20, 200), Cinnamon = new Color32(94, 53, 33, 200), White = new Color32(147, 147, 148, 200);

    /// <summary>
    /// Edits made in beforeFirstFrame land after Spawn's Awake but before the first one-second
    /// frame, which is when the tests expect the colour to be settled.
    /// </summary>
    private static GameObject Cub(World world, Action<ZDO> beforeFirstFrame = null)
    {
        PrefabManager.RaiseVanillaPrefabsAvailable();
        GameObject cub = Program.Spawn(world.Bear, true);
        if (beforeFirstFrame != null) beforeFirstFrame(cub.GetComponent<ZNetView>().GetZDO());
        Program.Run(1f);
        return cub;
    }

    private static int Code(GameObject bear) { return bear.GetComponent<ZNetView>().GetZDO().GetInt("bear_variant", 0); }
    private static Material[] Materials(GameObject bear) { return bear.GetComponent<Renderer>().sharedMaterials; }
    private static Color32 FurTexel(GameObject bear) { return ((Texture2D)Materials(bear)[0].mainTexture).GetPixels32()[0]; }

    [Fact]
    public void ACubRollsAndIsRecolouredWhileAGrownBearStaysNatural()
    {
        using (World world = new World("[Bear Colors]\nCinnamonChance = 1\n"))
        {
            PrefabManager.RaiseVanillaPrefabsAvailable();
            GameObject adult = Program.Spawn(world.Bear, false);
            Program.Run(60f);
            adult.GetComponent<Tameable>().Tame();
            GameObject cub = Cub(world);
            Program.Run(200f);

            Assert.Equal(1, Code(cub));
            Assert.Equal(Cinnamon, FurTexel(cub));
            // Each channel is target × 255 × a brightness factor: about 0.595 for the first texel
            // gives 94, 53, 33, and about 0.81 for this brighter one gives 128, 72, 45, with alpha
            // 255 kept.
            Assert.Equal(new Color32(128, 72, 45, 255), ((Texture2D)Materials(cub)[0].mainTexture).GetPixels32()[1]);
            Assert.Equal(new Color(0.9f, 0.6f, 0.1f), Materials(cub)[1].color);
            Assert.Equal(0, Code(adult));
            Assert.Equal(Natural, FurTexel(adult));
            Assert.Same(world.Fur, Materials(world.Bear)[0].mainTexture);
            Assert.Equal(Natural, world.Fur.GetPixels32()[0]);
        }
    }

    /// <summary>
    /// With -1 and 1 the result is 2: a negative Cinnamon chance never hits, leaving Black's 1.
    /// </summary>
    [Theory]
    [InlineData("1", "0", "0", 1)]
    [InlineData("0", "1", "0", 2)]
    [InlineData("-1", "1", "0", 2)]
    [InlineData("0", "0", "1", 3)]
    [InlineData("0", "0", "0", 4)]
    public void TheChancesStackCinnamonBlackWhite(string cinnamon, string black, string white, int code)
    {
        using (World world = new World("[Bear Colors]\nCinnamonChance = " + cinnamon + "\nBlackChance = " + black + "\nWhiteChance = " + white + "\n"))
        {
            Assert.Equal(code, Code(Cub(world)));
        }
    }

    /// <summary>
    /// Code 9 lies outside 1 to 4, so it is replaced by a fresh roll, as any stored code is under
    /// ResetColors; CinnamonChance 1 makes that roll 1.
    /// </summary>
    [Theory]
    [InlineData(3, false, 3)]
    [InlineData(4, false, 4)]
    [InlineData(9, false, 1)]
    [InlineData(3, true, 1)]
    public void AStoredCodeIsAppliedWithoutARollUnlessOutOfRangeOrReset(int stored, bool reset, int code)
    {
        using (World world = new World("[Bear Colors]\nCinnamonChance = 1\nResetColors = " + reset + "\n"))
        {
            GameObject cub = Cub(world, zdo => zdo.Set("bear_variant", stored));

            Assert.Equal(code, Code(cub));
            Assert.Equal(code == 1 ? Cinnamon : code == 3 ? White : Natural, FurTexel(cub));
        }
    }

    /// <summary>
    /// " white " still selects the White fur, yet the stored code stays the rolled 4, so the force
    /// never reaches the ZDO. "Purple" matches nothing, and the normal roll gives 1.
    /// </summary>
    [Theory]
    [InlineData(" white ", "0", 4)]
    [InlineData("Purple", "1", 1)]
    public void ForceVariantOverridesInMemoryAndAnUnknownNameRollsNormally(string force, string cinnamon, int code)
    {
        using (World world = new World("[Bear Colors]\nForceVariant = " + force + "\nCinnamonChance = " + cinnamon + "\n"))
        {
            GameObject cub = Cub(world);

            Assert.Equal(code, Code(cub));
            Assert.Equal(code == 4 ? White : Cinnamon, FurTexel(cub));
        }
    }

    /// <summary>
    /// A stamp 2000 s old marks a grown bear, which, like a disabled colorizer, gets no code and
    /// keeps natural fur.
    /// </summary>
    [Theory]
    [InlineData(false, 0)]
    [InlineData(true, 2000)]
    public void NothingIsWrittenWhenDisabledOrForAGrownBear(bool enabled, int stampAge)
    {
        using (World world = new World("[Bear Colors]\nEnabled = " + enabled + "\nCinnamonChance = 1\n"))
        {
            GameObject bear = Cub(world, zdo => { if (stampAge > 0) zdo.Set("bear_baby_start", ZNet.instance.GetTime().AddSeconds(-stampAge).Ticks); });

            Assert.Equal(0, Code(bear));
            Assert.Equal(Natural, FurTexel(bear));
        }
    }

    /// <summary>
    /// Flat puts the Cinnamon target on the fur material's colour and leaves its texels natural.
    /// TintEyes also gives that target to the eye material.
    /// </summary>
    [Theory]
    [InlineData("Flat", false)]
    [InlineData("Texture", true)]
    public void FlatTintsTheMaterialColourAndTintEyesTakesTheEyesToo(string mode, bool tintEyes)
    {
        using (World world = new World("[Bear Colors]\nCinnamonChance = 1\nTintMode = " + mode + "\nTintEyes = " + tintEyes + "\n"))
        {
            GameObject cub = Cub(world);
            Color target = new Color(0.62f, 0.35f, 0.22f);

            Assert.Equal(mode == "Flat" ? target : Color.white, Materials(cub)[0].color);
            Assert.Equal(mode == "Flat" ? Natural : Cinnamon, FurTexel(cub));
            Assert.Equal(tintEyes ? target : new Color(0.9f, 0.6f, 0.1f), Materials(cub)[1].color);
        }
    }
}

/*
 * Checks the plug-in's load and its reaction to the vanilla-prefabs event. It should bind the
 * config and patch Procreate, and copy the wolf's food and taming setup onto the bear. It should
 * choose Bjorn over Bear and warn when the wolf's parts are absent. It should leave a bear that
 * already has a Tameable mostly alone, and stop reacting once destroyed.
 */
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using TameableBears;
using UnityEngine;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadBindsTheConfigFileAndMakesTheBearTameableLikeTheWolf()
    {
        // GrowTime is absent from the text, so 1800 is its default; the "#" line is a config
        // comment.
        using (World world = new World("# settings\n[Appearance]\nBabyScale = 0.5\n[Growth]\nDebugLog = true\n"))
        {
            Assert.Equal(0.5f, BearBabySizer.BabyScale.Value);
            Assert.True(BearBabySizer.DebugLog.Value);
            Assert.Equal(1800f, BearBabySizer.GrowTime.Value);
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(Procreation), "Procreate")).Postfixes, p => p.owner == Plugin.GUID);
            // Nothing is fitted to the bear until the event below is raised.
            Assert.Null(world.Bear.GetComponent<Tameable>());

            PrefabManager.RaiseVanillaPrefabsAvailable();

            MonsterAI wolfAI = world.Wolf.GetComponent<MonsterAI>(), bearAI = world.Bear.GetComponent<MonsterAI>();
            Tameable wolfTameable = world.Wolf.GetComponent<Tameable>(), bearTameable = world.Bear.GetComponent<Tameable>();
            Assert.Equal(wolfAI.m_consumeItems, bearAI.m_consumeItems);
            // Equal in content but separate objects, so changing one prefab's food list leaves the
            // other's unchanged; the same holds for the name lists below.
            Assert.NotSame(wolfAI.m_consumeItems, bearAI.m_consumeItems);
            Assert.Equal(10f, bearAI.m_consumeSearchRange);
            Assert.Equal(1800f, bearTameable.m_tamingTime);
            Assert.Equal(wolfTameable.m_randomStartingName, bearTameable.m_randomStartingName);
            Assert.NotSame(wolfTameable.m_randomStartingName, bearTameable.m_randomStartingName);
        }
    }

    [Theory]
    [InlineData(true, "Bjorn")]
    [InlineData(false, "Bear")]
    public void BjornIsTakenBeforeBear(bool bjornRegistered, string tamed)
    {
        using (World world = new World())
        {
            // A second candidate named Bear with a MonsterAI; the Single call then proves that
            // exactly one prefab besides the wolf gets a BearBabySizer.
            GameObject bear = Program.Prefab("Bear");
            bear.AddComponent<MonsterAI>();
            // Removing Bjorn from the scene's prefab list leaves Bear as the only candidate.
            if (!bjornRegistered) Program.Scene.m_prefabs.Remove(world.Bear);

            PrefabManager.RaiseVanillaPrefabsAvailable();

            Assert.Equal(tamed, Program.Scene.m_prefabs.Single(p => p.name != "Wolf" && p.GetComponent<BearBabySizer>() != null).name);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AMissingWolfOrWolfTameableWarnsAndLeavesTheBearAlone(bool wolfRegistered)
    {
        using (World world = new World())
        {
            // True keeps the wolf but drops its Tameable, and false drops the wolf itself; both
            // should end with the same warning and an unchanged bear.
            if (wolfRegistered) UnityEngine.Object.DestroyImmediate(world.Wolf.GetComponent<Tameable>());
            else Program.Scene.m_prefabs.Remove(world.Wolf);

            PrefabManager.RaiseVanillaPrefabsAvailable();

            Assert.Contains("[Warning:HeyBooBoo!] Missing", world.Log.ToString());
            Assert.Empty(world.Bear.GetComponent<MonsterAI>().m_consumeItems);
            Assert.Null(world.Bear.GetComponent<Tameable>());
        }
    }

    [Fact]
    public void ABearWithItsOwnTameableGetsTheFoodSettingsOnly()
    {
        using (World world = new World())
        {
            Tameable own = world.Bear.AddComponent<Tameable>();
            own.m_fedDuration = 42f;

            PrefabManager.RaiseVanillaPrefabsAvailable();

            // The food list is still filled with two items. The bear's own Tameable keeps its 42,
            // and no breeding, size or colour components are added.
            Assert.Equal(2, world.Bear.GetComponent<MonsterAI>().m_consumeItems.Count);
            Assert.Equal(42f, own.m_fedDuration);
            Assert.Null(world.Bear.GetComponent<Procreation>());
            Assert.Null(world.Bear.GetComponent<BearBabySizer>());
            Assert.Null(world.Bear.GetComponent<BearColorizer>());
        }
    }

    [Fact]
    public void UnloadStopsListeningForThePrefabs()
    {
        using (World world = new World())
        {
            UnityEngine.Object.Destroy(world.Plugin);
            // Unity's Destroy is deferred, so stepping a zero-length frame completes it before the
            // event is raised.
            Time.Step(0f);

            PrefabManager.RaiseVanillaPrefabsAvailable();

            Assert.Null(world.Bear.GetComponent<Tameable>());
        }
    }
}

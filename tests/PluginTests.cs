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
        using (World world = new World("# settings\n[Appearance]\nBabyScale = 0.5\n[Growth]\nDebugLog = true\n"))
        {
            Assert.Equal(0.5f, BearBabySizer.BabyScale.Value);
            Assert.True(BearBabySizer.DebugLog.Value);
            Assert.Equal(1800f, BearBabySizer.GrowTime.Value);
            Assert.Contains(Harmony.GetPatchInfo(AccessTools.Method(typeof(Procreation), "Procreate")).Postfixes, p => p.owner == Plugin.GUID);

            PrefabManager.RaiseVanillaPrefabsAvailable();

            MonsterAI wolfAI = world.Wolf.GetComponent<MonsterAI>(), bearAI = world.Bear.GetComponent<MonsterAI>();
            Tameable wolfTameable = world.Wolf.GetComponent<Tameable>(), bearTameable = world.Bear.GetComponent<Tameable>();
            Assert.Equal(wolfAI.m_consumeItems, bearAI.m_consumeItems);
            Assert.NotSame(wolfAI.m_consumeItems, bearAI.m_consumeItems);
            Assert.Equal(10f, bearAI.m_consumeSearchRange);
            Assert.Equal(1800f, bearTameable.m_tamingTime);
            Assert.Equal(wolfTameable.m_randomStartingName, bearTameable.m_randomStartingName);
            Assert.NotSame(wolfTameable.m_randomStartingName, bearTameable.m_randomStartingName);
        }
    }
}

// The host's part for the tests, as example/ plays it: the game's scene with a wolf and a bear prefab, the
// plug-in loaded as the loader loads it with the given config text, and the console output it prints.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jotunn.Managers;
using TameableBears;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal sealed class World : IDisposable
{
    public readonly ZNetScene Scene;
    public readonly GameObject Wolf, Bear;
    public readonly Texture2D Fur = new Texture2D(2, 1, TextureFormat.RGBA32, false);
    public readonly StringWriter Log = new StringWriter();
    private readonly TextWriter m_console = Console.Out;
    private readonly Plugin m_plugin;

    public World(string config = "")
    {
        Console.SetOut(Log);
        new GameObject("_ZNet").AddComponent<ZNet>();
        Scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();

        Wolf = Prefab("Wolf");
        MonsterAI wolfAI = Wolf.AddComponent<MonsterAI>();
        wolfAI.m_consumeItems = new List<ItemDrop> { Prefab("RawMeat").AddComponent<ItemDrop>(), Prefab("DeerMeat").AddComponent<ItemDrop>() };
        wolfAI.m_consumeRange = 2f;
        wolfAI.m_consumeSearchRange = 10f;
        wolfAI.m_consumeSearchInterval = 10f;
        Tameable wolfTameable = Wolf.AddComponent<Tameable>();
        wolfTameable.m_tamingTime = 1800f;
        wolfTameable.m_fedDuration = 600f;
        wolfTameable.m_randomStartingName = new List<string> { "Fenrir", "Skoll" };
        Procreation wolfProc = Wolf.AddComponent<Procreation>();
        wolfProc.m_updateInterval = 10f;
        wolfProc.m_maxCreatures = 4;
        wolfProc.m_requiredLovePoints = 4;

        Bear = Prefab("Bjorn");
        Bear.AddComponent<MonsterAI>();
        Fur.SetPixels32(new[] { new Color32(100, 60, 20, 200), new Color32(200, 160, 120, 255) });
        Bear.AddComponent<Renderer>().sharedMaterials = new[]
        {
            new Material { name = "BearFur", mainTexture = Fur },
            new Material { name = "BearEyes", color = new Color(0.9f, 0.6f, 0.1f) }
        };

        Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
        File.WriteAllText(Path.Combine("BepInEx", "config", Plugin.GUID + ".cfg"), config);
        m_plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        prefab.AddComponent<ZNetView>();
        Scene.m_prefabs.Add(prefab);
        return prefab;
    }

    public GameObject Spawn(GameObject prefab, bool tamed)
    {
        GameObject spawned = UnityEngine.Object.Instantiate(prefab);
        spawned.SetActive(true);
        if (tamed) spawned.GetComponent<Tameable>().Tame();
        return spawned;
    }

    // one frame a second
    public void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += 1f) Time.Step(1f);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(m_plugin);
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Component>().Select(c => c.gameObject).Distinct()) go.SetActive(false);
        Time.Step(0f);
        Console.SetOut(m_console);
    }
}

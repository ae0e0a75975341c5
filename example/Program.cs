// Plays the loader's and the game's part: builds a wolf and a bear prefab, loads the plug-in as BepInEx does,
// tames a grown wild bear and three cubs born to it, and steps frames until the cubs are grown.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using TameableBears;
using UnityEngine;

public static class Program
{
    public static ZNetScene Scene;

    private static void Main()
    {
        GameObject bear = CreateScene();
        // the loader adds the plug-in, then the prefabs arrive
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        PrefabManager.RaiseVanillaPrefabsAvailable();

        Tameable tameable = bear.GetComponent<Tameable>();
        Procreation proc = bear.GetComponent<Procreation>();
        Console.WriteLine($"Bjorn: food={bear.GetComponent<MonsterAI>().m_consumeItems.Count} fedDuration={tameable?.m_fedDuration}"
            + (proc == null ? " no procreation" : $" procreation: interval={proc.m_updateInterval} maxCreatures={proc.m_maxCreatures} totalRange={proc.m_totalCheckRange}"
            + $" partnerRange={proc.m_partnerCheckRange} chance={proc.m_pregnancyChance} lovePoints={proc.m_requiredLovePoints} pregnancy={proc.m_pregnancyDuration} offspring={proc.m_offspring.name}"));

        // a wild bear, tamed by a player a minute after it spawned
        List<GameObject> bears = new List<GameObject> { Spawn(bear, false) };
        Run(60f);
        bears[0].GetComponent<Tameable>().Tame();
        // cubs are born tamed, from the bear's own offspring prefab
        GameObject offspring = proc != null ? proc.m_offspring : bear;
        for (int i = 0; i < 3; i++) bears.Add(Spawn(offspring, true));

        float growTime = BearBabySizer.GrowTime.Value;
        Run(1f);
        PrintScales("at birth", bears);
        Run(growTime / 2f - 1f);
        PrintScales("at half GrowTime", bears);
        Run(growTime / 2f + 60f);
        PrintScales("grown", bears);

        for (int i = 0; i < bears.Count; i++)
        {
            Material[] materials = bears[i].GetComponent<Renderer>().sharedMaterials;
            Color32[] texels = ((Texture2D)materials[0].mainTexture).GetPixels32();
            Console.WriteLine($"{Label(i)}: fur {string.Join(" ", texels.Take(2))}  eyes {materials[1].color}");
        }
    }

    // the game's part: ZNet, ZNetScene and the "Wolf" and "Bjorn" prefabs registered with it; returns the bear
    public static GameObject CreateScene()
    {
        new GameObject("_ZNet").AddComponent<ZNet>();
        Scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();

        GameObject wolf = Prefab("Wolf");
        MonsterAI wolfAI = wolf.AddComponent<MonsterAI>();
        wolfAI.m_consumeItems = new List<ItemDrop> { Prefab("RawMeat").AddComponent<ItemDrop>(), Prefab("DeerMeat").AddComponent<ItemDrop>() };
        wolfAI.m_consumeRange = 2f;
        wolfAI.m_consumeSearchRange = 10f;
        wolfAI.m_consumeSearchInterval = 10f;
        Tameable wolfTameable = wolf.AddComponent<Tameable>();
        wolfTameable.m_tamingTime = 1800f;
        wolfTameable.m_fedDuration = 600f;
        wolfTameable.m_randomStartingName = new List<string> { "Fenrir", "Skoll", "Hati" };
        Procreation wolfProc = wolf.AddComponent<Procreation>();
        wolfProc.m_updateInterval = 10f;
        wolfProc.m_totalCheckRange = 10f;
        wolfProc.m_maxCreatures = 4;
        wolfProc.m_partnerCheckRange = 3f;
        wolfProc.m_pregnancyChance = 0.33f;
        wolfProc.m_pregnancyDuration = 10f;
        wolfProc.m_requiredLovePoints = 4;

        GameObject bear = Prefab("Bjorn");
        bear.AddComponent<MonsterAI>();
        Texture2D fur = new Texture2D(4, 1, TextureFormat.RGBA32, false) { name = "bear_fur" };
        fur.SetPixels32(new[] { new Color32(100, 60, 20, 200), new Color32(200, 160, 120, 255), new Color32(70, 45, 25, 255), new Color32(150, 110, 70, 255) });
        bear.AddComponent<Renderer>().sharedMaterials = new[]
        {
            new Material { name = "BearFur", mainTexture = fur },
            new Material { name = "BearEyes", color = new Color(0.9f, 0.6f, 0.1f) }
        };
        return bear;
    }

    public static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        prefab.AddComponent<ZNetView>();
        Scene.m_prefabs.Add(prefab);
        return prefab;
    }

    // a birth or a player's taming leaves the creature tamed
    public static GameObject Spawn(GameObject prefab, bool tamed)
    {
        GameObject spawned = UnityEngine.Object.Instantiate(prefab);
        spawned.SetActive(true);
        if (tamed) spawned.GetComponent<Tameable>().Tame();
        return spawned;
    }

    // one frame a second
    public static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += 1f) Time.Step(1f);
    }

    private static void PrintScales(string when, List<GameObject> bears)
    {
        Console.WriteLine($"t={Time.time:F0}s {when}: " + string.Join("  ", bears.Select((b, i) => Label(i) + " " + b.transform.localScale.x.ToString("F2"))));
    }

    private static string Label(int i) { return i == 0 ? "adult" : "cub" + i; }
}

// The host's part for the tests: example/'s scene with its wolf and bear prefabs, the plug-in loaded as the loader
// loads it with the given config text, and the console output it prints.
using System;
using System.IO;
using System.Linq;
using Jotunn.Managers;
using TameableBears;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal sealed class World : IDisposable
{
    public readonly GameObject Wolf, Bear;
    public readonly Texture2D Fur;
    public readonly StringWriter Log = new StringWriter();
    private readonly TextWriter m_console = Console.Out;
    public readonly Plugin Plugin;

    public World(string config = "")
    {
        Console.SetOut(Log);
        Bear = Program.CreateScene();
        Wolf = Program.Scene.m_prefabs.Find(p => p.name == "Wolf");
        Fur = (Texture2D)Bear.GetComponent<Renderer>().sharedMaterials[0].mainTexture;

        Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
        File.WriteAllText(Path.Combine("BepInEx", "config", Plugin.GUID + ".cfg"), config);
        Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(Plugin);
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Component>().Select(c => c.gameObject).Distinct()) go.SetActive(false);
        Time.Step(0f);
        Console.SetOut(m_console);
    }
}

// The scene setup the tests share: a reset engine with empty unit pools, and for a client the main camera and the prefabs.
using System.Linq;
using System.Reflection;
using UnityEngine;

static class TestScene
{
    /// <summary>Resets the engine and drops the static pools, whose entities the reset destroyed.</summary>
    public static void Reset()
    {
        PlayerLoop.Reset();
        foreach (var pool in typeof(Pool.Pools).GetFields(BindingFlags.NonPublic | BindingFlags.Static)) pool.SetValue(null, null);
    }

    /// <summary>Reset, then what a client's scene holds: the orthographic main camera with its viewport controller, and the prefabs.</summary>
    public static void Client()
    {
        Reset();
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<ViewportControllerDesktop>();
        ClientPrefabs.Build(new GameObject("PrefabManager").AddComponent<PrefabManager>());
    }

    /// <summary>A preset whose terrain is open round the origin (its blobs lie far off) and that hands out no food, not even round a new fungi, so
    /// spawns near the origin don't depend on the random terrain.</summary>
    public static ModPreset OpenPreset()
    {
        var preset = new ModPreset();
        preset.Terrain.Nodes = Enumerable.Repeat(new Vector3(900, 900, 0), 64).ToArray();
        preset.Terrain.CurrentRadius = 50;
        preset.Terrain.MaxRadius = 64;
        preset.DistOptions.targetEnergyPerFungi = 0;
        preset.DistOptions.approxSpawnBoost = 0;
        return preset;
    }
}

// The scene setup the tests share: a reset engine with empty unit pools, and for a client the main camera and the prefabs.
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
}

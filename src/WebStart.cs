using UnityEngine;

/// <summary>
/// Creates what the web flavour's scene holds: the main camera with its viewport controller, the
/// prefab registry with its prefabs, the options and the WebClient object that the page calls.
/// </summary>
public static class WebStart
{
    public static WebClient Create()
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<ViewportControllerDesktop>();

        var prefabs = new GameObject("PrefabManager").AddComponent<PrefabManager>();
        ClientPrefabs.Build(prefabs);
        var tip = new GameObject("IngameTipWeb");
        tip.SetActive(false);
        tip.transform.SetParent(prefabs.transform);
        tip.AddComponent<IngameTipWeb>();
        prefabs.IngameTipPrefabWeb = tip;

        new GameObject("GameOptionsInitializer").AddComponent<GameOptionsInitializer>();
        return new GameObject("WebClient").AddComponent<WebClient>();
    }
}

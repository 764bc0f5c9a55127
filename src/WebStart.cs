using UnityEngine;

/// <summary>
/// Creates what the web flavour's scene holds: the main camera with its viewport controller, the
/// prefab registry with its prefabs, the audio manager with its sound templates, the options and the
/// WebClient object that the page calls.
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

        // The sound templates lie under an inactive holder, as prefabs lie outside the scene.
        var templates = new GameObject("AudioPrefabs");
        templates.SetActive(false);
        var sound = new GameObject("Sound");
        sound.transform.SetParent(templates.transform);
        sound.AddComponent<Audio.SlicedSound>().AudioSource = sound.AddComponent<AudioSource>();
        var transportSound = new GameObject("TransportSound");
        transportSound.transform.SetParent(templates.transform);
        transportSound.AddComponent<AudioSource>();
        var audio = new GameObject("AudioManager");
        audio.SetActive(false);
        var audioManager = audio.AddComponent<Audio.AudioManager>();
        audioManager.SoundPrefab = sound;
        audioManager.TransportSoundPrefab = transportSound;
        audio.SetActive(true);

        new GameObject("GameOptionsInitializer").AddComponent<GameOptionsInitializer>();
        return new GameObject("WebClient").AddComponent<WebClient>();
    }
}

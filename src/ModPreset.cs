/*
 * Bundles the terrain, mod and distributor option messages into one serializable preset that
 * JsonUtility writes and reads as pretty-printed JSON. Presets opened from disk through
 * OpenCustomFile are flagged Custom and get a trailing "*" on their preset name, which sets them
 * apart from built-in presets in a list.
 */
using System.IO;
using UnityEngine;

[System.Serializable]
public class ModPreset
{
    public Network.Commands.TerrainOptionsMsg Terrain = new Network.Commands.TerrainOptionsMsg();
    public Network.Commands.ModOptionsMsg ModOptions = new Network.Commands.ModOptionsMsg();
    public Distributor.DistributorOptions DistOptions = new Distributor.DistributorOptions();

    public bool Custom = false;

    public string ToJSON()
    {
        return JsonUtility.ToJson(this, true);
    }

    public static ModPreset FromJSON(string json)
    {
        return JsonUtility.FromJson<ModPreset>(json);
    }

    public static ModPreset OpenCustomFile(string path)
    {
        ModPreset preset = ModPreset.FromJSON(File.ReadAllText(path));
        preset.Custom = true;
        preset.ModOptions.ServerPresetName += "*";
        return preset;
    }

    public void SaveTo(string path)
    {
        File.WriteAllText(path, this.ToJSON());
    }
}

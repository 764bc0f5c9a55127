/*
 * Gathers the presets offered to the player and saves edited ones. The list holds the built-in
 * presets from the Resources asset "Mods/Default", followed by every JSON preset in the "mods"
 * folder under persistent data, and that folder is created first if absent.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ModPresetManager
{
    public static string CustomPresetDirectory
    {
        get
        {
            return Path.Combine(Application.persistentDataPath, "mods");
        }
    }

    [System.Serializable]
    public class PresetList
    {
        public List<ModPreset> Presets = new List<ModPreset>();

    }

    /// <summary>
    /// Each *.json file is parsed through ModPreset.OpenCustomFile, so every one comes back marked
    /// Custom with "*" on its name. Results collect in a local list first; if any file fails to
    /// read or parse, the exception propagates and appendTo receives nothing. With a null appendTo
    /// the files are still read but discarded.
    /// </summary>
    public static void ListPresets(List<ModPreset> appendTo, string folder)
    {
        List<ModPreset> customPresets = new List<ModPreset>();

        DirectoryInfo dir = new DirectoryInfo(folder);
        foreach (var file in dir.GetFiles("*.json"))
        {
            customPresets.Add(ModPreset.OpenCustomFile(file.FullName));
        }

        if (appendTo != null)
            appendTo.AddRange(customPresets);
    }

    public static ModPreset DefaultPreset()
    {
        return new ModPreset();
    }

    public static List<ModPreset> ListPresets()
    {
        // Ensure that the folder exists
        if (!Directory.Exists(CustomPresetDirectory))
        {
            Directory.CreateDirectory(CustomPresetDirectory);
        }

        // Try read presets from the asset
        PresetList presets;
        // When the asset is absent, a single default preset is used and also written as
        // Default.json under Application.dataPath/Resources/Mods, creating that folder if needed.
        if (Resources.Load<TextAsset>("Mods/Default") == null) {
            // The presets doesn't exists, create the asset
            presets = new PresetList();
            presets.Presets.Add(new ModPreset());
            string foldename = Path.Combine(Application.dataPath, "Resources", "Mods");
            Debug.Log(foldename);
            if (!Directory.Exists(foldename))
            {
                Directory.CreateDirectory(foldename);
            }
            File.WriteAllText(foldename + Path.DirectorySeparatorChar + "Default.json", JsonUtility.ToJson(presets, true));
            Debug.Log("Preset asset couldn't be found! Created default presets file");
        } else {
            presets = JsonUtility.FromJson<PresetList>(Resources.Load<TextAsset>("Mods/Default").text);
        }

        // Append custom presets
        ListPresets(presets.Presets, CustomPresetDirectory);

        return presets.Presets;
    }

    public static void SavePreset(ModPreset preset)
    {
        if (string.IsNullOrEmpty(preset.ModOptions.ServerPresetName))
        {
            Debug.LogError("Preset name is empty!");
            return;
        }
        
        // The file name is the preset name plus ".json", so saving under an existing name
        // overwrites that file.
        preset.SaveTo(Path.Combine(CustomPresetDirectory, preset.ModOptions.ServerPresetName + ".json"));
    }
}

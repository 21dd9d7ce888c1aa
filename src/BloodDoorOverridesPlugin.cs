/*
 * Loads per-level blood door override definitions from JSON files and answers lookups for them at
 * runtime. On load it binds the spawn-attempt config, applies every Harmony patch in the assembly,
 * then reads each top-level .json file in the override subfolder of the MTFO custom path into a
 * table keyed by level layout ID. The patch classes later call TryGetBloodDoorOverride with a
 * door's layout, zone, layer and dimension to decide whether to take over that door.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using GTFO.API;
using GTFOImprovedBloodDoors.Data;
using HarmonyLib;
using MTFO.API;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace GTFOImprovedBloodDoors;

[BepInPlugin(GUID, MOD_NAME, VERSION)]
[BepInDependency("dev.gtfomodding.gtfo-api", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.dak.MTFO", BepInDependency.DependencyFlags.HardDependency)]
public class BloodDoorOverridesPlugin : BasePlugin
{
    public const string GUID = "dev.Fenvaren.gtfo.GTFOImprovedBloodDoors";
    public const string MOD_NAME = "ImprovedBloodDoors";
    public const string VERSION = "0.3.0";
    public const string CUSTOM_SUBFOLDER = "ImprovedBloodDoors";
    /// <summary>
    /// Keyed by the plugin GUID; PatchAll in Load uses it to apply every [HarmonyPatch] class in
    /// this assembly, including the door and level-generation patches.
    /// </summary>
    private static readonly Harmony _harmony = new Harmony(GUID);

    /// <summary>
    /// Filled once in Load and only read afterwards; Add throws on a second file with the same
    /// LevelLayoutID, so the catch logs that file as failed and skips it.
    /// </summary>
    private static readonly Dictionary<uint, BloodDoorOverrideData> OverrideDefinitions
        = new Dictionary<uint, BloodDoorOverrideData>();

    internal static ManualLogSource L;

    /// <summary>
    /// Each weighted roll for door enemies and room enemies reads this value into its own counter,
    /// so each list gets the full cap.
    /// </summary>
    public static ConfigEntry<int> MAX_SPAWN_ATTEMPTS;

    public override void Load()
    {
        L = Log;
        MAX_SPAWN_ATTEMPTS = Config.Bind("Base Config", "Max Spawn Attempts", 200,
                                         "How many enemies the blood door will attempt to spawn (independent cap for both the enemies next to the door and the enemies in the room)");

        _harmony.PatchAll(Assembly.GetExecutingAssembly());

        if (MTFOPathAPI.HasCustomPath)
        {
            var bloodDoorOverridesFolderPath = Path.Combine(MTFOPathAPI.CustomPath, CUSTOM_SUBFOLDER);
            // A missing folder is only created, so nothing is loaded that session and the total
            // count is not logged.
            if (!Directory.Exists(bloodDoorOverridesFolderPath))
            {
                Directory.CreateDirectory(bloodDoorOverridesFolderPath);
            }
            else
            {
                foreach (var bloodDoorJson in Directory.EnumerateFiles(bloodDoorOverridesFolderPath, "*.json", SearchOption.TopDirectoryOnly))
                {
                    // A read, parse or duplicate-key failure skips only this file and logs its
                    // message, so the remaining files still load.
                    try
                    {
                        var bloodOverride = JsonSerializer.Deserialize<BloodDoorOverrideData>(File.ReadAllText(bloodDoorJson), GTFO.API.JSON.JsonSerializer.DefaultSerializerSettings);
                        OverrideDefinitions.Add(bloodOverride.LevelLayoutID, bloodOverride);
                    }
                    catch (Exception ex)
                    {
                        Log.LogError($"Failed to read from file {bloodDoorJson}. {ex.Message}");
                    }
                }

                Log.LogInfo($"Loaded a total of {OverrideDefinitions.Count} blood door overrides");
            }
        }

        L.LogInfo("Loaded Improved Blood Doors!");
    }

    public static bool TryGetBloodDoorOverride(uint levelLayoutId,
                                               GameData.eLocalZoneIndex localIndex,
                                               LevelGeneration.LG_LayerType layer,
                                               eDimensionIndex dimensionIndex,
                                               out BloodDoorOverride overrideData)
    {
        // The first entry matching zone, layer and dimension wins; later entries with the same key
        // in the list are never returned.
        if (OverrideDefinitions.TryGetValue(levelLayoutId, out var levelOverrides))
        {
            foreach (var subOverrideData in levelOverrides.BloodDoorOverrides)
            {
                if (subOverrideData.LocalIndex == localIndex
                    && subOverrideData.Layer == layer
                    && subOverrideData.DimensionIndex == dimensionIndex)
                {
                    overrideData = subOverrideData;
                    return true;
                }
            }
        }

        overrideData = null;
        return false;
    }
}

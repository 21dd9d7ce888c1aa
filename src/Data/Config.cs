/*
 * Records that JSON override files deserialize into: one file per level layout, listing door
 * entries keyed by zone, layer and dimension. Suppression defaults to true.
 */
using Enemies;
using GameData;
using LevelGeneration;
using SNetwork;
using System.Collections.Generic;
using System.Text.Json;

namespace GTFOImprovedBloodDoors.Data;

public record BloodDoorOverride(eLocalZoneIndex LocalIndex, LG_LayerType Layer, eDimensionIndex DimensionIndex, WeightedSpawnList EnemiesOnDoor, WeightedSpawnList EnemiesInRoom, bool SuppressVanillaSpawns = true)
{
}

public record BloodDoorOverrideData(uint LevelLayoutID, List<BloodDoorOverride> BloodDoorOverrides)
{
}

/*
 * Takes over blood door spawning for doors that have an override. When the host opens such a door,
 * the door-status prefix sets a shared suppression flag, rolls enemy IDs from the two weighted
 * lists and spawns them along the door and at random points in the room behind it. The original
 * status handler then runs, and its Mastermind.SpawnGroup calls are blocked while the flag is set.
 * The postfix clears the flag afterwards. At level build, doors that have an override but no enemy
 * wave get a placeholder wave so the opening path above is reached.
 */
using Agents;
using AIGraph;
using Enemies;
using GameData;
using GTFOImprovedBloodDoors.Data;
using HarmonyLib;
using LevelGeneration;
using SNetwork;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GTFOImprovedBloodDoors;

[HarmonyPatch]
public class BloodDoorPatcher
{
    /// <summary>
    /// Static state shared by three patches, which must run in order: the status prefix sets it,
    /// the SpawnGroup prefix reads it, the status postfix clears it.
    /// </summary>
    private static bool SuppressVanillaBloodDoorSpawns = false;

    [HarmonyPrefix]
    [HarmonyPatch(typeof(LG_SecurityDoor), nameof(LG_SecurityDoor.OnSyncDoorStatusChange))]
    public static bool OnOpenBloodDoor(LG_SecurityDoor __instance, pDoorState state, bool isRecall)
    {
        // what happens when you hit the activation button
        if (__instance.ActiveEnemyWaveData == null || !__instance.ActiveEnemyWaveData.HasActiveEnemyWave)
        {
            return true;
        }

        if (state.status != eDoorStatus.Open_Abnormal_Blood)
        {
            return true;
        }

        // Doors with no matching override fall through to the vanilla behaviour unchanged.
        if (!BloodDoorOverridesPlugin.TryGetBloodDoorOverride(RundownManager.ActiveExpedition.LevelLayoutData, __instance.LinkedToZoneData.LocalIndex, __instance.LinksToLayerType, __instance.Gate.DimensionIndex, out var overrideData))
        {
            return true;
        }

        // Only the host spawns, and only for a live status change, not a recalled one, so clients
        // and recalled states never spawn twice.
        if (SNet.IsMaster && !isRecall)
        {
            SuppressVanillaBloodDoorSpawns = overrideData.SuppressVanillaSpawns;
            BloodDoorOverridesPlugin.L.LogInfo($"Set SuppressVanillaSpawns to {SuppressVanillaBloodDoorSpawns}");

            // The area opposite the progression source is the room the players are opening into.
            AIG_CourseNode spawnRoom = __instance.Gate.GetOppositeArea(__instance.Gate.ProgressionSourceArea).m_courseNode;
            // Starts at the door, moves 1.5 units into that room and 0.3 units up.
            Vector3 baseSpawnPos = __instance.transform.position + (__instance.Gate.CoursePortal.DirectionTowardsNode(spawnRoom) * 1.5f) + (Vector3.up * 0.3f);

            QueueBloodDoorSpawning(spawnRoom, baseSpawnPos, __instance.Gate.GetGateCrossingVec(), overrideData);
        }
        // Always lets the original run; with the flag set, the vanilla group spawns it triggers
        // are cancelled.
        return true;
    }

    [HarmonyPostfix]
    [HarmonyPatch(typeof(LG_SecurityDoor), nameof(LG_SecurityDoor.OnSyncDoorStatusChange))]
    public static void OnBloodDoorOpeningDone(pDoorState state, bool isRecall)
    {
        // Runs after every status change, so the flag never outlives the call that set it.
        if (SuppressVanillaBloodDoorSpawns)
        {
            SuppressVanillaBloodDoorSpawns = false;
            BloodDoorOverridesPlugin.L.LogInfo("Reset SuppressVanillaSpawns to false");
        }
    }

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Mastermind), nameof(Mastermind.SpawnGroup))]
    public static bool DisableBloodDoorSpawns(Vector3 position, AIG_CourseNode node, EnemyGroupType groupType, eEnemyGroupSpawnType spawnType, EnemyGroupDataBlock data, float populationScore, Vector3 spawnOnLineVec, IReplicator targetReplicator)
    {
        if (SuppressVanillaBloodDoorSpawns)
        {
            // Returning false skips the original SpawnGroup entirely.
            return false;
        }
        return true;
    }

    private static void QueueBloodDoorSpawning(AIG_CourseNode spawnRoom, Vector3 baseSpawnPos, Vector3 gateCrossingVec, BloodDoorOverride overrideData)
    {
        var enemiesOnDoor = GetEnemyIdsToSpawn(overrideData.EnemiesOnDoor);
        var enemiesInRoom = GetEnemyIdsToSpawn(overrideData.EnemiesInRoom);
        string enemiesOnDoorLog = string.Join(", ", enemiesOnDoor);
        string enemiesInRoomLog = string.Join(", ", enemiesInRoom);
        BloodDoorOverridesPlugin.L.LogInfo($"Door Spawn enemies count: {enemiesOnDoor.Count}, value {enemiesOnDoorLog}");
        BloodDoorOverridesPlugin.L.LogInfo($"Room Spawn enemies count: {enemiesInRoom.Count}, value {enemiesInRoomLog}");

        var doorSpawnPositions = new List<Vector3>();
        Vector3 doorSpawnBegin = baseSpawnPos - gateCrossingVec / 2f;
        // Two slots per unit of door width; for a crossing vector of length 4 this gives 8 slots,
        // 0.5 apart, from -2 to +1.5 relative to the base point.
        int numSpawnPositions = Mathf.RoundToInt(gateCrossingVec.magnitude * 2f);
        Vector3 doorSpawnStep = Vector3.Normalize(gateCrossingVec) * (gateCrossingVec.magnitude / numSpawnPositions);
        for (int i = 0; i < numSpawnPositions; i++)
        {
            doorSpawnPositions.Add(doorSpawnBegin + (doorSpawnStep * i));
        }

        foreach (var enemyId in enemiesOnDoor)
        {
            // Random direction on the ground plane, giving each enemy a random yaw.
            var rot = Random.insideUnitCircle;
            var spawnRot = Quaternion.LookRotation(new Vector3(rot.x, 0f, rot.y), Vector3.up);

            // Slots are drawn with replacement, so several enemies can share one position.
            var spawnPos = doorSpawnPositions[System.Random.Shared.Next(doorSpawnPositions.Count)];

            EnemyAllocator.Current.SpawnEnemy(enemyId, spawnRoom, AgentMode.Agressive, spawnPos, spawnRot);
        }

        foreach (var enemyId in enemiesInRoom)
        {
            var rot = Random.insideUnitCircle;
            var spawnRot = Quaternion.LookRotation(new Vector3(rot.x, 0f, rot.y), Vector3.up);
            EnemyAllocator.Current.SpawnEnemy(enemyId, spawnRoom, AgentMode.Agressive, spawnRoom.GetRandomPositionInside(), spawnRot);
        }
    }

    private static List<uint> GetEnemyIdsToSpawn(WeightedSpawnList spawnList)
    {
        switch (spawnList.SpawnMethod)
        {
            case SpawnMethod.UseCount:
                return GetEnemyIdsToSpawnFromRandom(spawnList);

            case SpawnMethod.FixedAmount:
                return GetEnemyIdsToSpawnFromFixed(spawnList);
        }
        // Any other spawn method yields no enemies.
        return new List<uint>();
    }

    private static List<uint> GetEnemyIdsToSpawnFromFixed(WeightedSpawnList spawnList)
    {
        List<uint> enemyIds = new List<uint>();
        foreach (var spawnWeight in spawnList.SpawnWeights)
        {
            // This path adds exactly FixedAmount of each ID and ignores the attempt cap and
            // weights.
            for (int i = 0; i < spawnWeight.FixedAmount; i++)
            {
                enemyIds.Add(spawnWeight.EnemyId);
            }
        }
        return enemyIds;
    }

    private static List<uint> GetEnemyIdsToSpawnFromRandom(WeightedSpawnList spawnList)
    {
        int weightSum = 0;
        int maxSpawnAttempts = BloodDoorOverridesPlugin.MAX_SPAWN_ATTEMPTS.Value;
        int amountLeftToSpawn = spawnList.TotalCount;
        foreach (var spawnWeight in spawnList.SpawnWeights)
        {
            // Non-positive weights are left out of the sum here and skipped in the roll below, so
            // both stay consistent.
            if (spawnWeight.Weight <= 0)
            {
                BloodDoorOverridesPlugin.L.LogWarning($"Enemy Id: {spawnWeight.EnemyId} has a weight of 0 or less, which means it cannot be rolled!");
                continue;
            }
            weightSum += spawnWeight.Weight;
        }

        List<uint> enemyIds = new List<uint>();
        if (weightSum <= 0)
        {
            BloodDoorOverridesPlugin.L.LogWarning($"Weight sum was 0 or less, which means there's nothing to roll! Skipping...");
            return enemyIds;
        }

        // Ends when the cost budget is spent or the attempt cap runs out; with TotalCount 10 and
        // every cost 3, it yields 4 enemies (10, 7, 4, 1, -2).
        while (amountLeftToSpawn > 0 && maxSpawnAttempts > 0)
        {
            // With weights 3 and 1 the sum is 4; a roll of 0 to 2 picks the first and a roll of 3
            // picks the second, so every roll picks exactly one enemy.
            int weightRoll = System.Random.Shared.Next(weightSum);
            foreach (var spawnWeight in spawnList.SpawnWeights)
            {
                if (spawnWeight.Weight <= 0)
                    continue;
                weightRoll -= spawnWeight.Weight;
                if (weightRoll < 0)
                {
                    enemyIds.Add(spawnWeight.EnemyId);
                    // The last pick may overshoot the budget, since the remaining amount is only
                    // checked before each roll.
                    amountLeftToSpawn -= spawnWeight.CostToSpawn;
                    break;
                }
            }

            // Counts every roll, which bounds the loop even when costs are zero or negative.
            maxSpawnAttempts--;
        }

        return enemyIds;
    }
}

[HarmonyPatch]
public class LevelGenPatches
{
    /// <summary>
    /// Marks a wave as active while holding no enemy groups, so the door behaves as a blood door
    /// and the override supplies all the enemies.
    /// </summary>
    private static readonly GameData.ActiveEnemyWaveData EmptyData = new GameData.ActiveEnemyWaveData()
    {
        HasActiveEnemyWave = true,
        EnemyGroupInArea = 0,
        EnemyGroupInfrontOfDoor = 0,
        EnemyGroupsInArea = 0,
    };

    [HarmonyPostfix]
    [HarmonyPatch(typeof(LG_BuildGateJob), nameof(LG_BuildGateJob.SetupDoor))]
    public static void SetBloodDoorIfNotAlready(LG_BuildGateJob __instance, UnityEngine.GameObject doorGO, LevelGeneration.iLG_Door_Core __result)
    {
        var door = __result.TryCast<LevelGeneration.LG_SecurityDoor>();
        if (door == null)
            return;

        var localIndex = door.LinkedToZoneData.LocalIndex;
        var layer = door.LinksToLayerType;
        var dimensionIndex = __instance.m_gate.DimensionIndex;

        // Only doors without an active wave are changed; doors that already have one keep their
        // own wave data.
        if (door.ActiveEnemyWaveData == null
            || (door.ActiveEnemyWaveData != null && !door.ActiveEnemyWaveData.HasActiveEnemyWave))
        {
            if (BloodDoorOverridesPlugin.TryGetBloodDoorOverride(RundownManager.ActiveExpedition.LevelLayoutData, localIndex, layer, dimensionIndex, out var overrideData))
            {
                BloodDoorOverridesPlugin.L.LogInfo($"Security Door at LocalIndex {localIndex}, Layer {layer}, and DimensionIndex {dimensionIndex} is not set as a blood door, adding empty ActiveEnemyWaveData...");
                // The lookup's result is unused here; only whether a matching override exists
                // matters.
                door.SetupActiveEnemyWaveData(EmptyData);
            }

        }
    }

}

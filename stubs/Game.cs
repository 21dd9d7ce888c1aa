// Stand-in for the game: the level's doors and gates, its rooms, enemy spawning and the network's master flag.
using AIGraph;
using Agents;
using Enemies;
using GameData;
using SNetwork;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// This stub has only Reality and two dimensions, fewer than the game's enum. Parsing any higher
/// dimension name throws here.
/// </summary>
public enum eDimensionIndex { Reality, Dimension_1, Dimension_2 }

public class ExpeditionData
{
    public uint LevelLayoutData;
}

public static class RundownManager
{
    public static ExpeditionData ActiveExpedition { get; } = new ExpeditionData();
}

namespace GameData
{
    /// <summary>
    /// This stub stops at Zone_4, while the game's enum has higher zone indices. Enum.Parse
    /// therefore throws here for a zone name such as Zone_5.
    /// </summary>
    public enum eLocalZoneIndex { Zone_0, Zone_1, Zone_2, Zone_3, Zone_4 }

    public class ZoneData
    {
        public eLocalZoneIndex LocalIndex;
    }

    public class ActiveEnemyWaveData
    {
        public bool HasActiveEnemyWave;
        public uint EnemyGroupInArea, EnemyGroupInfrontOfDoor;
        public int EnemyGroupsInArea;
    }

    public class EnemyGroupDataBlock
    {
        public uint persistentID;
    }
}

namespace Agents
{
    public enum AgentMode { Agressive }
}

namespace SNetwork
{
    public interface IReplicator { }

    public static class SNet
    {
        public static bool IsMaster { get; set; }
    }
}

namespace AIGraph
{
    // A room 8 m square around its centre.
    public class AIG_CourseNode(Vector3 center)
    {
        public Vector3 Center = center;

        public Vector3 GetRandomPositionInside() => Center + new Vector3(System.Random.Shared.NextSingle() * 8f - 4f, 0f, System.Random.Shared.NextSingle() * 8f - 4f);
    }

    public class AIG_CoursePortal(Vector3 position)
    {
        public Vector3 Position = position;

        public Vector3 DirectionTowardsNode(AIG_CourseNode node) => Vector3.Normalize(node.Center - Position);
    }
}

namespace Enemies
{
    public enum EnemyGroupType { Hibernate }

    public enum eEnemyGroupSpawnType { RandomInArea }

    public record SpawnedEnemy(uint Id, AIG_CourseNode Room, Vector3 Position);

    public static class Mastermind
    {
        public static readonly List<SpawnedEnemy> Spawned = new List<SpawnedEnemy>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SpawnGroup(Vector3 position, AIG_CourseNode node, EnemyGroupType groupType, eEnemyGroupSpawnType spawnType, EnemyGroupDataBlock data, float populationScore, Vector3 spawnOnLineVec, IReplicator targetReplicator)
        {
            Spawned.Add(new SpawnedEnemy(data.persistentID, node, position));
            Console.WriteLine($"[Game] Spawned enemy group {data.persistentID} at {position}");
        }
    }

    public class EnemyAllocator
    {
        public static EnemyAllocator Current { get; } = new EnemyAllocator();
        public readonly List<SpawnedEnemy> Spawned = new List<SpawnedEnemy>();

        public void SpawnEnemy(uint persistantID, AIG_CourseNode courseNode, AgentMode mode, Vector3 position, Quaternion rotation)
        {
            Spawned.Add(new SpawnedEnemy(persistantID, courseNode, position));
            Console.WriteLine($"[Game] Spawned enemy {persistantID} at {position}");
        }
    }
}

namespace LevelGeneration
{
    public enum LG_LayerType { MainLayer, SecondaryLayer, ThirdLayer }

    /// <summary>
    /// This stub has only these two statuses, while the game's door status enum also has closed and
    /// locked states, so a door here can never be set to any of those.
    /// </summary>
    public enum eDoorStatus { Open, Open_Abnormal_Blood }

    public struct pDoorState
    {
        public eDoorStatus status;
    }

    public class LG_Area(AIG_CourseNode courseNode)
    {
        public AIG_CourseNode m_courseNode = courseNode;
    }

    // A doorway 4 m wide along x at position, between rooms centred 8 m behind and ahead of it on z.
    public class LG_Gate(Vector3 position, eDimensionIndex dimensionIndex)
    {
        public eDimensionIndex DimensionIndex = dimensionIndex;
        public AIG_CoursePortal CoursePortal = new AIG_CoursePortal(position);
        public LG_Area ProgressionSourceArea = new LG_Area(new AIG_CourseNode(position - new Vector3(0f, 0f, 8f)));
        private readonly LG_Area _otherArea = new LG_Area(new AIG_CourseNode(position + new Vector3(0f, 0f, 8f)));

        public LG_Area GetOppositeArea(LG_Area area) => area == ProgressionSourceArea ? _otherArea : ProgressionSourceArea;

        public Vector3 GetGateCrossingVec() => new Vector3(4f, 0f, 0f);
    }

    // The game's door interface, a class under Il2CppInterop.
    public class iLG_Door_Core : Component { }

    public class LG_SecurityDoor(eLocalZoneIndex zone, LG_LayerType layer) : iLG_Door_Core
    {
        public ZoneData LinkedToZoneData = new ZoneData { LocalIndex = zone };
        public LG_LayerType LinksToLayerType = layer;
        public LG_Gate Gate;
        public ActiveEnemyWaveData ActiveEnemyWaveData;

        public void SetupActiveEnemyWaveData(ActiveEnemyWaveData data) => ActiveEnemyWaveData = data;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSyncDoorStatusChange(pDoorState state, bool isRecall)
        {
            if (state.status != eDoorStatus.Open_Abnormal_Blood || ActiveEnemyWaveData is not { HasActiveEnemyWave: true } || !SNet.IsMaster || isRecall)
                return;
            var room = Gate.GetOppositeArea(Gate.ProgressionSourceArea).m_courseNode;
            var group = new EnemyGroupDataBlock { persistentID = ActiveEnemyWaveData.EnemyGroupInArea };
            for (int i = 0; i < ActiveEnemyWaveData.EnemyGroupsInArea; i++)
                Mastermind.SpawnGroup(room.GetRandomPositionInside(), room, EnemyGroupType.Hibernate, eEnemyGroupSpawnType.RandomInArea, group, 1f, default, null);
        }
    }

    public class LG_BuildGateJob(LG_Gate gate, LG_SecurityDoor door)
    {
        public LG_Gate m_gate = gate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public iLG_Door_Core SetupDoor(GameObject doorGO)
        {
            door.Gate = m_gate;
            door.transform.position = m_gate.CoursePortal.Position;
            return door;
        }
    }
}

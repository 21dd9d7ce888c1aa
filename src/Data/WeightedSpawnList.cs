/*
 * Record types for a spawn table: enemy ids with a weight, a cost and a fixed amount, plus a
 * method and a total.
 */
using System.Collections.Generic;

namespace GTFOImprovedBloodDoors.Data;

public enum SpawnMethod
{
    UseCount,
    FixedAmount
}

public record WeightedSpawnList(SpawnMethod SpawnMethod, int TotalCount, List<SpawnWeight> SpawnWeights)
{
}

public record SpawnWeight(uint EnemyId, int Weight, int CostToSpawn, int FixedAmount)
{
}

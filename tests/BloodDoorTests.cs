/*
 * Builds a temporary override folder and config file, loads the plug-in once, then checks its load
 * log, the override lookup, door building and what opening a door spawns. The static constructor
 * writes good, truncated, null and duplicate JSON files, points MTFOPathAPI at the folder, makes
 * this side the master and captures the console during Load. Build resets the layout and both
 * spawn lists for each door. Tests that change a shared setting restore it before asserting.
 */
using Enemies;
using Example;
using GameData;
using GTFOImprovedBloodDoors;
using HarmonyLib;
using LevelGeneration;
using MTFO.API;
using SNetwork;
using System;
using System.IO;
using System.Linq;
using Xunit;
using static GameData.eLocalZoneIndex;
using static LevelGeneration.LG_LayerType;
using static eDimensionIndex;

namespace BloodDoorOverrides.Tests;

// One class: the plug-in loads once per run, and the tests share the spawn lists and the master flag.
public class BloodDoorTests
{
    /// <summary>
    /// Console text printed during Load; the stub log source writes to the console, so log messages
    /// land here.
    /// </summary>
    private static readonly string LoadLog;

    static BloodDoorTests()
    {
        // A new random folder keeps files from other runs out of the load.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var overrides = Directory.CreateDirectory(Path.Combine(folder, BloodDoorOverridesPlugin.CUSTOM_SUBFOLDER)).FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "level_100.json"), Path.Combine(overrides, "level_100.json"));
        // Cannot parse; the load test expects a read-failure error line and still a loaded total.
        File.WriteAllText(Path.Combine(overrides, "broken.json"), "{ \"LevelLayoutID\": 300,");
        File.WriteAllText(Path.Combine(overrides, "null.json"), "null");
        File.Copy(Path.Combine(overrides, "level_100.json"), Path.Combine(overrides, "copy.json"));
        // Weights 0 and -1 must never be picked, so with TotalCount 3 the roll test expects enemy
        // 3 exactly three times.
        File.WriteAllText(Path.Combine(overrides, "level_200.json"), """
            { "LevelLayoutID": 200, "BloodDoorOverrides": [ { "LocalIndex": "Zone_1", "Layer": "MainLayer", "DimensionIndex": "Reality", "EnemiesOnDoor": { "SpawnWeights": [] },
              "EnemiesInRoom": { "SpawnMethod": "UseCount", "TotalCount": 3, "SpawnWeights": [ { "EnemyId": 1, "Weight": 0, "CostToSpawn": 1 },
                { "EnemyId": 2, "Weight": -1, "CostToSpawn": 1 }, { "EnemyId": 3, "Weight": 1, "CostToSpawn": 1 } ] } } ] }
            """);
        // The stub BasePlugin reads BepInEx/config/<GUID>.cfg from the working directory in its
        // constructor, so this file must exist first, with the section and key that are bound, for
        // 150 to be read.
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText($"BepInEx/config/{BloodDoorOverridesPlugin.GUID}.cfg", "[Base Config]\nMax Spawn Attempts = 150\n");
        MTFOPathAPI.CustomPath = folder;
        // Doors spawn only on the master, as RecallsAndClientsSpawnNoneOfTheOverride checks, so
        // the flag starts true.
        SNet.IsMaster = true;
        var stdout = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        new BloodDoorOverridesPlugin().Load();
        Console.SetOut(stdout);
        LoadLog = log.ToString();
    }

    /// <summary>
    /// Sets the layout that the override lookup reads and empties both spawn lists, so each test
    /// counts only this door's enemies.
    /// </summary>
    private static LG_SecurityDoor Build(string door, uint layout = 100)
    {
        RundownManager.ActiveExpedition.LevelLayoutData = layout;
        Mastermind.Spawned.Clear();
        EnemyAllocator.Current.Spawned.Clear();
        return Program.BuildDoor(door, 1);
    }

    private static bool Find(uint layout, eLocalZoneIndex zone, LG_LayerType layer, eDimensionIndex dimension)
        => BloodDoorOverridesPlugin.TryGetBloodDoorOverride(layout, zone, layer, dimension, out _);

    [Fact]
    public void LoadBindsTheSettingFromTheConfigFileAndAppliesThePatches()
    {
        Assert.Equal(150, BloodDoorOverridesPlugin.MAX_SPAWN_ATTEMPTS.Value);
        Assert.True(Harmony.HasAnyPatches(BloodDoorOverridesPlugin.GUID));
        Assert.Contains("Loaded Improved Blood Doors!", LoadLog);
    }

    [Fact]
    public void LoadReadsEveryFileAndSkipsTheBadOnes()
    {
        Assert.Contains("[Error:ImprovedBloodDoors] Failed to read from file", LoadLog);
        Assert.Contains("Loaded a total of 2 blood door overrides", LoadLog);
    }

    [Fact]
    public void LookupMatchesLayoutZoneLayerAndDimension()
    {
        Assert.True(Find(100, Zone_2, MainLayer, Reality));
        Assert.True(Find(200, Zone_1, MainLayer, Reality));
        Assert.False(Find(100, Zone_3, MainLayer, Reality));
        Assert.False(Find(100, Zone_2, SecondaryLayer, Reality));
        Assert.False(Find(100, Zone_2, MainLayer, Dimension_1));
        Assert.False(Find(101, Zone_2, MainLayer, Reality));
    }

    [Fact]
    public void BuildTurnsOnlyOverriddenPlainDoorsIntoBloodDoors()
    {
        Assert.True(Build("Zone_2:MainLayer:Reality").ActiveEnemyWaveData.HasActiveEnemyWave);
        Assert.Null(Build("Zone_3:MainLayer:Reality").ActiveEnemyWaveData);
        Assert.Equal(2, Build("Zone_2:MainLayer:Reality:2").ActiveEnemyWaveData.EnemyGroupsInArea);
    }

    [Fact]
    public void OpeningSpawnsTheOverrideAndHoldsBackTheGameWaveForThatDoorOnly()
    {
        var door = Build("Zone_2:MainLayer:Reality:2");
        Program.OpenDoor(door);
        var room = door.Gate.GetOppositeArea(door.Gate.ProgressionSourceArea).m_courseNode;
        // Enemies within 3 m of the door position form the door group; all other allocator spawns
        // count as the room group.
        var onDoor = EnemyAllocator.Current.Spawned.Where(e => (e.Position - door.transform.position).magnitude < 3f).ToList();
        var inRoom = EnemyAllocator.Current.Spawned.Except(onDoor).ToList();
        Assert.Equal(new uint[] { 13, 13, 13 }, onDoor.Select(e => e.Id));
        Assert.All(inRoom, e => Assert.True(e.Room == room && (e.Position - room.Center).magnitude < 6f && e.Id is 21 or 24));
        // Enemy 21 costs 1 and 24 costs 2; the check below requires the last roll to be the first
        // to bring the total to 6, as costs 2, 2, 1, 2 give 5 before it and 7 after.
        var costs = inRoom.Select(e => e.Id == 21 ? 1 : 2).ToList();
        Assert.True(costs.Sum() >= 6 && costs.Sum() - costs[^1] < 6);
        // The game wave is held back for this overridden door, while a door without an override
        // then still gets its one Mastermind group.
        Assert.Empty(Mastermind.Spawned);

        Program.OpenDoor(Build("Zone_3:MainLayer:Reality:1"));
        Assert.Single(Mastermind.Spawned);
    }

    [Fact]
    public void WithoutSuppressionTheGameWaveSpawnsBesideTheOverride()
    {
        Program.OpenDoor(Build("Zone_1:MainLayer:Reality:2"));
        Assert.Equal(2, EnemyAllocator.Current.Spawned.Count);
        Assert.Equal(2, Mastermind.Spawned.Count);
    }

    [Fact]
    public void RollsStopAtMaxSpawnAttemptsAndNeverPickWeightsOfZeroOrLess()
    {
        // Restored before the asserts so that a failure cannot leave 2 for other tests; 3 door
        // enemies plus 2 rolls give 5.
        BloodDoorOverridesPlugin.MAX_SPAWN_ATTEMPTS.Value = 2;
        Program.OpenDoor(Build("Zone_2:MainLayer:Reality"));
        BloodDoorOverridesPlugin.MAX_SPAWN_ATTEMPTS.Value = 150;
        Assert.Equal(3 + 2, EnemyAllocator.Current.Spawned.Count);

        Program.OpenDoor(Build("Zone_1:MainLayer:Reality", 200));
        Assert.Equal(new uint[] { 3, 3, 3 }, EnemyAllocator.Current.Spawned.Select(e => e.Id));
    }

    [Fact]
    public void RecallsAndClientsSpawnNoneOfTheOverride()
    {
        var door = Build("Zone_2:MainLayer:Reality");
        // First a recall on the master, then a normal open as a client; neither may spawn any
        // override enemy.
        door.OnSyncDoorStatusChange(new pDoorState { status = eDoorStatus.Open_Abnormal_Blood }, true);
        SNet.IsMaster = false;
        Program.OpenDoor(door);
        SNet.IsMaster = true;
        Assert.Empty(EnemyAllocator.Current.Spawned);
    }
}

using GameData;
using GTFOImprovedBloodDoors;
using LevelGeneration;
using MTFO.API;
using SNetwork;
using System;
using UnityEngine;

namespace Example;

// Plays the host: the loader starts the plug-in, then the game builds each door named on the command line and opens it.
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: <custom data folder> <level layout id> <zone>:<layer>:<dimension>[:<count>]...");
            return 1;
        }

        MTFOPathAPI.CustomPath = args[0];
        RundownManager.ActiveExpedition.LevelLayoutData = uint.Parse(args[1]);
        SNet.IsMaster = true;
        new BloodDoorOverridesPlugin().Load();

        for (int i = 2; i < args.Length; i++)
        {
            var door = BuildDoor(args[i], i);
            Console.WriteLine($"Opening door {args[i]}");
            OpenDoor(door);
        }
        return 0;
    }

    // With :<count>, one of the game's own blood doors with that many of its groups in the room.
    public static LG_SecurityDoor BuildDoor(string spec, int index)
    {
        var parts = spec.Split(':');
        var door = new LG_SecurityDoor(Enum.Parse<eLocalZoneIndex>(parts[0]), Enum.Parse<LG_LayerType>(parts[1]));
        if (parts.Length > 3)
            door.SetupActiveEnemyWaveData(new ActiveEnemyWaveData { HasActiveEnemyWave = true, EnemyGroupInArea = 30, EnemyGroupsInArea = int.Parse(parts[3]) });
        var gate = new LG_Gate(new Vector3(20f * index, 0f, 0f), Enum.Parse<eDimensionIndex>(parts[2]));
        new LG_BuildGateJob(gate, door).SetupDoor(new GameObject());
        return door;
    }

    public static void OpenDoor(LG_SecurityDoor door)
    {
        var status = door.ActiveEnemyWaveData is { HasActiveEnemyWave: true } ? eDoorStatus.Open_Abnormal_Blood : eDoorStatus.Open;
        door.OnSyncDoorStatusChange(new pDoorState { status = status }, false);
    }
}

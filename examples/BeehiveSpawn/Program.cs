// The host's part, and no more: loads DryBeehives as BepInEx does, sets up the game's round with a small level
// (dry ground around a pond), spawns server-side Circuit Bees at each "x,y,z" of the command line as the game does,
// and prints where the bees and their hive end up.
using System;
using System.Globalization;
using DryBeehives;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

// The plugin is loaded first, so its Awake has run before any bees spawn.
GameHost.LoadPlugin();
GameHost.BuildLevel();

foreach (string arg in args)
{
    // Each argument needs at least three comma-separated numbers. Fewer makes the indexing below
    // throw, and extra parts are ignored.
    string[] xyz = arg.Split(',');
    // Invariant culture keeps "." as the decimal point on any locale, so "0,-2.5,0" gives y =
    // -2.5.
    var bees = GameHost.CreateBees(new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture)));
    bees.SpawnHiveNearEnemy();
    Console.WriteLine($"Circuit Bees spawned at {arg}: bees at {bees.transform.position}, hive at {bees.hive.transform.position}, lastKnownHivePosition {bees.lastKnownHivePosition}");
}

public static class GameHost
{
    /// <summary>Loads the plugin as BepInEx does: a component added to a game object, which runs its Awake.</summary>
    public static Plugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    /// <summary>The round's managers and dry ground (top at y = 0) around a pond 10 m wide and 3 m deep at the origin.
    /// The stand-in NavMesh is the top faces of these colliders as they stand, so there is nothing to bake.</summary>
    public static GameObject BuildLevel()
    {
        var level = new GameObject("Level");
        level.AddComponent<RoundManager>();
        level.AddComponent<StartOfRound>();
        // Each dry box is 10 m tall and centred at y = -5, so its top is y = 0. The x boxes span
        // 5..55 and -55..-5, which leaves the 10 m gap the pond fills.
        Box(level, new Vector3(30f, -5f, 0f), new Vector3(50f, 10f, 110f));
        Box(level, new Vector3(-30f, -5f, 0f), new Vector3(50f, 10f, 110f));
        Box(level, new Vector3(0f, -5f, 30f), new Vector3(10f, 10f, 50f));
        Box(level, new Vector3(0f, -5f, -30f), new Vector3(10f, 10f, 50f));
        BuildPond(level);
        return level;
    }

    /// <summary>A pond 10 m wide as the game marks static water: its floor 3 m down, a water trigger and a volume of area 12 over it.</summary>
    public static void BuildPond(GameObject level)
    {
        // This floor box is centred at y = -5 and is 4 m tall, so its top is y = -3, 3 m below the
        // dry ground.
        Box(level, new Vector3(0f, -5f, 0f), new Vector3(10f, 4f, 10f));
        // Water fills y = -3..0, from the pond floor up to the ground's top.
        var water = Box(level, new Vector3(0f, -1.5f, 0f), new Vector3(10f, 3f, 10f));
        water.isTrigger = true;
        water.gameObject.AddComponent<QuicksandTrigger>().isWater = true;
        var volume = water.gameObject.AddComponent<NavMeshModifierVolume>();
        volume.area = 12;
        volume.center = water.center;
        // At 4 m against 3 m of water, the volume runs from y = -3.5 to 0.5.
        volume.size = new Vector3(10f, 4f, 10f);
    }

    public static BoxCollider Box(GameObject level, Vector3 center, Vector3 size)
    {
        var box = new GameObject("Box");
        box.transform.parent = level.transform;
        var collider = box.AddComponent<BoxCollider>();
        collider.center = center;
        collider.size = size;
        return collider;
    }

    /// <summary>Server-side Circuit Bees with their NavMeshAgent, as the game spawns them.</summary>
    public static RedLocustBees CreateBees(Vector3 position)
    {
        var beesObject = new GameObject("RedLocustBees");
        beesObject.transform.position = position;
        var bees = beesObject.AddComponent<RedLocustBees>();
        // With IsServer false the bees keep their spawn position, as the tests check.
        bees.IsServer = true;
        bees.agent = beesObject.AddComponent<NavMeshAgent>();
        return bees;
    }
}

using System;
using System.IO;
using System.Linq;
using DryBeehives;
using Unity.AI.Navigation;
using UnityEngine;
using Xunit;

// Harmony patches and the scene are process-wide: the plugin is loaded once, as BepInEx loads it, the tests of
// this one class run one at a time, and each test's level is switched off when it ends.
public class DryBeehivesTests : IDisposable
{
    /// <summary>
    /// Must match the path the base plugin class builds from the plugin's GUID,
    /// BepInEx/config/GUID.cfg.
    /// </summary>
    private static readonly string SettingsFile = Path.Combine("BepInEx", "config", "lethalcompany.drybeehives.cfg");
    private static readonly Plugin Plugin = Load();
    private GameObject? _level;

    private static Plugin Load()
    {
        // With no file, every Bind finds no entry, writes its default and returns it, which the
        // settings test relies on.
        if (File.Exists(SettingsFile))
            File.Delete(SettingsFile);
        return GameHost.LoadPlugin();
    }

    public void Dispose()
    {
        // An inactive level is not returned by FindObjectsOfType, so its ground and water no
        // longer reach the next test; _level stays null in tests that build no level.
        _level?.SetActive(false);
        // Resets the two settings the tests change, so their outcome does not depend on the order
        // they run in.
        Plugin.ModEnabled.Value = true;
        Plugin.VerboseLogging.Value = true;
    }

    private static bool InStaticWater(Vector3 position) =>
        WaterHelper.IsPositionInStaticWater(position, WaterHelper.GetStaticWaterVolumes(), Plugin.ShoreBufferDistance.Value, out _);

    private static string Logged(Action action)
    {
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        // The finally puts the console back even if the action throws.
        try { action(); } finally { Console.SetOut(stdout); }
        return log.ToString();
    }

    [Fact]
    public void Load_BindsTheFourSettingsWithTheirDefaults_AndWritesThemToTheSettingsFile()
    {
        Assert.True(Plugin.ModEnabled.Value);
        Assert.Equal(2f, Plugin.ShoreBufferDistance.Value);
        Assert.Equal(80f, Plugin.MaxSearchRadius.Value);
        Assert.True(Plugin.VerboseLogging.Value);
        string settings = File.ReadAllText(SettingsFile);
        // Booleans are written as "True" and the float 2 as "2", as Convert.ToString gives them
        // with the invariant culture.
        foreach (string line in new[] { "[General]", "Enabled = True", "[Placement]", "ShoreBufferDistance = 2", "MaxSearchRadius = 80", "[Debug]", "VerboseLogging = True" })
            Assert.Contains(line, settings);
    }

    [Fact]
    public void BeesInAPond_EndWithTheirHiveOnDryGround_AndBeesOnDryGroundStay()
    {
        _level = GameHost.BuildLevel();
        // (0, -2, 0) lies in the water trigger (y -3 to 0), above the pond floor, whose top is at
        // y = -3.
        var wet = GameHost.CreateBees(new Vector3(0f, -2f, 0f));
        // (30, 0, 30) is on top of the dry box spanning x 5 to 55, and must not move.
        var dry = GameHost.CreateBees(new Vector3(30f, 0f, 30f));
        wet.SpawnHiveNearEnemy();
        dry.SpawnHiveNearEnemy();

        Assert.False(InStaticWater(wet.transform.position));
        Assert.False(InStaticWater(wet.hive.transform.position));
        Assert.Equal(wet.hive.transform.position, wet.lastKnownHivePosition);
        Assert.Equal(new Vector3(30f, 0f, 30f), dry.transform.position);
    }

    [Fact]
    public void HiveDrawnInTheWater_IsMovedToDryGround_AndTheBeesFollowIt()
    {
        _level = GameHost.BuildLevel();
        // On the dry box that spans z -55 to -5, 2.5 m from the pond's edge, so a hive drawn
        // within 10 m of it can fall in the water.
        var bees = GameHost.CreateBees(new Vector3(0f, 0f, -7.5f));
        bees.SpawnHiveNearEnemy();

        Assert.False(InStaticWater(bees.hive.transform.position));
        Assert.Equal(bees.hive.transform.position, bees.transform.position);
    }

    [Fact]
    public void SpawnHiveClientRpc_CorrectsAFarLastKnownHivePosition_AndKeepsANearOne()
    {
        var bees = GameHost.CreateBees(Vector3.zero);
        var hive = new GameObject("RedLocustHive");
        hive.transform.position = new Vector3(10f, 0f, 0f);

        // A reported position 10 m from the hive is replaced by the hive's own position raised 0.5
        // m; one 3 m above it is kept.
        bees.SpawnHiveClientRpc(hive, Vector3.zero);
        Assert.Equal(new Vector3(10f, 0.5f, 0f), bees.lastKnownHivePosition);
        bees.SpawnHiveClientRpc(hive, new Vector3(10f, 3f, 0f));
        Assert.Equal(new Vector3(10f, 3f, 0f), bees.lastKnownHivePosition);
    }

    [Fact]
    public void Settings_DisabledModAndClientBeesStayInTheWater_QuietLogStillMovesBees()
    {
        _level = GameHost.BuildLevel();
        var client = GameHost.CreateBees(new Vector3(0f, -2f, 0f));
        // A client returns at the IsServer check in SpawnHiveNearEnemy, before any hive is drawn.
        client.IsServer = false;
        client.SpawnHiveNearEnemy();
        Assert.Equal(new Vector3(0f, -2f, 0f), client.transform.position);

        Plugin.ModEnabled.Value = false;
        var disabled = GameHost.CreateBees(new Vector3(0f, -2f, 0f));
        disabled.SpawnHiveNearEnemy();
        Assert.Equal(new Vector3(0f, -2f, 0f), disabled.transform.position);

        Plugin.ModEnabled.Value = true;
        Plugin.VerboseLogging.Value = false;
        var quiet = GameHost.CreateBees(new Vector3(0f, -2f, 0f));
        // With VerboseLogging off nothing at all is printed, yet the bees still leave the water.
        Assert.Equal("", Logged(quiet.SpawnHiveNearEnemy));
        Assert.False(InStaticWater(quiet.transform.position));
    }

    [Fact]
    public void StaticWater_IsUnderwaterBounds_WaterAreaVolumes_AndTheCollidersOfOpenWaterTriggers()
    {
        _level = new GameObject("Level");
        _level.AddComponent<RoundManager>().underwaterBounds = new[] { new Bounds(new Vector3(50f, 0f, 0f), new Vector3(8f, 2f, 8f)) };
        GameHost.BuildPond(_level);
        // Of the two volumes, only the pond's area-12 one is expected in the list; this area-3 one
        // is not.
        GameHost.Box(_level, Vector3.zero, Vector3.zero).gameObject.AddComponent<NavMeshModifierVolume>().area = 3;
        QuicksandTrigger Trigger(GameObject parent)
        {
            var trigger = GameHost.Box(parent, Vector3.zero, Vector3.zero).gameObject.AddComponent<QuicksandTrigger>();
            trigger.isWater = true;
            return trigger;
        }
        // These four triggers, one inside water, one inactive, one not water and one under
        // FloodWeather, are all expected to be left out; only the pond's trigger counts.
        Trigger(_level).isInsideWater = true;
        Trigger(_level).gameObject.SetActive(false);
        Trigger(_level).isWater = false;
        var flood = new GameObject("FloodWeather");
        flood.transform.parent = _level.transform;
        Trigger(flood.AddComponent<FloodWeather>().gameObject);

        Assert.Equal(new[] { "RoundManager.underwaterBounds", "NavMeshModifierVolume:Box", "QuicksandTrigger:Box" },
            WaterHelper.GetStaticWaterVolumes().Select(v => v.SourceName));
    }

    [Fact]
    public void NoDryGroundWithinReach_TakesTheNearestDryNode_ElseWarns()
    {
        _level = new GameObject("Level");
        var round = _level.AddComponent<RoundManager>();
        GameHost.BuildPond(_level);
        // Dry ground spanning x 145 to 255, beyond the 80 m MaxSearchRadius from the pond.
        GameHost.Box(_level, new Vector3(200f, -5f, 0f), new Vector3(110f, 10f, 10f));
        GameObject Node(float x)
        {
            var node = new GameObject("OutsideAINode");
            node.transform.position = new Vector3(x, 0f, 0f);
            return node;
        }
        // The farther node comes first, so picking x = 150 shows the choice is by distance, not
        // order.
        round.outsideAIDryNodes = new[] { Node(250f), Node(150f) };
        var bees = GameHost.CreateBees(new Vector3(0f, -2f, 0f));
        bees.SpawnHiveNearEnemy();
        Assert.Equal(new Vector3(150f, 0f, 0f), bees.transform.position);

        round.outsideAIDryNodes = null;
        var stranded = GameHost.CreateBees(new Vector3(0f, -2f, 0f));
        Assert.Contains("no dry NavMesh position was found", Logged(stranded.SpawnHiveNearEnemy));
        Assert.Equal(new Vector3(0f, -2f, 0f), stranded.transform.position);
    }

    [Fact]
    public void APointAboveTheWater_CountsOverASmallPond_NotOverALargeWaterTable()
    {
        var point = new Vector3(0f, 2f, 0f);
        // The water's top is at y = 0, so the point sits 2 m above it, equal to the shore buffer
        // passed in.
        WaterVolume[] Water(float width) => new[] { new WaterVolume(new Bounds(new Vector3(0f, -1.5f, 0f), new Vector3(width, 3f, width)), null) };
        Assert.True(WaterHelper.IsPositionInWaterVolumes(point, Water(10f), 2f, out _));
        Assert.False(WaterHelper.IsPositionInWaterVolumes(point, Water(50f), 2f, out _));
    }
}

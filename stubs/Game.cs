// Stand-in for Lethal Company's own types (the game, not served by any registry): the Circuit Bees, the round's
// managers, water triggers and flood weather, with only the members that DryBeehives and the example use.
// A single process plays the server; there are no clients to sync with.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;

public class RedLocustBees : MonoBehaviour
{
    public bool IsServer { get; set; }
    public int agentMask = -1;
    public NavMeshAgent agent;
    public GameObject hive;
    public Vector3 lastKnownHivePosition;

    public void SyncPositionToClients()
    {
    }

    // The patched methods are never inlined, so that every call reaches the Harmony patches.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnHiveNearEnemy()
    {
        if (!IsServer)
            return;

        Vector3 hivePosition = RoundManager.Instance.GetRandomNavMeshPositionInBoxPredictable(transform.position, 10f, default, new System.Random(0), -1, 1f);
        var hiveObject = new GameObject("RedLocustHive");
        hiveObject.transform.position = hivePosition;
        SpawnHiveClientRpc(hiveObject, hivePosition);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnHiveClientRpc(GameObject hiveObject, Vector3 hivePosition)
    {
        hive = hiveObject;
        lastKnownHivePosition = hivePosition;
    }
}

public class RoundManager : MonoBehaviour
{
    public static RoundManager Instance { get; private set; }

    public Bounds[] underwaterBounds;
    public GameObject[] outsideAINodes;
    public GameObject[] outsideAIDryNodes;

    private void Awake()
    {
        Instance = this;
    }

    // The level sets its own nodes and water bounds.
    public void GetOutsideAINodes(bool forceCalculatePositions)
    {
    }

    /// <summary>A random point in the box of radius around pos, put on the NavMesh; pos where there is none.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Vector3 GetRandomNavMeshPositionInBoxPredictable(Vector3 pos, float radius, NavMeshHit navHit, System.Random randomSeed, int layerMask, float verticalScale)
    {
        var offset = new Vector3((float)randomSeed.NextDouble() * 2f - 1f, ((float)randomSeed.NextDouble() * 2f - 1f) * verticalScale, (float)randomSeed.NextDouble() * 2f - 1f);
        return NavMesh.SamplePosition(pos + offset * radius, out navHit, radius, layerMask) ? navHit.position : pos;
    }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public int collidersAndRoomMaskAndDefault = ~0;

    private void Awake()
    {
        Instance = this;
    }
}

public class QuicksandTrigger : MonoBehaviour
{
    public bool isWater;
    public bool isInsideWater;
}

public class FloodWeather : MonoBehaviour
{
}

/*
 * Harmony patches that keep the bee enemy and its hive off static water while the hive spawns. On
 * the server with the mod enabled, the SpawnHiveNearEnemy prefix caches the water volumes and the
 * bees instance in static fields, and moves the bees if they stand in water. While those fields
 * are set, patches on RoundManager.GetRandomNavMeshPositionInBoxPredictable strip water bits from
 * the mask, center the search on the bees, and move a wet result to dry ground. The finalizer
 * clears the fields. A separate postfix on SpawnHiveClientRpc corrects lastKnownHivePosition.
 */
using HarmonyLib;
using System.Collections.Generic;
using Unity.AI.Navigation;
using UnityEngine;
using UnityEngine.AI;

namespace DryBeehives.Patches
{
    [HarmonyPatch]
    internal static class RedLocustBeesPatch
    {
        /// <summary>
        /// Non-null only between the prefix and finalizer of SpawnHiveNearEnemy. It gates the
        /// RoundManager patches, so calls to that method at other times pass through unchanged.
        /// </summary>
        private static RedLocustBees? _activeSpawningBees;
        private static List<WaterVolume>? _cachedWaterVolumes;

        [HarmonyPatch(typeof(RedLocustBees), "SpawnHiveNearEnemy")]
        [HarmonyPrefix]
        private static void SpawnHiveNearEnemy_Prefix(RedLocustBees __instance)
        {
            // Cleared before any early return, so a skipped spawn leaves the RoundManager patches
            // inactive.
            _activeSpawningBees = null;
            _cachedWaterVolumes = null;

            if (Plugin.Instance == null || !Plugin.Instance.ModEnabled.Value)
                return;

            if (__instance == null || !__instance.IsServer)
                return;

            _activeSpawningBees = __instance;
            _cachedWaterVolumes = WaterHelper.GetStaticWaterVolumes();

            float buffer = Plugin.Instance.ShoreBufferDistance.Value;
            float searchRadius = Plugin.Instance.MaxSearchRadius.Value;
            // Bit 4 is cleared before the water bits. For example, agentMask ~0 with "Water" at
            // index 4 ends with bits 4 and 12 off.
            int agentMask = __instance.agentMask & ~(1 << 4); // Enemy nav mask
            int dryMask = WaterHelper.GetDryNavMeshMask(agentMask);

            Vector3 currentPos = __instance.transform.position;

            if (Plugin.Instance.VerboseLogging.Value)
            {
                Plugin.Log?.LogInfo($"[DryBeehives] Inspecting Circuit Bees spawn at {currentPos} (waterVolumes={_cachedWaterVolumes.Count}, agentMask={__instance.agentMask} -> dryMask={dryMask}).");
            }

            if (WaterHelper.IsPositionInStaticWater(currentPos, _cachedWaterVolumes, buffer, out _))
            {
                if (WaterHelper.TryFindNearestDryNavMeshPosition(
                    currentPos,
                    dryMask,
                    _cachedWaterVolumes,
                    buffer,
                    searchRadius,
                    out Vector3 dryPos))
                {
                    // Moving the bees first matters because the RoundManager prefix later centers
                    // the hive search on their transform, which is then already on dry ground.
                    RelocateBeesToPosition(__instance, dryPos);

                    if (Plugin.Instance.VerboseLogging.Value)
                    {
                        Plugin.Log?.LogInfo($"[DryBeehives] Circuit Bees spawned in static water at {currentPos}; relocated bees to nearest dry shore at {dryPos} (moved {Vector3.Distance(currentPos, dryPos):F1}m).");
                    }
                }
                else
                {
                    // Logged whether or not verbose logging is on.
                    Plugin.Log?.LogWarning($"[DryBeehives] Circuit Bees spawned in static water at {currentPos}, but no dry NavMesh position was found within {searchRadius:F1}m.");
                }
            }
        }

        [HarmonyPatch(typeof(RedLocustBees), "SpawnHiveNearEnemy")]
        [HarmonyFinalizer]
        private static void SpawnHiveNearEnemy_Finalizer()
        {
            // A finalizer runs even when the original method throws. Because it returns void, any
            // exception still propagates after the fields are cleared.
            _activeSpawningBees = null;
            _cachedWaterVolumes = null;
        }

        [HarmonyPatch(typeof(RoundManager), "GetRandomNavMeshPositionInBoxPredictable", new[] { typeof(Vector3), typeof(float), typeof(NavMeshHit), typeof(System.Random), typeof(int), typeof(float) })]
        [HarmonyPrefix]
        private static void GetRandomNavMeshPositionInBoxPredictable_Prefix(ref Vector3 pos, ref int layerMask)
        {
            if (_activeSpawningBees == null)
                return;

            layerMask = WaterHelper.GetDryNavMeshMask(layerMask);
            // The search center is replaced with the bees' current position, which is the
            // relocated one if the prefix moved them.
            pos = _activeSpawningBees.transform.position;
        }

        [HarmonyPatch(typeof(RoundManager), "GetRandomNavMeshPositionInBoxPredictable", new[] { typeof(Vector3), typeof(float), typeof(NavMeshHit), typeof(System.Random), typeof(int), typeof(float) })]
        [HarmonyPostfix]
        private static void GetRandomNavMeshPositionInBoxPredictable_Postfix(ref Vector3 __result, int layerMask)
        {
            if (_activeSpawningBees == null)
                return;

            float buffer = Plugin.Instance.ShoreBufferDistance.Value;
            float searchRadius = Plugin.Instance.MaxSearchRadius.Value;

            Vector3 candidatePos = __result;

            // Check if the calculated beehive spawn point evaluates to static water
            if (WaterHelper.IsPositionInStaticWater(candidatePos, _cachedWaterVolumes, buffer, out _))
            {
                // layerMask has already had its water bits cleared by the prefix, and the search
                // clears them again.
                if (WaterHelper.TryFindNearestDryNavMeshPosition(
                    candidatePos,
                    layerMask,
                    _cachedWaterVolumes,
                    buffer,
                    searchRadius,
                    out Vector3 dryPos))
                {
                    __result = dryPos;

                    // Relocate swarm and bees to the updated hive position
                    if (WaterHelper.ShouldRelocateBeesToHive(_activeSpawningBees.transform.position, dryPos, 6.5f))
                    {
                        RelocateBeesToPosition(_activeSpawningBees, dryPos);
                    }

                    if (Plugin.Instance.VerboseLogging.Value)
                    {
                        Plugin.Log?.LogInfo($"[DryBeehives] Beehive candidate position {candidatePos} was in static water; moved hive to nearest dry ground at {dryPos} (moved {Vector3.Distance(candidatePos, dryPos):F1}m).");
                    }
                }
                else
                {
                    Plugin.Log?.LogWarning($"[DryBeehives] Beehive candidate position {candidatePos} was in static water, but no dry NavMesh spot was found within {searchRadius:F1}m.");
                }
            }
            else
            {
                if (Plugin.Instance.VerboseLogging.Value)
                {
                    Plugin.Log?.LogInfo($"[DryBeehives] Beehive candidate position {candidatePos} verified dry.");
                }
            }
        }

        [HarmonyPatch(typeof(RedLocustBees), "SpawnHiveClientRpc")]
        [HarmonyPostfix]
        private static void SpawnHiveClientRpc_Postfix(RedLocustBees __instance)
        {
            if (Plugin.Instance == null || !Plugin.Instance.ModEnabled.Value)
                return;

            if (__instance == null || __instance.hive == null)
                return;

            Vector3 hivePos = __instance.hive.transform.position;
            // When the stored position is more than 3.5 m from the actual hive, it becomes a point
            // 0.5 m above the hive.
            if (WaterHelper.ShouldCorrectLastKnownHivePosition(__instance.lastKnownHivePosition, hivePos, 3.5f, out Vector3 correctedPos))
            {
                __instance.lastKnownHivePosition = correctedPos;
            }
        }

        /// <summary>
        /// Warp moves the agent's internal position, and the transform is set as well so the move
        /// also holds when the agent is missing or disabled. The position is then pushed to
        /// clients.
        /// </summary>
        private static void RelocateBeesToPosition(RedLocustBees bees, Vector3 targetPosition)
        {
            if (bees == null)
                return;

            // Warp the NavMeshAgent safely
            if (bees.agent != null && bees.agent.isActiveAndEnabled)
            {
                bees.agent.Warp(targetPosition);
            }

            bees.transform.position = targetPosition;

            bees.SyncPositionToClients();
        }
    }
}

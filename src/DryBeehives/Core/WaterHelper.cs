/*
 * Decides whether world positions lie in static outdoor water and searches for the nearest dry
 * NavMesh point. GetStaticWaterVolumes gathers axis-aligned boxes from three scene sources.
 * IsPositionInWaterVolumes tests a point against those boxes with a horizontal shore buffer, and
 * IsPositionInStaticWater adds a check against the water NavMesh areas.
 * TryFindNearestDryNavMeshPosition wraps scene raycasts and NavMesh sampling in delegates and
 * passes them, with fallback node positions, to TryFindNearestDryPosition. That method probes
 * rings of growing radius and checks each candidate through TrySampleDryPointAt. The water area
 * mask is looked up again on every call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using Unity.AI.Navigation;

namespace DryBeehives
{
    /// <summary>
    /// Represents a static outdoor water body with an optional custom closest-point evaluation function.
    /// </summary>
    public struct WaterVolume
    {
        /// <summary>
        /// May arrive with a negative size; IsPositionInWaterVolumes and IsOverLargeWaterTable run
        /// it through NormalizeBounds before use.
        /// </summary>
        public Bounds Bounds;
        /// <summary>
        /// When set, IsPositionInWaterVolumes calls this instead of clamping to the box. It
        /// receives the query point with Y clamped into the box's height range. A result within the
        /// buffer horizontally and within buffer plus 0.5 vertically counts as water. Every volume
        /// built by GetStaticWaterVolumes passes null here.
        /// </summary>
        public Func<Vector3, Vector3>? ClosestPointFunc;
        /// <summary>
        /// Only a label for the source; the constructor turns null into an empty string.
        /// </summary>
        public string SourceName;

        public WaterVolume(Bounds bounds, Func<Vector3, Vector3>? closestPointFunc, string sourceName = "")
        {
            Bounds = bounds;
            ClosestPointFunc = closestPointFunc;
            SourceName = sourceName ?? "";
        }
    }

    /// <summary>
    /// Provides static utility methods for safe water detection, bounds math, and NavMesh operations.
    /// </summary>
    public static class WaterHelper
    {
        /// <summary>
        /// GetStaticWaterVolumes matches NavMeshModifierVolume.area against this fixed index only,
        /// not against the index looked up by name.
        /// </summary>
        public const int DefaultWaterNavMeshAreaIndex = 12;
        /// <summary>
        /// 1 &lt;&lt; 12 gives 4096.
        /// </summary>
        public const int DefaultWaterNavMeshAreaMask = 1 << DefaultWaterNavMeshAreaIndex;

        /// <summary>
        /// Safely attempts to parse Unity's NavMesh area name "Water" without causing static methods to be inlined/preloaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int QueryUnityWaterAreaIndex()
        {
            // NavMesh.GetAreaFromName returns -1 when no area has the name, and the caller's range
            // check then drops it.
            return NavMesh.GetAreaFromName("Water");
        }

        /// <summary>
        /// Resolves the water NavMesh area mask: the default area index 12 combined with Unity's "Water" area when available.
        /// </summary>
        public static int GetWaterNavMeshAreaMask()
        {
            int mask = DefaultWaterNavMeshAreaMask;
            try
            {
                int dynamicIdx = QueryUnityWaterAreaIndex();
                // The upper bound matters because C# masks shift counts to five bits, so 1 << 32
                // would wrap to bit 0. For example, "Water" at index 4 gives 4096 | 16 = 4112,
                // while -1 leaves 4096.
                if (dynamicIdx >= 0 && dynamicIdx < 32)
                {
                    mask |= (1 << dynamicIdx);
                }
            }
            catch
            {
                // Ignore exceptions if NavMesh subsystem is unavailable or off main thread
            }
            // If the lookup throws, only the fixed bit is returned.
            return mask;
        }

        /// <summary>
        /// Removes all player-reachable water NavMesh area layer bits from a given NavMesh walkability mask.
        /// </summary>
        public static int GetDryNavMeshMask(int navMeshMask)
        {
            // For example, an all-areas mask (~0) with "Water" at 4 comes back with bits 4 and 12
            // cleared. Clearing the same bits twice changes nothing, so callers may apply this
            // repeatedly.
            return navMeshMask & ~GetWaterNavMeshAreaMask();
        }

        /// <summary>
        /// Determines if a QuicksandTrigger should be included as a static water body.
        /// </summary>
        public static bool ShouldIncludeWaterTrigger(bool isActive, bool isWater, bool isInsideWater, bool hasFloodWeatherParent)
        {
            // All four conditions must hold; a trigger that is inactive, not water, marked as
            // inside water, or under a FloodWeather parent is excluded.
            return isActive && isWater && !isInsideWater && !hasFloodWeatherParent;
        }

        /// <summary>
        /// Collects all active, statically placed water volumes from the current scene.
        /// </summary>
        public static List<WaterVolume> GetStaticWaterVolumes()
        {
            // Volumes from different sources are not merged, so one pond can appear several times.
            // This is harmless because the tests accept any match and keep the highest surface.
            var volumes = new List<WaterVolume>();

            // 1. RoundManager's registered underwaterBounds
            if (RoundManager.Instance != null)
            {
                if (RoundManager.Instance.underwaterBounds == null || RoundManager.Instance.underwaterBounds.Length == 0)
                {
                    // When no bounds are registered yet, this asks RoundManager to recompute
                    // outside AI nodes and then reads underwaterBounds again. Any exception is
                    // swallowed, so this source may still contribute nothing.
                    try { RoundManager.Instance.GetOutsideAINodes(forceCalculatePositions: true); } catch { }
                }

                if (RoundManager.Instance.underwaterBounds != null)
                {
                    foreach (var b in RoundManager.Instance.underwaterBounds)
                    {
                        var normalized = NormalizeBounds(b);
                        // Drops near-degenerate boxes. For example, size (0.05, 0.05, 0.05) has a
                        // squared length of 0.0075 and is skipped.
                        if (normalized.size.sqrMagnitude > 0.01f)
                        {
                            volumes.Add(new WaterVolume(normalized, null, "RoundManager.underwaterBounds"));
                        }
                    }
                }
            }

            // 2. NavMeshModifierVolumes tagged with the water area
            var navModifierVolumes = UnityEngine.Object.FindObjectsOfType<NavMeshModifierVolume>();
            if (navModifierVolumes != null)
            {
                for (int i = 0; i < navModifierVolumes.Length; i++)
                {
                    var volume = navModifierVolumes[i];
                    // Unity's overloaded null comparison also catches destroyed objects.
                    if (volume == null || !volume.isActiveAndEnabled || !volume.gameObject.activeInHierarchy)
                        continue;

                    // Tagged as the water area
                    if (volume.area == DefaultWaterNavMeshAreaIndex)
                    {
                        // Center and size are taken through the transform's position and
                        // lossyScale only, and rotation is not applied to the size. For example,
                        // size (10, 2, 4) at lossyScale (2, 1, -1) becomes (20, 2, 4) after Abs.
                        Vector3 worldCenter = volume.transform.TransformPoint(volume.center);
                        Vector3 scale = volume.transform.lossyScale;
                        Vector3 worldSize = new Vector3(
                            Mathf.Abs(volume.size.x * scale.x),
                            Mathf.Abs(volume.size.y * scale.y),
                            Mathf.Abs(volume.size.z * scale.z)
                        );

                        var bounds = new Bounds(worldCenter, worldSize);
                        volumes.Add(new WaterVolume(bounds, null, "NavMeshModifierVolume:" + volume.gameObject.name));
                    }
                }
            }

            // 3. QuicksandTriggers tagged as water, excluding interior water and flood weather
            var quicksandTriggers = UnityEngine.Object.FindObjectsOfType<QuicksandTrigger>();
            if (quicksandTriggers != null)
            {
                for (int i = 0; i < quicksandTriggers.Length; i++)
                {
                    var trigger = quicksandTriggers[i];
                    // The null check is folded into isActive, so a null entry never reaches the
                    // member accesses below.
                    bool isActive = trigger != null && trigger.isActiveAndEnabled && trigger.gameObject.activeInHierarchy;
                    
                    if (isActive)
                    {
                        bool hasFloodParent = trigger.GetComponentInParent<FloodWeather>() != null;
                        if (ShouldIncludeWaterTrigger(isActive, trigger.isWater, trigger.isInsideWater, hasFloodParent))
                        {
                            // GetComponentsInChildren also returns colliders on the trigger's own
                            // object. Each enabled collider adds its own world AABB, so one
                            // trigger can yield several volumes.
                            var childColliders = trigger.GetComponentsInChildren<Collider>(includeInactive: false);
                            if (childColliders != null)
                            {
                                for (int j = 0; j < childColliders.Length; j++)
                                {
                                    var col = childColliders[j];
                                    if (col != null && col.enabled)
                                    {
                                        var b = NormalizeBounds(col.bounds);
                                        volumes.Add(new WaterVolume(b, null, "QuicksandTrigger:" + trigger.gameObject.name));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return volumes;
        }

        /// <summary>
        /// Checks whether a given world position lies inside any registered static water volume or water NavMesh layer.
        /// </summary>
        public static bool IsPositionInStaticWater(Vector3 position, IList<WaterVolume> waterVolumes, float shoreBuffer, out float highestWaterSurfaceY)
        {
            // The box test fills highestWaterSurfaceY first. A NavMesh hit then replaces it when
            // the box test missed or the NavMesh Y is higher. For example, a box surface at 10.65
            // and a water NavMesh hit at 11 report 11. The method returns true if either test
            // matches.
            bool inAABB = IsPositionInWaterVolumes(position, waterVolumes, shoreBuffer, out highestWaterSurfaceY);
            
            // Also check if position sits on the Unity NavMesh "Water" area
            if (IsNearWaterNavMesh(position, shoreBuffer, out float waterNavMeshY))
            {
                if (!inAABB || waterNavMeshY > highestWaterSurfaceY)
                {
                    highestWaterSurfaceY = waterNavMeshY;
                }
                return true;
            }

            return inAABB;
        }

        /// <summary>
        /// The water-only mask is sampled out to radius + 1.5, but only hits within radius
        /// horizontally and 4 m vertically are accepted. For example, shoreBuffer 2 gives radius 2
        /// and a reach of 3.5, so a hit 3 m sideways is rejected. A zero or negative buffer falls
        /// back to 0.25. On a miss, waterNavMeshY stays at position.y.
        /// </summary>
        public static bool IsNearWaterNavMesh(Vector3 position, float shoreBuffer, out float waterNavMeshY)
        {
            waterNavMeshY = position.y;
            float sampleRadius = Mathf.Max(0.25f, shoreBuffer);
            int waterMask = GetWaterNavMeshAreaMask();

            // Sample the water NavMesh layer in a tight radius.
            if (NavMesh.SamplePosition(position, out var hit, sampleRadius + 1.5f, waterMask))
            {
                Vector2 flatDist = new Vector2(hit.position.x - position.x, hit.position.z - position.z);
                float vertDist = Mathf.Abs(hit.position.y - position.y);

                if (flatDist.sqrMagnitude <= sampleRadius * sampleRadius && vertDist <= 4.0f)
                {
                    waterNavMeshY = hit.position.y;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false with highestWaterSurfaceY = position.y when the list is null or empty.
        /// Otherwise the surface reported is the highest of position.y and each matching box's top
        /// + 0.65.
        /// </summary>
        public static bool IsPositionInWaterVolumes(Vector3 position, IList<WaterVolume> waterVolumes, float shoreBuffer, out float highestWaterSurfaceY)
        {
            highestWaterSurfaceY = position.y;
            if (waterVolumes == null || waterVolumes.Count == 0)
                return false;

            // The buffer never drops below 0.1, even for zero or negative input.
            float buf = Mathf.Max(0.1f, shoreBuffer);
            float bufSq = buf * buf;
            bool foundWater = false;

            for (int i = 0; i < waterVolumes.Count; i++)
            {
                var volume = waterVolumes[i];
                Bounds b = NormalizeBounds(volume.Bounds);

                // A box counts as a large water table when either horizontal side is at least 40
                // m, the same threshold IsOverLargeWaterTable uses.
                bool isLargeWaterTable = b.size.x >= 40.0f || b.size.z >= 40.0f;
                float effectiveWaterSurfaceY = b.max.y + 0.65f;

                // Sets how far above the box top a point still counts. For a large table it is
                // 0.65 m; otherwise it is 3.8 m. For example, a small box topped at y 5 still
                // tests points up to y 8.8, while a large one stops at 5.65.
                float maxAboveWaterSurface = isLargeWaterTable ? effectiveWaterSurfaceY : (b.max.y + 3.8f);

                if (position.y > maxAboveWaterSurface)
                    continue;

                // A cheap rejection against the box grown by buf on X and Z only; height was
                // handled just above.
                if (position.x < b.min.x - buf || position.x > b.max.x + buf ||
                    position.z < b.min.z - buf || position.z > b.max.z + buf)
                    continue;

                // Clamping Y into the box makes the vertical offset in the box branch zero, so
                // that branch reduces to a horizontal distance test. For example, box x and z
                // 0..10 with buf 2: point (11.5, z 5) is 1.5 away and counts, but (11.5, z 11.5)
                // passes the grown-box check and is rejected at about 2.12.
                float clampedY = Mathf.Clamp(position.y, b.min.y, b.max.y);
                var testPoint = new Vector3(position.x, clampedY, position.z);

                if (volume.ClosestPointFunc != null)
                {
                    Vector3 closest = volume.ClosestPointFunc(testPoint);
                    
                    Vector2 flatDist = new Vector2(closest.x - testPoint.x, closest.z - testPoint.z);
                    float vertDist = Mathf.Abs(closest.y - testPoint.y);

                    // A custom closest point may differ in height from the clamped test point, so
                    // it is allowed up to buf + 0.5 vertically.
                    if (flatDist.sqrMagnitude <= bufSq && vertDist <= buf + 0.5f)
                    {
                        foundWater = true;
                        if (effectiveWaterSurfaceY > highestWaterSurfaceY)
                        {
                            highestWaterSurfaceY = effectiveWaterSurfaceY;
                        }
                    }
                }
                else
                {
                    Vector3 closest = ClampPointToAABB(b, testPoint);
                    
                    Vector2 flatDist = new Vector2(closest.x - testPoint.x, closest.z - testPoint.z);
                    float vertDist = Mathf.Abs(closest.y - testPoint.y);

                    if (flatDist.sqrMagnitude <= bufSq && vertDist <= buf + 0.5f)
                    {
                        foundWater = true;
                        if (effectiveWaterSurfaceY > highestWaterSurfaceY)
                        {
                            highestWaterSurfaceY = effectiveWaterSurfaceY;
                        }
                    }
                }
            }

            return foundWater;
        }

        /// <summary>
        /// Ring sample counts by radius tier: up to 12 m gives 16, up to 30 m gives 24, and beyond
        /// that 32.
        /// </summary>
        private readonly static int[] AngleStepsCountByTier = new int[] { 16, 24, 32 };

        public static bool TryFindNearestDryNavMeshPosition(
            Vector3 origin,
            int navMeshMask,
            IList<WaterVolume> waterVolumes,
            float shoreBuffer,
            float maxSearchRadius,
            out Vector3 dryPosition)
        {
            // TryFindNearestDryPosition clears the water bits again, which leaves this mask
            // unchanged.
            int dryMask = GetDryNavMeshMask(navMeshMask);
            // Falls back to every physics layer when StartOfRound is absent.
            int terrainMask = StartOfRound.Instance != null ? StartOfRound.Instance.collidersAndRoomMaskAndDefault : ~0;

            // Casts straight down and ignores trigger colliders, so water trigger volumes do not
            // stop the ray. On a miss the hit point is zero, and callers ignore it.
            TerrainRaycastDelegate raycastTerrain = (Vector3 rayOrigin, float maxDist, out Vector3 hitPt) =>
            {
                if (Physics.Raycast(rayOrigin, Vector3.down, out RaycastHit hitInfo, maxDist, terrainMask, QueryTriggerInteraction.Ignore))
                {
                    hitPt = hitInfo.point;
                    return true;
                }
                hitPt = Vector3.zero;
                return false;
            };

            // A dry-mask sample is not trusted on its own. A hit that still lies near the water
            // NavMesh within the shore buffer is rejected.
            NavMeshSampleDelegate sampleNavMesh = (Vector3 probePt, float maxDist, int mask, out Vector3 navPt) =>
            {
                if (NavMesh.SamplePosition(probePt, out var hit, maxDist, mask))
                {
                    if (IsNearWaterNavMesh(hit.position, shoreBuffer, out _))
                    {
                        navPt = Vector3.zero;
                        return false;
                    }
                    navPt = hit.position;
                    return true;
                }
                navPt = Vector3.zero;
                return false;
            };

            List<Vector3>? fallbackNodes = null;
            if (RoundManager.Instance != null)
            {
                // Prefers the dry node array when it is non-empty and otherwise uses the general
                // outside nodes. Null entries are skipped.
                var fallbacks = (RoundManager.Instance.outsideAIDryNodes != null && RoundManager.Instance.outsideAIDryNodes.Length > 0)
                    ? RoundManager.Instance.outsideAIDryNodes
                    : RoundManager.Instance.outsideAINodes;
                    
                if (fallbacks != null)
                {
                    fallbackNodes = new List<Vector3>(fallbacks.Length);
                    for (int i = 0; i < fallbacks.Length; i++)
                    {
                        if (fallbacks[i] != null)
                            fallbackNodes.Add(fallbacks[i].transform.position);
                    }
                }
            }

            // Passing checkRuntimeWaterNavMesh true makes the submerged check include the water
            // NavMesh areas as well as the boxes.
            return TryFindNearestDryPosition(origin, dryMask, waterVolumes, shoreBuffer, maxSearchRadius, raycastTerrain, sampleNavMesh, fallbackNodes, out dryPosition, checkRuntimeWaterNavMesh: true);
        }

        /// <summary>
        /// Returns true with dryPosition = origin when origin is not in water. Otherwise it returns
        /// true only with a sampled and checked point. On failure, dryPosition stays at origin.
        /// </summary>
        public static bool TryFindNearestDryPosition(
            Vector3 origin,
            int navMeshMask,
            IList<WaterVolume> waterVolumes,
            float shoreBuffer,
            float maxSearchRadius,
            TerrainRaycastDelegate? raycastTerrain,
            NavMeshSampleDelegate? sampleNavMesh,
            IList<Vector3>? fallbackNodes,
            out Vector3 dryPosition,
            bool checkRuntimeWaterNavMesh = false)
        {
            dryPosition = origin;
            float waterSurfaceY;
            bool isSubmerged = checkRuntimeWaterNavMesh
                ? IsPositionInStaticWater(origin, waterVolumes, shoreBuffer, out waterSurfaceY)
                : IsPositionInWaterVolumes(origin, waterVolumes, shoreBuffer, out waterSurfaceY);

            if (!isSubmerged)
            {
                return true;
            }

            // Without a sampler no candidate can be checked, so a submerged origin fails
            // immediately.
            if (sampleNavMesh == null)
            {
                return false;
            }

            int dryMask = GetDryNavMeshMask(navMeshMask);
            // The radius is at least 15 m, and rings sit every 2 m. For example, maxSearchRadius
            // 80 gives rings at 2, 4, … 80, which is 40 rings.
            float searchRadius = Mathf.Max(15.0f, maxSearchRadius);
            float stepSize = 2.0f;

            // Track the best candidate
            bool foundDryPoint = false;
            float bestDistance = float.MaxValue;
            Vector3 bestPoint = origin;
            float currentMaxSearchRadius = searchRadius;

            // Expanding ring search outward
            for (float radius = stepSize; radius <= currentMaxSearchRadius; radius += stepSize)
            {
                // For example, radius 14 falls in the middle tier, giving 24 samples spaced 15°
                // apart.
                int angleSteps = radius <= 12.0f 
                    ? AngleStepsCountByTier[0] 
                    : (radius <= 30.0f ? AngleStepsCountByTier[1] : AngleStepsCountByTier[2]);

                float angleStep = 360.0f / angleSteps;
                
                for (int i = 0; i < angleSteps; i++)
                {
                    float angleRad = i * angleStep * Mathf.Deg2Rad;
                    float x = origin.x + Mathf.Cos(angleRad) * radius;
                    float z = origin.z + Mathf.Sin(angleRad) * radius;
                    
                    // The downward ray starts 18 m above the higher of origin and water surface
                    // and reaches 45 m, so it finds ground down to 27 m below that level.
                    float surfaceEvalY = Mathf.Max(origin.y, waterSurfaceY) + 18.0f;
                    // This is the probe height used when the terrain ray misses.
                    Vector3 probePoint = new Vector3(x, Mathf.Max(origin.y, waterSurfaceY), z);

                    if (raycastTerrain != null && raycastTerrain(new Vector3(x, surfaceEvalY, z), 45.0f, out Vector3 hitPt))
                    {
                        probePoint = hitPt;
                    }

                    // Sample dry path: first try relative to the terrain surface, then the water surface level, then the origin height
                    if (TrySampleDryPointAt(probePoint, 5.0f, dryMask, waterVolumes, shoreBuffer, raycastTerrain, sampleNavMesh, out Vector3 validPt) ||
                        TrySampleDryPointAt(new Vector3(x, waterSurfaceY, z), 6.5f, dryMask, waterVolumes, shoreBuffer, raycastTerrain, sampleNavMesh, out validPt) ||
                        TrySampleDryPointAt(new Vector3(x, origin.y, z), 6.5f, dryMask, waterVolumes, shoreBuffer, raycastTerrain, sampleNavMesh, out validPt))
                    {
                        // The distance is 3D, so a candidate far above or below origin ranks as
                        // farther.
                        float distance = Vector3.Distance(origin, validPt);
                        if (distance < bestDistance)
                        {
                            bestDistance = distance;
                            bestPoint = validPt;
                            
                            // Only the first success narrows the search; later, nearer points
                            // update the best point but not the limit.
                            if (!foundDryPoint)
                            {
                                foundDryPoint = true;
                                currentMaxSearchRadius = Mathf.Min(searchRadius, radius + stepSize * 2.0f);
                            }
                        }
                    }
                }
            }

            if (foundDryPoint)
            {
                dryPosition = bestPoint;
                return true;
            }

            // Fallback to outside AI dry nodes or outside AI nodes
            if (fallbackNodes != null && fallbackNodes.Count > 0)
            {
                float fallbackDistance = float.MaxValue;
                Vector3 fallbackBest = origin;
                bool foundFallback = false;

                for (int i = 0; i < fallbackNodes.Count; i++)
                {
                    Vector3 nodePos = fallbackNodes[i];
                    if (TrySampleDryPointAt(nodePos, 8.0f, dryMask, waterVolumes, shoreBuffer, raycastTerrain, sampleNavMesh, out Vector3 validPt))
                    {
                        float distance = Vector3.Distance(origin, validPt);
                        if (distance < fallbackDistance)
                        {
                            fallbackDistance = distance;
                            fallbackBest = validPt;
                            foundFallback = true;
                        }
                    }
                }

                if (foundFallback)
                {
                    dryPosition = fallbackBest;
                    return true;
                }
            }

            return false;
        }

        public static bool ShouldRelocateBeesToHive(Vector3 beePosition, Vector3 hivePosition, float maxAllowedDistance)
        {
            // The comparison is strict, so a distance exactly equal to the limit does not trigger
            // relocation.
            return Vector3.Distance(beePosition, hivePosition) > maxAllowedDistance;
        }

        /// <summary>
        /// For example, last known (0,0,0), hive at (4,0,0) and threshold 3.5 give 4 &gt; 3.5, so
        /// the corrected position is (4, 0.5, 0).
        /// </summary>
        public static bool ShouldCorrectLastKnownHivePosition(Vector3 lastKnownHivePosition, Vector3 actualHivePosition, float threshold, out Vector3 correctedPosition)
        {
            if (Vector3.Distance(lastKnownHivePosition, actualHivePosition) > threshold)
            {
                correctedPosition = actualHivePosition + Vector3.up * 0.5f;
                return true;
            }
            correctedPosition = lastKnownHivePosition;
            return false;
        }

        /// <summary>
        /// A negative size would put min above max, which reverses the clamp and range tests below.
        /// Taking absolute values keeps the center and restores a proper box.
        /// </summary>
        public static Bounds NormalizeBounds(Bounds bounds)
        {
            Vector3 size = bounds.size;
            return new Bounds(bounds.center, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)));
        }

        /// <summary>
        /// The test is inclusive on every face, so points exactly on the surface count as inside.
        /// </summary>
        public static bool ContainsPointAABB(Bounds bounds, Vector3 point)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            return point.x >= min.x && point.x <= max.x &&
                   point.y >= min.y && point.y <= max.y &&
                   point.z >= min.z && point.z <= max.z;
        }

        /// <summary>
        /// Returns the nearest point on or in the box; a point already inside comes back unchanged.
        /// </summary>
        public static Vector3 ClampPointToAABB(Bounds bounds, Vector3 point)
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            return new Vector3(
                Mathf.Clamp(point.x, min.x, max.x),
                Mathf.Clamp(point.y, min.y, max.y),
                Mathf.Clamp(point.z, min.z, max.z)
            );
        }

        /// <summary>
        /// Only the X/Z footprint is compared, and height is ignored. A null list returns false.
        /// </summary>
        public static bool IsOverLargeWaterTable(Vector3 point, IList<WaterVolume> waterVolumes)
        {
            if (waterVolumes == null)
                return false;

            for (int i = 0; i < waterVolumes.Count; i++)
            {
                var volume = waterVolumes[i];
                Bounds b = NormalizeBounds(volume.Bounds);
                
                if (b.size.x >= 40.0f || b.size.z >= 40.0f)
                {
                    if (point.x >= b.min.x && point.x <= b.max.x &&
                        point.z >= b.min.z && point.z <= b.max.z)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// First samples through the delegate with the dry mask, then rejects points inside the
        /// water boxes. Over a large water table, when a raycast is available, it also casts down
        /// at eight points on a circle around the candidate. It rejects the candidate if any ground
        /// hit lies in water. On failure the out value stays at probePoint.
        /// </summary>
        private static bool TrySampleDryPointAt(
            Vector3 probePoint,
            float maxSampleDistance,
            int dryMask,
            IList<WaterVolume> waterVolumes,
            float shoreBuffer,
            TerrainRaycastDelegate? raycastTerrain,
            NavMeshSampleDelegate sampleNavMesh,
            out Vector3 validDryNavMeshPoint)
        {
            validDryNavMeshPoint = probePoint;
            
            if (!sampleNavMesh(probePoint, maxSampleDistance, dryMask, out Vector3 navMeshPoint))
            {
                return false;
            }

            // Check if point is in water volumes
            if (IsPositionInWaterVolumes(navMeshPoint, waterVolumes, shoreBuffer, out _))
            {
                return false;
            }

            // The ring probe radius is at least 0.5 m.
            float buf = Mathf.Max(0.5f, shoreBuffer);

            // Probe cardinal directions and diagonals by radius to verify it is safe and not submerged
            if (raycastTerrain != null && IsOverLargeWaterTable(navMeshPoint, waterVolumes))
            {
                float verifyY = navMeshPoint.y + 8.0f;
                // The diagonals are scaled by √½ so all eight probes lie on the same circle. For
                // example, buf 2 gives diagonal offsets of about 1.414.
                float distDiag = buf * 0.70710678f; // cos(45 deg)

                Vector2[] offsets = new Vector2[]
                {
                    new Vector2(buf, 0),
                    new Vector2(-buf, 0),
                    new Vector2(0, buf),
                    new Vector2(0, -buf),
                    new Vector2(distDiag, distDiag),
                    new Vector2(-distDiag, distDiag),
                    new Vector2(distDiag, -distDiag),
                    new Vector2(-distDiag, -distDiag)
                };

                for (int i = 0; i < offsets.Length; i++)
                {
                    Vector2 off = offsets[i];
                    Vector3 probeOff = new Vector3(navMeshPoint.x + off.x, verifyY, navMeshPoint.z + off.y);

                    // Casting from 8 m above for 20 m reaches 12 m below the candidate. Offsets
                    // where the ray hits nothing are not treated as water.
                    if (raycastTerrain(probeOff, 20.0f, out Vector3 hitPtOff))
                    {
                        if (IsPositionInWaterVolumes(hitPtOff, waterVolumes, 0.1f, out _))
                        {
                            return false;
                        }
                    }
                }
            }

            validDryNavMeshPoint = navMeshPoint;
            return true;
        }
    }

    /// <summary>
    /// Implementations return true and set hitPoint on a hit. Callers read hitPoint only after
    /// true.
    /// </summary>
    public delegate bool TerrainRaycastDelegate(Vector3 rayOrigin, float maxDistance, out Vector3 hitPoint);
    /// <summary>
    /// Implementations return true with a usable navMeshPoint. Callers read it only after true.
    /// </summary>
    public delegate bool NavMeshSampleDelegate(Vector3 probePoint, float maxDistance, int navMeshMask, out Vector3 navMeshPoint);
}

// Stand-in for Unity's navigation (UnityEngine.AI and Unity.AI.Navigation, not served by any registry). The NavMesh is
// the top face of each enabled solid collider of an active object; a face has the area of the active
// NavMeshModifierVolume that holds its centre, else 0 (Walkable).
using UnityEngine;
using Unity.AI.Navigation;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        private static readonly string[] BuiltInAreas = { "Walkable", "Not Walkable", "Jump" };

        public static int GetAreaFromName(string areaName) => System.Array.IndexOf(BuiltInAreas, areaName);

        /// <summary>The nearest point, within maxDistance, of a NavMesh face whose area is in areaMask.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            float nearest = maxDistance;
            bool found = false;
            var volumes = Object.FindObjectsOfType<NavMeshModifierVolume>();
            foreach (var collider in Object.FindObjectsOfType<Collider>())
            {
                if (!collider.enabled || collider.isTrigger)
                    continue;

                Bounds b = collider.bounds;
                int area = 0;
                foreach (var volume in volumes)
                {
                    var box = new Bounds(volume.transform.TransformPoint(volume.center), Vector3.Scale(volume.transform.lossyScale, volume.size));
                    if (volume.isActiveAndEnabled && box.Contains(new Vector3(b.center.x, b.max.y, b.center.z)))
                        area = volume.area;
                }

                var point = new Vector3(Mathf.Clamp(sourcePosition.x, b.min.x, b.max.x), b.max.y, Mathf.Clamp(sourcePosition.z, b.min.z, b.max.z));
                float distance = Vector3.Distance(sourcePosition, point);
                if ((areaMask & (1 << area)) != 0 && distance <= nearest)
                {
                    nearest = distance;
                    hit.position = point;
                    found = true;
                }
            }
            return found;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            return true;
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshModifierVolume : MonoBehaviour
    {
        public int area;
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }
}

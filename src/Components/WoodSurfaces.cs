/*
 * Finds world surfaces near a point and chooses a spread-out few for wood to grow from. Around
 * casts a fixed set of rays plus eight downward probes on a ring and marks each hit as wall or
 * floor. Pick keeps the hits lying beyond the target as seen from him and shuffles them. It then
 * orders walls first and greedily keeps ones at least 50° apart around the target.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Finds walls and floor around a point for wood to grow from.
    public static class WoodSurfaces
    {
        public struct Surface
        {
            public Vector3 point;
            public Vector3 normal;
            public float distance;
            public bool wall;
        }

        /// <summary>
        /// Built once: down, up, twelve level rays every 30°, and on every other level ray a
        /// downward and an upward tilt, 26 in all.
        /// </summary>
        private static readonly Vector3[] ways = Directions();

        // Rays in every direction from the point, plus the floor under a ring of spots around it.
        public static List<Surface> Around(Vector3 point, float minimum, float reach)
        {
            var found = new List<Surface>();
            // Hits nearer than minimum are dropped. A hit is a wall when its normal's vertical
            // part is under 0.6 either way, so floors and ceilings are not walls.
            foreach (Vector3 way in ways)
                if (Physics.Raycast(point, way, out RaycastHit hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                    && hit.distance >= minimum)
                    found.Add(new Surface
                    {
                        point = hit.point, normal = hit.normal, distance = hit.distance,
                        wall = Mathf.Abs(hit.normal.y) < 0.6f
                    });
            for (int around = 0; around < 8; around++)
            {
                // Probes start 6 above a ring of lashRing radius and look down 30. A hit is kept
                // by its straight-line distance from the point and always counts as floor.
                Vector3 over = point + Quaternion.AngleAxis(around * 45f, Vector3.up) * Vector3.forward * HashiramaStaticValues.lashRing
                    + Vector3.up * 6f;
                if (Physics.Raycast(over, Vector3.down, out RaycastHit hit, 30f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    float distance = Vector3.Distance(hit.point, point);
                    if (distance >= minimum && distance <= reach)
                        found.Add(new Surface { point = hit.point, normal = hit.normal, distance = distance, wall = false });
                }
            }
            return found;
        }

        // Walls first, then floor, spread apart and in front of him.
        public static List<Surface> Pick(Vector3 target, Vector3 him, int count, float minimum, float reach)
        {
            var all = Around(target, minimum, reach);
            Vector3 towardHim = him - target;
            towardHim.y = 0f;
            towardHim = towardHim.sqrMagnitude > 0.01f ? towardHim.normalized : Vector3.zero;
            Vector3 ahead = -towardHim;
            // A surface stays only if it lies at least 3 beyond him along the line from him
            // through the target, and at least 6 from him. When he stands straight above the
            // target, ahead is zero and every surface is dropped.
            all.RemoveAll(s => Vector3.Dot(new Vector3(s.point.x - him.x, 0f, s.point.z - him.z), ahead) < 3f
                || Vector3.Distance(s.point, him) < 6f);
            // Fisher-Yates shuffle. The integer Random.Range excludes its maximum, so i + 1 lets
            // an element keep its place.
            for (int i = all.Count - 1; i > 0; i--)
            {
                int other = Random.Range(0, i + 1);
                (all[i], all[other]) = (all[other], all[i]);
            }
            var order = new List<Surface>();
            order.AddRange(all.FindAll(s => s.wall));
            order.AddRange(all.FindAll(s => !s.wall));
            var picked = new List<Surface>();
            foreach (Surface candidate in order)
            {
                if (picked.Count >= count) break;
                bool clear = true;
                foreach (Surface already in picked)
                    if (Vector3.Angle(candidate.point - target, already.point - target) < 50f) clear = false;
                if (clear) picked.Add(candidate);
            }
            return picked;
        }

        private static Vector3[] Directions()
        {
            var dirs = new List<Vector3> { Vector3.down, Vector3.up };
            for (int i = 0; i < 12; i++)
            {
                Vector3 level = Quaternion.AngleAxis(i * 30f, Vector3.up) * Vector3.forward;
                dirs.Add(level);
                if (i % 2 == 0)
                {
                    dirs.Add((level - Vector3.up * 0.8f).normalized);
                    dirs.Add((level + Vector3.up * 0.6f).normalized);
                }
            }
            return dirs.ToArray();
        }
    }
}

using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    public static class GroundPath
    {
        // Straight down from above the point; the point's own height on a miss.
        public static float GroundY(Vector3 point)
        {
            RaycastHit hit;
            // The ray starts 4 m above the point and reaches 6 m below it.
            if (Physics.Raycast(point + Vector3.up * 4f, Vector3.down, out hit, 10f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point.y;
            return point.y;
        }

        // One step along a direction, pulled toward the floor under its end by
        // at most `1.5 x distance` (never less than 0.1).
        public static Vector3 Step(Vector3 position, Vector3 direction, float distance)
        {
            var toHere = position + direction * distance;
            float floorY = GroundY(toHere);
            // Example: a 2 m step can move at most 3 m toward the floor in one call. A miss keeps
            // the height unchanged.
            toHere.y = Mathf.MoveTowards(toHere.y, floorY, Mathf.Max(0.1f, distance * 1.5f));
            return toHere;
        }
    }
}

// Stand-in for the Unity engine: Physics queries against the flat ground (y = 0, layer 11), box and sphere colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct LayerMask
    {
        private int mask;

        public int value
        {
            get => mask;
            set => mask = value;
        }

        public static implicit operator int(LayerMask m) => m.mask;

        public static implicit operator LayerMask(int m) => new LayerMask { mask = m };
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider ? collider.transform : null;
        public Rigidbody rigidbody => collider ? collider.GetComponent<Rigidbody>() : null;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        private const int WorldLayer = 11;

        /// <summary>
        /// The ground is a lazily created object that holds a bare Collider on layer 11. Queries
        /// treat it as an endless plane at y = 0, not as a collider shape. Unity has no such
        /// implicit ground.
        /// </summary>
        private static GameObject ground;

        private static Collider Ground
        {
            get
            {
                if (!ground)
                {
                    ground = new GameObject("Ground") { layer = WorldLayer };
                    ground.AddComponent<Collider>();
                }
                return ground.GetComponent<Collider>();
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>
        /// Results are filled in sorted nearest first, whereas Unity gives no order for them.
        /// </summary>
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            int n = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            // The query sphere picks up the ground whenever its lowest point is at or below y = 0,
            // even when the whole sphere is underground.
            if (InMask(WorldLayer, layerMask) && position.y - radius <= 0f) found.Add(Ground);
            foreach (Collider c in Colliders(layerMask, queryTriggerInteraction))
            {
                if (c is SphereCollider s)
                {
                    (Vector3 center, float r) = WorldSphere(s);
                    if ((center - position).sqrMagnitude <= (r + radius) * (r + radius)) found.Add(c);
                }
                else if (c is BoxCollider b)
                {
                    Vector3 local = BoxLocal(b, position, out Vector3 half, out _);
                    var closest = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
                    if ((closest - local).sqrMagnitude <= radius * radius) found.Add(c);
                }
            }
            return found.ToArray();
        }

        private const int AllLayers = ~0;

        private static bool InMask(int layer, int mask) => (mask & (1 << layer)) != 0;

        /// <summary>
        /// Only SphereCollider and BoxCollider shapes are tested by the queries that use this. Any
        /// other collider, such as a plain Collider, is never hit or found, whereas Unity tests
        /// every collider shape.
        /// </summary>
        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
        {
            foreach (GameObject go in Frame.objects.ToArray())
            {
                if (!go || !go.activeInHierarchy || !InMask(go.layer, layerMask)) continue;
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled && !(col.isTrigger && query == QueryTriggerInteraction.Ignore)) yield return col;
                }
            }
        }

        private static (Vector3, float) WorldSphere(SphereCollider s)
        {
            Vector3 scale = s.transform.lossyScale;
            float m = System.Math.Max(System.Math.Abs(scale.x), System.Math.Max(System.Math.Abs(scale.y), System.Math.Abs(scale.z)));
            return (s.transform.TransformPoint(s.center), s.radius * m);
        }

        // A point in the box's frame (centered, unrotated) with the box's world half size.
        private static Vector3 BoxLocal(BoxCollider b, Vector3 point, out Vector3 half, out Quaternion rotation)
        {
            Vector3 scale = b.transform.lossyScale;
            half = new Vector3(System.Math.Abs(b.size.x * scale.x), System.Math.Abs(b.size.y * scale.y), System.Math.Abs(b.size.z * scale.z)) * 0.5f;
            rotation = b.transform.rotation;
            return Quaternion.Inverse(rotation) * (point - b.transform.TransformPoint(b.center));
        }

        // Every hit of a ray (radius 0) or a swept ball along the direction, nearest first.
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return hits;
            // The ground is hit only by casts that head downward and start with the ball's bottom
            // at or above y = 0. A cast starting below it, or going level or upward, passes
            // through.
            if (InMask(WorldLayer, layerMask) && dir.y < 0f && origin.y - radius >= 0f)
            {
                float t = (origin.y - radius) / -dir.y;
                if (t <= maxDistance)
                {
                    Vector3 at = origin + dir * t;
                    hits.Add(new RaycastHit { point = new Vector3(at.x, 0f, at.z), normal = Vector3.up, distance = t, collider = Ground });
                }
            }
            foreach (Collider c in Colliders(layerMask, query))
            {
                if (c is SphereCollider s)
                {
                    (Vector3 center, float r) = WorldSphere(s);
                    float total = r + radius;
                    Vector3 oc = origin - center;
                    if (oc.sqrMagnitude <= total * total) continue;
                    float bq = Vector3.Dot(oc, dir);
                    float disc = bq * bq - (oc.sqrMagnitude - total * total);
                    if (disc < 0f) continue;
                    float t = -bq - (float)System.Math.Sqrt(disc);
                    if (t < 0f || t > maxDistance) continue;
                    Vector3 normal = (origin + dir * t - center).normalized;
                    hits.Add(new RaycastHit { point = center + normal * r, normal = normal, distance = t, collider = c });
                }
                else if (c is BoxCollider b)
                {
                    Vector3 local = BoxLocal(b, origin, out Vector3 half, out Quaternion rot);
                    // Growing the box by the radius on every side treats the swept ball as a
                    // square-edged box. A sweep that passes near an edge or corner can therefore
                    // report a hit that Unity's exact sweep would miss, and the returned point can
                    // lie off the box.
                    half += new Vector3(radius, radius, radius);
                    Vector3 d = Quaternion.Inverse(rot) * dir;
                    if (SlabHit(local, d, half, out float t, out Vector3 n) && t <= maxDistance)
                    {
                        Vector3 normal = rot * n;
                        hits.Add(new RaycastHit { point = origin + dir * t - normal * radius, normal = normal, distance = t, collider = c });
                    }
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // Ray against an axis-aligned box centered at the origin; a ray starting inside misses.
        private static bool SlabHit(Vector3 o, Vector3 d, Vector3 half, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float ha = axis == 0 ? half.x : axis == 1 ? half.y : half.z;
                if (System.Math.Abs(da) < 1e-9f)
                {
                    if (oa < -ha || oa > ha) return false;
                    continue;
                }
                float t1 = (-ha - oa) / da;
                float t2 = (ha - oa) / da;
                float sign = -1f;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    sign = 1f;
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
                }
                tMax = System.Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMin < 0f) return false;
            t = tMin;
            return true;
        }
    }
}

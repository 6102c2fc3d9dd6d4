using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    /// <summary>
    /// Where Hashirama stands on the intro pillar, in the pillar's own space. Measured once from the pillar's
    /// mesh: the highest surface over the upper part of the pillar, or at worst its top over the centre.
    /// </summary>
    public static class PillarStand
    {
        /// <summary>
        /// This is a process-wide cache. The first pillar measured decides the answer for every
        /// later call, whichever pillar is passed, and a failure is cached as null.
        /// </summary>
        private static bool done;
        private static Vector3? stand;

        public static Vector3? Of(GameObject pillar)
        {
            if (done)
            {
                return stand;
            }
            // Measured once even if it fails, so the intro is not measured again every time the scene is entered.
            done = true;

            var meshFilter = pillar ? pillar.GetComponentInChildren<MeshFilter>() : null;
            Mesh mesh = meshFilter ? meshFilter.sharedMesh : null;
            // Vertices can only be read from a readable mesh.
            if (!mesh || !mesh.isReadable)
            {
                return null;
            }
            // In the pillar's own space: points move between objects without caring where either one sits.
            Transform owner = pillar.transform;
            Vector3[] vertices = mesh.vertices;
            var points = new Vector3[vertices.Length];
            float top = float.MinValue;
            float bottom = float.MaxValue;
            for (int i = 0; i < vertices.Length; i++)
            {
                // Each vertex goes from the mesh's transform into the pillar root's space, so a
                // mesh on an offset child still lines up.
                points[i] = owner.InverseTransformPoint(meshFilter.transform.TransformPoint(vertices[i]));
                top = Mathf.Max(top, points[i].y);
                bottom = Mathf.Min(bottom, points[i].y);
            }
            // Only the upper part of the pillar counts for its extent.
            float cut = top - (top - bottom) * 0.15f;
            // Extents come only from the top 15 % of the height. Example: with top 10 and bottom
            // 0, the cut is at 8.5.
            float minX = float.MaxValue, maxX = float.MinValue, minZ = float.MaxValue, maxZ = float.MinValue;
            foreach (Vector3 point in points)
            {
                if (point.y < cut)
                {
                    continue;
                }
                minX = Mathf.Min(minX, point.x);
                maxX = Mathf.Max(maxX, point.x);
                minZ = Mathf.Min(minZ, point.z);
                maxZ = Mathf.Max(maxZ, point.z);
            }
            float centreX = (minX + maxX) * 0.5f;
            float centreZ = (minZ + maxZ) * 0.5f;
            int[] triangles = mesh.triangles;
            float SurfaceAt(float px, float pz)
            {
                float best = float.MinValue;
                for (int t = 0; t < triangles.Length; t += 3)
                {
                    Vector3 a = points[triangles[t]];
                    Vector3 b = points[triangles[t + 1]];
                    Vector3 c = points[triangles[t + 2]];
                    // Barycentric test in the XZ plane. Triangles with almost no XZ area, such as
                    // walls, are skipped.
                    float denominator = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
                    if (Mathf.Abs(denominator) < 1e-6f)
                    {
                        continue;
                    }
                    float u = ((b.z - c.z) * (px - c.x) + (c.x - b.x) * (pz - c.z)) / denominator;
                    float v = ((c.z - a.z) * (px - c.x) + (a.x - c.x) * (pz - c.z)) / denominator;
                    // Where the point lies inside a triangle, its height is interpolated. The
                    // maximum keeps the topmost of overlapping surfaces, and the result is
                    // MinValue when nothing covers the point.
                    if (u >= 0f && v >= 0f && u + v <= 1f)
                    {
                        best = Mathf.Max(best, u * a.y + v * b.y + (1f - u - v) * c.y);
                    }
                }
                return best;
            }
            // He stands where the surface is highest on the line from the centre out to the far edge along Z.
            float highest = float.MinValue;
            const int rows = 48;
            for (int i = 0; i <= rows; i++)
            {
                // There are 49 samples from the centre out to maxZ, both ends included.
                float along = centreZ + (maxZ - centreZ) * i / rows;
                float height = SurfaceAt(centreX, along);
                // A MinValue result never beats the start value. Ties keep the sample nearer the
                // centre.
                if (height > highest)
                {
                    highest = height;
                    stand = new Vector3(centreX, height, along);
                }
            }
            stand ??= new Vector3(centreX, top, centreZ);
            Log.Info($"intro trunk: he stands at {stand} (its top {top:0.0})");
            return stand;
        }
    }

    /// <summary>
    /// Sinks a pillar back into the ground with a shudder, then removes it.
    /// </summary>
    public class PillarSink : MonoBehaviour
    {
        private bool sinking;
        private float started;
        private Vector3 from;
        private float depth;
        private const float sinkTime = 1.6f;
        
        public void Sink()
        {
            // Repeat calls are ignored, so the start time and start position are never reset
            // mid-sink.
            if (sinking)
            {
                return;
            }
            sinking = true;
            started = Time.time;
            from = transform.position;
            var renderer = GetComponentInChildren<Renderer>();
            // The sink goes the renderer's full height plus 2 m so the pillar ends wholly
            // underground. Without a renderer it sinks 20 m.
            depth = renderer ? renderer.bounds.size.y + 2f : 20f;
            Util.PlaySound(HashiramaSounds.tree, gameObject);
            if (HashiramaAssets.dust)
            {
                EffectManager.SpawnEffect(HashiramaAssets.dust,
                    new EffectData { origin = from + Vector3.up, scale = 4f }, false);
            }
        }
        
        private void Update()
        {
            if (!sinking)
            {
                return;
            }
            float t = Mathf.Clamp01((Time.time - started) / sinkTime);
            // The shudder fades linearly to zero as the sink completes.
            float wobble = Mathf.Sin(Time.time * 60f) * 0.12f * (1f - t);
            // Ease-in: halfway through the time, the pillar has sunk a quarter of the depth.
            transform.position = from + Vector3.down * (depth * t * t) + new Vector3(wobble, 0f, -wobble);
            if (t >= 1f)
            {
                Destroy(gameObject);
            }
        }
    }
}

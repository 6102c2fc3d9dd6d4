using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // One tree's life: its wood rises out of the ground, holds, then sinks back, and the
    // DestroyOnTimer is set to outlast all three.
    public class GrowOut : MonoBehaviour
    {
        public bool drop;
        public float riseTime = 0.14f;
        public float holdTime = 0.7f;
        public float sinkTime = 0.45f;
        public float lean = 12f;

        // Whether the wood gets a random yaw and lean when it comes up.
        public bool spin = true;

        /// <summary>
        /// 3 is the height used until Start measures the renderers.
        /// </summary>
        float age, height = 3f;

        Transform wood;
        Vector3 rest;

        // Extend keeps the tree standing at least `seconds` longer; EndHold starts the sink now
        // (or right after the rise, if it is still rising).

        public bool Standing { get { return age < riseTime + holdTime; } }

        public void Extend(float seconds)
        {
            // Never shortens the hold. Example: rise 0.14, age 1.0, seconds 2, so hold becomes at
            // least 2.86 and ends at age 3.0.
            holdTime = Mathf.Max(holdTime, age + seconds - riseTime);
            DestroyOnTimer timer = GetComponent<DestroyOnTimer>();
            // Lifetime is the three phases plus a 0.6 s margin; with the defaults, 0.14 + 0.7 +
            // 0.45 + 0.6 = 1.89 s.
            if (timer) timer.duration = riseTime + holdTime + sinkTime + 0.6f;
        }

        public void EndHold()
        {
            // While rising, age − riseTime is negative, so the hold becomes 0 and the sink follows
            // the rise. Once sinking, nothing changes.
            if (age < riseTime + holdTime)
                holdTime = Mathf.Max(0f, age - riseTime);
            DestroyOnTimer timer = GetComponent<DestroyOnTimer>();
            if (timer) timer.duration = riseTime + holdTime + sinkTime + 0.6f;
        }

        void Start()
        {
            // A positive genericFloat on the effect data overrides the hold time; OthersDim can
            // shorten it further.
            EffectComponent fx = GetComponent<EffectComponent>();
            // The override is applied first, then OthersDim scales the result.
            if (fx && fx.effectData != null && fx.effectData.genericFloat > 0f)
                holdTime = fx.effectData.genericFloat;

            OthersDim dim = GetComponent<OthersDim>();
            if (dim && dim.hold < 1f && dim.Others)
                holdTime = holdTime * dim.hold;

            wood = transform.Find("Wood");
            if (!wood) wood = transform; // no "Wood" child: the whole object rises

            rest = wood.localPosition;
            Bounds b = default;
            bool any = false;
            foreach (Renderer r in wood.GetComponentsInChildren<Renderer>(true))
            {
                // Particle renderers are left out of the bounds. Height is at least 0.5, and 3
                // when nothing is measured.
                if (r is ParticleSystemRenderer) continue;
                if (!any) b = r.bounds; else b.Encapsulate(r.bounds);
                any = true;
            }
            height = any ? Mathf.Max(0.5f, b.size.y) : 3f;

            // The seed depends only on world x and z and lies in [0, 1), so a tree at the same
            // spot always gets the same yaw and lean.
            float seed = Mathf.Abs(Mathf.Sin(transform.position.x * 12.9898f + transform.position.z * 78.233f) * 43758.55f) % 1f;
            if (spin)
                wood.localRotation = Quaternion.Euler((seed - 0.5f) * 2f * lean, seed * 360f, (Mathf.Repeat(seed * 7.3f, 1f) - 0.5f) * 2f * lean) * wood.localRotation;

            DestroyOnTimer timer = GetComponent<DestroyOnTimer>();
            if (timer) timer.duration = riseTime + holdTime + sinkTime + 0.6f;

            // Posed at age 0 before the first frame, so the wood starts out of place instead of
            // showing at rest.
            Apply(0f);

            // A nonzero genericUInt registers this tree with the Forest Fire.
            uint owner = fx && fx.effectData != null ? fx.effectData.genericUInt : 0;
            if (owner != 0)
                Bonds.ForestFire.Planted(this, owner);
        }

        void Update()
        {
            age += Time.deltaTime;
            Apply(age);
        }

        void Apply(float t)
        {
            if (!wood) return;
            // height comes from world-space bounds; dividing by the world y scale gives a local
            // offset. The 0.01 floor guards a zero scale.
            float scaleY = Mathf.Max(0.01f, transform.lossyScale.y);
            float sink = height / scaleY * (drop ? 3.5f : 1.05f);
            float dy;
            if (t < riseTime)
            {
                float k = t / riseTime;
                float ease = 1f - (1f - k) * (1f - k);
                // A tree starts 1.05 heights below and eases up with a bump of up to 6% at
                // mid-rise; a dropped one starts 3.5 heights above and falls. Example at k 0.5:
                // ease 0.75, dy = −0.25 + 0.06 = −0.19 of sink.
                dy = (drop ? 1f : -1f) * sink * (1f - ease) + (drop ? 0f : sink * 0.06f * Mathf.Sin(k * Mathf.PI));
            }
            else if (t < riseTime + holdTime)
            {
                dy = 0f;
            }
            else
            {
                float k = Mathf.Clamp01((t - riseTime - holdTime) / sinkTime);
                // Both kinds sink the same way, speeding up, down to 1.05 heights below rest.
                dy = -height / scaleY * 1.05f * k * k;
            }
            wood.localPosition = rest + Vector3.up * dy;
        }
    }

    // Keeps a dome effect at its owner's feet until the owner is grounded, and ends the dome's
    // hold once the owner no longer has the dome buff.
    public class DomeFollow : MonoBehaviour
    {
        CharacterBody body;
        GrowOut grow;
        bool settled;
        bool ended;
        float age;

        void Start()
        {
            EffectComponent fx = GetComponent<EffectComponent>();
            GameObject owner = fx && fx.effectData != null ? fx.effectData.rootObject : null;
            body = owner ? owner.GetComponent<CharacterBody>() : null;
            grow = GetComponent<GrowOut>();
        }

        void LateUpdate()
        {
            // Without an owner body the dome neither follows nor ends early.
            if (!body) return;
            age += Time.deltaTime;

            // Follows the feet only until the owner first lands, then stays put. A body without a
            // motor settles at once.
            if (!settled)
            {
                transform.position = body.footPosition;
                if (!body.characterMotor || body.characterMotor.isGrounded)
                    settled = true;
            }

            // Nothing is checked in the first 0.3 s, so a buff not yet present then cannot end the
            // hold. ended makes EndHold run once.
            if (!ended && age > 0.3f && !body.HasBuff(HashiramaBuffs.domeBuff))
            {
                ended = true;
                if (grow) grow.EndHold();
            }
        }
    }

    // The wood dragon's mesh, read once from its prefab and stored per vertex in a frame that
    // runs from the head toward the tail, so it can be bent along a path.
    internal class DragonShape
    {
        public float[] along, side, up, normalAlong, normalSide, normalUp;
        public int[] triangles;
        public Vector2[] uv;
        public Material material;
        // UVs for the second material slot; null, together with grain, when no mesh has a
        // second UV set or the biggest mesh has no second material.
        public Vector2[] uv2;
        public Material grain;
        public float length;

        static DragonShape cached;
        static bool tried;

        // Skinned meshes are baked before they are merged, so the merged mesh holds the pose the
        // renderers were drawing.

        public static DragonShape Get()
        {
            // tried is set only once the prefab exists, so an early call retries later but a
            // failed read is never repeated.
            if (cached == null && !tried && HashiramaAssets.dragonPrefab)
            {
                tried = true;
                cached = Read(HashiramaAssets.dragonPrefab);
            }
            return cached;
        }

        private static DragonShape Read(UnityEngine.GameObject prefab)
        {
            // Spawned at the origin with identity rotation and unit scale so its parts map into
            // the prefab's own frame. The instance is destroyed in the finally block.
            GameObject wooden = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            try
            {
                wooden.transform.localScale = Vector3.one;

                // The instance's animators are switched off so the skeleton stays in its rest pose.
                foreach (Animator animator in wooden.GetComponentsInChildren<Animator>(true))
                    animator.enabled = false;

                Transform root = wooden.transform;
                Transform head = root.GetComponentsInChildren<Transform>(true)
                    .FirstOrDefault((Transform t) => t.name.EndsWith("head bone01"));
                Transform tail = root.GetComponentsInChildren<Transform>(true)
                    .FirstOrDefault((Transform t) => t.name.EndsWith("spine bone12"));

                // owned marks meshes made here by baking; only those are destroyed, never shared
                // meshes.
                var meshes = new List<(Mesh mesh, Matrix4x4 toRoot, Material material, Material grain, bool owned)>();
                foreach (SkinnedMeshRenderer skin in wooden.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    if (!skin.sharedMesh) continue;
                    var baked = new Mesh();
                    skin.BakeMesh(baked);
                    meshes.Add((baked, root.worldToLocalMatrix * Matrix4x4.TRS(skin.transform.position, skin.transform.rotation, Vector3.one), skin.sharedMaterial, SecondMaterial(skin), true));
                }
                // Plain MeshFilter + MeshRenderer parts are taken as they are, when readable.
                foreach (MeshFilter mf in wooden.GetComponentsInChildren<MeshFilter>(true))
                {
                    MeshRenderer mr = mf.GetComponent<MeshRenderer>();
                    // Meshes that are not readable are skipped, since their vertices can't be read
                    // from script.
                    if (mf.sharedMesh && mf.sharedMesh.isReadable && mr)
                        meshes.Add((mf.sharedMesh, root.worldToLocalMatrix * mf.transform.localToWorldMatrix, mr.sharedMaterial, SecondMaterial(mr), false));
                }
                if (meshes.Count == 0 || !head || !tail)
                {
                    Log.Error($"the wood dragon's prefab: {meshes.Count} readable meshes, head bone {(bool)head}, tail bone {(bool)tail}");
                    foreach (var dropped in meshes)
                        if (dropped.owned) UnityEngine.Object.Destroy(dropped.mesh);
                    return null;
                }

                // Material slots come from the part with the most vertices.
                var biggest = meshes.OrderByDescending((p) => p.mesh.vertexCount).First();
                var shape = new DragonShape { material = biggest.material, grain = biggest.grain };

                var verts = new List<Vector3>();
                var normals = new List<Vector3>();
                var indices = new List<int>();
                var uvs = new List<Vector2>();
                var uv2s = new List<Vector2>();
                bool second = false;
                foreach (var part in meshes)
                {
                    Mesh mesh = part.mesh;
                    // first shifts each part's triangle indices into the merged vertex list.
                    int first = verts.Count;
                    foreach (Vector3 p in mesh.vertices) verts.Add(part.toRoot.MultiplyPoint3x4(p));
                    Vector3[] partNormals = mesh.normals;
                    for (int i = 0; i < mesh.vertexCount; i++)
                        normals.Add(i < partNormals.Length ? part.toRoot.MultiplyVector(partNormals[i]).normalized : Vector3.up);
                    Vector2[] partUvs = mesh.uv;
                    for (int i = 0; i < mesh.vertexCount; i++) uvs.Add(i < partUvs.Length ? partUvs[i] : Vector2.zero);
                    Vector2[] partUv2s = mesh.uv2;
                    second |= partUv2s.Length != 0;
                    for (int i = 0; i < mesh.vertexCount; i++) uv2s.Add(i < partUv2s.Length ? partUv2s[i] : Vector2.zero);
                    foreach (int idx in mesh.triangles) indices.Add(idx + first);
                    if (part.owned) UnityEngine.Object.Destroy(mesh);
                }

                // The frame: `along` from the head bone toward the tail bone, `up` away from the
                // jaw (or back, without one) and perpendicular to along, `side` their cross product.
                Vector3 from = root.InverseTransformPoint(head.position);
                Vector3 along = (root.InverseTransformPoint(tail.position) - from).normalized;
                Transform jaw = root.GetComponentsInChildren<Transform>(true)
                    .FirstOrDefault((Transform t) => t.name.EndsWith("jaw bone01"));
                Vector3 offset = jaw ? Vector3.ProjectOnPlane(root.InverseTransformPoint(jaw.position) - from, along) : Vector3.zero;
                // When the jaw offset is too small, back is used instead. If that runs along the
                // body, the next line falls back to up.
                Vector3 up = Vector3.ProjectOnPlane(offset.sqrMagnitude > 1e-5f ? -offset : Vector3.back, along).normalized;
                if (up.sqrMagnitude < 0.01f) up = Vector3.ProjectOnPlane(Vector3.up, along).normalized;
                Vector3 side = Vector3.Cross(up, along);

                int n = verts.Count;
                shape.along = new float[n];
                shape.side = new float[n];
                shape.up = new float[n];
                shape.normalAlong = new float[n];
                shape.normalSide = new float[n];
                shape.normalUp = new float[n];
                float nose = float.MaxValue;
                // nose is the frontmost vertex, so along starts at 0 there and length is the
                // largest along value.
                for (int i = 0; i < n; i++) nose = Mathf.Min(nose, Vector3.Dot(verts[i] - from, along));
                for (int i = 0; i < n; i++)
                {
                    Vector3 d = verts[i] - from;
                    shape.along[i] = Vector3.Dot(d, along) - nose;
                    shape.side[i] = Vector3.Dot(d, side);
                    shape.up[i] = Vector3.Dot(d, up);
                    shape.normalAlong[i] = Vector3.Dot(normals[i], along);
                    shape.normalSide[i] = Vector3.Dot(normals[i], side);
                    shape.normalUp[i] = Vector3.Dot(normals[i], up);
                    shape.length = Mathf.Max(shape.length, shape.along[i]);
                }
                shape.triangles = indices.ToArray();
                shape.uv = uvs.ToArray();
                // uv2 is kept only when some part had a second UV set and the biggest part has a
                // second material; otherwise grain is dropped.
                if (second && shape.grain)
                    shape.uv2 = uv2s.ToArray();
                else
                    shape.grain = null;
                Log.Info($"wood dragon read: {n} vertices, {shape.triangles.Length / 3} triangles, {shape.length:0.0} m long, grain {(bool)shape.grain}");
                return shape;
            }
            finally
            {
                UnityEngine.Object.Destroy(wooden);
            }
        }

        // The renderer's second material, or null when it has only one.
        static Material SecondMaterial(Renderer renderer)
        {
            Material[] slots = renderer.sharedMaterials;
            return slots.Length > 1 ? slots[1] : null;
        }
    }

    // A polyline resampled to points every `step` metres, with a unit direction at each point.
    internal class DragonPath
    {
        public const float step = 0.1f;

        readonly List<Vector3> at = new List<Vector3>();
        readonly List<Vector3> ahead = new List<Vector3>();

        /// <summary>
        /// (n − 1) × 0.1; a path of 0 or 1 points has length 0.
        /// </summary>
        public float Length { get { return Mathf.Max(0f, (at.Count - 1) * step); } }

        public void Build(IList<Vector3> curve)
        {
            at.Clear();
            ahead.Clear();
            if (curve.Count == 0) return;

            at.Add(curve[0]);
            float walked = 0f;
            Vector3 here = curve[0];
            for (int i = 1; i < curve.Count; i++)
            {
                Vector3 there = curve[i];
                float gap = Vector3.Distance(here, there);
                // walked is the distance since the last emitted point and carries across corners.
                // Example: two 0.25 m segments give points at 0.1, 0.2, 0.3 and 0.4. The last
                // curve point is kept only if it lands on a step. gap > 0 guards zero-length
                // segments.
                while (walked + gap >= step && gap > 0f)
                {
                    float fraction = (step - walked) / gap;
                    here = Vector3.Lerp(here, there, fraction);
                    gap = Vector3.Distance(here, there);
                    walked = 0f;
                    at.Add(here);
                }
                walked += gap;
                here = there;
            }

            // Directions: the difference of the neighbouring points, one-sided at either end; a
            // zero-length difference repeats the previous direction.
            int count = at.Count;
            for (int i = 0; i < count; i++)
            {
                Vector3 way = at[Mathf.Min(i + 1, count - 1)] - at[Mathf.Max(i - 1, 0)];
                // The first point falls back to forward.
                ahead.Add(way.sqrMagnitude > 1e-6f ? way.normalized : i > 0 ? ahead[i - 1] : Vector3.forward);
            }
        }

        // Past either end the path continues straight along the end direction.
        public void Sample(float s, out Vector3 point, out Vector3 way)
        {
            int last = at.Count - 1;
            // With fewer than two points, the single point or the origin is returned, facing
            // forward.
            if (last < 1)
            {
                point = at.Count > 0 ? at[0] : Vector3.zero;
                way = Vector3.forward;
                return;
            }
            if (s <= 0f)
            {
                way = ahead[0];
                point = at[0] + way * s;
                return;
            }
            // Example: s 0.25 gives index 2.5, halfway between points 2 and 3.
            float index = s / step;
            if (index >= last)
            {
                way = ahead[last];
                point = at[last] + way * ((index - last) * step);
                return;
            }
            int a = (int)index;
            float blend = index - a;
            point = Vector3.LerpUnclamped(at[a], at[a + 1], blend);
            // Renormalized because blending two unit directions shortens the result.
            way = Vector3.LerpUnclamped(ahead[a], ahead[a + 1], blend).normalized;
        }

        // Catmull-Rom through the points, `between` samples per segment, ending on the last point.
        public static List<Vector3> Smooth(IList<Vector3> points, int between)
        {
            var curve = new List<Vector3>();
            int count = points.Count;
            for (int i = 0; i < count - 1; i++)
            {
                // The end indices are clamped, so the end points stand in for their missing
                // neighbours.
                Vector3 beforeA = points[Mathf.Max(i - 1, 0)];
                Vector3 a = points[i];
                Vector3 b = points[i + 1];
                Vector3 after = points[Mathf.Min(i + 2, count - 1)];
                for (int j = 0; j < between; j++)
                {
                    // k runs from 0 up to but not including 1. With between 4 that is 0, 0.25, 0.5
                    // and 0.75, giving (count − 1) × between + 1 points in all.
                    float k = (float)j / between;
                    float k2 = k * k;
                    float k3 = k2 * k;
                    curve.Add(0.5f * (2f * a
                        + (b - beforeA) * k
                        + (2f * beforeA - 5f * a + 4f * b - after) * k2
                        + (3f * a - beforeA - 3f * b + after) * k3));
                }
            }
            curve.Add(points[count - 1]);
            return curve;
        }
    }
}

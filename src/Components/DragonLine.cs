using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Shape of an aimed-at line: it rises 3 u above the start, weaves out towards the target, is kept above the ground before it, and runs a little past it.
    internal static class DragonLine
    {
        const float rise = 3f, weave = 2.6f, weaveLength = 15f;
        public const float past = 9f; // length laid beyond the target

        public static List<Vector3> AtTarget(Vector3 start, Vector3 flatForward, Vector3 target, out bool aloft)
        {
            Vector3 along = target - start; along.y = 0f;
            // At least 4 u, so the divisions by distance stay sound when the target is close or
            // straight above.
            float distance = Mathf.Max(4f, along.magnitude);
            // When the target is straight above or below, the given flat forward is used.
            Vector3 forward = along.sqrMagnitude > 0.01f ? along.normalized : flatForward;
            Vector3 wave = Vector3.Cross(Vector3.up, forward);
            // Aloft when the target is more than 4 u above the ground beneath it.
            aloft = target.y - GroundPath.GroundY(target) > 4f;
            Vector3 eyes = start + Vector3.up * rise;
            float reach = distance + past;
            List<Vector3> points = new List<Vector3>();
            // About one point every 3 u, at least 4: reach 29 gives 10 points, 2.9 u apart. The
            // start itself is not included.
            int samples = Mathf.Max(4, Mathf.CeilToInt(reach / 3f));
            for (int i = 1; i <= samples; i++)
            {
                float covered = reach * i / samples;
                float t = covered / distance;
                // t goes beyond 1 past the target and LerpUnclamped carries the line on along the
                // same slope: with distance 20, the last point at covered 29 has t 1.45.
                Vector3 p = Vector3.LerpUnclamped(eyes, target, t);
                float u = Mathf.Clamp01(covered / 3f);
                p.y = Mathf.Lerp(start.y + 1f, p.y, u);
                // The weave fades in over the first 6 u and out over the last 10 u before the
                // target, and past the target (distance - covered below zero) it is 0, so the line
                // meets the target with no sideways offset. One full wave is 15 u.
                float weaveOff = Mathf.Sin(covered / weaveLength * Mathf.PI * 2f) * weave * Mathf.Clamp01(covered / 6f) * Mathf.Clamp01((distance - covered) / 10f);
                p += wave * weaveOff;
                float floor = GroundPath.GroundY(p);
                // The floor is kept only before the target, so the part laid past it may go into
                // the ground.
                if (p.y < floor + 0.8f && covered < distance) p.y = floor + 0.8f;
                points.Add(p);
            }
            return points;
        }

        public static float Length(IList<Vector3> line)
        {
            float length = 0f;
            for (int i = 1; i < line.Count; i++) length += Vector3.Distance(line[i - 1], line[i]);
            return length;
        }
    }

    // A dragon body swept along a path built from the aim: it rises out of the ground, weaves out, and dives back in, or flies on when aimed upward or at a target in the air. The body is one mesh whose vertices are placed along the path behind the head every frame.
    public class DragonRush : MonoBehaviour
    {
        const float rise = 3f, weave = 2.6f, weaveLength = 15f;
        static readonly List<DragonRush> rushing = new List<DragonRush>();
        readonly DragonPath path = new DragonPath();
        DragonShape shape;
        Mesh mesh;
        Vector3[] vertices, normals;
        float distance;  // how far the weave reaches
        float travel = 0.9f, size = 1.3f, age;
        float pastEnd = -1f; // when the tail first ran past the path's end
        float bodyLength;
        GameObject body; // the body mesh, on its own object outside the effect

        void Start()
        {
            shape = DragonShape.Get();
            EffectComponent effect = GetComponent<EffectComponent>();
            if (effect && effect.effectData != null)
            {
                if (effect.effectData.genericFloat > 0f) travel = effect.effectData.genericFloat;
                if (effect.effectData.scale > 0f) size = effect.effectData.scale;
            }
            distance = HashiramaStaticValues.dragonRange;
            if (shape == null) { Destroy(gameObject); return; }

            bodyLength = shape.length * size;
            BuildPath();

            mesh = new Mesh { name = "HashiramaDragonBody" };
            mesh.MarkDynamic();
            vertices = new Vector3[shape.along.Length];
            normals = new Vector3[shape.along.Length];

            GameObject surface = new GameObject("Body");
            // Unparented, so the body does not follow the effect object; it is destroyed in
            // OnDestroy.
            surface.transform.SetParent(null, false);
            surface.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = surface.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = shape.grain != null ? new Material[] { shape.material, shape.grain } : new Material[] { shape.material };
            if (shape.material != null && OthersDim.ForOthers(gameObject)) renderer.sharedMaterial = OthersDim.Ghost(shape.material) ?? shape.material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            body = surface;

            DestroyOnTimer timer = GetComponent<DestroyOnTimer>();
            // travel 0.9 gives 2.94 s.
            if (timer) timer.duration = travel * 1.6f + 1.5f;
            // Drawn once now so the body is placed before the first Update.
            Draw(0f, 1f);
        }

        void BuildPath()
        {
            Vector3 origin = transform.position;
            Vector3 forward = transform.forward;
            EffectComponent effect = GetComponent<EffectComponent>();
            if (effect && effect.effectData != null && effect.effectData.genericUInt == 1u)
            {
                // Aimed at a target: the line from DragonLine, then the body dives back into the ground past it, or flies on when the target is aloft
                Vector3 flatForward = forward; flatForward.y = 0f;
                flatForward = flatForward.sqrMagnitude > 0.0001f ? flatForward.normalized : Vector3.forward;
                bool aloft;
                List<Vector3> line = DragonLine.AtTarget(origin, flatForward, effect.effectData.start, out aloft);

                List<Vector3> controls = new List<Vector3>();
                // These three points lie underground below the origin, deep enough for the whole
                // body, so it starts buried and the head breaks the surface at the origin.
                controls.Add(origin - Vector3.up * (bodyLength + 2f) - flatForward * 2f);
                controls.Add(origin - Vector3.up * (bodyLength * 0.4f));
                controls.Add(origin - Vector3.up * 1f + flatForward * 0.5f);
                controls.AddRange(line);
                Vector3 mouth = line[line.Count - 1];
                Vector3 steer = (mouth - line[Mathf.Max(0, line.Count - 2)]).normalized;
                if (aloft)
                {
                    // Flying on by its own length plus 12 lets the tail pass the mouth before the
                    // path ends.
                    controls.Add(mouth + steer * 6f);
                    controls.Add(mouth + steer * (bodyLength + 12f));
                }
                else
                {
                    // Diving down by its length plus 4 buries the tail by the time the path ends.
                    Vector3 flat = new Vector3(steer.x, 0f, steer.z).normalized;
                    controls.Add(mouth + flat * 3f - Vector3.up * 3f);
                    controls.Add(mouth + flat * 4f - Vector3.up * (bodyLength + 4f));
                }
                path.Build(DragonPath.Smooth(controls, 6));
                // Starting the head at the origin leaves the part before it for the buried body.
                headStart = path.Length > 0f ? FindAlong(origin) : 0f;
                // Carrying stays true until the head reaches the last point of the aimed line.
                carryEnd = FindAlong(mouth);
                headSpeed = HashiramaStaticValues.dragonSpeed;
                return;
            }
            // Slope is the climb per unit of level travel, only when looking more than slightly
            // up: forward.y 0.6 gives 0.6 / 0.8 = 0.75. The 0.05 floor keeps the root above zero
            // when looking straight up, capping the slope near 4.47.
            float slope = forward.y > 0.15f ? forward.y / Mathf.Sqrt(Mathf.Max(0.05f, 1f - forward.y * forward.y)) : 0f;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
            Vector3 side = Vector3.Cross(Vector3.up, forward);

            List<Vector3> controlPoints = new List<Vector3>();
            // tail back and under, up through the ground; the head first, so it is what leaves the earth
            controlPoints.Add(origin - Vector3.up * (bodyLength + 2f) - forward * 2f);
            controlPoints.Add(origin - Vector3.up * (bodyLength * 0.4f));
            controlPoints.Add(origin - Vector3.up * 1f + forward * 0.5f);
            // the weave itself, sampled fine enough that the rotations along it are smooth
            {
                int samples = Mathf.Max(4, Mathf.CeilToInt(distance / 4f));
                for (int i = 1; i <= samples; i++)
                {
                    float along = distance * i / samples;
                    Vector3 flatPoint = origin + forward * along + side * (Mathf.Sin(along / weaveLength * Mathf.PI * 2f) * weave * Mathf.Clamp01(along / 6f));
                    float ground = GroundPath.GroundY(flatPoint);
                    // it rises over the first metres and follows the slope, or the ground coming down near the end, with a small wobble
                    float down = 3f * Mathf.Clamp01(along / 3f) * (slope > 0f ? 1f : Mathf.Clamp01((distance - along) / 5f)) + Mathf.Sin(along * 0.4f) * 0.5f;
                    // Climbing, heights follow the origin and the slope rather than the ground:
                    // slope 0.75 at 40 u gives origin.y + 3 + 27.75, plus the wobble.
                    float height = slope > 0f
                        ? origin.y + down + Mathf.Max(0f, along - 3f) * slope
                        : ground + down;
                    controlPoints.Add(new Vector3(flatPoint.x, height, flatPoint.z));
                }
            }
            Vector3 end = controlPoints[controlPoints.Count - 1];
            if (slope > 0f)
            {
                Vector3 flying = (forward + Vector3.up * slope).normalized;
                controlPoints.Add(end + flying * 6f);
                controlPoints.Add(end + flying * (bodyLength + 12f)); // its own length again, for the body to finish behind the head
            }
            else
            {
                controlPoints.Add(end + forward * 3f - Vector3.up * 3f);
                controlPoints.Add(end + forward * 4f - Vector3.up * (bodyLength + 4f));
            }
            path.Build(DragonPath.Smooth(controlPoints, 6));
            headStart = path.Length > 0f ? FindAlong(origin) : 0f; // where its own body is, so the head begins by leaving the ground
            carryEnd = FindAlong(end);
        }
        void OnEnable() { rushing.Add(this); }
        void OnDisable() { rushing.Remove(this); }
        // the head is carrying while it has not yet reached the end of the aimed line
        float carryEnd;
        float headStart;
        public bool Carrying { get { return shape != null && HeadAt(age) < carryEnd; } }
        public Vector3 Way
        {
            get
            {
                Vector3 forward, center;
                path.Sample(HeadAt(age), out center, out forward);
                return forward;
            }
        }

        // the rush whose head is nearest this point within reach; null when there is none
        public static DragonRush Nearest(Vector3 point, float within)
        {
            DragonRush found = null;
            // Squared distances throughout; only rushes closer than `within` can be found.
            float best = within * within;
            foreach (DragonRush rush in rushing)
            {
                if (rush == null || rush.shape == null) continue;
                float d = (rush.Head - point).sqrMagnitude;
                if (d < best) { best = d; found = rush; }
            }
            return found;
        }
        float headSpeed = 0f;
        /// <summary>
        /// With no fixed speed, the head covers the rest of the path from headStart in travel * 1.5
        /// s (at least 0.05 s): travel 0.9 gives 1.35 s. The tail then still needs bodyLength /
        /// Speed more to run off the end.
        /// </summary>
        float Speed { get { return headSpeed > 0f ? headSpeed : (path.Length - headStart) / Mathf.Max(0.05f, travel * 1.5f); } }

        float HeadAt(float t) { return headStart + t * Speed; }

        /// <summary>
        /// Steps of 0.5 u, so the result is within about 0.25 u of the nearest point. On a tie the
        /// earlier point is kept.
        /// </summary>
        float FindAlong(Vector3 point)
        {
            float best = 0f, bestDistance = float.MaxValue;
            for (float a = 0f; a <= path.Length; a += 0.5f)
            {
                Vector3 center, forward;
                path.Sample(a, out center, out forward);
                float d = (center - point).sqrMagnitude;
                if (d < bestDistance) { bestDistance = d; best = a; }
            }
            return best;
        }

        void Update()
        {
            if (shape == null || !mesh) return;
            age += Time.deltaTime;
            // once the tail has run past the path's end the body shrinks to nothing a moment later
            float shrink = 1f;
            // The tail sits bodyLength behind the head; once it is past the path's end the body
            // shrinks over FadeTime and the object is destroyed, whichever comes first between
            // this and the timer.
            if (HeadAt(age) - bodyLength >= path.Length)
            {
                if (pastEnd < 0f) pastEnd = age;
                shrink = 1f - (age - pastEnd) / FadeTime;
                if (shrink <= 0f) { Destroy(gameObject); return; }
            }
            Draw(age, shrink);
        }
        const float FadeTime = 0.45f;

        void Draw(float t, float shrink = 1f)
        {
            float head = HeadAt(t);
            float thickness = size * shrink;
            for (int i = 0; i < vertices.Length; i++)
            {
                float alongPath = head - shape.along[i] * size;
                Vector3 center, forward;
                path.Sample(alongPath, out center, out forward);
                // World up laid flat against the path; if the path runs vertically, world forward
                // is used so the frame never collapses.
                Vector3 up = Vector3.ProjectOnPlane(Vector3.up, forward);
                if (up.sqrMagnitude < 0.0001f) up = Vector3.ProjectOnPlane(Vector3.forward, forward);
                up.Normalize();
                Vector3 side = Vector3.Cross(up, forward);

                vertices[i] = center + side * (shape.side[i] * thickness) + up * (shape.up[i] * thickness);
                // shape.along grows towards the tail, opposite to the path's forward, so its
                // normal component maps onto -forward.
                normals[i] = forward * -shape.normalAlong[i] + side * shape.normalSide[i] + up * shape.normalUp[i];
            }
            mesh.vertices = vertices;
            mesh.normals = normals;
            // Triangles are set once, after the vertices, because Unity rejects indices beyond the
            // vertex count. After that only positions and normals change.
            if (mesh.triangles.Length == 0)
            {
                mesh.uv = shape.uv;
                if (shape.uv2 != null) mesh.uv2 = shape.uv2;
                mesh.triangles = shape.triangles;
            }
            mesh.RecalculateBounds();
        }

        public Vector3 Head
        {
            get
            {
                Vector3 center, forward;
                path.Sample(HeadAt(age), out center, out forward);
                return center;
            }
        }

        void OnDestroy()
        {
            if (body) Destroy(body);
            if (mesh) Destroy(mesh);
        }
    }

    // A giant arm falls from above onto the aimed point, holds a beat, then rises back; the impact particles play as it lands.
    public class ArmStrike : MonoBehaviour
    {
        Transform arm;
        Vector3 from, to;
        float age;
        bool landed;
        public float holdTime = 0.35f;
        public float backTime = 0.45f;
        float fallTime = 0.3f;
        float length = 37.7f;
        const float thickness = 2.4f;
        bool thickened;

        void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            to = transform.position;
            from = to + Vector3.up * 40f;
            if (effect && effect.effectData != null)
            {
                to = effect.effectData.origin;
                if (effect.effectData.start != Vector3.zero) from = effect.effectData.start;
                if (effect.effectData.genericFloat > 0f) fallTime = effect.effectData.genericFloat;
                // genericUInt is the hold in hundredths of a second: 35 gives 0.35 s.
                if (effect.effectData.genericUInt > 0u) holdTime = effect.effectData.genericUInt / 100f;
            }
            arm = transform.Find("Arm");
            Renderer r = arm ? arm.GetComponentInChildren<Renderer>() : null;
            if (r) length = r.bounds.size.magnitude;
            transform.position = to;
            transform.rotation = Quaternion.LookRotation(to - from);
            DestroyOnTimer timer = GetComponent<DestroyOnTimer>();
            if (timer) timer.duration = fallTime + holdTime + backTime + 0.05f;
            Apply(0f);
        }

        void Update()
        {
            // a given hold time asks for it thicker: widened across its fall, not along it
            if (!thickened && holdTime > 0f)
            {
                EffectComponent effect = GetComponent<EffectComponent>();
                if (effect != null && effect.effectData != null && effect.effectData.genericUInt > 0u)
                {
                    Vector3 scale = transform.localScale;
                    transform.localScale = new Vector3(scale.x * thickness, scale.y * thickness, scale.z);
                }
            }
            thickened = true;
            age += Time.deltaTime;
            Apply(age);
        }

        void Apply(float t)
        {
            if (!arm) return;
            // eased in on the fall, held at the ground, then rising back
            float press;
            if (t < fallTime)
            {
                float f = t / fallTime;
                // Eased in: slow at first, fastest at landing. fallTime 0.3 and t 0.15 give f 0.5
                // and press 0.75, still three quarters up.
                press = 1f - f * f;
            }
            else if (t < fallTime + holdTime) press = 0f;
            else press = Mathf.Clamp01((t - fallTime - holdTime) / backTime);
            float above = Vector3.Distance(from, to);
            // the arm is slid back along the fall by how far it still has to go
            arm.localPosition = new Vector3(0f, 0f, -above * press / Mathf.Max(0.01f, transform.lossyScale.z));
            // risen back, it is hidden
            if (t > fallTime + holdTime && press >= 0.99f && arm.gameObject.activeSelf) arm.gameObject.SetActive(false);
            if (!landed && t >= fallTime)
            {
                landed = true;
                foreach (ParticleSystem burst in GetComponentsInChildren<ParticleSystem>(true))
                    if (burst.name.StartsWith("Impact")) burst.Play(true);
            }
        }
    }

    // A prop raised at the caster's feet, played on its own take, then sunk into the ground with a leaf burst.
    public class WoodProp : MonoBehaviour
    {
        const float sinkTime = 0.35f;
        float length = 1f, age, speed = 1f, height = 3f;
        public static GameObject Play(GameObject prefab, CharacterBody body, string take, float speed, float length)
        {
            if (prefab == null || body == null) return null;
            // turned the way the caster's model faces
            Transform model = body.modelLocator ? body.modelLocator.modelTransform : body.transform;
            GameObject instance = UnityEngine.Object.Instantiate<GameObject>(prefab, body.footPosition, model.rotation);
            instance.transform.localScale = prefab.transform.localScale * HashiramaStaticValues.modelScale;
            WoodProp prop = instance.AddComponent<WoodProp>();
            prop.speed = Mathf.Max(0.1f, speed);
            prop.length = length;
            prop.start = instance.transform.position;
            Animator animator = instance.GetComponent<Animator>();
            if (animator && !string.IsNullOrEmpty(take))
            {
                animator.speed = prop.speed;
                // Playing from the start and updating at once shows the take's first pose on the
                // first frame, not the model's rest pose.
                animator.Play(take, 0, 0f);
                animator.Update(0f);
            }
            Renderer shown = instance.GetComponentInChildren<Renderer>();
            prop.height = shown ? Mathf.Max(1f, shown.bounds.size.y) : 3f;
            return instance;
        }
        Vector3 start;
        bool sinking;
        void Update()
        {
            age += Time.deltaTime * speed;
            if (!sinking && age >= length)
            {
                sinking = true;
                if (HashiramaAssets.leafBurst)
                    EffectManager.SpawnEffect(HashiramaAssets.leafBurst, new EffectData { origin = start + Vector3.up, scale = 1.6f }, false);
            }
            if (!sinking) return;
            // The sink window is in age units, which run `speed` times faster, so the real sink
            // always lasts sinkTime seconds whatever the speed: at speed 2 the window is 0.7 in
            // age, which passes in 0.35 s.
            float f = Mathf.Clamp01((age - length) / (sinkTime * speed));
            transform.position = start - Vector3.up * height * f * f;
            // it narrows as it sinks
            if (fullScale == Vector3.zero) fullScale = transform.localScale;
            transform.localScale = fullScale * Mathf.Max(0.01f, 1f - f * f);
            if (f >= 1f) Destroy(gameObject);
        }
        Vector3 fullScale;
    }

    // A spear flying from its start to the aimed point on a slight arc, turned along its flight, then pushed on a little into what it struck.
    public class SpearFlight : MonoBehaviour
    {
        float flightTime = 0.4f, size = 1f;
        Vector3 from, to, bend;
        float age;
        void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            to = transform.position; from = to;
            if (effect && effect.effectData != null)
            {
                to = effect.effectData.origin;
                from = effect.effectData.start;
                if (effect.effectData.genericFloat > 0f) flightTime = effect.effectData.genericFloat;
                if (effect.effectData.scale > 0f) size = effect.effectData.scale;
            }
            transform.localScale = Vector3.one * size; // width and length together
            Vector3 throwLine = to - from;
            // The arc peaks at mid-flight, where 4f(1 - f) is 1, at 12% of the throw's length: a
            // 30 u throw rises 3.6 u above the straight line.
            bend = Vector3.up * throwLine.magnitude * 0.12f;
            transform.position = from;
            transform.rotation = Util.QuaternionSafeLookRotation(throwLine);
        }
        void Update()
        {
            age += Time.deltaTime;
            float f = Mathf.Clamp01(age / flightTime);
            if (f < 1f)
            {
                Vector3 near = Vector3.Lerp(from, to, f) + bend * (4f * f * (1f - f));
                Vector3 look = near - transform.position;
                if (look.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(look);
                transform.position = near;
            }
            else // reached it: after a short pause it is pushed on into whatever it struck
            {
                // It rests 0.5 s, then over 0.5 s moves 2 * size further along the way it last
                // faced.
                float d = Mathf.Clamp01((age - flightTime - 0.5f) / 0.5f);
                transform.position = to + transform.forward * (size * 2f * d);
            }
        }
    }

    // A tendril grown from the anchor to the target (following a body's centre), held, then drawn back.
    public class Tendril : MonoBehaviour
    {
        float reachTime = 0.15f, hold = 0.6f;
        const float backTime = 0.2f;
        Transform wood;
        GameObject target;
        Vector3 from, to;
        float age;
        void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            from = transform.position;
            to = from + transform.forward * 5f;
            if (effect && effect.effectData != null)
            {
                to = effect.effectData.origin;
                from = effect.effectData.start;
                target = effect.effectData.rootObject;
                if (effect.effectData.genericFloat > 0f) hold = effect.effectData.genericFloat;
            }
            wood = transform.Find("Wood");
            DestroyOnTimer timer = GetComponent<DestroyOnTimer>();
            if (timer) timer.duration = reachTime + hold + backTime + 0.3f;
            Apply(0f);
        }
        void Update()
        {
            age += Time.deltaTime;
            Apply(age);
        }
        void Apply(float t)
        {
            // The end follows the target each frame; once it is gone, the last position is kept.
            if (target)
            {
                CharacterBody body = target.GetComponent<CharacterBody>();
                to = body ? body.corePosition : target.transform.position;
            }
            float grown;
            if (t < reachTime) grown = t / reachTime;
            else if (t < reachTime + hold) grown = 1f;
            else grown = 1f - Mathf.Clamp01((t - reachTime - hold) / backTime);
            Vector3 delta = to - from;
            float length = delta.magnitude * grown;
            transform.position = from;
            if (delta.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(delta);
            if (wood)
            {
                // stretched along its length and widened with the distance
                float widen = Mathf.Clamp(delta.magnitude / 8f, 1f, 2.6f);
                wood.localScale = new Vector3(widen, widen, Mathf.Max(0.01f, length));
                // Hidden when shorter than 0.05 u, so no sliver shows at the start or end.
                wood.gameObject.SetActive(length > 0.05f);
            }
        }
    }

    // A clone left at the caster's spot, frozen on a pose, that sinks into the ground when its time is up.
    public class DecoyLook : MonoBehaviour
    {
        const float sinkTime = 0.3f;
        GameObject clone;
        float age, stand = HashiramaStaticValues.cloneStand, height = 2f;
        Vector3 rest;
        void Start()
        {
            EffectComponent effect = GetComponent<EffectComponent>();
            if (effect && effect.effectData != null && effect.effectData.genericFloat > 0f) stand = effect.effectData.genericFloat;
            if (HashiramaAssets.clone1Prefab)
            {
                clone = UnityEngine.Object.Instantiate<GameObject>(HashiramaAssets.clone1Prefab, transform.position, transform.rotation);
                clone.transform.localScale = HashiramaAssets.clone1Prefab.transform.localScale * HashiramaStaticValues.modelScale;
                Animator animator = clone.GetComponent<Animator>();
                if (animator)
                {
                    // Evaluated at 5% into the take and then held there by a speed of 0.
                    animator.Play("Clone1_cmb03", 0, 0.05f);
                    animator.Update(0f);
                    animator.speed = 0f;
                }
                Renderer shown = clone.GetComponentInChildren<Renderer>();
                height = shown ? Mathf.Max(1f, shown.bounds.size.y) : 2f;
                rest = clone.transform.position;
            }
            DestroyOnTimer timer = GetComponent<DestroyOnTimer>();
            if (timer) timer.duration = stand + sinkTime + 0.5f;
        }
        void Update()
        {
            age += Time.deltaTime;
            if (!clone || age < stand) return;
            float f = Mathf.Clamp01((age - stand) / sinkTime); // into the ground
            clone.transform.position = rest - Vector3.up * height * f;
        }
        void OnDestroy() { if (clone) Destroy(clone); }
    }

    // A trail mesh between the blade's tip and base over the last few frames, shown only while the blade moves fast, and faded out along its length.
    public class SwordTrail : MonoBehaviour
    {
        const int samples = 10; // frames the stroke is laid over
        public Transform tip, blade;
        int count; // whether the rows have been filled yet
        const float minSpeed = 9f; // below this the tip is not cutting and leaves no mark
        static readonly Color gold = new Color(1f, 0.72f, 0.3f, 0.85f);
        Mesh mesh;
        GameObject owner;
        readonly Vector3[] tips = new Vector3[samples], bases = new Vector3[samples];
        Vector3[] vertices;
        Color[] colors;
        float fade; // how strongly the mark is drawn right now, eased rather than switched
        public static SwordTrail Add(GameObject on, Transform tip, Transform blade)
        {
            if (tip == null || blade == null || HashiramaAssets.swordTrailMaterial == null) return null;
            SwordTrail trail = on.AddComponent<SwordTrail>();
            trail.tip = tip; trail.blade = blade;
            return trail;
        }
        void Start()
        {
            mesh = new Mesh { name = "HashiramaSwordTrail" };
            mesh.MarkDynamic();
            vertices = new Vector3[2 * samples];
            colors = new Color[2 * samples];
            Vector2[] uv = new Vector2[2 * samples];
            // Nine quads between ten rows, two triangles each: 54 indices.
            int[] triangles = new int[6 * (samples - 1)];
            for (int i = 0; i < samples; i++)
            {
                float along = i / (float)(samples - 1);
                uv[2 * i] = new Vector2(along, 0f);
                uv[2 * i + 1] = new Vector2(along, 1f);
                if (i == samples - 1) continue;
                int o = 2 * i, t = 6 * i;
                triangles[t] = o; triangles[t + 1] = o + 1; triangles[t + 2] = o + 2;
                triangles[t + 3] = o + 1; triangles[t + 4] = o + 3; triangles[t + 5] = o + 2;
            }
            mesh.vertices = vertices; mesh.uv = uv; mesh.colors = colors; mesh.triangles = triangles;
            // The vertices are world positions, so the mesh object must stay unparented at the
            // origin with no rotation or scale.
            owner = new GameObject("HashiramaSwordTrail");
            owner.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer renderer = owner.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = HashiramaAssets.swordTrailMaterial;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
        }
        // each frame the tip and base positions are pushed into rows kept over the last few frames, and the surface between the two rows is the mark
        void LateUpdate()
        {
            if (!tip || !blade || !mesh) return;
            Vector3 tipPoint = tip.position, basePoint = blade.position;
            bool edge = (tipPoint - basePoint).sqrMagnitude > 0.04f;
            // tips[0] still holds last frame's tip here, before the shift. Speed is 0 on the first
            // frame and while time is paused.
            float speed = count > 0 && Time.deltaTime > 0f ? (tipPoint - tips[0]).magnitude / Time.deltaTime : 0f;
            bool cutting = edge && speed > minSpeed;
            // Eases fully on or off in 0.125 s.
            fade = Mathf.MoveTowards(fade, cutting ? 1f : 0f, Time.deltaTime * 8f);
            for (int i = samples - 1; i > 0; i--) { tips[i] = tips[i - 1]; bases[i] = bases[i - 1]; }
            tips[0] = tipPoint; bases[0] = basePoint;
            // Filling every row with the first positions keeps the mark from stretching back to
            // the world origin.
            if (count < samples) // on the first frame the rows are filled with the current positions
            {
                for (int i = count; i < samples; i++) { tips[i] = tipPoint; bases[i] = basePoint; }
                count = samples;
            }
            for (int i = 0; i < samples; i++)
            {
                vertices[2 * i] = bases[i];
                vertices[2 * i + 1] = tips[i];
                // The newest row is fully drawn and the oldest not at all: row 0 at full fade has
                // alpha 0.85 at the tip and 0.34 at the base.
                float opacity = gold.a * fade * (1f - i / (float)(samples - 1)); // fades out down the back, and with the swing
                colors[2 * i] = new Color(gold.r, gold.g, gold.b, opacity * 0.4f);
                colors[2 * i + 1] = new Color(gold.r, gold.g, gold.b, opacity);
            }
            mesh.vertices = vertices;
            mesh.colors = colors;
            mesh.RecalculateBounds();
        }
        void OnDestroy()
        {
            if (owner) Destroy(owner);
            if (mesh) Destroy(mesh);
        }
    }
}

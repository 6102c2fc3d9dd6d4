using System.Linq;
using HashiramaMod.Survivors.Hashirama;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    /// <summary>
    /// The big Buddha statue poses on the ground for the length of the look ability.
    /// It rises rock-like from under the ground and sinks back down (ease-out, ease-in-quad),
    /// and stays where it rose.
    /// </summary>
    public class BuddhaLook : MonoBehaviour
    {
        /// <summary>
        /// The rise and sink times also set the object's lifetime. With the default 3 s hold, the
        /// timer is 0.8 + 3 + 1.2 + 0.5 = 5.5 s.
        /// </summary>
        private const float riseTime = 0.8f;
        private const float sinkTime = 1.2f;
        
        /// <summary>
        /// Takes its hold time from the effect data, if given, and sets the DestroyOnTimer on it to match.
        /// </summary>
        private void Start()
        {
            var effect = GetComponent<EffectComponent>();
            // A missing or non-positive genericFloat keeps the default hold of 3 s.
            if (effect && effect.effectData != null && effect.effectData.genericFloat > 0f)
            {
                stand = effect.effectData.genericFloat;
            }
            
            // The big Buddha, with the mandorla behind it, both posed in the same animation.
            foreach (var prefab in new[] { HashiramaAssets.buddhaPrefab, HashiramaAssets.mandorlaPrefab })
            {
                if (!prefab)
                {
                    continue;
                }
                var copy = Object.Instantiate(prefab, transform);
                copy.transform.localPosition = Vector3.zero;
                copy.transform.localRotation = Quaternion.identity;
                // The Buddha and the mandorla share one scale factor, so they stay in register
                // with each other.
                copy.transform.localScale = prefab.transform.localScale * 0.69090910f;
                var animator = copy.GetComponent<Animator>();
                if (animator)
                {
                    string onlyAnimation = (prefab == HashiramaAssets.buddhaPrefab ? "Buddha_" : "Mandorla_") + "awsskl1_atk";
                    // Update(0f) applies the first frame of the pose now, so the bones are in
                    // place before the head and the mesh are measured below.
                    animator.Play(onlyAnimation, 0, 0f);
                    animator.Update(0f);
                }
                parts.Add(copy);
            }

            // The animation decides where the head is, not the model's pivot - so measure where the head
            // actually is and centre THAT over the spot, rather than guess the offset.
            Transform head = parts.Count > 0
                ? parts[0].GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name.EndsWith(" head"))
                : null;
            // Only the horizontal offset is removed. Height is left to the ground pass that
            // follows.
            if (head)
            {
                Vector3 off = head.position - transform.position;
                off.y = 0f;
                foreach (var part in parts)
                {
                    part.transform.position -= off;
                }
            }
            
            // Whatever of the statue is still too far below the ground is raised until its lowest point sits there.
            // Every vertex reshapes itself with its own bones, so the mesh is baked before it is measured.
            if (parts.Count > 0)
            {
                float bottom = float.MaxValue;
                foreach (var renderer in parts[0].GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    if (!renderer.sharedMesh)
                    {
                        continue;
                    }
                    var snapshot = new Mesh();
                    try
                    {
                        renderer.BakeMesh(snapshot, true);
                        Vector3[] vertices = snapshot.vertices;
                        Transform placedAt = renderer.transform;
                        // Only every third vertex is read, so the bottom found can sit slightly
                        // above the true lowest vertex.
                        for (int i = 0; i < vertices.Length; i += 3)
                        {
                            // BakeMesh with scale applied gives vertices in the renderer's local
                            // frame. Rotating them and adding the position puts them in world
                            // space.
                            bottom = Mathf.Min(bottom, (placedAt.position + placedAt.rotation * vertices[i]).y);
                        }
                    }
                    finally
                    {
                        Object.Destroy(snapshot);
                    }
                }
                // If no skinned renderer has a mesh, bottom stays at MaxValue and nothing is
                // raised.
                if (bottom < float.MaxValue)
                {
                    // A little below the ground rather than on it: raw contact leaves clipping on slopes.
                    float raise = transform.position.y - HashiramaStaticValues.buddhaSink - bottom;
                    // The statue is only ever raised, never lowered.
                    if (raise > 0f)
                    {
                        foreach (var part in parts)
                        {
                            part.transform.position += Vector3.up * raise;
                        }
                    }
                    Log.Debug($"[Hashirama] Buddha raised {raise:0.0} m");
                }
            }

            depth = 53.2f;
            rest = transform.position;
            DestroyOnTimer timer = GetComponent<DestroyOnTimer>();
            if (timer)
            {
                timer.duration = riseTime + stand + sinkTime + 0.5f;
            }
            // At t = 0 the statue is fully buried: buried is 1, so it sits the whole depth below
            // rest before the first frame draws.
            Apply(0f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            Apply(age);
        }

        private void Apply(float t)
        {
            float buried;
            if (t < riseTime)
            {
                float p = t / riseTime;
                // Example: at t = 0.4 s, p = 0.5 and buried = 0.25, so the statue is 0.25 × 53.2 ≈
                // 13.3 m below rest.
                buried = (1f - p) * (1f - p);   // rock: hard out of the ground, soft into the pose
            }
            else if (t < riseTime + stand)
            {
                buried = 0f;
            }
            else
            {
                // The clamp holds the statue at full depth from the end of the sink until the
                // timer removes it.
                float p = Mathf.Clamp01((t - riseTime - stand) / sinkTime);
                buried = p * p;                       // rock: falls back, then gravity takes hold
            }
            transform.position = rest - Vector3.up * depth * buried;   // back where it rose - it just stays there, never faces you
        }

        private void OnDestroy()
        {
            foreach (var part in parts)
            {
                if (part) Destroy(part);
            }
        }
        
        private readonly System.Collections.Generic.List<GameObject> parts = new();
        private float stand = 3f;
        private float age;
        private float depth = 40f;
        private Vector3 rest;
}
}

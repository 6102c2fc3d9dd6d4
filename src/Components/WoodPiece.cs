/*
 * Sets up one spawned wood effect from its EffectData, plays one animation take, then sinks it
 * into the ground while it shrinks. Start reads the take index, speed and scale once, and sets the
 * DestroyOnTimer so removal comes 0.3 s after the sink ends. Update drives the sink from elapsed
 * time.
 */
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // One spawned wood piece: the take, speed and scale come from the effect data,
    // and after standing it sinks into the ground.
    // genericFloat is Animator.speed; zero keeps the normal speed.
    public class WoodPiece : MonoBehaviour
    {
        public string[] takes = new string[0];

        public float stand = 1.2f;
        public float sinkTime = 0.4f;
        public float sinkDepth = 7f;

        private float speed = 1f;
        private float scale = 1f;
        private float age;
        private Vector3 start, down;
        private Vector3 size;

        private void Start()
        {
            var effect = GetComponent<EffectComponent>();
            int take = 0;
            if (effect && effect.effectData != null)
            {
                take = (int)effect.effectData.genericUInt;
                if (effect.effectData.genericFloat > 0f) speed = effect.effectData.genericFloat;
                if (effect.effectData.scale > 0f) scale = effect.effectData.scale;
            }
            size = Vector3.one * (HashiramaStaticValues.modelScale * scale);
            transform.localScale = size;
            start = transform.position;
            down = -transform.up;
            var animator = GetComponent<Animator>();
            // A take index outside the array leaves the animator untouched.
            if (animator && take >= 0 && take < takes.Length)
            {
                animator.speed = speed;
                animator.Play(takes[take], 0, 0f);
                animator.Update(0f);
            }
            var timer = GetComponent<DestroyOnTimer>();
            // Speed shortens only the standing phase: at speed 2 the piece stands 0.6 s, sinks 0.4
            // s and is removed at 1.3 s.
            if (timer) timer.duration = stand / speed + sinkTime + 0.3f;
        }

        private void Update()
        {
            age += Time.deltaTime;
            float sinking = Mathf.Clamp01((age - stand / speed) / sinkTime);
            if (sinking <= 0f) return;
            // Squaring eases the sink in: halfway through sinkTime the piece is a quarter of the
            // way down and about 91% of its size, and it ends at 65%.
            float s = sinking * sinking;
            transform.position = start + down * (sinkDepth * HashiramaStaticValues.modelScale * scale * s);
            transform.localScale = size * (1f - 0.35f * s);
        }
    }
}

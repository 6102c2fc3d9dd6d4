using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Grows an object from a fraction of its size to full size after an
    // optional delay, so it appears with motion rather than a pop. Restarts
    // whenever the object is enabled again.
    public class ScaleIn : MonoBehaviour
    {
        public float duration = 0.2f;
        public float startScale = 0.35f;
        public float delay;

        private Vector3 fullScale;
        private float age;

        private void Awake()
        {
            // Read once, so a restart grows to the same size instead of from a half-grown one.
            fullScale = transform.localScale;
        }

        private void OnEnable()
        {
            age = 0f;
            Apply();
        }

        private void Update()
        {
            // Once done it stops writing, so later scale changes made elsewhere are kept.
            if (age >= duration + delay)
                return;

            age += Time.deltaTime;
            Apply();
        }

        private void Apply()
        {
            // During the delay t is clamped to 0, which holds startScale. Example: at t = 0.5,
            // eased = 0.75, giving 0.35 + 0.65 × 0.75 ≈ 0.84 of full size.
            float t = Mathf.Clamp01((age - delay) / duration);
            // Ease-out: most of the growing happens early, where it is visible.
            float eased = 1f - (1f - t) * (1f - t);
            transform.localScale = fullScale * Mathf.Lerp(startScale, 1f, eased);
        }
    }
}

using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Fades a light's intensity from its starting value to zero over `duration`.
    public class LightFade : MonoBehaviour
    {
        public float duration = 0.3f;

        private Light lightSource;
        internal float intensity;
        private float age;

        private void Awake()
        {
            lightSource = GetComponent<Light>();
            // The starting intensity is read once, so each replay fades from the same full value.
            // Without a light it is 0.
            intensity = lightSource ? lightSource.intensity : 0f;
        }

        // A restarted effect replays the fade, not the end of it.
        private void OnEnable()
        {
            age = 0f;
            if (lightSource)
                lightSource.intensity = intensity;
        }

        private void Update()
        {
            age += Time.deltaTime;
            if (lightSource)
                lightSource.intensity = intensity * Mathf.Clamp01(1f - age / duration);
        }

        public static void AddTo(GameObject prefab, float duration)
        {
            if (!prefab)
                return;

            // Inactive children are included, so lights switched on later also fade.
            foreach (var light in prefab.GetComponentsInChildren<Light>(true))
                light.gameObject.AddComponent<LightFade>().duration = duration;
        }
    }
}

using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Lets looping particles run for `duration`, then stops their emission and
    // fades the lights. The length can come from the effect's
    // EffectData.genericFloat when that is set.
    public class LoopFor : MonoBehaviour
    {
        public float duration = 1f;

        private float age;
        private bool stopped;

        // Read at Start, not Awake: the effect data is assigned after Awake.
        private void Start()
        {
            var fx = GetComponent<EffectComponent>();
            if (fx && fx.effectData != null && fx.effectData.genericFloat > 0f)
                duration = fx.effectData.genericFloat;
        }

        private void Update()
        {
            age += Time.deltaTime;
            // `stopped` makes Stop run only once from here. Without it, a new LightFade would be
            // added every frame.
            if (stopped || age < duration)
                return;

            Stop();
        }

        // Public so a caller can end the loop early.
        public void Stop()
        {
            stopped = true;
            foreach (var system in GetComponentsInChildren<ParticleSystem>())
                system.Stop(true, ParticleSystemStopBehavior.StopEmitting);

            foreach (var light in GetComponentsInChildren<Light>())
                light.gameObject.AddComponent<LightFade>().duration = 0.5f;
        }
    }
}

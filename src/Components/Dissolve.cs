using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Fades an object out through its shaders' "_Fade" value over `duration`,
    // then destroys it. A MaterialPropertyBlock overrides the value on this
    // object's renderers only, so the shared materials are never edited.
    public class Dissolve : MonoBehaviour
    {
        public float duration = 0.8f;

        private static readonly int fadeProperty = Shader.PropertyToID("_Fade");

        private Renderer[] renderers;
        private MaterialPropertyBlock block;
        private float age;

        private void Start()
        {
            // Renderers are gathered once, so ones added later are not faded. Destroyed ones are
            // skipped below.
            renderers = GetComponentsInChildren<Renderer>();
            block = new MaterialPropertyBlock();
        }

        private void Update()
        {
            age += Time.deltaTime;
            float fade = 1f - Mathf.Clamp01(age / duration);

            foreach (var renderer in renderers)
            {
                if (!renderer)
                    continue;
                // Reading the block first keeps other overrides already on the renderer.
                renderer.GetPropertyBlock(block);
                block.SetFloat(fadeProperty, fade);
                renderer.SetPropertyBlock(block);
            }

            // The whole object goes, children included.
            if (fade <= 0f)
                Destroy(gameObject);
        }
    }
}

using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // A short, fading wobble around the object's right axis, after which the
    // rotation is restored and the component removes itself.
    public class Quiver : MonoBehaviour
    {
        public float strength = 1f;

        private const float length = 0.6f;

        private Quaternion rest;
        private float age;

        private void Start()
        {
            rest = transform.rotation;
        }

        private void Update()
        {
            age += Time.deltaTime;
            float fade = 1f - Mathf.Clamp01(age / length);

            // 55 rad/s is about 8.75 swings a second, peaking at 4 degrees × strength and
            // shrinking with the square of the fade.
            float sway = Mathf.Sin(age * 55f) * 4f * strength * fade * fade;
            transform.rotation = Quaternion.AngleAxis(sway, transform.right) * rest;

            if (fade <= 0f)
            {
                transform.rotation = rest;
                Destroy(this);
            }
        }
    }
}

using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // One air special per jump: once spent, it stays spent until the body
    // is grounded again.
    public class AirChain : MonoBehaviour
    {
        // Look at least this far below the horizon. A zero-length aim reads as
        // "not down".
        public static bool LookingDown(Vector3 aim, float degrees)
        {
            // Example: 30 degrees needs a normalized y of -0.5 or lower. The 0.0001 floor keeps a
            // zero vector from being normalized.
            return aim.sqrMagnitude > 0.0001f && aim.normalized.y <= -Mathf.Sin(degrees * Mathf.Deg2Rad);
        }

        public bool spent;

        private CharacterMotor motor;

        public static AirChain Get(GameObject body)
        {
            var chain = body.GetComponent<AirChain>();
            return chain ? chain : body.AddComponent<AirChain>();
        }

        private void Awake()
        {
            motor = GetComponent<CharacterMotor>();
        }

        private void FixedUpdate()
        {
            // This is cleared on every grounded physics tick, so spending it on the ground has no
            // lasting effect.
            if (motor && motor.isGrounded)
                spent = false;
        }
    }
}

/*
 * Begin adds the component or reuses it and resets its timer and landing flag, so a relaunch in
 * mid-flight restarts the window. Awake runs inside AddComponent, before Begin lowers air control,
 * so it records the motor's own value. OnDestroy writes that value back and clears the fall-damage
 * flag.
 */
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // The airborne window after a launch. Fall damage is ignored and air
    // control is set low until the body lands after having been airborne, or
    // a timeout passes. Both are then restored.
    public class LaunchFlight : MonoBehaviour
    {
        public const float airControl = 0.1f;

        private const float maxDuration = 6f;
        /// <summary>
        /// A touchdown in the first 0.2 s does not end the window; for example, landing at 0.1 s
        /// leaves it running.
        /// </summary>
        private const float minAirTime = 0.2f;

        private CharacterBody body;
        private CharacterMotor motor;
        private float normalAirControl;
        private float age;
        private bool airborne;

        /// <summary>
        /// With keepControl set, air control is left unchanged but fall damage is still ignored.
        /// </summary>
        public static void Begin(CharacterBody body, bool keepControl = false)
        {
            if (!body)
                return;

            var flight = body.GetComponent<LaunchFlight>();
            if (!flight)
                flight = body.gameObject.AddComponent<LaunchFlight>();

            flight.age = 0f;
            flight.airborne = false;
            body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            if (flight.motor && !keepControl)
                flight.motor.airControl = airControl;
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            if (motor)
                normalAirControl = motor.airControl;
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;

            // Latches: once the body is seen off the ground, the window ends at the next grounded
            // tick after 0.2 s.
            if (motor && !motor.isGrounded)
                airborne = true;

            // Without a motor the body never counts as airborne, so only the 6 s timeout ends the
            // window.
            if ((airborne && motor && motor.isGrounded && age > minAirTime) || age > maxDuration)
                Destroy(this);
        }

        private void OnDestroy()
        {
            if (body)
                body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            if (motor)
                motor.airControl = normalAirControl;
        }
    }
}

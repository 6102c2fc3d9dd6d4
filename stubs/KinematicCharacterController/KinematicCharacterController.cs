// Stand-in for KinematicCharacterController (the character motor library the game builds on):
// the base controller that RoR2's CharacterMotor derives from, and the motor's ForceUnground.
using UnityEngine;

namespace KinematicCharacterController
{
    public class BaseCharacterController : MonoBehaviour
    {
        public KinematicCharacterMotor Motor { get; private set; }

        public void SetupCharacterMotor(KinematicCharacterMotor motor)
        {
            Motor = motor;
        }
    }

    public class KinematicCharacterMotor : MonoBehaviour
    {
        private float mustUngroundTime;

        // The motor stays off the ground for the given time.
        public void ForceUnground(float time = 0.1f)
        {
            mustUngroundTime = time;
        }

        public bool MustUnground()
        {
            return mustUngroundTime > 0f;
        }

        private void FixedUpdate()
        {
            if (mustUngroundTime > 0f)
            {
                mustUngroundTime -= Time.fixedDeltaTime;
            }
        }
    }
}

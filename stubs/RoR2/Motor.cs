// Stand-in for the game (Risk of Rain 2), RoR2 namespace: CharacterMotor (velocity, gravity, ground and
// world boxes through Physics), CharacterDirection and RigidbodyMotor.
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public struct CharacterGravityParameters
    {
        public int environmentalAntiGravityGranterCount;
        public int antiGravityNeutralizerCount;
        public int channeledAntiGravityGranterCount;
    }

    /// <summary>
    /// This stub moves the body on its own, with raycasts against the world layer and direct writes
    /// to transform.position; the game's CharacterMotor instead hands its velocity to the kinematic
    /// character motor, which resolves the collisions and the grounding.
    /// </summary>
    public class CharacterMotor : BaseCharacterController
    {
        public const float gravity = -30f;

        public float mass = 100f;
        public float airControl = 0.25f;
        public float capsuleRadius = 0.5f;
        public float capsuleHeight = 1.82f;
        public bool useGravity = true;
        public Vector3 velocity;
        public Vector3 moveDirection;
        public Vector3 rootMotion;
        public CharacterGravityParameters gravityParameters;
        public int jumpCount;

        public bool isGrounded { get; private set; }
        public CharacterBody body { get; private set; }

        public float walkSpeed => body ? body.moveSpeed : 7f;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            SetupCharacterMotor(GetComponent<KinematicCharacterMotor>());
        }

        public void ApplyForce(Vector3 force)
        {
            velocity += force / Mathf.Max(1f, mass);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            bool rooted = body && body.HasBuff(RoR2Content.Buffs.Entangle);

            // Horizontal velocity moves toward the wished direction, with less control in the air.
            Vector3 wish = rooted ? Vector3.zero : moveDirection * walkSpeed;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            float accel = (body ? body.acceleration : 80f) * (isGrounded ? 1f : airControl);
            flat = Vector3.MoveTowards(flat, new Vector3(wish.x, 0f, wish.z), accel * dt);
            velocity.x = flat.x;
            velocity.z = flat.z;

            CharacterGravityParameters g = gravityParameters;
            bool antiGravity = (g.environmentalAntiGravityGranterCount > 0 || g.channeledAntiGravityGranterCount > 0) && g.antiGravityNeutralizerCount <= 0;
            if (!isGrounded && useGravity && !antiGravity)
            {
                velocity.y += gravity * dt;
            }

            Vector3 move = velocity * dt + (rooted ? Vector3.zero : rootMotion);
            rootMotion = Vector3.zero;
            Move(move);
        }

        // Moves against the world layer: walls stop the horizontal part, the ground (or a box top) the fall.
        private void Move(Vector3 move)
        {
            int world = LayerIndex.world.intVal;
            int mask = 1 << world;
            Vector3 position = transform.position;

            Vector3 flat = new Vector3(move.x, 0f, move.z);
            float flatLength = flat.magnitude;
            if (flatLength > 0f)
            {
                Vector3 dir = flat / flatLength;
                if (Physics.Raycast(position, dir, out RaycastHit wall, flatLength + capsuleRadius, mask, QueryTriggerInteraction.Ignore))
                {
                    flatLength = Mathf.Max(0f, wall.distance - capsuleRadius);
                    float into = Vector3.Dot(velocity, dir);
                    if (into > 0f)
                    {
                        velocity -= dir * into;
                    }
                }
                position += dir * flatLength;
            }

            float half = capsuleHeight * 0.5f;
            bool ungrounding = Motor && Motor.MustUnground();
            bool wasGrounded = isGrounded;
            isGrounded = false;
            if (move.y <= 0f && velocity.y <= 0f)
            {
                // Cast from the top of the capsule, so a body that sank a little is put back on top. The ground stays
                // solid while the motor is forced off it; the body just does not count as standing on it.
                float reach = capsuleHeight + Mathf.Max(0.05f, -move.y);
                if (Physics.Raycast(position + Vector3.up * half, Vector3.down, out RaycastHit ground, reach, mask, QueryTriggerInteraction.Ignore))
                {
                    position.y = ground.point.y + half;
                    velocity.y = 0f;
                    isGrounded = !ungrounding;
                }
                else
                {
                    position.y += move.y;
                }
            }
            else
            {
                position.y += move.y;
            }
            if (isGrounded && !wasGrounded)
            {
                jumpCount = 0;
            }
            transform.position = position;
        }
    }

    public class CharacterDirection : NetworkBehaviour
    {
        public Transform targetTransform;
        public Vector3 moveVector;
        public float turnSpeed = 360f;
        public float yaw;

        public Vector3 forward
        {
            get { return Quaternion.Euler(0f, yaw, 0f) * Vector3.forward; }
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude > 1e-6f)
                {
                    yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg;
                    Apply();
                }
            }
        }

        private void Update()
        {
            Vector3 flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (flat.sqrMagnitude > 1e-6f)
            {
                float target = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;
                yaw = Mathf.MoveTowardsAngle(yaw, target, turnSpeed * Time.deltaTime);
                Apply();
            }
        }

        private void Apply()
        {
            if (targetTransform)
            {
                targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
        }
    }

    /// <summary>
    /// This stub only holds its two fields and moves nothing; the game's RigidbodyMotor drives its
    /// rigidbody along moveVector.
    /// </summary>
    public class RigidbodyMotor : MonoBehaviour
    {
        public bool canTakeImpactDamage = true;
        public Vector3 moveVector;
    }
}

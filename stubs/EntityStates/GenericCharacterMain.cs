// Stand-in for the game's (Risk of Rain 2) main character states: BaseCharacterMain,
// GenericCharacterMain (input to movement, jump, sprint and skills) and Idle.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class Idle : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }
    }

    public class BaseCharacterMain : BaseState
    {
        public bool hasCharacterBody;
        public bool hasCharacterMotor;
        public bool hasCharacterDirection;
        public bool hasInputBank;
        public bool hasSkillLocator;
        public Animator modelAnimator { get; private set; }
        // Velocity measured from the position change over the last fixed step.
        public Vector3 estimatedVelocity;
        private Vector3 previousPosition;

        public override void OnEnter()
        {
            base.OnEnter();
            hasCharacterBody = characterBody;
            hasCharacterMotor = characterMotor;
            hasCharacterDirection = characterDirection;
            hasInputBank = inputBank;
            hasSkillLocator = skillLocator;
            modelAnimator = GetModelAnimator();
            previousPosition = transform.position;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Vector3 position = transform.position;
            if (Time.fixedDeltaTime > 0f)
            {
                estimatedVelocity = (position - previousPosition) / Time.fixedDeltaTime;
            }
            previousPosition = position;
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }
    }

    public class GenericCharacterMain : BaseCharacterMain
    {
        public Vector3 moveVector;
        public Vector3 aimDirection;
        public bool jumpInputReceived;
        public bool sprintInputReceived;

        // Input, movement and skills run once per fixed step, so a press is read once.
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            HandleMovements();
            PerformInputs();
        }

        public virtual void GatherInputs()
        {
            if (!hasInputBank)
            {
                return;
            }
            InputBankTest bank = inputBank;
            moveVector = bank.moveVector;
            aimDirection = bank.aimDirection;
            jumpInputReceived = bank.jump.justPressed;
            sprintInputReceived |= bank.sprint.down;
        }

        public virtual void HandleMovements()
        {
            if (hasCharacterMotor)
            {
                characterMotor.moveDirection = moveVector;
            }
            if (hasCharacterDirection)
            {
                bool aiming = hasCharacterBody && characterBody.shouldAim;
                characterDirection.moveVector = aiming ? aimDirection : moveVector;
            }
            ProcessJump();
            if (hasCharacterBody)
            {
                // Sprinting needs the sprint input and some movement.
                characterBody.isSprinting = sprintInputReceived && moveVector.sqrMagnitude >= 0.01f;
                sprintInputReceived = false;
            }
        }

        public virtual void ProcessJump()
        {
            if (!hasCharacterMotor || !hasCharacterBody || !jumpInputReceived)
            {
                return;
            }
            jumpInputReceived = false;
            CharacterMotor motor = characterMotor;
            CharacterBody body = characterBody;
            if (!motor.isGrounded && motor.jumpCount >= body.maxJumpCount)
            {
                return;
            }
            motor.jumpCount++;
            motor.Motor.ForceUnground(0.1f);
            Vector3 velocity = motor.velocity;
            // The game's jump also pushes the character along its move direction; this stub only
            // sets the vertical speed to jumpPower and leaves the horizontal velocity as it was.
            velocity.y = body.jumpPower;
            motor.velocity = velocity;
        }

        public virtual void PerformInputs()
        {
            if (!isAuthority || !hasInputBank || !hasSkillLocator)
            {
                return;
            }
            SkillLocator locator = skillLocator;
            InputBankTest bank = inputBank;
            HandleSkill(locator.primary, ref bank.skill1);
            HandleSkill(locator.secondary, ref bank.skill2);
            HandleSkill(locator.utility, ref bank.skill3);
            HandleSkill(locator.special, ref bank.skill4);
        }

        // A held button fires whenever the skill is ready; a mustKeyPress skill needs a press that
        // has not fired a skill yet.
        private static void HandleSkill(GenericSkill skill, ref InputBankTest.ButtonState button)
        {
            if (!skill || !button.down)
            {
                return;
            }
            if (skill.mustKeyPress && button.hasPressBeenClaimed)
            {
                return;
            }
            if (skill.ExecuteIfReady())
            {
                button.hasPressBeenClaimed = true;
            }
        }
    }
}

// Stand-in for the game's (Risk of Rain 2) EntityStates.BaseState and BaseSkillState: stats taken from
// the body on enter, and the helpers the skill states call.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public interface ISkillState
    {
        GenericSkill activatorSkillSlot { get; set; }
    }

    public class BaseState : EntityState
    {
        public float damageStat;
        public float attackSpeedStat;
        public float moveSpeedStat;
        public float critStat;

        public bool isGrounded
        {
            get
            {
                CharacterMotor motor = characterMotor;
                return !motor || motor.isGrounded;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (body)
            {
                damageStat = body.damage;
                attackSpeedStat = body.attackSpeed;
                moveSpeedStat = body.moveSpeed;
                critStat = body.crit;
            }
        }

        public Ray GetAimRay()
        {
            InputBankTest bank = inputBank;
            if (bank)
            {
                return bank.GetAimRay();
            }
            return new Ray(transform.position, transform.forward);
        }

        public TeamIndex GetTeam()
        {
            TeamComponent team = teamComponent;
            return team ? team.teamIndex : TeamIndex.None;
        }

        public bool RollCrit()
        {
            CharacterBody body = characterBody;
            return body && body.RollCrit();
        }

        /// <summary>
        /// With snap, the game's StartAimMode also makes the model's AimAnimator aim at once, while
        /// this stub turns only the body's direction.
        /// </summary>
        public void StartAimMode(float duration = 2f, bool snap = false)
        {
            CharacterBody body = characterBody;
            if (body)
            {
                body.SetAimTimer(duration);
            }
            CharacterDirection direction = characterDirection;
            InputBankTest bank = inputBank;
            if (direction && bank)
            {
                direction.moveVector = bank.aimDirection;
                if (snap)
                {
                    direction.forward = bank.aimDirection;
                }
            }
        }

        public HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            if (!model)
            {
                return null;
            }
            foreach (HitBoxGroup group in model.GetComponents<HitBoxGroup>())
            {
                if (group.groupName == groupName)
                {
                    return group;
                }
            }
            return null;
        }
    }

    public class BaseSkillState : BaseState, ISkillState
    {
        public GenericSkill activatorSkillSlot { get; set; }
    }
}

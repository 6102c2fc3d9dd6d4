// Stand-in for the game's (Risk of Rain 2) RoR2.Skills.SkillDef: what a skill does when activated (the
// state it sets on which machine, at which interrupt priority) and its stock and cooldown rules.
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData
        {
        }

        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;

        public string activationStateMachineName = "Weapon";
        public SerializableEntityStateType activationState;
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;

        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;
        public bool mustKeyPress;

        public int skillIndex { get; set; } = -1;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return null;
        }

        public virtual void OnUnassigned(GenericSkill skillSlot)
        {
        }

        public virtual bool IsReady(GenericSkill skillSlot)
        {
            return skillSlot.stock >= requiredStock;
        }

        // Ready, no state waiting to enter on the machine, and its running state yields to this
        // skill's priority.
        public virtual bool CanExecute(GenericSkill skillSlot)
        {
            EntityStateMachine machine = skillSlot.stateMachine;
            return IsReady(skillSlot) && machine && !machine.HasPendingState() && machine.CanInterruptState(interruptPriority);
        }

        protected virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = EntityStateCatalog.InstantiateState(ref activationState);
            if (state is ISkillState skillState)
            {
                skillState.activatorSkillSlot = skillSlot;
            }
            return state;
        }

        public virtual void OnExecute(GenericSkill skillSlot)
        {
            skillSlot.stateMachine.SetInterruptState(InstantiateNextState(skillSlot), interruptPriority);
            CharacterBody body = skillSlot.characterBody;
            if (cancelSprintingOnActivation && body)
            {
                body.isSprinting = false;
            }
            skillSlot.stock -= stockToConsume;
            if (resetCooldownTimerOnUse)
            {
                skillSlot.rechargeStopwatch = 0f;
            }
        }

        public virtual void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            skillSlot.RunRecharge(deltaTime);
            CharacterBody body = skillSlot.characterBody;
            if (!body || !skillSlot.IsInActivationState())
            {
                return;
            }
            if (canceledFromSprinting && body.isSprinting)
            {
                skillSlot.stateMachine.SetNextStateToMain();
            }
            else if (forceSprintDuringState)
            {
                body.isSprinting = true;
            }
        }
    }
}

// Stand-in for the game's (Risk of Rain 2) RoR2.Skills.SteppedSkillDef: a combo skill that hands its
// step to the state before it enters, then advances; the step falls back to 0 when the skill is left
// unused (while it could run) for longer than stepGraceDuration.
using EntityStates;

namespace RoR2.Skills
{
    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter
        {
            void SetStep(int i);
        }

        public class InstanceData : BaseSkillInstanceData
        {
            public int step;
            public float stepResetTimer;
        }

        public int stepCount = 2;
        public float stepGraceDuration = 0.1f;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot)
        {
            return new InstanceData();
        }

        protected override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            EntityState state = base.InstantiateNextState(skillSlot);
            if (state is IStepSetter setter && skillSlot.skillInstanceData is InstanceData data)
            {
                setter.SetStep(data.step);
            }
            return state;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            base.OnExecute(skillSlot);
            if (skillSlot.skillInstanceData is InstanceData data)
            {
                data.step++;
                if (data.step >= stepCount)
                {
                    data.step = 0;
                }
            }
        }

        public override void OnFixedUpdate(GenericSkill skillSlot, float deltaTime)
        {
            base.OnFixedUpdate(skillSlot, deltaTime);
            if (!(skillSlot.skillInstanceData is InstanceData data))
            {
                return;
            }
            if (skillSlot.CanExecute())
            {
                data.stepResetTimer += deltaTime;
            }
            else
            {
                data.stepResetTimer = 0f;
            }
            if (data.stepResetTimer > stepGraceDuration)
            {
                data.step = 0;
            }
        }
    }
}

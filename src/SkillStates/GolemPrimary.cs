/*
 * Combo entry state: a stepped skill def hands it the step through SetStep, and on the authority
 * it replaces itself straight away with a GolemSwing whose index cycles through four swings, so
 * step 5 gives swing 1. The step is serialized so remote copies read the same value.
 */
using EntityStates;
using HashiramaMod.Forms;
using RoR2.Skills;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    public class GolemPrimary : BaseSkillState, SteppedSkillDef.IStepSetter, IFormState
    {
        public int step;

        public void SetStep(int i) { step = i; }

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority) outer.SetNextState(new GolemSwing { swingIndex = step % 4 });
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Skill; }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }
}

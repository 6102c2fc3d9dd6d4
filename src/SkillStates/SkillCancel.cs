using EntityStates;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates {

	//a combo yields to any skill input. A fresh press cancels the swings
	//between their wound-up reload phases; a key still held does so only
	//on the frame the cooldown reopens, so a full reload also rests the
	//arms.
	internal static class SkillCancel {

		/// <summary>
		/// true if any slot's button is down and its skill is ready
		/// </summary>
		public static bool Requested(SkillLocator skills, InputBankTest inputs,
				bool heldCounts) {
			if (!skills || !inputs) {
				return false;
			}
			return Wants(skills.primary, inputs.skill1, heldCounts)
				|| Wants(skills.secondary, inputs.skill2, heldCounts)
				|| Wants(skills.utility, inputs.skill3, heldCounts)
				|| Wants(skills.special, inputs.skill4, heldCounts);
		}

		private static bool Wants(GenericSkill skill, InputBankTest.ButtonState button,
				bool heldCounts) {
			if (!skill || !button.down) {
				return false;
			}
			// a claimed press only counts when held input is allowed and the skill does not need a
			// fresh key press
			if (button.hasPressBeenClaimed
					&& (skill.mustKeyPress || !heldCounts)) {
				return false;
			}
			return skill.IsReady();
		}

		public static void CancelCombo(GameObject body) {
			EntityStateMachine weapon =
				EntityStateMachine.FindByCustomName(body, "Weapon");
			// a weapon machine already in its main state is left alone
			if (weapon && !weapon.IsInMainState()) {
				weapon.SetState(new Idle());
			}
		}
	}
}

// Stand-in for the game's (Risk of Rain 2) SkillLocator and SkillSlot: which GenericSkill fills each
// slot of a body, and its passive.
using System;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill[] allSkills => GetComponents<GenericSkill>();

        public GenericSkill GetSkill(SkillSlot skillSlot)
        {
            switch (skillSlot)
            {
                case SkillSlot.Primary:
                    return primary;
                case SkillSlot.Secondary:
                    return secondary;
                case SkillSlot.Utility:
                    return utility;
                case SkillSlot.Special:
                    return special;
                default:
                    return null;
            }
        }

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill)
            {
                return SkillSlot.None;
            }
            if (skill == primary)
            {
                return SkillSlot.Primary;
            }
            if (skill == secondary)
            {
                return SkillSlot.Secondary;
            }
            if (skill == utility)
            {
                return SkillSlot.Utility;
            }
            if (skill == special)
            {
                return SkillSlot.Special;
            }
            return SkillSlot.None;
        }

        public GenericSkill FindSkill(string skillName)
        {
            foreach (GenericSkill skill in allSkills)
            {
                if (skill.skillName == skillName)
                {
                    return skill;
                }
            }
            return null;
        }

        public void ResetSkills()
        {
            foreach (GenericSkill skill in allSkills)
            {
                skill.Reset();
            }
        }
    }
}

/*
 * Builds a body prefab's skills in a fixed order of steps. ClearGenericSkills strips the
 * GenericSkills already on the prefab. CreateGenericSkillWithSkillFamily then adds a slot with a
 * new, empty SkillFamily, registers the family through Content and puts the slot into the
 * SkillLocator. CreateSkillDef copies a SkillDefInfo into a new SkillDef and registers it, and the
 * Add*Skills methods append such defs as variants to a slot's family. The Add*Skills methods read
 * the family through the SkillLocator, so each slot must be created before skills are added to it.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// Skill slots (a GenericSkill with its own family) and skill definitions.
    /// </summary>
    public static class Skills
    {
        /// <summary>
        /// Removes the skills the base body came with.
        /// </summary>
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // DestroyImmediate removes each component at once rather than at the end of the frame,
            // so the slots added right after this are the only GenericSkills on the prefab.
            foreach (GenericSkill skill in bodyPrefab.GetComponents<GenericSkill>())
                Object.DestroyImmediate(skill);
        }

        /// <summary>
        /// A new slot with an empty family; hidden keeps it out of character select.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot skillSlot, bool hidden)
        {
            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();
            // The name joins the prefab name and the enum's text: a prefab "MyBody" with
            // SkillSlot.Primary gives "MyBodyPrimary", and the family below is named
            // "MyBodyPrimaryFamily".
            skill.skillName = bodyPrefab.name + skillSlot;
            skill.hideInCharacterSelect = hidden;

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = bodyPrefab.name + skillSlot + "Family";
            // The array starts empty rather than null, so that AddSkillsToFamily can copy it into
            // a list on the first add.
            family.variants = new SkillFamily.Variant[0];
            skill._skillFamily = family;
            Content.AddSkillFamily(family);

            // The prefab must already carry a SkillLocator, or the switch dereferences null. A
            // slot value outside the four cases is still created but is left off the locator, so
            // no Add*Skills method can reach it.
            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            switch (skillSlot)
            {
                case SkillSlot.Primary: locator.primary = skill; break;
                case SkillSlot.Secondary: locator.secondary = skill; break;
                case SkillSlot.Utility: locator.utility = skill; break;
                case SkillSlot.Special: locator.special = skill; break;
            }
            return skill;
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        /// <summary>
        /// T lets a caller build a subclass such as SlotSteppedSkillDef. Fields that SkillDefInfo
        /// does not cover stay at that class's own defaults.
        /// </summary>
        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            // The asset name and skillName both come from skillName, so the asset can be found by
            // the skill's name.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;

            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            // Arrays are reference types, so the def shares this array with the SkillDefInfo it
            // came from, and a later change to one shows in the other.
            skillDef.keywordTokens = skillDefInfo.keywordTokens;

            // The def is registered here, before any family holds it, so a def that is never added
            // to a slot is still in Content.
            Content.AddSkillDef(skillDef);
            return skillDef;
        }

        public static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            // locator.primary is null unless CreateGenericSkillWithSkillFamily made the primary
            // slot first, and then this line throws. The same holds for the other three slots.
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().primary._skillFamily, skillDefs);
        }

        public static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary._skillFamily, skillDefs);
        }

        public static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().utility._skillFamily, skillDefs);
        }

        public static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().special._skillFamily, skillDefs);
        }

        // Each def becomes one more variant of the family.
        private static void AddSkillsToFamily(SkillFamily skillFamily, SkillDef[] skillDefs)
        {
            // Variants are only ever appended. AddPrimarySkills(body, a) followed by
            // AddPrimarySkills(body, b, c) gives [a, b, c], and a def passed twice becomes two
            // variants.
            List<SkillFamily.Variant> variants = new List<SkillFamily.Variant>(skillFamily.variants);
            foreach (SkillDef skillDef in skillDefs)
                variants.Add(new SkillFamily.Variant { skillDef = skillDef });
            // The family gets a new, longer array; the old array is left unchanged.
            skillFamily.variants = variants.ToArray();
        }
    }

    /// <summary>
    /// What a skill definition is made from. Unset fields give a one-stock skill with no cooldown
    /// that any state may be interrupted for.
    /// </summary>
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        /// <summary>
        /// Any lets the skill interrupt any state whose minimum interrupt priority is Any.
        /// </summary>
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        public float baseRechargeInterval;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool mustKeyPress;

        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        /// <summary>
        /// By default, using the skill stops sprinting, while starting to sprint does not cancel
        /// the skill.
        /// </summary>
        public bool cancelSprintingOnActivation = true;

        /// <summary>
        /// An empty array rather than null, so a def built from an untouched info still has a
        /// keyword array.
        /// </summary>
        public string[] keywordTokens = new string[0];

        public SkillDefInfo() { }

        /// <summary>
        /// This constructor sets only names, icon, state and the combat flag. The cooldown, stock
        /// and sprint fields keep the defaults above, and isCombatSkill here replaces the default
        /// of true.
        /// </summary>
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool isCombatSkill)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            this.isCombatSkill = isCombatSkill;
        }
    }

    /// <summary>
    /// The stepped combo def of the primaries (his own and the form ones that override that slot).
    /// The step and its grace window are the game's SteppedSkillDef's.
    /// </summary>
    public class SlotSteppedSkillDef : SteppedSkillDef
    {
    }
}

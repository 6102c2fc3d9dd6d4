using EntityStates;
using HashiramaMod.Modules;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace HashiramaMod.Forms
{
    // The form's row in the body's loadout: one more skill row after the four slots, whose single
    // entry names and describes the form. It is never activated; it only shows the form.
    public static class OtherRow
    {
        public static GenericSkill Add(GameObject bodyPrefab, FormDefinition definition)
        {
            SkillDef entry = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = definition.bodyName + "Form",
                skillNameToken = definition.nameToken,
                skillDescriptionToken = definition.descriptionToken,
                skillIcon = definition.icon,
                activationState = new SerializableEntityStateType(typeof(Idle)),
                activationStateMachineName = "Body"
            });

            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = definition.bodyName + "FormFamily";
            family.variants = new SkillFamily.Variant[]
            {
                new SkillFamily.Variant { skillDef = entry }
            };
            Content.AddSkillFamily(family);

            GenericSkill row = bodyPrefab.AddComponent<GenericSkill>();
            row.skillName = "Form";
            row._skillFamily = family;
            row.hideInCharacterSelect = false;
            return row;
        }
    }
}

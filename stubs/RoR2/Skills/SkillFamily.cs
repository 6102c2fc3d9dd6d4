// Stand-in for the game's (Risk of Rain 2) RoR2.Skills.SkillFamily and SkillCatalog: the skill defs a
// slot can hold, and the catalog of skill defs and families filled when content loads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;

        public int catalogIndex { get; set; } = -1;

        public SkillDef defaultSkillDef =>
            defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }

    public static class SkillCatalog
    {
        private static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        private static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();

        public static IReadOnlyList<SkillFamily> allSkillFamilies => skillFamilies;

        // Filled when content loads; each def's skillIndex is its place in the catalog.
        public static void SetSkillDefs(IEnumerable<SkillDef> defs)
        {
            skillDefs.Clear();
            skillDefs.AddRange(defs);
            for (int i = 0; i < skillDefs.Count; i++)
            {
                skillDefs[i].skillIndex = i;
            }
        }

        public static void SetSkillFamilies(IEnumerable<SkillFamily> families)
        {
            skillFamilies.Clear();
            skillFamilies.AddRange(families);
            for (int i = 0; i < skillFamilies.Count; i++)
            {
                skillFamilies[i].catalogIndex = i;
            }
        }
    }
}

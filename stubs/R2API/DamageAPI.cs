// Stand-in for R2API (the modding API library): DamageAPI's modded damage types, carried by
// DamageInfo, BlastAttack and OverlapAttack into the DamageInfo of each hit.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RoR2;

namespace R2API
{
    public static class DamageAPI
    {
        public enum ModdedDamageType
        {
        }

        private static int reserved;
        private static readonly ConditionalWeakTable<object, HashSet<ModdedDamageType>> carried = new ConditionalWeakTable<object, HashSet<ModdedDamageType>>();

        // The first reserved type is 1, so an unreserved (default) type matches nothing.
        public static ModdedDamageType ReserveDamageType()
        {
            reserved++;
            return (ModdedDamageType)reserved;
        }

        public static void AddModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType) => Add(damageInfo, moddedDamageType);

        public static void AddModdedDamageType(this BlastAttack blastAttack, ModdedDamageType moddedDamageType) => Add(blastAttack, moddedDamageType);

        public static void AddModdedDamageType(this OverlapAttack overlapAttack, ModdedDamageType moddedDamageType) => Add(overlapAttack, moddedDamageType);

        public static bool HasModdedDamageType(this DamageInfo damageInfo, ModdedDamageType moddedDamageType)
        {
            return damageInfo != null && carried.TryGetValue(damageInfo, out var set) && set.Contains(moddedDamageType);
        }

        private static void Add(object holder, ModdedDamageType moddedDamageType)
        {
            if (holder != null)
            {
                carried.GetOrCreateValue(holder).Add(moddedDamageType);
            }
        }

        // Used by the attacks to pass their types on to each hit's DamageInfo.
        internal static void CopyModdedDamageTypes(object from, DamageInfo to)
        {
            if (from != null && to != null && carried.TryGetValue(from, out var set))
            {
                carried.GetOrCreateValue(to).UnionWith(set);
            }
        }
    }
}

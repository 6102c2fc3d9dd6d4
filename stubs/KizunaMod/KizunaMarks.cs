// Replacement for the sibling mod KizunaMod: the damage marks the sibling mods put on their attacks
// (R2API modded damage types), written from the callers in src/Bonds.
using R2API;
using RoR2;

namespace KizunaMod
{
    public static class KizunaMarks
    {
        // The sage's wind.
        public static readonly DamageAPI.ModdedDamageType wind = DamageAPI.ReserveDamageType();

        public static bool Has(DamageInfo damageInfo, DamageAPI.ModdedDamageType mark)
            => damageInfo != null && DamageAPI.HasModdedDamageType(damageInfo, mark);
    }
}

/*
 * Reserves one modded damage type per skill through DamageAPI. Attacks tag their DamageInfo with
 * one of these types, and Is and Tag read the tag back. Init must run once before any attack is
 * tagged or tested, because until then the fields hold no reserved type.
 */
using R2API;
using RoR2;

namespace HashiramaMod.Survivors.Hashirama {
  public static class HashiramaDamage {
    // Per-skill damage tags.
    public static DamageAPI.ModdedDamageType wood;
    public static DamageAPI.ModdedDamageType dragon;
    public static DamageAPI.ModdedDamageType dragonSlam;
    public static DamageAPI.ModdedDamageType trunk;
    public static DamageAPI.ModdedDamageType forest;
    public static DamageAPI.ModdedDamageType sage;
    public static DamageAPI.ModdedDamageType torii;
    public static DamageAPI.ModdedDamageType dome;
    public static DamageAPI.ModdedDamageType arms;
    public static DamageAPI.ModdedDamageType golem;
    public static DamageAPI.ModdedDamageType spear;
    public static DamageAPI.ModdedDamageType slam;
    public static DamageAPI.ModdedDamageType buddha;
    public static DamageAPI.ModdedDamageType bindings;
    public static DamageAPI.ModdedDamageType pollen;

    public static void Init() {
      bindings = DamageAPI.ReserveDamageType();
      pollen = DamageAPI.ReserveDamageType();
      wood = DamageAPI.ReserveDamageType();
      dragon = DamageAPI.ReserveDamageType();
      dragonSlam = DamageAPI.ReserveDamageType();
      trunk = DamageAPI.ReserveDamageType();
      forest = DamageAPI.ReserveDamageType();
      sage = DamageAPI.ReserveDamageType();
      torii = DamageAPI.ReserveDamageType();
      dome = DamageAPI.ReserveDamageType();
      arms = DamageAPI.ReserveDamageType();
      golem = DamageAPI.ReserveDamageType();
      spear = DamageAPI.ReserveDamageType();
      slam = DamageAPI.ReserveDamageType();
      buddha = DamageAPI.ReserveDamageType();
    }

    /// <summary>
    /// A null DamageInfo yields false, so Tag returns null for it.
    /// </summary>
    public static bool Is(DamageInfo damageInfo, DamageAPI.ModdedDamageType type)
      => damageInfo != null && DamageAPI.HasModdedDamageType(damageInfo, type);

    /// <summary>Label of the skill that dealt the damage; null if not one of Hashirama's skills.</summary>
    public static string Tag(DamageInfo damageInfo) {
      // The checks run in order and the first match wins. Damage tagged with both dragon and wood
      // reports "Wood Dragon", because wood is tested last. Adding a new type above an existing
      // one changes the label that such combined damage receives.
      if (Is(damageInfo, bindings)) return "Wood Bindings";
      if (Is(damageInfo, pollen)) return "Flowering Tree World: pollen";
      if (Is(damageInfo, dragon)) return "Wood Dragon";
      if (Is(damageInfo, dragonSlam)) return "Wood Dragon: slam";
      if (Is(damageInfo, trunk)) return "Catapult Tree";
      if (Is(damageInfo, forest)) return "World of Trees";
      if (Is(damageInfo, sage)) return "Sage Mode: swords";
      if (Is(damageInfo, torii)) return "Gates of the Great God";
      if (Is(damageInfo, dome)) return "Wood Dome";
      if (Is(damageInfo, arms)) return "Golem dragons";
      if (Is(damageInfo, golem)) return "Wood Golem";
      if (Is(damageInfo, spear)) return "Wood Golem: spears";
      if (Is(damageInfo, slam)) return "Wood Golem: leap";
      if (Is(damageInfo, buddha)) return "Top Transformation Buddha";
      if (Is(damageInfo, wood)) return "Mokuton blows";
      return null;
    }
  }
}

using R2API;
using RoR2;
using Hit = RoR2.DamageInfo;
using Access = R2API.DamageAPI;
using Kind = R2API.DamageAPI.ModdedDamageType;

namespace HashiramaMod.Survivors.Hashirama {
  /// <summary>
  /// Every tag is default until Init reserves it, so Init must run once before Is or Tag is used.
  /// </summary>
  public static class HashiramaDamage {
    // Per-skill damage tags.
    public static Kind wood;
    public static Kind dragon;
    public static Kind dragonSlam;
    public static Kind trunk;
    public static Kind forest;
    public static Kind sage;
    public static Kind torii;
    public static Kind dome;
    public static Kind arms;
    public static Kind golem;
    public static Kind spear;
    public static Kind slam;
    public static Kind buddha;
    public static Kind bindings;
    public static Kind pollen;

    public static void Init() {
      bindings = Access.ReserveDamageType();
      pollen = Access.ReserveDamageType();
      wood = Access.ReserveDamageType();
      dragon = Access.ReserveDamageType();
      dragonSlam = Access.ReserveDamageType();
      trunk = Access.ReserveDamageType();
      forest = Access.ReserveDamageType();
      sage = Access.ReserveDamageType();
      torii = Access.ReserveDamageType();
      dome = Access.ReserveDamageType();
      arms = Access.ReserveDamageType();
      golem = Access.ReserveDamageType();
      spear = Access.ReserveDamageType();
      slam = Access.ReserveDamageType();
      buddha = Access.ReserveDamageType();
    }

    /// <summary>
    /// A null DamageInfo counts as untagged.
    /// </summary>
    public static bool Is(Hit damageInfo, Kind type)
      => damageInfo != null && Access.HasModdedDamageType(damageInfo, type);

    /// <summary>Label of the skill that dealt the damage; null if not one of Hashirama's skills.</summary>
    public static string Tag(Hit damageInfo) {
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

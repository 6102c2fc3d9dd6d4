/*
 * Creates the survivor's three buffs with bundle icons and tints when Init runs. CellsSpent then
 * lets other code test a body for the cells-spent buff.
 */
using UnityEngine;
using R2API;
using HashiramaMod.Modules;

namespace HashiramaMod.Survivors.Hashirama {
  public static class HashiramaBuffs {
    // added buffs

    public static RoR2.BuffDef saviaBuff;
    public static readonly Color woodGreen = new Color(0.42f, 0.78f, 0.3f);
    public static readonly Color barkBrown = new Color(0.62f, 0.45f, 0.28f);

    public static RoR2.BuffDef domeBuff;
    public static RoR2.BuffDef cellsSpentBuff;

    public static void Init(AssetBundle assetBundle) {
      saviaBuff = Content.CreateAndAddBuff("HashiramaSavia",
          assetBundle.LoadAsset<Sprite>("texHashiramaSaviaBuffIcon"), woodGreen, true, false);
      domeBuff = Content.CreateAndAddBuff("HashiramaWoodDome",
          assetBundle.LoadAsset<Sprite>("texHashiramaDomeBuffIcon"), barkBrown, false, false);
      // This buff reuses the savia icon with its own grey-brown tint.
      cellsSpentBuff = Content.CreateAndAddBuff("HashiramaCellsSpent",
          assetBundle.LoadAsset<Sprite>("texHashiramaSaviaBuffIcon"), new Color(0.45f, 0.4f, 0.36f), false, false);
    }

    /// <summary>
    /// Returns false for a null body, or before Init has created cellsSpentBuff, instead of calling
    /// HasBuff.
    /// </summary>
    public static bool CellsSpent(RoR2.CharacterBody body)
      => body && cellsSpentBuff && body.HasBuff(cellsSpentBuff);
  }
}

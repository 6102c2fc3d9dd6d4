// Stand-in for the game (Risk of Rain 2), RoR2 namespace: BuffDef, the BuffCatalog, and RoR2Content's
// vanilla buffs and game endings that the mod names.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex
    {
        None = -1
    }

    public class BuffDef : ScriptableObject
    {
        public Color buffColor = Color.white;
        public bool canStack;
        public bool isDebuff;
        public bool isHidden;
        public Sprite iconSprite;

        public BuffIndex buffIndex { get; set; } = BuffIndex.None;
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> buffDefs = new List<BuffDef>();

        public static int buffCount => buffDefs.Count;

        static BuffCatalog()
        {
            SetBuffDefs(new BuffDef[0]);
        }

        // The vanilla buffs always come first, so their indices hold before content loads.
        public static void SetBuffDefs(IEnumerable<BuffDef> defs)
        {
            buffDefs.Clear();
            buffDefs.AddRange(RoR2Content.Buffs.all);
            foreach (BuffDef def in defs)
            {
                if (def && !buffDefs.Contains(def))
                {
                    buffDefs.Add(def);
                }
            }
            for (int i = 0; i < buffDefs.Count; i++)
            {
                buffDefs[i].buffIndex = (BuffIndex)i;
            }
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            int i = (int)buffIndex;
            return i >= 0 && i < buffDefs.Count ? buffDefs[i] : null;
        }

        public static BuffIndex FindBuffIndex(string buffName)
        {
            int i = buffDefs.FindIndex(d => d.name == buffName);
            return i < 0 ? BuffIndex.None : (BuffIndex)i;
        }
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef Entangle = Make("bdEntangle", true);
            public static readonly BuffDef HiddenInvincibility = Make("bdHiddenInvincibility", false);
            public static readonly BuffDef ArmorBoost = Make("bdArmorBoost", false);
            public static readonly BuffDef SmallArmorBoost = Make("bdSmallArmorBoost", false);

            internal static readonly BuffDef[] all = { Entangle, HiddenInvincibility, ArmorBoost, SmallArmorBoost };

            private static int made;

            // Indexed as the catalog will index them, so they work before content loads.
            private static BuffDef Make(string name, bool isDebuff)
            {
                var def = ScriptableObject.CreateInstance<BuffDef>();
                def.name = name;
                def.isDebuff = isDebuff;
                def.buffIndex = (BuffIndex)made++;
                return def;
            }
        }

        public static class GameEndings
        {
            public static readonly GameEndingDef MainEnding = Make("MainEnding", true);
            public static readonly GameEndingDef ObliterationEnding = Make("ObliterationEnding", false);
            public static readonly GameEndingDef StandardLoss = Make("StandardLoss", false);

            private static GameEndingDef Make(string name, bool isWin)
            {
                var def = ScriptableObject.CreateInstance<GameEndingDef>();
                def.name = name;
                def.cachedName = name;
                def.isWin = isWin;
                return def;
            }
        }
    }
}

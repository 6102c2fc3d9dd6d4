/*
 * Wraps every sound of the kit in a read-only property that calls StormVoice.Sfx with one
 * HashiramaSfx event array and one game event name, and returns the string that call gives back.
 * Because these are getters, each read makes a fresh call, so code that stores the result keeps
 * only that one call's answer. Several properties share an array or a game event, so changing one
 * table entry changes every sound that reads it.
 */
using HashiramaMod.Modules;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama
{
    // the kit's playback, each with a vanilla event beside its own.
    public static class HashiramaSounds
    {
        /// <summary>
        /// Lists game bank names; nothing in this file reads the list.
        /// </summary>
        public static readonly string[] soundbanks =
        {
            "char_loader", "char_Merc", "Boss_Brother", "char_Treebot", "char_Huntress", "char_Mage", "char_GrandParent"
        };

        public static string swing
        {
            get { return StormVoice.Sfx(HashiramaSfx.Swing, "Play_loader_m1_swing"); }
        }

        public static string swingHeavy
        {
            get { return StormVoice.Sfx(HashiramaSfx.SwingHeavy, "Play_moonBrother_swing_vertical"); }
        }

        public static string hit
        {
            get { return StormVoice.Sfx(HashiramaSfx.Hit, "Play_loader_m1_impact"); }
        }

        public static string woodBurst
        {
            get { return StormVoice.Sfx(HashiramaSfx.Wood, "Play_treeBot_m2_launch"); }
        }

        public static string woodHeavy
        {
            get { return StormVoice.Sfx(HashiramaSfx.WoodHeavy, "Play_grandParent_attack1_boulderLarge_impact"); }
        }

        public static string dragon
        {
            get { return StormVoice.Sfx(HashiramaSfx.Dragon, "Play_treeBot_R_variant_shoot"); }
        }

        public static string seal
        {
            get { return StormVoice.Sfx(HashiramaSfx.Seal, "Play_item_proc_feather"); }
        }

        public static string forest
        {
            get { return StormVoice.Sfx(HashiramaSfx.Forest, "Play_treeBot_R_impact"); }
        }

        public static string launch
        {
            get { return StormVoice.Sfx(HashiramaSfx.Jump, "Play_loader_m2_launch"); }
        }

        public static string land
        {
            get { return StormVoice.Sfx(HashiramaSfx.GroundHit, "Play_loader_R_shock"); }
        }

        public static string heal
        {
            get { return StormVoice.Sfx(HashiramaSfx.Heal, "Play_item_proc_TPhealingNova"); }
        }

        public static string forestIgnite
        {
            get { return StormVoice.Sfx(HashiramaSfx.ForestIgnite, "Play_item_proc_igniteOnKill"); }
        }

        public static string forestBurn
        {
            get { return StormVoice.Sfx(HashiramaSfx.ForestBurn, "Play_item_proc_fireRingTornado_end"); }
        }

        /// <summary>
        /// sage, seal and golemFade all pass the same game event and differ only in their own
        /// array.
        /// </summary>
        public static string sage
        {
            get { return StormVoice.Sfx(HashiramaSfx.Sage, "Play_item_proc_feather"); }
        }

        public static string golemRise
        {
            get { return StormVoice.Sfx(HashiramaSfx.Golem, "Play_grandParent_attack1_boulderLarge_impact"); }
        }

        public static string golemFade
        {
            get { return StormVoice.Sfx(HashiramaSfx.Crumble, "Play_item_proc_feather"); }
        }

        /// <summary>
        /// Takes the same arguments as swingHeavy, so the two always go through an identical call.
        /// </summary>
        public static string golemSwing
        {
            get { return StormVoice.Sfx(HashiramaSfx.SwingHeavy, "Play_moonBrother_swing_vertical"); }
        }

        /// <summary>
        /// Shares the WoodHeavy array with woodHeavy but passes a different game event, the one
        /// that land also uses.
        /// </summary>
        public static string torii
        {
            get { return StormVoice.Sfx(HashiramaSfx.WoodHeavy, "Play_loader_R_shock"); }
        }

        /// <summary>
        /// Shares the GroundHit array with land but uses the game event of woodHeavy and golemRise.
        /// </summary>
        public static string arm
        {
            get { return StormVoice.Sfx(HashiramaSfx.GroundHit, "Play_grandParent_attack1_boulderLarge_impact"); }
        }

        public static string buddha
        {
            get { return StormVoice.Sfx(HashiramaSfx.Buddha, "Play_moonBrother_phase4_transition"); }
        }

        public static string tree
        {
            // Uses the Wood array of woodBurst with the game event of forest.
            get { return StormVoice.Sfx(HashiramaSfx.Wood, "Play_treeBot_R_impact"); }
        }
    }
}

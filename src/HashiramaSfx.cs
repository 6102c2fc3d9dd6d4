/*
 * Names one sound bank and its .bnk resource, and for each action of the kit lists the event names
 * that can be played from it, with one or two variants per action. HashiramaSounds passes each
 * array to StormVoice.Sfx together with a game event name, so the arrays are only read and never
 * rebuilt here.
 */
namespace HashiramaMod.Survivors.Hashirama
{
    // the kit's playback tables.
    public static class HashiramaSfx
    {
        public const string bank = "Hashirama_Sfx";
        /// <summary>
        /// Both parts are const, so the concatenation is done at compile time and gives
        /// "Hashirama_Sfx.bnk".
        /// </summary>
        public const string resource = bank + ".bnk";

        /// <summary>
        /// Each entry follows the pattern Play_HashiramaSfx_&lt;Action&gt;_&lt;n&gt;, with n
        /// counting up from 0. A new variant for an action takes the next index in its array, as
        /// the two-entry arrays here show with _0 and _1.
        /// </summary>
        public static readonly string[] Swing       = { "Play_HashiramaSfx_Swing_0",       "Play_HashiramaSfx_Swing_1" };
        public static readonly string[] SwingHeavy  = { "Play_HashiramaSfx_SwingHeavy_0",  "Play_HashiramaSfx_SwingHeavy_1" };
        public static readonly string[] Wood        = { "Play_HashiramaSfx_Wood_0",        "Play_HashiramaSfx_Wood_1" };
        public static readonly string[] WoodHeavy   = { "Play_HashiramaSfx_WoodHeavy_0",   "Play_HashiramaSfx_WoodHeavy_1" };
        public static readonly string[] Dragon      = { "Play_HashiramaSfx_Dragon_0" };
        public static readonly string[] Seal        = { "Play_HashiramaSfx_Seal_0" };
        public static readonly string[] Forest      = { "Play_HashiramaSfx_Forest_0" };
        public static readonly string[] Jump        = { "Play_HashiramaSfx_Jump_0" };
        public static readonly string[] GroundHit   = { "Play_HashiramaSfx_GroundHit_0",   "Play_HashiramaSfx_GroundHit_1" };
        public static readonly string[] Sage        = { "Play_HashiramaSfx_Sage_0" };
        public static readonly string[] Golem       = { "Play_HashiramaSfx_Golem_0" };
        public static readonly string[] Crumble     = { "Play_HashiramaSfx_Crumble_0",     "Play_HashiramaSfx_Crumble_1" };
        public static readonly string[] Buddha      = { "Play_HashiramaSfx_Buddha_0" };
        public static readonly string[] Hit         = { "Play_HashiramaSfx_Hit_0" };
        public static readonly string[] Heal        = { "Play_HashiramaSfx_Heal_0" };
        public static readonly string[] ForestIgnite = { "Play_HashiramaSfx_ForestIgnite_0" };
        public static readonly string[] ForestBurn  = { "Play_HashiramaSfx_ForestBurn_0" };
    }
}

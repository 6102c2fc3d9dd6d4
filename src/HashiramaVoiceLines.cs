/*
 * Holds the name of the voice sound bank and its resource file, together with fixed lists of sound
 * event names grouped by occasion, from the lobby and attacks to being hurt and dying. Each list
 * holds one to three names, and nothing here chooses among them.
 */
namespace HashiramaMod.Survivors.Hashirama
{
    public static class HashiramaVoiceLines
    {
        public const string bank = "Hashirama_Voices";
        public const string resource = "Hashirama_Voices.bnk";

        /// <summary>
        /// Only the array references are readonly, so any caller can still overwrite their
        /// elements. Lengths differ from group to group, so code that indexes a group must use that
        /// group's own Length.
        /// </summary>
        public static readonly string[] Lobby = { "Play_Hashirama_Lobby_0", "Play_Hashirama_Lobby_1", "Play_Hashirama_Lobby_2" };
        public static readonly string[] Attack = { "Play_Hashirama_Attack_0", "Play_Hashirama_Attack_1", "Play_Hashirama_Attack_2" };
        public static readonly string[] Strike = { "Play_Hashirama_Strike_0", "Play_Hashirama_Strike_1", "Play_Hashirama_Strike_2" };
        public static readonly string[] Finisher = { "Play_Hashirama_Finisher_0" };
        public static readonly string[] Dragon = { "Play_Hashirama_Dragon_0" };
        public static readonly string[] Trunk = { "Play_Hashirama_Trunk_0" };
        public static readonly string[] Forest = { "Play_Hashirama_Forest_0" };
        public static readonly string[] Sage = { "Play_Hashirama_Sage_0" };
        public static readonly string[] Golem = { "Play_Hashirama_Golem_0" };
        public static readonly string[] Torii = { "Play_Hashirama_Torii_0" };
        public static readonly string[] Dome = { "Play_Hashirama_Dome_0" };
        public static readonly string[] Arms = { "Play_Hashirama_Arms_0" };
        public static readonly string[] Buddha = { "Play_Hashirama_Buddha_0" };
        public static readonly string[] GolemStrike = { "Play_Hashirama_GolemStrike_0", "Play_Hashirama_GolemStrike_1" };

        public static readonly string[] Intro = { "Play_Hashirama_Intro_0" };
        public static readonly string[] Hurt = { "Play_Hashirama_Hurt_0", "Play_Hashirama_Hurt_1" };
        public static readonly string[] Death = { "Play_Hashirama_Death_0" };
    }
}

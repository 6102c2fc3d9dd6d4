using R2API;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// Text tokens, handed to the game's language tables.
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// The default (English) text of a token.
        /// </summary>
        public static void Add(string token, string text)
        {
            LanguageAPI.Add(token, text);
        }

        /// <summary>
        /// The text of a token in one language, by its code ("es-419", "es-ES" ...).
        /// </summary>
        public static void Add(string token, string text, string language)
        {
            LanguageAPI.Add(token, text, language);
        }
    }
}

// Stand-in for R2API (the modding API library): LanguageAPI's token table, per language ("en" by default).
using System.Collections.Generic;

namespace R2API
{
    public static class LanguageAPI
    {
        private static readonly Dictionary<string, Dictionary<string, string>> tokens = new Dictionary<string, Dictionary<string, string>>();

        public static void Add(string key, string value)
        {
            Add(key, value, "en");
        }

        public static void Add(string key, string value, string language)
        {
            if (!tokens.TryGetValue(language, out var table))
            {
                tokens[language] = table = new Dictionary<string, string>();
            }
            table[key] = value;
        }

        // Read-back for the host and tests (the game reads these through its own Language class).
        public static string GetString(string key, string language = "en")
        {
            return tokens.TryGetValue(language, out var table) && table.TryGetValue(key, out var value) ? value : key;
        }
    }
}

// Replacement for the sibling mod KizunaMod: who gives and who receives a gift, written from the
// callers in src/Bonds.
using System.Collections.Generic;
using RoR2;

namespace KizunaMod
{
    public static class KizunaGifts
    {
        private static readonly HashSet<(CharacterBody giver, CharacterBody receiver)> bonds = new HashSet<(CharacterBody, CharacterBody)>();

        // Every gift given, in order.
        public static readonly List<(CharacterBody giver, CharacterBody receiver, float amount)> given = new List<(CharacterBody, CharacterBody, float)>();

        // Live bodies that are the character `characterId`.
        public static IEnumerable<CharacterBody> Givers(string characterId)
        {
            var found = new List<CharacterBody>();
            foreach (var body in CharacterBody.readOnlyInstancesList)
                if (KizunaKit.Alive(body) && Kizuna.CharacterOf(body) == characterId) found.Add(body);
            return found;
        }

        public static bool Receives(CharacterBody giver, CharacterBody receiver)
            => giver && receiver && bonds.Contains((giver, receiver));

        // The sibling's side of Receives: bond a receiver to a giver.
        public static void Bond(CharacterBody giver, CharacterBody receiver) => bonds.Add((giver, receiver));

        public static void Give(CharacterBody giver, CharacterBody receiver, float amount)
        {
            given.Add((giver, receiver, amount));
            Kizuna.Thread(giver, receiver);
        }
    }
}

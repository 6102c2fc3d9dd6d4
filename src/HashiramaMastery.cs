/*
 * Defines the mastery skin achievement on BaseMasteryAchievement, supplying the required body name
 * and a difficulty coefficient of 3. Unlockable registers the unlockable definition and its
 * English and Spanish text once.
 */
using R2API;
using UnityEngine;
using HashiramaMod.Modules;
using HashiramaMod.Modules.Achievements;

namespace HashiramaMod.Survivors.Hashirama {
    /// <summary>Mastery skin: beat the game or obliterate on Monsoon.</summary>
    [RoR2.RegisterAchievement(identifier, unlockableIdentifier, null, 10)]
    public class HashiramaMastery : BaseMasteryAchievement {
        /// <summary>
        /// The language tokens come from this identifier, for example
        /// "ACHIEVEMENT_QUANENIAHASHIRAMACLEARGAMEMONSOON_NAME".
        /// </summary>
        public const string identifier = "QuaneniaHashiramaClearGameMonsoon";
        public const string unlockableIdentifier = "Skins.Quanenia.Hashirama.Mastery";

        public override string RequiredCharacterBody => "QuaneniaHashiramaBody";
        public override float RequiredDifficultyCoefficient => 3f;

        static RoR2.UnlockableDef unlockable;

        public static RoR2.UnlockableDef Unlockable(string skinNameToken, Sprite icon) {
            // As with the False Son skin, the static cache means only the first call's skin token
            // and icon are used.
            if (unlockable) return unlockable;
            unlockable = Content.CreateAndAddUnlockbleDef(unlockableIdentifier, skinNameToken, icon);
            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            Language.Add(token + "_NAME", "Hashirama: Mastery");
            Language.Add(token + "_DESCRIPTION", "As Hashirama, beat the game or obliterate on Monsoon.");
            // Both Spanish locales receive the same strings.
            foreach (string lang in new[] { "es-419", "es-ES" }) {
                Language.Add(token + "_NAME", "Hashirama: Maestría", lang);
                Language.Add(token + "_DESCRIPTION", "Con Hashirama, completa el juego o destrúyete en Monzón.", lang);
            }
            return unlockable;
        }
    }
}

/*
 * Defines the False Son skin achievement. The client part turns server tracking on while the
 * player is on the required body. While tracked, the nested server achievement listens for the
 * False Son death event and grants the achievement. Unlockable creates the unlockable definition
 * and its English and Spanish strings once.
 */
using System;
using R2API;
using UnityEngine;
using RoR2;
using RoR2.Achievements;
using HashiramaMod.Modules.Achievements;
using Log = HashiramaMod.Log;
using Content = HashiramaMod.Modules.Content;
using Language = HashiramaMod.Modules.Language;

namespace HashiramaMod.Survivors.Hashirama {
    /// <summary>False Son skin: defeat the False Son.</summary>
    [RegisterAchievement(identifier, unlockableIdentifier, null, 5, typeof(HashiramaFalseSonServerAchievement))]
    public class HashiramaFalseSon : BaseAchievement {
        public const string identifier = "QuaneniaHashiramaClearMeridianEvent";
        public const string unlockableIdentifier = "Skins.Quanenia.Hashirama.FalseSon";

        public override BodyIndex LookUpRequiredBodyIndex()
          => BodyCatalog.FindBodyIndex("QuaneniaHashiramaBody");

        public override void OnBodyRequirementMet() {
            base.OnBodyRequirementMet();
            // Tracking starts only once the body requirement is met, so the server listener exists
            // only while the player is on QuaneniaHashiramaBody.
            SetServerTracked(true);
        }

        public override void OnBodyRequirementBroken() {
            SetServerTracked(false);
            base.OnBodyRequirementBroken();
        }

        static UnlockableDef unlockable;

        public static UnlockableDef Unlockable(string skinNameToken, Sprite icon) {
            // The definition is cached in a static field: later calls return the first definition
            // and ignore their arguments. The token is built by uppercasing, for example
            // ACHIEVEMENT_QUANENIAHASHIRAMACLEARMERIDIANEVENT_NAME.
            if (unlockable) return unlockable;
            unlockable = Content.CreateAndAddUnlockbleDef(unlockableIdentifier, skinNameToken, icon);
            string token = "ACHIEVEMENT_" + identifier.ToUpperInvariant();
            Language.Add(token + "_NAME", "Hashirama: Hashirama's Cells");
            Language.Add(token + "_DESCRIPTION", "As Hashirama, defeat the False Son.");
            foreach (string lang in new[] { "es-419", "es-ES" }) {
                Language.Add(token + "_NAME", "Hashirama: Células de Hashirama", lang);
                Language.Add(token + "_DESCRIPTION", "Con Hashirama, derrota al Falso Hijo.", lang);
            }
            return unlockable;
        }

        private class HashiramaFalseSonServerAchievement : BaseServerAchievement {
            public override void OnInstall() {
                base.OnInstall();
                EntityStates.FalseSonBoss.SkyJumpDeathState.falseSonDeathEvent += OnFalseSonDefeated;
            }

            public override void OnUninstall() {
                base.OnUninstall();
                // Removing the handler from the static event on uninstall stops an uninstalled
                // tracker from granting later.
                EntityStates.FalseSonBoss.SkyJumpDeathState.falseSonDeathEvent -= OnFalseSonDefeated;
            }

            /// <summary>
            /// The grant fires on any False Son death event while the tracker is installed; the
            /// handler makes no check of its own.
            /// </summary>
            private void OnFalseSonDefeated() => base.Grant();
        }
    }
}

/*
 * Exercises his player-facing extras: unlocks from run endings and from a False Son death, which
 * parts each skin turns on, localized text, when voice lines and sound events play, how his AI
 * master picks targets, and the dimming of another Hashirama's effects. Each test builds its scene
 * through the `Host`, `Play` and `Frame` helpers, steps frames, and then reads back the profile,
 * `Util.playedSounds`, skin data or light intensities. `Util.playedSounds` and `Glow.copies` are
 * static and shared, so each test clears them just before the part it measures.
 * `HashiramaSkins.skins` is also static and is put back after being overwritten.
 */
using System.Linq;
using HashiramaMod.Survivors.Hashirama;
using HashiramaMod.Survivors.Hashirama.Components;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;

namespace HashiramaMod.Tests
{
    // J2, J26-J28, J31, J32: skins and achievements, tokens, voice lines, the AI master and the dimming of others' wood.
    public class ProfileTests
    {
        // A run on `difficulty` for a fresh profile, with him spawned for the local player or not.
        private static UserProfile Fresh(DifficultyIndex difficulty, bool him)
        {
            // The profile is swapped in after a first run and before the run under test starts, so
            // the run under test reports its unlocks to a new profile.
            Host.StartRun();
            var profile = LocalUserManager.readOnlyLocalUsersList[0].userProfile = new UserProfile();
            if (him) Play.Ready(difficulty);
            else Host.StartRun(difficulty);
            return profile;
        }

        [Fact]
        public void WinningOnMonsoonAsHimGrantsTheFirstHokageSkin()
        {
            var profile = Fresh(DifficultyIndex.Hard, true);
            // `MainEnding` counts as a win, so on Monsoon (`Hard`) with him played this alone
            // should grant the mastery skin.
            Run.instance.BeginGameOver(RoR2Content.GameEndings.MainEnding);
            Assert.True(profile.HasUnlockable(HashiramaMastery.unlockableIdentifier));
        }

        [Fact]
        public void TheMasteryNeedsMonsoonHimAndAWinOrObliteration()
        {
            // Each row is difficulty, whether he is played, the ending, and whether the unlock is
            // expected. Only the first row grants it. Each other row breaks one condition: Normal
            // difficulty, not him, or a loss.
            var cases = new[]
            {
                (DifficultyIndex.Hard, true, RoR2Content.GameEndings.ObliterationEnding, true),
                (DifficultyIndex.Normal, true, RoR2Content.GameEndings.MainEnding, false),
                (DifficultyIndex.Hard, false, RoR2Content.GameEndings.MainEnding, false),
                (DifficultyIndex.Hard, true, RoR2Content.GameEndings.StandardLoss, false),
            };
            foreach (var (difficulty, him, ending, granted) in cases)
            {
                // Each row gets its own fresh profile, so a grant from an earlier row cannot leak
                // into a later row's assertion.
                var profile = Fresh(difficulty, him);
                Run.instance.BeginGameOver(ending);
                Assert.Equal(granted, profile.HasUnlockable(HashiramaMastery.unlockableIdentifier));
            }
        }

        [Fact]
        public void AFalseSonDeathWhileHeIsPlayedGrantsTheHokageSkinAndOtherwiseNot()
        {
            foreach (var him in new[] { true, false })
            {
                var profile = Fresh(DifficultyIndex.Normal, him);
                // The death is triggered by putting `SkyJumpDeathState` on the spawned body's
                // "Body" state machine. The expected unlock equals `him`, so it must appear when
                // he is played and stay absent when he is not.
                var falseSon = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 10f));
                EntityStateMachine.FindByCustomName(falseSon.gameObject, "Body")
                    .SetState(new EntityStates.FalseSonBoss.SkyJumpDeathState());
                Assert.Equal(him, profile.HasUnlockable(HashiramaFalseSon.unlockableIdentifier));
            }
        }

        [Fact]
        public void EachSkinShowsItsOwnPartsAndHidesTheOthers()
        {
            Host.StartRun();
            // A bare model with no renderers and a `ChildLocator` with one empty child for every
            // part name in all three lists, so `Init` can resolve each name.
            var model = new GameObject("mdlTest").AddComponent<CharacterModel>();
            model.baseRendererInfos = new CharacterModel.RendererInfo[0];
            var names = HashiramaSkins.aliveParts.Concat(HashiramaSkins.edoParts).Concat(HashiramaSkins.hokageParts).ToArray();
            model.gameObject.AddComponent<ChildLocator>().transformPairs = names
                .Select(n => new ChildLocator.NameTransformPair { name = n, transform = new GameObject(n).transform }).ToArray();
            // `skins` is static; it is saved here and restored in `finally` so later tests still
            // see the registered skins.
            var his = HashiramaSkins.skins;
            try
            {
                HashiramaSkins.Init(model, null, null);
                // Ordered like the skins: index 0 is the default (edo), 1 is alive, 2 is hokage,
                // matching the name-token order the registration test checks.
                var own = new[] { HashiramaSkins.edoParts, HashiramaSkins.aliveParts, HashiramaSkins.hokageParts };
                for (int i = 0; i < 3; i++)
                {
                    var shown = HashiramaSkins.skins[i].gameObjectActivations.Where(a => a.shouldActivate).Select(a => a.gameObject.name);
                    // Sequence equality also checks order, so each skin must activate its own
                    // parts in the same order as its part array.
                    Assert.Equal(own[i], shown);
                    // Every skin carries one activation per part name across all three lists,
                    // which is how it switches the other skins' parts off.
                    Assert.Equal(names.Length, HashiramaSkins.skins[i].gameObjectActivations.Length);
                }
            }
            finally { HashiramaSkins.skins = his; }
        }

        [Fact]
        public void HisTokensReadInEnglishAndBothSpanishesWithTheirFigures()
        {
            var body = Play.Ready();
            Assert.Equal("Hashirama", LanguageAPI.GetString(body.baseNameToken));
            Assert.Contains("(<style=cIsDamage>100%</style>)", LanguageAPI.GetString("QUANENIA_HASHIRAMA_PRIMARY_DESCRIPTION"));
            // The golem primary's four hit figures, in Latin American Spanish, joined with "y".
            Assert.Contains("<style=cIsDamage>600%</style>, <style=cIsDamage>600%</style>, <style=cIsDamage>700%</style> y <style=cIsDamage>1000%</style>",
                LanguageAPI.GetString("QUANENIA_HASHIRAMA_GOLEM_PRIMARY_DESCRIPTION", "es-419"));
            var skills = body.skillLocator;
            foreach (var skill in new[] { skills.primary, skills.secondary, skills.utility, skills.special })
                foreach (var lang in new[] { "en", "es-419", "es-ES" })
                    Assert.NotEqual(skill.skillDef.skillNameToken, LanguageAPI.GetString(skill.skillDef.skillNameToken, lang));
        }

        [Fact]
        public void ABigBlowDrawsAHurtLineAtMostEveryFourSecondsAndDeathOneLine()
        {
            var body = Play.Ready();
            var foe = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 10f));
            Util.playedSounds.Clear();
            // Prefix match, so any numbered variant of a line (for example
            // `Play_Hashirama_Hurt_2`) counts.
            int Said(string line) => Util.playedSounds.Count(s => s.StartsWith("Play_Hashirama_" + line));
            void Blow(float afterArmor)
            {
                // Armor 20 scales damage by 100/120, so sending 1.2 times the wanted amount lands
                // exactly that much. For example, 24.5 × 1.2 = 29.4, and 29.4 × 100/120 = 24.5.
                body.healthComponent.TakeDamage(new DamageInfo { attacker = foe.gameObject, damage = afterArmor * 1.2f, procCoefficient = 1f });
                Play.Frames(body, 1);
            }

            // A 23 hit draws no line but a 24.5 hit does, so the threshold lies between the two.
            Blow(23f);
            Assert.Equal(0, Said("Hurt"));
            Blow(24.5f);
            Assert.Equal(1, Said("Hurt"));
            // 180 frames after the first line is still inside the cooldown. Another 60 frames
            // reach it, which the test name puts at four seconds.
            Play.Frames(body, 180);
            Blow(24.5f);
            Assert.Equal(1, Said("Hurt"));
            Play.Frames(body, 60);
            Blow(24.5f);
            Assert.Equal(2, Said("Hurt"));
            // 200 is more than his 160 health, so he dies. The death line plays once and the hurt
            // count stays at 2.
            Blow(200f);
            Play.Frames(body, 5);
            Assert.Equal((2, 1), (Said("Hurt"), Said("Death")));
        }

        [Fact]
        public void TheLobbyLinePlaysForTheLocalSlotOnlyAndIsHushedWhenHeLeaves()
        {
            Host.StartRun();
            var display = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab("QuaneniaHashiramaBody")).displayPrefab;
            foreach (var local in new[] { true, false })
            {
                Util.playedSounds.Clear();
                // A mannequin slot whose network user is toggled between local and not local. Only
                // the local slot should voice a lobby line.
                var slot = new GameObject("Slot").AddComponent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
                slot.networkUser = new GameObject("User").AddComponent<NetworkUser>();
                slot.networkUser.isLocalPlayer = local;
                var shown = Object.Instantiate(display, slot.transform);
                // Nothing has played within the first 10 frames; the line is expected between
                // frame 10 and frame 20.
                Frame.Step(10);
                Assert.Empty(Util.playedSounds);
                Frame.Step(10);
                // Hiding the display is what should stop a running lobby line.
                shown.SetActive(false);
                if (!local) Assert.Empty(Util.playedSounds);
                else
                {
                    var line = Util.playedSounds[0];
                    Assert.Contains(line, HashiramaVoiceLines.Lobby);
                    // `Substring(5)` drops "Play_", so for example `Play_Hashirama_Lobby_1` must
                    // be followed by `Stop_Hashirama_Lobby_1`.
                    Assert.Equal(new[] { line, "Stop_" + line.Substring(5) }, Util.playedSounds);
                }
            }
        }

        [Fact]
        public void WithoutHisSoundBankTheKitPlaysTheGamesEvents()
        {
            var body = Play.Ready();
            // Only 3 units away, so the swing and the dragon connect and their impact events fire
            // too.
            Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 3f));
            Util.playedSounds.Clear();
            Play.Frames(body, 1, "skill1");
            Play.Frames(body, 20);
            Play.Frames(body, 1, "skill2");
            Play.Frames(body, 40);
            foreach (var vanilla in new[] { "Play_loader_m1_swing", "Play_loader_m1_impact", "Play_item_proc_feather", "Play_treeBot_R_variant_shoot" })
                Assert.Contains(vanilla, Util.playedSounds);
            // None of his own sound-bank events may play when the bank is absent.
            Assert.DoesNotContain(Util.playedSounds, s => s.StartsWith("Play_HashiramaSfx_"));
        }

        [Fact]
        public void TheDragonSaysItsLineOnEveryCastCuttingInOverARunningLine()
        {
            var body = Play.Ready();
            Util.playedSounds.Clear();
            void Cast()
            {
                Play.Frames(body, 1, "skill2");
                Play.Frames(body, 30);
            }
            // Keeps only his voice events, so the stock sounds of the cast don't affect the
            // sequence checks.
            string[] Said() => Util.playedSounds.Where(s => s.Contains("_Hashirama_")).ToArray();

            // The intro's line still runs right after the intro.
            Cast();
            // Cast right after the intro, the lobby line is stopped first and then the dragon line
            // plays.
            Assert.Equal(new[] { "Stop_Hashirama_Lobby_1", "Play_Hashirama_Dragon_0" }, Said());
            // 400 frames let the intro's line finish, so the next cast plays the dragon line with
            // no stop before it.
            Play.Frames(body, 400);
            Util.playedSounds.Clear();
            Cast();
            Assert.Equal(new[] { "Play_Hashirama_Dragon_0" }, Said());
        }

        [Fact]
        public void HisAiMasterCastsHisSkillsAtTheNearestEnemyAndLeavesItsOwnTeamAlone()
        {
            var player = Play.Ready();
            // His master spawns on the enemy side, 10 units out, with a Lemurian beside it. Over
            // 600 frames he must hurt the player and leave the Lemurian at full health.
            var body = Host.SpawnEnemy("QuaneniaHashiramaMonsterMaster", new Vector3(0f, 0f, 10f));
            var beside = Host.SpawnEnemy("LemurianMaster", new Vector3(3f, 0f, 8f));
            Assert.True(HashiramaSurvivor.IsHashirama(body));
            Play.Frames(player, 600);
            Assert.True(player.healthComponent.health < player.healthComponent.fullHealth);
            Assert.Equal(beside.healthComponent.fullHealth, beside.healthComponent.health);
        }

        // Test art: a light in an effect, each copy listed when it wakes.
        private class Glow : MonoBehaviour
        {
            /// <summary>
            /// Static and filled from `Awake`, so every spawned copy of the effect lands here in
            /// spawn order.
            /// </summary>
            public static readonly System.Collections.Generic.List<Light> copies = new System.Collections.Generic.List<Light>();
            private void Awake() => copies.Add(GetComponent<Light>());
        }

        [Fact]
        public void HisWoodCastByAnotherHashiramaIsDimmedAndHisOwnIsNot()
        {
            var him = Play.Ready();
            var other = Host.SpawnEnemy("QuaneniaHashiramaMonsterMaster", new Vector3(0f, 0f, 20f));
            // The effect prefab outlives a single test, so the glow child is added only the first
            // time.
            if (!HashiramaAssets.hitEffect.transform.Find("glow"))
            {
                var glow = new GameObject("glow");
                glow.transform.SetParent(HashiramaAssets.hitEffect.transform, false);
                glow.AddComponent<Light>().intensity = 2f;
                glow.AddComponent<Glow>();
            }
            Glow.copies.Clear();
            foreach (var caster in new[] { him, other })
                EffectManager.SpawnEffect(HashiramaAssets.hitEffect, new EffectData { origin = caster.corePosition, rootObject = caster.gameObject }, true);
            Play.Frames(him, 1);
            // His own copy keeps intensity 2; the other Hashirama's copy is scaled by
            // `OthersDim.lightLeft`.
            Assert.Equal(new[] { 2f, 2f * OthersDim.lightLeft }, Glow.copies.Select(l => l.intensity));
        }
    }
}

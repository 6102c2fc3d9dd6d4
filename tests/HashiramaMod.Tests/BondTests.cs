/*
 * Plays the survivor's side of his bonds by raising named signals and flags through Kizuna,
 * stepping frames with Play.Frames, then reading the effects as health lost, Entangle timers, stun
 * state, sap counts and played sounds. Each test starts from Play.Ready, which gives the
 * survivor's body, and spawns allies and foes around him. An ally is a spawned lemurian renamed to
 * a character id and moved to the player team. Lost wraps one step so that each assertion isolates
 * that step's damage or healing.
 */
using System;
using HashiramaMod.Survivors.Hashirama;
using HashiramaMod.Survivors.Hashirama.Components;
using KizunaMod;
using RoR2;
using UnityEngine;
using Xunit;

namespace HashiramaMod.Tests
{
    // J21-J23: the bonds with the sibling mods, their side played through the KizunaMod replacement.
    public class BondTests
    {
        // A body of the game's standing in for a sibling's character: named as that character, on his team.
        private static CharacterBody Ally(string id, float x, float z)
        {
            // Only the object name and team differ from a foe, so the ally keeps a lemurian's
            // stats, with the crit chance that Foe zeroes.
            var body = Foe(x, z);
            body.gameObject.name = id;
            body.teamComponent.teamIndex = TeamIndex.Player;
            return body;
        }

        private static CharacterBody Foe(float x, float z, string master = "LemurianMaster")
        {
            var body = Host.SpawnEnemy(master, new Vector3(x, 0f, z));
            // A zero crit chance, applied by RecalculateStats, keeps random critical hits from
            // changing the exact damage figures the tests assert.
            body.baseCrit = 0f;
            body.RecalculateStats();
            return body;
        }

        private static float Lost(CharacterBody body, Action act)
        {
            // The result is health before minus health after, so damage taken is positive and
            // healing comes out negative.
            var before = body.healthComponent.health;
            act();
            return before - body.healthComponent.health;
        }

        /// <summary>
        /// Gives the remaining time of the first Entangle entry found, or 0 when the body has none.
        /// </summary>
        private static float Entangled(CharacterBody body)
            => body.timedBuffs.Find(t => t.buffIndex == RoR2Content.Buffs.Entangle.buffIndex)?.timer ?? 0f;

        /// <summary>
        /// Any state other than the Body machine's main one counts, so this only tells that the
        /// body is held out of its normal state.
        /// </summary>
        private static bool Stunned(CharacterBody body) => !EntityStateMachine.FindByCustomName(body.gameObject, "Body").IsInMainState();

        private static DamageInfo Hit(CharacterBody by, float damage, DamageType type = DamageType.Generic)
            => new DamageInfo { attacker = by.gameObject, inflictor = by.gameObject, damage = damage, procCoefficient = 1f,
                damageType = new DamageTypeCombo(type, DamageTypeExtended.Generic, DamageSource.Primary) };

        [Fact]
        public void NarutosRasenganOnARootedEnemyBurstsOncePerSecondAndHisCloneHealsHim()
        {
            // The first signal on the rooted foe costs it 2.5 times the ally's damage, a signal
            // repeated at once costs nothing, and one sent after 61 frames pays again.
            var hash = Play.Ready();
            var naruto = Ally("NarutoShippudenBody", 3f, 0f);
            var foe = Foe(0f, 10f);
            foe.AddTimedBuff(RoR2Content.Buffs.Entangle, 5f);
            var rasengan = new Kizuna.Signal { source = naruto, other = foe, point = foe.corePosition };

            Assert.Equal(2.5f * naruto.damage, Lost(foe, () => Kizuna.Raise("NarutoShippuden.Rasengan", rasengan)), 3);
            Assert.Equal(0f, Lost(foe, () => Kizuna.Raise("NarutoShippuden.Rasengan", rasengan)));
            // 61 frames rather than 60, so that a full second has surely passed.
            Play.Frames(hash, 61);
            Assert.Equal(2.5f * naruto.damage, Lost(foe, () => Kizuna.Raise("NarutoShippuden.Rasengan", rasengan)), 3);

            // A known base of 100 makes the heal exact: the expected 104.8 adds 0.03 of 160, a
            // fixed 4.8 that does not depend on the current 100.
            hash.healthComponent.health = 100f;
            Kizuna.Raise("NarutoShippuden.CloneGone", new Kizuna.Signal { source = naruto, point = hash.corePosition });
            Assert.Equal(100f + 0.03f * 160f, hash.healthComponent.health, 3);
        }

        [Fact]
        public void SasukesFinisherRechargesHisSpecialAndTheOgiAndMadarasDancesGiveHimSap()
        {
            var hash = Play.Ready();
            var sasuke = Ally("SasukeShippudenBody", 3f, 0f);
            var naruto = Ally("NarutoSixPathsBody", -3f, 0f);
            var madara = Ally("MadaraBody", 0f, -3f);
            // One frame holding skill4 casts the special, so it has a cooldown for the finisher
            // signal to cut by 2 s.
            Play.Frames(hash, 1, "skill4");
            var left = hash.skillLocator.special.cooldownRemaining;
            Kizuna.Raise("SasukeShippuden.Finisher", new Kizuna.Signal { source = sasuke });
            Assert.Equal(left - 2f, hash.skillLocator.special.cooldownRemaining, 3);

            // The Ogi signal accounts for 15 of the expected count and the dances for the other 3.
            Kizuna.Raise("NarutoSixPaths.Ogi", new Kizuna.Signal { source = naruto });
            Kizuna.Raise("Madara.DanceSpent", new Kizuna.Signal { source = madara, value = 2.6f });
            Assert.Equal(15 + 3, Savia.Count(hash)); // 2.6 dances round to 3
            Kizuna.threads.Clear();
            Kizuna.Raise("Madara.DanceSpent", new Kizuna.Signal { source = madara }); // no dances: no sap, no thread
            Assert.Equal((18, 0), (Savia.Count(hash), Kizuna.threads.Count));
        }

        [Fact]
        public void MinatoArrivingAtARootedEnemyRaisesAToriiThenStrikesAndStunsElseHisTreeBinds()
        {
            var hash = Play.Ready();
            var minato = Ally("MinatoBody", 3f, 0f);
            var rooted = Foe(0f, 10f);
            var free = Foe(-15f, 10f);
            rooted.AddTimedBuff(RoR2Content.Buffs.Entangle, 5f);
            // Cleared so that the Contains check below sees only sounds played after this point.
            Util.playedSounds.Clear();
            // The loss covers the signal and the 24 frames after it; 3 times the arriving ally's
            // damage must land within that window.
            Assert.Equal(3f * minato.damage, Lost(rooted, () =>
            {
                Kizuna.Raise("Minato.Arrived", new Kizuna.Signal { source = minato, other = rooted });
                Play.Frames(hash, 24); // the gate's 0.35 s beat, then the strike
            }), 3);
            Assert.Contains(HashiramaSounds.torii, Util.playedSounds);
            Assert.True(Stunned(rooted));

            // A foe that is not rooted is struck instead for twice the survivor's own damage, not
            // the ally's, and bound for 2 s; no frame passes, so the timer still reads the full 2.
            Assert.Equal(2f * hash.damage, Lost(free, () => Kizuna.Raise("Minato.Arrived", new Kizuna.Signal { source = minato, other = free })), 3);
            Assert.Equal(2f, Entangled(free));
        }

        [Fact]
        public void SixPathsOrbStrikesHealHalfAPercentEachUpToThreePercentASecond()
        {
            Play.Ready();
            var naruto = Ally("NarutoSixPathsBody", 3f, 0f);
            naruto.healthComponent.health = 100f;
            // All eight strikes come in the same frame, yet the heal counts only six: six times
            // 0.5% of full health is the 3% a second cap.
            for (int i = 0; i < 8; i++) Kizuna.Raise("NarutoSixPaths.OrbStruck", new Kizuna.Signal { source = naruto });
            Assert.Equal(100f + 6 * 0.005f * naruto.healthComponent.fullHealth, naruto.healthComponent.health, 3);
        }

        [Fact]
        public void TheMeditatingSageDrawsRootsHealthAndADamageCutWhileHeIsNear()
        {
            var hash = Play.Ready();
            var sage = Ally("NarutoSageBody", 3f, 0f);
            var foe = Foe(0f, 10f);
            // The buff is looked up by its registered name, so these assertions depend on that
            // exact name.
            var roots = BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex("HashiramaKizunaRoots"));
            Kizuna.Set("NarutoSage.Meditating", sage, true);
            Play.Frames(hash, 31);
            Assert.True(sage.HasBuff(roots));
            // Health is reset only once the buff is on, so the next 30 frames measure a single
            // pass of 1% of full health.
            sage.healthComponent.health = 100f;
            Play.Frames(hash, 30); // one half-second pass, whatever the tick's phase
            Assert.Equal(100f + 0.01f * sage.healthComponent.fullHealth, sage.healthComponent.health, 2);
            // A 10 damage hit from the foe costs only 6 while the buff holds, a cut of 40%.
            Assert.Equal(6f, Lost(sage, () => sage.healthComponent.TakeDamage(Hit(foe, 10f))), 3);

            Kizuna.Set("NarutoSage.Meditating", sage, false);
            Play.Frames(hash, 31);
            Assert.False(sage.HasBuff(roots));
        }

        [Fact]
        public void ZabuzasCutOnARootedEnemyClosesTheGroveButNotForDotsOrAllies()
        {
            var hash = Play.Ready();
            var zabuza = Ally("ZabuzaBody", 3f, 0f);
            var foe = Foe(0f, 10f);
            var friend = Ally("CommandoBody", 1f, 10f);
            foe.AddTimedBuff(RoR2Content.Buffs.Entangle, 5f);
            friend.AddTimedBuff(RoR2Content.Buffs.Entangle, 5f);

            // Striking a rooted ally does nothing to the rooted foe, whose loss is what is
            // measured here.
            Assert.Equal(0f, Lost(foe, () => friend.healthComponent.TakeDamage(Hit(zabuza, 10f))));
            Assert.Equal(10f, Lost(foe, () => foe.healthComponent.TakeDamage(Hit(zabuza, 10f, DamageType.DoT))), 3);
            // Only the first plain hit adds 1.5 times the attacker's damage; the same hit repeated
            // at once costs just its own 10.
            Assert.Equal(10f + 1.5f * zabuza.damage, Lost(foe, () => foe.healthComponent.TakeDamage(Hit(zabuza, 10f))), 3);
            Assert.Equal(10f, Lost(foe, () => foe.healthComponent.TakeDamage(Hit(zabuza, 10f))), 3);
        }

        [Fact]
        public void AMangekyouMarkDoublesHisBindsAndChibakuHoldsABossHalfAsLong()
        {
            var hash = Play.Ready();
            var sasuke = Ally("SasukeMangekyouBody", 3f, 0f);
            var foe = Foe(0f, 8f);
            // After the mark flag and 60 frames holding the special, the foe's bind must exceed 3
            // s; the assertion sets only that floor.
            Kizuna.Set("SasukeMangekyou.Marked", foe, true);
            Play.Frames(hash, 60, "skill4");
            Assert.True(Entangled(foe) > 3f);

            var titan = Foe(-20f, 30f, "TitanMaster");
            titan.master.isBoss = true;
            var lemurian = Foe(-14f, 30f);
            // The point sits at x -17, midway between the boss titan at -20 and the lemurian at
            // -14; the boss gets 1.5 s, half the lemurian's 3.
            Kizuna.Raise("SasukeRinnegan.Chibaku", new Kizuna.Signal { source = sasuke, point = new Vector3(-17f, 0f, 30f) });
            Assert.Equal((1.5f, 3f), (Entangled(titan), Entangled(lemurian)));
        }

        [Fact]
        public void AWoodenArmCrushesAndBindsWhatStrikesHisBondedAllyOnceEveryFourSeconds()
        {
            var hash = Play.Ready();
            // The crush is paid from the survivor's damage, so his crit chance is zeroed as well.
            hash.baseCrit = 0f;
            hash.RecalculateStats();
            var ally = Ally("CommandoBody", 3f, 0f);
            var foe = Foe(0f, 10f);
            KizunaGifts.Bond(hash, ally);

            // The foe's hit on the bonded ally triggers the arm; the 16 frames that follow carry a
            // crush of 3 times the survivor's damage and a 1.5 s bind.
            ally.healthComponent.TakeDamage(Hit(foe, 1f));
            Assert.Equal(3f * hash.damage, Lost(foe, () => Play.Frames(hash, 16)), 3);
            Assert.Equal(1.5f, Entangled(foe), 1);
            Assert.Contains((hash, ally, 2f), KizunaGifts.given);

            ally.healthComponent.TakeDamage(Hit(foe, 1f));
            Assert.Equal(0f, Lost(foe, () => Play.Frames(hash, 16)));
        }

        [Fact]
        public void AnAllysFireBurnsHisStandingTreesNearestFirstAndLeavesThoseAmongThemFreeToMove()
        {
            var (hash, ally, foe) = Forest();
            var far = Foe(0f, 17f);
            var untouched = far.healthComponent.health;
            Assert.Equal(0.6f * ally.damage, Lost(foe, () => Play.Frames(hash, 18)), 3);
            Assert.False(Stunned(foe)); // the burn does not freeze
            // The wave reached the trees by the foe on the first tick, those by the farther one only on the next.
            Assert.Equal(untouched, far.healthComponent.health);
            Assert.Equal(0.6f * ally.damage, Lost(far, () => Play.Frames(hash, 30)), 3);
        }

        [Fact]
        public void TheFireIsCreditedToHimWhenTheBurnerIsGone()
        {
            var (hash, ally, foe) = Forest();
            // With the burner dead, the same burn is paid as 0.6 times the survivor's damage
            // instead.
            ally.healthComponent.health = 0f;
            Assert.Equal(0.6f * hash.damage, Lost(foe, () => Play.Frames(hash, 30)), 3);
        }

        // His special plants a forest before him with a foe in it; an ally then raises its fire on the nearest tree.
        private static (CharacterBody, CharacterBody, CharacterBody) Forest()
        {
            var hash = Play.Ready();
            hash.baseCrit = 0f;
            hash.RecalculateStats();
            var ally = Ally("CommandoBody", 0f, -3f);
            // 45 frames holding skill4 plant the forest before the foe is spawned at (3, 6) inside
            // it.
            Play.Frames(hash, 45, "skill4");
            var foe = Foe(3f, 6f);
            KizunaReactions.Raise("TeamUp.ForestFire", "Hashirama.Forest", new Vector3(3.1f, 0f, 3.8f), ally);
            return (hash, ally, foe);
        }
    }
}

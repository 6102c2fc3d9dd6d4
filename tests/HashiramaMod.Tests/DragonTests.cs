/*
 * Checks the secondary skill through hits, binds and where bitten bodies end up. Run subscribes to
 * GlobalEventManager.onServerDamageDealt only while it steps frames, and gathers each victim's
 * hits as a HashiramaDamage.Tag name with the damage rounded to 0.1. The last two tests call the
 * bind tagging and WoodSweep.Along directly instead of casting. Every case builds a fresh survivor
 * with Play.Ready.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using HashiramaMod.Survivors.Hashirama;
using HashiramaMod.Survivors.Hashirama.Components;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using R2API;
using RoR2;
using UnityEngine;
using Xunit;

namespace HashiramaMod.Tests
{
    // Issue 10: the secondary "Wood Dragon" (3x damage 12 = 36 a bite), binding, and the dragon haul (slam 2x = 24).
    public class DragonTests
    {
        private static CharacterBody Ready() => Play.Ready();

        private static CharacterBody Lemurian(float x, float z) => Host.SpawnEnemy("LemurianMaster", new Vector3(x, 0f, z));

        // Steps the frames holding the inputs; returns each victim's damage taken (to 0.1), with its tag.
        private static Dictionary<CharacterBody, List<(string tag, float damage)>> Run(CharacterBody him, int frames, params string[] held)
        {
            // Rounding takes Mathf.Round of ten times the damage, divided by ten, so a 35.96 hit
            // records as 36 and the asserts can compare exact pairs.
            var hits = new Dictionary<CharacterBody, List<(string, float)>>();
            Action<DamageReport> dealt = r =>
            {
                if (!hits.ContainsKey(r.victimBody)) hits[r.victimBody] = new List<(string, float)>();
                hits[r.victimBody].Add((HashiramaDamage.Tag(r.damageInfo), Mathf.Round(r.damageDealt * 10f) / 10f));
            };
            GlobalEventManager.onServerDamageDealt += dealt;
            Play.Frames(him, frames, held);
            // Unsubscribing before returning keeps this handler from counting hits from later
            // steps.
            GlobalEventManager.onServerDamageDealt -= dealt;
            return hits;
        }

        /// <summary>
        /// Takes the longest Entangle timer, or 0 when there is none, so several bind entries count
        /// as the longest of them.
        /// </summary>
        private static float Entangled(CharacterBody body) =>
            body.timedBuffs.Where(t => t.buffIndex == RoR2Content.Buffs.Entangle.buffIndex).Select(t => t.timer).DefaultIfEmpty(0f).Max();

        [Fact]
        public void HeldTheDragonRushesAlongTheAimHittingItsPathAndRecastsAfter6s()
        {
            // Nothing within 20 degrees of the aim: the dragon flies straight, 4.5 m wide.
            var him = Ready();
            var path = new[] { Lemurian(-2.5f, 5f), Lemurian(2.5f, 6f) };
            var beside = Lemurian(6f, 6f);
            var weapon = EntityStateMachine.FindByCustomName(him.gameObject, "Weapon");
            var casts = new List<int>();
            var hits = new Dictionary<CharacterBody, List<(string tag, float damage)>>();
            // Each of the 380 frames is run on its own, and that frame's hits are put ahead of the
            // earlier hits for the same victim.
            for (int i = 0; i < 380; i++)
            {
                var before = weapon.state;
                foreach (var h in Run(him, 1, "skill2")) hits[h.Key] = h.Value.Concat(hits.TryGetValue(h.Key, out var l) ? l : new List<(string, float)>()).ToList();
                // The states are compared by reference, so a fresh WoodDragon state counts as a
                // new cast even when the state before it was also a WoodDragon.
                if (weapon.state is WoodDragon && before != weapon.state) casts.Add(i);
            }

            Assert.All(path, e => Assert.Contains(("Wood Dragon", 36f), hits[e]));
            Assert.False(hits.ContainsKey(beside));
            Assert.Equal(2, casts.Count);
            // 360 to 370 frames apart: the 6 s recast at 60 frames a second, plus a little slack.
            Assert.InRange(casts[1] - casts[0], 360, 370);
        }

        [Fact]
        public void ALockBendsTheDragonToAnEnemyOffItsStraightPath()
        {
            // 18 degrees off the aim and 4.5 m aside, out of the straight flight's reach (2.25 + its 0.9 hurtbox).
            var him = Ready();
            var aside = Lemurian(4.5f, 14f);
            // Indexing by the body also requires that it was hit at all within the 60 frames.
            Assert.Equal(("Wood Dragon", 36f), Run(him, 60, "skill2")[aside][0]);
        }

        [Fact]
        public void BittenInItsPathTwoAreEntangledCarriedAndSlammedAndTheOneBesideIsUntouched()
        {
            var him = Ready();
            var a = Lemurian(0f, 8f);
            var b = Lemurian(1f, 14f);
            var beside = Lemurian(9f, 8f);
            var hits = Run(him, 40, "skill2");
            Assert.All(new[] { a, b }, e => Assert.InRange(Entangled(e), 1f, 1.5f)); // 1.5 s from its bite

            // Grouping by victim merges the two runs and keeps the first run's hits ahead of the
            // second's.
            hits = hits.Concat(Run(him, 80)).GroupBy(h => h.Key).ToDictionary(g => g.Key, g => g.SelectMany(h => h.Value).ToList());
            foreach (var e in new[] { a, b })
            {
                Assert.Equal(new[] { ("Wood Dragon", 36f), ("Wood Dragon: slam", 24f) }, hits[e]);
                Assert.True(e.footPosition.z > 15f); // carried to the dragon's mouth, 9 m past its target
            }
            Assert.Equal(1.3f, Mathf.Abs(a.footPosition.x - b.footPosition.x), 1); // side by side at its head
            Assert.False(hits.ContainsKey(beside));
        }

        [Fact]
        public void ABindLastsByTagHalvedOnBosses()
        {
            // Each call sets up a fresh survivor and a lemurian 30 m away, deals one 1 damage hit
            // carrying only the given tag, and reads the timer before any frame passes.
            float Bind(DamageAPI.ModdedDamageType tag, bool boss, out CharacterBody e)
            {
                var him = Ready();
                e = Lemurian(0f, 30f);
                e.master.isBoss = boss;
                var info = new DamageInfo { attacker = him.gameObject, damage = 1f, procCoefficient = 1f, position = e.corePosition };
                DamageAPI.AddModdedDamageType(info, tag);
                e.healthComponent.TakeDamage(info);
                return Entangled(e);
            }
            Assert.Equal(1.5f, Bind(HashiramaDamage.trunk, false, out _));
            Assert.Equal(3f, Bind(HashiramaDamage.forest, false, out _));
            Assert.Equal(1.5f, Bind(HashiramaDamage.forest, true, out _));
            Assert.Equal(2f, Bind(HashiramaDamage.torii, false, out var pinned));
            Assert.True(pinned.GetComponent<WoodPin>());
            Assert.Equal(0f, Bind(HashiramaDamage.wood, false, out _));
        }

        [Fact]
        public void TheHaulCarriesAtMostThreeAndNoChampion()
        {
            // A carried body is kept from fall damage until it is slammed; the others are only slammed.
            foreach (var (spawn, carried) in new (Func<List<CharacterBody>>, bool[])[]
            {
                (() => new[] { 6f, 8f, 10f, 12f }.Select(z => Lemurian(0f, z)).ToList(), new[] { true, true, true, false }),
                (() => new List<CharacterBody> { Host.SpawnEnemy("TitanMaster", new Vector3(0f, 0f, 10f)) }, new[] { false }),
            })
            {
                var him = Ready();
                var enemies = spawn();
                var soft = new Dictionary<CharacterBody, bool>();
                Action<DamageReport> slam = r =>
                {
                    // Records whether SoftLanding is on the victim when the slam lands; a
                    // component that is present converts to true.
                    if (HashiramaDamage.Is(r.damageInfo, HashiramaDamage.dragonSlam)) soft[r.victimBody] = r.victimBody.GetComponent<SoftLanding>();
                };
                GlobalEventManager.onServerDamageDealt += slam;
                Play.Frames(him, 2, "skill2");
                Play.Frames(him, 150);
                GlobalEventManager.onServerDamageDealt -= slam;
                // Indexing soft throws for any enemy that was never slammed, so every spawned
                // enemy must also take the slam.
                Assert.Equal(carried, enemies.Select(e => soft[e]));
            }
        }

        [Fact]
        public void ASweepLineNeedsTwoPoints()
        {
            foreach (var (points, hit) in new[] { (1, false), (2, true) })
            {
                var him = Ready();
                var e = Lemurian(0f, 6f);
                // Take keeps only the first point in the one-point case.
                var line = new List<Vector3> { new Vector3(0f, 1f, 2f), new Vector3(0f, 1f, 12f) }.Take(points).ToList();
                WoodSweep.Along(him.gameObject, line, 36f, false, TeamIndex.Player, 45f, 4.5f, 4f, DamageSource.Secondary, HashiramaDamage.dragon);
                Play.Frames(him, 20);
                // A hit is judged only by health below full, not by its amount.
                Assert.Equal(hit, e.healthComponent.health < e.healthComponent.fullHealth);
            }
        }
    }
}

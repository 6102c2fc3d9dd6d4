/*
 * Tests every skill of both forms by the damage coefficients of their hits, by cooldowns, buffs
 * and positions. The constructor subscribes hits.Add to GlobalEventManager.onServerDamageDealt and
 * Dispose removes it; xUnit makes a new instance for each test, so each test fills its own list.
 * InForm must run first: it readies the survivor, enters the form, stores his damage stat and
 * empties the list. Hits then divides every later hit by that stat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HashiramaMod.Survivors.Hashirama;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace HashiramaMod.Tests
{
    public class FormSkillTests : IDisposable
    {
        private readonly List<DamageReport> hits = new List<DamageReport>();
        private CharacterBody him;
        /// <summary>
        /// The divisor for coefficients, read after the form has been entered.
        /// </summary>
        private float damage;

        /// <summary>
        /// Removing hits.Add in Dispose works because delegates with the same target and method
        /// compare equal.
        /// </summary>
        public FormSkillTests() => GlobalEventManager.onServerDamageDealt += hits.Add;

        public void Dispose() => GlobalEventManager.onServerDamageDealt -= hits.Add;

        // Him in form (the golem from level 20) with 80 gauge (16 s), damage as the form sets it.
        private void InForm(bool golem)
        {
            him = Play.Ready();
            if (golem) him.level = 20f;
            FormTests.Kills(him, 40);
            Play.Frames(him, 3, "form");
            // 60 more frames pass before damage is read, so the stored stat is the one in effect a
            // second after pressing form.
            Play.Frames(him, 60);
            damage = him.damage;
            hits.Clear();
        }

        private CharacterBody Enemy(string master, float x, float z) => Host.SpawnEnemy(master, new Vector3(x, 0f, z));

        // Presses the skill for a frame, then steps the rest.
        private void Cast(string skill, int frames)
        {
            // The skill is held for the first frame only; the frames stepped add up to the number
            // given.
            Play.Frames(him, 1, skill);
            Play.Frames(him, frames - 1);
        }

        // The damage coefficients of the hits with that tag on that victim, in order.
        private float[] Hits(R2API.DamageAPI.ModdedDamageType tag, CharacterBody victim = null) => hits
            .Where(h => HashiramaDamage.Is(h.damageInfo, tag) && (!victim || h.victimBody == victim))
            .Select(h => (float)Math.Round(h.damageInfo.damage / damage, 3)).ToArray();

        /// <summary>
        /// The direction drops the aim origin's height over the given distance along z, so it
        /// points at ground level that far ahead of the origin; for a height of 1.5 and a distance
        /// of 40 it is (0, -1.5, 40) normalized.
        /// </summary>
        private void AimAtGround(float distance) => him.inputBank.aimDirection = new Vector3(0f, -him.aimOrigin.y, distance).normalized;

        [Fact]
        public void SageSwordsLungeThenCutInTheirWindows()
        {
            InForm(golem: false);
            var foe = Enemy("LemurianMaster", 0f, 8f);
            Cast("skill1", 40);
            // The lunge leaves him 3 m along z after 40 frames.
            Assert.Equal(3f, him.footPosition.z, 2);
            Assert.Equal(new[] { 3.2f }, Hits(HashiramaDamage.sage, foe));
            Cast("skill1", 60);
            // The sage hit of 3.2 also carries the wood tag, so it heads this list ahead of the
            // two later cuts of 2.
            Assert.Equal(new[] { 3.2f, 2f, 2f }, Hits(HashiramaDamage.wood, foe));
        }

        [Fact]
        public void ToriiFallRoundRobinOnTheFoesNearTheCrosshairAndStun()
        {
            InForm(golem: false);
            var foes = new[] { Enemy("LemurianMaster", 0f, 20f), Enemy("LemurianMaster", -6f, 20f), Enemy("LemurianMaster", 6f, 20f) };
            Cast("skill2", 90);
            // The counts add up to eight gates, with three each on the first two foes and two on
            // the last.
            Assert.Equal(new[] { 3, 3, 2 }, foes.Select(f => Hits(HashiramaDamage.torii, f).Length));
            Assert.All(Hits(HashiramaDamage.torii), c => Assert.Equal(2.6f, c));
            // The stun check covers every hit recorded, not only the torii hits.
            Assert.All(hits, h => Assert.True((h.damageInfo.damageType.damageType & DamageType.Stun1s) != 0));
            Assert.Equal(1, foes[0].GetBuffCount(RoR2Content.Buffs.Entangle));
            // 90 frames are 1.5 s taken off an 8 s cooldown.
            Assert.Equal(8f - 1.5f, him.skillLocator.secondary.cooldownRemaining, 2);
        }

        [Fact]
        public void ToriiWithNoFoeInTheConeFallOnTheSpiralAroundTheAimedGround()
        {
            InForm(golem: false);
            AimAtGround(40f);
            // 47 m out: beyond the 45 m search, 2 m past torii 0's spot (2 m beyond the aimed ground).
            var foe = Enemy("LemurianMaster", 0f, 44f);
            Cast("skill2", 90);
            Assert.NotEmpty(Hits(HashiramaDamage.torii, foe));
        }

        [Fact]
        public void WhileTheGatesAreReadyAMarkerSitsOnEachFoeTheyWouldStrike()
        {
            him = Play.Ready();
            var foes = new[] { Enemy("LemurianMaster", 0f, 20f), Enemy("LemurianMaster", -6f, 20f) };
            // Beyond the gates' 45 m reach.
            Enemy("LemurianMaster", 0f, 50f);
            // Reads Indicator.shown, keeps only the markers owned by this survivor, and returns
            // the transforms they point at.
            Transform[] Marked() => Indicator.shown.Where(i => i.owner == him.gameObject).Select(i => i.targetTransform).ToArray();
            Play.Frames(him, 10);
            Assert.Empty(Marked());
            FormTests.Kills(him, 40);
            Play.Frames(him, 3, "form");
            Play.Frames(him, 60);
            // The sequence comparison also fixes the order, with the foe at x 0 first; the foe at
            // 50 m gets no marker.
            Assert.Equal(foes.Select(f => f.mainHurtBox.transform), Marked());
            Cast("skill2", 10);
            Assert.Empty(Marked());
            Play.Frames(him, 8 * 60);
            Assert.Equal(2, Marked().Length);
        }

        [Fact]
        public void TheDomeHoldsInvincibleThenBursts()
        {
            InForm(golem: false);
            var foe = Enemy("LemurianMaster", 0f, 5f);
            Cast("skill3", 30);
            Assert.True(him.HasBuff(RoR2Content.Buffs.HiddenInvincibility) && him.HasBuff(HashiramaBuffs.domeBuff));
            Play.Frames(him, 45);
            Assert.False(him.HasBuff(HashiramaBuffs.domeBuff));
            Assert.Equal(new[] { 4f }, Hits(HashiramaDamage.dome, foe));
        }

        [Fact]
        public void FromTheAirTheDomeHoldsUntilLandingPastItsGroundTime()
        {
            InForm(golem: false);
            Play.Frames(him, 1, "jump");
            Play.Frames(him, 25);
            Play.Frames(him, 1, "jump");
            Cast("skill3", 2);
            var weapon = EntityStateMachine.FindByCustomName(him.gameObject, "Weapon");
            int frames = 1, landed = -1;
            // Steps one frame at a time while the weapon stays in WoodDome, for at most 300
            // frames, and notes the first grounded frame.
            for (; weapon.state is WoodDome && frames < 300; frames++)
            {
                if (landed < 0 && him.characterMotor.isGrounded) landed = frames;
                Play.Frames(him, 1);
            }
            // Landed at about 1.2 s: the burst comes 0.15 s after touching down, past the 1.2 s ground hold.
            Assert.True(frames > 73, frames.ToString());
            // 0.15 s after landing is 9 frames; up to 11 are allowed.
            Assert.InRange(frames, landed + 9, landed + 11);
        }

        [Fact]
        public void TheFlowerWorldBurstBindsThenPollenStunsTenTimes()
        {
            InForm(golem: false);
            AimAtGround(5f);
            var foe = Enemy("TitanMaster", 0f, 8f);
            Cast("skill4", 60);
            Assert.Equal(new[] { 4f }, Hits(HashiramaDamage.forest, foe));
            Assert.True(foe.HasBuff(RoR2Content.Buffs.Entangle));
            // 330 more frames, 5.5 s, bring the ten pollen hits of 0.6 each.
            Play.Frames(him, 330);
            Assert.Equal(Enumerable.Repeat(0.6f, 10), Hits(HashiramaDamage.pollen, foe));
        }

        [Fact]
        public void GolemFistsStrikeThenTheirDragonsFollow()
        {
            InForm(golem: true);
            var foe = Enemy("LemurianMaster", 0f, 6f);
            Cast("skill1", 60);
            // Strike 0 lands 7.5 m ahead, strike 1 at 16.6 m; the last two follow the target.
            Assert.Equal(new[] { 3f }, Hits(HashiramaDamage.golem, foe));
            Assert.Equal(new[] { 0.75f, 0.75f, 0.75f }, Hits(HashiramaDamage.arms, foe));
        }

        [Fact]
        public void SpearsStrikeTheAimedFoes()
        {
            InForm(golem: true);
            var foes = new[] { Enemy("TitanMaster", 0f, 30f), Enemy("TitanMaster", -20f, 30f) };
            Cast("skill2", 60);
            // The third spear misses: 4 m from the aimed ground (the crosshair foe's feet) at 30°.
            Assert.Equal(new[] { 5.5f, 5.5f }, Hits(HashiramaDamage.spear, foes[0]));
            Assert.Equal(new[] { 5.5f }, Hits(HashiramaDamage.spear, foes[1]));
            // The 60 frames are 1 s taken off the 6 s cooldown.
            Assert.Equal(6f - 1f, him.skillLocator.secondary.cooldownRemaining, 2);
        }

        [Fact]
        public void TheChargeRunsAboutTwentySixMetresTramplingEachFoeOnce()
        {
            InForm(golem: true);
            var foes = new[] { Enemy("TitanMaster", 0f, 8f), Enemy("TitanMaster", 0f, 16f) };
            Cast("skill3", 70);
            Assert.InRange(him.footPosition.z, 26f, 28f);
            // Each titan is trampled exactly once, for 6, even though the charge passes through
            // both.
            Assert.All(foes, f => Assert.Equal(new[] { 6f }, Hits(HashiramaDamage.golem, f)));
            Assert.Equal(7f - 70f / 60f, him.skillLocator.utility.cooldownRemaining, 2);
        }

        [Fact]
        public void TheChargeStopsWithASlamFiveMetresAhead()
        {
            InForm(golem: true);
            // Off the trample's 9 m wide line: 8 m from the slam, and 14 m past it.
            var near = Enemy("LemurianMaster", 8f, 31f);
            var far = Enemy("LemurianMaster", 0f, 46f);
            Cast("skill3", 70);
            Assert.Equal(new[] { 4f }, Hits(HashiramaDamage.slam, near));
            // Across all victims there is only one slam hit, so the foe 46 m out takes none.
            Assert.Equal(new[] { 4f }, Hits(HashiramaDamage.slam));
            Assert.Empty(Hits(HashiramaDamage.golem));
        }

        [Fact]
        public void TheBuddhasHandsFallThenTheFinalBlow()
        {
            InForm(golem: true);
            AimAtGround(20f);
            var foe = Enemy("TitanMaster", 0f, 20f);
            Cast("skill4", 240);
            float[] buddha = Hits(HashiramaDamage.buddha, foe);
            // The last hand is the final blow at 25; every hit before it is 2.8.
            Assert.Equal(25f, buddha.Last());
            Assert.All(buddha.Take(buddha.Length - 1), c => Assert.Equal(2.8f, c));
        }
    }
}

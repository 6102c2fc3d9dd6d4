using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EntityStates;
using HashiramaMod.Modules.BaseStates;
using HashiramaMod.Survivors.Hashirama.Components;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace HashiramaMod.Tests
{
    // Issue 9: the primary "Mokuton" (ground combo, air swings, dive), its hit stop and the damage meter.
    // Damage 12; Lemurians take it unarmoured. Numbers from HashiramaStaticValues, WoodSwing, WoodAirSwing, WoodDive.
    public class PrimaryTests
    {
        // Him past the intro (crits off), a Lemurian z m ahead, his aim.
        private static CharacterBody Him(float z, out CharacterBody lemurian, Vector3? aim = null)
        {
            var him = Play.Ready();
            lemurian = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, z));
            if (aim.HasValue) him.inputBank.aimDirection = aim.Value;
            return him;
        }

        // Steps the frames (inputs per frame index, a hook before each); returns each victim's damage taken
        // (to 0.1) and the states entered on his machine.
        private static (Dictionary<CharacterBody, List<float>> hits, List<EntityState> entered) Run(CharacterBody him, int frames,
            Func<int, string[]> held, string machine = "Weapon", Action<int, EntityState> before = null)
        {
            var hits = new Dictionary<CharacterBody, List<float>>();
            Action<DamageReport> dealt = r =>
            {
                if (!hits.ContainsKey(r.victimBody)) hits[r.victimBody] = new List<float>();
                hits[r.victimBody].Add(Mathf.Round(r.damageDealt * 10f) / 10f);
            };
            var states = EntityStateMachine.FindByCustomName(him.gameObject, machine);
            var entered = new List<EntityState>();
            GlobalEventManager.onServerDamageDealt += dealt;
            for (int i = 0; i < frames; i++)
            {
                before?.Invoke(i, states.state);
                Play.Frames(him, 1, held(i));
                if (entered.LastOrDefault() != states.state) entered.Add(states.state);
            }
            GlobalEventManager.onServerDamageDealt -= dealt;
            return (hits, entered);
        }

        private static string[] Tap(int i, params int[] at) => at.Any(a => i == a || i == a + 1) ? new[] { "skill1" } : new string[0];

        private static List<float> Of(Dictionary<CharacterBody, List<float>> hits, CharacterBody body) =>
            hits.TryGetValue(body, out var list) ? list : new List<float>();

        [Fact]
        public void HeldOnTheGroundTheComboStepsZeroToThreeAndBackEachBlowCallingWood()
        {
            var him = Him(5f, out var a);
            CharacterBody b = null;
            int inCluster = 0;
            // The tree (step 2) throws the first Lemurian up; once it has landed, a second one stands 3 m ahead for
            // the cluster (step 3, burst at frame 18).
            var (hits, entered) = Run(him, 130, i => new[] { "skill1" }, before: (i, s) =>
            {
                if (s is WoodSwing { swingIndex: 3 } && ++inCluster == 10) b = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 3f));
            });

            Assert.Equal(new[] { 0, 1, 2, 3, 0 }, entered.OfType<WoodSwing>().Select(s => s.swingIndex).Take(5));
            // melee 1, stake 1.3; melee 1, branch 1.45; melee 1.2, tree 1.6
            Assert.Equal(new[] { 12f, 15.6f, 12f, 17.4f, 14.4f, 19.2f }, Of(hits, a));
            // the cluster (no melee): 1.1 body damage at his feet at once, 2.8 at the target 0.22 s later
            Assert.Equal(new[] { 13.2f, 33.6f }, Of(hits, b));
        }

        [Fact]
        public void InTheAirThePrimarySwingsTwiceWithStakesAt2_1AndAHitHopsHimUp()
        {
            var him = Him(5f, out var a, new Vector3(0f, -0.7f, 1f));
            float rise = 0f; // his upward speed once the first hit's pause (frames 20-21) is over
            var (hits, entered) = Run(him, 75, i => i < 2 ? new[] { "jump" } : i > 10 && i < 50 ? new[] { "skill1" } : new string[0],
                before: (i, s) => rise = i > 22 ? Mathf.Max(rise, him.characterMotor.velocity.y) : 0f);

            Assert.Equal(new[] { 0, 1 }, entered.OfType<WoodAirSwing>().Select(s => s.swingIndex));
            Assert.Equal(new[] { 12f, 25.2f, 12f, 25.2f }, Of(hits, a));
            Assert.Equal(7f, rise); // the hop; his jump had slowed to 6 m/s
        }

        [Fact]
        public void ASkillPressPastTheSwingsEarlyExitCutsItOneBeforeDoesNot()
        {
            // The first swing lasts 27 frames and may be left from 0.6 of them; the utility fires either way.
            foreach (var (at, cut) in new[] { (8, false), (20, true) })
            {
                var him = Him(100f, out _);
                Run(him, at, i => Tap(i, 0));
                Play.Frames(him, 1, "skill3");
                Assert.Equal(cut, EntityStateMachine.FindByCustomName(him.gameObject, "Weapon").IsInMainState());
            }
        }

        [Fact]
        public void LookingDownInTheAirThePrimaryDivesOnceAndSlams()
        {
            var him = Him(4f, out var a, new Vector3(0f, -1f, 1f));
            var chain = AirChain.Get(him.gameObject);
            bool spentInDive = false;
            var (hits, entered) = Run(him, 60, i => i < 2 ? new[] { "jump" } : Tap(i, 11), "Body", (i, s) => spentInDive |= s is WoodDive && chain.spent);

            Assert.Equal(new[] { typeof(HashiramaMain), typeof(WoodDive), typeof(HashiramaMain) }, entered.Select(s => s.GetType()));
            Assert.True(spentInDive);
            Assert.Equal(new[] { 60f }, Of(hits, a)); // 5 x 12 in the slam's 7 m
            Assert.False(chain.spent); // landed
        }

        [Fact]
        public void TheMeterLogsEachOfHisHitsWithItsTagTotalAndSap()
        {
            var him = Him(5f, out _);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { Run(him, 40, i => Tap(i, 0)); }
            finally { Console.SetOut(console); }

            Assert.Equal(new[]
            {
                "[Info:HashiramaMod] Hashirama meter: Mokuton blows 12 on LemurianBody(Clone), total 12, sap 0",
                "[Info:HashiramaMod] Hashirama meter: Mokuton blows 15.6 on LemurianBody(Clone), total 27.6, sap 0",
            }, output.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Contains(" meter: ")));
        }

        [Fact]
        public void AHitFreezesTheSwingForItsHitStop()
        {
            // The first swing lasts 27 frames (0.45 s); each freeze (0.03 s) stands its stopwatch for one more.
            int Swung(float z)
            {
                int n = 0;
                Run(Him(z, out _), 40, i => Tap(i, 0), before: (i, s) => n += s is WoodSwing ? 1 : 0);
                return n;
            }
            // alone; only the stake's delayed hit at 23 m (the HitStop hook); the melee, the targeted burst and its hit
            Assert.Equal((27, 28, 30), (Swung(100f), Swung(23f), Swung(5f)));
        }

        [Fact]
        public void TheStakeTakesTheEnemyUnderTheCrosshairWithin22mElseTheAimedGroundAt22m()
        {
            // At 15 m only a targeted stake reaches; at 23 m, out of the search, the aimed ground (22 m) does; at 27 m nothing.
            foreach (var (z, dealt) in new[] { (15f, new[] { 15.6f }), (23f, new[] { 15.6f }), (27f, new float[0]) })
            {
                var him = Him(z, out var a);
                Assert.Equal(dealt, Of(Run(him, 40, i => Tap(i, 0)).hits, a));
            }
        }

        [Fact]
        public void TheFirstSwingsMeleeWindowShutsAfterItsEleventhFrame()
        {
            // (0.3 - 0.08) to (0.3 + 0.12) of 0.45 s: frames 6 to 11; the stake's burst (frame 9) finds no one yet.
            foreach (var (at, dealt) in new[] { (11, new[] { 12f }), (12, new float[0]) })
            {
                CharacterBody b = null;
                var hits = Run(Him(100f, out _), 40, i => Tap(i, 0), before: (i, s) =>
                {
                    if (i == at) b = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 5f));
                }).hits;
                Assert.Equal(dealt, Of(hits, b));
            }
        }

        [Fact]
        public void TheStepFollowsTheGroundTheAirChainAndTheComboGrace()
        {
            // On the ground a look-down press swings; a press 0.3 s after a swing goes on, one 1 s after restarts.
            var him = Him(100f, out _, new Vector3(0f, -1f, 1f));
            Assert.Equal(new[] { 0, 1, 0 }, Run(him, 170, i => Tap(i, 0, 45, 130)).entered.OfType<WoodSwing>().Select(s => s.swingIndex));

            // In the air with the chain spent, looking down swings instead of diving.
            Play.Frames(him, 2, "jump");
            AirChain.Get(him.gameObject).spent = true;
            Assert.IsType<WoodAirSwing>(Run(him, 3, i => Tap(i, 0)).entered.Last());
        }
    }
}

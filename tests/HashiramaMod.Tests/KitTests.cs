using HashiramaMod.Forms;
using HashiramaMod.Survivors.Hashirama;
using HashiramaMod.Survivors.Hashirama.Components;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace HashiramaMod.Tests
{
    // Issue 11: the utility Catapult Tree (J9), the special JukaiKotan (J10) and the passive Savia (J3).
    public class KitTests
    {
        private static float Lost(CharacterBody body) => body.healthComponent.fullHealth - body.healthComponent.health;

        private static CharacterBody Lemurian(float x, float z, TeamIndex team = TeamIndex.Monster)
        {
            var master = Object.Instantiate(MasterCatalog.FindMasterPrefab("LemurianMaster")).GetComponent<CharacterMaster>();
            master.teamIndex = team;
            return master.SpawnBody(new Vector3(x, 0f, z), Quaternion.identity);
        }

        // A hit of his on the enemy, as the game deals it.
        private static void Hit(CharacterBody him, CharacterBody enemy, float proc = 1f)
        {
            enemy.healthComponent.TakeDamage(new DamageInfo { attacker = him.gameObject, inflictor = him.gameObject, damage = 1f, procCoefficient = proc, position = enemy.corePosition });
        }

        [Fact]
        public void CatapultTreeFlingsHimAndTheLaunchSpotBurstsBehindHim()
        {
            var him = Play.Ready();
            var lemurian = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 5f));
            Play.Frames(him, 1, "skill3");
            Play.Frames(him, 20);
            // Launched at 0.18 s: 20/0.42 m/s along the aim raised to 0.35 up.
            Assert.IsType<CatapultTree>(EntityStateMachine.FindByCustomName(him.gameObject, "Body").state);
            Assert.Equal(20f / 0.42f * 0.35f, him.characterMotor.velocity.y, 2);
            Assert.Equal(20f / 0.42f * Mathf.Sqrt(1f - 0.35f * 0.35f), him.characterMotor.velocity.z, 2);
            Assert.True((him.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0);

            // 0.75 s after the launch the spot he left bursts for 4x damage and binds for 1.5 s.
            Play.Frames(him, 33);
            Assert.Equal(0f, Lost(lemurian));
            Play.Frames(him, 4);
            Assert.Equal(4f * 12f, Lost(lemurian), 2);
            Assert.True(lemurian.HasBuff(RoR2Content.Buffs.Entangle));
            Assert.True(him.transform.position.z > 20f);

            // A falling stake (1.5x) lands on it too; the flight ends on landing, far ahead.
            Play.Frames(him, 60);
            Assert.Equal((4f + 1.5f) * 12f, Lost(lemurian), 2);
            Assert.True(him.characterMotor.isGrounded && him.transform.position.z > 30f);
            Assert.Equal(CharacterBody.BodyFlags.None, him.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage);
        }

        [Fact]
        public void NativityOfAWorldOfTreesReachesFartherWithSapAndSpendsIt()
        {
            var him = Play.Ready();
            // Sap 40: length 30 + 0.15 x 40 = 36, enemies counted out to 38.
            var near = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 37f));
            var far = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 39f));
            Savia.Give(him, 40);
            Play.Frames(him, 1, "skill4");
            Play.Frames(him, 22);
            Assert.Equal(0, Savia.Count(him));
            Assert.Equal(0f, Lost(near));
            Play.Frames(him, 40);
            Assert.Equal(9f * (1f + 0.02f * 40f) * 12f, Lost(near), 2);
            Assert.True(near.HasBuff(RoR2Content.Buffs.Entangle));
            Assert.Equal(0f, Lost(far));
        }

        [Fact]
        public void NativityHitsTheConeAndTheRingAroundHimAndHealsAlliesInIt()
        {
            var him = Play.Ready();
            var inCone = Lemurian(6.4f, 7.7f);     // 40° off the aim
            var offCone = Lemurian(-7.1f, 7.1f);   // 45° off
            var ring = Lemurian(0f, -4.5f);        // behind, within 5 m
            var behind = Lemurian(4f, -4f);        // 5.7 m
            var ally = Lemurian(0f, 10f, TeamIndex.Player);
            ally.healthComponent.health = 100f;
            Play.Frames(him, 1, "skill4");
            Play.Frames(him, 60);
            Assert.Equal(new[] { 108f, 0f, 108f, 0f }, new[] { Lost(inCone), Lost(offCone), Lost(ring), Lost(behind) });
            Assert.Equal(100f + 0.1f * ally.healthComponent.fullHealth, ally.healthComponent.health, 2);
        }

        [Fact]
        public void HisHitsHealHimAndFillTheGauge()
        {
            var him = Play.Ready();
            var lemurian = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 5f));
            him.healthComponent.health = 100f;
            // The first blow: the swing and its stake count once for the pair.
            Play.Frames(him, 1, "skill1");
            Play.Frames(him, 26);
            Assert.True(Lost(lemurian) > 0f);
            Assert.Equal(100f + 0.006f * 160f, him.healthComponent.health, 3);
            Assert.Equal(0.7f, FormGauge.Read(him), 3);
        }

        [Fact]
        public void HitHealsAreLimitedPerPairAndPerSecondAndSpentCellsBlockThem()
        {
            var him = Play.Ready();
            var enemies = new CharacterBody[9];
            for (int i = 0; i < enemies.Length; i++) enemies[i] = Lemurian(i * 3f, 10f);
            him.healthComponent.health = 100f;
            // Seven hits fill the 4% of the second (6 x 0.6% + 0.4%), the eighth heals nothing.
            for (int i = 0; i < 8; i++) Hit(him, enemies[i]);
            Assert.Equal(100f + 0.04f * 160f, him.healthComponent.health, 3);
            Assert.Equal(8 * 0.7f, FormGauge.Read(him), 3);
            // The same pair again within 0.5 s, or a hit without proc, counts for nothing.
            Hit(him, enemies[0]);
            Hit(him, enemies[8], 0f);
            Assert.Equal(8 * 0.7f, FormGauge.Read(him), 3);

            // Spent cells: no heal, but the gauge still fills.
            Play.Frames(him, 60);
            him.AddBuff(HashiramaBuffs.cellsSpentBuff);
            Hit(him, enemies[0]);
            Assert.Equal(100f + 0.04f * 160f, him.healthComponent.health, 3);
            Assert.Equal(9 * 0.7f, FormGauge.Read(him), 3);
        }

        [Fact]
        public void OverhealBecomesSapKeepingTheFractionUpTo200AStep()
        {
            var him = Play.Ready();
            // Full at 160: 1.6 per stack. 4 is 2.5 stacks, then 1.2 (0.75) makes the kept half a third.
            him.healthComponent.Heal(4f, default, true);
            Assert.Equal(2, Savia.Count(him));
            him.healthComponent.Heal(1.2f, default, true);
            Assert.Equal(3, Savia.Count(him));
            him.healthComponent.Heal(1000f, default, true);
            Assert.Equal(203, Savia.Count(him));
            // Regeneration makes none, nor does overheal with spent cells.
            him.healthComponent.Heal(100f, default, false);
            him.AddBuff(HashiramaBuffs.cellsSpentBuff);
            him.healthComponent.Heal(100f, default, true);
            Assert.Equal(203, Savia.Count(him));
        }
    }
}

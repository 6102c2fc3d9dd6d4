using HashiramaMod.Forms;
using HashiramaMod.Survivors.Hashirama.Bonds;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Healing on hit and the Savia stacks.
    //
    // (1) A hit on an enemy heals the wielder by a small share of max HP. Hits are capped per
    // attacker-victim pair every half second, and the healing per second is capped as well.
    //
    // (2) Overheal becomes Savia: every 1% of max HP healed past full adds one stack lasting
    // twenty seconds. The attempted amount is caught while HealthComponent.Heal runs, and what
    // Heal actually restored is subtracted from it.
    public static class Savia
    {
        /// <summary>
        /// Last counted hit time per attacker and victim pair, in fixed time; a pair hit again
        /// within 0.5 s is ignored.
        /// </summary>
        private static readonly Dictionary<(CharacterBody, HealthComponent), float> lastHit =
            new Dictionary<(CharacterBody, HealthComponent), float>();
        /// <summary>
        /// Per body: the whole second being tallied and the share of max HP already healed in it.
        /// </summary>
        private static readonly Dictionary<CharacterBody, (float second, float healed)> healedThisSecond =
            new Dictionary<CharacterBody, (float second, float healed)>();
        /// <summary>
        /// Per body: the fraction of a Savia stack left over from earlier overheals, kept below
        /// one.
        /// </summary>
        private static readonly Dictionary<CharacterBody, float> partial =
            new Dictionary<CharacterBody, float>();

        /// <summary>
        /// The component whose Heal is running inside OnHeal, and the amount the heal event
        /// reported for it; -1 means no event was reported.
        /// </summary>
        private static HealthComponent healing;
        private static float healingAmount = -1f;

        public static void Init()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            HealthComponent.onCharacterHealServer += OnCharacterHealServer;
            On.RoR2.HealthComponent.Heal += OnHeal;
            // Cleared when the run ends so the tables don't keep bodies from a finished run.
            Run.onRunDestroyGlobal += _ => { lastHit.Clear(); healedThisSecond.Clear(); partial.Clear(); };
        }

        // Self-hits, hits on teammates, the flagged damage type and hits without a proc
        // coefficient are skipped; a pair counts at most once every half second.
        private static void OnServerDamageDealt(DamageReport report)
        {
            if (!NetworkServer.active || report == null || report.damageInfo == null || !report.victim || !report.attackerBody)
                return;

            CharacterBody body = report.attackerBody;
            if (!HashiramaSurvivor.IsHashirama(body) || body == report.victimBody || report.attackerTeamIndex == report.victimTeamIndex)
                return;

            if (((int)report.damageInfo.damageType.damageType & 67108864) != 0 || report.damageInfo.procCoefficient <= 0f)
                return;

            float now = Time.fixedTime;
            var key = (body, report.victim);
            if (lastHit.TryGetValue(key, out float when) && now - when < HashiramaStaticValues.healEnemyInterval)
                return;
            lastHit[key] = now;

            // The gauge below still fills when healing is skipped.
            if (!HashiramaBuffs.CellsSpent(body))
                HealOnHit(body, now);

            // Every counted hit fills the form gauge.
            FormGauge.Add(body, HashiramaStaticValues.gaugePerHit);

            // Pruned only once the table grows past 400 entries; expired pairs and destroyed
            // bodies are dropped.
            if (lastHit.Count > 400)
                Prune(now);
        }

        // Each counted hit heals 0.6% of max HP, at most 4% per second; the Kizuna heal scale
        // multiplies both.
        private static void HealOnHit(CharacterBody body, float now)
        {
            HealthComponent self = body.healthComponent;
            if (!self || !self.alive)
                return;

            // The budget restarts at each whole second of fixed time. With a scale of 1: room
            // 0.04, each hit 0.006, so six hits give 0.036 and the seventh gives the last 0.004.
            float second = Mathf.Floor(now);
            healedThisSecond.TryGetValue(body, out (float second, float healed) budget);
            if (budget.second != second)
                budget = (second, 0f);

            float scale = HashiramaKizuna.HealScale(body);

            float room = HashiramaStaticValues.healPerSecondMax * scale - budget.healed;
            if (room <= 0f)
                return;
            float give = Mathf.Min(HashiramaStaticValues.healPerHit * scale, room);
            healedThisSecond[body] = (second, budget.healed + give);
            // nonRegen is true, so for this hero the heal passes through OnHeal and on-hit healing
            // past full also becomes Savia.
            self.Heal(self.fullHealth * give, default, true);

            HashiramaKizuna.OnHitHeal(body, give);
        }

        // Records the amount reported for the component whose Heal is currently running in OnHeal.
        private static void OnCharacterHealServer(HealthComponent health, float amount, ProcChainMask mask)
        {
            if (health == healing)
                healingAmount = amount;
        }

        private static float OnHeal(On.RoR2.HealthComponent.orig_Heal orig, HealthComponent self, float amount, ProcChainMask mask, bool nonRegen)
        {
            if (!nonRegen || !NetworkServer.active || !self || !self.body || !HashiramaSurvivor.IsHashirama(self.body))
                return orig(self, amount, mask, nonRegen);

            // The outer values are saved so a Heal nested inside this one gets its own slot, and
            // the finally block restores them even when orig throws.
            HealthComponent lastSelf = healing;
            float lastAmount = healingAmount;
            healing = self;
            healingAmount = -1f;

            float healed = 0f;
            try
            {
                healed = orig(self, amount, mask, nonRegen);
            }
            finally
            {
                // attempted stays -1 when no heal event was reported, so no stacks grow. The 0.01
                // margin ignores rounding. Example: 50 attempted, 30 restored, Grow gets 20.
                float attempted = healingAmount;
                healing = lastSelf;
                healingAmount = lastAmount;

                if (attempted > healed + 0.01f)
                    Grow(self.body, attempted - healed);
            }
            return healed;
        }

        // One Savia stack per 1% of max HP over full, the remainder kept between heals. At most
        // 200 stacks are added per call.
        public static void Grow(CharacterBody body, float overhealed)
        {
            if (!NetworkServer.active || !body || overhealed <= 0f || !body.healthComponent
                || HashiramaBuffs.CellsSpent(body))
                return;

            // At least 1, so a zero fullHealth cannot divide by zero.
            float full = Mathf.Max(1f, body.healthComponent.fullHealth);
            partial.TryGetValue(body, out float fraction);
            // Measured in stacks. Example: full 500, overheal 12, that is 2.4 stacks; 2 are added
            // and 0.4 is kept.
            fraction += overhealed / full / HashiramaStaticValues.saviaPerHealth;
            int whole = Mathf.FloorToInt(fraction);
            partial[body] = fraction - whole;

            // Whole stacks past 200 are lost; only the fraction was kept above.
            for (int i = 0; i < whole && i < 200; i++)
                body.AddTimedBuff(HashiramaBuffs.saviaBuff, HashiramaStaticValues.saviaLifetime);
        }

        private static void Prune(float now)
        {
            var expired = new List<(CharacterBody, HealthComponent)>();
            foreach (var kv in lastHit)
                if (!kv.Key.Item1 || !kv.Key.Item2 || now - kv.Value >= HashiramaStaticValues.healEnemyInterval)
                    expired.Add(kv.Key);
            foreach (var key in expired) lastHit.Remove(key);
        }

        // ---- the stacks ---------------------------------------------------------------------

        public static int Count(CharacterBody body)
            => body && HashiramaBuffs.saviaBuff ? body.GetBuffCount(HashiramaBuffs.saviaBuff) : 0;

        public static void Spend(CharacterBody body)
        {
            if (NetworkServer.active && Count(body) > 0)
                body.ClearTimedBuffs(HashiramaBuffs.saviaBuff);
        }

        public static void Give(CharacterBody body, int count)
        {
            if (!NetworkServer.active || !body) return;
            for (int i = 0; i < count && i < 200; i++)
                body.AddTimedBuff(HashiramaBuffs.saviaBuff, HashiramaStaticValues.saviaLifetime);
        }
    }
}

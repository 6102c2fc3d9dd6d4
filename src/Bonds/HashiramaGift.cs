/*
 * Every hit the server deals is screened: a direct, non-DoT hit by a live attacker on a body of
 * another team, landing on a body bonded to a nearby Hashirama, summons a wooden arm beside the
 * attacker. The arm effect and dust appear at once, and the blast, the Entangle binding and the
 * leaf burst follow strikeTime later through Later.Do.
 */
using HashiramaMod.Survivors.Hashirama.Components;
using KizunaMod;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Bonds
{
    /// <summary>
    /// Hashirama's gift to a bonded body: when something strikes that body near him, a wooden arm rises from
    /// the ground beside the striker, crushes it and binds whatever the blow catches.
    /// Who gives and who receives lives with KizunaMod (KizunaGifts).
    /// </summary>
    public static class HashiramaGift
    {
        /// <summary>
        /// Distance between Hashirama and the struck ally, passed to KizunaKit.Within.
        /// </summary>
        public const float range = 60f;
        public const float coefficient = 3f;
        public const float radius = 4f;
        /// <summary>
        /// Seconds of Entangle for bodies the blast catches. Bosses get 0.75 s instead.
        /// </summary>
        public const float bind = 1.5f;
        public const float gap = 4f;
        /// <summary>
        /// The arm effect receives this as genericFloat, so the rising arm and the delayed blast
        /// share one timing.
        /// </summary>
        private const float strikeTime = 0.25f;

        public static void Init()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            CharacterBody victim = report?.victimBody;   // report can be null on some paths
            CharacterBody attacker = report?.attackerBody;
            if (!victim || !KizunaKit.Alive(attacker) || attacker == victim || report.damageInfo == null
                || KizunaKit.IsDot(report.damageInfo))
            {
                return;      // only direct hits between two live bodies
            }
            // Hits between bodies of the same team never summon an arm. If either body lacks a
            // teamComponent, this check is skipped.
            if (attacker.teamComponent && victim.teamComponent
                    && attacker.teamComponent.teamIndex == victim.teamComponent.teamIndex)
            {
                return;
            }
            // The first giver that both bonds with and is within range of the victim decides the
            // hit. If its KizunaKit.Ready check fails, the method returns without trying the other
            // givers, so one hit raises at most one arm.
            foreach (CharacterBody hashirama in KizunaGifts.Givers("HashiramaBody"))
            {
                if (KizunaGifts.Receives(hashirama, victim) && KizunaKit.Within(hashirama, victim, range))
                {
                    if (!KizunaKit.Ready(victim, "HashiramaHands", "gift", gap))
                    {
                        return;
                    }
                    Crush(hashirama, victim, attacker);
                    return;
                }
            }
        }

        private static void Crush(CharacterBody hashirama, CharacterBody ally, CharacterBody attacker)
        {
            Vector3 origin = attacker.corePosition;
            // Looks for ground within 30 m below the attacker's feet. Without it, the arm starts 6
            // m under the feet.
            if (!Targets.GroundUnder(attacker.footPosition, 30f, out Vector3 under))
            {
                under = attacker.footPosition + Vector3.down * 6f;
            }
            // Horizontal direction at right angles to the ally-to-attacker line. It is near zero
            // when the two stand one above the other, hence the world-right fallback.
            Vector3 side = Vector3.Cross(Vector3.up,
                (attacker.corePosition - ally.corePosition).normalized);
            if (side.sqrMagnitude < 0.01f)
            {
                side = Vector3.right;
            }
            // Example: bestFitRadius 2 gives scale 0.7, and the arm sits 5 m to the side and 2 m
            // below the ground point.
            float scale = Mathf.Clamp(attacker.bestFitRadius * 0.35f, 0.5f, 1.4f);
            Vector3 arm = under + side.normalized * (3f + attacker.bestFitRadius)
                + Vector3.down * 2f;
            if (HashiramaAssets.armEffect)
            {
                EffectManager.SpawnEffect(HashiramaAssets.armEffect,
                    new EffectData { origin = origin, start = arm, genericFloat = strikeTime, scale = scale },
                    true);
            }
            if (HashiramaAssets.dust)
            {
                EffectManager.SpawnEffect(HashiramaAssets.dust,
                    new EffectData { origin = arm + Vector3.up * 2f, scale = 2f }, true);
            }
            KizunaGifts.Give(hashirama, ally, 2f);
            Later.Do(strikeTime, () =>
            {
                // If the attacker died during the delay, or Hashirama's body is gone, nothing is
                // blasted.
                if (!hashirama || !KizunaKit.Alive(attacker))
                {
                    return;
                }
                // The radius grows with the attacker's size: bestFitRadius 2 gives 4 + 1 = 5 m.
                // The force pushes downward.
                BlastAttack.Result result = KizunaKit.Blast(hashirama, attacker.corePosition, radius + attacker.bestFitRadius * 0.5f,
                    coefficient, Vector3.down * 1200f, DamageType.Generic, 1f, 0f);
                if (result.hitPoints != null)
                {
                    foreach (BlastAttack.HitPoint hit in result.hitPoints)
                    {
                        CharacterBody body = hit.hurtBox && hit.hurtBox.healthComponent ? hit.hurtBox.healthComponent.body : null;
                        // Only bodies still alive after the blast are bound.
                        if (body && body.healthComponent.alive)
                        {
                            body.AddTimedBuff(RoR2Content.Buffs.Entangle, body.isBoss ? 0.75f : bind);
                        }
                    }
                }
                if (HashiramaAssets.leafBurst)
                {
                    EffectManager.SpawnEffect(HashiramaAssets.leafBurst,
                        new EffectData { origin = attacker.corePosition, scale = 2.5f }, true);
                }
            });
            Log.Info("[HashiramaGift] a wooden arm on " + attacker.name + " for " + ally.name);
        }
    }
}

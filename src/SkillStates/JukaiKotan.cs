/*
 * A channelled skill state that slows the caster and, on the server, grants timed armor for
 * forestCastTime. Once forestBurstShare of that time has passed, a single burst fires: the server
 * heals allies in the area and spends Savia, and the authority schedules damage and tree effects.
 * The Savia count read on entry widens the area and raises the damage. Damage and trees are
 * delayed in proportion to their distance, so they sweep outward from the caster.
 */
using EntityStates;
using HashiramaMod.Survivors.Hashirama.Components;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    public class JukaiKotan : BaseSkillState
    {
        float duration;
        bool burst;
        int savia;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = HashiramaStaticValues.forestCastTime;
            // Read before Spend runs at the burst, so the Savia spent by this cast still scales
            // its size and damage.
            savia = Savia.Count(characterBody);
            PlayCrossfade("FullBody, Override", "ForestSeal", "Roll.playbackRate", duration * HashiramaStaticValues.forestBurstShare, 0.05f);
            Util.PlaySound(HashiramaSounds.seal, gameObject);
            HashiramaMod.Modules.StormVoice.Say(gameObject, HashiramaVoiceLines.Forest, 1f, true);
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.SmallArmorBoost, duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Movement input is scaled each tick, leaving 20% of normal steering while
            // channelling.
            if (isAuthority && characterMotor) characterMotor.moveDirection *= 0.2f;
            if (!burst && fixedAge >= duration * HashiramaStaticValues.forestBurstShare)
            {
                burst = true;
                PlayCrossfade("FullBody, Override", "ForestHold", 0.1f);
                Util.PlaySound(HashiramaSounds.forest, gameObject);
                if (NetworkServer.active)
                {
                    HealAllies();
                    Savia.Spend(characterBody);
                }
                if (isAuthority) Burst();
            }
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Length grows with each Savia and is capped at forestMaxRadius. For example, a base of 20
        /// with 2 per Savia and 3 Savia gives 26, unless the cap is lower.
        /// </summary>
        float Radius() { return Mathf.Min(HashiramaStaticValues.forestMaxRadius, HashiramaStaticValues.forestRadius + (HashiramaStaticValues.forestRadiusPerSavia * savia)); }

        Vector3 Forward()
        {
            Vector3 aim = GetAimRay().direction;
            aim.y = 0f;
            return aim.sqrMagnitude > 0.0001f ? aim.normalized : transform.forward;
        }

        // The mouth around you counts, any way you stand.
        bool Inside(Vector3 point, Vector3 forward, float length)
        {
            // Only horizontal distance counts. Anything within 5 units is always inside; beyond
            // that, a point must be within length and within 42° of forward, which makes an 84°
            // wedge.
            Vector3 there = point - characterBody.footPosition;
            there.y = 0f;
            if (there.magnitude <= 5f) return true;
            return there.magnitude <= length && Vector3.Angle(there, forward) <= 42f;
        }

        void Burst()
        {
            Targets.GroundUnder(characterBody.footPosition, HashiramaStaticValues.forestGroundSearch, out Vector3 ground);
            Vector3 forward = Forward();
            Vector3 side = Vector3.Cross(Vector3.up, forward);
            float length = Radius();
            // Each Savia adds forestDamagePerSavia to the multiplier. For example, at 0.1 per
            // Savia, 3 Savia gives 1.3× the base.
            float damage = HashiramaStaticValues.forestDamage * (1f + (HashiramaStaticValues.forestDamagePerSavia * savia)) * damageStat;
            bool crit = RollCrit();
            CharacterBody self = characterBody;
            ShakeEmitter.CreateSimpleShakeEmitter(ground + (forward * length * 0.5f), new Wave { amplitude = 2.5f, frequency = 16f, cycleOffset = 0f }, 0.8f, length * 2f, true);
            // Strikes sweep forward, nearer enemies first.
            foreach (HurtBox box in Targets.Near(GetTeam(), ground, length + 2f))
            {
                CharacterBody enemy = box.healthComponent.body;
                // The search and the cone both get 2 extra units, so targets at the edge of the
                // visible forest are still struck.
                if (!enemy || !Inside(enemy.footPosition, forward, length + 2f)) continue;
                Vector3 away = enemy.footPosition - ground;
                away.y = 0f;
                // The delay is the target's distance as a fraction of length, clamped to 1, times
                // forestWaveTime. A target at half the length is hit at half the wave time.
                Later.Do(Mathf.Clamp01(away.magnitude / length) * HashiramaStaticValues.forestWaveTime, () =>
                {
                    // The target may die or vanish during the delay, so liveness is checked again
                    // before the blast.
                    if (!self || !enemy || !enemy.healthComponent || !enemy.healthComponent.alive) return;
                    Targets.Blast(self, enemy.corePosition, 0.8f, damage, crit, Vector3.up * 2400f, DamageSource.Special, HashiramaDamage.forest);
                });
            }
            GameObject body = gameObject;
            NetworkIdentity identity = GetComponent<NetworkIdentity>();
            // The caster's network id goes to each tree effect as genericUInt; it is 0 when there
            // is no NetworkIdentity.
            uint forestOwner = identity ? identity.netId.Value : 0u;
            int placed = 0;
            // When the radius grows past its base, the row gap and tree spacing widen in the same
            // ratio, so the tree count grows slowly. Placement is also capped at 56 trees.
            float spacingScale = Mathf.Max(1f, length / HashiramaStaticValues.forestRadius);
            float rowStep = HashiramaStaticValues.forestRows * spacingScale;
            int line = 0;
            for (float distance = 4f; distance <= length + 0.1f && placed < 56; distance += rowStep)
            {
                // Half-width of the row at this distance, from the cone's half angle.
                float reach = Mathf.Tan(Mathf.Deg2Rad * HashiramaStaticValues.forestHalfAngle) * distance;
                // Count of trees across the row. For example, reach 3 with spacing 2 gives
                // round(3) + 1 = 4.
                int count = Mathf.Max(1, Mathf.RoundToInt((reach * 2f) / (HashiramaStaticValues.forestSpacing * spacingScale)) + 1);
                float delay = distance / Mathf.Max(1f, length) * HashiramaStaticValues.forestWaveTime;
                for (int i = 0; i < count && placed < 56; i++)
                {
                    // Trees are spread evenly from -reach to +reach; a single tree sits on the
                    // centre line.
                    float sideOffset = count == 1 ? 0f : -reach + (i * ((reach * 2f) / (count - 1)));
                    // Not a straight line either: the rows wander along the road.
                    float along = distance + (Mathf.Sin((distance * 3.1f) + (i * 1.7f)) * 1.2f);
                    Vector3 point = Targets.Ground(ground + (forward * along) + (side * sideOffset) + (Vector3.up * 10f), 22f);
                    // Each tree faces forward and leans outward in proportion to how far off the
                    // centre line it stands.
                    Vector3 way = ((forward * 2f) + (side * Mathf.Sign(sideOffset) * Mathf.Abs(sideOffset) / Mathf.Max(1f, reach))).normalized;
                    float size = 0.40f + (distance * 0.025f) + (Mathf.Abs(Mathf.Sin(distance + (i * 2.3f))) * 0.25f);
                    // Big trees and spikes alternate in a checkerboard across rows.
                    bool big = (i + line) % 2 == 0;
                    // In the near centre lane, odd rows are skipped entirely, before placed is
                    // counted, and even rows get small spikes at 45% size.
                    if (distance < HashiramaStaticValues.forestClearing && Mathf.Abs(sideOffset) < HashiramaStaticValues.forestLane)
                    {
                        if (line % 2 == 1) continue;
                        big = false;
                        size *= 0.45f;
                    }
                    GameObject effect = big ? HashiramaAssets.bigTreeEffect : HashiramaAssets.spikesEffect;
                    placed++;
                    Later.Do(delay, () =>
                    {
                        // Spikes are drawn 1.4× larger than their computed size; the effect is
                        // skipped if the caster is gone when the delay ends.
                        if (body && effect) EffectManager.SpawnEffect(effect, new EffectData { origin = point, rotation = Util.QuaternionSafeLookRotation(way), scale = big ? size : size * 1.4f, genericFloat = HashiramaStaticValues.forestStand, genericUInt = forestOwner }, true);
                    });
                }
                line++;
            }
            if (HashiramaAssets.leafBurst) EffectManager.SpawnEffect(HashiramaAssets.leafBurst, new EffectData { origin = ground + (forward * 3f) + (Vector3.up * 1f), scale = 3f }, true);
        }

        void HealAllies()
        {
            Vector3 forward = Forward();
            float length = Radius();
            foreach (TeamComponent member in TeamComponent.GetTeamMembers(GetTeam()))
            {
                CharacterBody body = member ? member.body : null;
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                if (body == characterBody || !Inside(body.footPosition, forward, length)) continue;
                // The caster is excluded above. Every other living teammate inside the area heals
                // forestAllyHeal of their full health.
                body.healthComponent.Heal(body.healthComponent.fullHealth * HashiramaStaticValues.forestAllyHeal, default, true);
                if (HashiramaAssets.healEffect) EffectManager.SpawnEffect(HashiramaAssets.healEffect, new EffectData { origin = body.corePosition, rootObject = body.gameObject }, true);
            }
        }

        public override void OnExit()
        {
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.25f);
            base.OnExit();
        }

        /// <summary>
        /// Before the burst, nothing below Death priority can interrupt the cast; after it, a
        /// Skill-priority action can.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() { return burst ? InterruptPriority.Skill : InterruptPriority.Death; }
    }
}

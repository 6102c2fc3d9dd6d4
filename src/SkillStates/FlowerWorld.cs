/*
 * Skill state that, after a cast delay, grows trees and flowers around an aimed ground point and
 * damages the area for several seconds. FixedUpdate slows the caster and at flowerCastTime runs
 * Bloom once on the authority, then returns to the main state 0.35 s later. Bloom picks the center
 * and spawns the effects on short Later.Do delays. It also schedules one upward forest blast and
 * then repeated stunning pollen blasts, and every delayed action is skipped if the caster is gone.
 */
using EntityStates;
using HashiramaMod.Forms;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.Components;
using RoR2;
using UnityEngine;
using static HashiramaMod.Survivors.Hashirama.Components.Targets;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    public class FlowerWorld : BaseSkillState, IFormState
    {
        private float duration;
        private bool cast;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = HashiramaStaticValues.flowerCastTime;
            PlayCrossfade("FullBody, Override", "ArmsCall", "Roll.playbackRate", duration / 0.53333336f, 0.05f);
            StartAimMode(duration + 1f);
            StormVoice.Say(gameObject, HashiramaVoiceLines.Arms, 1f, true);
            Util.PlaySound(HashiramaSounds.sage, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterBody) characterBody.SetAimTimer(0.5f);
            // Movement input is cut to 30% on every step of the cast.
            if (isAuthority && characterMotor) characterMotor.moveDirection *= 0.3f;
            // cast makes the bloom fire only once.
            if (!cast && fixedAge >= duration)
            {
                cast = true;
                Util.PlaySound(HashiramaSounds.forest, gameObject);
                if (isAuthority) Bloom();
            }
            if (isAuthority && fixedAge >= duration + 0.35f) outer.SetNextStateToMain();
        }

        private void Bloom()
        {
            Vector3 center = AimedGround(characterBody, GetAimRay(), HashiramaStaticValues.flowerRange);
            // awayFrom is the flat direction from the center back toward the caster; it falls back
            // to behind him when he stands on the center.
            Vector3 awayFrom = characterBody.footPosition - center;
            awayFrom.y = 0f;
            awayFrom = awayFrom.sqrMagnitude > 0.0001f ? awayFrom.normalized : -transform.forward;
            Vector3 offHim = center - characterBody.footPosition;
            offHim.y = 0f;
            // An aim too close to him is moved out to flowerMinDistance along the flat aim
            // direction, and awayFrom then points back at him.
            if (offHim.magnitude < HashiramaStaticValues.flowerMinDistance)
            {
                Vector3 aimed = GetAimRay().direction;
                aimed = new Vector3(aimed.x, 0f, aimed.z);
                aimed = aimed.sqrMagnitude > 0.0001f ? aimed.normalized : transform.forward;
                center = Ground(characterBody.footPosition + aimed * HashiramaStaticValues.flowerMinDistance, 20f);
                awayFrom = -aimed;
            }
            Vector3 myPoint = characterBody.footPosition;
            bool crit = RollCrit();
            CharacterBody self = characterBody;
            float burst = HashiramaStaticValues.flowerBurstDamage * damageStat, tick = HashiramaStaticValues.flowerTickDamage * damageStat;
            float radius = HashiramaStaticValues.flowerRadius;

            // Six trees around the center, skipping any that would rise right under the caster.
            for (int i = 0; i < HashiramaStaticValues.flowerTrees; i++)
            {
                // Trees are evenly spaced, starting 30° off the line pointing away from him. Trees
                // on his side (dot above 0.3) stand at 0.85 radius at size 0.65; the rest stand at
                // 0.7 radius at size 1.05 or 1.25 by parity.
                float angle = i * 360f / HashiramaStaticValues.flowerTrees + 30;
                Vector3 way = Quaternion.AngleAxis(angle, Vector3.up) * -awayFrom;
                bool facesHim = Vector3.Dot(way, awayFrom) > 0.3f;
                Vector3 point = Ground(center + way * radius * (facesHim ? 0.85f : 0.7f), 20f);
                Vector3 fromHim = point - myPoint;
                fromHim.y = 0f;
                // A tree within 7 of him is skipped.
                if (fromHim.magnitude < 7f) continue;
                float size = facesHim ? 0.65f : 1.05f + (i % 2) * 0.2f;
                // Trees rise one after another, 0.05 s apart.
                Later.Do(0.05f * i, () =>
                {
                    if (!self) return;
                    if (HashiramaAssets.bigTreeEffect)
                        EffectManager.SpawnEffect(HashiramaAssets.bigTreeEffect, new EffectData
                        {
                            origin = point, rotation = Util.QuaternionSafeLookRotation(-way), scale = size,
                            genericFloat = HashiramaStaticValues.flowerStand
                        }, true);
                    if (HashiramaAssets.branchEffect)
                    {
                        // Each tree's branch effect sits at 0.45 radius, 30° around from its tree.
                        Vector3 roots = Ground(center + Quaternion.AngleAxis(30, Vector3.up) * way * radius * 0.45f, 20f);
                        EffectManager.SpawnEffect(HashiramaAssets.branchEffect, new EffectData
                        {
                            origin = roots, rotation = Util.QuaternionSafeLookRotation(way), scale = 1.4f
                        }, true);
                    }
                });
            }
            // Flowers: one at the center, the rest between the trees.
            for (int i = 0; i < HashiramaStaticValues.flowerCount; i++)
            {
                Vector3 spot = center;
                float bloom = 3.6f;
                if (i > 0)
                {
                    // The other flowers sit 15° past each 60° step at 0.42 or 0.54 of the radius,
                    // with sizes cycling 2.4, 2.9 and 3.4.
                    Vector3 way = Quaternion.AngleAxis(i * 360f / 6 + 15, Vector3.up) * -awayFrom;
                    spot = Ground(center + way * radius * (0.42f + 0.12f * (i % 2)), 20f);
                    bloom = 2.4f + 0.5f * (i % 3);
                }
                Vector3 off = spot - myPoint;
                off.y = 0f;
                // A flower within 6 of him is skipped.
                if (off.magnitude < 6f) continue;
                float delay = 0.25f + 0.06f * i;
                Later.Do(delay, () =>
                {
                    if (!self || !HashiramaAssets.flowerEffect) return;
                    // The yaw comes from the spot's coordinates, so flowers are turned differently
                    // without using randomness.
                    EffectManager.SpawnEffect(HashiramaAssets.flowerEffect, new EffectData
                    {
                        origin = spot, rotation = Quaternion.AngleAxis(spot.x * 37 + spot.z * 11, Vector3.up), scale = bloom
                    }, true);
                });
            }
            if (HashiramaAssets.forestRing)
                EffectManager.SpawnEffect(HashiramaAssets.forestRing, new EffectData
                {
                    origin = center, scale = radius
                }, true);
            ShakeEmitter.CreateSimpleShakeEmitter(center, new Wave { amplitude = 2f, frequency = 15f }, 0.5f, radius * 4, true);

            Later.Do(0.1f, () =>
            {
                // The forest tag makes Binding entangle bodies hit by this blast, for forestBind
                // seconds or 1.5 s on bosses.
                if (self) Blast(self, center + Vector3.up * 2f, radius, burst, crit, Vector3.up * 900f, DamageSource.Special, HashiramaDamage.forest, DamageType.Generic);
            });
            // 26 / 2.7 is about 9.63, which rounds to 10 pollen ticks.
            int ticks = Mathf.RoundToInt(26f / 2.7f);
            for (int i = 1; i <= ticks; i++)
                Later.Do(0.4f + i * HashiramaStaticValues.flowerTick, () =>
                {
                    // Pollen is not one of Binding's types, so ticks stun for 1 s but do not
                    // entangle. All ticks reuse the crit rolled once for the bloom.
                    if (self) Blast(self, center + Vector3.up * 2f, radius, tick, crit, Vector3.zero, DamageSource.Special, HashiramaDamage.pollen, DamageType.Stun1s);
                });
        }

        public override void OnExit()
        {
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.25f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the bloom fires, only interrupts of PrioritySkill or higher can cut the cast.
            return cast ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }
    }
}

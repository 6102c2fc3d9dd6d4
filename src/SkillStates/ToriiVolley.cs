/*
 * ToriiVolley plays a cast whose length shrinks with attack speed, holding the aim and slowing any
 * fall. When the cast ends, the authority throws once. Throw asks Pick for targets, and Later.Do
 * then schedules one torii per interval. Each torii rises under its target or at a spiral point
 * around the aimed ground, then blasts after toriiFallTime. Damage and crit are fixed at throw
 * time, while positions are looked up again when each torii rises and strikes.
 */
using EntityStates;
using HashiramaMod.Forms;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.Components;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    /// <summary>
    /// Throws the seal: eight toriis rise one after another under foes near the aim point,
    /// or around it when there are none, and each strikes a moment after it rises.
    /// </summary>
    public class ToriiVolley : BaseSkillState, IFormState
    {
        float duration;
        bool cast;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed 1 leaves the cast time unchanged and 3 halves it; speeds below 1 never
            // lengthen it.
            duration = HashiramaStaticValues.toriiCastTime / Mathf.Max(1f, attackSpeedStat * 0.5f + 0.5f);

            bool grounded = !characterMotor || characterMotor.isGrounded;
            // The clips' own lengths; duration is how long the throw holds the state for.
            PlayCrossfade("FullBody, Override", grounded ? "SageThrow" : "SageThrowAir", "Roll.playbackRate", duration / (grounded ? 0.3181818f : 0.25f), 0.05f);
            // Holds aim mode one second past the cast.
            StartAimMode(duration + 1f, false);
            Util.PlaySound(HashiramaSounds.seal, gameObject);
            StormVoice.SayInTurn(gameObject, HashiramaVoiceLines.Torii, "torii", true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Refreshed every tick so the body keeps facing the aim during the cast.
            if (characterBody) characterBody.SetAimTimer(0.5f);

            // While airborne, the authority caps falling speed at 4 m/s.
            if (isAuthority && characterMotor && !characterMotor.isGrounded)
            {
                Vector3 v = characterMotor.velocity;
                characterMotor.velocity = new Vector3(v.x, Mathf.Max(v.y, -4f), v.z);
            }

            // The cast flag flips on every peer, but only the authority throws; the state ends 0.3
            // s later.
            if (!cast && fixedAge >= duration)
            {
                cast = true;
                if (isAuthority) Throw();
            }

            if (isAuthority && fixedAge >= duration + 0.3f)
                outer.SetNextStateToMain();
        }

        /// <summary>The foe under the crosshair first, then up to eight living foes in a cone along the aim, closest in angle first.</summary>
        public static List<CharacterBody> Pick(GameObject self, TeamIndex team, Ray aim)
        {
            // The crosshair foe counts toward this cap. The list is empty when no foe is found.
            const int count = HashiramaStaticValues.toriiTargets;
            List<CharacterBody> picked = new List<CharacterBody>();
            // Stops the crosshair foe, or a body with several hurt boxes, from being listed twice.
            HashSet<HealthComponent> taken = new HashSet<HealthComponent>();

            HurtBox aimed = Targets.UnderCrosshair(self, team, aim, HashiramaStaticValues.toriiRange, 12f, true);
            if (aimed && aimed.healthComponent && aimed.healthComponent.body && taken.Add(aimed.healthComponent))
                picked.Add(aimed.healthComponent.body);

            BullseyeSearch search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                maxDistanceFilter = HashiramaStaticValues.toriiRange,
                maxAngleFilter = HashiramaStaticValues.toriiAngle,
                sortMode = BullseyeSearch.SortMode.Angle
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(self);
            foreach (HurtBox box in search.GetResults())
            {
                if (picked.Count >= count) break;
                // Skips dead foes and hurt boxes without a body.
                if (!box || !box.healthComponent || !box.healthComponent.alive || !box.healthComponent.body) continue;
                if (taken.Add(box.healthComponent)) picked.Add(box.healthComponent.body);
            }
            return picked;
        }

        void Throw()
        {
            List<CharacterBody> targets = Pick(gameObject, GetTeam(), GetAimRay());
            Vector3 point = Targets.AimedGround(characterBody, GetAimRay(), HashiramaStaticValues.toriiRange);
            Vector3 forward = point - characterBody.footPosition;
            forward.y = 0f;
            // Falls back to the body's facing when the aimed point is right at the feet.
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : transform.forward;

            // One roll for the whole volley.
            bool crit = RollCrit();
            // Fixed now, so later strikes keep this damage even if the caster's stats change.
            float damage = HashiramaStaticValues.toriiDamage * damageStat;
            CharacterBody self = characterBody;
            const int count = HashiramaStaticValues.toriiCount;
            const float delay = HashiramaStaticValues.toriiInterval;
            const float flight = HashiramaStaticValues.toriiFallTime;
            for (int i = 0; i < count; i++)
            {
                // Targets are reused in turn: with 3 targets the toriis go to 0, 1, 2, 0, 1, 2 and
                // so on.
                CharacterBody target = targets.Count > 0 ? targets[i % targets.Count] : null;
                // Spiral fallback: each torii turns 137.5° from the last and sits 0.6 m farther
                // out, starting 2 m ahead.
                Vector3 offset = Quaternion.AngleAxis(i * 137.5f, Vector3.up) * Vector3.forward * (2f + i * 0.6f);
                Vector3 fallback = Targets.Ground(point + offset, 20f);
                // Torii i rises i intervals after the throw; each callback first checks that the
                // caster still exists.
                Later.Do(i * delay, () =>
                {
                    if (!self) return;
                    // The target is checked again as the torii rises; if it died, the spiral point
                    // is used. Size is 1.6 times its radius, clamped to 1–3.2, so a 1 m radius
                    // gives 1.6.
                    bool tracked = target && target.healthComponent && target.healthComponent.alive;
                    Vector3 ground = tracked ? Targets.Ground(target.footPosition, 300f) : fallback;
                    float size = tracked ? Mathf.Clamp(target.radius * 1.6f, 1f, 3.2f) : 1.2f;

                    // The torii faces the caster, or faces back along the throw when the caster
                    // stands on the spot.
                    Vector3 toUs = self.footPosition - ground;
                    toUs.y = 0f;
                    if (HashiramaAssets.toriiEffect)
                        EffectManager.SpawnEffect(HashiramaAssets.toriiEffect,
                            new EffectData
                            {
                                origin = ground,
                                rotation = Util.QuaternionSafeLookRotation(toUs.sqrMagnitude > 0.01f ? toUs : -forward),
                                scale = size * 0.54f
                            }, true);

                    Later.Do(flight, () =>
                    {
                        if (!self) return;
                        // A living target is struck at its current core, so the blast follows it;
                        // otherwise the strike lands 1 m above the ground point.
                        Vector3 strikePoint = target && target.healthComponent && target.healthComponent.alive
                            ? target.corePosition
                            : ground + Vector3.up;
                        Targets.Blast(self, strikePoint, HashiramaStaticValues.toriiRadius, damage, crit,
                            Vector3.down * 1200f,
                            DamageSource.Secondary, HashiramaDamage.torii, DamageType.Stun1s);
                        ShakeEmitter.CreateSimpleShakeEmitter(ground, new Wave { amplitude = 1.2f, frequency = 18f, cycleOffset = 0f }, 0.2f, 30f, true);
                    });
                });
            }
        }

        public override void OnExit()
        {
            // Clears the cast animation however the state ends.
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only Skill priority may interrupt before the throw.
            return cast ? InterruptPriority.Any : InterruptPriority.Skill;
        }
    }
}

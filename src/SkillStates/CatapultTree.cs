/*
 * A dash skill state that holds the character briefly, then launches it along its aim with at
 * least a set climb, while a delayed eruption strikes the takeoff spot. OnEnter picks the flight
 * direction. FixedUpdate runs only on the authority: it holds the character through
 * launchCastTime, calls Launch once, drives velocity for launchTime, then keeps part of the speed
 * and returns to the main state. Launch captures the body, the crit roll and the damage values
 * into callbacks scheduled with Later.Do, so the burst and stakes can land after this state has
 * ended.
 */
using EntityStates;
using HashiramaMod.Survivors.Hashirama.Components;
using R2API;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    public class CatapultTree : BaseSkillState
    {
        // Slam, launch, then a bigger eruption comes after the flight.
        Vector3 direction;
        bool launched;
        float launchedAt;
        /// <summary>
        /// Horizontal velocity sampled on every cast tick; the last sample before Launch feeds the
        /// speed bonus during flight.
        /// </summary>
        Vector3 carried;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "TrunkSlam", "Roll.playbackRate", 0.66f * 0.6f, 0.05f);
            Util.PlaySound(HashiramaSounds.seal, gameObject);
            HashiramaMod.Modules.StormVoice.Say(gameObject, HashiramaVoiceLines.Trunk, 0.6f, false);
            Vector3 aim = inputBank ? inputBank.aimDirection : transform.forward;
            Vector3 flatAim = new Vector3(aim.x, 0f, aim.z);
            // Aiming straight up or down leaves no horizontal part, so the body's forward is used
            // instead.
            flatAim = flatAim.sqrMagnitude > 0.0001f ? flatAim.normalized : transform.forward;
            direction = aim.sqrMagnitude > 0.0001f ? aim.normalized : flatAim;
            // Rebuilds the aim with exactly launchLift of climb: the horizontal part is scaled by
            // sqrt(1 - L²) so the sum stays unit length. With L = 0.6, that is 0.8 flat plus 0.6
            // up.
            if (direction.y < HashiramaStaticValues.launchLift) direction = (flatAim * Mathf.Sqrt(1f - HashiramaStaticValues.launchLift * HashiramaStaticValues.launchLift) + (Vector3.up * HashiramaStaticValues.launchLift)).normalized;
            if (isAuthority && characterDirection) characterDirection.forward = flatAim;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority) return;
            if (!launched)
            {
                if (characterMotor)
                {
                    Vector3 v = characterMotor.velocity;
                    carried = new Vector3(v.x, 0f, v.z);
                    // During the cast, falling speed is cut to zero so the character hangs in
                    // place, while rising and horizontal motion are left unchanged.
                    v.y = Mathf.Max(v.y, 0f);
                    characterMotor.velocity = v;
                }
                // Launch sets launched, so this branch calls it only once.
                if (fixedAge >= HashiramaStaticValues.launchCastTime) Launch();
                return;
            }
            if (fixedAge - launchedAt < HashiramaStaticValues.launchTime)
            {
                if (characterMotor)
                {
                    Vector3 flat = new Vector3(direction.x, 0f, direction.z).normalized;
                    // Only momentum along the flight heading counts; moving backwards or sideways
                    // adds nothing, because negative dot products are clamped to zero.
                    float keep = Mathf.Max(0f, Vector3.Dot(carried, flat));
                    // Velocity is reassigned every tick, so gravity and steering can't bend the
                    // path. The base speed is launchDistance / launchTime; for example, 30 over
                    // 0.5 s gives 60 units/s, plus the carried bonus.
                    characterMotor.velocity = direction * (HashiramaStaticValues.launchDistance / HashiramaStaticValues.launchTime + (keep * HashiramaStaticValues.launchCarried));
                    characterMotor.moveDirection = Vector3.zero;
                }
                return;
            }
            // When the flight ends, only launchKept of the base speed remains, and the carried
            // bonus is dropped.
            if (characterMotor) characterMotor.velocity = direction * (HashiramaStaticValues.launchDistance / HashiramaStaticValues.launchTime) * HashiramaStaticValues.launchKept;
            outer.SetNextStateToMain();
        }

        void Launch()
        {
            launched = true;
            launchedAt = fixedAge;
            // The eruption point is fixed at takeoff, so the blasts hit where the character left,
            // not where it lands.
            Vector3 foot = Targets.Ground(characterBody.footPosition, 4f);
            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : transform.forward;
            Util.PlaySound(HashiramaSounds.launch, gameObject);
            if (HashiramaAssets.bigTreeEffect) EffectManager.SpawnEffect(HashiramaAssets.bigTreeEffect, new EffectData
            {
                origin = foot,
                rotation = Util.QuaternionSafeLookRotation(flat),
                scale = 0.55f,
                genericFloat = 0.45f
            }, true);
            LaunchFlight.Begin(characterBody, true);
            // Unground the motor so it can't snap back to the floor on the first flight tick.
            if (characterMotor) characterMotor.Motor.ForceUnground(0.1f);
            // The eruption: a burst, then a ring of stakes.
            CharacterBody self = characterBody;
            // One crit roll is shared by the burst and every stake.
            bool crit = RollCrit();
            float burst = HashiramaStaticValues.launchBurstDamage * damageStat;
            float stake = HashiramaStaticValues.launchStakeDamage * damageStat;
            // Everything below runs after launchBurstDelay, possibly after this state has exited,
            // so it uses only the captured locals and checks that self still exists.
            Later.Do(HashiramaStaticValues.launchBurstDelay, () =>
            {
                if (!self) return;
                Vector3 top = foot + (Vector3.up * 3.5f);
                Targets.Blast(self, foot + (Vector3.up * 1.5f), HashiramaStaticValues.launchBurstRadius, burst, crit, Vector3.up * 1500f, DamageSource.Utility, HashiramaDamage.trunk);
                Util.PlaySound(HashiramaSounds.woodBurst, self.gameObject);
                if (HashiramaAssets.leafBurst) EffectManager.SpawnEffect(HashiramaAssets.leafBurst, new EffectData { origin = top, scale = 3f }, true);
                if (HashiramaAssets.dust) EffectManager.SpawnEffect(HashiramaAssets.dust, new EffectData { origin = foot, scale = 2.6f }, true);
                for (int i = 0; i < 6; i++)
                {
                    // Six spike visuals ring the foot, 60° apart and turned 10° from the heading.
                    // They are effects only and deal no damage.
                    Vector3 dir = Quaternion.AngleAxis((i * 60f) + 10f, Vector3.up) * flat;
                    Vector3 spot = Targets.Ground(foot + (dir * 2.5f), 6f);
                    if (HashiramaAssets.spikeEffect) EffectManager.SpawnEffect(HashiramaAssets.spikeEffect, new EffectData { origin = spot, rotation = Quaternion.FromToRotation(Vector3.up, (Vector3.up * 1.5f + dir).normalized) * Util.QuaternionSafeLookRotation(dir), scale = 1f }, true);
                }
                // The crown falls back as stakes: short arcs, not one long beam.
                for (int i = 0; i < HashiramaStaticValues.launchStakes; i++)
                {
                    // The stakes are spaced evenly around the circle, and each is nudged by 0°,
                    // 17° or 34° depending on i % 3, so the ring is not regular.
                    Vector3 dir = Quaternion.AngleAxis((i * 360f / HashiramaStaticValues.launchStakes) + (17f * (i % 3)), Vector3.up) * flat;
                    // (i*7)%5 cycles 0, 2, 4, 1, 3, so the landing distance cycles through 55%,
                    // 77.5%, 100%, 66.25% and 88.75% of burstReach.
                    float dist = HashiramaStaticValues.burstReach * (0.55f + (0.45f * (((i * 7) % 5) / 4f)));
                    Vector3 to = Targets.Ground(foot + (dir * dist), 12f);
                    Vector3 from = top + (dir * 0.8f);
                    // Flight time is distance / 38, at least 0.15 s. The damage below waits the
                    // same time, so it lands together with the spear effect.
                    float flight = Mathf.Max(0.15f, Vector3.Distance(from, to) / 38f);
                    if (HashiramaAssets.spearFlight) EffectManager.SpawnEffect(HashiramaAssets.spearFlight, new EffectData { origin = to, start = from, genericFloat = flight, scale = 0.75f }, true);
                    Later.Do(flight, () =>
                    {
                        if (self) Targets.Blast(self, to + Vector3.up, HashiramaStaticValues.launchStakeRadius, stake, crit, Vector3.up * 600f, DamageSource.Utility, HashiramaDamage.wood);
                    });
                }
                ShakeEmitter.CreateSimpleShakeEmitter(foot, new Wave { amplitude = 1.6f, frequency = 18f, cycleOffset = 0f }, 0.3f, 30f, true);
            });
        }

        /// <summary>
        /// Only PrioritySkill can cut the state during the cast and the flight; after launchTime
        /// anything can interrupt it.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() { return !launched || fixedAge - launchedAt < HashiramaStaticValues.launchTime ? InterruptPriority.PrioritySkill : InterruptPriority.Any; }
    }
}

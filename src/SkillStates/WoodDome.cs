/*
 * WoodDome freezes the caster inside a dome under invincibility and the dome buff. On the
 * authority it moves to WoodDomeBurst once landed long enough, or when its time runs out.
 * WoodDomeBurst removes both buffs on the server, leaving a 0.1 s invincibility, and the authority
 * fires a blast with a ring of spike effects. The burst then returns to Main after 0.35 s.
 */
using EntityStates;
using HashiramaMod.Forms;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.Components;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    /// <summary>
    /// A short, invincible hold inside the wooden dome. Cast from the air it lasts longer and
    /// ends soon after touchdown; either way it ends in the burst.
    /// </summary>
    public class WoodDome : BaseSkillState, IFormState
    {
        float maxTime;
        /// <summary>
        /// Negative until the first grounded tick, which records fixedAge; a grounded cast records
        /// it on the first tick.
        /// </summary>
        float landedAt = -1f;

        public override void OnEnter()
        {
            base.OnEnter();
            bool airborne = characterMotor && !characterMotor.isGrounded;

            // Airborne casts get domeAirTime added on top of domeTime.
            maxTime = HashiramaStaticValues.domeTime + (airborne ? HashiramaStaticValues.domeAirTime : 0f);

            PlayCrossfade("FullBody, Override", "DomeHold", 0.1f);
            Util.PlaySound(HashiramaSounds.woodHeavy, gameObject);
            StormVoice.Say(gameObject, HashiramaVoiceLines.Dome, 0.8f);

            if (NetworkServer.active)
            {
                // Invincibility runs 0.1 s longer than the dome buff; the burst clears both either
                // way.
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, maxTime + 0.1f);
                characterBody.AddTimedBuff(HashiramaBuffs.domeBuff, maxTime);
            }

            // The effect is given maxTime and attached to the body.
            if (isAuthority && HashiramaAssets.domeEffect)
                EffectManager.SpawnEffect(HashiramaAssets.domeEffect,
                    new EffectData
                    {
                        origin = characterBody.footPosition,
                        rotation = Util.QuaternionSafeLookRotation(characterDirection ? characterDirection.forward : transform.forward),
                        scale = 4f,
                        genericFloat = maxTime,
                        rootObject = gameObject
                    }, true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // A body without a motor counts as grounded.
            bool isGrounded = !characterMotor || characterMotor.isGrounded;
            if (isGrounded && landedAt < 0f) landedAt = fixedAge;

            if (isAuthority)
            {
                // Frozen in place on the ground; gravity carries the aerial one down.
                if (characterMotor)
                {
                    characterMotor.moveDirection = Vector3.zero;
                    Vector3 v = characterMotor.velocity;
                    // Grounded, all horizontal speed is removed and upward speed is cut to zero;
                    // airborne, only the fall is kept.
                    characterMotor.velocity = isGrounded ? new Vector3(0f, Mathf.Min(0f, v.y), 0f)
                                                        : new Vector3(0f, v.y, 0f);
                }
            }

            if (!isAuthority) return;

            // A grounded cast ends at domeTime. An aerial one ends at the later of domeTime and
            // 0.15 s after landing, or at maxTime. With domeTime 0.5 s and domeAirTime 1 s,
            // landing at 0.9 s ends it at 1.05 s; never landing ends it at 1.5 s.
            if ((landedAt >= 0f && fixedAge >= Mathf.Max(HashiramaStaticValues.domeTime, landedAt + 0.15f)) || fixedAge >= maxTime)
                outer.SetNextState(new WoodDomeBurst());
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Ends itself by the clock; nothing interrupts it.
            return InterruptPriority.Death;
        }
    }

    /// <summary>
    /// The dome's end: the armour comes down and a ring of spikes bursts out around the caster.
    /// </summary>
    public class WoodDomeBurst : BaseSkillState, IFormState
    {
        const float duration = 0.35f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            Util.PlaySound(HashiramaSounds.woodBurst, gameObject);

            if (NetworkServer.active)
            {
                characterBody.ClearTimedBuffs(HashiramaBuffs.domeBuff);
                // The dome's invincibility is removed but a fresh 0.1 s is granted, so the caster
                // stays covered briefly as the burst goes off.
                characterBody.ClearTimedBuffs(RoR2Content.Buffs.HiddenInvincibility);
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 0.1f);
            }

            if (!isAuthority) return;

            Vector3 pos = characterBody.footPosition;

            // Fired by the authority 1 m above the feet, with full damage across the whole radius
            // and never hitting the caster.
            BlastAttack blast = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = pos + Vector3.up,
                radius = HashiramaStaticValues.domeBurstRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = HashiramaStaticValues.domeDamage * damageStat,
                baseForce = 2600f,
                bonusForce = Vector3.up * 900f,
                crit = RollCrit(),
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility),
                procCoefficient = 1f
            };
            DamageAPI.AddModdedDamageType(blast, HashiramaDamage.dome);
            blast.Fire();

            if (HashiramaAssets.spikeEffect)
            {
                // In the air the spikes rise where the caster is, fanning outward; on the
                // ground the ring stays where the dome stood.
                bool aerial = characterMotor && !characterMotor.isGrounded && pos.y - Targets.Ground(pos, 3f).y > 0.5f;
                // Ten spikes, 36° apart. In the air they start 3.2 m out and tilt outward; on the
                // ground they start 5.5 m out, snapped down within 6 m.
                for (int i = 0; i < 10; i++)
                {
                    Vector3 dir = Quaternion.AngleAxis(i * 36f, Vector3.up) * Vector3.forward;
                    Vector3 origin = aerial ? pos + dir * 3.2f : Targets.Ground(pos + dir * 5.5f, 6f);
                    Quaternion spin = aerial
                        ? Quaternion.FromToRotation(Vector3.up, dir) * Util.QuaternionSafeLookRotation(dir)
                        : Util.QuaternionSafeLookRotation(dir);
                    EffectManager.SpawnEffect(HashiramaAssets.spikeEffect,
                        new EffectData { origin = origin, rotation = spin, scale = 1.2f }, true);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The authority returns to Main after 0.35 s.
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until then, only Skill priority may interrupt.
            return InterruptPriority.Skill;
        }
    }
}

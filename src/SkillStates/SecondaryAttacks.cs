/*
 * GiantBlow is a base melee state whose single hit window, ground dust and optional wooden bust
 * prop are all placed by hitShare. SagePrimary receives the combo step from a SteppedSkillDef and,
 * on the authority, hands off to SageSwing on the ground or SageAirSwing in the air. The step is
 * serialized so other peers see the same value. Both sage swings fill in WoodBlow's fields before
 * its OnEnter and add the sage damage type to every overlap. SageSwing also drives a short
 * root-motion step toward a targeted foe before its first hit window.
 */
using EntityStates;
using HashiramaMod.Forms;
using HashiramaMod.Modules;
using HashiramaMod.Modules.BaseStates;
using HashiramaMod.Survivors.Hashirama.Components;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    /// <summary>
    /// Its fields are read in OnEnter, so a subclass must assign them before calling base.OnEnter.
    /// </summary>
    public abstract class GiantBlow : BaseMeleeAttack, IFormState
    {
        protected string state;
        /// <summary>
        /// Length of the bust take in frames at 30 fps, used to stretch the prop's animation over
        /// the attack's duration.
        /// </summary>
        protected int clipFrames = 30;
        protected float hitShare = 0.45f;
        protected float dustAhead = 6f;
        protected float dustSize = 2f;
        protected string bustTake;
        protected DamageAPI.ModdedDamageType type;

        bool dusted;

        public override void OnEnter()
        {
            // With the default hitShare the hit window spans 0.45 to 0.57 of the duration.
            attackStartPercentTime = hitShare;
            attackEndPercentTime = hitShare + 0.12f;
            damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
            hitSoundString = "";
            // Impact sound goes through the networked sound event; it is Invalid when no hit sound
            // asset loaded.
            impactSound = HashiramaAssets.hitSound != null ? HashiramaAssets.hitSound.index : NetworkSoundEventIndex.Invalid;
            hitEffectPrefab = HashiramaAssets.hitEffect;
            playbackRateParam = "Roll.playbackRate";

            base.OnEnter();

            if (bustTake != null)
            {
                // Stretches the prop's clip to the attack. With 30 frames and a 0.5 s duration the
                // speed is 2, and duration times speed gives back the clip's 1 s length. The 0.05
                // floor keeps a tiny duration from dividing by zero.
                float animatorSpeed = clipFrames / 30f / Mathf.Max(0.05f, duration);
                WoodProp.Play(HashiramaAssets.bustPrefab, characterBody, bustTake, animatorSpeed, duration * animatorSpeed);
            }
        }

        protected override void ModifyOverlapAttack(OverlapAttack overlap)
        {
            base.ModifyOverlapAttack(overlap);
            // Every target this overlap hits also gets the subclass's modded damage type.
            DamageAPI.AddModdedDamageType(overlap, type);
        }

        protected override void PlayAttackAnimation()
        {
            PlayCrossfade("FullBody, Override", state, playbackRateParam, duration, 0.05f);
        }

        /// <summary>
        /// Left empty so no swing effect plays.
        /// </summary>
        protected override void PlaySwingEffect()
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Dust is spawned once, at the moment the hit window opens, by the authority only; it
            // is sent to the other peers.
            if (!dusted && stopwatch >= duration * hitShare)
            {
                dusted = true;
                if (isAuthority && HashiramaAssets.dust)
                {
                    // Forward is flattened so the dust lands dustAhead metres in front on level
                    // ground. Targets.Ground then snaps it down with a 12 m reach.
                    Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
                    forward.y = 0f;
                    Vector3 foot = Targets.Ground(characterBody.footPosition + forward.normalized * dustAhead, 12f);
                    EffectManager.SpawnEffect(HashiramaAssets.dust,
                        new EffectData { origin = foot, scale = dustSize }, true);
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only Skill priority may interrupt before min(0.9, hitShare + 0.2) of the duration;
            // with the default hitShare that is 0.65.
            return stopwatch < duration * Mathf.Min(0.9f, hitShare + 0.2f) ? InterruptPriority.Skill : InterruptPriority.Any;
        }
    }

    /// <summary>Picks the grounded or the aerial swing for the current step of the combo.</summary>
    public class SagePrimary : BaseSkillState, SteppedSkillDef.IStepSetter, IFormState
    {
        /// <summary>
        /// Set by the SteppedSkillDef through SetStep and carried over the network by OnSerialize
        /// and OnDeserialize.
        /// </summary>
        public int step;

        public void SetStep(int i)
        {
            step = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Only the authority chooses the follow-up state.
            if (!isAuthority) return;

            // Step 5, for example, gives ground swing 1 or air swing 2.
            if (isGrounded) outer.SetNextState(new SageSwing { swingIndex = step % 4 });
            else outer.SetNextState(new SageAirSwing { swingIndex = step % 3 });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }

    /// <summary>
    /// The grounded sage combo: four swings, the last one heavier. On the ground each swing
    /// steps the body toward a foe under the crosshair before its hit window opens.
    /// </summary>
    public class SageSwing : WoodBlow, IFormState
    {
        /// <summary>
        /// Keeps the index inside the four-entry per-swing arrays.
        /// </summary>
        int step => Mathf.Clamp(swingIndex, 0, 3);
        /// <summary>
        /// The full step vector, computed once on entry; zero means no step.
        /// </summary>
        Vector3 lunge;
        /// <summary>
        /// Fraction of the lunge applied so far, from 0 to 1.
        /// </summary>
        float lunged;

        public override void OnEnter()
        {
            hitboxGroupName = "WoodGroup";
            // Every per-swing value is read from the static arrays by step; swing 3 gets the heavy
            // sound, more push and a longer hit stop.
            state = HashiramaAnimator.SageStates[step];
            blowSound = step == 3 ? HashiramaSounds.swingHeavy : HashiramaSounds.swing;
            windowStarts = HashiramaStaticValues.sageStarts[step];
            windowEnds = HashiramaStaticValues.sageEnds[step];
            windowDamage = HashiramaStaticValues.sageDamage[step];
            source = DamageSource.Primary;
            procCoefficient = 1f;
            pushForce = step == 3 ? 900f : 250f;
            bonusForce = Vector3.zero;
            baseDuration = HashiramaStaticValues.sageDurations[step];
            earlyExitPercentTime = HashiramaStaticValues.sageEarlyExit[step];
            hitStopDuration = step == 3 ? 0.07f : 0.045f;
            attackRecoil = 0.5f;
            hitHopVelocity = 0f;

            base.OnEnter();
            // Assigned after base.OnEnter; slashHitEffect is used when present, otherwise
            // hitEffect.
            hitEffectPrefab = HashiramaAssets.slashHitEffect ? HashiramaAssets.slashHitEffect : HashiramaAssets.hitEffect;

            // The lunge is worked out only on the authority and only when the swing starts
            // grounded.
            if (isAuthority && isGrounded) lunge = Lunge();
            if (step == 3) StormVoice.Say(gameObject, HashiramaVoiceLines.Strike, 0.5f);
            else StormVoice.Say(gameObject, HashiramaVoiceLines.Attack, 0.2f);
        }

        protected override void ModifyOverlapAttack(OverlapAttack overlap)
        {
            base.ModifyOverlapAttack(overlap);
            overlap.hitEffectPrefab = HashiramaAssets.slashHitEffect ? HashiramaAssets.slashHitEffect : overlap.hitEffectPrefab;
            DamageAPI.AddModdedDamageType(overlap, HashiramaDamage.sage);
        }

        /// <summary>
        /// The step toward a foe under the crosshair, stopping short of body contact and at
        /// most three metres long. Nothing targeted, or already close enough, and there is no step.
        /// </summary>
        Vector3 Lunge()
        {
            HurtBox hurtBox = Targets.UnderCrosshair(gameObject, GetTeam(), GetAimRay(), 11f, 30f, true);
            CharacterBody target = hurtBox ? hurtBox.healthComponent.body : null;
            if (!target) return Vector3.zero;

            Vector3 toward = target.footPosition - characterBody.footPosition;
            toward.y = 0f;
            // Stops 1.8 m short of the target's edge. Two feet 6 m apart with a 1 m radius leave
            // 3.2 m, which is cut to 3 m.
            float distance = toward.magnitude - target.radius - 1.8f;
            if (distance <= 0.05f) return Vector3.zero;

            return toward.normalized * Mathf.Min(distance, 3f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // The step pauses during hit stop and stops for good once the body leaves the ground
            // or the full lunge is done.
            if (!isAuthority || lunge == Vector3.zero || inHitPause || !characterMotor || !characterMotor.isGrounded || lunged >= 1f) return;

            // Share climbs from 0 to 1 by the time the first hit window opens, and only the
            // increment since the last tick is added. A 3 m lunge with the window opening at 0.1 s
            // has moved 1.5 m by 0.05 s.
            float share = Mathf.Clamp01(stopwatch / Mathf.Max(0.05f, duration * windowStarts[0]));
            characterMotor.rootMotion += lunge * (share - lunged);
            lunged = share;
            // Turns the body to face the direction of the step.
            if (characterDirection) characterDirection.forward = lunge.normalized;
        }
    }

    /// <summary>
    /// The aerial sage combo: three swings, each with a single hit window around its blow.
    /// </summary>
    public class SageAirSwing : WoodBlow, IFormState
    {
        /// <summary>
        /// Keeps the index inside the three aerial entries.
        /// </summary>
        int step => Mathf.Clamp(swingIndex, 0, 2);

        public override void OnEnter()
        {
            hitboxGroupName = "AirGroup";
            state = HashiramaAnimator.SageAirStates[step];
            float share = HashiramaStaticValues.sageAirShare[step];
            // Single window from 0.08 before to 0.12 after the blow's share; a share of 0.4 gives
            // 0.32 to 0.52.
            windowStarts = new[] { share - 0.08f };
            windowEnds = new[] { share + 0.12f };
            windowDamage = new[] { HashiramaStaticValues.sageAirDamage };
            procCoefficient = 1f;
            pushForce = 200f;
            bonusForce = Vector3.zero;
            baseDuration = HashiramaStaticValues.sageAirDuration;
            earlyExitPercentTime = 0.8f;
            hitStopDuration = 0.04f;
            attackRecoil = 0.4f;
            hitHopVelocity = 7f;

            base.OnEnter();
            // Assigned after base.OnEnter, with the same slash-effect fallback as the grounded
            // combo.
            hitEffectPrefab = HashiramaAssets.slashHitEffect ? HashiramaAssets.slashHitEffect : HashiramaAssets.hitEffect;
        }

        protected override void ModifyOverlapAttack(OverlapAttack overlap)
        {
            base.ModifyOverlapAttack(overlap);
            overlap.hitEffectPrefab = HashiramaAssets.slashHitEffect ? HashiramaAssets.slashHitEffect : overlap.hitEffectPrefab;
            DamageAPI.AddModdedDamageType(overlap, HashiramaDamage.sage);
        }
    }
}

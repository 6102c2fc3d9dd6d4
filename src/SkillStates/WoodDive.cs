/*
 * Dive attack. It holds a small rise for startDuration, then authority drives velocity along a
 * fixed forward-and-down direction. It lands on touching ground after 0.25 s, on an enemy within
 * contactRadius of the feet, or after diveMaxDuration. Land blasts, spawns stakes, spikes and
 * dust, shakes the camera, and after landDuration the state returns to main. The direction is
 * chosen on authority at entry and sent to other peers through OnSerialize and OnDeserialize;
 * those peers only play the landing animation when they see the body grounded.
 */
using EntityStates;
using HashiramaMod.Modules;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates {
    public class WoodDive : BaseSkillState {
        const float startDuration = 0.2f;
        const float landDuration = 0.4f;
        const float contactRadius = 1.8f;
        Vector3 direction;
        bool diving;
        bool landed;
        float landAge;

        public override void OnEnter() {
            base.OnEnter();
            if (isAuthority) {
                Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
                forward.y = 0f;
                // Forward (1,0,0) gives (0.45,−1,0) normalised, about (0.41,−0.91,0), roughly 24°
                // off vertical. A vertical facing flattens to zero and leaves a straight-down
                // dive.
                direction = (forward.normalized * 0.45f + Vector3.down).normalized;
            }
            PlayCrossfade("FullBody, Override", "DiveStart", "Roll.playbackRate", startDuration, 0.05f);
            Util.PlaySound(HashiramaSounds.swingHeavy, gameObject);
            HashiramaMod.Modules.StormVoice.Say(gameObject, HashiramaVoiceLines.Attack, 0.6f);
            HashiramaMod.Survivors.Hashirama.Components.LaunchFlight.Begin(characterBody, true);
            StartAimMode(1f);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Time after landing is counted separately from fixedAge so the exit waits a full
            // landDuration.
            if (landed) {
                landAge += Time.fixedDeltaTime;
                if (isAuthority && landAge >= landDuration) outer.SetNextStateToMain();
                return;
            }
            if (!diving && fixedAge >= startDuration) {
                diving = true;
                PlayCrossfade("FullBody, Override", "DiveFall", "Roll.playbackRate", 0.1f, 0.05f);
            }
            bool grounded = characterMotor && characterMotor.isGrounded;
            if (!isAuthority) {
                if (diving && grounded && fixedAge > 0.25f) LandVisuals();
                return;
            }
            if (!characterMotor) return;
            if (!diving) {
                // During the start-up the body is held rising at 1.5 instead of falling.
                characterMotor.velocity = Vector3.up * 1.5f;
                return;
            }
            characterMotor.velocity = direction * HashiramaStaticValues.diveSpeed;
            // The 0.25 s guard keeps the ground contact present at the start of the dive from
            // ending it immediately.
            if ((grounded && fixedAge > 0.25f) ||
                    HashiramaMod.Survivors.Hashirama.Components.Targets.EnemyNear(gameObject, GetTeam(), characterBody.footPosition, contactRadius) ||
                    fixedAge > HashiramaStaticValues.diveMaxDuration) Land();
        }

        /// <summary>
        /// Reached only through the authority path. It stops the body, then blasts one unit above
        /// the ground found under the feet.
        /// </summary>
        void Land() {
            Vector3 foot = characterBody.footPosition;
            characterMotor.velocity = Vector3.zero;
            Vector3 ground = HashiramaMod.Survivors.Hashirama.Components.Targets.Ground(foot, 3f);
            HashiramaMod.Survivors.Hashirama.Components.Targets.Blast(characterBody, ground + Vector3.up, HashiramaStaticValues.diveRadius, HashiramaStaticValues.diveDamage * damageStat,
                RollCrit(), Vector3.up * 1800f, DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic);
            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
            // Eight stakes at 22.5° + 45°·i around the landing point, 3.85 out, each tilted
            // outward.
            for (int i = 0; i < 8; i++) {
                Vector3 outward = Quaternion.AngleAxis(i * 45f + 22.5f, Vector3.up) * forward;
                Vector3 where = HashiramaMod.Survivors.Hashirama.Components.Targets.Ground(ground + outward * 3.85f, 6f);
                if (HashiramaAssets.stakeEffect) EffectManager.SpawnEffect(HashiramaAssets.stakeEffect,
                    new EffectData { origin = where, rotation = Quaternion.FromToRotation(Vector3.up, (Vector3.up * 2f + outward).normalized) * Util.QuaternionSafeLookRotation(outward), scale = 1.1f }, true);
            }
            if (HashiramaAssets.spikesEffect) EffectManager.SpawnEffect(HashiramaAssets.spikesEffect,
                new EffectData { origin = ground, rotation = Util.QuaternionSafeLookRotation(forward), scale = 1.1f }, true);
            if (HashiramaAssets.dust) EffectManager.SpawnEffect(HashiramaAssets.dust, new EffectData { origin = ground, scale = 3f }, true);
            Util.PlaySound(HashiramaSounds.woodHeavy, gameObject);
            ShakeEmitter.CreateSimpleShakeEmitter(ground, new Wave { amplitude = 2f, frequency = 22f }, 0.3f, 25f, true);
            LandVisuals();
        }

        void LandVisuals() {
            // Both Land and the non-authority grounded check call this, so the flag keeps the
            // landing animation to one play.
            if (landed) return;
            landed = true;
            PlayCrossfade("FullBody, Override", "DiveLand", "Roll.playbackRate", 0.56f, 0.04f);
        }

        public override void OnExit() {
            // Exiting before landing clears the override layer; after a landing, the landing
            // animation is left to play on.
            if (!landed) PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        /// <summary>
        /// Once landed, any state may interrupt the dive.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => landed ? InterruptPriority.Any : InterruptPriority.PrioritySkill;

        public override void OnSerialize(UnityEngine.Networking.NetworkWriter writer) {
            base.OnSerialize(writer);
            writer.Write(direction);
        }

        public override void OnDeserialize(UnityEngine.Networking.NetworkReader reader) {
            base.OnDeserialize(reader);
            direction = reader.ReadVector3();
        }
    }
}

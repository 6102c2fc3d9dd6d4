/*
 * A cast-then-release skill state that sends a moving wood hitbox out. The cast time shrinks with
 * attack speed. When it ends, the authority releases once. If an enemy is under the crosshair, it
 * predicts where that enemy will be and sends a WoodSweep along a DragonLine path to that point.
 * Otherwise it launches a straight sweep along the flattened aim. The state exits 0.35 s after the
 * release.
 */
using EntityStates;
using HashiramaMod.Survivors.Hashirama.Components;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    public class WoodDragon : BaseSkillState
    {
        float castTime;
        bool cast;

        public override void OnEnter()
        {
            base.OnEnter();
            // For example, a base of 0.6 s at 1.5 attack speed gives 0.4 s.
            castTime = HashiramaStaticValues.dragonCastTime / attackSpeedStat;
            PlayCrossfade("Gesture, Override", "DragonCast", "ThrowBomb.playbackRate", castTime / 0.40f, 0.08f);
            StartAimMode(castTime + 0.6f, false);
            Util.PlaySound(HashiramaSounds.seal, gameObject);
            HashiramaMod.Modules.StormVoice.SayInTurn(gameObject, HashiramaVoiceLines.Dragon, "m2", true);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterBody) characterBody.SetAimTimer(0.5f);
            if (!cast && fixedAge >= castTime)
            {
                cast = true;
                if (isAuthority) Release();
            }
            if (isAuthority && fixedAge >= castTime + 0.35f) outer.SetNextStateToMain();
        }

        void Release()
        {
            Vector3 aim = GetAimRay().direction;
            Vector3 flat = new Vector3(aim.x, 0f, aim.z);
            flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : transform.forward;
            // Aim pitch is clamped to 0–0.7, and anything at or below 0.2 becomes 0, so a slightly
            // raised aim still hugs the ground. An aim y of 0.5 keeps 0.5 of climb with 0.866
            // forward.
            float up = Mathf.Clamp(aim.normalized.y, 0f, 0.7f) > 0.2f ? Mathf.Clamp(aim.normalized.y, 0f, 0.7f) : 0f;
            Vector3 launchDir = (flat * Mathf.Sqrt(1f - (up * up)) + (Vector3.up * up)).normalized;
            if (characterDirection) characterDirection.forward = flat;
            // The dragon rises 3 units behind the caster, snapped to the ground.
            Vector3 start = Targets.Ground(characterBody.footPosition - flat * 3f, 20f);
            HurtBox aimed = Targets.UnderCrosshair(gameObject, GetTeam(), GetAimRay(), 46f, HashiramaStaticValues.dragonLockAngle, true);
            CharacterBody target = aimed && aimed.healthComponent ? aimed.healthComponent.body : null;
            if (target)
            {
                const float speed = HashiramaStaticValues.dragonSpeed;
                Vector3 aimPoint = target.corePosition;
                Vector3 velocity = target.characterMotor ? target.characterMotor.velocity : target.GetComponent<Rigidbody>() ? target.GetComponent<Rigidbody>().velocity : Vector3.zero;
                // Two passes of lead prediction: each pass uses the travel time to the previous
                // guess, and the lead is limited to 8 units.
                for (int i = 0; i < 2; i++)
                {
                    float time = Vector3.Distance(start, aimPoint) / speed;
                    aimPoint = target.corePosition + Vector3.ClampMagnitude(velocity * time, 8f);
                }
                // For a grounded target, the aim point is kept at least 0.8 above the ground under
                // it.
                if (target.characterMotor && target.characterMotor.isGrounded) aimPoint.y = Mathf.Max(aimPoint.y, Targets.Ground(aimPoint, 4f).y + 0.8f);
                Vector3 dir = aimPoint - start;
                dir.y = 0f;
                if (dir.sqrMagnitude > 0.01f) flat = dir.normalized;
                if (characterDirection) characterDirection.forward = flat;
                List<Vector3> line = DragonLine.AtTarget(start, flat, aimPoint, out _);
                // The effect's lifetime is this length divided by speed, so the visual and the
                // hitbox finish together.
                float length = DragonLine.Length(line) + 3f;
                if (HashiramaAssets.dragonEffect) EffectManager.SpawnEffect(HashiramaAssets.dragonEffect, new EffectData { origin = start, rotation = Util.QuaternionSafeLookRotation(flat), start = aimPoint, genericUInt = 1u, genericFloat = length / speed, scale = 1.3f }, true);
                // Added after the effect is spawned, so only the sweep starts one unit above the
                // spawn point.
                line.Insert(0, start + Vector3.up);
                WoodSweep.Along(gameObject, line, HashiramaStaticValues.dragonDamage * damageStat, RollCrit(), GetTeam(), speed, HashiramaStaticValues.dragonWidth, HashiramaStaticValues.dragonHeight, DamageSource.Secondary, HashiramaDamage.dragon);
                return;
            }
            // Without a target, the effect lasts the time needed to cover dragonRange at
            // dragonSpeed, matching the sweep's lifetime.
            float travelTime = HashiramaStaticValues.dragonRange / HashiramaStaticValues.dragonSpeed;
            if (HashiramaAssets.dragonEffect) EffectManager.SpawnEffect(HashiramaAssets.dragonEffect, new EffectData { origin = start, rotation = Util.QuaternionSafeLookRotation(launchDir), genericFloat = travelTime, scale = 1.3f }, true);
            WoodSweep.Launch(gameObject, characterBody.footPosition + flat * 1.5f, launchDir, HashiramaStaticValues.dragonDamage * damageStat, RollCrit(), GetTeam(), HashiramaStaticValues.dragonRange, HashiramaStaticValues.dragonSpeed, HashiramaStaticValues.dragonWidth, HashiramaStaticValues.dragonHeight, DamageSource.Secondary, HashiramaDamage.dragon);
        }

        public override void OnExit()
        {
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return cast ? InterruptPriority.Any : InterruptPriority.PrioritySkill; }
    }
}

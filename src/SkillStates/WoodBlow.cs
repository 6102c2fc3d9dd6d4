/*
 * Base for these melee states on top of BaseMeleeAttack. Subclasses fill the window arrays,
 * burstShare, state and blowSound before calling base.OnEnter. Window 0 drives the base attack's
 * start, end and damage. Each later window gets its own OverlapAttack, built on authority and
 * fired from FixedUpdate. A non-negative burstShare makes FixedUpdate call OnBurst once, on
 * authority, when the stopwatch passes that fraction of the duration. windowStarts, windowEnds and
 * windowDamage must have equal lengths.
 */
using EntityStates;
using HashiramaMod.Modules.BaseStates;
using RoR2;
using RoR2.Audio;
using R2API;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates {
    public abstract class WoodBlow : BaseMeleeAttack {

        /// <summary>
        /// Times are fractions of duration and damage values are coefficients of damageStat; index
        /// i of each array describes the same window.
        /// </summary>
        protected float[] windowStarts = new float[0];
        protected float[] windowEnds = new float[0];
        protected float[] windowDamage = new float[0];
        protected DamageSource source = DamageSource.Primary;
        /// <summary>
        /// Negative means no burst.
        /// </summary>
        protected float burstShare = -1f;
        protected string state;
        protected string blowSound;
        
        private OverlapAttack[] extra;
        private bool[] entered;
        private bool[] fired;
        private bool burst;

        public override void OnEnter() {
            if (windowStarts.Length > 0) {
                attackStartPercentTime = windowStarts[0];
                attackEndPercentTime = windowEnds[0];
                damageCoefficient = windowDamage[0];
            }
            else if (burstShare >= 0f) {
                // With no windows but a burst, the base hitbox window starts at twice the duration
                // with zero damage.
                attackStartPercentTime = 2f;
                attackEndPercentTime = 3f;
                damageCoefficient = 0f;
            }
            damageType = new DamageTypeCombo(RoR2.DamageType.Generic, DamageTypeExtended.Generic, source);
            swingSoundString = blowSound ?? HashiramaSounds.swing;
            hitSoundString = "";
            impactSound = HashiramaAssets.hitSound != null ? HashiramaAssets.hitSound.index : NetworkSoundEventIndex.Invalid;
            hitEffectPrefab = HashiramaAssets.hitEffect;
            playbackRateParam = "Roll.playbackRate";
            base.OnEnter();
            // Window 0 belongs to the base attack, so only the rest count. The arrays exist on
            // every peer, but only authority fills them with attacks; the null checks in
            // FixedUpdate skip the empty entries.
            int count = Mathf.Max(0, windowStarts.Length - 1);
            extra = new OverlapAttack[count];
            entered = new bool[count];
            fired = new bool[count];
            if (base.isAuthority) {
                for (int i = 0; i < count; i++) {
                    extra[i] = new OverlapAttack {
                        damageType = damageType,
                        attacker = gameObject,
                        inflictor = gameObject,
                        teamIndex = GetTeam(),
                        damage = windowDamage[i + 1] * damageStat,
                        procCoefficient = procCoefficient,
                        hitEffectPrefab = hitEffectPrefab,
                        forceVector = bonusForce,
                        pushAwayForce = pushForce,
                        hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                        isCrit = RollCrit(),
                        impactSound = impactSound
                    };
                    ModifyOverlapAttack(extra[i]);
                }
            }
        }

        protected override void ModifyOverlapAttack(OverlapAttack overlap) {
            base.ModifyOverlapAttack(overlap);
            // Tags the base overlap and every extra overlap with the wood damage type.
            overlap.AddModdedDamageType(HashiramaDamage.wood);
        }

        protected override void PlayAttackAnimation() => PlayCrossfade("FullBody, Override", state, "Roll.playbackRate", duration, 0.05f);
        protected override void PlaySwingEffect() { }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Hit pause holds back both the burst and the extra windows.
            if (inHitPause) return;
            if (burstShare >= 0f && !burst && stopwatch >= duration * burstShare) {
                burst = true;
                Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                if (isAuthority) OnBurst();
            }
            for (int i = 0; i < extra.Length; i++) {
                // A window is reached once the stopwatch passes its start. Its sound and OnWindow
                // run once, on every peer.
                if (stopwatch < duration * windowStarts[i + 1]) continue;
                if (!entered[i]) {
                    entered[i] = true;
                    Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                    OnWindow(i + 1);
                }
                if (extra[i] == null) continue;
                // After its end, a window is skipped only if it has already fired. A frame that
                // jumps past a whole window still fires it once.
                if (stopwatch > duration * windowEnds[i + 1] && fired[i]) continue;
                fired[i] = true;
                if (extra[i].Fire()) OnHitEnemyAuthority();
            }
        }

        protected virtual void OnWindow(int window) { }
        protected virtual void OnBurst() { }

        /// <summary>
        /// Flat facing direction, falling back to world forward when the facing is vertical or
        /// missing.
        /// </summary>
        protected Vector3 Forward() {
            Vector3 forward = characterDirection ? characterDirection.forward : transform.forward;
            forward.y = 0f;
            return forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
        }

        /// <summary>
        /// No falloff, no base force and only an upward push. Crit is rolled on each call, and any
        /// hit counts toward OnHitEnemyAuthority.
        /// </summary>
        protected void Blast(Vector3 point, float radius, float coefficient, float upward, DamageAPI.ModdedDamageType type) {
            BlastAttack attack = new BlastAttack {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = coefficient * damageStat,
                baseForce = 0f,
                bonusForce = Vector3.up * upward,
                crit = RollCrit(),
                damageType = new DamageTypeCombo(RoR2.DamageType.Generic, DamageTypeExtended.Generic, source),
                procCoefficient = 1f
            };
            attack.AddModdedDamageType(type);
            if (attack.Fire().hitCount > 0) OnHitEnemyAuthority();
        }
    }
}

using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Modules.BaseStates
{
    /// <summary>
    /// A timed melee swing: one OverlapAttack on hitboxGroupName, fired every tick between
    /// attackStartPercentTime and attackEndPercentTime of the duration. A hit freezes the swing
    /// for hitStopDuration and hops the body in the air. Past earlyExitPercentTime the combo
    /// yields to any skill input (HashiramaMain cuts it), which also starts the next step.
    /// </summary>
    public abstract class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        public int swingIndex;

        // Set by subclasses before base.OnEnter.
        protected string hitboxGroupName;
        protected DamageTypeCombo damageType;
        protected float damageCoefficient = 1f;
        protected float procCoefficient = 1f;
        protected float pushForce;
        protected Vector3 bonusForce = Vector3.zero;
        protected float baseDuration = 1f;
        protected float attackStartPercentTime = 0.2f;
        protected float attackEndPercentTime = 0.4f;
        protected float earlyExitPercentTime = 1f;
        protected float hitStopDuration;
        // Camera kick; the swing itself does not read it.
        protected float attackRecoil;
        protected float hitHopVelocity;
        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected string playbackRateParam = "";
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        public float duration;
        protected float stopwatch;
        protected bool inHitPause;

        private OverlapAttack attack;
        private bool swung;
        private bool fired;
        private bool hopped;
        private float hitPauseTimer;
        private Vector3 storedVelocity;

        public void SetStep(int i)
        {
            swingIndex = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            if (isAuthority)
            {
                attack = new OverlapAttack
                {
                    damageType = damageType,
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    damage = damageCoefficient * damageStat,
                    procCoefficient = procCoefficient,
                    hitEffectPrefab = hitEffectPrefab,
                    forceVector = bonusForce,
                    pushAwayForce = pushForce,
                    hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                    isCrit = RollCrit(),
                    impactSound = impactSound
                };
                ModifyOverlapAttack(attack);
            }
            PlayAttackAnimation();
        }

        protected virtual void ModifyOverlapAttack(OverlapAttack overlap)
        {
        }

        protected virtual void PlayAttackAnimation()
        {
        }

        protected virtual void PlaySwingEffect()
        {
            if (swingEffectPrefab)
                EffectManager.SpawnEffect(swingEffectPrefab, new EffectData { origin = characterBody ? characterBody.corePosition : transform.position }, false);
        }

        /// <summary>
        /// A hit: its sound, one hop per swing while airborne, and the hit stop.
        /// </summary>
        protected virtual void OnHitEnemyAuthority()
        {
            if (!string.IsNullOrEmpty(hitSoundString)) Util.PlaySound(hitSoundString, gameObject);
            if (!hopped && hitHopVelocity > 0f && characterMotor && !characterMotor.isGrounded)
            {
                hopped = true;
                // During a pause the hop goes to the velocity given back when it ends.
                Vector3 v = inHitPause ? storedVelocity : characterMotor.velocity;
                v.y = Mathf.Max(v.y, hitHopVelocity);
                if (inHitPause) storedVelocity = v;
                else characterMotor.velocity = v;
            }
            Freeze();
        }

        /// <summary>
        /// Holds the swing for hitStopDuration / attack speed: the stopwatch stands and the body
        /// hangs still, then gets its velocity back. A pause already running is not restarted.
        /// </summary>
        internal void Freeze()
        {
            if (inHitPause || hitStopDuration <= 0f) return;
            inHitPause = true;
            hitPauseTimer = hitStopDuration / attackSpeedStat;
            if (characterMotor)
            {
                storedVelocity = characterMotor.velocity;
                characterMotor.velocity = Vector3.zero;
            }
        }

        private void EndPause()
        {
            inHitPause = false;
            if (characterMotor) characterMotor.velocity = storedVelocity;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (inHitPause)
            {
                hitPauseTimer -= Time.fixedDeltaTime;
                if (hitPauseTimer > 0f)
                {
                    if (characterMotor) characterMotor.velocity = Vector3.zero;
                    return;
                }
                EndPause();
            }
            stopwatch += Time.fixedDeltaTime;

            if (!swung && stopwatch >= duration * attackStartPercentTime)
            {
                swung = true;
                Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                PlaySwingEffect();
            }
            // The window fires every tick until its end, and at least once even if one long tick
            // steps past it.
            if (attack != null && stopwatch >= duration * attackStartPercentTime && (!fired || stopwatch <= duration * attackEndPercentTime))
            {
                fired = true;
                if (attack.Fire()) OnHitEnemyAuthority();
            }

            if (!isAuthority) return;
            if (stopwatch >= duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (inHitPause) EndPause();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(swingIndex);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            swingIndex = reader.ReadInt32();
        }
    }
}

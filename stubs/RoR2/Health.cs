// Stand-in for the game (Risk of Rain 2), RoR2 namespace: HealthComponent (damage and healing through the
// On.RoR2.HealthComponent hook chains), damage data, GlobalEventManager's events, death and stun.
using System;
using EntityStates;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        Stun1s = 0x20,
        DoT = 0x4000000
    }

    public enum DamageTypeExtended : uint
    {
        Generic = 0
    }

    [Flags]
    public enum DamageSource : byte
    {
        NoneSpecified = 0,
        Primary = 1,
        Secondary = 2,
        Utility = 4,
        Special = 8
    }

    public enum DamageColorIndex : byte
    {
        Default
    }

    [Serializable]
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }

        public static implicit operator DamageTypeCombo(DamageType damageType)
        {
            return new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        }
    }

    public struct ProcChainMask
    {
        public uint mask;
    }

    public class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public bool rejected;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public HurtBox inflictedHurtbox;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody;
        public CharacterMaster victimMaster;
        public GameObject attacker;
        public CharacterBody attackerBody;
        public CharacterMaster attackerMaster;
        public TeamIndex victimTeamIndex;
        public TeamIndex attackerTeamIndex;
        public float damageDealt;
        public float combinedHealthBeforeDamage;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt, float combinedHealthBeforeDamage)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            this.combinedHealthBeforeDamage = combinedHealthBeforeDamage;
            victimBody = victim ? victim.body : null;
            victimMaster = victimBody ? victimBody.master : null;
            victimTeamIndex = victimBody && victimBody.teamComponent ? victimBody.teamComponent.teamIndex : TeamIndex.None;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            attackerTeamIndex = TeamComponent.GetObjectTeam(attacker);
        }
    }

    public class HealthComponent : NetworkBehaviour
    {
        public float health;
        public float shield;
        public bool godMode;

        public static event Action<HealthComponent, float, ProcChainMask> onCharacterHealServer;

        public CharacterBody body { get; private set; }

        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 0f;
        /// <summary>
        /// This is fixed at zero here, so shields never absorb damage; in the game the full shield
        /// comes from the body's maximum shield.
        /// </summary>
        public float fullShield => 0f;
        public float combinedHealth => health + shield;
        public float fullCombinedHealth => fullHealth + fullShield;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        /// <summary>
        /// There is no server check here; the game's TakeDamage does its work only on the server.
        /// </summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo == null)
            {
                return;
            }
            On.RoR2.HealthComponent.CallTakeDamageProcess(TakeDamageProcessOrig, this, damageInfo);
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            return On.RoR2.HealthComponent.CallHeal(HealOrig, this, amount, procChainMask, nonRegen);
        }

        // The game's own work, innermost in the hook chain: the attempted amount is reported,
        // the restored amount returned.
        private static float HealOrig(HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen)
        {
            if (!self || !self.alive || amount <= 0f)
            {
                return 0f;
            }
            if (nonRegen)
            {
                onCharacterHealServer?.Invoke(self, amount, procChainMask);
            }
            float restored = Mathf.Max(0f, Mathf.Min(amount, self.fullHealth - self.health));
            self.health += restored;
            return restored;
        }

        private static void TakeDamageProcessOrig(HealthComponent self, DamageInfo damageInfo)
        {
            if (!self || !self.alive)
            {
                return;
            }
            CharacterBody body = self.body;
            if (self.godMode || (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)))
            {
                damageInfo.rejected = true;
                return;
            }

            float damage = damageInfo.damage;
            if (damageInfo.crit)
            {
                damage *= 2f;
            }
            float armor = body ? body.armor : 0f;
            damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            damage = Mathf.Max(0f, damage);

            float before = self.combinedHealth;
            self.health = Mathf.Max(0f, self.health - damage);

            if (body && body.characterMotor && damageInfo.force != Vector3.zero)
            {
                body.characterMotor.ApplyForce(damageInfo.force);
            }

            DamageType type = damageInfo.damageType.damageType;
            if (self.alive)
            {
                if ((type & DamageType.Stun1s) != 0)
                {
                    SetStateOnHurt.SetStunOnObject(self.gameObject, 1f);
                }
            }

            var report = new DamageReport(damageInfo, self, damage, before);
            if (!self.alive)
            {
                GlobalEventManager.instance.OnCharacterDeath(report);
            }
            GlobalEventManager.ServerDamageDealt(report);
        }
    }

    public class GlobalEventManager : MonoBehaviour
    {
        private static GlobalEventManager _instance;

        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static Action<CharacterBody> onCharacterLevelUp;

        public static GlobalEventManager instance
        {
            get
            {
                if (!_instance)
                {
                    // The manager is made on first use here, rather than being the instance the
                    // game itself provides.
                    _instance = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
                }
                return _instance;
            }
        }

        // Item procs on hit; there are no items here.
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim)
        {
        }

        /// <summary>
        /// This is empty here; the game applies its hit-anything item effects from this method.
        /// </summary>
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject)
        {
        }

        public static void ServerDamageDealt(DamageReport damageReport)
        {
            onServerDamageDealt?.Invoke(damageReport);
        }

        public void OnCharacterDeath(DamageReport damageReport)
        {
            var death = damageReport.victim ? damageReport.victim.GetComponent<CharacterDeathBehavior>() : null;
            if (death)
            {
                death.OnDeath();
            }
            onCharacterDeathGlobal?.Invoke(damageReport);
        }
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine;

        // The death state goes on the death machine (the "Body" machine by default), the others go idle.
        public void OnDeath()
        {
            EntityStateMachine machine = deathStateMachine ? deathStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (machine && deathState.stateType != null)
            {
                machine.SetState(EntityStateCatalog.InstantiateState(ref deathState));
            }
            else
            {
                Destroy(gameObject);
            }
            if (idleStateMachine != null)
            {
                foreach (EntityStateMachine idle in idleStateMachine)
                {
                    if (idle)
                    {
                        idle.SetNextState(new Idle());
                    }
                }
            }
        }
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine;
        public bool canBeStunned = true;

        public static void SetStunOnObject(GameObject target, float duration)
        {
            var setStateOnHurt = target ? target.GetComponent<SetStateOnHurt>() : null;
            if (setStateOnHurt)
            {
                setStateOnHurt.SetStun(duration);
            }
        }

        public void SetStun(float duration)
        {
            if (!canBeStunned)
            {
                return;
            }
            EntityStateMachine machine = targetStateMachine ? targetStateMachine : EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!machine)
            {
                return;
            }
            if (machine.SetInterruptState(new StunState { duration = duration }, InterruptPriority.Stun) && idleStateMachine != null)
            {
                foreach (EntityStateMachine idle in idleStateMachine)
                {
                    if (idle)
                    {
                        idle.SetNextState(new Idle());
                    }
                }
            }
        }

        // Stands still for the duration, then returns to the machine's main state.
        private class StunState : EntityState
        {
            public float duration;
            private float timer;

            public override void FixedUpdate()
            {
                base.FixedUpdate();
                timer += Time.fixedDeltaTime;
                if (characterMotor)
                {
                    characterMotor.moveDirection = Vector3.zero;
                }
                if (timer >= duration)
                {
                    outer.SetNextStateToMain();
                }
            }

            public override InterruptPriority GetMinimumInterruptPriority()
            {
                return InterruptPriority.Stun;
            }
        }
    }
}

// Stand-in for the game (Risk of Rain 2), RoR2 namespace: CharacterBody (stats, buffs, team, positions),
// HurtBox, TeamComponent and teams.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using R2API;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public class CharacterBody : NetworkBehaviour
    {
        [System.Flags]
        public enum BodyFlags
        {
            None = 0,
            IgnoreFallDamage = 1
        }

        public class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        private static readonly List<CharacterBody> instancesList = new List<CharacterBody>();
        public static readonly ReadOnlyCollection<CharacterBody> readOnlyInstancesList = new ReadOnlyCollection<CharacterBody>(instancesList);

        // Base values (set on the prefab).
        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor;
        public GameObject _defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public SerializableEntityStateType preferredInitialStateType;
        public BodyFlags bodyFlags;
        public bool isChampion;
        public Transform coreTransform;
        public Transform aimOriginTransform;
        public HurtBox mainHurtBox;

        public float baseMaxHealth = 100f;
        public float levelMaxHealth = 30f;
        public float baseRegen = 1f;
        public float levelRegen = 0.2f;
        public float baseArmor;
        public float levelArmor;
        public float baseDamage = 12f;
        public float levelDamage = 2.4f;
        public float baseAttackSpeed = 1f;
        public float levelAttackSpeed;
        public float baseCrit = 1f;
        public float levelCrit;
        public float baseMoveSpeed = 7f;
        public float levelMoveSpeed;
        public float baseAcceleration = 80f;
        public float baseJumpPower = 15f;
        public float levelJumpPower;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;

        public BodyIndex bodyIndex = BodyIndex.None;
        public CharacterMaster master;

        // Components, found in Awake.
        public HealthComponent healthComponent { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public CharacterMotor characterMotor { get; private set; }
        public InputBankTest inputBank { get; private set; }
        public SkillLocator skillLocator { get; private set; }
        public ModelLocator modelLocator { get; private set; }

        // Computed stats.
        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }

        public readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        private float _level = 1f;
        private bool _isSprinting;
        private float aimTimer;
        private bool statsDone;

        public float level
        {
            get { return _level; }
            set
            {
                float old = _level;
                _level = value;
                RecalculateStats();
                if (value > old)
                {
                    GlobalEventManager.onCharacterLevelUp?.Invoke(this);
                }
            }
        }

        public bool isSprinting
        {
            get { return _isSprinting; }
            set
            {
                if (_isSprinting != value)
                {
                    _isSprinting = value;
                    RecalculateStats();
                }
            }
        }

        public bool shouldAim => aimTimer > 0f;
        /// <summary>
        /// Always true in this stub. In the game it depends on network authority: server or local
        /// control.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public bool isPlayerControlled => master && master.GetComponent<PlayerCharacterMasterController>();
        public bool isBoss => master && master.isBoss;

        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;

        public Vector3 footPosition
        {
            get
            {
                Vector3 position = transform.position;
                if (characterMotor)
                {
                    position.y -= characterMotor.capsuleHeight * 0.5f;
                }
                return position;
            }
        }

        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;

        public float radius => characterMotor ? characterMotor.capsuleRadius : 1f;

        public float bestFitRadius
        {
            get
            {
                var sphere = mainHurtBox ? mainHurtBox.GetComponent<SphereCollider>() : null;
                return sphere ? sphere.radius * MaxScale(mainHurtBox.transform.lossyScale) : radius;
            }
        }

        private static float MaxScale(Vector3 s) => Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));

        private void Awake()
        {
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
            characterMotor = GetComponent<CharacterMotor>();
            inputBank = GetComponent<InputBankTest>();
            skillLocator = GetComponent<SkillLocator>();
            modelLocator = GetComponent<ModelLocator>();
            if (!mainHurtBox)
            {
                mainHurtBox = GetComponentInChildren<HurtBox>();
            }
            RecalculateStats();
        }

        private void Start()
        {
            RecalculateStats();
        }

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (aimTimer > 0f)
            {
                aimTimer -= dt;
            }
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if (i >= timedBuffs.Count)
                {
                    continue;
                }
                TimedBuff timed = timedBuffs[i];
                timed.timer -= dt;
                if (timed.timer <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(timed.buffIndex);
                }
            }
        }

        public void SetAimTimer(float duration)
        {
            aimTimer = Mathf.Max(aimTimer, duration);
        }

        public bool RollCrit()
        {
            return Util.CheckRoll(crit, master);
        }

        // ---- buffs ----

        public bool HasBuff(BuffIndex buffType) => GetBuffCount(buffType) > 0;

        public bool HasBuff(BuffDef buffDef) => buffDef && HasBuff(buffDef.buffIndex);

        public int GetBuffCount(BuffIndex buffType) => buffs.TryGetValue(buffType, out int count) ? count : 0;

        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;

        public void AddBuff(BuffIndex buffType)
        {
            if (buffType == BuffIndex.None)
            {
                return;
            }
            BuffDef def = BuffCatalog.GetBuffDef(buffType);
            int count = GetBuffCount(buffType);
            if (count > 0 && def && !def.canStack)
            {
                return;
            }
            SetBuffCount(buffType, count + 1);
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef)
            {
                AddBuff(buffDef.buffIndex);
            }
        }

        public void RemoveBuff(BuffIndex buffType)
        {
            int count = GetBuffCount(buffType);
            if (count > 0)
            {
                SetBuffCount(buffType, count - 1);
            }
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            if (buffDef)
            {
                RemoveBuff(buffDef.buffIndex);
            }
        }

        public void SetBuffCount(BuffIndex buffType, int newCount)
        {
            if (buffType == BuffIndex.None)
            {
                return;
            }
            if (newCount <= 0)
            {
                buffs.Remove(buffType);
            }
            else
            {
                buffs[buffType] = newCount;
            }
            RecalculateStats();
        }

        // A stacking buff gets a new stack with its own timer; a non-stacking one has its timer raised.
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef || buffDef.buffIndex == BuffIndex.None)
            {
                return;
            }
            BuffIndex index = buffDef.buffIndex;
            if (!buffDef.canStack)
            {
                foreach (TimedBuff timed in timedBuffs)
                {
                    if (timed.buffIndex == index)
                    {
                        timed.timer = Mathf.Max(timed.timer, duration);
                        return;
                    }
                }
                if (HasBuff(index))
                {
                    timedBuffs.Add(new TimedBuff { buffIndex = index, timer = duration });
                    return;
                }
            }
            timedBuffs.Add(new TimedBuff { buffIndex = index, timer = duration });
            AddBuff(index);
        }

        public void AddTimedBuff(BuffIndex buffType, float duration)
        {
            AddTimedBuff(BuffCatalog.GetBuffDef(buffType), duration);
        }

        public void ClearTimedBuffs(BuffIndex buffType)
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if (timedBuffs[i].buffIndex == buffType)
                {
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(buffType);
                }
            }
        }

        public void ClearTimedBuffs(BuffDef buffDef)
        {
            if (buffDef)
            {
                ClearTimedBuffs(buffDef.buffIndex);
            }
        }

        // ---- stats ----

        public void RecalculateStats()
        {
            float levelBonus = _level - 1f;
            var args = RecalculateStatsAPI.Collect(this);

            float oldMaxHealth = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * levelBonus;
            regen = baseRegen + levelRegen * levelBonus;
            damage = (baseDamage + levelDamage * levelBonus) * (1f + args.damageMultAdd);
            attackSpeed = baseAttackSpeed + levelAttackSpeed * levelBonus;
            crit = baseCrit + levelCrit * levelBonus;
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * levelBonus;
            maxJumpCount = baseJumpCount;

            armor = baseArmor + levelArmor * levelBonus + args.armorAdd;
            if (HasBuff(RoR2Content.Buffs.ArmorBoost))
            {
                armor += 200f;
            }
            if (HasBuff(RoR2Content.Buffs.SmallArmorBoost))
            {
                armor += 100f;
            }

            moveSpeed = baseMoveSpeed + levelMoveSpeed * levelBonus;
            if (_isSprinting)
            {
                moveSpeed *= sprintingSpeedMultiplier;
            }
            if (HasBuff(RoR2Content.Buffs.Entangle))
            {
                moveSpeed = 0f;
                jumpPower = 0f;
            }

            // The first time the body starts at full health; later a change of maximum moves health with it.
            if (healthComponent)
            {
                if (!statsDone)
                {
                    healthComponent.health = maxHealth;
                }
                else if (maxHealth > oldMaxHealth && healthComponent.alive)
                {
                    healthComponent.health += maxHealth - oldMaxHealth;
                }
                healthComponent.health = Mathf.Min(healthComponent.health, maxHealth);
                statsDone = true;
            }
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public bool isBullseye = true;

        private void Awake()
        {
            if (!healthComponent)
            {
                healthComponent = GetComponentInParent<HealthComponent>();
            }
        }
    }

    public enum TeamIndex
    {
        None = -1,
        Neutral = 0,
        Player = 1,
        Monster = 2,
        Lunar = 3,
        Void = 4,
        Count = 5
    }

    public struct TeamMask
    {
        public int a;

        public static readonly TeamMask none = default;
        public static readonly TeamMask all = new TeamMask { a = (1 << (int)TeamIndex.Count) - 1 };

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count)
            {
                a &= ~(1 << (int)teamIndex);
            }
        }

        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(teamIndex);
            return mask;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        private static readonly List<TeamComponent> instances = new List<TeamComponent>();

        public TeamIndex teamIndex = TeamIndex.None;
        public CharacterBody body { get; private set; }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex)
        {
            return instances.FindAll(t => t.teamIndex == teamIndex).AsReadOnly();
        }

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            var team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public static class FriendlyFireManager
    {
        // Without friendly fire, a hit proceeds only on another team.
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            if (!victim)
            {
                return false;
            }
            var team = victim.body ? victim.body.teamComponent : victim.GetComponent<TeamComponent>();
            return !team || team.teamIndex != attackerTeamIndex || attackerTeamIndex == TeamIndex.None;
        }

        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex)
        {
            return ShouldDirectHitProceed(victim, attackerTeamIndex);
        }
    }
}

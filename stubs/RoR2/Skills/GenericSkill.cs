// Stand-in for the game's (Risk of Rain 2) GenericSkill: one skill slot on a body, with its skill
// family, the current skill def (base or override), stocks and cooldown.
using System.Collections.Generic;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority
        {
            Default,
            Loadout,
            Upgrade,
            Network,
            Contextual,
            Replacement
        }

        private struct SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public SkillFamily _skillFamily;
        public string skillName;
        public bool hideInCharacterSelect;

        // Set by the body's stats: the cooldown scale and flat reduction, and extra stocks.
        public float cooldownScale = 1f;
        public float flatCooldownReduction;
        public int bonusStockFromBody;

        private SkillDef _baseSkill;
        private SkillDef _skillDef;
        private int _stock;
        private EntityStateMachine _stateMachine;
        private readonly List<SkillOverride> overrides = new List<SkillOverride>();

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef => _skillDef;
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; set; }

        public int stock
        {
            get => _stock;
            set => _stock = value;
        }

        public float rechargeStopwatch { get; set; }
        public int maxStock => (_skillDef ? _skillDef.baseMaxStock : 0) + bonusStockFromBody;
        public bool mustKeyPress => _skillDef && _skillDef.mustKeyPress;

        public float baseRechargeInterval => _skillDef ? _skillDef.baseRechargeInterval : 0f;

        // Scaled cooldowns never drop under half a second, nor above the base interval.
        public float finalRechargeInterval =>
            System.Math.Min(baseRechargeInterval, System.Math.Max(0.5f, baseRechargeInterval * cooldownScale - flatCooldownReduction));

        public float cooldownRemaining => stock >= maxStock ? 0f : finalRechargeInterval - rechargeStopwatch;

        public CharacterBody characterBody => GetComponent<CharacterBody>();

        public EntityStateMachine stateMachine
        {
            get
            {
                if (!_stateMachine && _skillDef)
                {
                    _stateMachine = EntityStateMachine.FindByCustomName(gameObject, _skillDef.activationStateMachineName);
                }
                return _stateMachine;
            }
        }

        private void Awake()
        {
            if (!_baseSkill && _skillFamily && _skillFamily.variants.Length > 0)
            {
                _baseSkill = _skillFamily.defaultSkillDef;
            }
            PickCurrent();
        }

        private void FixedUpdate()
        {
            if (_skillDef)
            {
                _skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
            }
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            foreach (SkillOverride o in overrides)
            {
                if (o.source == source && o.skillDef == skillDef && o.priority == priority)
                {
                    return;
                }
            }
            overrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            PickCurrent();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            int removed = overrides.RemoveAll(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            if (removed > 0)
            {
                PickCurrent();
            }
        }

        // The override of highest priority wins (the latest among equals); without one, the base skill.
        private void PickCurrent()
        {
            SkillDef wanted = _baseSkill;
            int best = -1;
            foreach (SkillOverride o in overrides)
            {
                if ((int)o.priority >= best)
                {
                    best = (int)o.priority;
                    wanted = o.skillDef;
                }
            }
            if (wanted == _skillDef)
            {
                return;
            }
            if (_skillDef)
            {
                _skillDef.OnUnassigned(this);
            }
            skillInstanceData = null;
            _skillDef = wanted;
            _stateMachine = null;
            if (_skillDef)
            {
                if (_skillDef.fullRestockOnAssign)
                {
                    stock = maxStock;
                    rechargeStopwatch = 0f;
                }
                else if (_skillDef.dontAllowPastMaxStocks && stock > maxStock)
                {
                    stock = maxStock;
                }
                skillInstanceData = _skillDef.OnAssigned(this);
            }
        }

        public bool IsReady()
        {
            return _skillDef && _skillDef.IsReady(this);
        }

        public bool CanExecute()
        {
            return _skillDef && _skillDef.CanExecute(this);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute())
            {
                return false;
            }
            OnExecute();
            return true;
        }

        public void OnExecute()
        {
            _skillDef.OnExecute(this);
        }

        // Cooldown runs while stocks are missing; each full interval gives rechargeStock stocks.
        public void RunRecharge(float dt)
        {
            if (!_skillDef || stock >= maxStock)
            {
                return;
            }
            if (_skillDef.beginSkillCooldownOnSkillEnd && IsInActivationState())
            {
                return;
            }
            rechargeStopwatch += dt;
            if (rechargeStopwatch >= finalRechargeInterval)
            {
                rechargeStopwatch -= finalRechargeInterval;
                stock = System.Math.Min(stock + _skillDef.rechargeStock, maxStock);
                if (stock >= maxStock)
                {
                    rechargeStopwatch = 0f;
                }
            }
        }

        public void Reset()
        {
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        public bool IsInActivationState()
        {
            EntityStateMachine machine = stateMachine;
            EntityState current = machine ? machine.state : null;
            return current != null && _skillDef && current.GetType() == _skillDef.activationState.stateType;
        }
    }
}

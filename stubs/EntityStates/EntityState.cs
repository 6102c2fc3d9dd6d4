// Stand-in for the game's (Risk of Rain 2) EntityStates: the base entity state, interrupt priorities
// and the serializable state type.
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    [Serializable]
    public struct SerializableEntityStateType
    {
        [SerializeField]
        private Type _stateType;

        public SerializableEntityStateType(Type stateType)
        {
            _stateType = stateType;
        }

        public Type stateType
        {
            get => _stateType != null && _stateType.IsSubclassOf(typeof(EntityState)) ? _stateType : null;
            set => _stateType = value;
        }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        // The host is server and authority for every object.
        public bool isAuthority => true;

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual void Update()
        {
            age += Time.deltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

        public virtual void OnSerialize(NetworkWriter writer)
        {
        }

        public virtual void OnDeserialize(NetworkReader reader)
        {
        }

        public T GetComponent<T>()
        {
            return outer ? outer.GetComponent<T>() : default;
        }

        protected static void Destroy(UnityEngine.Object obj)
        {
            UnityEngine.Object.Destroy(obj);
        }

        public Transform GetModelTransform()
        {
            ModelLocator locator = modelLocator;
            return locator ? locator.modelTransform : null;
        }

        public Animator GetModelAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<Animator>() : null;
        }

        public AimAnimator GetAimAnimator()
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponent<AimAnimator>() : null;
        }

        // Animation only sets the animator's values: the state played and its rate parameter.
        public void PlayAnimation(string layerName, string animationStateName)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                animator.Play(animationStateName, animator.GetLayerIndex(layerName), 0f);
            }
        }

        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            Animator animator = GetModelAnimator();
            if (animator)
            {
                // Unlike the game, which sets playbackRateParam so that the state's clip plays
                // over duration seconds, this stub always leaves the rate at 1 and ignores
                // duration.
                animator.SetFloat(playbackRateParam, 1f);
                animator.Play(animationStateName, animator.GetLayerIndex(layerName), 0f);
            }
        }

        public void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
            // The game crossfades into the state over crossfadeDuration; this stub ignores that
            // time and jumps to the state at once, as the overload below does too.
            PlayAnimation(layerName, animationStateName);
        }

        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
            PlayAnimation(layerName, animationStateName, playbackRateParam, duration);
        }
    }
}

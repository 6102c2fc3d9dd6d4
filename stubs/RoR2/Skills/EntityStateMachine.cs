// Stand-in for the game's (Risk of Rain 2) EntityStateMachine and EntityStateCatalog: runs one entity
// state at a time on a GameObject, and knows the registered state types.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        public EntityState state { get; private set; }
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
            {
                if (machine.customName == customName)
                {
                    return machine;
                }
            }
            return null;
        }

        // The "Body" machine starts in the body's preferred initial state when it has one.
        private void Start()
        {
            if (state != null || nextState != null)
            {
                return;
            }
            Type type = initialStateType.stateType;
            if (customName == "Body")
            {
                CharacterBody body = GetComponent<CharacterBody>();
                if (body && body.preferredInitialStateType.stateType != null)
                {
                    type = body.preferredInitialStateType.stateType;
                }
            }
            SetState(EntityStateCatalog.InstantiateState(type ?? MainType()));
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                SetState(nextState);
            }
            state?.FixedUpdate();
        }

        private void Update()
        {
            state?.Update();
        }

        private void OnDestroy()
        {
            EntityState old = state;
            state = null;
            nextState = null;
            old?.OnExit();
        }

        // A machine without a main state type idles.
        private Type MainType()
        {
            return mainStateType.stateType ?? typeof(Idle);
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = newState;
            old?.OnExit();
            newState.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            SetNextState(EntityStateCatalog.InstantiateState(MainType()));
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            EntityState current = nextState ?? state;
            return current == null || current.GetMinimumInterruptPriority() <= interruptPriority;
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority))
            {
                return false;
            }
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState()
        {
            return nextState != null;
        }

        public bool IsInMainState()
        {
            return state != null && state.GetType() == MainType();
        }
    }

    public static class EntityStateCatalog
    {
        private static readonly List<Type> stateTypes = new List<Type>();

        // Filled when content loads; a state's index is its place in this list.
        public static void SetStateTypes(IEnumerable<Type> types)
        {
            stateTypes.Clear();
            stateTypes.AddRange(types);
        }

        public static int GetStateIndex(Type stateType)
        {
            return stateTypes.IndexOf(stateType);
        }

        /// <summary>
        /// This stub only builds the state with its parameterless constructor. The game's catalog
        /// also fills the new state's fields from its loaded state configuration, so values that
        /// are tuned there keep their code defaults here.
        /// </summary>
        public static EntityState InstantiateState(Type stateType)
        {
            return stateType != null ? (EntityState)Activator.CreateInstance(stateType) : null;
        }

        public static EntityState InstantiateState(ref SerializableEntityStateType serializableStateType)
        {
            return InstantiateState(serializableStateType.stateType);
        }
    }
}

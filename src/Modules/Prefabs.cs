/*
 * Adds hitbox groups and entity state machines to a body prefab and keeps CharacterDeathBehavior
 * and SetStateOnHurt pointing at the right machines. ClearEntityStateMachines runs first: it
 * destroys the base body's machines and empties those two components' references to them. The Add
 * methods then attach new machines, each built by CreateMachine. The main machine becomes the
 * death and stun target. Every other machine can join the idle lists, and each joining call
 * lengthens those arrays by one.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// Hitbox groups and entity state machines on the body prefab.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>
        /// Each given transform becomes one hitbox of the group, named groupName, on the model.
        /// </summary>
        public static void SetupHitBoxGroup(GameObject modelPrefab, string groupName, Transform[] hitBoxTransforms)
        {
            List<HitBox> hitBoxes = new List<HitBox>();
            // Each transform gets its own HitBox component on its own object. An empty array
            // yields a group with no hitboxes.
            foreach (Transform hitBoxTransform in hitBoxTransforms)
                hitBoxes.Add(hitBoxTransform.gameObject.AddComponent<HitBox>());

            // Each call adds another HitBoxGroup, so two calls with one groupName leave two groups
            // on the model.
            HitBoxGroup hitBoxGroup = modelPrefab.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = groupName;
            hitBoxGroup.hitBoxes = hitBoxes.ToArray();
        }

        /// <summary>
        /// Removes every machine the base body came with, and the references to them.
        /// </summary>
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            // DestroyImmediate removes the components at once, so a GetComponents call made right
            // after no longer finds them.
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
                UnityEngine.Object.DestroyImmediate(machine);

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
            {
                // Cleared so nothing refers to a destroyed machine. AddMainEntityStateMachine sets
                // it again.
                deathBehavior.deathStateMachine = null;
                // An empty array starts the idle list that AddEntityStateMachine appends to.
                deathBehavior.idleStateMachine = new EntityStateMachine[0];
            }

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt)
            {
                setStateOnHurt.targetStateMachine = null;
                setStateOnHurt.idleStateMachine = new EntityStateMachine[0];
            }
        }

        /// <summary>
        /// The main machine: death and stuns play on it. A null type means Idle.
        /// </summary>
        public static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            // A null type falls back to Idle. For example, a null mainStateType with a given
            // initialStateType leaves Idle as the main state.
            EntityStateMachine machine = CreateMachine(bodyPrefab, machineName, mainStateType, initialStateType);

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // This replaces any earlier target, so a second call leaves only the newest machine as
            // the death machine.
            if (deathBehavior)
                deathBehavior.deathStateMachine = machine;

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt)
                setStateOnHurt.targetStateMachine = machine;

            return machine;
        }

        /// <summary>
        /// Another machine. idleOnHurt and idleOnDeath put it back to Idle when the body is stunned
        /// or dies. A null type means Idle.
        /// </summary>
        public static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType, bool idleOnHurt, bool idleOnDeath)
        {
            EntityStateMachine machine = CreateMachine(bodyPrefab, machineName, mainStateType, initialStateType);

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            // The flag only has an effect when the body has a SetStateOnHurt. Without one,
            // idleOnHurt is ignored.
            if (idleOnHurt && setStateOnHurt)
                setStateOnHurt.idleStateMachine = Append(setStateOnHurt.idleStateMachine, machine);

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (idleOnDeath && deathBehavior)
                deathBehavior.idleStateMachine = Append(deathBehavior.idleStateMachine, machine);

            return machine;
        }

        private static EntityStateMachine CreateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType ?? typeof(Idle));
            machine.initialStateType = new SerializableEntityStateType(initialStateType ?? typeof(Idle));
            return machine;
        }

        /// <summary>
        /// Returns a new array one longer than the input. Two machines in gives three out, and a
        /// null input gives an array holding only the new machine.
        /// </summary>
        private static EntityStateMachine[] Append(EntityStateMachine[] machines, EntityStateMachine machine)
        {
            List<EntityStateMachine> list = new List<EntityStateMachine>();
            if (machines != null)
                list.AddRange(machines);
            list.Add(machine);
            return list.ToArray();
        }
    }
}

// Stand-in for the game (Risk of Rain 2): the game's own assets by name. A few known prefabs (survivor and
// enemy bodies, their masters, the fire trail) are built once in code as plain prefabs with the components
// the mod reads; any other key gives a blank placeholder. LegacyResourcesAPI and the engine's Addressables
// both resolve through GameAssets.Load.
using System;
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : Object
        {
            return GameAssets.Load<T>(path);
        }
    }

    public static class GameAssets
    {
        private static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        private static Dictionary<string, GameObject> known;
        private static ContentPack baseContent;

        public static T Load<T>(string key) where T : Object
        {
            if (key == null)
            {
                return null;
            }
            if (cache.TryGetValue((key, typeof(T)), out Object cached) && cached)
            {
                return (T)cached;
            }
            Object asset = null;
            GameObject prefab = Known(key);
            if (prefab)
            {
                if (typeof(T).IsAssignableFrom(typeof(GameObject)))
                {
                    asset = prefab;
                }
                else if (typeof(Component).IsAssignableFrom(typeof(T)))
                {
                    asset = prefab.GetComponent(typeof(T));
                }
            }
            if (!asset)
            {
                asset = Object.MakeBlank(typeof(T), key);
            }
            cache[(key, typeof(T))] = asset;
            return (T)asset;
        }

        // The game's own content, loaded before any mod's pack.
        internal static ContentPack BaseContent()
        {
            Known("");
            return baseContent;
        }

        private static GameObject Known(string key)
        {
            if (known == null)
            {
                Build();
            }
            return known.TryGetValue(key, out GameObject prefab) ? prefab : null;
        }

        private static void Build()
        {
            known = new Dictionary<string, GameObject>();
            baseContent = new ContentPack { identifier = "RoR2.BaseContent" };
            baseContent.entityStateTypes.AddRange(new[] { typeof(GenericCharacterMain), typeof(Idle), typeof(EntityStates.Commando.DeathState) });

            GameObject commando = Body("CommandoBody", "COMMANDO_BODY_NAME", 110f, 33f, 12f, 2.4f, 7f, 0f, 0.5f, 1.82f, 0.5f, false);
            GameObject lemurian = Body("LemurianBody", "LEMURIAN_BODY_NAME", 480f, 144f, 11f, 2.2f, 6f, 0f, 0.9f, 2.4f, 0.9f, false);
            GameObject titan = Body("TitanBody", "TITAN_BODY_NAME", 2100f, 630f, 40f, 8f, 5f, 20f, 3f, 12f, 3f, true);
            GameObject beetle = Body("BeetleBody", "BEETLE_BODY_NAME", 80f, 24f, 12f, 2.4f, 6f, 0f, 0.8f, 1.6f, 0.8f, false);
            Add(commando, "Prefabs/CharacterBodies/CommandoBody", "RoR2/Base/Commando/CommandoBody.prefab");
            Add(lemurian, "Prefabs/CharacterBodies/LemurianBody", "RoR2/Base/Lemurian/LemurianBody.prefab");
            Add(titan, "Prefabs/CharacterBodies/TitanBody", "RoR2/Base/Titan/TitanBody.prefab");
            Add(beetle, "Prefabs/CharacterBodies/BeetleBody", "RoR2/Base/Beetle/BeetleBody.prefab");
            baseContent.bodyPrefabs.AddRange(new[] { commando, lemurian, titan, beetle });

            GameObject commandoMaster = Master("CommandoMonsterMaster", commando);
            GameObject lemurianMaster = Master("LemurianMaster", lemurian);
            GameObject titanMaster = Master("TitanMaster", titan);
            GameObject beetleMaster = Master("BeetleMaster", beetle);
            Add(commandoMaster, "Prefabs/CharacterMasters/CommandoMonsterMaster", "RoR2/Base/Commando/CommandoMonsterMaster.prefab");
            Add(lemurianMaster, "Prefabs/CharacterMasters/LemurianMaster", "RoR2/Base/Lemurian/LemurianMaster.prefab");
            Add(titanMaster, "Prefabs/CharacterMasters/TitanMaster", "RoR2/Base/Titan/TitanMaster.prefab");
            Add(beetleMaster, "Prefabs/CharacterMasters/BeetleMaster", "RoR2/Base/Beetle/BeetleMaster.prefab");
            baseContent.masterPrefabs.AddRange(new[] { commandoMaster, lemurianMaster, titanMaster, beetleMaster });

            GameObject segment = GameObject.MakePrefab(new GameObject("FireTrailSegment"));
            GameObject fireTrail = GameObject.MakePrefab(new GameObject("FireTrail"));
            fireTrail.AddComponent<DamageTrail>().segmentPrefab = segment;
            Add(fireTrail, "Prefabs/FireTrail", "RoR2/Base/Common/FireTrail.prefab");
        }

        private static void Add(GameObject prefab, params string[] keys)
        {
            foreach (string key in keys)
            {
                known[key] = prefab;
            }
        }

        private static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            child.transform.localPosition = localPosition;
            return child.transform;
        }

        // A body: its transform is the capsule's centre, the model base sits at the feet, the hurtbox at the core.
        private static GameObject Body(string name, string nameToken, float maxHealth, float levelHealth, float damage, float levelDamage,
            float moveSpeed, float armor, float radius, float height, float hurtBoxRadius, bool isChampion)
        {
            // These bodies are bare hierarchies with no meshes or renderers, unlike the game's own
            // prefabs.
            GameObject root = GameObject.MakePrefab(new GameObject(name));
            Transform modelBase = Child(root.transform, "ModelBase", new Vector3(0f, -height * 0.5f, 0f));
            Transform model = Child(modelBase, "mdl" + name.Replace("Body", ""), Vector3.zero);
            Transform hurtBoxTransform = Child(model, "HurtBox", new Vector3(0f, height * 0.5f, 0f));
            hurtBoxTransform.gameObject.layer = LayerIndex.entityPrecise.intVal;
            Transform aimOrigin = Child(root.transform, "AimOrigin", new Vector3(0f, height * 0.25f, 0f));

            root.AddComponent<NetworkIdentity>();
            var body = root.AddComponent<CharacterBody>();
            var health = root.AddComponent<HealthComponent>();
            root.AddComponent<TeamComponent>();
            root.AddComponent<KinematicCharacterMotor>();
            var motor = root.AddComponent<CharacterMotor>();
            var direction = root.AddComponent<CharacterDirection>();
            root.AddComponent<InputBankTest>();
            root.AddComponent<CameraTargetParams>();

            body.baseNameToken = nameToken;
            body.baseMaxHealth = maxHealth;
            body.levelMaxHealth = levelHealth;
            body.baseDamage = damage;
            body.levelDamage = levelDamage;
            body.baseMoveSpeed = moveSpeed;
            body.baseArmor = armor;
            body.isChampion = isChampion;
            body.coreTransform = root.transform;
            body.aimOriginTransform = aimOrigin;
            motor.capsuleRadius = radius;
            motor.capsuleHeight = height;
            direction.targetTransform = modelBase;

            var bodyMachine = root.AddComponent<EntityStateMachine>();
            bodyMachine.customName = "Body";
            bodyMachine.initialStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            bodyMachine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weaponMachine = root.AddComponent<EntityStateMachine>();
            weaponMachine.customName = "Weapon";
            weaponMachine.initialStateType = new SerializableEntityStateType(typeof(Idle));
            weaponMachine.mainStateType = new SerializableEntityStateType(typeof(Idle));

            var skillLocator = root.AddComponent<SkillLocator>();
            // Each slot gets a skill that does nothing but enter Idle, unlike the game's bodies,
            // which carry their own attacks.
            skillLocator.primary = Skill(root, name, "Primary");
            skillLocator.secondary = Skill(root, name, "Secondary");
            skillLocator.utility = Skill(root, name, "Utility");
            skillLocator.special = Skill(root, name, "Special");

            var death = root.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = bodyMachine;
            // All four bodies share Commando's death state here, while the game gives other bodies
            // their own death states.
            death.deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));
            death.idleStateMachine = new[] { weaponMachine };
            var hurt = root.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = bodyMachine;
            hurt.idleStateMachine = new[] { weaponMachine };

            var modelLocator = root.AddComponent<ModelLocator>();
            modelLocator.modelTransform = model;
            modelLocator.modelBaseTransform = modelBase;
            var characterModel = model.gameObject.AddComponent<CharacterModel>();
            characterModel.body = body;
            model.gameObject.AddComponent<ChildLocator>();
            model.gameObject.AddComponent<Animator>();
            model.gameObject.AddComponent<AimAnimator>();

            var hurtBox = hurtBoxTransform.gameObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBoxTransform.gameObject.AddComponent<SphereCollider>().radius = hurtBoxRadius;
            body.mainHurtBox = hurtBox;
            return root;
        }

        // A slot with a family of one skill that does nothing (Idle on the Weapon machine).
        private static GenericSkill Skill(GameObject root, string bodyName, string slot)
        {
            var skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.name = bodyName + slot;
            skillDef.skillName = bodyName + slot;
            skillDef.activationState = new SerializableEntityStateType(typeof(Idle));
            skillDef.activationStateMachineName = "Weapon";
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = bodyName + slot + "Family";
            family.variants = new[] { new SkillFamily.Variant { skillDef = skillDef } };
            baseContent.skillDefs.Add(skillDef);
            baseContent.skillFamilies.Add(family);

            var skill = root.AddComponent<GenericSkill>();
            skill._skillFamily = family;
            skill.skillName = slot;
            return skill;
        }

        private static GameObject Master(string name, GameObject bodyPrefab)
        {
            GameObject root = GameObject.MakePrefab(new GameObject(name));
            root.AddComponent<NetworkIdentity>();
            var master = root.AddComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = TeamIndex.Monster;
            // This BaseAI has no AISkillDriver components, unlike the game's masters, which use
            // them to decide when the AI uses each skill.
            root.AddComponent<BaseAI>();
            return root;
        }
    }
}

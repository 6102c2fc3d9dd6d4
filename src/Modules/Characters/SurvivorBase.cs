/*
 * Builds a survivor by cloning the game's Commando body, swapping in the bundle's model, cloning a
 * display prefab and registering a SurvivorDef, all through the Content pack. Initialize stores
 * the subclass as the static instance, loads the bundle, then runs InitializeCharacter, whose
 * steps go body, model, display, survivor. The steps depend on that order: the model step needs
 * bodyPrefab from the first, and the survivor step reads bodyPrefab and displayPrefab set before
 * it. The built objects are kept in the abstract properties with protected setters, so later steps
 * and subclasses can read them. Body and display take their renderer lists from the same
 * CustomRendererInfo array.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Modules.Characters
{
    /// <summary>
    /// A survivor built on the game's base body. Initialize loads the bundle and calls
    /// InitializeCharacter, which builds the body, its model, the display and the survivor's
    /// registration; a subclass calls its own Initialize* steps after the base call.
    /// </summary>
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>
    {
        /// <summary>
        /// Set by Initialize to the object it runs on, so the subclass can be reached statically as
        /// its own type.
        /// </summary>
        public static T instance;

        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        public abstract ItemDisplaysBase itemDisplays { get; }

        /// <summary>
        /// Filled in by the build steps: assetBundle by Initialize, bodyPrefab and
        /// prefabCharacterBody by the body step, characterModelObject and prefabCharacterModel by
        /// the model step, displayPrefab by the display step, which leaves it unset when the bundle
        /// lacks the display.
        /// </summary>
        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        public void Initialize()
        {
            instance = (T)this;
            // Loaded before InitializeCharacter, because the model and display steps read their
            // prefabs from this bundle.
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            // Both getters build anew on every read, so each is read once here.
            BodyInfo info = bodyInfo;
            CustomRendererInfo[] rendererInfos = customRendererInfos;

            // InitializeModel works on the ModelLocator of the bodyPrefab made here, and
            // InitializeSurvivor puts bodyPrefab and displayPrefab into the SurvivorDef, so this
            // order cannot change.
            InitializeBodyPrefab(info);
            InitializeModel(rendererInfos);
            InitializeDisplayPrefab(rendererInfos);
            InitializeSurvivor(info);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();

        private void InitializeBodyPrefab(BodyInfo info)
        {
            // The clone keeps the base body's components; only the fields set below change, and
            // InitializeModel relies on the clone's ModelLocator.
            GameObject baseBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            bodyPrefab = PrefabAPI.InstantiateClone(baseBody, info.bodyName);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();

            CharacterBody body = prefabCharacterBody;
            body.baseNameToken = info.bodyNameToken;
            body.subtitleNameToken = info.subtitleNameToken;
            body.portraitIcon = info.characterPortrait;
            body.bodyColor = info.bodyColor;
            body._defaultCrosshairPrefab = info.crosshair;
            body.preferredPodPrefab = info.podPrefab;

            // Growth per level follows the game's survivors: 30% of base health, 20% of base
            // regen and damage.
            body.baseMaxHealth = info.maxHealth;
            // With maxHealth 110, each level adds 33 health; with damage 12, each level adds 2.4.
            // Armor and move speed get no per-level value here, so they keep whatever the cloned
            // body had.
            body.levelMaxHealth = info.maxHealth * 0.3f;
            body.baseRegen = info.healthRegen;
            body.levelRegen = info.healthRegen * 0.2f;
            body.baseArmor = info.armor;
            body.baseDamage = info.damage;
            body.levelDamage = info.damage * 0.2f;
            body.baseMoveSpeed = info.moveSpeed;
            body.baseJumpCount = info.jumpCount;

            Content.AddCharacterBodyPrefab(bodyPrefab);
        }

        // The base body's model is replaced by the bundle's.
        private void InitializeModel(CustomRendererInfo[] rendererInfos)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            // The new model goes under the old one's base. When the locator names no base, the old
            // model's parent is used, or the body root if there is no old model either.
            Transform oldModel = modelLocator.modelTransform;
            Transform modelBase = modelLocator.modelBaseTransform;
            if (!modelBase)
                modelBase = oldModel ? oldModel.parent : bodyPrefab.transform;

            GameObject modelPrefab = assetBundle.LoadAsset<GameObject>(modelPrefabName);
            if (!modelPrefab)
                Log.ErrorAssetBundle(modelPrefabName, assetBundle.name);

            // Instantiated as a child of the base, so it becomes part of the body prefab itself.
            characterModelObject = Object.Instantiate(modelPrefab, modelBase);
            characterModelObject.name = modelPrefabName;

            // The check against modelBase stops the new model's own parent from being destroyed
            // when the old model and the base are the same object.
            if (oldModel && oldModel != modelBase)
            {
                // A model without hurtboxes of its own keeps the base body's, so the body can
                // still be hit.
                if (characterModelObject.GetComponentsInChildren<HurtBox>(true).Length == 0)
                    foreach (HurtBox hurtBox in oldModel.GetComponentsInChildren<HurtBox>(true))
                        hurtBox.transform.SetParent(characterModelObject.transform, false);
                // Removed at once rather than at the end of the frame, so the prefab never holds
                // both models.
                Object.DestroyImmediate(oldModel.gameObject);
            }
            // Both are written back, so the locator points at the new model even when the base was
            // worked out above instead of read from the locator.
            modelLocator.modelTransform = characterModelObject.transform;
            modelLocator.modelBaseTransform = modelBase;

            prefabCharacterModel = SetupCharacterModel(characterModelObject, rendererInfos);
            // Only the body's model is linked to the body; the display's CharacterModel is set up
            // but never given one.
            prefabCharacterModel.body = prefabCharacterBody;
        }

        private void InitializeDisplayPrefab(CustomRendererInfo[] rendererInfos)
        {
            GameObject display = assetBundle.LoadAsset<GameObject>(displayPrefabName);
            if (!display)
            {
                // The survivor then has no display; callers check for it.
                Log.ErrorAssetBundle(displayPrefabName, assetBundle.name);
                return;
            }
            // Cloned with networking off, because the display is only shown in character select
            // and is not spawned across the network.
            displayPrefab = PrefabAPI.InstantiateClone(display, displayPrefabName, false);
            SetupCharacterModel(displayPrefab, rendererInfos);
        }

        private void InitializeSurvivor(BodyInfo info)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            // The name is bodyName, while every token comes from survivorTokenPrefix: with the
            // prefix "X_", the name token is "X_NAME" and the failure outro is "X_OUTRO_FAILURE".
            survivorDef.cachedName = bodyName;
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = info.bodyColor;

            survivorDef.displayNameToken = survivorTokenPrefix + "NAME";
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";

            survivorDef.desiredSortPosition = info.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;

            Content.AddSurvivorDef(survivorDef);
        }

        /// <summary>
        /// The model's CharacterModel, its renderers taken from the ChildLocator by name. A name
        /// with no child or no renderer there is left out.
        /// </summary>
        private static CharacterModel SetupCharacterModel(GameObject model, CustomRendererInfo[] rendererInfos)
        {
            // An existing CharacterModel anywhere under the model, inactive objects included, is
            // reused; one is added to the root only when none exists.
            CharacterModel characterModel = model.GetComponentInChildren<CharacterModel>(true);
            if (!characterModel)
                characterModel = model.AddComponent<CharacterModel>();

            ChildLocator childLocator = model.GetComponentInChildren<ChildLocator>(true);
            List<CharacterModel.RendererInfo> infos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo rendererInfo in rendererInfos)
            {
                // Each entry is matched by name through the ChildLocator. For example, three
                // entries with one unknown name give two renderer infos.
                Transform child = childLocator ? childLocator.FindChild(rendererInfo.childName) : null;
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                    continue;
                // A null material makes the renderer's own shared material the default.
                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = rendererInfo.material ? rendererInfo.material : renderer.sharedMaterial
                });
            }
            // Replaces whatever list the model had, so only the matched entries remain; an empty
            // input gives an empty array.
            characterModel.baseRendererInfos = infos.ToArray();
            return characterModel;
        }
    }
}

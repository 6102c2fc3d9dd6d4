/*
 * Defines a playable survivor: its name tokens, base stats, renderer materials, skills, hitboxes,
 * skins, AI master, and the components and hooks added to its prefabs. InitializeCharacter drives
 * everything in a fixed order. The base setup runs first and fills the prefab properties, then the
 * model is scaled and the mod's subsystems are initialised. Only after that are the state
 * machines, skills, skins, master, extra components and hooks built on those prefabs. A cached
 * static body index backs IsHashirama, which All, the damage meter and the hit stop use to pick
 * out his bodies.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;
using EntityStates;
using R2API;
using RoR2.Skills;
using HashiramaMod.Modules;
using HashiramaMod.Modules.Characters;
using UnityEngine.Rendering;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama
{
    /// <summary>
    /// IsHashirama reads the static instance inherited from SurvivorBase to learn the body name.
    /// Until that instance exists, the cached index stays None and every body is rejected.
    /// </summary>
    public class HashiramaSurvivor : SurvivorBase<HashiramaSurvivor>
    {
        /// <summary>
        /// Every language token for this survivor is built from this prefix plus a suffix such as
        /// NAME, PASSIVE_NAME or KEYWORD_BIND, so renaming it changes every token key.
        /// </summary>
        public const string HASHIRAMA_PREFIX = "QUANENIA_HASHIRAMA_";

        public override string assetBundleName { get { return "hashiramabundle"; } }
        /// <summary>
        /// The same string is handed to BodyCatalog.FindBodyIndex and to HashiramaForms.Init, so
        /// body identification and forms both depend on it matching the prefab's body name.
        /// </summary>
        public override string bodyName { get { return "QuaneniaHashiramaBody"; } }
        public override string masterName { get { return "QuaneniaHashiramaMonsterMaster"; } }
        public override string modelPrefabName { get { return "mdlHashirama"; } }
        public override string displayPrefabName { get { return "HashiramaDisplay"; } }

        public override string survivorTokenPrefix { get { return HASHIRAMA_PREFIX; } }

        /// <summary>
        /// The catalog lookup is retried on each call while the cached value is still None. A
        /// lookup made before the catalog knows the body therefore does not stick, and a later call
        /// can still succeed.
        /// </summary>
        public static bool IsHashirama(CharacterBody body)
        {
            // The body index is looked up once and cached.
            if (hashiramaBodyIndex == BodyIndex.None && instance != null)
                hashiramaBodyIndex = BodyCatalog.FindBodyIndex(instance.bodyName);
            // Without the None check on the body, a body with no index would equal a cache that is
            // still None and be wrongly accepted. A null or destroyed body fails the Unity bool
            // test first.
            return body && body.bodyIndex != BodyIndex.None && body.bodyIndex == hashiramaBodyIndex;
        }

        /// <summary>
        /// Shared by every call to IsHashirama, and through it by All, the damage meter and the hit
        /// stop.
        /// </summary>
        private static BodyIndex hashiramaBodyIndex = BodyIndex.None;

        // Every living Hashirama.
        public static System.Collections.Generic.IEnumerable<CharacterBody> All()
        {
            // Lazy: each enumeration walks the current list of all character bodies again, so it
            // reflects whoever is alive at that moment.
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
                if (IsHashirama(body))
                    yield return body;
        }

        public override BodyInfo bodyInfo
        {
            get
            {
                // A new BodyInfo is built on every read, so the portrait texture and crosshair are
                // fetched again each time the property is used.
                return new BodyInfo
                {
                    bodyName = bodyName,
                    bodyNameToken = HASHIRAMA_PREFIX + "NAME",
                    subtitleNameToken = HASHIRAMA_PREFIX + "SUBTITLE",
                    characterPortrait = assetBundle.LoadAsset<Texture>("texHashiramaIcon"),
                    bodyColor = new Color(0.36f, 0.62f, 0.26f),
                    sortPosition = 121f,

                    crosshair = Asset.LoadCrosshair("Standard"),
                    podPrefab = null,

                    maxHealth = 160f,
                    healthRegen = 2.5f,
                    armor = 20f,
                    damage = 12f,
                    moveSpeed = 7f,

                    jumpCount = 2
                };
            }
        }

        public override CustomRendererInfo[] customRendererInfos
        {
            get
            {
                // Each read builds a new array and loads and adjusts the materials again. The glow
                // strengths differ by part: 0.5 for eyes, 0.2 to 0.25 for bodies, face, hat and
                // crack, and 0.08 for the golem.
                return new CustomRendererInfo[]
                {
                    new CustomRendererInfo { childName = "HashiramaBody", material = Lit(Materials.LoadMaterial(assetBundle, "matHashiramaBody"), 0.22f) },
                    new CustomRendererInfo { childName = "HashiramaEye", material = Lit(Materials.LoadMaterial(assetBundle, "matHashiramaEye"), 0.5f) },
                    new CustomRendererInfo { childName = "HashiramaEdoBody", material = Lit(Materials.LoadMaterial(assetBundle, "matHashiramaEdoBody"), 0.22f) },
                    new CustomRendererInfo { childName = "HashiramaEdoEye", material = Lit(Materials.LoadMaterial(assetBundle, "matHashiramaEdoEye"), 0.5f) },
                    new CustomRendererInfo { childName = "HashiramaEdoFace", material = Lit(Materials.LoadMaterial(assetBundle, "matHashiramaEdoFace"), 0.25f) },
                    new CustomRendererInfo { childName = "HashiramaEdoCrack", material = Cutout(Lit(Materials.LoadMaterial(assetBundle, "matHashiramaEdoCrack"), 0.2f)) },
                    new CustomRendererInfo { childName = "HashiramaHokageBody", material = Lit(Materials.LoadMaterial(assetBundle, "matHashiramaHokageBody"), 0.22f) },
                    new CustomRendererInfo { childName = "HashiramaHokageEye", material = Lit(Materials.LoadMaterial(assetBundle, "matHashiramaHokageEye"), 0.5f) },
                    new CustomRendererInfo { childName = "HashiramaHokageHat", material = Lit(Materials.LoadMaterial(assetBundle, "matHashiramaHokageHat"), 0.25f) },
                    new CustomRendererInfo { childName = "HashiramaGolem", material = Lit(Materials.LoadMaterial(assetBundle, "matHashiramaGolem"), 0.08f) },
                };
            }
        }

        // Emission from the main texture (unless the material has its own _EmTex) at the given strength.
        private static Material Lit(Material material, float glow)
        {
            // A missing material is passed straight through, so the renderer entry simply gets
            // null rather than throwing here.
            if (!material) return material;
            // For example, matHashiramaBody with no _EmTex gets its main texture as the emission
            // map, and SetEmission then lights it white at 0.22, so the glow follows the texture's
            // own colours.
            if (!material.GetTexture("_EmTex")) material.SetTexture("_EmTex", material.mainTexture);
            Materials.SetEmission(material, glow, Color.white);
            return material;
        }

        private static Material Cutout(Material material)
        {
            // Only the crack material comes through here, after Lit, so it is both glowing and cut
            // out at an alpha threshold of 0.5.
            if (!material) return material;
            material.EnableKeyword("CUTOUT");
            material.SetFloat("_EnableCutout", 1f);
            material.SetFloat("_Cutoff", 0.5f);
            return material;
        }

        public override UnlockableDef characterUnlockableDef { get { return null; } }   // available from character select immediately

        public override ItemDisplaysBase itemDisplays { get { return null; } }

        public override AssetBundle assetBundle { get; protected set; }

        /// <summary>
        /// These prefab properties are filled in by base.InitializeCharacter, and every later step
        /// in InitializeCharacter reads them.
        /// </summary>
        public override GameObject bodyPrefab { get; protected set; }
        public override CharacterBody prefabCharacterBody { get; protected set; }
        public override GameObject characterModelObject { get; protected set; }
        public override CharacterModel prefabCharacterModel { get; protected set; }
        public override GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            // This must stay first: characterModelObject, displayPrefab, bodyPrefab and
            // prefabCharacterModel are all used by the steps below it.
            base.InitializeCharacter();
            characterModelObject.transform.localScale = Vector3.one * HashiramaStaticValues.modelScale; // a little bigger, more imposing

            // The display shows the character at the same size as in the world.
            if (displayPrefab)
                displayPrefab.transform.localScale = Vector3.one * HashiramaStaticValues.modelScale;

            AimAnimator aimAnimator = characterModelObject.GetComponent<AimAnimator>();
            // The Unity bool check skips models without an AimAnimator instead of failing.
            if (aimAnimator) aimAnimator.enableAimWeight = true;

            // The voice and sound resources are registered before any component that speaks is
            // added in AdditionalBodySetup.
            StormVoice.Init(new string[] { HashiramaVoiceLines.resource, HashiramaSfx.resource });

            // These set up damage, states, tokens, buffs, assets and forms before the skills and
            // hooks use them. For example, the sap buff is read by the damage meter note, and
            // HashiramaForms.definition is registered at the end.
            HashiramaDamage.Init();
            HashiramaStates.Init();
            HashiramaTokens.Init();
            HashiramaBuffs.Init(assetBundle);
            Bonds.HashiramaKizuna.CreateBuffs(assetBundle);
            HashiramaAssets.Init(assetBundle);
            HashiramaForms.Init(assetBundle, bodyName);

            // The state machines come before the skills because each skill def names the Body or
            // Weapon machine it runs on.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();
            InitializeCharacterMaster(); //optional, consult other mod examples

            // This runs after the scaling above, which matters because the hitboxes divide the
            // model's current scale out.
            AdditionalBodySetup();

            AddHooks();

            // This registers the form definition against the finished body prefab; it uses
            // HashiramaForms.definition, which Init created above.
            Forms.OtherRow.Add(bodyPrefab, HashiramaForms.definition);
        }

        private void AdditionalBodySetup()
        {
            AddHitboxes();

            // Replaces whatever death state the prefab had with the Commando death state.
            bodyPrefab.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));

            Ragdoll.Setup(characterModelObject);

            // The form switching, and the look that goes with each form.
            bodyPrefab.AddComponent<Forms.FormController>();
            // Form switching lives on the body, while FormLook goes on the model object alongside
            // the renderers.
            characterModelObject.AddComponent<Components.FormLook>();
            // He starts every spawn with the forest intro.
            prefabCharacterBody.preferredInitialStateType = new SerializableEntityStateType(typeof(SkillStates.HashiramaForestIntro));
            bodyPrefab.AddComponent<Components.HashiramaVoice>();
            bodyPrefab.AddComponent<Components.ToriiAim>();
            // The display prefab may be absent, so the lobby voice and sound bank steps below both
            // check it first.
            if (displayPrefab)
                displayPrefab.AddComponent<Components.HashiramaLobbyVoice>();

            // Both the body and the display load his sound banks.
            foreach (GameObject prefab in new GameObject[] { bodyPrefab, displayPrefab })
                if (prefab)
                    prefab.AddComponent<RoR2.WwiseUtils.SoundbankLoader>().soundbankStrings = HashiramaSounds.soundbanks;
        }

        private void AddHitboxes()
        {
            const float reach = HashiramaStaticValues.swingReach;
            // The three boxes are scaled from the reach constants. With a reach of 4, the wood box
            // sits 1.2 up and 2 forward and is 5.6 wide, 3.6 tall and 4 deep. The air box is
            // taller at 5 but sits lower.
            Prefabs.SetupHitBoxGroup(characterModelObject, "WoodGroup", new Transform[]
            {
                CreateHitboxTransform("WoodHitbox", new Vector3(0f, 1.2f, reach * 0.5f), new Vector3(reach * 1.4f, 3.6f, reach))
            });
            Prefabs.SetupHitBoxGroup(characterModelObject, "AirGroup", new Transform[]
            {
                CreateHitboxTransform("AirHitbox", new Vector3(0f, 0.6f, reach * 0.4f), new Vector3(reach * 1.3f, 5f, reach))
            });
            const float golemReach = HashiramaStaticValues.golemReach;
            // The golem box uses its own reach and is far larger: 9 tall, centred 3 up, and 1.8
            // times the golem reach wide.
            Prefabs.SetupHitBoxGroup(characterModelObject, "GolemGroup", new Transform[]
            {
                CreateHitboxTransform("GolemHitbox", new Vector3(0f, 3f, golemReach * 0.4f), new Vector3(golemReach * 1.8f, 9f, golemReach * 1.2f))
            });
        }

        /// <summary>
        /// Uses lossyScale, so it must run after the model is scaled. With a scale of 1.2, a 3.6
        /// tall box becomes a local scale of 3 and ends up 3.6 in the world.
        /// </summary>
        private Transform CreateHitboxTransform(string name, Vector3 localPosition, Vector3 size)
        {
            // Position and size are given in world units: the model's scale is divided out.
            Transform body = characterModelObject.transform;
            Transform child = new GameObject(name).transform;
            child.SetParent(body, false);
            Vector3 scale = body.lossyScale;
            child.localPosition = new Vector3(localPosition.x / scale.x, localPosition.y / scale.y, localPosition.z / scale.z);
            child.localScale = new Vector3(size.x / scale.x, size.y / scale.y, size.z / scale.z);
            return child;
        }

        public override void InitializeEntityStateMachines()
        {
            // The existing machines are cleared first, so only these two remain. The skill defs
            // below target them by the names Body and Weapon.
            Prefabs.ClearEntityStateMachines(bodyPrefab);
            // HashiramaMain is passed as both the initial and the main state of the Body machine,
            // and the intro is chosen separately through preferredInitialStateType.
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(SkillStates.HashiramaMain), typeof(SkillStates.HashiramaMain));
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);
        }

        public override void InitializeSkills()
        {
            // All generic skills are cleared before the four slots are recreated, each family
            // created just before its skill is added.
            Skills.ClearGenericSkills(bodyPrefab);

            // Savia, the passive
            SkillLocator locator = bodyPrefab.GetComponent<SkillLocator>();
            // The passive is only a display entry on the SkillLocator and not a GenericSkill, so
            // it takes no slot.
            locator.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = HASHIRAMA_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = HASHIRAMA_PREFIX + "PASSIVE_DESCRIPTION",
                icon = assetBundle.LoadAsset<Sprite>("texHashiramaPassiveIcon")
            };

            // Mokuton: a 4-step combo.
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary, false);
            // Built with the positional SkillDefInfo constructor, which names the Weapon machine
            // directly.
            SteppedSkillDef primarySkillDef = Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo
                (
                    "HashiramaMokuton",
                    HASHIRAMA_PREFIX + "PRIMARY_NAME",
                    HASHIRAMA_PREFIX + "PRIMARY_DESCRIPTION",
                    assetBundle.LoadAsset<Sprite>("texHashiramaPrimaryIcon"),
                    new SerializableEntityStateType(typeof(SkillStates.MokutonPrimary)),
                    "Weapon",
                    true
                ));
            // The four combo steps cycle in order, and the 0.6 second grace is how long a pause
            // can last before the combo starts over.
            primarySkillDef.stepCount = 4;
            primarySkillDef.stepGraceDuration = 0.6f;
            Skills.AddPrimarySkills(bodyPrefab, primarySkillDef);

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary, false);
            // mustKeyPress is false, so holding the button keeps firing it whenever a stock is
            // ready. It does not stop sprinting either.
            Skills.AddSecondarySkills(bodyPrefab,
                Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "HashiramaWoodDragon",
                    skillNameToken = HASHIRAMA_PREFIX + "SECONDARY_NAME",
                    skillDescriptionToken = HASHIRAMA_PREFIX + "SECONDARY_DESCRIPTION",
                    skillIcon = assetBundle.LoadAsset<Sprite>("texHashiramaSecondaryIcon"),

                    activationState = new SerializableEntityStateType(typeof(SkillStates.WoodDragon)),
                    activationStateMachineName = "Weapon",
                    interruptPriority = InterruptPriority.Skill,

                    baseRechargeInterval = HashiramaStaticValues.dragonCooldown,
                    baseMaxStock = 1,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    mustKeyPress = false,

                    isCombatSkill = true,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = false,

                    keywordTokens = new string[] { HASHIRAMA_PREFIX + "KEYWORD_BIND" }
                }));

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility, false);
            // Runs on the Body machine, not Weapon, so it can overlap a Weapon skill. It needs a
            // fresh key press and is not counted as a combat skill.
            Skills.AddUtilitySkills(bodyPrefab,
                Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "HashiramaCatapultTree",
                    skillNameToken = HASHIRAMA_PREFIX + "UTILITY_NAME",
                    skillDescriptionToken = HASHIRAMA_PREFIX + "UTILITY_DESCRIPTION",
                    skillIcon = assetBundle.LoadAsset<Sprite>("texHashiramaUtilityIcon"),

                    activationState = new SerializableEntityStateType(typeof(SkillStates.CatapultTree)),
                    activationStateMachineName = "Body",
                    interruptPriority = InterruptPriority.PrioritySkill,

                    baseRechargeInterval = HashiramaStaticValues.launchCooldown,
                    baseMaxStock = 1,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    mustKeyPress = true,

                    isCombatSkill = false,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = false,

                    keywordTokens = new string[] { HASHIRAMA_PREFIX + "KEYWORD_BIND" }
                }));

            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special, false);
            // Of the four slots, only this skill cancels sprinting when it starts. Like the
            // utility, it needs a fresh key press and uses PrioritySkill interrupt priority.
            Skills.AddSpecialSkills(bodyPrefab,
                Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "HashiramaJukaiKotan",
                    skillNameToken = HASHIRAMA_PREFIX + "SPECIAL_NAME",
                    skillDescriptionToken = HASHIRAMA_PREFIX + "SPECIAL_DESCRIPTION",
                    skillIcon = assetBundle.LoadAsset<Sprite>("texHashiramaSpecialIcon"),

                    activationState = new SerializableEntityStateType(typeof(SkillStates.JukaiKotan)),
                    activationStateMachineName = "Weapon",
                    interruptPriority = InterruptPriority.PrioritySkill,

                    baseRechargeInterval = HashiramaStaticValues.forestCooldown,
                    baseMaxStock = 1,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    mustKeyPress = true,

                    isCombatSkill = true,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = true,

                    keywordTokens = new string[] { HASHIRAMA_PREFIX + "KEYWORD_BIND" }
                }));
        }

        public override void InitializeSkins()
        {
            // The skins get both the prefab model and the display, plus the main skin icon from
            // the bundle.
            HashiramaSkins.Init(prefabCharacterModel, displayPrefab, assetBundle.LoadAsset<Sprite>("texMainSkin"));
        }

        //Create a master for this character if you are using monster mode or summons.
        public override void InitializeCharacterMaster()
        {
            // The AI master is created under masterName and is tied to this body prefab.
            HashiramaAI.Init(bodyPrefab, masterName);
        }

        private void AddHooks()
        {
            // Gameplay hooks for sap, binding, bonds and forms, registered once during character
            // setup.
            Components.Savia.Init();
            Components.Binding.Init();
            Bonds.HashiramaKizuna.Init();
            Bonds.HashiramaGift.Init();
            HashiramaForms.AddHooks();

            // The damage meter: which bodies are his, how his hits are tagged, and his state per line.
            DamageMeter.Init("Hashirama", IsHashirama);
            // His hits are told apart in the meter by the damage tag from HashiramaDamage.
            DamageMeter.tag = HashiramaDamage.Tag;
            // For example, a body with 3 sap stacks in form stage 1 gives ", sap 3, Wood Golem".
            // Any other stage gives ", Sage Mode", and outside a form it gives just ", sap 3".
            DamageMeter.bodyNote = delegate (CharacterBody body)
            {
                return ", sap " + body.GetBuffCount(HashiramaBuffs.saviaBuff).ToString()
                    + (HashiramaForms.IsIn(body) ? (HashiramaForms.Stage(body) == 1 ? ", Wood Golem" : ", Sage Mode") : "");
            };

            // A brief freeze on hits he deals.
            Modules.HitStop.Init(IsHashirama);
        }
    }
}

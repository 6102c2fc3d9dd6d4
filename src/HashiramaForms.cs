/*
 * Sets up a two-phase transformation for the Hashirama body. Init creates the config key, two
 * hidden buffs, eight skill definitions and their entity states, packs them with per-phase
 * callbacks into a FormDefinition and registers it with FormController, which then runs entering,
 * draining and leaving. Stage picks the phase from mastery level: phase 0 is Sage Mode with its
 * skills and camera, and phase 1 is the golem with its own skills, renderer, armor and camera.
 * AddHooks subscribes the kill and stat hooks: kills fill the gauge and the form buff grants
 * armor. Init is expected to run first, because the callbacks read the fields it fills.
 */
using System;
using BepInEx.Configuration;
using EntityStates;
using HashiramaMod.Forms;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.Components;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama
{
    public static class HashiramaForms
    {
        /// <summary>
        /// Built once in Init and handed to FormController.Register. Every per-body form behaviour
        /// is driven through the delegates and arrays stored here.
        /// </summary>
        public static FormDefinition definition;

        /// <summary>
        /// Presence of this buff is what IsIn and the armor hook treat as being in the form. It
        /// cannot stack, so a body either has it or not.
        /// </summary>
        public static BuffDef formBuff;

        /// <summary>
        /// Stackable, so the stack count can carry a quantity. It is given to the definition as the
        /// gauge buff.
        /// </summary>
        public static BuffDef gaugeBuff;

        /// <summary>
        /// Bound from config in Init with X as the default. The definition stores the same entry.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> key;

        /// <summary>
        /// The four fields from here are the phase 0 skill set, and the four after them are the
        /// phase 1 set. phaseSkills in Init keeps that order: primary, secondary, utility, special.
        /// </summary>
        public static SkillDef sageSwords;

        public static SkillDef torii;

        public static SkillDef dome;

        public static SkillDef thousandArms;

        public static SkillDef golemFists;

        public static SkillDef spears;

        public static SkillDef golemCharge;

        public static SkillDef buddha;

        /// <summary>
        /// One renderer name. It is shown only in phase 1 through formSkinRenderers, although
        /// formRenderers receives it for both phases.
        /// </summary>
        public static readonly string[] golemRenderers = new string[1]
        {
            "HashiramaGolem"
        };

        /// <summary>
        /// Kept so the local functions in CreateSkills can load icons. Init assigns it before
        /// calling CreateSkills, otherwise LoadAsset would run on null.
        /// </summary>
        private static AssetBundle bundle;

        public static void Init(AssetBundle assetBundle, string bodyName)
        {
            bundle = assetBundle;
            // Bound under the "Transformation" section, so players can rebind the key without code
            // changes.
            key = global::HashiramaMod.Modules.Config.BindAndOptions("Transformation", "Form key", new KeyboardShortcut(KeyCode.X), "The key that enters Sage Mode (the Wood Golem from mastery level 20) once its gauge holds a quarter, and leaves it", false);
            Color color = new Color(0.55f, 0.85f, 0.35f);
            Sprite sprite = assetBundle.LoadAsset<Sprite>("texHashiramaSageIcon");
            formBuff = global::HashiramaMod.Modules.Content.CreateAndAddBuff("HashiramaForm", sprite, color, canStack: false, isDebuff: false);
            // Both buffs are hidden, so they do not appear in the buff bar. The form is shown
            // through its own visuals instead.
            formBuff.isHidden = true;
            gaugeBuff = global::HashiramaMod.Modules.Content.CreateAndAddBuff("HashiramaFormGauge", null, color, canStack: true, isDebuff: false);
            gaugeBuff.isHidden = true;
            // Skills must exist before the definition is built, because the initializer copies the
            // current field values. Moving these calls below it would store null skills.
            CreateSkills();
            AddStates();
            // phasePower and phaseSkills are indexed by the value Stage returns. primary through
            // special repeat the phase 0 entries.
            definition = new FormDefinition
            {
                bodyName = bodyName,
                formBuff = formBuff,
                gaugeBuff = gaugeBuff,
                gaugeMax = HashiramaStaticValues.gaugeMax,
                enterThreshold = HashiramaStaticValues.enterThreshold,
                drainPerSecond = HashiramaStaticValues.drainPerSecond,
                power = HashiramaStaticValues.formPower,
                phasePower = new float[2] { HashiramaStaticValues.formPower, HashiramaStaticValues.golemFormPower },
                key = key,
                primary = sageSwords,
                secondary = torii,
                utility = dome,
                special = thousandArms,
                phaseOf = Stage,
                phaseSkills = new SkillDef[2][]
                {
                    new SkillDef[4] { sageSwords, torii, dome, thousandArms },
                    new SkillDef[4] { golemFists, spears, golemCharge, buddha }
                },
                formRenderers = golemRenderers,
                formSkinRenderers = delegate(CharacterBody body)
                {
                    // A fresh empty array is returned in phase 0, so Sage Mode shows no extra
                    // renderer.
                    return (Stage(body) == 1) ? golemRenderers : new string[0];
                },
                normalRenderers = new string[0],
                animatorParameter = "Golem",
                animatorValueOf = (CharacterBody body) => (Stage(body) == 1) ? 1f : (-1f),
                cameraOf = delegate(CharacterBody body)
                {
                    // Phase 1 raises the camera pivot to 1.2 and uses golemCameraDistance with 4.6
                    // as the second value. Phase 0 sits 11 units back at height 0.2 with 1.7.
                    return (Stage(body) == 1) ? new ValueTuple<Vector3, float>(new Vector3(0f, 1.2f, HashiramaStaticValues.golemCameraDistance), 4.6f) : new ValueTuple<Vector3, float>(new Vector3(0f, 0.2f, -11f), 1.7f);
                },
                nameToken = "QUANENIA_HASHIRAMA_SAGE_NAME",
                descriptionToken = "QUANENIA_HASHIRAMA_SAGE_DESCRIPTION",
                icon = sprite,
                phaseIcons = new Sprite[2]
                {
                    sprite,
                    assetBundle.LoadAsset<Sprite>("texHashiramaGolemIcon")
                },
                color = color,
                enterState = () => new FormEnter(),
                exitState = () => new FormExit(),
                onServerExit = OnServerExit,
                onServerLeftover = OnServerLeftover,
                onVisuals = OnVisuals,
                onPhaseChanged = OnPhaseChanged
            };
            // Registration comes last, once every field of the definition is filled in.
            FormController.Register(definition);
            global::HashiramaMod.Forms.FormMastery.Init();
        }

        /// <summary>
        /// Event subscriptions use +=, so calling this twice would double both the gauge gained per
        /// kill and the armor bonus.
        /// </summary>
        public static void AddHooks()
        {
            FormHud.Init();
            global::HashiramaMod.Forms.FormMastery.AddHooks();
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
        }

        /// <summary>
        /// Returns only 0 or 1. A level equal to golemLevel already gives 1. Because mastery is
        /// read on each call, a body that reaches the level while transformed switches phase
        /// without re-entering.
        /// </summary>
        public static int Stage(CharacterBody body)
        {
            return (global::HashiramaMod.Forms.FormMastery.Level(body) >= HashiramaStaticValues.golemLevel) ? 1 : 0;
        }

        /// <summary>
        /// Returns false for a null body, and also before Init has created formBuff.
        /// </summary>
        public static bool IsIn(CharacterBody body)
        {
            if (body && formBuff)
            {
                return body.HasBuff(formBuff);
            }
            return false;
        }

        /// <summary>
        /// Tests FormController.Shown rather than the buff, so this follows what is displayed. It
        /// can therefore differ from IsIn.
        /// </summary>
        public static bool IsGolem(CharacterBody body)
        {
            if (body && FormController.Shown(body))
            {
                return Stage(body) == 1;
            }
            return false;
        }

        public static bool IsSage(CharacterBody body)
        {
            if (body && FormController.Shown(body))
            {
                return Stage(body) == 0;
            }
            return false;
        }

        private static void OnCharacterDeath(DamageReport report)
        {
            // The gauge is only changed on the server, and only for kills credited to a Hashirama
            // attacker. Deaths with no attacker body fail IsHashirama.
            if (NetworkServer.active && report != null && HashiramaSurvivor.IsHashirama(report.attackerBody))
            {
                FormGauge.Add(report.attackerBody, HashiramaStaticValues.gaugePerKill);
            }
        }

        private static void OnServerExit(CharacterBody body)
        {
            FormGauge formGauge = FormGauge.Of(body);
            // The spent-cells timed buff is applied only when the gauge is practically empty (0.01
            // or less) and the body is still alive. Any remaining gauge is handled by
            // OnServerLeftover instead.
            if (formGauge && formGauge.value <= 0.01f && body.healthComponent && body.healthComponent.alive && HashiramaBuffs.cellsSpentBuff)
            {
                body.AddTimedBuff(HashiramaBuffs.cellsSpentBuff, HashiramaStaticValues.cellsSpentDuration);
            }
        }

        private static void OnServerLeftover(CharacterBody body, float left)
        {
            // Converts leftover gauge into Savia at half of one hundred times the amount, rounded
            // down. For example, 0.1337 of the gauge left gives 6.
            Savia.Give(body, Mathf.FloorToInt(left * HashiramaStaticValues.gaugeMax / HashiramaStaticValues.leftoverPerSavia));
        }

        private static void OnVisuals(CharacterBody body, Transform model, bool on)
        {
            // A missing model or a model without FormLook just skips the look change. The burst
            // effect below can still play.
            FormLook look = (model ? model.GetComponent<FormLook>() : null);
            if (look)
            {
                look.Show(on, Stage(body));
            }
            // No burst plays on a dead body, so a form that ends on death stays quiet. With
            // transmit false the effect spawns only locally, which assumes each client runs this
            // callback itself. Scale is 3.5 for the golem and 1.8 for Sage Mode.
            if (body && body.healthComponent && body.healthComponent.alive && HashiramaAssets.formBurst)
            {
                EffectManager.SpawnEffect(HashiramaAssets.formBurst, new EffectData
                {
                    origin = body.footPosition,
                    scale = ((Stage(body) == 1) ? 3.5f : 1.8f)
                }, transmit: false);
            }
        }

        /// <summary>
        /// Runs on a phase switch and always forces the look on for the new stage. Unlike OnVisuals
        /// there is no alive check, and body is used without a null test.
        /// </summary>
        private static void OnPhaseChanged(CharacterBody body, Transform model, int stage)
        {
            FormLook look = (model ? model.GetComponent<FormLook>() : null);
            if (look)
            {
                look.Show(on: true, stage);
            }
            if (HashiramaAssets.formBurst)
            {
                EffectManager.SpawnEffect(HashiramaAssets.formBurst, new EffectData
                {
                    origin = body.footPosition,
                    scale = 3.5f
                }, transmit: false);
            }
            // Sound and voice line play even when FormLook or the burst asset is missing.
            Util.PlaySound(HashiramaSounds.golemRise, body.gameObject);
            StormVoice.Say(body.gameObject, HashiramaVoiceLines.Golem, 1f, ooc: true);
        }

        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (IsIn(sender))
            {
                // Armor is added only while the form buff is present. Its size depends on the
                // current phase, so reaching golemLevel mid-form changes it on the next stat
                // recalculation.
                args.armorAdd += ((Stage(sender) == 1) ? HashiramaStaticValues.golemArmor : HashiramaStaticValues.sageArmor);
            }
        }

        private static void CreateSkills()
        {
            // Every name and description token is built as prefix plus token plus "_NAME" or
            // "_DESCRIPTION".
            string prefix = "QUANENIA_HASHIRAMA_";
            // Makes a combo primary that cycles through steps entries. The step counter resets if
            // the skill is not used again within 0.7 seconds.
            SteppedSkillDef Stepped(string name, string token, string icon, Type state, int steps)
            {
                SlotSteppedSkillDef slotSteppedSkillDef = global::HashiramaMod.Modules.Skills.CreateSkillDef<SlotSteppedSkillDef>(new SkillDefInfo(name, prefix + token + "_NAME", prefix + token + "_DESCRIPTION", bundle.LoadAsset<Sprite>(icon), new SerializableEntityStateType(state), "Weapon", isCombatSkill: true));
                slotSteppedSkillDef.stepCount = steps;
                slotSteppedSkillDef.stepGraceDuration = 0.7f;
                return slotSteppedSkillDef;
            }
            // Makes a single-charge skill with the given cooldown. It requires a fresh key press,
            // and it neither stops nor is stopped by sprinting.
            SkillDef Jutsu(string name, string token, string icon, Type state, float cooldown, string machine, InterruptPriority priority)
            {
                return global::HashiramaMod.Modules.Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = name,
                    skillNameToken = (prefix + token + "_NAME"),
                    skillDescriptionToken = (prefix + token + "_DESCRIPTION"),
                    skillIcon = bundle.LoadAsset<Sprite>(icon),
                    activationState = new SerializableEntityStateType(state),
                    activationStateMachineName = machine,
                    interruptPriority = priority,
                    baseRechargeInterval = cooldown,
                    baseMaxStock = 1,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    isCombatSkill = true,
                    mustKeyPress = true,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = false
                });
            }
            sageSwords = Stepped("HashiramaSageSwords", "SAGE_PRIMARY", "texHashiramaSagePrimaryIcon", typeof(SagePrimary), 4);
            torii = Jutsu("HashiramaToriiVolley", "SAGE_SECONDARY", "texHashiramaSageSecondaryIcon", typeof(ToriiVolley), HashiramaStaticValues.toriiCooldown, "Weapon", InterruptPriority.Skill);
            dome = Jutsu("HashiramaWoodDome", "SAGE_UTILITY", "texHashiramaSageUtilityIcon", typeof(WoodDome), HashiramaStaticValues.domeCooldown, "Weapon", InterruptPriority.PrioritySkill);
            thousandArms = Jutsu("HashiramaFlowerWorld", "SAGE_SPECIAL", "texHashiramaSageSpecialIcon", typeof(FlowerWorld), HashiramaStaticValues.flowerCooldown, "Weapon", InterruptPriority.PrioritySkill);
            golemFists = Stepped("HashiramaGolemFists", "GOLEM_PRIMARY", "texHashiramaGolemPrimaryIcon", typeof(GolemPrimary), 4);
            spears = Jutsu("HashiramaGolemSpears", "GOLEM_SECONDARY", "texHashiramaGolemSecondaryIcon", typeof(GolemSpears), HashiramaStaticValues.spearCooldown, "Weapon", InterruptPriority.Skill);
            // Unlike the other skills, the charge runs on the "Body" state machine, so it does not
            // occupy the "Weapon" machine that the rest use.
            golemCharge = Jutsu("HashiramaGolemCharge", "GOLEM_UTILITY", "texHashiramaGolemUtilityIcon", typeof(GolemCharge), HashiramaStaticValues.chargeCooldown, "Body", InterruptPriority.PrioritySkill);
            buddha = Jutsu("HashiramaTopBuddha", "GOLEM_SPECIAL", "texHashiramaGolemSpecialIcon", typeof(TopBuddha), HashiramaStaticValues.buddhaCooldown, "Weapon", InterruptPriority.PrioritySkill);
        }

        private static void AddStates()
        {
            // Besides the seven activation states named by the skills, this list registers
            // SageSwing, SageAirSwing, WoodDomeBurst and GolemSwing, which no SkillDef here names.
            // Any state entered at runtime needs registering here.
            Type[] states = new Type[14]
            {
                typeof(FormEnter),
                typeof(FormExit),
                typeof(SagePrimary),
                typeof(SageSwing),
                typeof(SageAirSwing),
                typeof(ToriiVolley),
                typeof(WoodDome),
                typeof(WoodDomeBurst),
                typeof(FlowerWorld),
                typeof(GolemPrimary),
                typeof(GolemSwing),
                typeof(GolemSpears),
                typeof(GolemCharge),
                typeof(TopBuddha)
            };
            foreach (Type type in states)
            {
                global::HashiramaMod.Modules.Content.AddEntityState(type);
            }
        }
    }
}

/*
 * Each body gets one of these components, and it finds its form by matching the body's catalog
 * index against the registered definitions. On the local player's body, the key press caught in
 * Update is acted on in FixedUpdate, which sets the definition's enter or exit state on the "Body"
 * machine. On the server, the form buff is the real in-form flag: FixedUpdate drains the gauge
 * while the buff is on, and ends the form when the body dies. ShowNow and PhaseCheck change the
 * look through Apply, which handles skills, renderers, the animator float and the camera, all for
 * the current phase. FormHud scans the static instances list, and the stat hook reads Power.
 */
using System.Collections.Generic;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Forms
{
    // The form on one body. The local player's key enters once the gauge holds the threshold and
    // leaves again; a dry gauge leaves too. The server drains the gauge and keeps the form buff;
    // every instance shows the look and swaps the skills.
    public class FormController : MonoBehaviour
    {
        /// <summary>
        /// Shared by every body; Definition() scans it without breaking, so when two definitions
        /// name the same body, the one registered last wins.
        /// </summary>
        private static readonly List<FormDefinition> definitions = new List<FormDefinition>();
        /// <summary>
        /// Kept by OnEnable and OnDisable, so it holds only enabled controllers; FormHud scans it
        /// for the local player's body.
        /// </summary>
        internal static readonly List<FormController> instances = new List<FormController>();

        /// <summary>
        /// Used as the blend time both when the form camera is added and when it is removed.
        /// </summary>
        private const float cameraBlend = 0.5f;

        internal CharacterBody body;
        internal FormDefinition definition;
        internal bool shown;
        /// <summary>
        /// The phase the current skills were applied for; PhaseCheck compares against it to spot a
        /// change.
        /// </summary>
        private int phase;
        private bool pressed;
        /// <summary>
        /// Once set while shown, this stays set, so an exit that cannot start yet (a form state
        /// still running) is retried every step; it is cleared whenever the form is not shown.
        /// </summary>
        private bool leaving;
        /// <summary>
        /// Kept per slot so the same SkillDefs can be unset with the same source later.
        /// </summary>
        private SkillDef[] overrides;
        private CameraTargetParams.CameraParamsOverrideHandle cameraHandle;

        public static void Register(FormDefinition definition)
        {
            // The stat hook is subscribed with the first definition only, so it runs once per
            // recalculation however many forms are registered.
            if (definitions.Count == 0)
                RecalculateStatsAPI.GetStatCoefficients += OnGetStatCoefficients;
            definitions.Add(definition);
        }

        public static bool Shown(CharacterBody body)
        {
            FormController controller = body ? body.GetComponent<FormController>() : null;
            return controller && controller.shown;
        }

        // Runs on every instance, so each one sees the form come and go.
        public static void ShowNow(GameObject body, bool on)
        {
            FormController controller = body ? body.GetComponent<FormController>() : null;
            if (controller && controller.Definition() != null)
                controller.Show(on);
        }

        public static void ServerEnter(CharacterBody body)
        {
            FormDefinition definition = DefinitionOf(body);
            // The buff is added only on the server and only once, so a repeated enter does not
            // stack it.
            if (!NetworkServer.active || definition == null || !definition.formBuff || body.HasBuff(definition.formBuff))
                return;
            body.AddBuff(definition.formBuff);
        }

        // The form ends: onServerExit sees the gauge as it is (dry or not), then what is left goes
        // to onServerLeftover as a fraction of gaugeMax and the gauge empties.
        public static void ServerExit(CharacterBody body)
        {
            FormDefinition definition = DefinitionOf(body);
            // Only a body that actually holds the buff goes on, so a second call, such as after
            // the death path below, returns here.
            if (!NetworkServer.active || definition == null || !definition.formBuff || !body.HasBuff(definition.formBuff))
                return;
            body.RemoveBuff(definition.formBuff);
            definition.onServerExit?.Invoke(body);
            FormGauge gauge = FormGauge.Of(body);
            if (!gauge)
                return;
            // A dry gauge skips the leftover callback; for example, with gaugeMax 100 and 25 left,
            // onServerLeftover gets 0.25.
            if (gauge.value > 0f && definition.gaugeMax > 0f)
                definition.onServerLeftover?.Invoke(body, gauge.value / definition.gaugeMax);
            gauge.Set(0f);
        }

        internal static FormDefinition DefinitionOf(CharacterBody body)
        {
            FormController controller = body ? body.GetComponent<FormController>() : null;
            return controller ? controller.Definition() : null;
        }

        internal static void PhaseCheck(CharacterBody body)
        {
            FormController controller = body ? body.GetComponent<FormController>() : null;
            if (!controller || !controller.shown)
                return;
            // Nothing happens while not shown; a phase change re-applies the whole look so the new
            // phase's skills, renderers and camera take over.
            int now = controller.PhaseOf();
            if (now == controller.phase)
                return;
            controller.phase = now;
            controller.Apply(true);
            controller.definition.onPhaseChanged?.Invoke(body, controller.Model(), now);
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            // Read and Set both need a gauge on the same object, so one is added here if the
            // prefab has none.
            if (!GetComponent<FormGauge>())
                gameObject.AddComponent<FormGauge>();
        }

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }

        private void Start()
        {
            // The form's renderers stay hidden until the form shows.
            if (Definition() != null)
                ShowRenderers(false);
        }

        // The key is read every frame and acted on in the next fixed step.
        private void Update()
        {
            // A press between two fixed steps stays latched until FixedUpdate clears it, so
            // several frames of holding count as a single press.
            if (Definition() != null && LocalPlayer() && definition.key != null && definition.key.Value.IsDown())
                pressed = true;
        }

        private void FixedUpdate()
        {
            if (Definition() == null)
                return;

            // At a drainPerSecond of 5 and a 0.02 s fixed step, this takes 0.1 per step; Set
            // clamps at 0.
            if (NetworkServer.active && definition.formBuff && body.HasBuff(definition.formBuff))
            {
                FormGauge gauge = FormGauge.Of(body);
                if (gauge)
                    gauge.Set(gauge.value - definition.drainPerSecond * Time.fixedDeltaTime);
            }

            // A dead body runs no exit state, so the server ends its form where it fell.
            if (NetworkServer.active && shown && !(body.healthComponent && body.healthComponent.alive))
            {
                // The look is hidden first, and then ServerExit drops the buff and reports the
                // leftover gauge.
                ShowNow(gameObject, false);
                ServerExit(body);
            }

            // Bodies that are not the local player's, or are dead, throw away any latched press.
            if (!LocalPlayer() || !body.healthComponent || !body.healthComponent.alive)
            {
                pressed = false;
                return;
            }

            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, "Body");
            if (!shown)
            {
                leaving = false;
                // On a client, Read returns the rounded-up buff stacks: a server value of 49.2
                // reads as 50 there, so a threshold of 50 passes on the client but not on the
                // server.
                if (pressed && machine && definition.enterState != null && FormGauge.Read(body) >= definition.enterThreshold)
                    machine.SetInterruptState(definition.enterState(), InterruptPriority.PrioritySkill);
            }
            else
            {
                leaving |= pressed || FormGauge.Read(body) <= 0f;
                // The exit waits until no IFormState runs on any machine of the body, so it never
                // interrupts the entry or another form state.
                if (leaving && machine && definition.exitState != null && !FormStateRunning())
                    machine.SetInterruptState(definition.exitState(), InterruptPriority.PrioritySkill);
            }
            pressed = false;
        }

        private FormDefinition Definition()
        {
            // The definition is looked up lazily and cached once found; a body without a catalog
            // index, or without a match, stays null and is looked up again on every call.
            if (definition == null && body)
            {
                foreach (FormDefinition candidate in definitions)
                {
                    if (body.bodyIndex != BodyIndex.None && BodyCatalog.FindBodyIndex(candidate.bodyName) == body.bodyIndex)
                        definition = candidate;
                }
            }
            return definition;
        }

        // The form is steered from the body the local player controls.
        private bool LocalPlayer()
        {
            return body && body.hasEffectiveAuthority && body.isPlayerControlled;
        }

        private bool FormStateRunning()
        {
            foreach (EntityStateMachine machine in GetComponentsInChildren<EntityStateMachine>())
            {
                if (machine.state is IFormState)
                    return true;
            }
            return false;
        }

        private int PhaseOf()
        {
            return definition.phaseOf != null ? definition.phaseOf(body) : 0;
        }

        internal float Power()
        {
            float[] powers = definition.phasePower;
            int at = PhaseOf();
            // The phase's entry wins when phasePower covers it: with phasePower {1.5, 2}, phase 1
            // gives 2, while phase 3 or a null array falls back to power.
            return powers != null && at >= 0 && at < powers.Length ? powers[at] : definition.power;
        }

        private Transform Model()
        {
            return body.modelLocator ? body.modelLocator.modelTransform : null;
        }

        private void Show(bool on)
        {
            // Repeated calls with the same state do nothing, so ShowNow can run on every instance
            // without reapplying the look.
            if (on == shown)
                return;
            shown = on;
            // The phase is read before Apply so that SwapSkills picks the row for the current
            // phase.
            phase = PhaseOf();
            Apply(on);
            definition.onVisuals?.Invoke(body, Model(), on);
        }

        // Skills, renderers, the animator float and the camera for the form (on) or without it.
        private void Apply(bool on)
        {
            SwapSkills(on);
            ShowRenderers(on);
            Transform model = Model();
            Animator animator = model ? model.GetComponent<Animator>() : null;
            if (animator && !string.IsNullOrEmpty(definition.animatorParameter))
                animator.SetFloat(definition.animatorParameter, on && definition.animatorValueOf != null ? definition.animatorValueOf(body) : 0f);
            SetCamera(on);
        }

        private void SwapSkills(bool on)
        {
            SkillLocator locator = body.skillLocator;
            if (!locator)
                return;
            GenericSkill[] slots = { locator.primary, locator.secondary, locator.utility, locator.special };
            for (int i = 0; i < slots.Length; i++)
            {
                // The previous overrides are undone first, with the same source and SkillDef they
                // were set with; otherwise a phase change would stack replacements.
                if (overrides != null && overrides[i] && slots[i])
                    slots[i].UnsetSkillOverride(this, overrides[i], GenericSkill.SkillOverridePriority.Replacement);
            }
            overrides = null;

            SkillDef[][] table = definition.phaseSkills;
            // Leaving the form, or a phase with no row, leaves the base skills in place.
            if (!on || table == null || phase < 0 || phase >= table.Length || table[phase] == null)
                return;
            overrides = new SkillDef[slots.Length];
            // A row shorter than four entries, or with null entries, leaves those slots on their
            // base skills.
            for (int i = 0; i < slots.Length && i < table[phase].Length; i++)
            {
                overrides[i] = table[phase][i];
                if (overrides[i] && slots[i])
                    slots[i].SetSkillOverride(this, overrides[i], GenericSkill.SkillOverridePriority.Replacement);
            }
        }

        private void ShowRenderers(bool on)
        {
            Transform model = Model();
            ChildLocator children = model ? model.GetComponent<ChildLocator>() : null;
            if (!children)
                return;
            // In form, only the names the skin function returns are turned on; the other
            // formRenderers are hidden. Out of form, every form renderer is hidden and every
            // normal one is shown.
            string[] wanted = on && definition.formSkinRenderers != null ? definition.formSkinRenderers(body) : definition.formRenderers;
            foreach (string name in definition.formRenderers ?? new string[0])
                SetActive(children, name, on && System.Array.IndexOf(wanted, name) >= 0);
            foreach (string name in definition.normalRenderers ?? new string[0])
                SetActive(children, name, !on);
        }

        private static void SetActive(ChildLocator children, string name, bool active)
        {
            Transform child = children.FindChild(name);
            if (child)
                child.gameObject.SetActive(active);
        }

        private void SetCamera(bool on)
        {
            CameraTargetParams camera = GetComponent<CameraTargetParams>();
            if (!camera)
                return;
            // The old override is dropped before a new one is added, so repeated Apply(true) calls
            // on phase changes do not pile up camera overrides.
            if (cameraHandle.isValid)
                cameraHandle = camera.RemoveParamsOverride(cameraHandle, cameraBlend);
            if (!on || definition.cameraOf == null)
                return;
            (Vector3 position, float pivot) = definition.cameraOf(body);
            cameraHandle = camera.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
            {
                cameraParamsData = new CharacterCameraParamsData
                {
                    idealLocalCameraPos = position,
                    pivotVerticalOffset = pivot
                },
                priority = 0.5f
            }, cameraBlend);
        }

        // The form's power multiplies damage while the form buff is on (armour is the kit's own).
        private static void OnGetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            FormController controller = sender ? sender.GetComponent<FormController>() : null;
            FormDefinition definition = controller ? controller.Definition() : null;
            if (definition != null && definition.formBuff && sender.HasBuff(definition.formBuff))
                args.damageMultAdd += controller.Power() - 1f;
        }
    }
}

using System;
using BepInEx.Configuration;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace HashiramaMod.Forms
{
    // One transformation: its gauge, its key, its skills per phase, its look and its callbacks.
    public class FormDefinition
    {
        public string bodyName;

        // formBuff marks the form on the server; gaugeBuff's stacks carry the gauge to clients.
        public BuffDef formBuff;
        public BuffDef gaugeBuff;

        public float gaugeMax;
        public float enterThreshold;
        public float drainPerSecond;

        // The damage multiplier in form; phasePower, when it has an entry for the phase, wins.
        public float power;
        public float[] phasePower;

        public ConfigEntry<KeyboardShortcut> key;

        // The form's own skills (those of the first phase).
        public SkillDef primary;
        public SkillDef secondary;
        public SkillDef utility;
        public SkillDef special;

        // The phase indexes phaseSkills (primary, secondary, utility, special), phasePower and
        // phaseIcons.
        public Func<CharacterBody, int> phaseOf;
        public SkillDef[][] phaseSkills;

        // Child names on the model's ChildLocator: every renderer the form may show, those it
        // shows for a body, and those hidden while in form.
        public string[] formRenderers;
        public Func<CharacterBody, string[]> formSkinRenderers;
        public string[] normalRenderers;

        // An animator float: animatorValueOf in form, 0 out of it.
        public string animatorParameter;
        public Func<CharacterBody, float> animatorValueOf;

        // The camera in form: the ideal local camera position and the pivot's vertical offset.
        public Func<CharacterBody, (Vector3, float)> cameraOf;

        public string nameToken;
        public string descriptionToken;
        public Sprite icon;
        public Sprite[] phaseIcons;
        public Color color;

        // Set on the body's "Body" machine to enter and to leave.
        public Func<EntityState> enterState;
        public Func<EntityState> exitState;

        public Action<CharacterBody> onServerExit;
        // The gauge left at the exit, as a fraction of gaugeMax.
        public Action<CharacterBody, float> onServerLeftover;
        public Action<CharacterBody, Transform, bool> onVisuals;
        public Action<CharacterBody, Transform, int> onPhaseChanged;
    }
}

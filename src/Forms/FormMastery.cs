using RoR2;
using UnityEngine;

namespace HashiramaMod.Forms
{
    // The mastery level that picks a form's phase: the body's own level, so the golem comes at
    // level 20 as the tokens say.
    public static class FormMastery
    {
        public static void Init()
        {
            // Nothing to build at load: the level lives on the body.
        }

        public static void AddHooks()
        {
            // A level-up may move a body in form to its next phase at once.
            GlobalEventManager.onCharacterLevelUp += FormController.PhaseCheck;
        }

        public static int Level(CharacterBody body)
        {
            return body ? Mathf.FloorToInt(body.level) : 0;
        }
    }
}

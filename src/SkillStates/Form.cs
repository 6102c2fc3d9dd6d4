/*
 * FormEnter and FormExit switch the body into and out of a form, with HashiramaForms.Stage
 * choosing the golem look (stage 1) or the sage look (any other stage). FormEnter holds the body
 * nearly still under invincibility while the rise plays, then shows the form partway through. At
 * that point the server also calls FormController.ServerEnter, and the authority returns to Main
 * once the rise ends. FormExit hides the form at once, undoes it on the server, leaves leaves
 * behind for the golem and returns to Main after exitDuration.
 */
using EntityStates;
using HashiramaMod.Forms;
using HashiramaMod.Modules;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    /// <summary>Enters a form: the rise plays, the form shows partway through, then Main.</summary>
    public class FormEnter : BaseState
    {
        /// <summary>
        /// Fraction of duration after which the form appears; if enterDuration were 1 s, it would
        /// show at 0.3 s.
        /// </summary>
        const float showShare = 0.3f;

        /// <summary>
        /// Guards the one-time show and also decides how easily the state can be interrupted.
        /// </summary>
        bool shown;
        int stage;
        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            stage = HashiramaForms.Stage(characterBody);
            duration = HashiramaStaticValues.enterDuration;

            PlayCrossfade("FullBody, Override", stage == 1 ? "GolEnter" : "SageEnter", "Roll.playbackRate", duration, 0.05f);
            Util.PlaySound(stage == 1 ? HashiramaSounds.golemRise : HashiramaSounds.sage, gameObject);
            StormVoice.Say(gameObject, stage == 1 ? HashiramaVoiceLines.Golem : HashiramaVoiceLines.Sage, 1f, true);

            // Only the server grants buffs; the extra 0.2 s keeps the invincibility running past
            // the handoff to Main.
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, duration + 0.2f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority && characterMotor)
            {
                // On the authority, input is cancelled and horizontal speed halves every tick (10
                // becomes 5, then 2.5). Falling speed is capped at 3 m/s.
                characterMotor.moveDirection = Vector3.zero;
                Vector3 velocity = characterMotor.velocity;
                characterMotor.velocity = new Vector3(velocity.x * 0.5f, Mathf.Max(velocity.y, -3f), velocity.z * 0.5f);
            }

            // Runs once: ShowNow on every peer running the state, ServerEnter only on the server.
            if (!shown && fixedAge >= duration * showShare)
            {
                shown = true;
                FormController.ShowNow(gameObject, true);
                if (NetworkServer.active) FormController.ServerEnter(characterBody);
            }

            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Until the form is shown only death interrupts the rise; after that anything may.
            return shown ? InterruptPriority.Any : InterruptPriority.Death;
        }
    }

    /// <summary>The form coming apart; the golem leaves a burst of leaves behind.</summary>
    public class FormExit : BaseState
    {
        /// <summary>
        /// Seconds during which only PrioritySkill or higher may cut the exit short.
        /// </summary>
        const float minimumAge = 0.15f;

        public override void OnEnter()
        {
            base.OnEnter();
            // The stage is read before the exit calls below run.
            bool golem = HashiramaForms.Stage(characterBody) == 1;

            FormController.ShowNow(gameObject, false);
            if (NetworkServer.active) FormController.ServerExit(characterBody);

            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.1f);
            Util.PlaySound(golem ? HashiramaSounds.golemFade : HashiramaSounds.sage, gameObject);

            // Spawned locally without network transmission, 3 m above the feet at scale 4, and
            // only when the asset loaded.
            if (golem && HashiramaAssets.leafBurst)
                EffectManager.SpawnEffect(HashiramaAssets.leafBurst,
                    new EffectData { origin = characterBody.footPosition + Vector3.up * 3f, scale = 4f }, false);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= HashiramaStaticValues.exitDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return fixedAge < minimumAge ? InterruptPriority.PrioritySkill : InterruptPriority.Any;
        }
    }
}

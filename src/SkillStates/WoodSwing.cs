/*
 * Four-step ground combo. Each step takes its animation, burst timing, stake damage and duration
 * from per-step tables. At the burst it calls Stakes.Call with the step cast to Stakes.Kind. A
 * step whose melee damage is positive also gets one hit window around the burst; otherwise
 * WoodBlow's burst-only setup disables the base hitbox.
 */
using EntityStates;
using HashiramaMod.Modules.BaseStates;
using RoR2;
using R2API;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates {
    public class WoodSwing : WoodBlow {

        int step => Mathf.Clamp(swingIndex, 0, 3);

        public override void OnEnter() {
            hitboxGroupName = "WoodGroup";
            state = HashiramaAnimator.SwingStates[step];
            blowSound = step == 3 ? HashiramaSounds.swingHeavy : HashiramaSounds.swing;
            burstShare = HashiramaStaticValues.stakeShare[step];
            if (HashiramaStaticValues.meleeDamage[step] > 0f) {
                // The window starts 0.08 before the burst, never earlier than 0.05, and ends 0.12
                // after it; a share of 0.1 gives 0.05–0.22.
                windowStarts = new[] { Mathf.Max(0.05f, HashiramaStaticValues.stakeShare[step] - 0.08f) };
                windowEnds = new[] { HashiramaStaticValues.stakeShare[step] + 0.12f };
                windowDamage = new[] { HashiramaStaticValues.meleeDamage[step] };
            }
            procCoefficient = 1f;
            pushForce = 0f;
            bonusForce = Vector3.zero;
            baseDuration = HashiramaStaticValues.stakeDurations[step];
            // The finisher step stays uncancellable longer, until 0.72 of its duration.
            earlyExitPercentTime = step == 3 ? 0.72f : 0.6f;
            hitStopDuration = 0.03f;
            attackRecoil = 0.4f;
            hitHopVelocity = 0f;
            base.OnEnter();
            StartAimMode(duration + 0.3f);
            if (step == 3) HashiramaMod.Modules.StormVoice.Say(gameObject, HashiramaVoiceLines.Finisher, 0.5f);
            else HashiramaMod.Modules.StormVoice.Say(gameObject, HashiramaVoiceLines.Attack, 0.2f);
        }

        protected override void OnBurst() {
            // The cast makes step 0 a Stake, 1 a Branch, 2 a Tree and 3 a Cluster.
            if (Stakes.Call(this, characterBody, GetAimRay(),
                    HashiramaStaticValues.stakeDamage[step] * damageStat, RollCrit(), (Stakes.Kind)step))
                OnHitEnemyAuthority();
        }
    }
}

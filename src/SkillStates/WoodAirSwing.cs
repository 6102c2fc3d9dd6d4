/*
 * Two-step aerial swing. Each step opens one melee window around its burst share and, at the
 * burst, calls Stakes.Call with Stake for the first step and Branch for the second.
 */
using EntityStates;
using HashiramaMod.Modules.BaseStates;
using RoR2;
using R2API;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates {
    public class WoodAirSwing : WoodBlow {

        static readonly float[] shares = { 0.42f, 0.7f };
        /// <summary>
        /// Any swingIndex beyond 1 reuses the second step's values.
        /// </summary>
        int step => Mathf.Clamp(swingIndex, 0, 1);

        public override void OnEnter() {
            hitboxGroupName = "AirGroup";
            state = HashiramaAnimator.AirSwingStates[step];
            burstShare = shares[step];
            // The window spans 0.1 before to 0.12 after the burst: 0.32–0.54 of the duration for
            // step 0 and 0.6–0.82 for step 1.
            windowStarts = new[] { shares[step] - 0.1f };
            windowEnds = new[] { shares[step] + 0.12f };
            windowDamage = new[] { HashiramaStaticValues.airMeleeDamage };
            procCoefficient = 1f;
            pushForce = 0f;
            bonusForce = Vector3.zero;
            baseDuration = HashiramaStaticValues.airSwingDuration;
            earlyExitPercentTime = 0.75f;
            hitStopDuration = 0.03f;
            attackRecoil = 0.4f;
            hitHopVelocity = 7f;
            base.OnEnter();
            StartAimMode(duration + 0.3f);
        }

        protected override void OnBurst() {
            // WoodBlow invokes OnBurst only on authority.
            if (Stakes.Call(this, characterBody, GetAimRay(), HashiramaStaticValues.airStakeDamage * damageStat, RollCrit(),
                    step == 0 ? Stakes.Kind.Stake : Stakes.Kind.Branch))
                OnHitEnemyAuthority();
        }
    }
}

using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.Components;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    // The spawn intro: he stays hidden and untargetable until the screen is clear (or a
    // wait runs out), then turns to the camera while a forest grows around him, wave by
    // wave. Shortly after, he appears with a leaf burst; after a while any input skips
    // the rest.
    public class HashiramaForestIntro : BaseState
    {
        /// <summary>
        /// Timings after the show starts: reveal at 1.75 s, skippable from 2.2 s, ending at 4.2 s.
        /// Together with the 6 s wait, the state lasts at most 10.2 s.
        /// </summary>
        private const float maxWait = 6f;       // never hang on a camera that never clears
        private const float standTime = 1.3f;
        private const float revealAt = 1.75f;
        private const float duration = 4.2f;
        private const float skippableAfter = 2.2f;

        private AimAnimator aimAnimator;
        private CharacterModel characterModel;
        private Vector3 feet;
        private Vector3 forward;   // his body's way, back to it at the end
        private Vector3 toward;    // the way he faces the camera
        private Vector3 forestWay; // the way the forest grows: away from the camera
        private bool showing;
        private bool hidden;
        private bool revealed;
        /// <summary>
        /// The fixedAge when the forest began. ShowTime counts from here.
        /// </summary>
        private float showStart;

        private float ShowTime { get { return fixedAge - showStart; } }

        public override void OnEnter()
        {
            base.OnEnter();

            feet = characterBody.footPosition;
            Vector3 look = characterDirection ? characterDirection.forward : transform.forward;
            look.y = 0f;
            // A nearly zero facing falls back to world forward instead of normalising noise.
            forward = look.sqrMagnitude > 1.0E-3f ? look.normalized : Vector3.forward;
            toward = -forward;
            forestWay = forward;   // unless the camera is found: then away from it
            if (characterDirection)
            {
                characterDirection.moveVector = Vector3.zero;
                characterDirection.forward = toward;
            }

            aimAnimator = GetAimAnimator();
            if (aimAnimator)
                aimAnimator.enabled = false;

            Transform modelTransform = GetModelTransform();
            characterModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
            if (characterModel)
            {
                // invisibilityCount is a shared counter. The hidden flag makes sure this one
                // increment is undone exactly once.
                ++characterModel.invisibilityCount;
                hidden = true;
            }

            PlayCrossfade("FullBody, Override", "IntroStance", 0.05f);

            // Untargetable while the intro plays.
            if (NetworkServer.active)
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);

            if (base.isAuthority && characterMotor)
                characterMotor.velocity = Vector3.zero;
        }

        // A ring of spikes and a big tree at his feet, then rings of trees and spikes
        // spreading outward, each ring a little later than the one before.
        private void Grow()
        {
            Vector3 way = forestWay;
            Vector3 ground = Targets.Ground(feet, 6f);   // where he stands right now, on the ground
            RoR2.Util.PlaySound(HashiramaSounds.forest, gameObject);
            RoR2.Util.PlaySound(HashiramaSounds.woodHeavy, gameObject);

            for (int i = 0; i < 7; ++i)
            {
                // Seven spike clusters, 360/7 ≈ 51.4° apart, 1.1 out from his feet.
                Vector3 spikeWay = Quaternion.AngleAxis(i * (360f / 7f), Vector3.up) * way;
                Tree(HashiramaAssets.spikesEffect, ground + spikeWay * 1.1f, spikeWay, 1.15f, standTime, 0f);
            }
            Tree(HashiramaAssets.bigTreeEffect, ground + way * 2.6f, way, 0.5f, standTime, 0f);

            int count = 0;
            // Rings sit at d = 5.5, 8.9, 12.3 and 15.7 (19.1 is past 18), with 7, 10, 13 and 16
            // pieces. Spread is 60° on the first ring and about 80° on the last.
            for (float d = 5.5f; d <= 18f; d += 3.4f)
            {
                // fanning out as it goes: from 60 to 85 degrees either side
                float spread = Mathf.Lerp(60f, 85f, (d - 5.5f) / 12.5f);
                int pieces = Mathf.RoundToInt(d * 0.9f) + 2;
                for (int s = 0; s < pieces; ++s)
                {
                    // Pieces are spaced evenly across ±spread and jittered by up to 6° by a fixed
                    // sine, so the layout is the same every time.
                    float angle = pieces == 1 ? 0f : -spread + s * (spread * 2f / (pieces - 1)) + Mathf.Sin(d * 2.3f + s * 1.9f) * 6f;
                    Vector3 direction = Quaternion.AngleAxis(angle, Vector3.up) * way;
                    Vector3 point = Targets.Ground(feet + direction * (d + Mathf.Sin(s * 3.1f + d) * 0.8f), 10f);
                    bool spike = (s + count) % 3 != 2;   // every third one is a spike cluster
                    float size = 0.45f + d * 0.03f + Mathf.Abs(Mathf.Sin(d + s * 2.3f)) * 0.2f;
                    // Delays run from 0.066 s on the nearest ring to about 0.19 s on the farthest.
                    Tree(spike ? HashiramaAssets.bigTreeEffect : HashiramaAssets.spikesEffect, point, direction,
                        spike ? size : size * 1.4f,
                        standTime + d * 0.03f,        // farther ones stand a little longer
                        d * 0.012f);                  // the wave: the near ones first
                    ++count;
                }
            }

            if (HashiramaAssets.leafBurst)
                EffectManager.SpawnEffect(HashiramaAssets.leafBurst, new RoR2.EffectData { origin = ground + way * 4f + Vector3.up * 2f, scale = 3.5f }, false);

            ShakeEmitter.CreateSimpleShakeEmitter(feet, new Wave { amplitude = 1.6f, frequency = 15f, cycleOffset = 0f }, 0.6f, 40f, true);
        }

        // Turns him toward the camera following him, and the forest away from it.
        private void FaceCamera()
        {
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
            {
                // Only the rig following this body counts. If the camera is almost straight above
                // his feet, the default directions are kept.
                if (!rig || rig.target != gameObject || !rig.sceneCam)
                    continue;
                Vector3 toCamera = rig.sceneCam.transform.position - feet;
                toCamera.y = 0f;
                if (toCamera.sqrMagnitude < 0.01f)
                    return;
                toward = toCamera.normalized;
                forestWay = -toward;
                return;
            }
        }

        private static void Tree(GameObject effect, Vector3 point, Vector3 way, float size, float stand, float delay)
        {
            if (!effect)
                return;
            RoR2.EffectData data = new RoR2.EffectData
            {
                origin = point,
                rotation = RoR2.Util.QuaternionSafeLookRotation(way),
                scale = size,
                genericFloat = stand,   // how long the tree stands
            };
            // The delayed spawn captures data by value, since EffectData is a class built fresh on
            // each call.
            if (delay <= 0f)
                RoR2.EffectManager.SpawnEffect(effect, data, false);
            else
                Later.Do(delay, () => RoR2.EffectManager.SpawnEffect(effect, data, false));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Held in place: no horizontal movement, only falling.
            if (base.isAuthority && characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Vertical speed is clamped to zero or below, so he can fall but not rise.
                characterMotor.velocity = new Vector3(0f, Mathf.Min(0f, characterMotor.velocity.y), 0f);
            }
            // He keeps facing the camera while the forest comes up.
            if (characterDirection)
            {
                characterDirection.moveVector = Vector3.zero;
                characterDirection.forward = toward;
            }

            if (!showing)
            {
                // The wait counts from entering the state. The intro starts when the screen is
                // clear, or after 6 s regardless.
                if (!IntroCamera.ScreenClear() && fixedAge < maxWait)
                    return;
                showing = true;
                showStart = fixedAge;
                FaceCamera();
                Grow();
            }

            float showTime = ShowTime;
            // The revealed flag makes this run once, on every instance and not just the authority.
            if (!revealed && showTime >= revealAt)
            {
                revealed = true;
                Show();
                RoR2.Util.PlaySound(HashiramaSounds.golemFade, gameObject);
                if (HashiramaAssets.leafBurst)
                    RoR2.EffectManager.SpawnEffect(HashiramaAssets.leafBurst, new RoR2.EffectData { origin = feet + Vector3.up * 1.8f, scale = 3f }, false);
                PlayCrossfade("FullBody, Override", "IntroPose", "Roll.playbackRate", 1.6f, 0.12f);
                StormVoice.Say(gameObject, new string[] { HashiramaVoiceLines.Lobby[1] }, 1f, true);
            }

            // Only the authority decides when the state ends.
            if (!base.isAuthority)
                return;
            // Since && binds tighter than ||, this reads as: the full length has elapsed, or
            // skipping is allowed and there is input.
            if (showTime >= duration || showTime >= skippableAfter && WantsToGo())   // play it all; input cuts it short after a while
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// Called from the reveal and from OnExit. An early exit, such as death, still undoes the
        /// hide.
        /// </summary>
        private void Show()
        {
            if (hidden && characterModel)
                --characterModel.invisibilityCount;
            hidden = false;
        }

        private bool WantsToGo()
        {
            if (!inputBank)
                return false;
            // 0.04 is a squared length, which is a 0.2 stick deadzone.
            return inputBank.moveVector.sqrMagnitude > 0.04f || inputBank.jump.down || inputBank.sprint.down
                || inputBank.skill1.down || inputBank.skill2.down || inputBank.skill3.down || inputBank.skill4.down;
        }

        public override void OnExit()
        {
            Show();
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);

            if (characterDirection)
                characterDirection.forward = forward;
            if (aimAnimator)
                aimAnimator.enabled = true;

            if (NetworkServer.active)
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Before the skip point, only Death-level states can interrupt. After it, Skill
            // priority is enough. The showing check comes first because ShowTime means nothing
            // until the show starts.
            return showing && ShowTime >= skippableAfter ? InterruptPriority.Skill : InterruptPriority.Death;
        }
    }
}

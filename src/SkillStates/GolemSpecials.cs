/*
 * Skill states for a golem form and for a wood primary attack. GolemSwing adds an aimed wooden
 * dragon prop and timed strikes to each step of a GiantBlow combo. GolemSpears throws spears at
 * targets it finds. GolemCharge dashes forward with a hitbox that tramples whatever it meets, then
 * slams. TopBuddha raises a statue whose hands rain down around the aimed ground. MokutonPrimary
 * turns each press into a ground swing, an air swing or a dive. The blasts that these states
 * schedule themselves are queued through Later.Do closures, and those closures are set up only
 * where isAuthority holds.
 */
using System.Collections.Generic;
using EntityStates;
using Forms = HashiramaMod.Forms;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.Components;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.SkillStates {

    /// <summary>
    /// One step of a four-step golem combo. On entry it fills in the GiantBlow fields for its step,
    /// plays a dragon prop, and queues that step's strikes at the frames listed in the step tables.
    /// </summary>
    public class GolemSwing : GiantBlow {
        public Vector3 dragonAim;
        public GameObject dragonTarget;
        /// <summary>
        /// dragonTakes and clips are both indexed by step; clips[step] is divided by 30 in OnEnter
        /// to give the take's length in seconds.
        /// </summary>
        private static readonly string[] dragonTakes = new string[] { "GolDragon_atk00", "GolDragon_atk01", "GolDragon_atk02", "GolDragon_atk03" };
        private static readonly int[] clips = new int[] { 32, 40, 36, 58 };

        /// <summary>
        /// Clamps swingIndex so that every per-step table lookup stays within 0..3; a swingIndex of
        /// 5 reads step 3, and -1 reads step 0.
        /// </summary>
        private int step {
            get { return Mathf.Clamp(swingIndex, 0, 3); }
        }

        /// <summary>
        /// Only steps 0 and 1 aim at a target; steps 2 and 3 keep the model's own facing.
        /// </summary>
        private bool Aimed {
            get { return step < 2; }
        }

        /// <summary>
        /// For aimed steps, returns a world rotation that carries the step's designed direction
        /// (its last path point, flattened) onto dragonAim, and ignores the given facing. For
        /// example, a designed point along +x and an aim along +z give a 90° yaw that turns +x into
        /// +z. If the aim or the flattened design is close to zero length, the facing passed in is
        /// returned unchanged.
        /// </summary>
        private Quaternion DragonTurn(Quaternion facing) {
            if (!Aimed || dragonAim.sqrMagnitude < 0.01f) return facing;
            Vector3[] points = HashiramaStaticValues.golemDragonPoints[step];
            Vector3 designed = points[points.Length - 1];
            designed.y = 0f;
            if (designed.sqrMagnitude < 0.01f) return facing;
            return Quaternion.LookRotation(dragonAim.normalized) * Quaternion.Inverse(Quaternion.LookRotation(designed.normalized));
        }

        // picks the target under the crosshair, or the nearest enemy by angle, and aims the lances at it
        private void AimDragon() {
            Ray aim = GetAimRay();
            HurtBox result = Targets.UnderCrosshair(gameObject, GetTeam(), aim, HashiramaStaticValues.golemDragonTrackRange, 12f, true);
            // No target under the crosshair, so it falls back to a line-of-sight search sorted by
            // angle; the first living result is the enemy closest to the aim direction.
            if (!result) {
                BullseyeSearch search = new BullseyeSearch();
                search.teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam());
                search.filterByLoS = true;
                search.searchOrigin = aim.origin;
                search.searchDirection = aim.direction;
                search.maxDistanceFilter = HashiramaStaticValues.golemDragonTrackRange;
                search.maxAngleFilter = HashiramaStaticValues.golemDragonTrackAngle;
                search.sortMode = BullseyeSearch.SortMode.Angle;
                search.RefreshCandidates();
                search.FilterOutGameObject(gameObject);
                foreach (HurtBox box in search.GetResults()) {
                    if (box && box.healthComponent && box.healthComponent.alive) { result = box; break; }
                }
            }
            // The aim vector runs from a point 2 units above the feet to the target's transform,
            // not to its core.
            Vector3 feet = characterBody.footPosition;
            if (result && result.healthComponent) {
                dragonTarget = result.healthComponent.gameObject;
                dragonAim = result.transform.position - (feet + Vector3.up * 2f);
            } else {
                dragonTarget = null;
                dragonAim = aim.direction;
            }
            // a lance cannot aim down through the ground
            if (dragonAim.y < 0f && isGrounded) dragonAim.y = 0f;
            // A degenerate aim falls back to the body's forward. A grounded target straight below,
            // for example, has its y zeroed and ends up near zero length.
            if (dragonAim.sqrMagnitude < 0.01f) dragonAim = characterDirection ? characterDirection.forward : transform.forward;
            dragonAim.Normalize();
        }

        // each lance strikes its designed point; the last two follow a chosen target while it stays within 54 metres
        private void DragonStrikes(Quaternion facing, Vector3 feet, float speed) {
            // The body is captured so each delayed strike can check that it still exists when it
            // fires.
            CharacterBody self = characterBody;
            bool crit = RollCrit();
            int[] frames = HashiramaStaticValues.golemDragonFrames[step];
            // The step's total hit value is split evenly across its frames and scaled by
            // damageStat: a total of 6 over 3 frames gives 2 × damageStat per strike.
            float damage = HashiramaStaticValues.golemDragonHit[step] / frames.Length * damageStat;
            float radius = HashiramaStaticValues.golemDragonRadius[step];
            // Knockback pushes along the final facing and also lifts.
            Vector3 push = facing * Vector3.forward * 1200f + Vector3.up * 1400f;
            CharacterBody target = Aimed && dragonTarget ? dragonTarget.GetComponent<CharacterBody>() : null;
            for (int i = 0; i < frames.Length; i++) {
                // Each designed point is fixed at cast time from the feet and facing, scaled by
                // modelScale, so later movement of the body does not shift it.
                Vector3 point = feet + facing * (HashiramaStaticValues.golemDragonPoints[step][i] * HashiramaStaticValues.modelScale);
                // Only the last two strikes may track, and only when there is a target; target is
                // always null on unaimed steps.
                bool tracked = target && i >= frames.Length - 2;
                // The delay is frames / 30 / speed, so hits line up with the sped-up prop: frame
                // 30 at speed 2 lands 0.5 s in.
                Later.Do(frames[i] / 30f / speed, delegate {
                    if (!self) return;
                    Vector3 strike = point;
                    if (tracked && target && target.healthComponent && target.healthComponent.alive) {
                        // 2916 is 54 squared. The strike moves onto the target only while that
                        // target is within 54 of the body at the moment of impact; otherwise it
                        // hits the designed point.
                        if ((target.corePosition - self.footPosition).sqrMagnitude <= 2916f) strike = target.corePosition;
                    }
                    Targets.Blast(self, strike, radius, damage, crit, push, DamageSource.Primary, HashiramaDamage.arms);
                    // dust only where the strike is close to the ground
                    if (strike.y - Targets.Ground(strike, 12f).y < 3f && HashiramaAssets.dust) {
                        EffectManager.SpawnEffect(HashiramaAssets.dust, new EffectData { origin = Targets.Ground(strike, 12f), scale = 2.2f }, true);
                    }
                });
            }
        }

        /// <summary>
        /// Aim and target are written after the base data and must be read back in exactly this
        /// order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            writer.Write(dragonAim);
            writer.Write(dragonTarget);
        }

        /// <summary>
        /// Reads the fields in the same order OnSerialize wrote them, so non-authority copies turn
        /// the prop the same way.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            dragonAim = reader.ReadVector3();
            dragonTarget = reader.ReadGameObject();
        }

        /// <summary>
        /// All of these fields are set before base.OnEnter, so they are already in place when the
        /// base state starts.
        /// </summary>
        public override void OnEnter() {
            hitboxGroupName = "GolemGroup";
            state = HashiramaAnimator.GolemStates[step];
            damageCoefficient = HashiramaStaticValues.golemDamage[step];
            baseDuration = HashiramaStaticValues.golemDurations[step];
            hitShare = HashiramaStaticValues.golemHitShare[step];
            earlyExitPercentTime = HashiramaStaticValues.golemEarlyExit[step];
            type = HashiramaDamage.golem;
            swingSoundString = HashiramaSounds.golemSwing;
            procCoefficient = 1f;
            // Step 3 is the finisher: it gets a stronger push, a longer hit stop and larger dust.
            pushForce = step == 3 ? 2600f : 1000f;
            hitStopDuration = step == 3 ? 0.1f : 0.06f;
            attackRecoil = 1.2f;
            hitHopVelocity = 0f;
            dustAhead = 9f;
            dustSize = step == 3 ? 4.5f : 3f;
            // the aim is picked before the swing starts
            if (isAuthority && Aimed) AimDragon();
            base.OnEnter();
            Transform model = GetModelTransform();
            // The facing is read after base.OnEnter; on unaimed steps it is just the model's
            // rotation.
            Quaternion facing = DragonTurn(model ? model.rotation : transform.rotation);
            // the prop plays fast enough to finish within the swing
            float speed = clips[step] / 30f / Mathf.Max(0.05f, duration);
            // Speed is the larger of two rates. A 40-frame take (1.33 s) in a 0.8 s swing gives
            // 1.67, and if golemDragonLength / duration is higher, that wins. The 0.05 floor keeps
            // the divisions away from zero.
            speed = Mathf.Max(speed, HashiramaStaticValues.golemDragonLength[step] / Mathf.Max(0.05f, duration));
            GameObject dragon = WoodProp.Play(HashiramaAssets.golemDragonPrefab, characterBody, dragonTakes[step], speed, HashiramaStaticValues.golemDragonLength[step]);
            // Only aimed steps turn the prop; the others leave the rotation WoodProp.Play gives
            // it.
            if (dragon && Aimed) dragon.transform.rotation = facing;
            Util.PlaySound(HashiramaSounds.dragon, gameObject);
            // Strikes reuse the same facing and speed as the prop so that hits line up with the
            // animation.
            if (isAuthority) DragonStrikes(facing, characterBody.footPosition, speed);
            if (step == 3) StormVoice.Say(gameObject, HashiramaVoiceLines.GolemStrike);
        }
    }

    /// <summary>
    /// A single spear volley, thrown once at the spearShare fraction of the state's duration.
    /// </summary>
    public class GolemSpears : BaseSkillState, Forms.IFormState {
        private float duration;
        private bool thrown;

        public override void OnEnter() {
            base.OnEnter();
            // Higher attack speed shortens the throw.
            duration = HashiramaStaticValues.spearDuration / attackSpeedStat;
            // A body without a motor is treated as grounded.
            bool grounded = !characterMotor || characterMotor.isGrounded;
            PlayCrossfade("FullBody, Override", grounded ? "GolThrow" : "GolThrowAir", "Roll.playbackRate", duration, 0.05f);
            StartAimMode(duration + 0.3f);
            StormVoice.Say(gameObject, HashiramaVoiceLines.GolemStrike);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // The thrown flag makes the volley fire only once. The sound plays on every machine,
            // while Throw runs only on authority.
            if (!thrown && fixedAge >= duration * HashiramaStaticValues.spearShare) {
                thrown = true;
                Util.PlaySound(HashiramaSounds.golemSwing, gameObject);
                if (isAuthority) Throw();
            }
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Builds the aim points in order: the crosshair target first, then the angle-sorted search
        /// results without that target, capped at spearCount, and finally misses around the aimed
        /// ground.
        /// </summary>
        private void Throw() {
            Ray aim = GetAimRay();
            List<Vector3> aims = new List<Vector3>();
            HurtBox centre = Targets.UnderCrosshair(gameObject, GetTeam(), aim, 90f, 15f, true);
            // Positions are stored, not bodies, so spears land where targets stood at the moment
            // of the throw.
            if (centre && centre.healthComponent) aims.Add(centre.healthComponent.body.corePosition);
            BullseyeSearch search = new BullseyeSearch();
            search.teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam());
            search.filterByLoS = true;
            search.searchOrigin = aim.origin;
            search.searchDirection = aim.direction;
            search.maxDistanceFilter = 80f;
            search.maxAngleFilter = 50f;
            search.sortMode = BullseyeSearch.SortMode.Angle;
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            foreach (HurtBox box in search.GetResults()) {
                // The cap is checked before each add, so the list never grows past spearCount.
                if (aims.Count >= HashiramaStaticValues.spearCount) break;
                if (box && box.healthComponent && !(centre && box.healthComponent == centre.healthComponent)) aims.Add(box.healthComponent.body.corePosition);
            }
            Vector3 anchor = Targets.AimedGround(characterBody, aim, 80f);
            // spears without a target land spread around the aimed ground
            int miss = 0;
            while (aims.Count < HashiramaStaticValues.spearCount) {
                // Misses sit 4 units from the anchor at 30°, 150° and 270°; a fourth miss wraps
                // round to 390°, the same spot as the first.
                aims.Add(anchor + Quaternion.AngleAxis(miss * 120f + 30f, Vector3.up) * Vector3.forward * 4f);
                miss++;
            }
            Vector3 ahead = aim.direction;
            ahead.y = 0f;
            // A straight-up or straight-down aim has no flat part, so the transform's forward is
            // used instead.
            ahead = ahead.sqrMagnitude > 0.0001f ? ahead.normalized : transform.forward;
            Vector3 across = Vector3.Cross(Vector3.up, ahead);
            bool crit = RollCrit();
            float damage = HashiramaStaticValues.spearDamage * damageStat;
            CharacterBody self = characterBody;
            for (int i = 0; i < aims.Count; i++) {
                // The launch offsets are centred on the body: three spears get -2.5, 0 and 2.5
                // across.
                float spread = (i - (aims.Count - 1) * 0.5f) * 2.5f;
                Vector3 from = characterBody.footPosition + Vector3.up * 6.5f + across * spread + ahead * 2f;
                Vector3 to = aims[i];
                // flight time at 70 metres per second, so each one detonates when its effect arrives
                float flightTime = Mathf.Max(0.12f, Vector3.Distance(from, to) / HashiramaStaticValues.spearSpeed);
                // The flight effect gets its start, end and flight time so it can travel over the
                // same span as the delay.
                if (HashiramaAssets.spearFlight) EffectManager.SpawnEffect(HashiramaAssets.spearFlight, new EffectData { origin = to, start = from, genericFloat = flightTime, scale = 2.2f }, true);
                Later.Do(flightTime, delegate {
                    if (!self) return;
                    // only what is where it was aimed at the moment it lands is hit, so stepping aside counts
                    Targets.Blast(self, to, HashiramaStaticValues.spearRadius, damage, crit, Vector3.up * 800f, DamageSource.Secondary, HashiramaDamage.spear);
                    if (HashiramaAssets.dust) EffectManager.SpawnEffect(HashiramaAssets.dust, new EffectData { origin = Targets.Ground(to, 8f), scale = 2.6f }, true);
                });
            }
        }

        /// <summary>
        /// Until the spears are thrown, only a priority skill can cut in.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() {
            return thrown ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>
    /// A straight dash along the flattened aim that tramples everything in a box ahead, then stops
    /// with a ground slam and a fan of spikes.
    /// </summary>
    public class GolemCharge : BaseState, Forms.IFormState {
        private Vector3 direction;
        private OverlapAttack trample;
        private bool stopped;
        private float stopAt;
        private float dustAt;
        private GameObject chargeBox;
        private HitBoxGroup chargeGroup;

        public override void OnEnter() {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "GolCharge", "Roll.playbackRate", 0.53333336f, 0.05f);
            Util.PlaySound(HashiramaSounds.launch, gameObject);
            StormVoice.Say(gameObject, HashiramaVoiceLines.GolemStrike);
            Vector3 facing = inputBank ? inputBank.aimDirection : transform.forward;
            // The aim is flattened so the dash stays horizontal; a vertical aim falls back to the
            // transform's forward.
            direction = new Vector3(facing.x, 0f, facing.z);
            direction = direction.sqrMagnitude > 0.0001f ? direction.normalized : transform.forward;
            if (characterDirection) { characterDirection.forward = direction; characterDirection.moveVector = direction; }
            // The armor buff is added only on the server.
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.ArmorBoost, 1.05f);
            // the trample only lives where this machine drives the body; everyone else simply moves
            if (!isAuthority) return;
            // an extended box is the easiest way to hit whatever stands along the whole line
            Transform model = GetModelTransform();
            HitBoxGroup group = null;
            if (model) {
                // The box is parented to the model so it moves and turns with the charge. It is
                // sized chargeWidth wide, 6 high and 8 deep, and sits 3 ahead.
                GameObject box = new GameObject("HashiramaChargeBox");
                box.transform.SetParent(model, false);
                box.transform.localPosition = new Vector3(0f, 2.5f, 3f);
                box.transform.localScale = new Vector3(HashiramaStaticValues.chargeWidth, 6f, 8f);
                HitBox hit = box.AddComponent<HitBox>();
                group = box.AddComponent<HitBoxGroup>();
                group.groupName = "HashiramaCharge";
                group.hitBoxes = new HitBox[] { hit };
                chargeBox = box;
                chargeGroup = group;
            }
            // The trample is built once per charge, so a single crit roll covers every tick.
            trample = new OverlapAttack {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = HashiramaStaticValues.chargeDamage * damageStat,
                procCoefficient = 1f,
                hitEffectPrefab = HashiramaAssets.hitEffect,
                forceVector = direction * 1800f + Vector3.up * 1600f,
                pushAwayForce = 1200f,
                hitBoxGroup = group,
                isCrit = RollCrit(),
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility)
            };
            DamageAPI.AddModdedDamageType(trample, HashiramaDamage.golem);
            LaunchFlight.Begin(characterBody, true);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if (!isAuthority) return;
            if (!stopped) {
                if (characterMotor) {
                    // Horizontal speed is held constant, while vertical speed is capped at 0, so
                    // the charge can fall off ledges but never rise.
                    float speed = 34.666668f;
                    characterMotor.velocity = new Vector3(direction.x * speed, Mathf.Min(characterMotor.velocity.y, 0f), direction.z * speed);
                    characterMotor.moveDirection = direction;
                }
                if (characterDirection) characterDirection.forward = direction;
                // The same OverlapAttack instance is fired on every tick and keeps its own record
                // of what it has already hit. Without a model, no group was made and nothing is
                // fired.
                if (trample != null && trample.hitBoxGroup) trample.Fire(null);
                // Dust is spawned every 0.25 s, 4 units behind the feet.
                if (fixedAge >= dustAt && HashiramaAssets.dust) {
                    dustAt = fixedAge + 0.25f;
                    EffectManager.SpawnEffect(HashiramaAssets.dust, new EffectData { origin = characterBody.footPosition - direction * 4f, scale = 1.8f }, true);
                }
                // After chargeTime the charge ends in Stop, and FixedUpdate then only waits.
                if (fixedAge >= HashiramaStaticValues.chargeTime) Stop();
                return;
            }
            // The state holds for 0.3 s after the stop, then returns to main.
            if (fixedAge >= stopAt + 0.3f) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Cancels horizontal motion but keeps the fall, then blasts ground 5 ahead. Runs only on
        /// authority, since it is called from the authority branch of FixedUpdate.
        /// </summary>
        private void Stop() {
            stopped = true;
            stopAt = fixedAge;
            if (characterMotor) characterMotor.velocity = new Vector3(0f, characterMotor.velocity.y, 0f);
            PlayCrossfade("FullBody, Override", "GolSlam", "Roll.playbackRate", 0.4f, 0.05f);
            Vector3 impactPoint = Targets.Ground(characterBody.footPosition + direction * 5f, 8f);
            Targets.Blast(characterBody, impactPoint + Vector3.up, HashiramaStaticValues.stopRadius, HashiramaStaticValues.stopDamage * damageStat, RollCrit(),
                Vector3.up * 1600f, DamageSource.Utility, HashiramaDamage.slam);
            if (HashiramaAssets.slamEffect) EffectManager.SpawnEffect(HashiramaAssets.slamEffect, new EffectData {
                origin = impactPoint, scale = 4.5f
            }, true);
            // a fan of spikes erupts around the impact
            if (HashiramaAssets.spikesEffect) for (int i = 0; i < 5; i++) {
                // Five spikes, at -60°, -30°, 0°, 30° and 60° around the charge direction, each
                // rooted 5.5 from the impact.
                Vector3 outward = Quaternion.AngleAxis(-60f + i * 30f, Vector3.up) * direction;
                Vector3 rootAt = Targets.Ground(impactPoint + outward * 5.5f, 8f);
                EffectManager.SpawnEffect(HashiramaAssets.spikesEffect, new EffectData {
                    origin = rootAt, rotation = Util.QuaternionSafeLookRotation(outward), scale = 1.5f
                }, true);
            }
            ShakeEmitter.CreateSimpleShakeEmitter(impactPoint, new Wave { amplitude = 2f, frequency = 18f, cycleOffset = 0f }, 0.35f, 40f, true);
        }

        /// <summary>
        /// The box exists only on authority; on other machines chargeBox is null and nothing is
        /// destroyed.
        /// </summary>
        public override void OnExit() {
            if (chargeBox) Destroy(chargeBox);
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }

        /// <summary>
        /// Before the stop, only Death-priority states can interrupt the charge.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() {
            return stopped ? InterruptPriority.Any : InterruptPriority.Death;
        }
    }

    /// <summary>
    /// Holds for buddhaCastTime, then summons the statue and its hands once, and leaves 0.6 s
    /// later.
    /// </summary>
    public class TopBuddha : BaseSkillState, Forms.IFormState {
        private float duration;
        private bool cast;

        public override void OnEnter() {
            base.OnEnter();
            duration = HashiramaStaticValues.buddhaCastTime;
            // The playback value is duration / 0.48, passed alongside the state's duration.
            PlayCrossfade("FullBody, Override", "GolSkill", "Roll.playbackRate", duration / 0.48f, 0.05f);
            StartAimMode(duration + 1f, false);
            StormVoice.Say(gameObject, HashiramaVoiceLines.Buddha, 1f, true);
            Util.PlaySound(HashiramaSounds.buddha, gameObject);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            // The aim timer is refreshed every tick so the body keeps facing its aim while
            // casting.
            if (characterBody) characterBody.SetAimTimer(0.5f);
            // a caster does not walk around while drawing a seal
            if (isAuthority && characterMotor) characterMotor.moveDirection *= 0.2f;
            // The cast flag makes Summon run only once, even though the state lasts another 0.6 s.
            if (!cast && fixedAge >= duration) {
                cast = true;
                if (isAuthority) Summon();
            }
            if (isAuthority && fixedAge >= duration + 0.6f) outer.SetNextStateToMain();
        }

        /// <summary>
        /// All timings count from the moment of summoning, and the closures check only the body.
        /// Strikes still scheduled after the state has exited therefore keep landing.
        /// </summary>
        private void Summon() {
            // the statue rises off to one side and faces the aimed ground, where the hands come down
            Vector3 focus = Targets.AimedGround(characterBody, GetAimRay(), HashiramaStaticValues.buddhaRange);
            Vector3 ahead = focus - characterBody.footPosition;
            ahead.y = 0f;
            ahead = ahead.sqrMagnitude > 0.0001f ? ahead.normalized : transform.forward;
            Vector3 across = Vector3.Cross(Vector3.up, ahead);
            // The statue stands buddhaAhead forward and buddhaSide to the right of the feet,
            // snapped to ground within 60.
            Vector3 statuePoint = Targets.Ground(characterBody.footPosition + ahead * HashiramaStaticValues.buddhaAhead + across * HashiramaStaticValues.buddhaSide, 60f);
            Vector3 inward = focus - statuePoint;
            inward.y = 0f;
            // If the focus lies right under the statue, the statue faces forward instead.
            if (HashiramaAssets.buddhaEffect) EffectManager.SpawnEffect(HashiramaAssets.buddhaEffect, new EffectData {
                origin = statuePoint,
                rotation = Util.QuaternionSafeLookRotation(inward.sqrMagnitude > 0.01f ? inward : ahead),
                genericFloat = 3.6f
            }, true);
            bool crit = RollCrit();
            float handDamage = HashiramaStaticValues.buddhaHandDamage * damageStat;
            float finalDamage = HashiramaStaticValues.buddhaFinalDamage * damageStat;
            CharacterBody self = characterBody;
            // Hands are thrown from 26.6 above the statue's base.
            Vector3 crestPoint = statuePoint + Vector3.up * 26.6f;
            // twenty-four hands on a golden-angle spiral around the focus, each thrown from above the statue
            const int handCount = HashiramaStaticValues.buddhaHands;
            const float spreadRadius = HashiramaStaticValues.buddhaSpread;
            const float strikeTime = 1.4000001f;
            for (int i = 0; i < handCount; i++) {
                // A square-root radius spreads the hands evenly by area, out to spreadRadius; hand
                // 0 sits at spreadRadius × sqrt(0.5 / handCount).
                float radius = spreadRadius * Mathf.Sqrt((i + 0.5f) / handCount);
                // 137.5° per hand is the golden angle, so successive hands never line up along one
                // ray.
                Vector3 offset = Quaternion.AngleAxis(i * 137.5f, Vector3.up) * Vector3.forward * radius;
                Vector3 point = Targets.Ground(focus + offset, 30f);
                // Launch points alternate sides, between 5 and 15 across, at heights of 0, 4 or 8
                // above the crest.
                Vector3 from = crestPoint + across * ((i % 2 == 0 ? 1f : -1f) * (5f + (i % 5) * 2.5f)) + Vector3.up * ((i % 3) * 4f);
                // Hands start at 0.8 s and are spaced 1.4 / handCount apart, so the last one
                // launches just before 2.2 s.
                float strikeAt = 0.8f + i * strikeTime / handCount;
                Later.Do(strikeAt, delegate {
                    if (!self || !HashiramaAssets.armEffect) return;
                    EffectManager.SpawnEffect(HashiramaAssets.armEffect, new EffectData { origin = point, start = from, genericFloat = 0.22f, scale = 0.5f }, true);
                });
                // The blast comes 0.22 s after the arm effect, matching the travel time given in
                // the effect's genericFloat.
                Later.Do(strikeAt + 0.22f, delegate {
                    if (!self) return;
                    Targets.Blast(self, point + Vector3.up, HashiramaStaticValues.buddhaHandRadius, handDamage, crit, Vector3.down * 900f, DamageSource.Special, HashiramaDamage.buddha);
                    if (HashiramaAssets.dust) EffectManager.SpawnEffect(HashiramaAssets.dust, new EffectData { origin = point, scale = 2.2f }, true);
                });
            }
            // then a final strike comes down over the focus point with its whole weight
            const float finalStrike = 2.55f;
            // The final arm is thrown from 25 above the crest; its blast at 2.9 s matches the
            // effect's 0.35 s travel.
            Vector3 high = crestPoint + Vector3.up * 25f;
            Later.Do(finalStrike, delegate {
                if (!self || !HashiramaAssets.armEffect) return;
                EffectManager.SpawnEffect(HashiramaAssets.armEffect, new EffectData { origin = focus, start = high, genericFloat = 0.35f, scale = 1.4f }, true);
            });
            Later.Do(finalStrike + 0.35f, delegate {
                if (!self) return;
                Targets.Blast(self, focus + Vector3.up, HashiramaStaticValues.buddhaFinalRadius, finalDamage, crit, Vector3.up * 3000f, DamageSource.Special, HashiramaDamage.buddha);
                if (HashiramaAssets.slamEffect) EffectManager.SpawnEffect(HashiramaAssets.slamEffect, new EffectData { origin = focus, scale = 8.400001f }, true);
                ShakeEmitter.CreateSimpleShakeEmitter(focus, new Wave { amplitude = 3f, frequency = 16f, cycleOffset = 0f }, 0.8f, 120f, true);
            });
        }

        /// <summary>
        /// Clears the full-body override.
        /// </summary>
        public override void OnExit() {
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
            base.OnExit();
        }

        /// <summary>
        /// Before the cast, only a priority skill can interrupt the seal.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() {
            return cast ? InterruptPriority.Any : InterruptPriority.PrioritySkill;
        }
    }

    /// <summary>
    /// Routes each press of a stepped skill: a ground swing, an air swing, or a single dive per air
    /// chain.
    /// </summary>
    public class MokutonPrimary : BaseSkillState, RoR2.Skills.SteppedSkillDef.IStepSetter {
        public int step;

        /// <summary>
        /// The stepped skill definition calls this to pass the combo step in.
        /// </summary>
        public void SetStep(int i) {
            step = i;
        }

        public override void OnEnter() {
            base.OnEnter();
            // Only the authority chooses the next state; other machines wait for it.
            if (!isAuthority) return;
            if (isGrounded) {
                // Ground swings cycle through four steps, and air swings through two.
                outer.SetNextState(new WoodSwing { swingIndex = step % 4 });
                return;
            }
            // in the air, looking down turns the press into a dive once until the chain is reset
            AirChain chain = AirChain.Get(gameObject);
            // The dive needs an unspent chain and an aim pointing down within diveAimAngle; once
            // spent, further presses in the air become air swings.
            if (!chain.spent && AirChain.LookingDown(GetAimRay().direction, HashiramaStaticValues.diveAimAngle)) {
                chain.spent = true;
                EntityStateMachine body = EntityStateMachine.FindByCustomName(gameObject, "Body");
                // The dive runs on the "Body" state machine, and this machine returns to main. If
                // there is no "Body" machine, the press is spent without a dive.
                if (body) body.SetInterruptState(new WoodDive(), InterruptPriority.Skill);
                outer.SetNextStateToMain();
                return;
            }
            outer.SetNextState(new WoodAirSwing { swingIndex = step % 2 });
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.Skill;
        }

        /// <summary>
        /// The step is sent along so remote copies read the same step value.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            writer.Write(step);
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);
            step = reader.ReadInt32();
        }
    }
}

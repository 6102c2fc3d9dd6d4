/*
 * Turns Hashirama's tagged hits into entangle time on the server and runs the physical follow-ups
 * some of those hits start. OnServerDamageDealt, hooked up by Init, picks a duration from the
 * hit's modded damage type. Torii and bindings hits also start a WoodPin, and dragon hits are
 * passed to DragonHaul.Bite. DragonHaul carries bitten bodies at a DragonRush head, drops them and
 * deals its own dragonSlam hit, which comes back through the same handler for a 1.5 s entangle.
 * While DragonHaul moves a body it keeps refreshing SoftLanding, which switches off fall and
 * impact damage until shortly after the last move.
 */
using HashiramaMod.Survivors.Hashirama.Bonds;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // How long each wood hit entangles its victim.
    public static class Binding
    {
        public static void Init()
        {
            // Each call adds another subscription, so a second call would run the handler, with
            // its pins and hauls, twice per hit.
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            // Server only, and only for hits that reached a body; the rest of the handler reads
            // victimBody without checking it again.
            if (!NetworkServer.active || report == null || report.damageInfo == null || !report.victimBody)
                return;
            // The same damage types dealt by any other attacker get no entangle, pin or haul.
            if (!HashiramaSurvivor.IsHashirama(report.attackerBody)) return;
            DamageInfo info = report.damageInfo;
            float seconds = 0f;
            // The chain stops at the first match, so a hit tagged with several of these types gets
            // the earliest one's duration, and only dragon hits start a haul.
            if (HashiramaDamage.Is(info, HashiramaDamage.dragon)) { seconds = HashiramaStaticValues.dragonRoot; DragonHaul.Bite(report); }
            else if (HashiramaDamage.Is(info, HashiramaDamage.dragonSlam)) seconds = 1.5f;
            else if (HashiramaDamage.Is(info, HashiramaDamage.trunk)) seconds = HashiramaStaticValues.rootsBind;
            else if (HashiramaDamage.Is(info, HashiramaDamage.forest)) seconds = report.victimBody.isBoss ? 1.5f : HashiramaStaticValues.forestBind;
            else if (HashiramaDamage.Is(info, HashiramaDamage.torii))
            {
                seconds = 2f;
                // Torii and bindings hits also hold the victim to the ground for bindPin seconds,
                // on top of the 2 s entangle.
                if (report.victim && report.victim.alive) WoodPin.Pin(report.victimBody, HashiramaStaticValues.bindPin);
            }
            else if (HashiramaDamage.Is(info, HashiramaDamage.bindings))
            {
                seconds = 2f;
                if (report.victim && report.victim.alive) WoodPin.Pin(report.victimBody, HashiramaStaticValues.bindPin);
            }
            // Untagged hits leave seconds at 0 and stop here, and killing blows stop here too.
            if (seconds <= 0f || !report.victim || !report.victim.alive) return;
            // The base duration goes through HashiramaKizuna.BindTime with both bodies, and only
            // its result reaches the buff.
            seconds = HashiramaKizuna.BindTime(report.attackerBody, report.victimBody, seconds);
            report.victimBody.AddTimedBuff(RoR2Content.Buffs.Entangle, seconds);
        }
    }

    // Holds a body down on the ground under the spot where it was pinned until the time runs out.
    public class WoodPin : MonoBehaviour
    {
        /// <summary>
        /// Cap on the downward pull. Below the cap the pull is 12 times the height above the pin
        /// point: 2 up gives 24, while 5 up would give 60 and is capped at 45.
        /// </summary>
        const float pullSpeed = 45f;

        RoR2.CharacterBody body;
        RoR2.CharacterMotor motor;
        RigidbodyMotor flyer;
        Rigidbody rigid;
        /// <summary>
        /// Pin point below the feet, re-taken from Targets.Ground on every Pin call.
        /// </summary>
        Vector3 ground;
        float left;

        // Extends rather than stacks.
        public static void Pin(RoR2.CharacterBody body, float seconds)
        {
            if (!body) return;
            var pin = body.GetComponent<WoodPin>();
            // AddComponent runs Awake at once, so the cached parts exist before left and ground
            // are filled in.
            if (!pin) pin = body.gameObject.AddComponent<WoodPin>();
            // A new pin never shortens an old one: with 3 s left, a 2 s pin keeps 3 s.
            pin.left = Mathf.Max(pin.left, seconds);
            pin.ground = Targets.Ground(body.footPosition, 300f);
        }

        private void Awake()
        {
            body = GetComponent<RoR2.CharacterBody>();
            motor = GetComponent<RoR2.CharacterMotor>();
            flyer = GetComponent<RigidbodyMotor>();
            rigid = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            left -= Time.fixedDeltaTime;
            // Removing the component is what ends the hold, whether time ran out or the body died.
            if (left <= 0f || !body || !body.healthComponent || !body.healthComponent.alive)
            {
                Destroy(this);
                return;
            }
            float rise = body.footPosition.y - ground.y;
            Vector3 sink = Vector3.down * Mathf.Clamp(rise * 12f, 0f, pullSpeed);
            // Character-motor bodies never reach the rigidbody branch below.
            if (motor)
            {
                // Airborne bodies more than 0.2 above the pin point are ungrounded and pulled
                // straight down, losing all sideways speed. Otherwise sideways speed is zeroed and
                // only downward speed is kept, so the body can neither walk nor jump.
                if (!motor.isGrounded && rise > 0.2f)
                {
                    motor.Motor.ForceUnground(0.1f);
                    motor.velocity = sink;
                }
                else motor.velocity = new Vector3(0f, Mathf.Min(0f, motor.velocity.y), 0f);
                return;
            }
            if (rigid)
            {
                // Rigidbody fliers are held at their radius, at least 0.5, above the pin point;
                // other rigidbodies are held at the point itself.
                float held = flyer ? Mathf.Max(0.5f, body.radius) : 0f;
                float aboveHold = body.corePosition.y - (ground.y + held);
                // The lower clamp lets a body below its hold height rise slowly: 1 below gives
                // -12, clamped to -2, so 2 upward. Sideways speed is zeroed.
                rigid.velocity = Vector3.down * Mathf.Clamp(aboveHold * 12f, -2f, pullSpeed);
            }
        }
    }

    // Bodies bitten by a dragon ride along at its head, then are dropped and slammed.
    public class DragonHaul : MonoBehaviour
    {
        /// <summary>
        /// Radius around the victim's core in which a DragonRush is looked for.
        /// </summary>
        const float reach = 18f;
        /// <summary>
        /// A carried body farther than this from its slot is let go.
        /// </summary>
        const float lost = 14f;
        /// <summary>
        /// Seconds after the haul is made when the drop starts, even if the dragon is still
        /// carrying.
        /// </summary>
        const float maxCarry = 2.5f;
        /// <summary>
        /// Longest fall before the slam fires anyway; it is also the sideways spacing of the second
        /// and third carried bodies.
        /// </summary>
        const float maxFall = 1.3f;

        public static void Bite(DamageReport report)
        {
            RoR2.CharacterBody body = report.victimBody;
            if (!NetworkServer.active || !body || !report.attackerBody || !report.victim || !report.victim.alive)
                return;
            DragonRush rush = DragonRush.Nearest(body.corePosition, reach);
            DragonHaul haul = null;
            foreach (DragonHaul each in hauls)
            {
                // A haul that has begun to fall takes no new bodies, so later bites start a fresh
                // one.
                if (each.owner != report.attackerBody || each.fallAge >= 0f) continue;
                // Bites near the same dragon join its haul, and with no dragon in reach any open
                // haul of this attacker is joined. The loop does not break, so the last match in
                // the list wins.
                if (each.rush == rush || !rush) haul = each;
            }
            if (!haul)
            {
                // AddComponent runs OnEnable, so the new haul is already in hauls before Take.
                haul = new GameObject("HashiramaDragonHaul").AddComponent<DragonHaul>();
                haul.rush = rush;
                haul.owner = report.attackerBody;
                // The first bite fixes the slam's damage and crit; later bites on the same haul do
                // not change them.
                haul.damage = HashiramaStaticValues.dragonSlamDamage * report.attackerBody.damage;
                haul.crit = report.damageInfo.crit;
            }
            haul.Take(body);
        }

        private void Take(RoR2.CharacterBody victim)
        {
            int held = 0;
            foreach (Bitten each in bitten)
            {
                // A body already in this haul is not added twice.
                if (each.body == victim) return;
                if (each.carried) held++;
            }
            var one = new Bitten
            {
                body = victim, motor = victim.characterMotor,
                rigid = victim.GetComponent<Rigidbody>()
            };
            // Only bodies this code can steer count as movable: a character motor, or a
            // non-kinematic rigidbody with a RigidbodyMotor.
            bool moves = one.motor
                || one.rigid && !one.rigid.isKinematic && victim.GetComponent<RigidbodyMotor>();
            // Side by side at the head; the first sits in the middle.
            one.carried = rush && moves && held < HashiramaStaticValues.dragonCarry && !victim.isBoss && !victim.isChampion;
            // The second carried body sits 1.3 to the right of the dragon's heading and the third
            // 1.3 to the left, all 0.6 below the head. Bodies that are not carried are still
            // listed so the slam hits them.
            one.offset = new Vector3(held == 1 ? maxFall : held == 2 ? -maxFall : 0f, -0.6f, 0f);
            bitten.Add(one);
        }

        /// <summary>
        /// Hauls are in the shared list only while enabled, and that list is what Bite searches.
        /// </summary>
        void OnEnable() { hauls.Add(this); }
        void OnDisable() { hauls.Remove(this); }

        class Bitten
        {
            public RoR2.CharacterBody body;
            public RoR2.CharacterMotor motor;
            public Rigidbody rigid;
            public bool carried;
            public bool landed;
            public Vector3 offset;
        }

        readonly System.Collections.Generic.List<Bitten> bitten = new System.Collections.Generic.List<Bitten>();
        static readonly System.Collections.Generic.List<DragonHaul> hauls = new System.Collections.Generic.List<DragonHaul>();
        RoR2.CharacterBody owner;
        DragonRush rush;
        float damage;
        bool crit;
        float age;
        /// <summary>
        /// Negative while carrying; set to 0 when the drop starts and counted up from there.
        /// </summary>
        float fallAge = -1f;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            // Dead or destroyed bodies are pruned each step, and the haul destroys itself once its
            // owner or its last body is gone.
            bitten.RemoveAll(each => !each.body || !each.body.healthComponent || !each.body.healthComponent.alive);
            if (!owner || bitten.Count == 0) { Destroy(gameObject); return; }
            if (fallAge < 0f)
            {
                // Carrying lasts while the dragon exists and reports Carrying, up to 2.5 s after
                // the haul was made.
                if (rush && rush.Carrying && age < maxCarry) { Carry(); return; }
                fallAge = 0f;
            }
            fallAge += Time.fixedDeltaTime;
            bool done = true;
            foreach (Bitten one in bitten)
                if (one.carried && !one.landed) done &= one.landed = Fall(one);
            // The slam fires when all have landed or 1.3 s into the drop, whichever comes first.
            if (done || fallAge >= maxFall) Slam();
        }

        void Carry()
        {
            Vector3 head = rush.Head;
            // Flat vector to the right of the dragon's heading, used to spread the slots sideways.
            Vector3 across = Vector3.Cross(Vector3.up, rush.Way);
            foreach (Bitten one in bitten)
            {
                if (!one.carried) continue;
                Vector3 toSlot = head + across * one.offset.x + Vector3.up * one.offset.y - one.body.corePosition;
                // A body knocked more than 14 from its slot stops being carried and is left alone
                // until the slam.
                if (toSlot.sqrMagnitude > lost * lost) { one.carried = false; continue; }
                // This is the speed that closes half the gap in one step, capped at 81: a 1 m gap
                // at a 0.02 s step gives 25.
                Move(one, Vector3.ClampMagnitude(toSlot / (Time.fixedDeltaTime * 2f), 81f));
            }
        }

        private static void Move(Bitten one, Vector3 velocity)
        {
            // Every move resets SoftLanding's 0.6 s timer, so protection lasts until just after
            // the last move or fall step.
            SoftLanding.Keep(one.body);
            if (one.motor)
            {
                // ForceUnground keeps the motor ungrounded briefly so the set velocity can lift
                // the body.
                one.motor.Motor.ForceUnground(0.1f);
                one.motor.velocity = velocity;
            }
            else if (one.rigid) one.rigid.velocity = velocity;
        }

        private static bool Fall(Bitten one)
        {
            SoftLanding.Keep(one.body);
            if (one.motor)
            {
                // A motor body counts as landed once grounded; until then it is driven straight
                // down at dragonSlamSpeed.
                if (one.motor.isGrounded) return true;
                one.motor.velocity = Vector3.down * HashiramaStaticValues.dragonSlamSpeed;
                return false;
            }
            // Rigidbody-moved: look for the floor within this step's fall.
            float reach = Mathf.Max(0.6f, one.body.radius) + HashiramaStaticValues.dragonSlamSpeed * Time.fixedDeltaTime;
            // The ray covers the body's radius, at least 0.6, plus one step of falling, so a floor
            // within the next step's fall counts as landed.
            if (Physics.Raycast(one.body.corePosition, Vector3.down, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                one.rigid.velocity = Vector3.zero;
                return true;
            }
            one.rigid.velocity = Vector3.down * HashiramaStaticValues.dragonSlamSpeed;
            return false;
        }

        private void Slam()
        {
            // A set, so a bitten body that is also near the slam center is hit only once.
            var hit = new HashSet<HealthComponent>();
            Vector3 center = Vector3.zero;
            int carriedCount = 0;
            foreach (Bitten one in bitten)
            {
                hit.Add(one.body.healthComponent);
                // Carried bodies are averaged into one slam center. Bodies never carried, or let
                // go, get a small burst at their own ground point instead.
                if (one.carried) { center += one.body.footPosition; carriedCount++; }
                else Burst(Targets.Ground(one.body.footPosition, 12f), 1f);
            }
            if (carriedCount > 0)
            {
                // Carried feet at (0,5,0) and (2,3,0) average to (1,4,0) before grounding.
                center = Targets.Ground(center / carriedCount, 12f);
                Burst(center, 1.5f);
                // Bodies that were never bitten are slammed too if Targets.Near returns them for
                // the owner's team around the center.
                foreach (HurtBox hurt in Targets.Near(Targets.TeamOf(owner), center, HashiramaStaticValues.dragonSlamRadius, false))
                    hit.Add(hurt.healthComponent);
            }
            foreach (HealthComponent victim in hit)
            {
                // Bodies that died after being gathered are skipped.
                if (!victim || !victim.alive || !victim.body) continue;
                var info = new DamageInfo
                {
                    attacker = owner.gameObject, inflictor = owner.gameObject,
                    damage = damage, crit = crit, procCoefficient = HashiramaStaticValues.dragonSlamProc,
                    position = victim.body.corePosition, force = Vector3.zero,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary),
                    inflictedHurtbox = victim.body.mainHurtBox
                };
                // The dragonSlam tag makes Binding's handler give each surviving victim a 1.5 s
                // entangle.
                DamageAPI.AddModdedDamageType(info, HashiramaDamage.dragonSlam);
                victim.TakeDamage(info);
                // The on-hit and hit-all hooks are raised by hand for each victim after the
                // damage.
                GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
            }
            // One slam per haul; destroying the haul also removes it from hauls.
            Destroy(gameObject);
        }

        private void Burst(Vector3 ground, float size)
        {
            // Spikes face along the flattened dragon heading, or the owner's facing once the
            // dragon is gone. A straight-up heading falls back to world forward.
            Vector3 facing = rush ? rush.Way : owner.transform.forward;
            facing.y = 0f;
            facing = facing.sqrMagnitude > 0.001f ? facing.normalized : Vector3.forward;
            if (HashiramaAssets.spikesEffect)
                EffectManager.SpawnEffect(HashiramaAssets.spikesEffect, new EffectData
                {
                    origin = ground, rotation = Util.QuaternionSafeLookRotation(facing), scale = size
                }, true);
            if (HashiramaAssets.dust)
                EffectManager.SpawnEffect(HashiramaAssets.dust, new EffectData
                {
                    origin = ground, scale = size * 1.7f
                }, true);
            // Only the center burst of size 1.5 shakes the camera, not the size-1 bursts for
            // single bodies.
            if (size > 1.2f)
                ShakeEmitter.CreateSimpleShakeEmitter(ground, new Wave { amplitude = 1.8f, frequency = reach }, 0.3f, 30f, true);
        }
    }

    // Keeps a thrown body from taking fall or impact damage until a short while after the last throw.
    public class SoftLanding : MonoBehaviour
    {
        const float after = 0.6f;

        RoR2.CharacterBody body;
        RigidbodyMotor flyer;
        bool falls;
        bool hurts;
        float left;

        /// <summary>
        /// Every call resets the timer to 0.6 s rather than adding to it.
        /// </summary>
        public static void Keep(RoR2.CharacterBody body)
        {
            var soft = body.GetComponent<SoftLanding>();
            // Awake runs inside AddComponent, so the body's original settings are recorded before
            // they are changed.
            if (!soft) soft = body.gameObject.AddComponent<SoftLanding>();
            soft.left = after;
        }

        private void Awake()
        {
            body = GetComponent<RoR2.CharacterBody>();
            flyer = GetComponent<RigidbodyMotor>();
            // falls and hurts record only what this component switches off, so the restore at the
            // end undoes just those changes.
            falls = (body.bodyFlags & RoR2.CharacterBody.BodyFlags.IgnoreFallDamage) == 0;
            hurts = flyer && flyer.canTakeImpactDamage;
            body.bodyFlags |= RoR2.CharacterBody.BodyFlags.IgnoreFallDamage;
            if (flyer) flyer.canTakeImpactDamage = false;
        }

        private void FixedUpdate()
        {
            left -= Time.fixedDeltaTime;
            if (left > 0f) return;
            if (falls) body.bodyFlags &= ~RoR2.CharacterBody.BodyFlags.IgnoreFallDamage;
            if (hurts && flyer) flyer.canTakeImpactDamage = true;
            Destroy(this);
        }
    }
}

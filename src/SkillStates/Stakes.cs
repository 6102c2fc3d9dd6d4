/*
 * Resolves one wood strike for a skill. It picks an aim point: the core of the enemy found by
 * Targets.UnderCrosshair, or else a ground point along the aim that is clamped to stakeRange. It
 * then finds the ground below that point and a flat direction from there back to the caster, and
 * chooses visuals and damage by Kind and by whether the point counts as high. When
 * HashiramaAssets.root is loaded, Storm spawns root pieces from surfaces chosen by
 * WoodSurfaces.Pick and defers the main blast through Later.Do. Otherwise the branches of Call
 * spawn simpler effects and blast at once.
 */
using System.Collections.Generic;
using HashiramaMod.Survivors.Hashirama.Components;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates {
    internal static class Stakes {
        /// <summary>
        /// The order matters: WoodSwing casts its combo step 0–3 straight to Kind, so step 0 is
        /// Stake and step 3 is Cluster.
        /// </summary>
        public enum Kind { Stake, Branch, Tree, Cluster }

        /// <summary>
        /// Returns false without acting if body is missing. On the immediate paths it returns
        /// whether the final blast hit anything. On the Storm path it returns whether an enemy was
        /// targeted, because that blast happens later.
        /// </summary>
        public static bool Call(EntityStates.EntityState state, CharacterBody body, Ray aim, float damage, bool crit, Kind kind) {
            bool cluster = kind == Kind.Cluster;
            if (!body) return false;
            TeamIndex team = Targets.TeamOf(body);
            HurtBox target = Targets.UnderCrosshair(body.gameObject, team, aim, HashiramaStaticValues.stakeRange, HashiramaStaticValues.stakeAngle, true);
            CharacterBody enemy = target && target.healthComponent ? target.healthComponent.body : null;
            Vector3 strike;
            Vector3 ground;
            bool groundHit;
            // With a target, the strike is its core, and ground is searched up to 40 units below
            // its feet; groundHit is false when nothing is found.
            if (enemy) {
                strike = enemy.corePosition;
                groundHit = Targets.GroundUnder(enemy.footPosition, 40f, out ground);
            }
            else {
                ground = Targets.AimedGround(body, aim, HashiramaStaticValues.stakeRange);
                // Without a target, the aimed ground is pulled back to stakeRange along the same
                // flat direction when it lies farther out, then re-grounded.
                Vector3 span = ground - body.footPosition;
                span.y = 0f;
                if (span.magnitude > HashiramaStaticValues.stakeRange) ground = Targets.Ground(body.footPosition + span.normalized * HashiramaStaticValues.stakeRange, 30f);
                // A short 2-unit probe, so an aimed point left hanging in the air counts as not
                // grounded.
                groundHit = Targets.GroundUnder(ground, 2f, out _);
                strike = ground + Vector3.up * 1.2f;
            }
            // Flat unit vector from the ground point toward the caster. If the caster stands on
            // that point, it falls back to the caster's backward direction so rotations and
            // offsets below still have a direction.
            Vector3 toward = body.footPosition - ground;
            toward.y = 0f;
            toward = toward.sqrMagnitude > 0.0001f ? toward.normalized : -body.transform.forward;
            // Vertical gap plus 1.2, never below 1.5. An enemy core 3 above ground gives 4.2; the
            // no-target case always gives 1.2 + 1.2 = 2.4.
            float reach = Mathf.Max(1.5f, strike.y - ground.y + 1.2f);
            // In the no-target case the gap is fixed at 1.2, so high there means only that no
            // ground was found.
            bool high = !groundHit || strike.y - ground.y > 4f;
            // Once the root asset is loaded, every branch below is skipped.
            if (HashiramaAssets.root) return Storm(body, kind, enemy, strike, ground, toward, high, damage, crit);
            // A high Cluster lashes from one root. When RootToward reports into, it adds two more
            // lashes 3 units to each side and 1.5 toward the caster. A ring blast at the caster's
            // feet fires first, but only the cluster blast decides the result.
            if (cluster && high) {
                Vector3 root = Targets.RootToward(body, strike, out bool into);
                Vector3 sideways = Vector3.Cross(Vector3.up, toward);
                Lash(root, strike, enemy);
                if (into) {
                    Lash(Targets.Ground(root + sideways * 3f + toward * 1.5f, 8f), strike, enemy);
                    Lash(Targets.Ground(root - sideways * 3f + toward * 1.5f, 8f), strike, enemy);
                }
                Util.PlaySound(HashiramaSounds.woodHeavy, body.gameObject);
                Vector3 foot = Targets.Ground(body.footPosition, 4f);
                Targets.Blast(body, foot + Vector3.up, HashiramaStaticValues.ringRadius, HashiramaStaticValues.ringDamage * body.damage, crit, Vector3.up * 1200f, DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic);
                return Targets.Blast(body, strike, HashiramaStaticValues.clusterRadius, damage, crit, Vector3.up * 2200f, DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic).hitCount > 0;
            }
            // A high Stake is a single lash with a light upward push.
            if (kind == Kind.Stake && high) {
                Lash(Targets.RootToward(body, strike, out _), strike, enemy);
                return Targets.Blast(body, strike, HashiramaStaticValues.stakeRadius, damage, crit, Vector3.up * 600f, DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic).hitCount > 0;
            }
            // A grounded Cluster places four stakes at 45°, 135°, 225° and 315° around the ground
            // point, 2.2 out, each tilted at one unit above the strike. With no target, reach 2.4
            // gives a scale of 0.75.
            if (cluster) {
                Spawn(HashiramaAssets.spikesEffect, ground, Vector3.up, toward, 1.3f);
                for (int i = 0; i < 4; i++) {
                    Vector3 outward = Quaternion.AngleAxis(i * 90f + 45f, Vector3.up) * toward;
                    Vector3 spot = Targets.Ground(ground + outward * 2.2f, 8f);
                    Spawn(HashiramaAssets.stakeEffect, spot, ((strike + Vector3.up) - spot).normalized, outward, reach / 3.2f);
                }
                Vector3 foot = Targets.Ground(body.footPosition, 4f);
                Vector3 away = -toward;
                // Five spikes fan across −70°, −35°, 0°, 35° and 70° from the direction pointing
                // away from the caster's target, 3.5 units from the caster's feet.
                for (int i = 0; i < 5; i++) {
                    Vector3 outward = Quaternion.AngleAxis(-70f + i * 35f, Vector3.up) * away;
                    Vector3 spot = Targets.Ground(foot + outward * 3.5f, 6f);
                    Spawn(HashiramaAssets.spikeEffect, spot, (Vector3.up * 2f + outward).normalized, outward, 0.55f);
                }
                Targets.Blast(body, foot + Vector3.up, HashiramaStaticValues.ringRadius, HashiramaStaticValues.ringDamage * body.damage, crit, Vector3.up * 1200f, DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic);
                Util.PlaySound(HashiramaSounds.woodHeavy, body.gameObject);
                return Targets.Blast(body, strike, HashiramaStaticValues.clusterRadius, damage, crit, Vector3.up * 2200f, DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic).hitCount > 0;
            }
            // A Branch always takes this path, and so does a Tree that is high.
            if (kind == Kind.Branch || (kind == Kind.Tree && high)) {
                // Because toward points at the caster, this ground probe starts 2.5 units from the
                // caster in the target's direction. Failing that, it falls back to RootToward.
                Vector3 root = Targets.GroundUnder(body.footPosition - toward * 2.5f, 30f, out Vector3 under)
                    ? under
                    : Targets.RootToward(body, strike, out _);
                Lash(root, strike, enemy);
                // -toward pushes hit bodies away from the caster, plus a lift of 500.
                return Targets.Blast(body, strike, HashiramaStaticValues.stakeRadius, damage, crit, -toward * 1400f + Vector3.up * 500f,
                    DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic).hitCount > 0;
            }
            if (kind == Kind.Tree) {
                // A grounded Tree centres its larger treeRadius blast 1.5 above the ground rather
                // than on the strike.
                Spawn(HashiramaAssets.treeEffect, ground, Vector3.up, toward, 0.45f);
                Util.PlaySound(HashiramaSounds.woodHeavy, body.gameObject);
                return Targets.Blast(body, ground + Vector3.up * 1.5f, HashiramaStaticValues.treeRadius, damage, crit, Vector3.up * 2600f,
                    DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic).hitCount > 0;
            }
            // The remaining case is a grounded Stake. Its base moves toward the caster by half of
            // reach, capped at 1.8, and its scale is reach/2.6 clamped to 0.8–4. With no target,
            // that gives an offset of 1.2 and a scale of about 0.92.
            Vector3 origin = Targets.Ground(ground + toward * Mathf.Min(1.8f, reach * 0.5f), 8f);
            Spawn(HashiramaAssets.stakeEffect, origin, (strike - origin).normalized, toward, Mathf.Clamp(reach / 2.6f, 0.8f, 4f));
            return Targets.Blast(body, strike, HashiramaStaticValues.stakeRadius, damage, crit, Vector3.up * 600f, DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic).hitCount > 0;
        }

        /// <summary>
        /// Root-asset path. It spawns lash pieces, tree or thorn pieces and dust by kind, fires any
        /// Cluster ring blast now, and queues the main blast after lashDelay.
        /// </summary>
        static bool Storm(CharacterBody body, Kind kind, CharacterBody enemy, Vector3 strike, Vector3 ground, Vector3 toward, bool high, float damage, bool crit) {
            Vector3 foot = body.footPosition;
            // A target standing within 2.5 of ground found within 6 below it counts as low, even
            // when its core sits more than 4 up.
            if (enemy && Targets.GroundUnder(enemy.footPosition, 6f, out Vector3 enemyGround) && enemy.footPosition.y - enemyGround.y < 2.5f) high = false;
            // Lash counts: Stake 1, Branch 2, Tree 2 only when high, otherwise 0, and Cluster 3
            // when high, otherwise 2.
            int count = kind == Kind.Stake ? 1 : kind == Kind.Branch ? 2 : kind == Kind.Tree ? (high ? 2 : 0) : (high ? 3 : 2);
            if (count > 0) {
                List<WoodSurfaces.Surface> picked = WoodSurfaces.Pick(strike, foot, count, HashiramaStaticValues.lashMinimum, HashiramaStaticValues.lashReach);
                // With no surface found, it tries a root aimed 6 units to the side of the strike
                // and uses it as the one surface when reached. If not reached, it draws a tendril
                // lash instead.
                if (picked.Count == 0) {
                    Vector3 sideways = Vector3.Cross(Vector3.up, toward);
                    Vector3 root = Targets.RootToward(body, strike + sideways * 6f, out bool reached);
                    if (reached) picked.Add(new WoodSurfaces.Surface { point = root, normal = Vector3.up, distance = Vector3.Distance(root, strike) });
                    else Lash(Targets.RootToward(body, strike, out _), strike, enemy);
                }
                // Even indices use root and odd ones rootBranch. The take value runs 0, 0, 1, 1, 0
                // for i = 0 to 4.
                for (int i = 0; i < picked.Count; i++) StormLash(i % 2 == 0 ? HashiramaAssets.root : HashiramaAssets.rootBranch, picked[i], strike, (uint)((i / 2) % 2));
            }
            if (!high) {
                if (kind == Kind.Tree || kind == Kind.Cluster) {
                    Quaternion facing = Util.QuaternionSafeLookRotation(-toward);
                    float scale = kind == Kind.Cluster ? 2.835f : HashiramaStaticValues.treeScale;
                    // facing looks along -toward, so subtracting its forward places the tree
                    // treeAhead × modelScale × scale from the ground point toward the caster.
                    Vector3 at = ground - facing * (Vector3.forward * HashiramaStaticValues.treeAhead * HashiramaStaticValues.modelScale * scale);
                    foreach (GameObject part in new[] { HashiramaAssets.treeGrow, HashiramaAssets.treeRoots, HashiramaAssets.treeLeaves }) Piece(part, at, facing, 0u, HashiramaStaticValues.treeSpeed, scale);
                    Util.PlaySound(HashiramaSounds.woodHeavy, body.gameObject);
                }
            }
            if (!high && kind == Kind.Branch) {
                Quaternion facing = Util.QuaternionSafeLookRotation(-toward);
                // Same placement rule as the tree, with an offset of 0.8 × modelScale × 1.6 and a
                // fixed scale of 1.6.
                Piece(HashiramaAssets.thorns, ground - facing * (Vector3.forward * 0.8f * HashiramaStaticValues.modelScale * 1.6f), facing, 0u, 1.6f, 1.6f);
            }
            if (HashiramaAssets.dust && !high) EffectManager.SpawnEffect(HashiramaAssets.dust,
                new EffectData { origin = ground, scale = kind == Kind.Cluster ? 2.6f : 1.6f }, true);
            Util.PlaySound(HashiramaSounds.woodBurst, body.gameObject);
            // Radius and force per kind match the values used by the immediate paths in Call.
            float radius = kind == Kind.Cluster ? HashiramaStaticValues.clusterRadius : kind == Kind.Tree ? HashiramaStaticValues.treeRadius : HashiramaStaticValues.stakeRadius;
            Vector3 force = kind == Kind.Tree || kind == Kind.Cluster ? Vector3.up * (kind == Kind.Cluster ? 2200f : 2600f)
                : kind == Kind.Branch ? -toward * 1400f + Vector3.up * 500f : Vector3.up * 600f;
            if (kind == Kind.Cluster) {
                Vector3 at = Targets.Ground(foot, 4f);
                Vector3 away = -toward;
                for (int i = 0; i < 5; i++) {
                    Vector3 outward = Quaternion.AngleAxis(-70f + i * 35f, Vector3.up) * away;
                    Vector3 spot = Targets.Ground(at + outward * 3.5f, 6f);
                    Spawn(HashiramaAssets.spikeEffect, spot, (Vector3.up * 2f + outward).normalized, outward, 0.55f);
                }
                Targets.Blast(body, at + Vector3.up, HashiramaStaticValues.ringRadius, HashiramaStaticValues.ringDamage * body.damage, crit, Vector3.up * 1200f, DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic);
            }
            // High strikes, Stakes and Branches aim at the strike point. Low Trees and Clusters
            // aim 1.5 above the ground, like the grounded tree blast.
            Vector3 fallback = high || kind == Kind.Stake || kind == Kind.Branch ? strike : ground + Vector3.up * 1.5f;
            // Runs after lashDelay using the captured values. It stops if the caster is gone. It
            // follows the target to its current core only while the target is alive and within 4
            // units of the original strike. The hit count is not reported back.
            Later.Do(HashiramaStaticValues.lashDelay, () => {
                if (!body) return;
                Vector3 point = enemy && enemy.healthComponent && enemy.healthComponent.alive
                    && Vector3.Distance(enemy.corePosition, strike) < 4f
                    ? (high || kind == Kind.Stake || kind == Kind.Branch ? enemy.corePosition : fallback) : fallback;
                Targets.Blast(body, point, radius, damage, crit, force, DamageSource.Primary, HashiramaDamage.wood, DamageType.Generic);
            });
            // Converts the enemy reference to bool, so Call reports true whenever a target was
            // picked, before any damage lands.
            return enemy;
        }

        /// <summary>
        /// Orients a lash piece from the surface point toward the strike and skips pairs under 0.5
        /// apart. It uses the surface normal, flattened against the span, as the up vector, or
        /// world up when that normal nearly lines up with the span. Scale is length/24.57 clamped
        /// to 0.9–1.5, so 30 units gives about 1.22 and 10 units gives 0.9.
        /// </summary>
        static void StormLash(GameObject effect, WoodSurfaces.Surface surface, Vector3 strike, uint take) {
            if (!effect) return;
            Vector3 span = strike - surface.point;
            float length = span.magnitude;
            if (length < 0.5f) return;
            span /= length;
            Vector3 normal = Vector3.ProjectOnPlane(surface.normal, span);
            if (normal.sqrMagnitude < 0.01f) normal = Vector3.ProjectOnPlane(Vector3.up, span);
            float scale = Mathf.Clamp(length / 24.57f, 0.9f, 1.5f);
            Piece(effect, surface.point, Quaternion.LookRotation(span, normal.normalized), take, HashiramaStaticValues.lashSpeed, scale);
        }

        /// <summary>
        /// Passes take and speed to the effect through genericUInt and genericFloat.
        /// </summary>
        static void Piece(GameObject effect, Vector3 origin, Quaternion rotation, uint take, float speed, float scale) {
            if (!effect) return;
            EffectManager.SpawnEffect(effect, new EffectData { origin = origin, rotation = rotation,
                genericUInt = take, genericFloat = speed, scale = scale }, true);
        }

        /// <summary>
        /// The tendril runs from start = root to origin = strike and is parented to the enemy when
        /// there is one.
        /// </summary>
        static void Lash(Vector3 root, Vector3 strike, CharacterBody enemy) {
            if (!HashiramaAssets.tendrilEffect) return;
            EffectManager.SpawnEffect(HashiramaAssets.tendrilEffect,
                new EffectData { origin = strike, start = root, rootObject = enemy ? enemy.gameObject : null, genericFloat = 0.2f }, true);
        }

        static void Spawn(GameObject effect, Vector3 foot, Vector3 up, Vector3 facing, float scale) {
            if (!effect) return;
            // First faces along facing, then tilts world up onto up.
            Quaternion rotation = Quaternion.FromToRotation(Vector3.up, up) * Util.QuaternionSafeLookRotation(facing);
            EffectManager.SpawnEffect(effect, new EffectData { origin = foot, rotation = rotation, scale = scale }, true);
        }
    }
}

using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    internal static class Targets
    {
        public static bool EnemyNear(GameObject self, TeamIndex team, Vector3 point, float radius)
        {
            var own = self ? self.GetComponent<HealthComponent>() : null;
            // Triggers are included, so hurtbox colliders set as triggers are still found.
            foreach (var c in Physics.OverlapSphere(point, radius, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
            {
                var box = c.GetComponent<HurtBox>();
                // Team rules, friendly fire included, decide who counts as an enemy. The caster's
                // own health component is always skipped.
                if (box && box.healthComponent && box.healthComponent.alive
                    && box.healthComponent != own
                    && FriendlyFireManager.ShouldDirectHitProceed(box.healthComponent, team))
                    return true;
            }
            return false;
        }

        // The living enemy closest to the aim within a cone. When nothing is
        // found and the aim starts away from the body, the search is retried
        // from the body's centre.
        public static HurtBox UnderCrosshair(GameObject self, TeamIndex team, Ray aim, float range, float angle, bool sight = true)
        {
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = sight,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range,
                maxAngleFilter = angle
            };
            search.RefreshCandidates();
            // Filtering works on the candidates gathered by RefreshCandidates, so it has to come
            // after it.
            search.FilterOutGameObject(self);

            foreach (var box in search.GetResults())
            {
                if (box && box.healthComponent && box.healthComponent.alive && box.healthComponent.body)
                    return box;
            }

            var body = self ? self.GetComponent<CharacterBody>() : null;
            // Retries only when the aim starts more than 0.5 m from the core (0.25 is the square).
            // The retry starts at the core, so it recurses at most once.
            if (body && (aim.origin - body.corePosition).sqrMagnitude > 0.25f)
                return UnderCrosshair(self, team, new Ray(body.corePosition, aim.direction), range, angle, sight);
            return null;
        }

        // Living enemies within a radius, nearest first, one hurtbox per body.
        public static List<HurtBox> Near(TeamIndex team, Vector3 point, float radius, bool sight = false)
        {
            // A 180 degree cone makes this a plain sphere search, so the direction does not
            // matter.
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = sight,
                searchOrigin = point,
                searchDirection = Vector3.up,
                sortMode = BullseyeSearch.SortMode.Distance,
                maxDistanceFilter = radius,
                maxAngleFilter = 180f
            };
            search.RefreshCandidates();

            var boxes = new List<HurtBox>();
            var seen = new HashSet<HealthComponent>();
            foreach (var box in search.GetResults())
            {
                // Results are sorted by distance, so a body's nearest hurtbox is the one kept.
                // Later hurtboxes of the same body fail seen.Add.
                if (box && box.healthComponent && box.healthComponent.alive && seen.Add(box.healthComponent))
                    boxes.Add(box);
            }
            return boxes;
        }

        public static HurtBox Nearest(TeamIndex team, Vector3 point, float radius)
        {
            var all = Near(team, point, radius);
            return all.Count > 0 ? all[0] : null;
        }

        public static Vector3 AimPoint(GameObject self, Ray aim, float range)
        {
            RaycastHit hit;
            // On a miss, the point at full range is returned.
            if (Util.CharacterRaycast(self, aim, out hit, range, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore))
                return hit.point;
            return aim.GetPoint(range);
        }

        // Straight down to the ground under a point, or the point itself.
        public static Vector3 Ground(Vector3 point, float depth = 8f)
        {
            RaycastHit hit;
            // Starting 1.5 m up still hits a floor the point rests on or sinks into. The ray is
            // 1.5 m longer, so depth is measured from the point itself: the default casts 9.5 m.
            if (Physics.Raycast(point + Vector3.up * 1.5f, Vector3.down, out hit, depth + 1.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point;
            return point;
        }

        // Straight down from just above `point`; true when ground was found.
        public static bool GroundUnder(Vector3 point, float depth, out Vector3 ground)
        {
            RaycastHit hit;
            if (Physics.Raycast(point + Vector3.up * 1.5f, Vector3.down, out hit, depth + 1.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                ground = hit.point;
                return true;
            }
            ground = point;
            return false;
        }

        // Ground between a strike point and the body: rays step from just past
        // the strike toward the feet, and the first one that finds ground less
        // than 45 m below the strike wins. On a miss the feet are returned with
        // found == false.
        public static Vector3 RootToward(CharacterBody body, Vector3 strike, out bool found)
        {
            var feet = body.footPosition;
            var toward = feet - strike;
            toward.y = 0f;
            // Only the horizontal direction is used. When the strike is straight above or below
            // the feet, it falls back to behind the body.
            toward = toward.sqrMagnitude > 0.0001f ? toward.normalized : -body.transform.forward;
            foreach (float f in new[] { 0f, 0.25f, 0.5f, 0.75f, 1f })
            {
                // f = 0 starts 2 m past the strike toward the body, f = 1 is the feet, and the
                // steps between are even.
                var from = Vector3.Lerp(strike + toward * 2f, feet, f);
                Vector3 ground;
                // The 45 m limit is measured from the strike's height, not from the ray's start,
                // so a drop far below the strike is rejected.
                if (GroundUnder(from, 45f, out ground) && strike.y - ground.y < 45f)
                {
                    found = true;
                    return ground;
                }
            }
            found = false;
            return feet;
        }

        // Null-safe, defaulting to the player team.
        public static TeamIndex TeamOf(CharacterBody body)
        {
            return body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
        }

        // The first world point along an aim, passing through the caster's and
        // allies' hurtboxes; an enemy hit marks the ground under it.
        private static readonly RaycastHit[] aimHits = new RaycastHit[32];

        public static Vector3 AimedGround(CharacterBody self, Ray aim, float range)
        {
            int count = Physics.RaycastNonAlloc(aim, aimHits, range, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore);
            // RaycastNonAlloc returns hits in no set order. Only the first `count` entries are
            // current, so only those are sorted.
            System.Array.Sort(aimHits, 0, count, HitDistance.instance);

            var team = TeamOf(self);
            for (int i = 0; i < count; i++)
            {
                var box = aimHits[i].collider ? aimHits[i].collider.GetComponent<HurtBox>() : null;
                // A collider without a hurtbox is world geometry, and it ends the search.
                if (!box)
                    return aimHits[i].point;

                // Only an enemy is targeted, at the ground under its feet.
                var body = box.healthComponent ? box.healthComponent.body : null;
                // Hurtboxes of the caster, of allies, or without a body are passed through, and
                // the ray goes on.
                if (body && body != self && body.teamComponent && body.teamComponent.teamIndex != team)
                    return Ground(body.footPosition, 200f);
            }
            // With no hit, the ground under the far end is searched up to 400 m down.
            return Ground(aim.GetPoint(range), 400f);
        }

        private class HitDistance : IComparer<RaycastHit>
        {
            public static readonly HitDistance instance = new HitDistance();

            public int Compare(RaycastHit a, RaycastHit b)
            {
                return a.distance.CompareTo(b.distance);
            }
        }

        // One blast at a point, without falloff, carrying a modded damage type.
        public static BlastAttack.Result Blast(
            CharacterBody self,
            Vector3 point,
            float radius,
            float damage,
            bool crit,
            Vector3 force,
            DamageSource source,
            DamageAPI.ModdedDamageType type,
            DamageType extra = DamageType.Generic)
        {
            // Base force is zero, so only `force` pushes. NeverHitSelf keeps the caster out of its
            // own blast.
            var blast = new BlastAttack
            {
                attacker = self.gameObject,
                inflictor = self.gameObject,
                teamIndex = TeamOf(self),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = point,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damage,
                baseForce = 0f,
                bonusForce = force,
                crit = crit,
                damageType = new DamageTypeCombo(extra, DamageTypeExtended.Generic, source),
                procCoefficient = 1f
            };
            // Attached before Fire, so every hit from this blast carries the type.
            DamageAPI.AddModdedDamageType(blast, type);
            return blast.Fire();
        }
    }
}

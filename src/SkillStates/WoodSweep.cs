/*
 * A moving damage volume: Launch builds a GameObject carrying one HitBox and an OverlapAttack that
 * fires on every physics tick. Without a path, it flies straight when aimed upward or follows the
 * ground when nearly flat. Along calls Launch, then gives the new component a polyline to follow.
 * The sweep is destroyed after range / speed seconds, when its owner is gone, or when firing
 * throws.
 */
using HashiramaMod.Survivors.Hashirama.Components;
using KinematicCharacterController;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates
{
    public class WoodSweep : MonoBehaviour
    {
        OverlapAttack attack;
        GameObject owner;
        Vector3 direction;
        float range;
        float speed;
        float age;
        List<Vector3> line;
        float run;
        /// <summary>
        /// A handoff between the two static methods: Launch sets it last, and Along reads it right
        /// after calling Launch.
        /// </summary>
        static WoodSweep lastLaunched;

        public static void Along(GameObject owner, List<Vector3> line, float damage, bool crit, TeamIndex team, float speed, float width, float height, DamageSource source, DamageAPI.ModdedDamageType type)
        {
            if (line == null || line.Count < 2) return;
            Vector3 way = (line[1] - line[0]).normalized;
            // The path version has a 1.35× wider and 1.2× taller box, and its range is the whole
            // path length.
            Launch(owner, line[0], way, damage, crit, team, DragonLine.Length(line), speed, width * 1.35f, height * 1.2f, source, type);
            WoodSweep sweep = lastLaunched;
            if (!sweep) return;
            sweep.line = line;
            // The hitbox travels on the line; only its depth stays, as a thin wall.
            Transform box = sweep.transform.Find("Hitbox");
            // Centres the box back on the path point, undoing the raised offset Launch gave it.
            if (box) box.localPosition = Vector3.zero;
        }

        public static void Launch(GameObject owner, Vector3 start, Vector3 direction, float damage, bool crit, TeamIndex team, float range, float speed, float width, float height, DamageSource source, DamageAPI.ModdedDamageType type)
        {
            GameObject host = new GameObject("HashiramaWoodSweep");
            host.transform.SetPositionAndRotation(start, Util.QuaternionSafeLookRotation(direction));
            GameObject boxObject = new GameObject("Hitbox");
            boxObject.transform.SetParent(host.transform, false);
            // Bottom just under the feet: short steps must cross it, not pass over it.
            boxObject.transform.localPosition = new Vector3(0f, (height * 0.5f) - 0.5f, 0f);
            boxObject.transform.localScale = new Vector3(width, height, 4f);
            HitBox box = boxObject.AddComponent<HitBox>();
            HitBoxGroup group = host.AddComponent<HitBoxGroup>();
            group.groupName = "HashiramaWoodSweep";
            group.hitBoxes = new[] { box };

            WoodSweep component = host.AddComponent<WoodSweep>();
            component.owner = owner;
            component.direction = direction;
            component.range = range;
            component.speed = speed;
            component.attack = new OverlapAttack
            {
                attacker = owner,
                inflictor = owner,
                teamIndex = team,
                damage = damage,
                procCoefficient = 1f,
                hitEffectPrefab = HashiramaAssets.hitEffect,
                forceVector = (direction * 2200f) + (Vector3.up * 1200f),
                pushAwayForce = 0f,
                hitBoxGroup = group,
                isCrit = crit,
                damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, source)
            };
            DamageAPI.AddModdedDamageType(component.attack, type);
            lastLaunched = component;
        }

        // Position and way on the line, after `distance` of it.
        Vector3 OnLine(float distance, out Vector3 way)
        {
            // Walks the segments, subtracting each length from distance. For example, with
            // segments of 5 and 5, distance 7 lands 2/5 of the way along the second segment.
            for (int i = 1; i < line.Count; i++)
            {
                float segment = Vector3.Distance(line[i - 1], line[i]);
                if (distance <= segment || i == line.Count - 1)
                {
                    way = (line[i] - line[i - 1]).normalized;
                    // The lerp fraction is clamped, so running past the end stays on the final
                    // point; a zero-length segment returns its end point.
                    return Vector3.Lerp(line[i - 1], line[i], segment > 0.0001f ? Mathf.Clamp01(distance / segment) : 1f);
                }
                distance -= segment;
            }
            // Reached only when the line holds fewer than two points.
            way = direction;
            return line[line.Count - 1];
        }

        void FixedUpdate()
        {
            if (!owner)
            {
                Destroy(gameObject);
                return;
            }
            age += Time.fixedDeltaTime;
            // A path takes priority. Otherwise a climb above 0.15 moves straight, and flatter
            // directions step along the ground through GroundPath.
            if (line != null)
            {
                run += speed * Time.fixedDeltaTime;
                transform.SetPositionAndRotation(OnLine(run, out Vector3 way), Util.QuaternionSafeLookRotation(way));
            }
            else transform.position = direction.y > 0.15f
                ? transform.position + (direction * speed * Time.fixedDeltaTime)
                : GroundPath.Step(transform.position, direction, speed * Time.fixedDeltaTime);
            // Any exception from firing is logged, and the sweep is removed so it can't throw
            // again on every tick.
            try { attack.Fire(); }
            catch (Exception e)
            {
                Log.Error("WoodSweep: " + e);
                Destroy(gameObject);
                return;
            }
            // Lifetime is range / speed. For example, a range of 40 at speed 40 lasts 1 s.
            if (age >= (range / speed)) Destroy(gameObject);
        }
    }
}

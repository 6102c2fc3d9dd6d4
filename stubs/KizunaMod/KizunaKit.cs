// Replacement for the sibling mod KizunaMod: its shared helpers (gates, partners, blasts and strikes
// dealt as a body, skill recharge, timed buffs), written from the callers in src/Bonds.
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaKit
    {
        private static readonly Dictionary<(CharacterBody, object, string), float> gates = new Dictionary<(CharacterBody, object, string), float>();
        private static bool hooked;
        // Above zero while a blast or strike of the kit is landing: its hits are echoes.
        private static int echoing;

        public static bool Alive(CharacterBody body) => body && body.healthComponent && body.healthComponent.alive;

        public static bool Rooted(CharacterBody body) => body && body.HasBuff(RoR2Content.Buffs.Entangle);

        public static bool Within(CharacterBody a, CharacterBody b, float range)
            => a && b && (a.corePosition - b.corePosition).sqrMagnitude <= range * range;

        // A keyed cooldown: open (and then closed for `seconds`) once per body, second key and gate name.
        public static bool Ready(CharacterBody body, object with, string gate, float seconds)
        {
            if (!hooked)
            {
                hooked = true;
                Run.onRunDestroyGlobal += run => gates.Clear();
            }
            var key = (body, with, gate);
            if (gates.TryGetValue(key, out var open) && Time.fixedTime < open) return false;
            gates[key] = Time.fixedTime + seconds;
            return true;
        }

        // Partners of `partner` that are the character `characterId`, within `range` of `point`, nearest first.
        public static IEnumerable<CharacterBody> PartnersNear(CharacterBody partner, string characterId, Vector3 point, float range)
        {
            var found = Kizuna.Partners(partner, characterId);
            found.RemoveAll(body => (body.corePosition - point).sqrMagnitude > range * range);
            found.Sort((x, y) => (x.corePosition - point).sqrMagnitude.CompareTo((y.corePosition - point).sqrMagnitude));
            return found;
        }

        public static CharacterBody PartnerNear(CharacterBody partner, string characterId, Vector3 point, float range)
        {
            foreach (var body in PartnersNear(partner, characterId, point, range)) return body;
            return null;
        }

        // Live bodies of another team than `by`, within `radius` of `point`.
        public static IEnumerable<CharacterBody> Enemies(CharacterBody by, Vector3 point, float radius)
        {
            var found = new List<CharacterBody>();
            if (!by) return found;
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (body == by || !Alive(body) || (body.corePosition - point).sqrMagnitude > radius * radius) continue;
                if (by.teamComponent && body.teamComponent && body.teamComponent.teamIndex == by.teamComponent.teamIndex) continue;
                found.Add(body);
            }
            return found;
        }

        private static TeamIndex Team(CharacterBody body) => body.teamComponent ? body.teamComponent.teamIndex : default;

        // A blast dealt as `by`, with its team: `coefficient` times its damage.
        public static BlastAttack.Result Blast(CharacterBody by, Vector3 at, float radius, float coefficient, Vector3 force,
            DamageType damageType, float procCoefficient = 1f, float baseForce = 0f)
        {
            var blast = new BlastAttack
            {
                attacker = by.gameObject,
                inflictor = by.gameObject,
                teamIndex = Team(by),
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                position = at,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = by.damage * coefficient,
                baseForce = baseForce,
                bonusForce = force,
                crit = by.RollCrit(),
                damageType = new DamageTypeCombo(damageType, DamageTypeExtended.Generic, default),
                procCoefficient = procCoefficient,
            };
            echoing++;
            try { return blast.Fire(); }
            finally { echoing--; }
        }

        // One hit on `victim` dealt as `by`, unless the two are on one team.
        public static void Strike(CharacterBody by, CharacterBody victim, float coefficient, Vector3 force, DamageType damageType)
        {
            if (!by || !Alive(victim) || !FriendlyFireManager.ShouldDirectHitProceed(victim.healthComponent, Team(by))) return;
            var info = new DamageInfo
            {
                attacker = by.gameObject,
                inflictor = by.gameObject,
                damage = by.damage * coefficient,
                crit = by.RollCrit(),
                procCoefficient = 1f,
                position = victim.corePosition,
                force = force,
                damageColorIndex = DamageColorIndex.Default,
                damageType = new DamageTypeCombo(damageType, DamageTypeExtended.Generic, default),
                inflictedHurtbox = victim.mainHurtBox,
            };
            echoing++;
            try
            {
                victim.healthComponent.TakeDamage(info);
                if (GlobalEventManager.instance)
                {
                    GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
                    GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
                }
            }
            finally { echoing--; }
        }

        // A hit that the kit's own blast or strike is dealing right now.
        public static bool IsEcho(DamageInfo damageInfo) => damageInfo != null && echoing > 0;

        // Damage over time: the game's DoT damage-type bit (0x4000000).
        public static bool IsDot(DamageInfo damageInfo)
            => damageInfo != null && ((long)damageInfo.damageType.damageType & 0x4000000L) != 0;

        public static bool From(DamageInfo damageInfo, DamageSource source)
            => damageInfo != null && damageInfo.damageType.damageSource == source;

        // Runs the slot's recharge forward by `seconds`.
        public static void Recharge(CharacterBody body, SkillSlot slot, float seconds)
        {
            var skills = body ? body.skillLocator : null;
            if (!skills) return;
            GenericSkill skill = null;
            switch (slot)
            {
                case SkillSlot.Primary: skill = skills.primary; break;
                case SkillSlot.Secondary: skill = skills.secondary; break;
                case SkillSlot.Utility: skill = skills.utility; break;
                case SkillSlot.Special: skill = skills.special; break;
            }
            if (skill) skill.RunRecharge(seconds);
        }

        // Every running timed stack of `buff` on `body` lasts `seconds` longer.
        public static void Stretch(CharacterBody body, BuffDef buff, float seconds)
        {
            if (!body || !buff) return;
            var timed = body.timedBuffs;
            for (var i = 0; i < timed.Count; i++)
            {
                var entry = timed[i];
                if (entry.buffIndex != buff.buffIndex) continue;
                entry.timer += seconds;
                timed[i] = entry;
            }
        }

        // A vanilla visual effect by its name.
        public static GameObject GameVisual(string name)
            => LegacyResourcesAPI.Load<GameObject>("Prefabs/TemporaryVisualEffects/" + name);
    }
}

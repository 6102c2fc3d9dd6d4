using System;
using System.Collections.Generic;
using RoR2;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// Logs every hit his bodies deal: the skill's name, the damage, the running total per skill
    /// in this run, and the body note at the end.
    /// </summary>
    public static class DamageMeter
    {
        /// <summary>The skill name of a hit; null means none of his skills.</summary>
        public static Func<DamageInfo, string> tag;
        /// <summary>Appended to each line.</summary>
        public static Func<CharacterBody, string> bodyNote;

        private static string label;
        private static Func<CharacterBody, bool> isHis;
        private static readonly Dictionary<string, float> totals = new Dictionary<string, float>();

        public static void Init(string label, Func<CharacterBody, bool> isHis)
        {
            DamageMeter.label = label;
            DamageMeter.isHis = isHis;
            GlobalEventManager.onServerDamageDealt -= OnDamageDealt;
            GlobalEventManager.onServerDamageDealt += OnDamageDealt;
            Run.onRunDestroyGlobal -= OnRunDestroy;
            Run.onRunDestroyGlobal += OnRunDestroy;
        }

        private static void OnRunDestroy(Run run)
        {
            totals.Clear();
        }

        private static void OnDamageDealt(DamageReport report)
        {
            CharacterBody body = report.attackerBody;
            if (!body || !isHis(body)) return;
            string name = (tag != null ? tag(report.damageInfo) : null) ?? "other";
            float total;
            totals.TryGetValue(name, out total);
            total += report.damageDealt;
            totals[name] = total;
            string victim = report.victimBody ? report.victimBody.name : "?";
            string crit = report.damageInfo != null && report.damageInfo.crit ? " crit" : "";
            Log.Info(label + " meter: " + name + " " + report.damageDealt.ToString("0.##") + crit + " on " + victim
                + ", total " + total.ToString("0.##") + (bodyNote != null ? bodyNote(body) : ""));
        }
    }
}

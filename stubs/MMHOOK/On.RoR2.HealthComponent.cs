// Stand-in for the MMHOOK hooks (On.RoR2.*): the two HealthComponent hooks the mod adds.
// RoR2.HealthComponent runs its Heal and TakeDamageProcess through these chains; the last hook added is outermost.
using RoR2;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate float orig_Heal(global::RoR2.HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen);
        public delegate float hook_Heal(orig_Heal orig, global::RoR2.HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen);
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, DamageInfo damageInfo);

        private static hook_Heal heal;
        private static hook_TakeDamageProcess takeDamageProcess;

        public static event hook_Heal Heal
        {
            add { heal += value; }
            remove { heal -= value; }
        }

        public static event hook_TakeDamageProcess TakeDamageProcess
        {
            add { takeDamageProcess += value; }
            remove { takeDamageProcess -= value; }
        }

        internal static float CallHeal(orig_Heal inner, global::RoR2.HealthComponent self, float amount, ProcChainMask procChainMask, bool nonRegen)
        {
            orig_Heal call = inner;
            if (heal != null)
            {
                foreach (hook_Heal hook in heal.GetInvocationList())
                {
                    orig_Heal next = call;
                    call = (s, a, m, n) => hook(next, s, a, m, n);
                }
            }
            return call(self, amount, procChainMask, nonRegen);
        }

        internal static void CallTakeDamageProcess(orig_TakeDamageProcess inner, global::RoR2.HealthComponent self, DamageInfo damageInfo)
        {
            orig_TakeDamageProcess call = inner;
            if (takeDamageProcess != null)
            {
                foreach (hook_TakeDamageProcess hook in takeDamageProcess.GetInvocationList())
                {
                    orig_TakeDamageProcess next = call;
                    call = (s, d) => hook(next, s, d);
                }
            }
            call(self, damageInfo);
        }
    }
}

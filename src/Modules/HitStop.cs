using System;
using RoR2;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// A brief freeze on hits his bodies deal: the melee swing he is in pauses for its hit stop.
    /// </summary>
    public static class HitStop
    {
        private static Func<CharacterBody, bool> isHis;

        public static void Init(Func<CharacterBody, bool> isHis)
        {
            HitStop.isHis = isHis;
            GlobalEventManager.onServerDamageDealt -= OnDamageDealt;
            GlobalEventManager.onServerDamageDealt += OnDamageDealt;
        }

        private static void OnDamageDealt(DamageReport report)
        {
            CharacterBody body = report.attackerBody;
            if (!body || !isHis(body)) return;
            EntityStateMachine weapon = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon");
            BaseStates.BaseMeleeAttack melee = weapon ? weapon.state as BaseStates.BaseMeleeAttack : null;
            if (melee != null) melee.Freeze();
        }
    }
}

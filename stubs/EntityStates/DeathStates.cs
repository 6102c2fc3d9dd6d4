// Stand-in for the game's (Risk of Rain 2) death states that the mod names: Commando's DeathState and
// the False Son's SkyJumpDeathState with its static death event.
using System;

namespace EntityStates.Commando
{
    // The body stays dead: nothing leaves this state.
    public class DeathState : BaseState
    {
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}

namespace EntityStates.FalseSonBoss
{
    public class SkyJumpDeathState : BaseState
    {
        public static event Action falseSonDeathEvent;

        public override void OnEnter()
        {
            base.OnEnter();
            falseSonDeathEvent?.Invoke();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}

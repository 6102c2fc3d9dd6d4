using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Time-delayed work, pumped from one global fixed-update hook and cleared
    // when a run ends.
    //
    // `Safe` swallows and logs, so one failing action does not break the rest.
    public static class Later
    {
        private struct Pending
        {
            public float at;
            public Action action;
        }

        private static readonly List<Pending> pending = new List<Pending>();
        private static bool hooked;

        public static int Waiting { get { return pending.Count; } }

        // Diagnostics: how often the pump ticked and how many actions ran.
        public static int ticks;
        public static int ran;

        public static void Do(float seconds, Action action)
        {
            if (action == null)
                return;

            // Hooked once, on first use, and never unhooked. The run-end handler drops queued
            // actions so they do not fire in the next run.
            if (!hooked)
            {
                hooked = true;
                RoR2Application.onFixedUpdate += Tick;
                Run.onRunDestroyGlobal += run => pending.Clear();
            }

            // A delay of zero or less runs the action now, inside the caller's call.
            if (seconds <= 0f)
            {
                Safe(action);
                return;
            }
            pending.Add(new Pending { at = Time.fixedTime + seconds, action = action });
        }

        private static void Tick()
        {
            ticks++;
            if (pending.Count == 0)
                return;

            float now = Time.fixedTime;
            for (int i = 0; i < pending.Count; i++)
            {
                if (pending[i].at > now)
                    continue;

                var action = pending[i].action;
                // The entry is removed before it runs, and i-- keeps the index on the next entry.
                // An action queued from inside one is never due in the same pass.
                pending.RemoveAt(i);
                i--;
                Safe(action);
            }
        }

        private static void Safe(Action action)
        {
            try
            {
                // Counts every attempt, including ones that throw.
                ran++;
                action();
            }
            catch (Exception e)
            {
                Log.Error("Later: " + e);
            }
        }
    }
}

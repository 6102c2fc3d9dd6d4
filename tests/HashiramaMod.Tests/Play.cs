using System.Collections.Generic;
using RoR2;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HashiramaMod.Tests
{
    // Test helper over the example's host: a fresh run with him spawned and past his intro.
    public static class Play
    {
        public static CharacterBody Ready(DifficultyIndex difficulty = DifficultyIndex.Normal)
        {
            Host.StartRun(difficulty);
            var body = Host.SpawnPlayer(Vector3.zero);
            body.baseCrit = 0f; // his 1% would double a hit at random
            body.RecalculateStats();
            var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            for (int i = 0; i < 600 && !machine.IsInMainState(); i++) Host.Step(body, new string[0]);
            return body;
        }

        // Steps the frames with the named inputs held.
        public static void Frames(CharacterBody body, int frames, params string[] held)
        {
            for (int i = 0; i < frames; i++) Host.Step(body, held);
        }
    }
}

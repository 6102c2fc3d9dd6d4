using System.Collections.Generic;
using HashiramaMod.Survivors.Hashirama;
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
            DragonArt();
            var body = Host.SpawnPlayer(Vector3.zero);
            body.baseCrit = 0f; // his 1% would double a hit at random
            body.RecalculateStats();
            var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            for (int i = 0; i < 600 && !machine.IsInMainState(); i++) Host.Step(body, new string[0]);
            return body;
        }

        // The bundle stand-in gives blank art, so the dragon's shape (what the rush and haul ride on) is a small test
        // prop: a readable mesh between the head and tail bones that DragonShape reads once, before his first cast.
        private static void DragonArt()
        {
            if (!HashiramaAssets.dragonPrefab.transform.Find("head bone01"))
            {
                var art = new GameObject("HashiramaDragonShape");
                foreach (var (bone, z) in new[] { ("head bone01", 0f), ("spine bone12", -6f), ("part", 0f) })
                    new GameObject(bone).transform.SetParent(art.transform, false);
                art.transform.Find("spine bone12").localPosition = new Vector3(0f, 0f, -6f);
                var part = art.transform.Find("part").gameObject;
                part.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0f, 1f, -6f), new Vector3(1f, 0f, -6f) }, triangles = new[] { 0, 1, 2 } };
                part.AddComponent<MeshRenderer>();
                HashiramaAssets.dragonPrefab = GameObject.MakePrefab(art);
            }
        }

        // Steps the frames with the named inputs held.
        public static void Frames(CharacterBody body, int frames, params string[] held)
        {
            for (int i = 0; i < frames; i++) Host.Step(body, held);
        }
    }
}

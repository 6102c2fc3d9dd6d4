/*
 * Checks his spawn intro and the main state's movement by stepping frames with held inputs. The
 * intro tests set the static fade count to hold the screen black and reset it in a finally block,
 * because later tests share it. The wall tests build box colliders on the world layer and read the
 * motor's channeled anti-gravity count, which is 1 while he runs up a wall. The rest set aim and
 * move vectors directly, then read sprinting and the direction he faces.
 */
using HashiramaMod.Survivors.Hashirama;
using HashiramaMod.Survivors.Hashirama.Components;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using RoR2;
using UnityEngine;
using Xunit;

namespace HashiramaMod.Tests
{
    // Issue 15: the forest spawn intro (J24) and the main state's movement (J25).
    public class MovementTests
    {
        private static EntityStateMachine Body(CharacterBody him) => EntityStateMachine.FindByCustomName(him.gameObject, "Body");
        /// <summary>
        /// Unity's Vector3 == compares within a small tolerance, so computed velocities can match
        /// the products written in the tests.
        /// </summary>
        private static void Same(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, $"expected {expected}, got {actual}");
        private static int AntiGravity(CharacterBody him) => him.characterMotor.gravityParameters.channeledAntiGravityGranterCount;

        // A box of world geometry.
        private static void Wall(Vector3 centre, Vector3 size)
        {
            // On the world layer, the box acts as level geometry.
            var wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            wall.transform.position = centre;
            wall.AddComponent<BoxCollider>().size = size;
        }

        // Him standing at the origin, aiming +z, a 5 m high wall whose face is `gap` ahead.
        private static CharacterBody BesideAWall(float gap)
        {
            var him = Play.Ready();
            // A centre z of gap + 5 with depth 10 puts the near face at z = gap. A centre height
            // of 2.5 with height 5 puts the top at 5, where he lands in the climb test.
            Wall(new Vector3(0f, 2.5f, gap + 5f), new Vector3(10f, 5f, 10f));
            him.inputBank.aimDirection = Vector3.forward;
            return him;
        }

        [Fact]
        public void TheForestIntroWaitsForTheScreenThenRevealsHimAndInputSkipsIt()
        {
            Host.StartRun();
            // A fade count of 1 keeps the screen black. The finally block resets it because the
            // count is static.
            FadeToBlackManager.fadeCount = 1;
            try
            {
                var him = Host.SpawnPlayer(Vector3.zero);
                var model = him.modelLocator.modelTransform.GetComponent<CharacterModel>();
                Util.playedSounds.Clear();
                // After two seconds of black he is still in the intro: hidden once, invincible, no
                // forest sound yet, and facing back.
                Play.Frames(him, 120);
                Assert.IsType<HashiramaForestIntro>(Body(him).state);
                Assert.Equal(1, model.invisibilityCount);
                Assert.True(him.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
                Assert.DoesNotContain(HashiramaSounds.forest, Util.playedSounds);
                Same(Vector3.back, him.GetComponent<CharacterDirection>().forward);

                // The screen clears: the forest grows, he is revealed at 1.75 s, skippable from 2.2 s.
                FadeToBlackManager.fadeCount = 0;
                // One frame after the fade clears, the forest sound plays.
                Play.Frames(him, 1);
                Assert.Contains(HashiramaSounds.forest, Util.playedSounds);
                // At 102 frames after the clear (1.7 s) he is still hidden. At 108 frames (1.8 s)
                // he is past the 1.75 s reveal.
                Play.Frames(him, 101);
                Assert.Equal(1, model.invisibilityCount);
                Play.Frames(him, 6);
                Assert.Equal(0, model.invisibilityCount);
                // Holding jump up to 128 frames (about 2.13 s) doesn't skip. By 136 frames (about
                // 2.27 s, past 2.2 s) it does, which ends the invincibility and turns him forward.
                Play.Frames(him, 20, "jump");
                Assert.IsType<HashiramaForestIntro>(Body(him).state);
                Play.Frames(him, 8, "jump");
                Assert.IsType<HashiramaMain>(Body(him).state);
                Assert.False(him.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
                Same(Vector3.forward, him.GetComponent<CharacterDirection>().forward);
            }
            finally { FadeToBlackManager.fadeCount = 0; }
        }

        [Fact]
        public void TheIntroStartsAfterSixSecondsOfFadeAndEndsAt10Point2()
        {
            Host.StartRun();
            FadeToBlackManager.fadeCount = 1;
            try
            {
                var him = Host.SpawnPlayer(Vector3.zero);
                Util.playedSounds.Clear();
                // At 355 frames (about 5.92 s of fade) there is no forest sound; at 365 (about
                // 6.08 s) there is. The intro starts after six seconds even if the screen stays
                // black.
                Play.Frames(him, 355);
                Assert.DoesNotContain(HashiramaSounds.forest, Util.playedSounds);
                Play.Frames(him, 10);
                Assert.Contains(HashiramaSounds.forest, Util.playedSounds);
                // At 605 frames (about 10.08 s) he is still in the intro; at 615 (about 10.25 s)
                // he is in the main state.
                Play.Frames(him, 240);
                Assert.IsType<HashiramaForestIntro>(Body(him).state);
                Play.Frames(him, 10);
                Assert.IsType<HashiramaMain>(Body(him).state);
            }
            finally { FadeToBlackManager.fadeCount = 0; }
        }

        [Fact]
        public void HoldingJumpAgainstAWallRunsUpItAndBoostsOverTheLedge()
        {
            // With a 0.5 m gap, pushing forward and holding jump starts the run.
            var him = BesideAWall(0.5f);
            him.inputBank.moveVector = Vector3.forward;
            Play.Frames(him, 1, "jump");
            Play.Frames(him, 15, "jump");
            // Up at sprint speed x 1.25 = 7 x 1.45 x 1.25, pressed into the wall at 1, gravity off.
            Same(new Vector3(0f, 7f * 1.45f * 1.25f, 1f), him.characterMotor.velocity);
            Assert.Equal(1, AntiGravity(him));
            // Steps until the run stops granting anti-gravity, capped at 60 frames so the loop
            // always ends.
            int frames = 0;
            while (AntiGravity(him) == 1 && frames++ < 60) Play.Frames(him, 1, "jump");
            // The chest clears the top while the shins still find the face: up at the climb speed, in at half speed.
            Same(new Vector3(0f, 7f * 1.45f * 1.25f, 7f * 0.5f), him.characterMotor.velocity);
            // Still holding jump, the ledge boost lands him on the wall's top at y = 5.
            Play.Frames(him, 60, "jump");
            Assert.True(him.characterMotor.isGrounded, $"{him.footPosition} {him.characterMotor.velocity} {AntiGravity(him)}");
            Assert.Equal(5f, him.footPosition.y, 2);
        }

        [Fact]
        public void AWallCountsWithinReachAlongTheAimAndIsHandedOverOnce()
        {
            // Nothing pressed: the aim picks the wall; reach is capsule radius 0.5 + 0.6.
            var him = BesideAWall(1.2f);
            // A 1.2 m gap is past the 1.1 m reach, so no run starts; at 1 m, one does.
            Play.Frames(him, 1, "jump");
            Play.Frames(him, 10, "jump");
            Assert.Equal(0, AntiGravity(him));

            him = BesideAWall(1f);
            Play.Frames(him, 1, "jump");
            Play.Frames(him, 10, "jump");
            Assert.Equal(1, AntiGravity(him));
            // The utility cuts the run: the wall is handed to the next main state, and only to that one.
            Play.Frames(him, 2, "jump", "skill3");
            // HashiramaCast carries the wall direction across the utility, and the anti-gravity is
            // released once CatapultTree starts.
            var cast = him.GetComponent<HashiramaCast>();
            Assert.IsType<CatapultTree>(Body(him).state);
            Same(Vector3.forward, cast.wallInto);
            Assert.Equal(0, AntiGravity(him));
            // After 45 frames the next main state has taken the wall and the field is back to
            // zero, so no later main state gets it.
            Play.Frames(him, 45);
            Assert.IsType<HashiramaMain>(Body(him).state);
            Same(Vector3.zero, cast.wallInto);
        }

        [Fact]
        public void AttackingKeepsSprintOnlyWithin60DegreesOfTheAim()
        {
            var him = Play.Ready();
            him.inputBank.aimDirection = Vector3.forward;
            // atan2(0.8, 0.6) is about 53°, inside 60°, so sprint holds while skill2 is held.
            him.inputBank.moveVector = new Vector3(0.8f, 0f, 0.6f);   // 53° off
            Play.Frames(him, 5, "sprint", "skill2");
            Assert.True(him.isSprinting);
            // atan2(0.9, 0.43) is about 64°, so sprint drops within two frames.
            him.inputBank.moveVector = new Vector3(0.9f, 0f, 0.43f);  // 64° off
            Play.Frames(him, 2, "sprint", "skill2");
            Assert.False(him.isSprinting);
        }

        [Fact]
        public void AimingHeBackpedalsPast110DegreesAndKeepsItDownTo90()
        {
            var him = Play.Ready();
            him.inputBank.aimDirection = Vector3.forward;
            // The aim timer keeps him aiming for the whole loop.
            him.SetAimTimer(10f);
            // Order matters. At 100° he first faces the move, and 120° passes 110° and switches
            // him to the aim. Back at 100° he keeps the aim because it is still above 90°, and 85°
            // returns him to the move.
            foreach (var (angle, faces) in new[] { (100f, "move"), (120f, "aim"), (100f, "aim"), (85f, "move") })
            {
                var move = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;
                him.inputBank.moveVector = move;
                Play.Frames(him, 1);
                Same(faces == "move" ? move : Vector3.forward, him.GetComponent<CharacterDirection>().moveVector);
            }
        }
    }
}

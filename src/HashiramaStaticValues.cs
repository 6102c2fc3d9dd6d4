/*
 * Holds the kit's tuning numbers as compile-time constants plus a few static arrays. They are
 * grouped by basic attacks, utility, the sage and golem forms, and their specials. The constants
 * are baked into any code that reads them when it is built, so changing one needs that code
 * rebuilt; the arrays are read at run time. Arrays with four entries are indexed by form or level,
 * and arrays read together must keep matching lengths.
 */
using RoR2;
using R2API;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama
{
    // every number the kit is tuned by.
    public static class HashiramaStaticValues
    {
        public const float modelScale = 1.17f;

        public const float climbSpeedCoefficient = 1.25f;

        public const float climbWallDistance = 0.6f;

        public const float climbLedgeBoost = 9.0f;

        /// <summary>
        /// If the per-hit heal and the per-second cap count against the same measure, the cap is
        /// reached after about seven hits in one second (0.04 / 0.006 ≈ 6.7).
        /// </summary>
        public const float healPerHit = 0.006f;
        public const float healEnemyInterval = 0.5f;
        public const float healPerSecondMax = 0.04f;

        public const float saviaPerHealth = 0.01f;
        public const float saviaLifetime = 20.0f;

        // ranged normal
        public const float ringDamage = 1.1f;
        public const float ringRadius = 5f;
        public const float stakeRange = 22f;
        public const float stakeAngle = 18f;
        public const float stakeRadius = 2.6f;

        public const float treeRadius = 3.5f;
        public const float clusterRadius = 5f;

        /// <summary>
        /// The lash distances run in order: lashMinimum 7, lashRing 11, rootTakeReach 21, lashReach
        /// 22.
        /// </summary>
        public const float lashReach = 22f;
        public const float lashMinimum = 7f;
        public const float lashRing = 11f;
        public const float rootTakeReach = 21f;
        public const float lashSpeed = 2.2f;
        public const float lashDelay = 0.22f;

        public const float treeAhead = 0.5f;

        public const float treeScale = 2.1f;

        public const float treeSpeed = 1.6f;

        // airborne melee
        public const float airStakeDamage = 2.1f;
        public const float airMeleeDamage = 1f;
        public const float airSwingDuration = 0.45f;
        public const float swingReach = 6f;

        /// <summary>
        /// At 46 for up to 1.6, a dive covers at most 73.6 if the speed is held for the full
        /// duration.
        /// </summary>
        public const float diveAimAngle = 40f;
        public const float diveSpeed = 46f;
        public const float diveMaxDuration = 1.6f;
        public const float diveDamage = 5f;
        public const float diveRadius = 7f;

        // utility
        public const float dragonCooldown = 6f;
        public const float dragonCastTime = 0.3f;
        public const float dragonDamage = 3f;
        public const float dragonSlamDamage = 2f;
        public const float dragonSlamRadius = 6f;
        public const float dragonSlamProc = 0.5f;
        public const int dragonCarry = 3;
        public const float dragonSlamSpeed = 60f;

        public const float dragonRange = 40f;
        public const float dragonSpeed = 45f;
        public const float dragonWidth = 4.5f;
        public const float dragonLockAngle = 20f;
        public const float dragonHeight = 4f;

        public const float dragonRoot = 1.5f;

        public const float cloneStand = 2.5f;

        /// <summary>
        /// launchDistance over launchTime gives an average of about 47.6 per second (20 / 0.42).
        /// </summary>
        public const float launchCooldown = 6f;
        public const float launchCastTime = 0.18f;
        public const float launchDistance = 20f;
        public const float launchTime = 0.42f;
        public const float launchLift = 0.35f;
        public const float launchCarried = 0.5f;

        public const float launchKept = 0.6f;

        public const float launchBurstDelay = 0.75f;
        public const float launchBurstDamage = 4f;
        public const float launchBurstRadius = 7f;
        public const int launchStakes = 10;
        public const float launchStakeDamage = 1.5f;
        public const float launchStakeRadius = 3f;
        public const float burstReach = 13f;

        public const float rootsBind = 1.5f;

        public const float forestCooldown = 14f;
        public const float forestCastTime = 0.8f;
        public const float forestBurstShare = 0.45f;
        public const float forestWaveTime = 0.6f;
        public const float forestDamage = 9f;
        /// <summary>
        /// If the per-savia values are added once per savia, 50 savia give radius 37.5 and damage
        /// 10. The radius first passes the 50 cap at 134 savia (30 + 0.15 × 134 = 50.1).
        /// </summary>
        public const float forestDamagePerSavia = 0.02f;
        public const float forestRadius = 30f;
        public const float forestRadiusPerSavia = 0.15f;
        public const float forestMaxRadius = 50f;

        public const float forestHalfAngle = 38f;
        public const float forestBind = 3f;
        public const float forestAllyHeal = 0.1f;

        public const float forestStand = 3.5f;

        public const float forestRows = 3.7f;
        public const float forestSpacing = 4.9f;

        public const float forestClearing = 19f;

        public const float forestLane = 4.2f;

        public const float forestGroundSearch = 400f;

        /// <summary>
        /// At drainPerSecond 5, a full gauge of 100 lasts 20 seconds and one at enterThreshold 25
        /// lasts 5, if nothing refills it.
        /// </summary>
        public const float gaugeMax = 100f;
        public const float enterThreshold = 25f;
        public const float drainPerSecond = 5f;

        public const float formPower = 1.72f;

        public const float golemFormPower = 1.73f;

        /// <summary>
        /// From empty, 36 hits at 0.7 each reach enterThreshold 25, since 35 hits give only 24.5. A
        /// kill counts for about three hits.
        /// </summary>
        public const float gaugePerHit = 0.7f;
        public const float gaugePerKill = 2f;
        public const float leftoverPerSavia = 2f;
        public const float cellsSpentDuration = 6f;
        public const int golemLevel = 20;
        public const float enterDuration = 0.9f;
        public const float exitDuration = 0.35f;
        public const float sageArmor = 30f;
        public const float golemArmor = 60f;

        public const float sageAirDamage = 2.6f;
        public const float sageAirDuration = 0.5f;

        public const float bindPin = 2f;
        public const float toriiCooldown = 8f;
        public const float toriiCastTime = 0.3f;

        /// <summary>
        /// With 8 spaced 0.11 apart, the last comes 0.77 after the first (7 gaps × 0.11).
        /// </summary>
        public const int toriiCount = 8;
        public const int toriiTargets = 8;
        public const float toriiInterval = 0.11f;
        public const float toriiRange = 45f;
        public const float toriiAngle = 26f;
        public const float toriiDamage = 2.6f;
        public const float toriiRadius = 3.5f;
        public const float toriiStun = 2f;
        public const float toriiFallTime = 0.35f;

        public const float domeCooldown = 9f;
        public const float domeTime = 1.2f;
        public const float domeAirTime = 2f;
        public const float domeRadius = 4f;
        public const float domeDamage = 4f;
        public const float domeBurstRadius = 7.5f;

        public const float flowerCooldown = 12f;
        public const float flowerCastTime = 0.45f;
        public const float flowerRange = 60f;
        public const float flowerRadius = 13f;
        public const float flowerMinDistance = 12f;
        public const float flowerBurstDamage = 4f;
        public const float flowerStand = 5f;
        public const float flowerTick = 0.5f;
        public const float flowerTickDamage = 0.6f;
        public const float flowerSleep = 1f;
        public const int flowerCount = 7;
        public const int flowerTrees = 6;

        public const float golemReach = 13f;

        public const float golemDragonTrackRange = 45f;
        public const float golemDragonTrackAngle = 25f;

        public const float spearCooldown = 6f;
        public const float spearDuration = 0.75f;
        public const float spearShare = 0.42f;
        public const int spearCount = 3;
        public const float spearDamage = 5.5f;
        public const float spearRadius = 6f;
        public const float spearSpeed = 70f;
        public const float golemDragonDamage = 6f;

        public const float chargeCooldown = 7f;
        public const float chargeDistance = 26f;
        public const float chargeTime = 0.75f;
        public const float chargeDamage = 6f;
        public const float chargeWidth = 9f;
        public const float stopDamage = 4f;
        public const float stopRadius = 10f;

        public const float buddhaCooldown = 18f;
        public const float buddhaCastTime = 0.6f;
        public const float buddhaRainTime = 2.2f;
        /// <summary>
        /// Spread evenly over buddhaRainTime 2.2, the 24 hands would come about 0.092 apart (2.2 /
        /// 24). Changing either the count or the time changes that spacing.
        /// </summary>
        public const int buddhaHands = 24;
        public const float buddhaHandDamage = 2.8f;
        public const float buddhaHandRadius = 6f;
        public const float buddhaSpread = 18f;
        public const float buddhaFinalDamage = 25f;
        public const float buddhaFinalRadius = 14f;

        public const float buddhaRange = 70f;
        public const float buddhaHeight = 38f;

        public const float buddhaAhead = 30f;

        public const float buddhaSide = 24f;
        public const float buddhaSink = 1.5f;

        /// <summary>
        /// This is the only negative scalar in the table.
        /// </summary>
        public const float golemCameraDistance = -21f;

        // level damage for melee, then stake, on all four forms.
        public static readonly float[] meleeDamage = { 1f, 1f, 1.2f, 0f };
        /// <summary>
        /// stakeDamage, stakeDurations and stakeShare each hold four entries in the same form order
        /// as meleeDamage, so one form index reads matching values across all four arrays. The last
        /// form has melee damage 0 but the largest stake damage, 2.8.
        /// </summary>
        public static readonly float[] stakeDamage = { 1.3f, 1.45f, 1.6f, 2.8f };
        public static readonly float[] stakeDurations = { 0.45f, 0.5f, 0.5f, 0.8f };
        public static readonly float[] stakeShare = { 0.3f, 0.4f, 0.35f, 0.38f };

        /// <summary>
        /// Form 0 has one hit window and the other forms have two. sageStarts, sageEnds and
        /// sageDamage line up entry by entry, and each start is below its end (form 1: 0.36 to 0.50
        /// and 0.74 to 0.88). Each form's sageEarlyExit lies after its last end.
        /// </summary>
        public static readonly float[][] sageStarts = { new[] { 0.30f }, new[] { 0.36f, 0.74f }, new[] { 0.42f, 0.74f }, new[] { 0.20f, 0.52f } };
        public static readonly float[][] sageEnds = { new[] { 0.50f }, new[] { 0.50f, 0.88f }, new[] { 0.56f, 0.88f }, new[] { 0.34f, 0.68f } };
        public static readonly float[][] sageDamage = { new[] { 3.2f }, new[] { 2.0f, 2.0f }, new[] { 2.0f, 2.2f }, new[] { 2.2f, 3.6f } };
        public static readonly float[] sageDurations = { 0.55f, 0.85f, 0.8f, 0.8f };
        public static readonly float[] sageEarlyExit = { 0.70f, 0.92f, 0.92f, 0.85f };

        /// <summary>
        /// This array has only three entries, so it covers indices 0 to 2, one fewer than the other
        /// form arrays.
        /// </summary>
        public static readonly float[] sageAirShare = { 0.45f, 0.50f, 0.62f };

        // hit pattern in the golem's chain, level 1 to 4.
        public static readonly int[][] golemDragonFrames =
        {
            new[] { 9, 12, 15, 18 },
            new[] { 9, 12, 15, 21, 27 },
            new[] { 15, 36, 57, 78 },
            new[] { 21, 33, 45, 57, 69 }
        };

        // where those sit relative to him.
        public static readonly Vector3[][] golemDragonPoints =
        {
            new[] { new Vector3(0.4f, 1.6f, 6.4f), new Vector3(-2.4f, 1f, 14.2f), new Vector3(-4.7f, 1f, 22.1f), new Vector3(-6f, 1f, 30.4f) },
            new[] { new Vector3(-2.4f, 3.8f, -1.6f), new Vector3(-0.1f, 4.4f, 3.5f), new Vector3(5f, 1f, 2.3f), new Vector3(6.2f, 1f, -11f), new Vector3(5.8f, 1f, -25.3f) },
            new[] { new Vector3(0f, 2.2f, 0f), new Vector3(0f, 9.6f, 0f), new Vector3(0f, 17.3f, 0f), new Vector3(0f, 21.5f, 0f) },
            new[] { new Vector3(1.2f, 2f, 7.8f), new Vector3(0.4f, 4.1f, 25.1f), new Vector3(-2.4f, 4f, 42.4f), new Vector3(-3.2f, 1f, 59.6f), new Vector3(0.2f, 1f, 76.3f) }
        };

        /// <summary>
        /// Levels 1 to 4 are indexed 0 to 3, as in the frames and points above. Those two arrays
        /// match pair by pair in inner length (4, 5, 4 and 5 entries).
        /// </summary>
        public static readonly float[] golemDragonRadius = { 6f, 7f, 12f, 7f };

        /// <summary>
        /// Written over 15 with float literals, so no integer division occurs. The values are about
        /// 0.733, 1.067, 3 and 2.667.
        /// </summary>
        public static readonly float[] golemDragonLength = { 11f / 15f, 16f / 15f, 3f, 40f / 15f };

        /// <summary>
        /// Each of these arrays has four entries, in the same level order as golemDragonRadius.
        /// </summary>
        public static readonly float[] golemDurations = { 0.9f, 1.05f, 0.95f, 1.45f };
        public static readonly float[] golemDamage = { 3f, 3f, 3.5f, 4f };
        public static readonly float[] golemDragonHit = { 3f, 3f, 3.5f, 6f };
        public static readonly float[] golemHitShare = { 0.28f, 0.27f, 0.33f, 0.25f };

        /// <summary>
        /// Each entry sits above the matching golemHitShare (0.62 over 0.28 for the first). If both
        /// are fractions of golemDurations, the exit therefore comes after the hit.
        /// </summary>
        public static readonly float[] golemEarlyExit = { 0.62f, 0.60f, 0.62f, 0.7f };
    }
}

/*
 * Drives him through his forms with the shared Play helpers. Kills and direct gauge additions fill
 * the form gauge, and a held "form" input enters or leaves a form. Each test then checks the body
 * machine, the swapped skills, stats, buffs, HUD and aura. Gauge, form and buffs stay on the body
 * from frame to frame, so every assert depends on the steps before it.
 */
using System.Linq;
using System.Reflection;
using HashiramaMod.Forms;
using HashiramaMod.Survivors.Hashirama;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using RoR2;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace HashiramaMod.Tests
{
    public class FormTests
    {
        // Kills made by him (proc 0, so only the kill feeds the gauge: 2 each).
        internal static void Kills(CharacterBody him, int count)
        {
            // Each enemy spawns one metre further out, from 30 m ahead. The 1e6 damage kills it in
            // one hit, so every pass adds exactly one kill.
            for (int i = 0; i < count; i++)
            {
                var enemy = Host.SpawnEnemy("LemurianMaster", new Vector3(0f, 0f, 30f + i));
                enemy.healthComponent.TakeDamage(new DamageInfo { attacker = him.gameObject, damage = 1e6f, procCoefficient = 0f, position = enemy.corePosition });
            }
        }

        /// <summary>
        /// The "Body" machine holds FormEnter and FormExit while a form starts or ends.
        /// </summary>
        private static EntityStateMachine BodyMachine(CharacterBody body) => EntityStateMachine.FindByCustomName(body.gameObject, "Body");

        // The HUD a frame after the gauge gains `gain`: the fill's share of the bar's width, and its alpha. The engine
        // stand-in has no scene search, so the HUD's root is read from its field.
        private static (float, float) Hud(CharacterBody him, float gain)
        {
            FormGauge.Add(him, gain);
            Play.Frames(him, 1);
            // The private static field "hud" is read by reflection, so renaming it in FormHud
            // breaks this helper. "Gauge/Fill" is the path below that root.
            var hud = (GameObject)typeof(FormHud).GetField("hud", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var fill = (RectTransform)hud.transform.Find("Gauge/Fill");
            // A gauge of 10 gives an x of 0.1, so the fill is read as a share of 100 points.
            return (fill.anchorMax.x, fill.GetComponent<Image>().color.a);
        }

        [Fact]
        public void TheKeyEntersSageModeAtAQuarterGaugeAndLeavingEarlyGivesSap()
        {
            var him = Play.Ready();
            Kills(him, 12);
            Assert.Equal(24f, FormGauge.Read(him));
            // Twelve kills give 24, one short of the quarter (25), so the press does nothing.
            Play.Frames(him, 3, "form");
            Play.Frames(him, 60);
            Assert.False(HashiramaForms.IsIn(him));

            // A thirteenth kill brings the gauge to 26, which is enough, so the press first puts
            // the body machine in FormEnter.
            Kills(him, 1);
            Play.Frames(him, 3, "form");
            Assert.IsType<FormEnter>(BodyMachine(him).state);
            Play.Frames(him, 60);
            Assert.True(HashiramaForms.IsSage(him));
            Assert.Same(HashiramaForms.sageSwords, him.skillLocator.primary.skillDef);
            Assert.Same(HashiramaForms.thousandArms, him.skillLocator.special.skillDef);
            // Sage adds 30 to his armor of 20 and scales his damage of 12 by 1.72.
            Assert.Equal(20f + 30f, him.armor);
            Assert.Equal(12f * 1.72f, him.damage, 3);
            float before = FormGauge.Read(him);
            // Sixty frames, one second, drain 5 from the gauge.
            Play.Frames(him, 60);
            float left = FormGauge.Read(him);
            Assert.Equal(before - 5f, left, 3);

            // Pressing again leaves early: the gauge empties, and half of what was left becomes
            // sap, rounded down (21 left gives 10 stacks). No cells are spent.
            Play.Frames(him, 3, "form");
            Assert.IsType<FormExit>(BodyMachine(him).state);
            Assert.False(HashiramaForms.IsIn(him));
            Assert.Equal(0f, FormGauge.Read(him));
            Assert.Equal(Mathf.FloorToInt(left * 0.5f), him.GetBuffCount(HashiramaBuffs.saviaBuff));
            Assert.Equal(0, him.GetBuffCount(HashiramaBuffs.cellsSpentBuff));
            Assert.NotSame(HashiramaForms.sageSwords, him.skillLocator.primary.skillDef);
            Assert.Equal(20f, him.armor);
        }

        [Fact]
        public void AtMasteryTwentyTheGolemComesAndRunningDrySpendsHisCells()
        {
            var him = Play.Ready();
            // At level 20 the same 26 gauge enters the golem form instead of Sage.
            him.level = 20f;
            Kills(him, 13);
            Play.Frames(him, 3, "form");
            Play.Frames(him, 60);
            Assert.True(HashiramaForms.IsGolem(him));
            Assert.Same(HashiramaForms.golemFists, him.skillLocator.primary.skillDef);
            Assert.Same(HashiramaForms.golemCharge, him.skillLocator.utility.skillDef);
            Assert.Equal(him.baseArmor + 60f, him.armor);

            // Five seconds without input let the gauge run dry; ending that way adds one
            // cellsSpent stack and gives no sap.
            Play.Frames(him, 60 * 5);
            Assert.False(HashiramaForms.IsIn(him));
            Assert.Equal(1, him.GetBuffCount(HashiramaBuffs.cellsSpentBuff));
            Assert.Equal(0, him.GetBuffCount(HashiramaBuffs.saviaBuff));
        }

        [Fact]
        public void DyingInFormEndsItWithoutSpendingHisCells()
        {
            var him = Play.Ready();
            Kills(him, 13);
            Play.Frames(him, 3, "form");
            Play.Frames(him, 90);
            // With no attacker set, the 1e6 damage kills him while he is in form.
            him.healthComponent.TakeDamage(new DamageInfo { damage = 1e6f, position = him.corePosition });
            Play.Frames(him, 2);
            // Death ends the form without the cellsSpent stack that running dry leaves.
            Assert.False(HashiramaForms.IsIn(him));
            Assert.Equal(0, him.GetBuffCount(HashiramaBuffs.cellsSpentBuff));
        }

        [Fact]
        public void TheHudBarFollowsTheGaugeFaintUntilAQuarterAndFullInForm()
        {
            var him = Play.Ready();
            // The gains add up to 0, 10, 25 and 30. Below 25 the fill shows at alpha 0.4; from 25
            // on it shows at full alpha.
            Assert.Equal((0f, 0.4f), Hud(him, 0f));
            Assert.Equal((0.1f, 0.4f), Hud(him, 10f));
            Assert.Equal((0.25f, 1f), Hud(him, 15f));
            Assert.Equal((0.3f, 1f), Hud(him, 5f));
            Play.Frames(him, 3, "form");
            // After 150 frames in form the gauge is below the quarter but above 1, and the bar
            // stays opaque while he is in form.
            Play.Frames(him, 150);
            Assert.InRange(FormGauge.Read(him), 1f, 24f);
            Assert.Equal(1f, Hud(him, 0f).Item2);
        }

        [Fact]
        public void TheSageLookWearsTheAuraUntilTheFormEnds()
        {
            var him = Play.Ready();
            Kills(him, 13);
            // Cleared so that only sounds from entering the form are counted.
            Util.playedSounds.Clear();
            Play.Frames(him, 3, "form");
            Play.Frames(him, 30);
            var model = him.modelLocator.modelTransform;
            // Instantiated copies carry the prefab name plus "(Clone)", and that name is how the
            // aura is found under the model.
            var aura = model.Find(HashiramaAssets.sageAuraPrefab.name + "(Clone)");
            Assert.True(aura);
            // The rise's own sound and the burst effect's.
            Assert.Equal(2, Util.playedSounds.Count(s => s == HashiramaSounds.sage));

            Play.Frames(him, 3, "form");
            Play.Frames(him, 60);
            Assert.True(aura);
            // On leaving, the aura is unparented but still exists. Unity's bool check turns false
            // only once it is destroyed, within the next 60 frames.
            Assert.Null(aura.parent);
            Play.Frames(him, 60);
            Assert.False(aura);
        }
    }
}

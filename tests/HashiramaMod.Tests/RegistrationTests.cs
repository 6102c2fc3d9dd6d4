/*
 * Starts a run and checks in one pass that the plugin has put him in the game's catalogs. This
 * covers his body stats, survivor and AI master, skill families, skins with their unlocks and
 * achievements, his buff, damage types, an entity state and the form key. It ends by spawning him
 * and checking that his spawn intro state is running.
 */
using System.Linq;
using HashiramaMod.Survivors.Hashirama;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace HashiramaMod.Tests
{
    public class RegistrationTests
    {
        [Fact]
        public void ThePluginRegistersHimInTheGamesCatalogs()
        {
            Host.StartRun();

            var bodyPrefab = BodyCatalog.FindBodyPrefab("QuaneniaHashiramaBody");
            var body = bodyPrefab.GetComponent<CharacterBody>();
            // Base stats, in order: max health, regen, armor, damage, move speed, jump count.
            Assert.Equal((160f, 2.5f, 20f, 12f, 7f, 2), (body.baseMaxHealth, body.baseRegen, body.baseArmor, body.baseDamage, body.baseMoveSpeed, body.baseJumpCount));
            var survivor = SurvivorCatalog.FindSurvivorDefFromBody(bodyPrefab);
            // Unity's bool conversion on `Object`: true only if a display prefab is set and alive.
            Assert.True(survivor.displayPrefab);
            Assert.True(MasterCatalog.FindMasterPrefab("QuaneniaHashiramaMonsterMaster").GetComponent<CharacterMaster>().bodyPrefab == bodyPrefab);

            var skills = bodyPrefab.GetComponent<SkillLocator>();
            var slots = new[] { skills.primary, skills.secondary, skills.utility, skills.special };
            Assert.All(slots, s => Assert.Contains(s.skillFamily, SkillCatalog.allSkillFamilies));
            // The cast fails if the primary is not a `SteppedSkillDef`; its combo must have four
            // steps.
            Assert.Equal(4, ((SteppedSkillDef)skills.primary.skillFamily.variants[0].skillDef).stepCount);
            Assert.Equal(14f, skills.special.skillFamily.variants[0].skillDef.baseRechargeInterval);

            var skins = HashiramaSkins.skins;
            Assert.Equal(new[] { "QUANENIA_HASHIRAMA_DEFAULT_SKIN", "QUANENIA_HASHIRAMA_ALIVE_SKIN_NAME", "QUANENIA_HASHIRAMA_HOKAGE_SKIN_NAME" }, skins.Select(s => s.nameToken));
            Assert.Equal("Reanimated", LanguageAPI.GetString(skins[0].nameToken));
            Assert.Equal("Reanimado", LanguageAPI.GetString(skins[0].nameToken, "es-ES"));
            // The default skin is always available; the other two are gated by the mastery and
            // False Son unlocks.
            Assert.Null(skins[0].unlockableDef);
            Assert.Same(UnlockableCatalog.GetUnlockableDef(HashiramaMastery.unlockableIdentifier), skins[1].unlockableDef);
            Assert.Same(UnlockableCatalog.GetUnlockableDef(HashiramaFalseSon.unlockableIdentifier), skins[2].unlockableDef);
            Assert.NotNull(AchievementManager.GetAchievementDef(HashiramaMastery.identifier));
            Assert.NotNull(AchievementManager.GetAchievementDef(HashiramaFalseSon.identifier));

            Assert.Equal(BuffCatalog.FindBuffIndex("HashiramaSavia"), HashiramaBuffs.saviaBuff.buffIndex);
            Assert.NotEqual(HashiramaDamage.wood, HashiramaDamage.dragon);
            // A non-negative index means `WoodSwing` was registered as an entity state.
            Assert.True(EntityStateCatalog.GetStateIndex(typeof(WoodSwing)) >= 0);
            Assert.Equal(KeyCode.X, HashiramaForms.key.Value.MainKey);

            var spawned = Host.SpawnPlayer(Vector3.zero);
            Assert.Equal(160f, spawned.healthComponent.fullHealth);
            // After one frame the "Body" state machine should be running his forest intro.
            Frame.Step();
            Assert.IsType<HashiramaForestIntro>(EntityStateMachine.FindByCustomName(spawned.gameObject, "Body").state);
        }
    }
}

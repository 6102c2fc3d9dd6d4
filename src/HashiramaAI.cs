using R2API;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using HashiramaMod.Modules;

namespace HashiramaMod.Survivors.Hashirama
{
    /// <summary>
    /// The AI master that drives his body as a monster or a summon.
    /// </summary>
    public static class HashiramaAI
    {
        public static void Init(GameObject bodyPrefab, string masterName)
        {
            GameObject master = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), masterName, true);

            CharacterMaster characterMaster = master.GetComponent<CharacterMaster>();
            if (!characterMaster)
                characterMaster = master.AddComponent<CharacterMaster>();
            characterMaster.bodyPrefab = bodyPrefab;
            if (!master.GetComponent<BaseAI>())
                master.AddComponent<BaseAI>();

            // The base master's own drivers are for its own body's skills.
            foreach (AISkillDriver driver in master.GetComponents<AISkillDriver>())
                Object.DestroyImmediate(driver);

            // Drivers are tried in order: the long-cooldown skills first, the combo last.
            AddDriver(master, "Forest", SkillSlot.Special, 0f, 30f);
            AddDriver(master, "Dragon", SkillSlot.Secondary, 0f, 40f);
            // The catapult flings him away, so it is for when enemies are close.
            AddDriver(master, "Catapult", SkillSlot.Utility, 0f, 8f);
            AddDriver(master, "Mokuton", SkillSlot.Primary, 0f, 8f);
            AddDriver(master, "Chase", SkillSlot.None, 0f, float.PositiveInfinity);

            Content.AddMasterPrefab(master);
        }

        private static void AddDriver(GameObject master, string customName, SkillSlot skillSlot, float minDistance, float maxDistance)
        {
            AISkillDriver driver = master.AddComponent<AISkillDriver>();
            driver.customName = customName;
            driver.skillSlot = skillSlot;
            driver.requireSkillReady = skillSlot != SkillSlot.None;
            driver.minDistance = minDistance;
            driver.maxDistance = maxDistance;
            driver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            driver.aimType = AISkillDriver.AimType.AtCurrentEnemy;
        }
    }
}

/*
 * Gathers the bodies, masters, survivors, skills, states, effects, buffs, unlockables and network
 * sounds the mod builds into one static ContentPack, and serves that pack to the game through an
 * IContentPackProvider. The Add methods append straight to the pack's collections. The
 * CreateAndAdd methods first build the ScriptableObject and then return it, so callers keep a
 * reference to what was registered. When the game asks for content, GenerateContentPackAsync
 * copies the filled pack into the output.
 */
using System;
using System.Collections;
using RoR2;
using RoR2.Audio;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// Fills the mod's one content pack. Everything must be added before the game loads content.
    /// </summary>
    public static class Content
    {
        public static void AddCharacterBodyPrefab(GameObject bodyPrefab)
        {
            ContentPacks.contentPack.bodyPrefabs.Add(bodyPrefab);
        }

        public static void AddMasterPrefab(GameObject masterPrefab)
        {
            ContentPacks.contentPack.masterPrefabs.Add(masterPrefab);
        }

        public static void AddSurvivorDef(SurvivorDef survivorDef)
        {
            ContentPacks.contentPack.survivorDefs.Add(survivorDef);
        }

        public static void AddSkillDef(SkillDef skillDef)
        {
            ContentPacks.contentPack.skillDefs.Add(skillDef);
        }

        public static void AddSkillFamily(SkillFamily skillFamily)
        {
            ContentPacks.contentPack.skillFamilies.Add(skillFamily);
        }

        public static void AddEntityState(Type entityState)
        {
            ContentPacks.contentPack.entityStateTypes.Add(entityState);
        }

        public static void AddEffectDef(EffectDef effectDef)
        {
            ContentPacks.contentPack.effectDefs.Add(effectDef);
        }

        /// <summary>
        /// Only the name, color, stacking, debuff flag and icon are set; every other BuffDef field
        /// keeps its default.
        /// </summary>
        public static BuffDef CreateAndAddBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.iconSprite = buffIcon;

            ContentPacks.contentPack.buffDefs.Add(buffDef);
            return buffDef;
        }

        /// <summary>
        /// The identifier becomes the asset's cachedName; the name token and icon are what the
        /// unlock shows.
        /// </summary>
        public static UnlockableDef CreateAndAddUnlockbleDef(string identifier, string nameToken, Sprite achievementIcon)
        {
            UnlockableDef unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockableDef.cachedName = identifier;
            unlockableDef.nameToken = nameToken;
            unlockableDef.achievementIcon = achievementIcon;

            ContentPacks.contentPack.unlockableDefs.Add(unlockableDef);
            return unlockableDef;
        }

        public static NetworkSounds CreateAndAddNetworkSounds(string eventName)
        {
            // The event name is also used as the asset name, so two sounds built from the same
            // event share a name.
            NetworkSounds sound = ScriptableObject.CreateInstance<NetworkSounds>();
            sound.name = eventName;
            sound.eventName = eventName;

            ContentPacks.contentPack.networkSoundEventDefs.Add(sound);
            return sound;
        }
    }

    /// <summary>
    /// A sound event played over the network; its index is given when the game loads content.
    /// </summary>
    public class NetworkSounds : NetworkSoundEventDef
    {
    }

    /// <summary>
    /// Hands the mod's content pack to the game.
    /// </summary>
    public class ContentPacks : IContentPackProvider
    {
        /// <summary>
        /// Created when the class is first used, with the plugin's GUID as identifier, the same
        /// value the provider reports. Every Add method and GenerateContentPackAsync share this one
        /// pack.
        /// </summary>
        internal static ContentPack contentPack = new ContentPack { identifier = HashiramaPlugin.GUID };

        public string identifier => HashiramaPlugin.GUID;

        /// <summary>
        /// The pack is filled during the plugin's Awake, so there is nothing to load here and the
        /// step ends at once.
        /// </summary>
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the gathered collections into the output pack the game builds from.
            ContentPack.Copy(contentPack, args.output);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            yield break;
        }
    }
}

// Stand-in for the game (Risk of Rain 2): content defs (survivors, buffs, unlockables, effects, network sounds),
// the catalogs, and RoR2.ContentManagement's content packs, which the host loads once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Audio
{
    public enum NetworkSoundEventIndex
    {
        Invalid = -1
    }
}

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }

        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);

        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);

        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    /// <summary>
    /// This is empty in the stub, but the game's args also carry a progress receiver that providers
    /// report their loading progress into.
    /// </summary>
    public class LoadStaticContentAsyncArgs
    {
    }

    public class GetContentPackAsyncArgs
    {
        public ContentPack output;
    }

    public class FinalizeAsyncArgs
    {
    }

    public class ContentPack
    {
        public string identifier;
        /// <summary>
        /// The game keeps these in named asset collections, not plain lists; here each is a List,
        /// which Copy relies on when it builds a new one from the source.
        /// </summary>
        public List<GameObject> bodyPrefabs = new List<GameObject>();
        public List<GameObject> masterPrefabs = new List<GameObject>();
        public List<SurvivorDef> survivorDefs = new List<SurvivorDef>();
        public List<SkillDef> skillDefs = new List<SkillDef>();
        public List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public List<BuffDef> buffDefs = new List<BuffDef>();
        public List<Type> entityStateTypes = new List<Type>();
        public List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        public List<EffectDef> effectDefs = new List<EffectDef>();
        public List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            foreach (var field in typeof(ContentPack).GetFields())
            {
                if (field.FieldType.IsGenericType)
                {
                    field.SetValue(dest, Activator.CreateInstance(field.FieldType, field.GetValue(src)));
                }
            }
        }
    }

    public static class ContentManager
    {
        public static event Action<Action<IContentPackProvider>> collectContentPackProviders;

        public static readonly List<ContentPack> loadedContentPacks = new List<ContentPack>();

        // Collects every provider's pack, fills the catalogs (the game's own content first), then raises onLoad.
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            loadedContentPacks.Clear();
            loadedContentPacks.Add(GameAssets.BaseContent());
            foreach (IContentPackProvider provider in providers)
            {
                Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                var args = new GetContentPackAsyncArgs { output = new ContentPack { identifier = provider.identifier } };
                Run(provider.GenerateContentPackAsync(args));
                loadedContentPacks.Add(args.output);
            }

            List<T> All<T>(Func<ContentPack, List<T>> field) => loadedContentPacks.SelectMany(p => field(p) ?? new List<T>()).Where(x => x != null).Distinct().ToList();

            BodyCatalog.SetBodyPrefabs(All(p => p.bodyPrefabs));
            MasterCatalog.SetMasterPrefabs(All(p => p.masterPrefabs));
            SurvivorCatalog.SetSurvivorDefs(All(p => p.survivorDefs));
            SkillCatalog.SetSkillDefs(All(p => p.skillDefs));
            SkillCatalog.SetSkillFamilies(All(p => p.skillFamilies));
            BuffCatalog.SetBuffDefs(All(p => p.buffDefs));
            EntityStateCatalog.SetStateTypes(All(p => p.entityStateTypes));
            UnlockableCatalog.SetUnlockableDefs(All(p => p.unlockableDefs));
            EffectCatalog.SetEntries(All(p => p.effectDefs));
            NetworkSoundEventCatalog.SetNetworkSoundEventDefs(All(p => p.networkSoundEventDefs));
            AchievementManager.CollectAchievementDefs();

            foreach (IContentPackProvider provider in providers)
            {
                Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            }
            RoR2Application.onLoad?.Invoke();
        }

        // The game steps each provider's coroutine to its end, one after another.
        private static void Run(IEnumerator steps)
        {
            while (steps.MoveNext())
            {
            }
        }
    }
}

namespace RoR2
{
    public enum SurvivorIndex
    {
        None = -1
    }

    public enum UnlockableIndex
    {
        None = -1
    }

    public enum EffectIndex
    {
        Invalid = -1
    }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public Color primaryColor;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
        public bool hidden;

        public SurvivorIndex survivorIndex { get; set; } = SurvivorIndex.None;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
        public Sprite achievementIcon;
        public bool hidden;

        public UnlockableIndex index { get; set; } = UnlockableIndex.None;
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;

        public EffectDef()
        {
        }

        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;

        public NetworkSoundEventIndex index { get; set; } = NetworkSoundEventIndex.Invalid;
    }

    public static class BodyCatalog
    {
        private static readonly List<GameObject> bodyPrefabs = new List<GameObject>();

        public static void SetBodyPrefabs(IEnumerable<GameObject> prefabs)
        {
            bodyPrefabs.Clear();
            bodyPrefabs.AddRange(prefabs);
            for (int i = 0; i < bodyPrefabs.Count; i++)
            {
                var body = bodyPrefabs[i].GetComponent<CharacterBody>();
                if (body)
                {
                    body.bodyIndex = (BodyIndex)i;
                }
            }
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int i = bodyPrefabs.FindIndex(p => p && p.name == bodyName);
            return i < 0 ? BodyIndex.None : (BodyIndex)i;
        }

        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            var body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return body ? body.bodyIndex : BodyIndex.None;
        }

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex)
        {
            int i = (int)bodyIndex;
            return i >= 0 && i < bodyPrefabs.Count ? bodyPrefabs[i] : null;
        }

        public static GameObject FindBodyPrefab(string bodyName)
        {
            return GetBodyPrefab(FindBodyIndex(bodyName));
        }
    }

    public static class MasterCatalog
    {
        private static readonly List<GameObject> masterPrefabs = new List<GameObject>();

        public static void SetMasterPrefabs(IEnumerable<GameObject> prefabs)
        {
            masterPrefabs.Clear();
            masterPrefabs.AddRange(prefabs);
        }

        public static GameObject FindMasterPrefab(string masterName)
        {
            return masterPrefabs.Find(p => p && p.name == masterName);
        }
    }

    public static class SurvivorCatalog
    {
        private static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();

        public static void SetSurvivorDefs(IEnumerable<SurvivorDef> defs)
        {
            survivorDefs.Clear();
            survivorDefs.AddRange(defs);
            for (int i = 0; i < survivorDefs.Count; i++)
            {
                survivorDefs[i].survivorIndex = (SurvivorIndex)i;
            }
        }

        public static SurvivorDef FindSurvivorDefFromBody(GameObject bodyPrefab)
        {
            return survivorDefs.Find(d => d.bodyPrefab == bodyPrefab);
        }
    }

    public static class UnlockableCatalog
    {
        private static readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();

        public static void SetUnlockableDefs(IEnumerable<UnlockableDef> defs)
        {
            unlockableDefs.Clear();
            unlockableDefs.AddRange(defs);
            for (int i = 0; i < unlockableDefs.Count; i++)
            {
                unlockableDefs[i].index = (UnlockableIndex)i;
            }
        }

        public static UnlockableDef GetUnlockableDef(string name)
        {
            return unlockableDefs.Find(d => d.cachedName == name);
        }

        public static UnlockableDef GetUnlockableDef(UnlockableIndex index)
        {
            int i = (int)index;
            return i >= 0 && i < unlockableDefs.Count ? unlockableDefs[i] : null;
        }
    }

    public static class EffectCatalog
    {
        private static readonly List<EffectDef> effectDefs = new List<EffectDef>();

        public static void SetEntries(IEnumerable<EffectDef> defs)
        {
            effectDefs.Clear();
            effectDefs.AddRange(defs);
            for (int i = 0; i < effectDefs.Count; i++)
            {
                effectDefs[i].index = (EffectIndex)i;
                var component = effectDefs[i].prefab ? effectDefs[i].prefab.GetComponent<EffectComponent>() : null;
                if (component)
                {
                    component.effectIndex = (EffectIndex)i;
                }
            }
        }

        public static EffectDef GetEffectDef(EffectIndex index)
        {
            int i = (int)index;
            return i >= 0 && i < effectDefs.Count ? effectDefs[i] : null;
        }
    }

    public static class NetworkSoundEventCatalog
    {
        private static readonly List<NetworkSoundEventDef> defs = new List<NetworkSoundEventDef>();

        public static void SetNetworkSoundEventDefs(IEnumerable<NetworkSoundEventDef> newDefs)
        {
            defs.Clear();
            defs.AddRange(newDefs);
            for (int i = 0; i < defs.Count; i++)
            {
                defs[i].index = (NetworkSoundEventIndex)i;
            }
        }

        public static NetworkSoundEventDef GetNetworkSoundEventDef(NetworkSoundEventIndex index)
        {
            int i = (int)index;
            return i >= 0 && i < defs.Count ? defs[i] : null;
        }

        public static string GetEventNameFromNetworkIndex(NetworkSoundEventIndex index)
        {
            var def = GetNetworkSoundEventDef(index);
            return def ? def.eventName : null;
        }
    }
}

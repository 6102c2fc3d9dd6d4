using System.IO;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// Loads the mod's asset bundle and the game's own assets, and registers effects.
    /// </summary>
    public static class Asset
    {
        /// <summary>
        /// The bundle is read from the plugin's own folder.
        /// </summary>
        public static AssetBundle LoadAssetBundle(string bundleName)
        {
            string folder = Path.GetDirectoryName(typeof(HashiramaPlugin).Assembly.Location);
            AssetBundle bundle = AssetBundle.LoadFromFile(Path.Combine(folder, bundleName));
            if (!bundle)
                Log.Error("could not load the asset bundle " + bundleName);
            return bundle;
        }

        /// <summary>
        /// One of the game's crosshairs, by its short name ("Standard", "Bandit2" ...).
        /// </summary>
        public static GameObject LoadCrosshair(string crosshairName)
        {
            GameObject crosshair = LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
            if (!crosshair)
                Log.Error("could not load the crosshair " + crosshairName);
            return crosshair;
        }

        /// <summary>
        /// A copy of the bundle's prefab made into an effect and registered. Null when the bundle
        /// lacks it.
        /// </summary>
        public static GameObject LoadEffect(AssetBundle assetBundle, string resourceName, string soundName, bool parentToTransform)
        {
            GameObject original = assetBundle.LoadAsset<GameObject>(resourceName);
            if (!original)
            {
                Log.ErrorAssetBundle(resourceName, assetBundle.name);
                return null;
            }

            GameObject effect = PrefabAPI.InstantiateClone(original, resourceName, false);
            MakeEffect(effect);

            EffectComponent effectComponent = effect.GetComponent<EffectComponent>();
            effectComponent.parentToReferencedTransform = parentToTransform;
            effectComponent.positionAtReferencedTransform = true;
            effectComponent.soundName = soundName;

            Content.AddEffectDef(new EffectDef(effect));
            return effect;
        }

        /// <summary>
        /// Registers an already built prefab as an effect that lasts the given seconds.
        /// </summary>
        public static GameObject RegisterEffect(GameObject effect, float duration)
        {
            MakeEffect(effect).duration = duration;
            Content.AddEffectDef(new EffectDef(effect));
            return effect;
        }

        // An effect needs these components; ones the prefab already has are kept.
        private static DestroyOnTimer MakeEffect(GameObject effect)
        {
            Need<NetworkIdentity>(effect);
            Need<VFXAttributes>(effect);
            Need<EffectComponent>(effect);
            return Need<DestroyOnTimer>(effect);
        }

        private static T Need<T>(GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (!component)
                component = gameObject.AddComponent<T>();
            return component;
        }
    }
}

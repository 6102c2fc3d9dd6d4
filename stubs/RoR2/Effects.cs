// Stand-in for the game (Risk of Rain 2): EffectManager and effect components, camera shake, DamageTrail,
// Util (sounds are recorded in Util.playedSounds, not played) and the Wwise soundbank loader.
using System.Collections.Generic;
using RoR2.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public Color color = Color.white;
        public Vector3 start;
        public uint genericUInt;
        public float genericFloat;
        public GameObject rootObject;

        public EffectData Clone()
        {
            return (EffectData)MemberwiseClone();
        }
    }

    public static class EffectManager
    {
        // Instantiates the effect; its EffectComponent gets the data before Start runs.
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            // The transmit flag is ignored here and the effect is only made locally, whereas the
            // game, when transmit is set, also sends the effect to clients.
            if (!effectPrefab)
            {
                return;
            }
            effectData = effectData ?? new EffectData();
            GameObject effect = Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            var component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData.Clone();
                if (component.applyScale)
                {
                    effect.transform.localScale = Vector3.one * effectData.scale;
                }
                if (component.parentToReferencedTransform && effectData.rootObject)
                {
                    effect.transform.SetParent(effectData.rootObject.transform, true);
                }
            }
        }

        public static void SpawnEffect(EffectIndex effectIndex, EffectData effectData, bool transmit)
        {
            var def = EffectCatalog.GetEffectDef(effectIndex);
            SpawnEffect(def?.prefab, effectData, transmit);
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
        {
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = Util.QuaternionSafeLookRotation(normal) }, transmit);
        }

        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 soundPosition, bool transmit)
        {
            string eventName = NetworkSoundEventCatalog.GetEventNameFromNetworkIndex(soundEventIndex);
            if (!string.IsNullOrEmpty(eventName))
            {
                Util.playedSounds.Add(eventName);
            }
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public EffectData effectData;
        public bool applyScale;
        public bool parentToReferencedTransform;
        /// <summary>
        /// This flag is stored but not acted on here; the game's EffectComponent moves the effect
        /// to the referenced transform when it is set.
        /// </summary>
        public bool positionAtReferencedTransform;
        public string soundName;

        private void Start()
        {
            if (!string.IsNullOrEmpty(soundName))
            {
                Util.PlaySound(soundName, gameObject);
            }
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        public bool resetAgeOnDisable;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age > duration)
            {
                Destroy(gameObject);
            }
        }

        private void OnDisable()
        {
            if (resetAgeOnDisable)
            {
                age = 0f;
            }
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public bool DoNotPool;
    }

    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }

    /// <summary>
    /// This emitter only counts down and then destroys itself; no camera is shaken, unlike the
    /// game's ShakeEmitter.
    /// </summary>
    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration;
        public float radius;
        public bool scaleShakeRadiusWithLocalScale;
        private float age;

        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale)
        {
            var gameObject = new GameObject("ShakeEmitter");
            gameObject.transform.position = position;
            var emitter = gameObject.AddComponent<ShakeEmitter>();
            emitter.wave = wave;
            emitter.duration = duration;
            emitter.radius = radius;
            emitter.scaleShakeRadiusWithLocalScale = scaleShakeRadiusWithLocalScale;
            return emitter;
        }

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// This only holds its segment prefab and spawns no damaging segments, unlike the game's trail.
    /// </summary>
    public class DamageTrail : MonoBehaviour
    {
        public GameObject segmentPrefab;
    }

    public static class Util
    {
        public static readonly List<string> playedSounds = new List<string>();

        /// <summary>
        /// This records the name and returns the list's new count, where the game posts a Wwise
        /// event and returns its playing ID.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString))
            {
                return 0u;
            }
            playedSounds.Add(soundString);
            return (uint)playedSounds.Count;
        }

        /// <summary>
        /// The RTPC name and value are ignored here; the game sets that RTPC on the object.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject, string RTPCstring, float RTPCvalue)
        {
            return PlaySound(soundString, gameObject);
        }

        /// <summary>
        /// attackSpeedStat is ignored here; the game passes it to the sound as an RTPC.
        /// </summary>
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat)
        {
            return PlaySound(soundString, gameObject);
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward)
        {
            return forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward) : Quaternion.identity;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 upwards)
        {
            return forward.sqrMagnitude > Mathf.Epsilon ? Quaternion.LookRotation(forward, upwards) : Quaternion.identity;
        }

        /// <summary>
        /// effectOriginMaster is ignored, so luck never rerolls the chance here as it does in the
        /// game.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f)
            {
                return false;
            }
            return Random.value * 100f < percentChance;
        }

        // The nearest hit that isn't part of the given body.
        public static bool CharacterRaycast(GameObject bodyObject, Ray ray, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new RaycastHit[64];
            int count = Physics.RaycastNonAlloc(ray, hits, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = default;
            float best = float.PositiveInfinity;
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                if (hits[i].distance < best && !IsPartOf(hits[i].collider, bodyObject))
                {
                    best = hits[i].distance;
                    hitInfo = hits[i];
                    found = true;
                }
            }
            return found;
        }

        private static bool IsPartOf(Collider collider, GameObject bodyObject)
        {
            if (!collider || !bodyObject)
            {
                return false;
            }
            var hurtBox = collider.GetComponent<HurtBox>();
            if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.gameObject == bodyObject)
            {
                return true;
            }
            for (Transform t = collider.transform; t; t = t.parent)
            {
                if (t.gameObject == bodyObject)
                {
                    return true;
                }
            }
            return false;
        }

        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId)
        {
            return NetworkServer.FindLocalObject(networkInstanceId);
        }
    }
}

namespace RoR2.WwiseUtils
{
    public class SoundbankLoader : MonoBehaviour
    {
        public string[] soundbankStrings;
    }
}

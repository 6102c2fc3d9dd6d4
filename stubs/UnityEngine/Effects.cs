// Stand-in for the Unity engine: particles, lights, animator, canvas, camera, screen and asset bundles. They keep their values and do nothing else.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType
    {
        Spot,
        Directional,
        Point,
        Area
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemGradientMode
    {
        Color,
        Gradient,
        TwoColors,
        TwoGradients,
        RandomColor
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy,
        Local,
        Shape
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [SerializeField] private float m_StartSizeMultiplier = 1f;
        [SerializeField] private float m_StartLifetimeMultiplier = 1f;
        [SerializeField] private ParticleSystemScalingMode m_ScalingMode = ParticleSystemScalingMode.Local;
        [SerializeField] private bool m_TextureSheetEnabled;

        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);

        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Affected(withChildren)) p.isPlaying = true;
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem p in Affected(withChildren)) p.isPlaying = false;
        }

        private ParticleSystem[] Affected(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get => system.m_StartColor;
                set => system.m_StartColor = value;
            }

            public float startSizeMultiplier
            {
                get => system.m_StartSizeMultiplier;
                set => system.m_StartSizeMultiplier = value;
            }

            public float startLifetimeMultiplier
            {
                get => system.m_StartLifetimeMultiplier;
                set => system.m_StartLifetimeMultiplier = value;
            }

            public ParticleSystemScalingMode scalingMode
            {
                get => system.m_ScalingMode;
                set => system.m_ScalingMode = value;
            }
        }

        public struct TextureSheetAnimationModule
        {
            private readonly ParticleSystem system;

            internal TextureSheetAnimationModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get => system.m_TextureSheetEnabled;
                set => system.m_TextureSheetEnabled = value;
            }
        }

        [System.Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                colorMin = color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public Color color
            {
                get => colorMax;
                set => colorMax = value;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public float range = 10f;
        public LightType type = LightType.Point;
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    // Keeps the parameters set on it and the state last played per layer.
    public class Animator : Behaviour
    {
        public float speed = 1f;
        private readonly Dictionary<string, (AnimatorControllerParameterType type, float value)> values = new Dictionary<string, (AnimatorControllerParameterType, float)>();
        private static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();
        private readonly Dictionary<int, string> played = new Dictionary<int, string>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                hashNames[h] = name;
                return h;
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var pair in values) list.Add(new AnimatorControllerParameter { name = pair.Key, type = pair.Value.type });
                return list.ToArray();
            }
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            played[layer < 0 ? 0 : layer] = stateName;
        }

        public void Update(float deltaTime)
        {
        }

        public int GetLayerIndex(string layerName) => -1;

        public bool HasState(int layerIndex, int stateID) => false;

        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);

        public void SetFloat(int id, float value) => Set(NameOf(id), AnimatorControllerParameterType.Float, value);

        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? v.value : 0f;

        public float GetFloat(int id) => GetFloat(NameOf(id));

        private void Set(string name, AnimatorControllerParameterType type, float value) => values[name] = (type, value);

        // Ids from StringToHash map back to the names seen; unknown ids keep their number as a name.
        private string NameOf(int id)
        {
            return hashNames.TryGetValue(id, out string n) ? n : "#" + id;
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class Camera : Behaviour
    {
    }

    public static class Screen
    {
        public static int width => 1920;

        public static int height => 1080;
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<(string, System.Type), Object> assets = new Dictionary<(string, System.Type), Object>();

        internal AssetBundle()
        {
        }

        public static AssetBundle LoadFromFile(string path)
        {
            return new AssetBundle { name = System.IO.Path.GetFileName(path) };
        }

        // Blank placeholders named as asked, the same instance for the same name and type.
        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue((name, typeof(T)), out Object asset) || !asset)
            {
                asset = MakeBlank(typeof(T), name);
                if (asset is GameObject shape && name == "HashiramaDragonShape") DragonArt(shape.transform);
                assets[(name, typeof(T))] = asset;
            }
            return (T)asset;
        }

        // The wood dragon's placeholder keeps what the mod reads of its art (what the rush and haul ride on): the head
        // and tail bones and one readable mesh between them.
        private static void DragonArt(Transform art)
        {
            foreach (var (bone, z) in new[] { ("head bone01", 0f), ("spine bone12", -6f), ("part", 0f) })
            {
                Transform child = new GameObject(bone).transform;
                child.SetParent(art, false);
                child.localPosition = new Vector3(0f, 0f, z);
            }
            var part = art.Find("part").gameObject;
            part.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0f, 1f, -6f), new Vector3(1f, 0f, -6f) }, triangles = new[] { 0, 1, 2 } };
            part.AddComponent<MeshRenderer>();
        }
    }
}

// Stand-in for the Unity engine: the frame loop (Frame.Step), Time, and the messages found by name through reflection.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Frame
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        private static readonly Dictionary<(System.Type, string), MethodInfo> messages = new Dictionary<(System.Type, string), MethodInfo>();

        public static event System.Action onFixedUpdate;

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                RunStarts();
                Tick("FixedUpdate");
                onFixedUpdate?.Invoke();
                Time.fixedFrames++;
                RunStarts();
                Tick("Update");
                Tick("LateUpdate");
                Time.frames++;
                DestroyDue();
            }
        }

        // Destroys every scene object at once (prefabs under the holder stay), clears the queues and resets Time.
        public static void Reset()
        {
            pendingDestroys.Clear();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go || go.transform.parent != null || GameObject.IsPrefabHolder(go)) continue;
                go.DestroyNow();
            }
            pendingDestroys.Clear();
            Time.frames = 0;
            Time.fixedFrames = 0;
            Input.Clear();
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            pendingDestroys.Add((obj, Time.frames / 60.0 + delay));
        }

        private static void DestroyDue()
        {
            double now = Time.frames / 60.0 + 1e-6;
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pendingDestroys.FindAll(p => p.due <= now);
                if (due.Count == 0) return;
                pendingDestroys.RemoveAll(p => p.due <= now);
                foreach (var p in due)
                {
                    if (p.obj) p.obj.DestroyNow();
                }
            }
        }

        private static void RunStarts()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c.started || !c.live || c.destroyed) continue;
                    c.started = true;
                    Call(c, "Start");
                }
            }
        }

        private static void Tick(string message)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c.started && c.live && !c.destroyed) Call(c, message);
                }
            }
        }

        // Awake when the object is first active, then OnEnable/OnDisable as activity and enabled say.
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.gameObject == null) return;
            bool active = c.gameObject.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            bool shouldLive = !c.destroyed && c.gameObject.activeInHierarchy && c.IsEnabled;
            if (shouldLive && !c.live)
            {
                c.live = true;
                Call(c, "OnEnable");
            }
            else if (!shouldLive && c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
        }

        internal static void Disable(Component c)
        {
            if (!c.live) return;
            c.live = false;
            Call(c, "OnDisable");
        }

        internal static void Call(object target, string message)
        {
            MethodInfo m = Find(target.GetType(), message);
            if (m == null) return;
            try
            {
                m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo Find(System.Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (System.Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(message, flags, null, System.Type.EmptyTypes, null);
                if (found != null) break;
            }
            messages[(type, message)] = found;
            return found;
        }
    }

    public static class Time
    {
        internal static long frames;
        internal static long fixedFrames;

        public static float deltaTime { get; internal set; } = 1f / 60f;

        /// <summary>
        /// Fixed at one sixtieth and read-only in this stub, while Unity defaults to 0.02 and lets
        /// it be set.
        /// </summary>
        public static float fixedDeltaTime => 1f / 60f;

        public static float time => (float)(frames / 60.0);

        public static float fixedTime => (float)(fixedFrames / 60.0);

        /// <summary>
        /// Always equal to time here because this stub has no timeScale; in Unity the two differ
        /// whenever timeScale is not 1.
        /// </summary>
        public static float unscaledTime => time;
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, long> heldSince = new Dictionary<KeyCode, long>();

        // Hosts and tests hold keys through this; GetKeyDown is true in the first frame a key is held.
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && !heldSince.ContainsKey(key))
            {
                heldSince[key] = Time.frames;
            }
            else if (!held)
            {
                heldSince.Remove(key);
            }
        }

        public static bool GetKey(KeyCode key) => heldSince.ContainsKey(key);

        public static bool GetKeyDown(KeyCode key) => heldSince.TryGetValue(key, out long f) && f == Time.frames;

        internal static void Clear()
        {
            heldSince.Clear();
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }
}

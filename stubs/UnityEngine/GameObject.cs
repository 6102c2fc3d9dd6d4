// Stand-in for the Unity engine: GameObject, Component, Behaviour, MonoBehaviour and their lifecycle.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private static GameObject prefabHolder;

        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        /// <summary>
        /// A plain field with no range check in this stub, while Unity only accepts layers 0 to 31
        /// and reports anything else.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params System.Type[] components) : this(name, true, components)
        {
        }

        internal GameObject(string name, bool live, params System.Type[] types)
        {
            this.name = name;
            System.Type transformType = typeof(Transform);
            foreach (System.Type t in types)
            {
                if (typeof(Transform).IsAssignableFrom(t)) transformType = t;
            }
            transform = (Transform)System.Activator.CreateInstance(transformType, true);
            transform.gameObject = this;
            components.Add(transform);
            Frame.objects.Add(this);
            foreach (System.Type t in types)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddQuiet(t);
            }
            if (live) RefreshTree(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        // Active ignoring the prefab holder: what GetComponentsInChildren(false) looks at, so prefabs can be searched.
        internal bool activeForSearch
        {
            get
            {
                if (!active) return false;
                Transform p = transform.parent;
                return p == null || p.gameObject == prefabHolder || p.gameObject.activeForSearch;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            RefreshTree(this);
        }

        internal void SetActiveQuiet(bool value) => active = value;

        // Parents go under the engine's inactive prefab holder, so it never wakes or ticks.
        public static GameObject MakePrefab(GameObject go)
        {
            if (!prefabHolder)
            {
                prefabHolder = new GameObject("Prefabs");
                prefabHolder.SetActive(false);
            }
            go.transform.SetParent(prefabHolder.transform, false);
            return go;
        }

        internal static bool IsPrefabHolder(GameObject go) => go is not null && ReferenceEquals(go, prefabHolder);

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(System.Type type)
        {
            // Neither a second Transform nor RequireComponent is checked here; Unity allows one
            // Transform per object and adds required components first.
            Component c = AddQuiet(type);
            Frame.Refresh(c);
            return c;
        }

        internal Component AddQuiet(System.Type type)
        {
            var c = (Component)System.Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public Component GetComponent(System.Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeForSearch) return;
            foreach (Component c in go.components)
            {
                if (c is T t) found.Add(t);
            }
            foreach (Transform child in go.transform.children)
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeForSearch) continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        // Runs Awake/OnEnable/OnDisable as the tree's activity now says.
        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) Frame.Refresh(c);
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child) RefreshTree(child.gameObject);
            }
        }

        private bool dying;

        internal override void DestroyNow()
        {
            if (destroyed || dying) return;
            dying = true;
            var tree = new List<GameObject>();
            Gather(this, tree);
            transform.SetParentQuiet(null);
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray()) Frame.Disable(c);
            }
            // Every OnDestroy runs while the components can still be found, as in the engine.
            var dyingComponents = new List<Component>();
            foreach (GameObject g in tree)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (!c.destroyed) dyingComponents.Add(c);
                }
            }
            foreach (Component c in dyingComponents)
            {
                if (c.awoken) Frame.Call(c, "OnDestroy");
            }
            foreach (Component c in dyingComponents) c.destroyed = true;
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                Frame.objects.Remove(g);
            }
        }

        private static void Gather(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children) Gather(child.gameObject, tree);
        }
    }

    public class Component : Object
    {
        internal bool awoken;
        internal bool live;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal override string GetName() => gameObject != null ? gameObject.name : "";

        internal override void SetName(string value)
        {
            if (gameObject != null) gameObject.name = value;
        }

        internal virtual bool IsEnabled => true;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public Component GetComponent(System.Type type) => gameObject.GetComponent(type);

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform takes the whole GameObject with it in this stub, while Unity
            // refuses and leaves the object in place.
            if (this is Transform)
            {
                gameObject.DestroyNow();
                return;
            }
            Frame.Disable(this);
            destroyed = true;
            if (awoken) Frame.Call(this, "OnDestroy");
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (gameObject != null) Frame.Refresh(this);
            }
        }

        internal override bool IsEnabled => m_Enabled;

        internal void SetEnabledQuiet(bool value) => m_Enabled = value;
    }

    public class MonoBehaviour : Behaviour
    {
    }
}

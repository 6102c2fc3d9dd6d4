// Stand-in for the Unity engine: Object (destroyed-is-null), ScriptableObject, Instantiate and Destroy.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class SerializeField : System.Attribute
    {
    }

    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value ?? "";

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a;
            bool bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Clone(original, parent, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return Clone(original, parent, instantiateInWorldSpace, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, null, false, (position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Clone(original, parent, false, (position, rotation));
        }

        private static T Clone<T>(T original, Transform parent, bool worldStays, (Vector3, Quaternion)? pose) where T : Object
        {
            if (!original) throw new System.ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                return (T)original.CopyPlain();
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = Cloner.CloneTree(source, map);
            Cloner.CopyFields(map);
            copy.name = source.name + "(Clone)";
            Transform t = copy.transform;
            if (worldStays)
            {
                t.SetParentQuiet(parent);
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            else
            {
                t.SetParentQuiet(parent);
            }
            if (pose.HasValue)
            {
                t.position = pose.Value.Item1;
                t.rotation = pose.Value.Item2;
            }
            GameObject.RefreshTree(copy);
            return (T)map[original];
        }

        // Non-hierarchy objects (materials, meshes, defs) are copied member-wise.
        internal virtual Object CopyPlain()
        {
            // This copy is shallow, so arrays, lists and other reference fields stay shared with
            // the original. Unity's Instantiate copies serialized data into a separate object.
            var copy = (Object)MemberwiseClone();
            copy.objectName = objectName + "(Clone)";
            return copy;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            Frame.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        // A blank placeholder of a type (asset bundles and unknown game assets): a prefab GameObject or a plain object.
        internal static Object MakeBlank(System.Type type, string name)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                return GameObject.MakePrefab(new GameObject(name));
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = GameObject.MakePrefab(new GameObject(name));
                return type == typeof(Transform) ? go.transform : go.AddComponent(type);
            }
            var o = (Object)System.Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(System.Type type)
        {
            var o = (ScriptableObject)System.Activator.CreateInstance(type, true);
            Frame.Call(o, "Awake");
            Frame.Call(o, "OnEnable");
            return o;
        }
    }
}

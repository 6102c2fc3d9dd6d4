// Stand-in for R2API (the modding API library): PrefabAPI.InstantiateClone makes a prefab copy of a prefab.
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            // Cloned under an inactive holder so that the copy doesn't wake before it becomes a prefab.
            var holder = new GameObject("PrefabAPI holder");
            holder.SetActive(false);
            GameObject clone = Object.Instantiate(g, holder.transform);
            clone.name = nameToSet;
            GameObject.MakePrefab(clone);
            Object.Destroy(holder);
            return clone;
        }
    }
}

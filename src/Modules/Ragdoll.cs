using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// The model's ragdoll for death.
    /// </summary>
    public static class Ragdoll
    {
        /// <summary>
        /// The model's bones are its children that carry a collider (hurtboxes aside). A model
        /// without any gets no ragdoll.
        /// </summary>
        public static void Setup(GameObject model)
        {
            List<Transform> bones = new List<Transform>();
            foreach (Collider collider in model.GetComponentsInChildren<Collider>(true))
                if (collider.transform != model.transform && !collider.GetComponent<HurtBox>())
                    bones.Add(collider.transform);
            if (bones.Count == 0)
                return;

            RagdollController ragdoll = model.GetComponent<RagdollController>();
            if (!ragdoll)
                ragdoll = model.AddComponent<RagdollController>();
            ragdoll.bones = bones.ToArray();
        }
    }
}

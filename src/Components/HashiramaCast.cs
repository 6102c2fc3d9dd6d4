/*
 * Get returns the body's existing HashiramaCast or adds one, so every state reading or writing
 * wallInto shares one instance per body.
 */
using HashiramaMod.Survivors.Hashirama.SkillStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Per-body data handed from one state to the next.
    public class HashiramaCast : MonoBehaviour
    {
        public Vector3 wallInto;

        public static HashiramaCast Get(GameObject body)
        {
            var cast = body.GetComponent<HashiramaCast>();
            return cast ? cast : body.AddComponent<HashiramaCast>();
        }
    }
}

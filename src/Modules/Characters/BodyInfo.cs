using UnityEngine;

namespace HashiramaMod.Modules.Characters
{
    /// <summary>
    /// The body's names and base stats, applied to its CharacterBody when the body is built.
    /// </summary>
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Texture characterPortrait;
        public Color bodyColor;
        // Where the survivor sits among the others in character select.
        public float sortPosition;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth;
        public float healthRegen;
        public float armor;
        public float damage;
        public float moveSpeed;

        public int jumpCount;
    }
}

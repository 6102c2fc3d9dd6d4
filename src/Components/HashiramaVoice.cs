using Rewired;

using R2API;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using HashiramaMod.Survivors.Hashirama;
using HashiramaMod.Survivors.Hashirama.Components;
using RoR2.Networking;
using UnityEngine;
using RoR2;

namespace HashiramaMod.Survivors.Hashirama.Components{
    // A line when a single blow takes a large share of his health, at most every few
    // seconds, and one when he dies.
    public class HashiramaVoice : MonoBehaviour {
        private const float heavyHit = 0.15f;
        private const float hurtCooldown = 4f;

        private HealthComponent health;
        private bool wasAlive = true;
        /// <summary>
        /// Far in the past, so the first heavy hit is never held back by the cooldown.
        /// </summary>
        private float lastHurt = -99f;
        private float lastHealth;

        private void Start() {
            health = GetComponent<HealthComponent>();
            if (health) lastHealth = health.combinedHealth;
        }

        private void Update() {
            if (!health || !wasAlive) return;

            if (!health.alive) {
                // Cleared for good, so the death line plays once and no hurt line follows it.
                wasAlive = false;
                StormVoice.Say(gameObject, HashiramaVoiceLines.Death, 1f, true);
                return;
            }

            var now = Time.time;
            var currentHealth = health.combinedHealth;
            // Measured frame to frame: with 500 full health, a drop of 75 or more within one frame
            // counts, but two smaller hits in separate frames do not.
            if (lastHealth - currentHealth >= heavyHit * health.fullCombinedHealth && now - lastHurt > hurtCooldown) {
                lastHurt = now;
                StormVoice.Say(gameObject, HashiramaVoiceLines.Hurt, 1f, false);
            }
            lastHealth = currentHealth;
        }
    }

    // A lobby line when he is shown on the character select screen.
    public class HashiramaLobbyVoice : MonoBehaviour {
        // He is drawn before the mannequin settles, so the saying waits a moment.
        private const float delay = 0.25f;

        private float shownAt;
        private bool said;

        private void OnEnable() {
            shownAt = Time.unscaledTime;
            said = false;
        }

        // Stop the line when he leaves the screen, so it does not play on.
        private void OnDisable() {
            VoiceBox.Hush(gameObject);
        }

        private void Update() {
            if (said || Time.unscaledTime - shownAt < delay) return;

            // Set before the slot check, so another player's slot never tries again.
            said = true;

            // Only for the local player's own slot.
            var slot = GetComponentInParent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
            // Without a slot or a network user, the line still plays.
            if (slot && slot.networkUser && !slot.networkUser.isLocalPlayer) return;

            StormVoice.Say(gameObject, HashiramaVoiceLines.Lobby, 1f, true);
        }
    }
}

using HG;

using R2API;
using Rewired;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using HashiramaMod.Survivors.Hashirama.Components;
using RoR2.Networking;
using RoR2.Audio;
using RoR2.Projectile;
using System;
using System.Collections.Generic;
using RoR2.UI;
using RoR2.Stats;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine;
using RoR2;

namespace HashiramaMod.Survivors.Hashirama.Components{
    // Dims an effect when it was not cast by one of the local players: particles, trails
    // and lines faded, lights lowered, solid materials swapped for a ghost material.
    public class OthersDim : MonoBehaviour {
        public const string bodyName = "QuaneniaHashiramaBody";
        /// <summary>
        /// Alpha is multiplied by this: 1 becomes .28, and .5 becomes .14.
        /// </summary>
        public const float fade = .28f;
        /// <summary>
        /// Lights keep 18% of their intensity.
        /// </summary>
        public const float lightLeft = .18f;
        public const float ghostLeft = .6f;

        /// <summary>
        /// Set elsewhere; while it is null, solid materials are left as they are.
        /// </summary>
        public static Material ghost;

        private bool decided, others;
        private static readonly Dictionary<Material, Material> ghosts = new Dictionary<Material, Material>();

        public float hold = 1f;

        public float woodScale = 1f;

        public bool Others {
            get {
                // Decided once per instance, so later changes to the local players do not change
                // it.
                if (!decided) {
                    decided = true;
                    others = ForOthers(gameObject);
                }
                return others;
            }
        }

        private void Start() {
            if (Others) Soften(gameObject);
        }

        // False when the effect's root body is a local player's; an effect without a root
        // body counts as ours when a local player is playing this survivor.
        public static bool ForOthers(GameObject effect) {
            var e = effect ? effect.GetComponent<EffectComponent>() : null;
            var data = e != null ? e.effectData : null;
            var root = data != null ? data.rootObject : null;
            var rootBody = root ? root.GetComponent<CharacterBody>() : null;

            foreach (var user in LocalUserManager.readOnlyLocalUsersList) {
                var body = user?.cachedBody;
                if (!body) continue;

                // With a root body, the match is by reference. Without one, a name such as
                // "QuaneniaHashiramaBody(Clone)" counts by its prefix. With no local bodies at
                // all, the effect counts as another player's.
                if (rootBody ? body == rootBody : body.name.StartsWith(bodyName)) return false;
            }
            return true;
        }

        // Fades every part of the effect in place.
        public static void Soften(GameObject effect) {
            foreach (var p in effect.GetComponentsInChildren<ParticleSystem>(true)) {
				var main = p.main;
				var color = main.startColor;

				// Gradient and curve modes are left as they are.
				switch (color.mode) {
					case ParticleSystemGradientMode.Color:
						main.startColor = Faded(color.color);
						break;
					case ParticleSystemGradientMode.TwoColors:
						main.startColor = new ParticleSystem.MinMaxGradient(Faded(color.colorMin), Faded(color.colorMax));
						break;
				}
			}
            foreach (var l in effect.GetComponentsInChildren<Light>(true)) {
                l.intensity *= lightLeft;
                // A fade rewrites the intensity from its saved full value, so that value is lowered too.
                var lightFade = l.GetComponent<LightFade>();
                if (lightFade) lightFade.intensity *= lightLeft;
            }
            foreach (var t in effect.GetComponentsInChildren<TrailRenderer>(true)) {
                t.startColor = Faded(t.startColor);
                t.endColor = Faded(t.endColor);
            }
			foreach (var t in effect.GetComponentsInChildren<LineRenderer>(true)) {
                t.startColor = Faded(t.startColor);
                t.endColor = Faded(t.endColor);
            }

            var block = new MaterialPropertyBlock();

            foreach (var r in effect.GetComponentsInChildren<Renderer>(true)) {
                // Those three were faded above.
                if (r is ParticleSystemRenderer || r is TrailRenderer || r is LineRenderer) continue;

                var materials = r.sharedMaterials;
                var swapped = false;

                // The wood grain overlay is dropped from the renderer altogether.
                if (Array.Exists(materials, m => m && m.shader && m.shader.name == "Quanenia/HashiramaWoodGrain")) {
                    // Empty slots are kept; only the overlay goes.
                    materials = Array.FindAll(materials, m => !m || !m.shader || m.shader.name != "Quanenia/HashiramaWoodGrain");
                    swapped = true;
                }

                for (var i = 0; i < materials.Length; i++) {
                    var material = materials[i];
                    if (!material) continue;

                    // Below 3000, Unity's transparent queue.
                    if (material.renderQueue < 3000) {
                        // Opaque and cutout materials cannot be faded by alpha, so they are
                        // swapped for the ghost material instead.
                        var ghost = Ghost(material);
                        if (ghost) {
                            materials[i] = ghost;
                            swapped = true;
                        }
                    }
                    else {
                        // A property block leaves the shared material, and other renderers using
                        // it, untouched.
                        r.GetPropertyBlock(block, i);
                        if (material.HasProperty("_TintColor")) block.SetColor("_TintColor", Faded(material.GetColor("_TintColor")));
                        if (material.HasProperty("_Color")) block.SetColor("_Color", Faded(material.GetColor("_Color")));
                        if (material.HasProperty("_Intensity")) block.SetFloat("_Intensity", material.GetFloat("_Intensity") * fade);
                        if (material.HasProperty("_Alpha")) block.SetFloat("_Alpha", material.GetFloat("_Alpha") * fade);
                        r.SetPropertyBlock(block, i);
                    }
                }

                if (swapped) {
                    // sharedMaterials hands back a copy, so the changed array must be set back.
                    r.sharedMaterials = materials;
                    r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
        }

        private static Color Faded(Color color) {
            color.a *= fade;
            return color;
        }

        // A ghost copy of a solid material, made once per material and cached.
        public static Material Ghost(Material solid) {
            if (!ghost) return null;
            // A cached copy that was destroyed is made again.
            if (ghosts.TryGetValue(solid, out var made) && made) return made;

            made = new Material(ghost) { name = solid.name + " (ghost)" };
            if (solid.HasProperty("_MainTex") && solid.mainTexture) {
                made.SetTexture("_MainTex", solid.mainTexture);
                made.SetTextureScale("_MainTex", solid.mainTextureScale);
                made.SetTextureOffset("_MainTex", solid.mainTextureOffset);
            }

            // The solid's colour and cutout are kept.
            var color = solid.HasProperty("_Color") ? solid.color : Color.white;
            // The ghost's transparency comes from its own `_Alpha` and rim, not from the solid's
            // alpha.
            color.a = 1f;
            made.SetColor("_Color", color);
            // For queues under 2400, the cutoff is 0 whatever the solid holds.
            made.SetFloat("_Cutoff", solid.HasProperty("_Cutoff") && solid.renderQueue >= 2400 ? solid.GetFloat("_Cutoff") : 0f);

            // A ghost alpha of .5 becomes .3.
            if (made.HasProperty("_Alpha")) made.SetFloat("_Alpha", made.GetFloat("_Alpha") * ghostLeft);
            if (made.HasProperty("_RimColor")) {
                var rim = made.GetColor("_RimColor");
                rim.a *= ghostLeft;
                made.SetColor("_RimColor", rim);
            }
            return ghosts[solid] = made;
        }

        /// <summary>
        /// Adds the dimming to each prefab that does not have it yet.
        /// </summary>
        /// <param name="hold">How long the effect is held -- see `hold`.</param>
        /// <param name="woodScale">How large the wood is seen -- see `woodScale`.</param>
        public static void AddTo(float hold, float woodScale, params GameObject[] prefabs) {
            foreach (var prefab in prefabs) {
                // A prefab that is already dimmed keeps its values.
                if (!prefab || prefab.GetComponent<OthersDim>()) continue;
                var dim = prefab.AddComponent<OthersDim>();
                dim.hold = hold;
                dim.woodScale = woodScale;
            }
        }
    }
}

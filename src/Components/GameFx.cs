using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Rewired;

namespace HashiramaMod.Survivors.Hashirama.Components{
    public static class GameFx {
        // Our particle materials swapped for the base game's by name: dust tinted to our
        // colour, fire and sparks as they are or with a blue chakra ramp. Dust puffs are
        // also shrunk and shortened.
        private const float puffSize = .6f;
        /// <summary>
        /// Both are multipliers on the puff's own values: a start size of 2 becomes 1.2, and a
        /// lifetime of 1 second becomes 0.75.
        /// </summary>
        private const float puffLife = .75f;

        /// <summary>
        /// Each stays null when its load fails, and every use checks for that, so the renderer then
        /// keeps its own material.
        /// </summary>
        private static Material dust, fire, chakra, sparks, chakraSparks;
        private static bool loaded;

        // The material by name on one of base's own effects
        private static Material Load(string effect, string particles) {
            try{ 
                // Blocks until the asset is loaded; a failing load lands in the catch below and
                // yields null.
                var root = Addressables.LoadAssetAsync<GameObject>(effect).WaitForCompletion();
                Transform node = null;

                if (root) {
                    foreach (var t in root.GetComponentsInChildren<Transform>(true))
                        if (t.name == particles) { node = t; break; }
                }
                var renderer = node ? node.GetComponent<Renderer>() : null;
                var material = renderer ? renderer.sharedMaterial : null;

                if (!material) Log.Error("GameFx: no " + particles + " in " + effect);
                return material;
            }
            catch (Exception e) {
                Log.Error("GameFx: " + effect + ": " + e.Message);
                return null;
            }
        }

        private static void Init() {
            if (loaded) return;
            // Set before loading, so the loads run only once; a material that failed stays null
            // for good.
            loaded = true;

            dust = Load("RoR2/Base/Meteor/MeteorStrikeImpact.prefab", "Dust");
            fire = Load("RoR2/Base/Common/VFX/OmniExplosionVFX.prefab", "Unscaled Flames");
            sparks = Load("RoR2/Base/Common/VFX/OmniExplosionVFX.prefab", "Physics Sparks");

            var ramp = ChakraRamp();
            if (fire) {
                // A copy, so base's own fire material keeps its ramp; the sparks copy below does
                // the same.
                chakra = new Material(fire) { name = "matHashiramaGameChakraFire" };
                chakra.SetTexture("_RemapTex", ramp);
            }
            if (sparks) {
                chakraSparks = new Material(sparks) { name = "matHashiramaGameChakraTracer" };
                chakraSparks.SetTexture("_RemapTex", ramp);
            }
        }

        // The Fire and Sparks ramps re-built around the chakra's blues: the ramp is the
        // particle's brightness laid out across a strip, so what is dark stays dark and
        // what is bright turns blue.
        private static Texture2D ChakraRamp() {
            var stops = new[] {
                (0f,    new Color(.00f, .00f, .00f, .00f)),
                (.22f,  new Color(.04f, .10f, .45f, .50f)),
                (.50f,  new Color(.15f, .42f, 1f,   1f)),
                (.78f,  new Color(.55f, .82f, 1f,   1f)),
                (1f,    new Color(1f,   1f,   1f,   1f)) };

            var ramp = new Texture2D(256, 8, TextureFormat.RGBA32, false) {
                name = "texHashiramaRampChakra",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            var pixels = new Color[256 * 8];

            for (var x = 0; x < 256; x++) {
                var at = x / 255f;
                // The stop pair around `at` is found, never past the last stop. At x = 64, `at` is
                // about .251, so k ends at 2 and the colour lies 11% of the way from the .22 stop
                // to the .50 stop.
                var k = 1;
                while (k < stops.Length - 1 && at > stops[k].Item1) k++;
                var colour = Color.Lerp(stops[k - 1].Item2, stops[k].Item2, Mathf.InverseLerp(stops[k - 1].Item1, stops[k].Item1, at));
                for (var y = 0; y < 8; y++) pixels[y * 256 + x] = colour;
            }
            ramp.SetPixels(pixels);
            // No mipmaps, and the CPU copy is dropped, so the pixels cannot be read or set again.
            ramp.Apply(false, true);
            return ramp;
        }

        private static readonly Dictionary<string, Material> tinted = new Dictionary<string, Material>();

        // Base's dust, but of our colour rather than grey: the puffs already wear the tint we
        // painted them, so the same material in white would lose the body's colour outright.
        private static Material Dust(Material ours) {
            if (!dust) return null;
            // Keyed by name, so two materials of the same name share one tinted copy.
            if (tinted.TryGetValue(ours.name, out var done)) return done;

            var color = ours.HasProperty("_Color") ? ours.color : Color.white;
            done = new Material(dust) { name = ours.name + "Game" };

            // Brightened by half, with alpha forced to 1: a tint of (.4, .3, .2) becomes (.6, .45,
            // .3).
            if (done.HasProperty("_TintColor"))
                done.SetColor("_TintColor", new Color(color.r * 1.5f, color.g * 1.5f, color.b * 1.5f, 1f));

            return tinted[ours.name] = done;
        }

        // Point our particle materials at base's, by name; anything else is left alone.
        public static void Upgrade(GameObject prefab) {
            if (!prefab) return;
            Init();

            foreach (var pr in prefab.GetComponentsInChildren<ParticleSystemRenderer>(true)) {
                var material = pr.sharedMaterial;
                if (!material) continue;

                Material use = null;
                var puffs = false;

                // After the swap no material here bears a name in this list, so a second Upgrade
                // on the same prefab leaves it alone and its puffs are not shrunk twice.
                switch (material.name) {
                    case "matHashiramaDust":
                    case "matHashiramaSmoke":
                    case "matHashiramaDarkSmoke":
                        use = Dust(material);
                        puffs = true;
                        break;
                    case "matHashiramaGameFire":
                        use = fire;
                        break;
                    case "matHashiramaGameChakra":
                        use = chakra;
                        break;
                    case "matHashiramaGameSparks":
                        use = sparks;
                        break;
                    case "matHashiramaGameChakraSparks":
                        use = chakraSparks;
                        break;
                }

                if (!use) continue;
                pr.sharedMaterial = use;

                // A puff drops its own flipbook, which would not match base's dust sheet,
                // and comes down in size and life.
                var ps = pr.GetComponent<ParticleSystem>();
                if (puffs && ps) {
                    var sheet = ps.textureSheetAnimation;
                    sheet.enabled = false;
                    var main = ps.main;
                    main.startSizeMultiplier *= puffSize;
                    main.startLifetimeMultiplier *= puffLife;
                }
            }
        }
    }
}

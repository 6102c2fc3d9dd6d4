using R2API;
using Rewired;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using HashiramaMod.Survivors.Hashirama.Components;
using RoR2.Networking;
using RoR2;
using System.Reflection;
using System;
using UnityEngine.UI;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components{
    // A scripted camera path around a body, offered as an override on the camera of the
    // player who plays that body, and handed back with a blend when released.
    //
    // The path is in the body's own measure: close shots scale with the model.
    public class IntroCamera {
        public bool letterbox;
        private Letterbox bars;

        public struct Shot {
            public float time;
            public float yaw;
            public float distance;
            public float height;
            public float look;
            public float fov;
            public float ahead;
            public float aside;
            public bool cut; // jump to this one rather than moving to it: a new angle cuts

            public Shot(float time, float yaw, float distance, float height, float look, float fov = 60f, float ahead = 0f, float aside = 0f, bool cut = false) {
                this.time = time; this.yaw = yaw; this.distance = distance; this.height = height; this.look = look;
                this.fov = fov; this.ahead = ahead; this.aside = aside; this.cut = cut;
            }
        }

        // The model's height scale when the camera was made; shots up to `scaledUpTo` away
        // use it in full, easing to none at `framedScale`.
        private readonly GameObject body;
        private readonly Vector3 feet, forward;
        private readonly Shot[] shots;
        /// <summary>
        /// Read once here, so later changes to the model's scale do not reach the path.
        /// </summary>
        private readonly float scale;
        private const float scaledUpTo = 4f;
        private const float framedScale = 10f;
        private RoR2.CameraRigController rig;
        private Stand stand;
        private bool released;
        private float time;

        // A point to turn the focus toward, by `trackWeight` of the way.
        public Vector3 track;
        public float trackWeight;
        public bool unscaled;

        public static bool ScreenClear() {
            // A fade to black is still running.
            if (FadeToBlackManager.fadeCount > 0) return false;

            // Or one is on its way out but still covers the screen.
            return fadeAlpha == null || (float)fadeAlpha.GetValue(null) <= clearEnough;
        }

        // The fade alpha at or under which the screen counts as clear.
        private const float clearEnough = 0.6f;
        /// <summary>
        /// Looked up once by reflection; when it is not found, only the fade count decides whether
        /// the screen is clear.
        /// </summary>
        private static readonly FieldInfo fadeAlpha = typeof(FadeToBlackManager).GetField("alpha", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

        public IntroCamera(GameObject body, Vector3 feet, Vector3 forward, params Shot[] shots) {
            this.body = body;
            this.feet = feet;
            forward.y = 0f;
            // Flattened so the path stays level; a near-zero facing falls back to world forward.
            this.forward = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
            this.shots = shots;

            var locator = body ? body.GetComponent<ModelLocator>() : null;
            scale = locator && locator.modelTransform ? locator.modelTransform.lossyScale.y : 1f;
        }

        /// <summary>
        /// The time is kept on every call; the rig is claimed on the first call that finds a
        /// matching one.
        /// </summary>
        public void Update(float time) {
            this.time = time;
            // Once released, no rig is ever claimed again, so a late call cannot take the camera
            // back.
            if (rig || released) return;

            foreach (var candidate in CameraRigController.readOnlyInstancesList) {
                // A rig that already has an override is left to it.
                if (!candidate || candidate.target != body || candidate.hasOverride)
                    continue;

                // Only the camera of the player who plays this body.
                if (!Own(candidate)) continue;

                rig = candidate;
                // Turned back on in Release.
                rig.enableFading = false;
                stand = Stand.Create(this, body);
                // A blend of 0, so the view jumps onto the path at once.
                rig.SetOverrideCam(stand, 0f);
                // Bars come only with a claimed rig, so `letterbox` must be set before that
                // happens.
                if (letterbox) bars = Letterbox.Create();
                return;
            }
        }

        // Whether the rig's viewer is the one playing the body.
        private bool Own(CameraRigController candidate) {
            var watching = candidate.viewer ? candidate.viewer.GetCurrentBody() : null;
            return watching && watching.gameObject == body;
        }

        // `blend` is how long, in seconds, the camera takes to return.
        public void Release(float blend) {
            // This also keeps a rig from being claimed later when none was found yet.
            released = true;

            if (rig) {
                rig.enableFading = true;
                if (stand && rig.IsOverrideCam(stand)) {
                    // The rig takes the state it blends back to from its current one, so it
                    // is briefly pointed along the body's facing while the override is
                    // dropped; the path's frame is then put back as the blend's start.
                    var saved = rig.currentCameraState;
                    var restored = saved;
                    restored.rotation = Quaternion.LookRotation(forward);
                    rig.currentCameraState = restored;
                    rig.SetOverrideCam(null, blend);
                    // The field is found by reflection; when it is absent, this step is skipped.
                    if (lerpCameraState != null) lerpCameraState.SetValue(rig, saved);
                    rig.currentCameraState = saved;
                }
                rig = null;
            }
            if (stand) UnityEngine.Object.Destroy(stand.gameObject);
            stand = null;

            // The bars close over the same blend and are destroyed once shut.
            if (bars) bars.Close(blend);
            bars = null;
        }

        private void GetCameraState(ref CameraState cameraState) {
            // Close shots are scaled by the body's model scale, far ones not.
            var shot = Sample(time);
            // SmoothStep clamps, so with a model scale of 2, shots at 4 or closer use 2, shots at
            // 10 or farther use 1, and a shot at 7 uses 1.5.
            var shotScale = unscaled ? 1f : Mathf.Lerp(scale, 1f, Mathf.SmoothStep(0f, 1f, (shot.distance - scaledUpTo) / (framedScale - scaledUpTo)));

            // The frame, from the feet out: forward ahead of the subject, to the right of it
            // on screen (`up x forward`).
            var at = feet + (forward * shot.ahead + Vector3.Cross(Vector3.up, forward) * shot.aside) * shotScale;

            var look = at + Vector3.up * shot.look * shotScale;
            // A yaw of 0 puts the camera out along the facing, looking back at the subject; 180
            // puts it behind.
            var point = at + (Quaternion.AngleAxis(shot.yaw, Vector3.up) * forward * shot.distance + Vector3.up * shot.height) * shotScale;

            // Nothing between the viewer and the subject: the camera is pulled in in front
            // of any wall, and a ball cast keeps it off the surface.
            var away = point - look;
            var length = away.magnitude;
            // A ball of .3 is cast against world geometry only, with triggers ignored; the camera
            // never comes closer to the focus than .8.
            if (length > 0.01f && Physics.SphereCast(look, .3f, away / length, out var wall, length, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                point = look + away / length * Mathf.Max(.8f, wall.distance);

            // The focus leans toward the tracked point.
            if (trackWeight > 0f) look = Vector3.Lerp(look, track, Mathf.Clamp01(trackWeight));

            cameraState.position = point;
            cameraState.rotation = Quaternion.LookRotation(look - point);
            // The field of view is never scaled.
            cameraState.fov = shot.fov;
        }

        // Shots are eased between their neighbours; before the first and after the last the
        // end shot holds. A "cut" shot holds the one before it until its own time comes.
        private static readonly FieldInfo lerpCameraState = typeof(CameraRigController).GetField("lerpCameraState", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        private Shot Sample(float t) {
            // With no shots, a fixed default frame is used.
            if (shots.Length == 0) return new Shot(0f, 0f, 6.0f, 1.2f, 1f);
            if (t <= shots[0].time) return shots[0];

            for (var i = 1; i < shots.Length; i++) {
                var next = shots[i];

                // The first shot still ahead of `t` is the one eased toward.
                if (t >= next.time) continue;
                var prev = shots[i - 1];
                if (next.cut) return prev;

                // The floor keeps two shots at the same time from dividing by zero. With shots at
                // 0 and 2, t = 1 gives z = .5.
                var z = Mathf.SmoothStep(0f, 1f, (t - prev.time) / Mathf.Max(.001f, next.time - prev.time));
                // The eased shot never carries `cut`.
                return new Shot(t,
                    Mathf.Lerp(prev.yaw, next.yaw, z),
                    Mathf.Lerp(prev.distance, next.distance, z),
                    Mathf.Lerp(prev.height, next.height, z),
                    Mathf.Lerp(prev.look, next.look, z),
                    Mathf.Lerp(prev.fov, next.fov, z),
                    Mathf.Lerp(prev.ahead, next.ahead, z),
                    Mathf.Lerp(prev.aside, next.aside, z));
            }
            return shots[shots.Length - 1];
        }

        // Black letterbox bars at the top and bottom of the screen, on their own overlay
        // canvas above the hud.
        private class Letterbox : MonoBehaviour {
            /// <summary>
            /// Each bar takes this share of the screen's height: at 1080 pixels, each bar is about
            /// 119.
            /// </summary>
            private const float share = .11f;
            private const float openTime = .45f;

            private RectTransform top, bottom;
            /// <summary>
            /// A `closingAt` below 0 means the bars are not closing.
            /// </summary>
            private float openedAt, closeTime = .5f, closingAt = -1f;

            public static Letterbox Create() {
                var gameObject = new GameObject("HashiramaIntroLetterbox");
                var canvas = gameObject.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // A high order, so the bars draw over the other overlay canvases.
                canvas.sortingOrder = 30000;

                var letterbox = gameObject.AddComponent<Letterbox>();
                letterbox.top = Band(gameObject.transform, 1f);
                letterbox.bottom = Band(gameObject.transform, 0f);
                letterbox.openedAt = Time.unscaledTime;
                // The bars start at zero height.
                letterbox.Apply(0f);
                return letterbox;
            }

            // One black bar, anchored to the top (edge 1) or bottom (edge 0) of the canvas.
            private static RectTransform Band(Transform parent, float edge) {
                var gameObject = new GameObject(edge > 0.5f ? "Top" : "Bottom", typeof(RectTransform));
                gameObject.transform.SetParent(parent, false);

                var image = gameObject.AddComponent<Image>();
                image.color = Color.black;

                var rt = (RectTransform)gameObject.transform;
                rt.anchorMin = new Vector2(0f, edge);
                rt.anchorMax = new Vector2(1f, edge);
                rt.pivot = new Vector2(0.5f, edge);
                rt.anchoredPosition = Vector2.zero;
                return rt;
            }

            public void Close(float time) {
                closingAt = Time.unscaledTime;
                // At least .1 seconds, so a blend of 0 still slides the bars out and `closeTime`
                // is never zero.
                closeTime = Mathf.Max(0.1f, time);
            }

            private void Update() {
                // Close on their own if nobody did, so they are never left up for good.
                if (closingAt < 0f && Time.unscaledTime - openedAt > 15f) Close(0.5f);

                // Slide in on opening, out on closing, then go away.
                var k = Mathf.SmoothStep(0f, 1f, (Time.unscaledTime - openedAt) / openTime);
                if (closingAt >= 0f) {
                    var z = (Time.unscaledTime - closingAt) / closeTime;
                    // Closing scales the opening height, so bars closed mid-slide shrink from
                    // where they are.
                    k *= 1f - Mathf.SmoothStep(0f, 1f, z);
                    if (z >= 1f) { Destroy(gameObject); return; }
                }
                Apply(k);
            }

            private void Apply(float k) {
                // A share of the screen's height, in pixels.
                var bar = Screen.height * share * k;
                top.sizeDelta = new Vector2(0f, bar);
                bottom.sizeDelta = new Vector2(0f, bar);
            }
        }

        // The rig's client for the beat.
        private class Stand : MonoBehaviour, RoR2.ICameraStateProvider {
            private IntroCamera owner;
            private GameObject body;

            public static Stand Create(IntroCamera owner, GameObject body) {
                var obj = new GameObject("IntroCamera");
                var stand = obj.AddComponent<Stand>();
                stand.owner = owner;
                stand.body = body;
                return stand;
            }

            private void Update() {
                if (!body) Destroy(gameObject);
            }

            public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState) => owner.GetCameraState(ref cameraState);
            /// <summary>
            /// The player cannot turn the view but can still move, and the hud stays hidden.
            /// </summary>
            public bool IsUserLookAllowed(CameraRigController cameraRigController) => false;
            public bool IsUserControlAllowed(CameraRigController cameraRigController) => true;
            public bool IsHudAllowed(CameraRigController cameraRigController) => false;
        }
    }
}

/*
 * Show is the single entry point. It turns the on/stage pair into the sage and golem flags and
 * acts only on changes. The sage flag switches SageEyes, Aura and Trails together. The golem flag
 * goes to HideHim, which returns early when nothing changed, and is polled by Update, which holds
 * the aim animator while it is set. OnDestroy undoes the eye swap and removes the aura and trails.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // Form visuals worn by the model. Stage 0 swaps the eye materials for the
    // sage eyes and shows an aura and the swords with their trails. Stage 1
    // hides the skin parts and holds the aim animator so the spine stays at
    // its rest pose.
    public class FormLook : MonoBehaviour
    {
        /// <summary>
        /// Renderer names SageEyes acts on; "HashiramaEdoEye" gets the edo sage texture and the
        /// others get the plain sage texture.
        /// </summary>
        private static readonly string[] eyes = { "HashiramaEye", "HashiramaEdoEye", "HashiramaHokageEye" };
        private static readonly string[] swordParts = { "HashiramaSwordR", "HashiramaSwordL" };

        /// <summary>
        /// Keyed by index into model.baseRendererInfos. Entries are never removed, so the material
        /// cached on the first swap stays the one restored after every later toggle.
        /// </summary>
        private readonly Dictionary<int, Material> plainEyes = new Dictionary<int, Material>();

        private static readonly int AimPitch = Animator.StringToHash("aimPitchCycle");
        private static readonly int AimYaw = Animator.StringToHash("aimYawCycle");

        // Set while this component has switched the aim animator off.
        private bool heldAim;

        /// <summary>
        /// sage and hidingHim record what was last applied, while golem is the wanted stage-1 state
        /// that Update reads every frame.
        /// </summary>
        private bool sage;
        private GameObject aura;
        private bool golem;
        private bool hidingHim;

        /// <summary>
        /// Trail components added to this object; they are all destroyed and rebuilt on each sage
        /// change.
        /// </summary>
        private readonly List<SwordTrail> trails = new List<SwordTrail>();
        /// <summary>
        /// Only parts that were active when hidden are kept, so unhiding never turns on a part that
        /// was already off.
        /// </summary>
        private readonly List<GameObject> hiddenParts = new List<GameObject>();
        private RoR2.AimAnimator aimAnimator;
        private Animator animator;
        private CharacterModel model;
        private ChildLocator children;

        private void Awake()
        {
            model = GetComponent<CharacterModel>();
            children = GetComponent<ChildLocator>();
        }

        /// <summary>
        /// Show(true, 0) sets sage and clears golem; Show(true, 1) clears sage, so the eyes, aura
        /// and trails go, and hides the parts; Show(false, any stage) clears both.
        /// </summary>
        public void Show(bool on, int stage)
        {
            bool sageOn = on && stage == 0;
            golem = on && stage == 1;

            // SageEyes makes new Material copies each time it runs with on set, so the sage steps
            // run only when the state actually flips.
            if (sageOn != sage)
            {
                sage = sageOn;
                SageEyes(sage);
                Aura(sage);
                Trails(sage);
            }

            HideHim(golem);
        }

        private void HideHim(bool on)
        {
            if (on == hidingHim || !children)
                return;
            hidingHim = on;

            if (on)
            {
                // Walks the part names of all three skins; a name with no active child is skipped
                // by the check below.
                foreach (var group in new[] { HashiramaSkins.aliveParts, HashiramaSkins.edoParts, HashiramaSkins.hokageParts })
                foreach (var name in group)
                {
                    var part = children.FindChild(name);
                    if (part && part.gameObject.activeSelf)
                    {
                        part.gameObject.SetActive(false);
                        hiddenParts.Add(part.gameObject);
                    }
                }
            }
            else
            {
                // Parts destroyed in the meantime are skipped, and the list is emptied for the
                // next hide.
                foreach (var o in hiddenParts)
                    if (o) o.SetActive(true);
                hiddenParts.Clear();
            }
        }

        // The swords show only while on, and each gets a trail from its base to
        // its tip.
        private void Trails(bool on)
        {
            // Old trails go first, so each call leaves at most one trail per side.
            foreach (var t in trails)
                if (t) Destroy(t);
            trails.Clear();

            if (children)
            {
                foreach (var name in swordParts)
                {
                    var part = children.FindChild(name);
                    if (part)
                        part.gameObject.SetActive(on);
                }
            }

            if (!on || !children)
                return;

            foreach (var side in new[] { "R", "L" })
            {
                // Takes the tip child, then the base child; a null result adds no entry.
                var trail = SwordTrail.Add(gameObject, children.FindChild("SwordTip" + side), children.FindChild("SwordBase" + side));
                if (trail)
                    trails.Add(trail);
            }
        }

        private void SageEyes(bool on)
        {
            if (!model || model.baseRendererInfos == null)
            {
                return;
            }

            var rendererInfos = model.baseRendererInfos;
            for (int i = 0; i < rendererInfos.Length; i++)
            {
                var renderer = rendererInfos[i].renderer;
                if (!renderer || System.Array.IndexOf(eyes, renderer.name) < 0)
                    continue;

                if (on)
                {
                    // The first swap caches the plain material; later swaps build their copy from
                    // that cached one, not from a sage copy.
                    if (!plainEyes.ContainsKey(i))
                        plainEyes[i] = rendererInfos[i].defaultMaterial;

                    var eyeTexture = renderer.name == "HashiramaEdoEye" ? HashiramaAssets.edoSageEye : HashiramaAssets.sageEye;
                    // When the texture or the cached material is missing, the renderer keeps the
                    // material it has.
                    if (eyeTexture && plainEyes[i])
                    {
                        // The copy is owned by this component: it is destroyed when the plain
                        // material is put back, and the shared material is left unedited.
                        var lit = new Material(plainEyes[i]);
                        lit.name = plainEyes[i].name + " (sage)";
                        lit.mainTexture = eyeTexture;
                        if (lit.HasProperty("_EmTex"))
                            lit.SetTexture("_EmTex", eyeTexture);
                        rendererInfos[i].defaultMaterial = lit;
                    }
                }
                else if (plainEyes.TryGetValue(i, out var plain))
                {
                    // The sage copy being replaced is destroyed unless it is the plain material
                    // itself.
                    var worn = rendererInfos[i].defaultMaterial;
                    rendererInfos[i].defaultMaterial = plain;
                    if (worn && worn != plain)
                        Destroy(worn);
                }
            }

            // Writes the edited renderer infos back through the model.
            model.baseRendererInfos = rendererInfos;
        }

        private void Aura(bool on)
        {
            if (on && !aura && HashiramaAssets.sageAuraPrefab)
            {
                // Mounts on the "Chest" child when there is one, otherwise on this object, at the
                // mount's origin with no rotation.
                Transform mount = children ? children.FindChild("Chest") : null;
                aura = Instantiate(HashiramaAssets.sageAuraPrefab, mount ? mount : transform);
                aura.transform.localPosition = Vector3.zero;
                aura.transform.localRotation = Quaternion.identity;
            }
            else if (!on && aura)
            {
                // Stop emitting and let what is already in flight run out,
                // rather than Destroy() on the spot.
                foreach (var p in aura.GetComponentsInChildren<ParticleSystem>())
                    p.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                // Detached so the leftover particles stop following the model; clearing the field
                // lets a new aura spawn at once if sage returns.
                aura.transform.SetParent(null, true);
                Destroy(aura, 1.5f);
                aura = null;
            }
        }

        private void Update()
        {
            if (!aimAnimator)
                aimAnimator = GetComponent<RoR2.AimAnimator>();

            if (!animator)
                animator = GetComponent<Animator>();

            // heldAim records that this component disabled the aim animator, so the branch below
            // re-enables it only when it was switched off here.
            bool giveGesture = golem && aimAnimator && aimAnimator.enabled;
            if (giveGesture)
            {
                aimAnimator.enabled = false;
                heldAim = true;
            }
            else if (!golem && aimAnimator && heldAim)
            {
                aimAnimator.enabled = true;
                heldAim = false;
            }

            // Centred aim cycles leave the spine bones on their rest pose.
            if (golem && animator)
            {
                animator.SetFloat(AimPitch, 0.5f);
                animator.SetFloat(AimYaw, 0.5f);
            }

            // The aura hides while the model is invisible or cloaked.
            if (aura && model)
            {
                bool visible = model.visibility != RoR2.CharacterModel.VisibilityLevel.Invisible
                               && model.visibility != RoR2.CharacterModel.VisibilityLevel.Cloaked;
                if (aura.activeSelf != visible)
                    aura.SetActive(visible);
            }
        }

        private void OnDestroy()
        {
            // Puts the plain eyes back and destroys the sage copies.
            if (sage)
                SageEyes(false);
            // At teardown the aura is destroyed at once instead of being left to fade.
            if (aura)
                Destroy(aura);

            foreach (var trail in trails)
            {
                if (trail)
                    Destroy(trail);
            }
        }
    }
}

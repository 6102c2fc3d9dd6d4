/*
 * Every refresh interval, checks whether marks should show, asks ToriiVolley.Pick for targets
 * along the current aim ray, and points one pooled indicator at each, hiding the rest. Indicators
 * are created on demand and kept in marks, so the pool grows to the largest target count seen. The
 * prefab is loaded at most once, shared by all instances.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace HashiramaMod.Survivors.Hashirama.Components
{
    // The Huntress's tracking indicator on each body the Torii volley would target. Shown only for
    // the wielder with authority, only while the skill is equipped and has stock; the targets come
    // from ToriiVolley.Pick, the same selection the skill uses.
    public class ToriiAim : MonoBehaviour
    {
        /// <summary>
        /// Update counts wait down by deltaTime and works only when it reaches zero; at 60 fps that
        /// is about every sixth frame.
        /// </summary>
        const float refresh = 0.1f;
        const string indicatorPath = "RoR2/Base/Huntress/HuntressTrackingIndicator.prefab";

        static GameObject indicatorPrefab;
        static bool loaded;

        readonly List<Indicator> marks = new List<Indicator>();
        CharacterBody body;
        float wait;

        void Awake() => body = GetComponent<CharacterBody>();

        static GameObject Prefab()
        {
            if (!loaded)
            {
                // loaded is set before the load, so a failed load warns once, is not retried, and
                // Prefab keeps returning null.
                loaded = true;
                indicatorPrefab = Addressables.LoadAssetAsync<GameObject>(indicatorPath).WaitForCompletion();
                if (!indicatorPrefab) Log.Warning("ToriiAim: no " + indicatorPath);
            }
            return indicatorPrefab;
        }

        bool Wanted()
        {
            if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled || !body.healthComponent || !body.healthComponent.alive)
                return false;
            SkillLocator skills = body.skillLocator;
            GenericSkill torii = skills ? skills.secondary : null;
            return torii && torii.skillDef == HashiramaForms.torii && torii.stock > 0;
        }

        void Update()
        {
            wait -= Time.deltaTime;
            if (wait > 0f)
                return;
            wait = refresh;

            // Any failed condition hides every mark until a later refresh passes again.
            if (!Wanted() || !Prefab())
            {
                Hide(0);
                return;
            }

            InputBankTest input = body.inputBank;
            // Without an input bank, the aim falls back to a ray from the core along the body's
            // facing.
            Ray aim = input ? input.GetAimRay() : new Ray(body.corePosition, body.transform.forward);
            TeamIndex team = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            List<CharacterBody> targets = SkillStates.ToriiVolley.Pick(body.gameObject, team, aim);

            for (int i = 0; i < targets.Count; i++)
            {
                // Marks are reused by index; one is added only when the targets outnumber the
                // marks so far.
                if (i >= marks.Count)
                    marks.Add(new Indicator(gameObject, indicatorPrefab));

                CharacterBody target = targets[i];
                Transform anchor = target.mainHurtBox ? target.mainHurtBox.transform : target.coreTransform;
                if (marks[i].targetTransform != anchor)
                    marks[i].targetTransform = anchor;
                marks[i].active = true;
            }
            // Hides marks left over from an earlier, larger target set.
            Hide(targets.Count);
        }

        void Hide(int from)
        {
            for (int i = from; i < marks.Count; i++)
                marks[i].active = false;
        }

        void OnDisable() => Hide(0);

        void OnDestroy() => Hide(0);
    }
}

/*
 * Plays a spawn intro in which a tree rises behind the character, its two door halves swing open,
 * the hidden model is revealed and slides forward out of the doorway, poses, and the tree then
 * dissolves. OnEnter records the feet, facing and model base, hides the model and plants the tree
 * below ground. FixedUpdate waits for the intro camera to report a clear screen, or for maxWait,
 * before it starts the shared clock showStart, and then fires each timed event once through its
 * flag. Update poses the tree and model every render frame from that same clock. OnExit reveals
 * the model, restores its base, facing, aim animator and buff, and drops the tree if it is still
 * standing.
 */
using EntityStates;
using HashiramaMod.Survivors.Hashirama.Components;
using HashiramaMod.Modules;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.SkillStates {

	public class HashiramaIntro : BaseState {

		/// <summary>
		/// Seconds of fixedAge after which the show starts even if the screen never reports clear.
		/// </summary>
		private const float maxWait = 6f;
		private const float treeBehind = 1.2f;
		private const float treeHeight = 4.2f;
		/// <summary>
		/// The timings from here down to duration are seconds since showStart, not since the state
		/// was entered.
		/// </summary>
		private const float riseTime = 0.45f;
		private const float openAt = 0.75f;
		private const float openTime = 0.35f;
		private const float stepAt = 0.85f;
		private const float stepTime = 0.6f;
		private const float poseAt = 1.45f;    //after stepping back in doorway
		private const float fallAt = 2.4f;
		private const float duration = 3.2f;
		private const float skippableAfter = 1.5f;
		private const float doorAngle = 108f;
		/// <summary>
		/// Only a fallback until PlantTree measures the mesh; RaiseTree sinks the tree by this
		/// height plus one meter.
		/// </summary>
		private float treeTall = 6f;

		private AimAnimator aimAnimator;
		private CharacterModel characterModel;
		private Transform modelBase;
		private Vector3 baseLocal;
		private Vector3 feet;
		private Vector3 forward;
		private Vector3 toward;
		private GameObject tree;
		private Transform leftHinge;
		private Transform rightHinge;
		private Vector3 treeUp;

		private bool showing;
		private bool hidden;
		private bool opened;
		private bool stepped;
		private bool posed;
		private bool fallen;
		private float showStart;
		/// <summary>
		/// Meaningful only once showing is true, because showStart is set at that moment.
		/// </summary>
		private float ShowTime => fixedAge - showStart;

		public override void OnEnter() {
			base.OnEnter();
			//plant where the player is standing, or the intro treads
			//across the stage toward its own door
			feet = characterBody.footPosition;
			Vector3 look = characterDirection ? characterDirection.forward : transform.forward;
			look.y = 0f;
			forward = look.sqrMagnitude > 0.001f ? look.normalized : Vector3.forward;
			// The tree is planted ahead of the old facing, so turning to face away from it makes
			// the model step out of the doorway.
			toward = -forward;
			if (characterDirection) {
				characterDirection.moveVector = Vector3.zero;
				characterDirection.forward = toward;
			}
			aimAnimator = GetAimAnimator();
			if (aimAnimator) {
				aimAnimator.enabled = false;
			}
			ModelLocator locator = GetComponent<ModelLocator>();
			modelBase = locator ? locator.modelBaseTransform : null;
			if (modelBase) {
				baseLocal = modelBase.localPosition;
			}
			Transform modelTransform = GetModelTransform();
			characterModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
			if (characterModel) {
				// Paired with the single decrement in Show, and the hidden flag keeps that pair
				// balanced.
				characterModel.invisibilityCount++;
				hidden = true;
			}
			PlantTree();
			PlayCrossfade("FullBody, Override", "IntroStance", 0.05f);
			if (NetworkServer.active) {
				characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
			}
			if (isAuthority && characterMotor) {
				characterMotor.velocity = Vector3.zero;
			}
		}

		private void PlantTree() {
			// The plant point lies treeBehind meters behind the new facing, which is also where
			// PlaceModel starts the model.
			Vector3 plant = Targets.Ground(feet - toward * treeBehind, 6f);
			if (!HashiramaAssets.introTreePrefab) {
				return;
			}
			tree = Object.Instantiate(HashiramaAssets.introTreePrefab);
			tree.transform.rotation =
				Quaternion.LookRotation(toward);
			Bounds bounds = new Bounds();
			bool any = false;
			foreach (Renderer r in tree.GetComponentsInChildren<
					Renderer>()) {
				if (!any) {
					bounds = r.bounds;
				} else {
					bounds.Encapsulate(r.bounds);
				}
				any = true;
			}
			// The mesh is scaled to treeHeight: a 3 m mesh gets scale 1.4, giving treeTall 4.2.
			// The 0.5 floor keeps a flat mesh from being blown up, and 6 is assumed when there are
			// no renderers.
			float meshHeight = any ? Mathf.Max(0.5f, bounds.size.y) : 6f;
			float scale = treeHeight / meshHeight;
			tree.transform.localScale = Vector3.one * scale;
			treeTall = meshHeight * scale;
			leftHinge = tree.transform.Find("LeftHinge");
			rightHinge = tree.transform.Find("RightHinge");
			treeUp = plant - Vector3.up * 0.3f;
			// The tree starts fully buried, with its top one meter below ground.
			tree.transform.position = treeUp
				- Vector3.up * (treeTall + 1f);
		}

		public override void Update() {
			base.Update();
			// Before the show starts, t stays 0, which holds the tree buried, the doors shut and
			// the model inside the trunk.
			float t = showing ? age - showStart : 0f;
			RaiseTree(t);
			OpenTree(t);
			PlaceModel(t);
		}

		private void RaiseTree(float t) {
			if (!tree || fallen) {
				return;
			}
			float s = Mathf.Clamp01(t / riseTime);
			// This is a cubic ease-out. At t = 0.225, s = 0.5 and ease = 0.875, so the tree is
			// 12.5% of its travel below its final spot, and the shake shrinks to nothing at s = 1.
			float ease = 1f - (1f - s) * (1f - s) * (1f - s);
			float shakeWidth = (1f - s) * 0.08f;
			tree.transform.position = treeUp - Vector3.up * (treeTall + 1f)
				* (1f - ease) + new Vector3(
				Mathf.Sin(t * 47f), 0f, Mathf.Cos(t * 41f))
				* shakeWidth;
		}

		private void OpenTree(float t) {
			if (!tree) {
				return;
			}
			float s = Mathf.Clamp01((t - openAt) / openTime);
			float ease = 1f - (1f - s) * (1f - s);
			// The sine term overshoots mid-swing: at s = 0.5 the angle is 108 × 0.83 ≈ 89.6°,
			// settling at exactly 108° when s = 1.
			float angle = doorAngle * (ease + 0.08f
				* Mathf.Sin(s * Mathf.PI));
			if (leftHinge) {
				leftHinge.localRotation =
					Quaternion.Euler(0f, -angle, 0f);
			}
			if (rightHinge) {
				rightHinge.localRotation =
					Quaternion.Euler(0f, angle, 0f);
			}
		}

		private void PlaceModel(float t) {
			if (!modelBase) {
				return;
			}
			//the modelBase position is the feet (legs draped over
			//the ground), so placement slides the base, not the body
			float s = Mathf.Clamp01((t - stepAt) / stepTime);
			// Smoothstep, so the step starts and stops gently.
			float eased = s * s * (3f - 2f * s);
			// Recomputing the rest point from baseLocal each frame avoids compounding the offsets
			// written in earlier frames.
			Vector3 restPosition = modelBase.parent
				? modelBase.parent.TransformPoint(baseLocal)
				: modelBase.position;
			modelBase.position = restPosition - toward * treeBehind
				* (1f - eased);
			//rotating at the feet keeps the facing in place
			modelBase.rotation = Quaternion.LookRotation(toward);
		}

		public override void FixedUpdate() {
			base.FixedUpdate();
			if (isAuthority && characterMotor) {
				characterMotor.moveDirection = Vector3.zero;
				// Downward velocity is kept so the body can still settle to the ground, while
				// horizontal and upward motion are cancelled.
				characterMotor.velocity = new Vector3(0f,
					Mathf.Min(0f, characterMotor.velocity.y), 0f);
			}
			if (characterDirection) {
				characterDirection.moveVector = Vector3.zero;
				characterDirection.forward = toward;
			}
			if (!showing) {
				if (!IntroCamera.ScreenClear() && fixedAge < maxWait) {
					return;
				}
				showing = true;
				showStart = fixedAge;
				Util.PlaySound(HashiramaSounds.tree, gameObject);
			}
			float t = ShowTime;
			// Each event is latched by its flag, so a long step can fire several events together,
			// but never one twice.
			if (!opened && t >= openAt) {
				opened = true;
				Show();
				Util.PlaySound(HashiramaSounds.woodBurst, gameObject);
				if (HashiramaAssets.leafBurst) {
					EffectManager.SpawnEffect(
						HashiramaAssets.leafBurst,
						new EffectData {
							origin = treeUp + Vector3.up * 1.6f
								+ toward * 0.8f,
							scale = fallAt
						}, false);
				}
			}
			if (!stepped && t >= stepAt) {
				stepped = true;
				PlayCrossfade("FullBody, Override", "IntroStep",
					"Roll.playbackRate", 0.78f, 0.1f);
			}
			if (!posed && t >= poseAt) {
				posed = true;
				PlayCrossfade("FullBody, Override", "IntroPose",
					"Roll.playbackRate", 1.6f, 0.12f);
				StormVoice.Say(gameObject,
					HashiramaVoiceLines.Intro, 1f, true);
			}
			if (!fallen && t >= fallAt) {
				Fall();
			}
			// Only the authority decides when the intro ends.
			if (!isAuthority) {
				return;
			}
			// It ends at duration, or earlier once skippableAfter has passed and the player gives
			// any input.
			if (t >= duration || (t >= skippableAfter && WantsToGo())) {
				outer.SetNextStateToMain();
			}
		}

		private void Show() {
			if (hidden && characterModel) {
				characterModel.invisibilityCount--;
			}
			hidden = false;
		}

		private void Fall() {
			fallen = true;
			if (!tree) {
				return;
			}
			if (HashiramaAssets.leafBurst) {
				EffectManager.SpawnEffect(
					HashiramaAssets.leafBurst,
					new EffectData {
						origin = treeUp + Vector3.up * treeTall * 0.4f,
						scale = 4f
					}, false);
			}
			Util.PlaySound(HashiramaSounds.golemFade, gameObject);
			// Clearing tree stops RaiseTree and OpenTree from touching the object while Dissolve
			// runs on it.
			tree.AddComponent<Dissolve>().duration = stepTime;
			tree = null;
		}

		private bool WantsToGo() {
			if (!inputBank) {
				return false;
			}
			// A sqrMagnitude of 0.04 means a stick deflection above 0.2.
			return inputBank.moveVector.sqrMagnitude > 0.04f ||
				inputBank.jump.down || inputBank.sprint.down ||
				inputBank.skill1.down || inputBank.skill2.down ||
				inputBank.skill3.down || inputBank.skill4.down;
		}

		public override void OnExit() {
			// Show decrements only while the model is still hidden, so calling it after the reveal
			// changes nothing.
			Show();
			if (modelBase) {
				modelBase.localPosition = baseLocal;
				modelBase.localRotation = Quaternion.identity;
			}
			if (!fallen) {
				Fall();
			}
			PlayCrossfade("FullBody, Override", "BufferEmpty", 0.3f);
			if (characterDirection) {
				characterDirection.forward = forward;
			}
			if (aimAnimator) {
				aimAnimator.enabled = true;
			}
			if (NetworkServer.active) {
				characterBody.RemoveBuff(
					RoR2Content.Buffs.HiddenInvincibility);
			}
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority() {
			// Until the skip window opens, only a Death-priority state can interrupt the intro.
			return (showing && ShowTime >= skippableAfter)
				? InterruptPriority.Skill
				: InterruptPriority.Death;
		}
	}
}

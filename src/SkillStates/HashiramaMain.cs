using EntityStates;
using HashiramaMod.Survivors.Hashirama.Components;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama.SkillStates {

	/// <summary>
	/// adds wall climbing and aim-driven strafing to the main state; the authority simulates the
	/// climb, other peers infer it from motion
	/// </summary>
	public class HashiramaMain : GenericCharacterMain {

		private const float chestHeight = 1.2f;
		private const float shinHeight = 0.35f;
		private const float maxWallNormalUp = 0.6f;
		private const float wallAcceleration = 90f;
		private const float wallTurnRate = 12f;
		internal const float stickSpeed = 1f;
		private const float stillSpeed = 0.5f;
		private const float ledgeForwardCoefficient = 0.5f;
		private const float headingTurnRate = 720f;
		private const float aimAlongWall = 0.35f;
		/// <summary>
		/// 0.5: a move more than 60 degrees off the aim drops sprint
		/// </summary>
		private static readonly float attackSprintMinDot =
			Mathf.Cos(60f * Mathf.Deg2Rad);
		private const float remoteStickSpeed = 2f;
		private const float remoteFallMargin = 1.5f;
		private const string wallLayer = "Wall, Override";
		private const string runState = "WallRun";
		private const string hangState = "WallHang";
		private const string wallRunRate = "WallRun.playbackRate";
		private const string wallHeadingParameter = "WallHeading";
		private const string releaseState = "BufferEmpty";

		private bool climbing;
		private bool gravityOff;
		private Vector3 intoWall;
		private Vector3 wallVelocity;
		private float heading;
		private float targetHeading;
		private bool snapHeading;
		private float normalTurnSpeed = -1f;
		private string wallAnimation;
		private int headingParameterFound;
		private Vector3 resumeWall;

		private const float backpedalAngle = 110f;
		private const float backpedalHysteresis = 20f;
		private const string aimWeightParameter = "aimWeight";
		private const float aimWeightRate = 8f;

		private bool backpedaling;
		private float aimWeight;
		private EntityStateMachine weaponMachine;

		public override void OnEnter() {
			base.OnEnter();
			//a wall run ended by the skill yields straight into main;
			//pick the wall back up if the player is still beside it
			HashiramaCast cast = GetComponent<HashiramaCast>();
			// the handed-over wall is cleared on every peer so it is used at most once; only the
			// authority keeps it
			if (cast) {
				if (isAuthority) {
					resumeWall = cast.wallInto;
				}
				cast.wallInto = Vector3.zero;
			}
		}

		public override void GatherInputs() {
			base.GatherInputs();
			//sprinting survives attacking only for a strafe or a
			//backward walk; a run ahead shoots the run dead (which
			//is sprintInputReceived itself, so HandleJump still
			//hears the initial press)
			if (!sprintInputReceived || !hasInputBank ||
					!characterBody || !Attacking()) {
				return;
			}
			Vector3 aim = inputBank.aimDirection;
			aim.y = 0f;
			Vector3 move = inputBank.moveVector;
			move.y = 0f;
			// a zero move normalizes to zero, so standing still while attacking also drops sprint
			if (Vector3.Dot(aim.normalized, move.normalized)
					< attackSprintMinDot) {
				sprintInputReceived = false;
			}
		}

		//shot animations need no shoulder yaw; a burst reclaims it for
		//the body shaped for it, and the burst ends by map blend. Only
		//when the move heading and the aim line up does the body slew
		//toward the aim at all: a strafe steps sideways, a backward
		//walk aims away, and both stand still facing past the cursor
		private bool Attacking() {
			return characterBody.shouldAim || inputBank.skill1.down
				|| inputBank.skill2.down || inputBank.skill4.down;
		}

		private bool AimsOnTheMove() {
			//prone in a climb, so no shoulder raise happens there
			return !climbing && characterBody
				&& characterBody.shouldAim && !Swinging();
		}

		private bool Swinging() {
			//the branch works its own direction while held, and a
			//chop is closed long before the reload ends, so the burst
			//may not step the body under a bendable limb
			if (!weaponMachine) {
				weaponMachine = EntityStateMachine.FindByCustomName(
					gameObject, "Weapon");
			}
			return weaponMachine && (
				weaponMachine.state is WoodSwing
					|| weaponMachine.state is WoodAirSwing
					|| weaponMachine.state is GiantBlow);
		}

		public override void HandleMovements() {
			base.HandleMovements();
			//HandleMovements runs after GatherInputs, so the input
			//backpedalling makes is already squared up. Ground only:
			//the cast is grounded and a stale flag would leave steering
			//locked when it lands facing backwards
			if (!hasCharacterDirection || !AimsOnTheMove()) {
				backpedaling = false;
				return;
			}
			Vector3 move = moveVector;
			move.y = 0f;
			if (move.sqrMagnitude < 0.01f) {
				return;
			}
			Vector3 aim = aimDirection;
			aim.y = 0f;
			float angle = Vector3.Angle(aim, move);
			//held until well back under the angle, so the crossfade
			//out of the backward map cannot flicker the state
			backpedaling = angle > (backpedaling
				? (backpedalAngle - backpedalHysteresis)
				: backpedalAngle);
			if (!backpedaling) {
				// while backpedaling the facing keeps whatever base.HandleMovements set
				characterDirection.moveVector = move;
			}
		}

		private void UpdateAimWeight() {
			aimWeight = Mathf.MoveTowards(aimWeight,
				AimsOnTheMove() ? 1f : 0f,
				aimWeightRate * Time.deltaTime);
			if (modelAnimator) {
				modelAnimator.SetFloat(aimWeightParameter, aimWeight);
			}
		}

		public override void FixedUpdate() {
			base.FixedUpdate();
			if (isAuthority) {
				UpdateClimbing();
			} else {
				UpdateRemoteClimbing(false);
			}
			if (climbing) {
				FaceWall();
			}
			//swing and grip may not switch between frames, so the
			//animation is updated in both physics and render steps
			UpdateWallAnimation();
		}

		public override void Update() {
			base.Update();
			//the burst decides in the render step, and the peel down
			//the flank factors to nothing before it
			UpdateAimWeight();
			//the crossed fixed steps leave the body turned by a
			//jump's copied input, so it squares up every render step
			if (climbing) {
				FaceWall();
			}
			TurnOnWall();
		}

		public override void OnExit() {
			if (climbing && isAuthority) {
				// hands the wall to HashiramaCast so the next main state's OnEnter can resume it
				HashiramaCast.Get(gameObject).wallInto = intoWall;
			}
			StopClimbing();
			// after StopClimbing this crossfades the wall layer out to releaseState
			UpdateWallAnimation();
			base.OnExit();
			if (modelAnimator) {
				//the wall run ends where SkillStates normally end
				//by freeing the aim yaw; a climb ends with a still
				//burst, so the shot yields dead ahead
				modelAnimator.SetFloat(aimWeightParameter, 0f);
				modelAnimator.SetFloat("aimPitchCycle", 0.5f);
				modelAnimator.SetFloat("aimYawCycle", 0.5f);
			}
		}

		public override void PerformInputs() {
			EntityStateMachine weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
			if (weapon && weapon.state is Modules.BaseStates.BaseMeleeAttack
					&& weapon.state.GetMinimumInterruptPriority() == InterruptPriority.Any
					&& SkillCancel.Requested(skillLocator, inputBank, true)) {
				SkillCancel.CancelCombo(gameObject);
			}
			base.PerformInputs();
		}

		public override void ProcessJump() {
			//the cast sweeps the pose supports it, so jump again
			//mid-cast launches with one; a climb ends by toppling
			//over, so the retry must start from a face-on pose
			if (hasCharacterMotor && jumpInputReceived
					&& !characterMotor.isGrounded
					&& FindWall(chestHeight, WallDirection(),
						out RaycastHit wall)) {
				jumpInputReceived = false;
				return;
			}
			base.ProcessJump();
		}

		//climbing and the remote copy decide from the same wall, shin
		//angle first: a meter ledge's front face must not qualify at
		//chest height, so the player ends by toppling onto it
		private void UpdateClimbing() {
			if (!hasCharacterMotor || !hasInputBank) {
				StopClimbing();
				return;
			}
			// climbing needs jump held while airborne; letting go or landing stops it next step
			bool jumping = inputBank.jump.down
				&& !characterMotor.isGrounded;
			RaycastHit wall = new RaycastHit();
			bool surface = jumping
				&& FindWall(chestHeight, WallDirection(), out wall);
			// the resumed wall only steers this one probe
			resumeWall = Vector3.zero;
			if (surface) {
				Climb(wall);
				return;
			}
			if (climbing) {
				//keep speed off a ledge so the body arcs over it
				//and lands upright; over a low wall the shins still
				//find the face as the chest outruns it
				bool rising = wallVelocity.y > 0.5f;
				Vector3 lastInto = intoWall;
				StopClimbing();
				if (jumping && rising
						&& FindWall(shinHeight, lastInto,
							out wall)) {
					float speed = Mathf.Max(HashiramaStaticValues.climbLedgeBoost, ClimbSpeed());
					characterMotor.velocity = Vector3.up * speed
						+ lastInto * characterBody.moveSpeed
							* ledgeForwardCoefficient;
				}
			}
		}

		private void Climb(RaycastHit wall) {
			Vector3 into = WallInto(wall);
			if (!climbing) {
				climbing = true;
				intoWall = into;
				wallVelocity = Vector3.zero;
				targetHeading = 0f;
				snapHeading = true;
			} else {
				// frame-rate independent smoothing; at 12 per second each 0.02 s step covers about
				// 21% of the turn
				intoWall = Vector3.Slerp(intoWall, into,
					1f - Mathf.Exp(-wallTurnRate * Time.fixedDeltaTime))
					.normalized;
			}
			SetGravity(false);
			Vector3 input = moveVector;
			input.y = 0f;
			if (input.sqrMagnitude > 0.01f) {
				input.Normalize();
			}
			// stick into the wall climbs up, away climbs down, sideways runs along; e.g. straight
			// in at speed 12 gives (0, 12, 0)
			float along = Vector3.Dot(input, intoWall);
			Vector3 sideways = input - intoWall * along;
			Vector3 desired = (Vector3.up * along + sideways)
				* ClimbSpeed();
			wallVelocity = Vector3.MoveTowards(wallVelocity, desired,
				wallAcceleration * Time.fixedDeltaTime);
			characterMotor.velocity = wallVelocity
				+ intoWall * stickSpeed;
			characterMotor.moveDirection = Vector3.zero;
		}

		private float ClimbSpeed() {
			//running speed: matching it made wall runs a downgrade.
			//sprinting lifts the cap from its own multiplier, so the
			//dash is the climb holding while walking briskly
			if (!characterBody) {
				return moveSpeedStat * HashiramaStaticValues.climbSpeedCoefficient;
			}
			float top = characterBody.moveSpeed;
			if (!characterBody.isSprinting) {
				// when sprinting, moveSpeed already carries the sprint multiplier, so the climb
				// top is sprint speed times 1.25 either way
				top *= characterBody.sprintingSpeedMultiplier;
			}
			return top * HashiramaStaticValues.climbSpeedCoefficient;
		}

		private void StopClimbing() {
			// both flags are checked so gravity is restored even when climbing is already false
			if (!climbing && !gravityOff) {
				return;
			}
			climbing = false;
			wallVelocity = Vector3.zero;
			SetGravity(true);
			ReleaseFacing();
		}

		private static Vector3 WallInto(RaycastHit wall) {
			Vector3 normal = wall.normal;
			normal.y = 0f;
			// the normal is flattened so a leaning wall still gives a level into-wall direction
			return -normal.normalized;
		}

		//switches gravity through the motor's anti-gravity granter count
		private void SetGravity(bool on) {
			// gravityOff tracks this state's own granter, so the shared count moves by one at most
			// and is undone exactly once
			if (!hasCharacterMotor || gravityOff == !on) {
				return;
			}
			gravityOff = !on;
			CharacterGravityParameters gravity =
				characterMotor.gravityParameters;
			gravity.channeledAntiGravityGranterCount += on ? -1 : 1;
			characterMotor.gravityParameters = gravity;
		}

		//the cast faces the wall either way, so the skill punches
		//the same way whether the stick is up or released
		private void FaceWall() {
			if (!hasCharacterDirection) {
				return;
			}
			// -1 marks no saved value; turnSpeed is saved once and zeroed so the facing set below
			// is not turned away, and ReleaseFacing restores it
			if (normalTurnSpeed < 0f) {
				normalTurnSpeed = characterDirection.turnSpeed;
				characterDirection.turnSpeed = 0f;
			}
			characterDirection.moveVector = intoWall;
			characterDirection.forward = intoWall;
		}

		private void ReleaseFacing() {
			if (normalTurnSpeed >= 0f && hasCharacterDirection) {
				characterDirection.turnSpeed = normalTurnSpeed;
			}
			normalTurnSpeed = -1f;
		}

		private Vector3 WallDirection() {
			if (climbing) {
				return intoWall;
			}
			//a press of movement off the wall becomes the jump's
			//direction, so leaping across works; the swing's own
			//recast flows through HandleJump and must latch onto the
			//wall instead, so state entry remembers where the last
			//cast stood
			if (resumeWall.sqrMagnitude > 0.01f) {
				return resumeWall;
			}
			Vector3 input = moveVector;
			input.y = 0f;
			// with no stick input the aim picks the wall to probe
			if (input.sqrMagnitude < 0.01f && hasInputBank) {
				input = inputBank.aimDirection;
				input.y = 0f;
			}
			return input;
		}

		//non-authority clients publish only position, so the wall is
		//found again from the estimated velocity. The velocity read
		//lags the real move by a frame, so a margin keeps transit lag
		//and speed-up edges from dropping us
		private void UpdateRemoteClimbing(bool winged) {
			bool wasClimbing = climbing;
			climbing = false;
			//a running ascent publishes the cap itself; walking
			//uphead once sampled at the running cap let velocity
			//lag read as a fall
			float margin = wasClimbing
				? ClimbSpeed() + remoteFallMargin
				: remoteStickSpeed;
			if (!winged && hasCharacterMotor && !characterMotor.isGrounded
					&& estimatedVelocity.y >= -margin) {
				Vector3 probe = wasClimbing ? intoWall
					: hasCharacterDirection
						? characterDirection.forward
						: transform.forward;
				if (FindWall(chestHeight, probe, out RaycastHit wall)) {
					climbing = true;
					Vector3 into = WallInto(wall);
					intoWall = wasClimbing
						? Vector3.Slerp(intoWall, into,
							1f - Mathf.Exp(-wallTurnRate
								* Time.fixedDeltaTime))
							.normalized
						: into;
					// the wall velocity is the estimated velocity with its into-wall part removed
					wallVelocity = estimatedVelocity
						- intoWall * Vector3.Dot(
							estimatedVelocity, intoWall);
					if (!wasClimbing) {
						targetHeading = 0f;
						snapHeading = true;
					}
				}
			}
			if (!climbing) {
				wallVelocity = Vector3.zero;
				if (wasClimbing) {
					ReleaseFacing();
				}
			}
		}

		//probes from the waist, reaching past the skin by the shin's
		//own skin so the lower probe keeps its full range even after
		//the upper one stops short at a low wall
		private bool FindWall(float height, Vector3 direction,
				out RaycastHit hit) {
			direction.y = 0f;
			if (direction.sqrMagnitude < 0.01f
					|| !hasCharacterMotor) {
				hit = new RaycastHit();
				return false;
			}
			Vector3 origin = characterBody.footPosition
				+ Vector3.up * height;
			float reach = characterMotor.capsuleRadius + HashiramaStaticValues.climbWallDistance;
			return Physics.Raycast(origin, direction.normalized, out hit,
					reach, LayerIndex.world.mask,
					QueryTriggerInteraction.Ignore)
				&& Mathf.Abs(hit.normal.y) < maxWallNormalUp;
		}

		private void UpdateHeading(bool moving) {
			Vector3 desired = Vector3.zero;
			//the run traverses the face and holds its angle once
			//stopped, so idling does not snap until the player lets
			//go or turns facing-independently
			if (moving) {
				desired = wallVelocity;
			} else if (characterBody && characterBody.shouldAim
					&& hasInputBank) {
				Vector3 aim = inputBank.aimDirection;
				Vector3 along = aim - intoWall * Vector3.Dot(aim, intoWall);
				//aiming straight into the wall has no across to read
				if (along.magnitude >= aimAlongWall) {
					desired = along;
				}
			}
			if (desired.sqrMagnitude >= 0.0001f) {
				Vector3 across = Vector3.Cross(Vector3.up, intoWall);
				//angle of the across direction around into the wall, so
				//across is 0, up +/-90 and down 180/-180
				targetHeading = Mathf.Atan2(-Vector3.Dot(desired, across),
					desired.y) * Mathf.Rad2Deg;
			}
			// the first climbing frame takes the target at once instead of sweeping from an old
			// heading
			if (snapHeading) {
				heading = targetHeading;
				snapHeading = false;
			}
		}

		private void TurnOnWall() {
			if (!climbing) {
				return;
			}
			// turns at up to 720 degrees per second, wrapped into -180..180
			heading = Mathf.DeltaAngle(0f, Mathf.MoveTowardsAngle(
				heading, targetHeading, headingTurnRate * Time.deltaTime));
			Animator animator = modelAnimator;
			if (HasHeadingParameter(animator)) {
				animator.SetFloat(wallHeadingParameter, heading);
			}
		}

		private void UpdateWallAnimation() {
			Animator animator = modelAnimator;
			//one still frame from a host stutter must not idle a
			//visibly running wall walker
			bool moving = wallVelocity.magnitude > 0.5f;
			string state = null;
			if (climbing) {
				UpdateHeading(moving);
				string wanted = moving ? runState : hangState;
				if (HasState(animator, wanted)) {
					state = wanted;
				}
			}
			if (state != wallAnimation) {
				// crossfades only on a change, and never when no wall animation was playing or
				// wanted
				if (state != null || wallAnimation != null) {
					PlayCrossfade(wallLayer,
						state ?? releaseState, 0.15f);
				}
				wallAnimation = state;
			}
			if (state != null && moving && animator) {
				float top = Mathf.Max(1f, ClimbSpeed());
				// e.g. speed 6 against a top of 12 plays at 0.5, clamped to 0.3..2
				animator.SetFloat(wallRunRate, Mathf.Clamp(
					wallVelocity.magnitude / top, 0.3f, 2f));
			}
		}

		private static bool HasState(Animator animator, string state) {
			if (!animator) {
				return false;
			}
			// a controller without the wall layer gets no wall animation
			int layer = animator.GetLayerIndex(wallLayer);
			return layer >= 0
				&& animator.HasState(layer,
					Animator.StringToHash(state));
		}

		//playing the set on a controller without the parameter logs an
		//error per call, so look once
		private bool HasHeadingParameter(Animator animator) {
			if (!animator) {
				return false;
			}
			// 0 is unchecked, -1 absent, 1 present; the scan runs once per state instance
			if (headingParameterFound == 0) {
				headingParameterFound = -1;
				foreach (AnimatorControllerParameter parameter
						in animator.parameters) {
					if (parameter.name == wallHeadingParameter) {
						headingParameterFound = 1;
					}
				}
			}
			return headingParameterFound > 0;
		}
	}
}

/*
 * Drives a being toward a position, terrain spot or entity along a navigation path, then hands
 * control to its AI rule once it is within the target distance. A factory create builds the state
 * and initState fills the MovingSaveState that is saved with the base state; onFirstInit registers
 * the being as targeter and end unregisters it. Each update runs speed easing, target tracking,
 * move style choice and path calculation in turn, then travels one Hermite spline per path node
 * and pops nodes as each spline finishes. tick refreshes the target speed and enforces the pursuit
 * and burden limits. The move style (walk, sprint, sneak, swim) picks animation, speed and
 * concealment.
 */
using System;
using MeldeMex;
using UnityEngine;
using SaveState = MeldeMex.GameSerializer.SaveState;

namespace DawnOfMan
{
	public class BeingStateMoving : BeingState
	{
		/// <summary>
		/// Everything this state persists through mSaveState; the path, spline, style and stat
		/// handles are kept outside it and are rebuilt while running.
		/// </summary>
		private class MovingSaveState
		{
			public EntityRef<PhysicalEntity> TargetEntity;
			public EntityList<PhysicalEntity> SecondaryTargets;
			public EntityRef<Being> Leader;
			public TerrainRef TargetTerrainRef;
			public Vector3 TargetPosition;
			public float TargetDistance;
			public float ActionDistance;
			public float Speed;
			public float TargetSpeed;
			public MoveFlags MoveFlags;
			public float Time;
			/// <summary>
			/// Stays Invalid when initState receives a null rule.
			/// </summary>
			public AiRuleRef AiRule = AiRuleRef.Invalid;
			public TaskRef TaskParameter = new TaskRef(null);
		}

		public const float MaxNodeSeparation = 3f;
		public const float SqrMaxNodeSeparation = 9f;
		/// <summary>
		/// Besides serving as a distance, also used as the hydration level below which sprinting is
		/// refused, and at or below which a move with AbortWhenDehydrated ends.
		/// </summary>
		public const float TargetDistance = 0.1f;
		/// <summary>
		/// A mobile target that drifts more than 10 m from the path's goal forces a new path; 0.5 m
		/// is used instead when the being is within 5 m or the computed path has no nodes left.
		/// </summary>
		public const float RecalculatePathTargetDistance = 10f;
		public const float RecalculatePathTargetDistanceClose = 0.5f;
		public const float RecalculatePathCloseDistance = 5f;
		public const float SqrRecalculatePathTargetDistance = RecalculatePathTargetDistance * RecalculatePathTargetDistance;
		public const float SqrRecalculatePathTargetDistanceClose = RecalculatePathTargetDistanceClose * RecalculatePathTargetDistanceClose;
		public const float SqrRecalculatePathCloseDistance = RecalculatePathCloseDistance * RecalculatePathCloseDistance;

		/// <summary>
		/// Bounds spline segment lengths in calculateSpline, and is also compared with a squared
		/// distance when dropping a first node that is too close.
		/// </summary>
		private const float MinSplineLength = 0.01f;
		private const float MaxSplineLength = 12f;
		private const float MinSneakDistance = 5f;
		private const float SqrMinSneakDistance = MinSneakDistance * MinSneakDistance;

		/// <summary>
		/// Time after which a move flagged DontPursue gives up.
		/// </summary>
		private const float PursuitTime = 20f;
		/// <summary>
		/// Speed multipliers for a transport carrying a very heavy load, indexed by attachment
		/// count minus one, so one attachment gives 0.035 and five give 0.25.
		/// </summary>
		private static readonly float[] VeryHeavySpeeds = new float[] { 0.035f, 0.075f, 0.125f, 0.2f, 0.25f };

		/// <summary>
		/// Linked to mSaveState.DerivedState in the constructor, so its fields are saved with the
		/// base state.
		/// </summary>
		private MovingSaveState mMovingSaveState = new MovingSaveState();

		private ParticleWrapper mWaterParticles;
		/// <summary>
		/// Null means a path must be calculated; updatePath rebuilds it on the next update, and
		/// several steps null it to force that.
		/// </summary>
		private NavigationPath mPath;
		/// <summary>
		/// Curve from the being's position to the next path node; null once it has been traversed
		/// or when no curve could be built.
		/// </summary>
		private HermiteSpline mNextSpline;

		/// <summary>
		/// Progress along mNextSpline from 0 to 1, advanced by speed times time divided by the
		/// spline's linear length.
		/// </summary>
		private float mT;
		private float mSplineLengthInv;
		/// <summary>
		/// Starts at Count, which matches no style, so the first setMoveStyle call always plays an
		/// animation and sets the target speed.
		/// </summary>
		private MoveStyle mMoveStyle = MoveStyle.Count;

		private Stat mStamina;
		private Stat mHydration;

		/// <summary>
		/// When set, the vertical part of the spline tangent is dropped so the being faces
		/// horizontally.
		/// </summary>
		private bool mFlatOrientation = false;

		public BeingStateMoving()
		{
			// Lets the base save state carry this state's own fields.
			mSaveState.DerivedState = mMovingSaveState;
		}

		/// <summary>
		/// Targets a fixed world position.
		/// </summary>
		public static BeingStateMoving create(
			Vector3 position,
			float targetDistance,
			float actionDistance,
			AiRule aiRule,
			MoveFlags moveFlags,
			Task taskParameter = null)
		{
			BeingStateMoving beingStateMoving = new BeingStateMoving();
			beingStateMoving.initState(
				position,
				targetDistance,
				actionDistance,
				aiRule,
				moveFlags,
				taskParameter
			);
			return beingStateMoving;
		}

		/// <summary>
		/// Targets a terrain spot; its position becomes the target position, and the ref is kept
		/// for descriptions and bank handling.
		/// </summary>
		public static BeingStateMoving create(
			TerrainRef terrainRef,
			float targetDistance,
			float actionDistance,
			AiRule aiRule,
			MoveFlags moveFlags,
			Task taskParameter = null)
		{
			BeingStateMoving beingStateMoving = new BeingStateMoving();
			beingStateMoving.initState(
				terrainRef,
				targetDistance,
				actionDistance,
				aiRule,
				moveFlags,
				taskParameter
			);
			return beingStateMoving;
		}

		/// <summary>
		/// Targets an entity but heads for the given position rather than the entity's own
		/// targeting position.
		/// </summary>
		public static BeingStateMoving create(
			PhysicalEntity entity,
			Vector3 position,
			float targetDistance,
			float actionDistance,
			AiRule aiRule,
			MoveFlags moveFlags,
			Task taskParameter = null)
		{
			BeingStateMoving beingStateMoving = new BeingStateMoving();
			beingStateMoving.initState(
				entity,
				position,
				targetDistance,
				actionDistance,
				aiRule,
				moveFlags,
				taskParameter
			);
			return beingStateMoving;
		}

		/// <summary>
		/// Targets an entity's targeting position and also records a leader being.
		/// </summary>
		public static BeingStateMoving create(
			PhysicalEntity entity,
			Being leader,
			float targetDistance,
			float actionDistance,
			AiRule aiRule,
			MoveFlags moveFlags,
			Task taskParameter = null)
		{
			BeingStateMoving beingStateMoving = new BeingStateMoving();
			beingStateMoving.initState(
				entity,
				leader,
				targetDistance,
				actionDistance,
				aiRule,
				moveFlags,
				taskParameter
			);
			return beingStateMoving;
		}

		private void initState(
			Vector3 position,
			float targetDistance,
			float actionDistance,
			AiRule aiRule,
			MoveFlags moveFlags,
			Task taskParameter)
		{
			// checkTarget uses a strict less-than test against this radius, so a zero or negative
			// radius could never be reached.
			if (targetDistance <= 0)
			{
				throw new GameException("Target distance must be greater than 0");
			}

			mMovingSaveState.TargetPosition = position;
			mMovingSaveState.TargetDistance = targetDistance;
			mMovingSaveState.ActionDistance = actionDistance;
			// Speed starts at zero and is eased up by updateSpeed; TargetSpeed is set once a move
			// style is chosen.
			mMovingSaveState.Speed = 0;
			mMovingSaveState.TargetSpeed = 0;
			mMovingSaveState.MoveFlags = moveFlags;
			// Always wrapped, a null task included, so the field never holds a null ref.
			mMovingSaveState.TaskParameter = new TaskRef(taskParameter);
			if (aiRule != null)
			{
				mMovingSaveState.AiRule = new AiRuleRef(aiRule);
			}
		}

		private void initState(
			TerrainRef terrainRef,
			float targetDistance,
			float sprintDistance,
			AiRule aiRule,
			MoveFlags moveFlags,
			Task taskParameter)
		{
			initState(
				terrainRef.getPosition(),
				targetDistance,
				sprintDistance,
				aiRule,
				moveFlags,
				taskParameter
			);

			// Set after the shared initState, so the terrain ref is kept alongside the position
			// copied from it.
			mMovingSaveState.TargetTerrainRef = terrainRef;
		}

		private void initState(
			PhysicalEntity entity,
			Vector3 position,
			float targetDistance,
			float sprintDistance,
			AiRule aiRule,
			MoveFlags moveFlags,
			Task taskParameter)
		{
			initState(
				position,
				targetDistance,
				sprintDistance,
				aiRule,
				moveFlags,
				taskParameter
			);

			// Only the ref is stored here; the being is registered as targeter later, in
			// onFirstInit.
			mMovingSaveState.TargetEntity = new EntityRef<PhysicalEntity>(entity);
		}

		private void initState(
			PhysicalEntity entity,
			Being leader,
			float targetDistance,
			float sprintDistance,
			AiRule aiRule,
			MoveFlags moveFlags,
			Task taskParameter)
		{
			if (targetDistance <= 0)
			{
				// Checked here as well as in the delegated call so that the message can name the
				// target entity.
				throw new GameException("Target distance must be greater than 0. Targeting: " + entity.getName());
			}

			initState(
				entity.getTargetingPosition(),
				targetDistance,
				sprintDistance,
				aiRule,
				moveFlags,
				taskParameter
			);

			mMovingSaveState.TargetEntity = new EntityRef<PhysicalEntity>(entity);
			mMovingSaveState.Leader = new EntityRef<Being>(leader);
		}

		public override void addSecondaryTarget(PhysicalEntity physicalEntity)
		{
			// Created lazily, so getSecondaryTargets returns null until a first target is added.
			if (mMovingSaveState.SecondaryTargets == null)
			{
				mMovingSaveState.SecondaryTargets = new EntityList<PhysicalEntity>();
			}
			mMovingSaveState.SecondaryTargets.add(physicalEntity);
			// Matched by removeTargeter for each secondary target in end.
			physicalEntity.addTargeter(mBeing);
		}

		public override EntityList<PhysicalEntity> getSecondaryTargets()
		{
			return mMovingSaveState.SecondaryTargets;
		}

		public override void onInit()
		{
			// Moving animation within setMoveStyle
			if (hasMoveFlag(MoveFlags.Sprint | MoveFlags.AbortWhenDehydrated))
			{
				// Stats are fetched only when sprinting or a dehydration abort may need them;
				// canStartSprinting tolerates null, and the sprint branch of updateMovingStyle
				// runs only under the Sprint flag, so mStamina is set there.
				mStamina = mBeing.getStamina();
				mHydration = mBeing.getHydration();
			}

			mFlatOrientation = mBeing.hasFlatOrientation();
		}

		public override void onFirstInit()
		{
			// An attached animal switches to pulling for the duration of the move; end puts it
			// back to idle.
			Animal animal = mBeing.getAttached<Animal>();
			if (animal != null)
			{
				animal.setState(BeingStatePulling.create());
			}

			PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
			if (targetEntity != null)
			{
				targetEntity.addTargeter(mBeing);
			}

			BankRef bankRef = mMovingSaveState.TargetTerrainRef as BankRef;
			if (bankRef != null)
			{
				// For a bank target, aim 5 m from the bank toward the being, then snap to the
				// nearest shallow-water node; e.g. a bank at (0,0,0) and a being at (10,0,0) give
				// an offset point of (5,0,0) before snapping.
				Vector3 offsetTarget = bankRef.getPosition() + (mBeing.getPosition() - bankRef.getPosition()).normalized * 5f;
				mMovingSaveState.TargetPosition = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(offsetTarget, NodeFlags.ShallowWater).getPosition();
			}
		}

		private void setMoveStyle(MoveStyle moveStyle)
		{
			// Repeated calls with the current style do nothing, so the animation is not restarted
			// every frame.
			if (moveStyle != mMoveStyle)
			{
				mMoveStyle = moveStyle;
				AnimationType animationType = AnimationType.Count;

				switch (mMoveStyle)
				{
					case MoveStyle.Walk:
					{
						animationType = mBeing.getMovingAnimation();
						break;
					}

					case MoveStyle.Sprint:
					{
						// A being holding a tool is treated as a Human here, and a tool prop is
						// shown if it has none.
						if (mBeing.containsAny(EntityFlags.Tool))
						{
							animationType = AnimationType.SprintingWeapon;
							Human human = (Human) mBeing;
							if (!human.anyToolProps())
							{
								human.setAutoToolProp();
							}
						}
						else
						{
							animationType = AnimationType.Sprinting;
						}

						break;
					}

					case MoveStyle.Sneak:
					{
						animationType = AnimationType.Sneaking;
						break;
					}

					case MoveStyle.Swim:
					{
						animationType = AnimationType.Swimming;
						if (mBeing.getActiveProp() != null)
						{
							animationType = AnimationType.SwimmingCarrying;
						}
						break;
					}
				}

				AnimationFlags flags = hasMoveFlag(MoveFlags.RandomizeAnimation) ? AnimationFlags.RandomomizeStart : AnimationFlags.None;
				mBeing.playAnimation(animationType, WrapMode.Loop, 0.4f, flags, null);
				// The speed target is refreshed at once, since getMoveSpeed depends on the new
				// style.
				mMovingSaveState.TargetSpeed = getMoveSpeed();
			}
		}

		public void resetWalkAnimation()
		{
			// Only the walk animation is refreshed; other styles keep their animation.
			if (mMoveStyle == MoveStyle.Walk)
			{
				mBeing.playAnimation(mBeing.getMovingAnimation(), WrapMode.Loop, 0.4f, AnimationFlags.None, null);
			}
		}

		private void startWaterParticles()
		{
			// Guarded so that consecutive water nodes reuse one emitter.
			if (mWaterParticles == null)
			{
				mWaterParticles = TransientSingleton<ParticleManager>.CurrentInstance.create(
					mBeing.getBeingType().getWaterRippleParticles(), getParticlePosition(), ParticleTimeScale.Partial, mBeing.getName() + " (" + mBeing.getId() + ")");
			}
		}

		private void stopWaterParticles()
		{
			if (mWaterParticles != null)
			{
				// Dropped after stopping, so the next water node creates a fresh emitter.
				mWaterParticles.stop(0.5f);
				mWaterParticles = null;
			}
		}

		public override void end()
		{
			base.end();

			// Clears the entity ref as well, so later getTargetEntity calls return null.
			PhysicalEntity mainTarget = mMovingSaveState.TargetEntity.Value;
			if (mainTarget != null)
			{
				mainTarget.removeTargeter(mBeing);
				mMovingSaveState.TargetEntity.Value = null;
			}

			if (mMovingSaveState.SecondaryTargets != null)
			{
				int targetCount = mMovingSaveState.SecondaryTargets.Count;
				for (int i = 0; i < targetCount; i++)
				{
					PhysicalEntity target = mMovingSaveState.SecondaryTargets[i];
					// Null entries are skipped.
					if (target != null)
					{
						target.removeTargeter(mBeing);
					}
				}
				mMovingSaveState.SecondaryTargets = null;
			}

			stopWaterParticles();

			Animal animal = mBeing.getAttached<Animal>();
			// A dead animal is left in whatever state it has.
			if (animal != null && animal.isAlive())
			{
				animal.setState(BeingStateIdle.create());
			}
		}

		public override void update(float timeStep)
		{
			// An inactive first node halts the move entirely unless the path was computed in
			// unblock mode.
			if (isNodeBlocked())
			{
				mBeing.setIdle(AnimationType.Count);
				return;
			}

			// Order matters: speed is eased before moving, the target is tracked before the path
			// may be discarded and rebuilt, and the style checks can end the state before any path
			// work.
			updateWaterParticles();
			updateSpeed(timeStep);
			updateTarget();
			if (updateMovingStyle(timeStep))
			{
				updatePath();
				// A blocked path marks the being blocked; otherwise a successful spline step
				// checks arrival, and a failed one idles the being unless it is already within the
				// target distance.
				if (isPathBlocked())
				{
					mBeing.setBlocked();
				}
				else if (moveAlongPath(timeStep))
				{
					checkTarget();
				}
				else if (!checkTarget())
				{
					mBeing.setIdle(AnimationType.Count);
				}

				// A partial path that has run out of nodes cannot get any closer, so the path is
				// dropped and the being idles.
				if (mBeing != null && mPath != null && mPath.getNodeCount() == 0 && mPath.getStatus() == NavigationPath.Status.Partial)
				{
					mPath = null;
					mNextSpline = null;
					mBeing.setIdle(AnimationType.Count);
				}
			}
		}

		public override void tick(float timeStep)
		{
			// Refreshed each tick because efficiency and load can change while moving.
			mMovingSaveState.TargetSpeed = getMoveSpeed();
			if (mBeing.findResource(EntityFlags.Heavy) != null)
			{
				Human human = (Human)mBeing;
				// Carrying a heavy resource drains morale by timeStep/600, e.g. 60 time units of
				// carrying decay it by 0.1.
				human.getMorale().decay(timeStep / 600f);
			}

			mMovingSaveState.Time += timeStep;
			// Time accumulates in the saved state, so the 20-unit limit for DontPursue moves is
			// counted in total rather than per tick.
			if (hasMoveFlag(MoveFlags.DontPursue) && mMovingSaveState.Time > PursuitTime)
			{
				mBeing.setIdle(AnimationType.Count);
				return;
			}

			PhysicalEntity attachedEntity = mBeing.getAttachedEntity();
			if (attachedEntity != null && attachedEntity.hasAnyFlag(EntityFlags.VeryHeavy))
			{
				Human human = (Human)mBeing;
				// A need to drink, eat or shelter makes the human drop a very heavy load and stop.
				if (human.hasToDrink() || human.hasToEat() || human.hasToShelter())
				{
					human.detachAll();
					human.setIdle(AnimationType.Count);
				}
			}
		}

		private bool isPathBlocked()
		{
			return mPath != null && mPath.getStatus() == NavigationPath.Status.Blocked;
		}

		private bool isNodeBlocked()
		{
			// Only the first node matters, since it is the one being walked to.
			if (mPath != null && mPath.anyNodes())
			{
				return !mPath.getFirstNode().isActive() &&
					!mPath.hasAnyFlag(PathingFlags.UnblockMode);
			}

			return false;
		}

		private void updateWaterParticles()
		{
			if (mWaterParticles != null)
			{
				mWaterParticles.setPosition(getParticlePosition());
			}
		}

		private void updateSpeed(float timeStep)
		{
			// Speed moves toward TargetSpeed by at most 10 per time unit; e.g. with timeStep 0.02,
			// speed 0 and target 3, it rises by 0.2 per update and reaches 3 after 15 updates.
			float speedDiff = mMovingSaveState.TargetSpeed - mMovingSaveState.Speed;
			float maxChange = timeStep * 10f;
			if (Mathf.Abs(speedDiff) <= maxChange)
			{
				mMovingSaveState.Speed = mMovingSaveState.TargetSpeed;
			}
			else
			{
				mMovingSaveState.Speed += Mathf.Sign(speedDiff) * maxChange;
			}
		}

		private void updateTarget()
		{
			PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
			// Only mobile targets are re-aimed; a static target keeps the position set at init.
			if (targetEntity != null && targetEntity.isMobile())
			{
				mMovingSaveState.TargetPosition = targetEntity.getTargetingPosition();
				if (mPath != null)
				{
					// Compares where the path leads with where the target now is; e.g. a target 12
					// m from the path goal while the being is 30 m away gives a squared offset of
					// 144 > 100, so the path is discarded and rebuilt in updatePath.
					float sqrTargetOffset = (mPath.getTargetPosition() - mMovingSaveState.TargetPosition).sqrMagnitude;
					float sqrDistance = (mBeing.getPosition() - targetEntity.getPosition()).sqrMagnitude;
					float sqrRecalculateDistance = SqrRecalculatePathTargetDistance;
					// Close in, the tighter 0.5 m tolerance keeps the final approach accurate.
					if (sqrDistance < SqrRecalculatePathCloseDistance || (!mPath.anyNodes() && mPath.isComputed()))
					{
						sqrRecalculateDistance = SqrRecalculatePathTargetDistanceClose;
					}

					if (sqrTargetOffset > sqrRecalculateDistance)
					{
						mPath = null;
					}
				}
			}
		}

		private bool updateMovingStyle(float timeStep)
		{
			// Squared distance to the target position, compared with the squared thresholds below.
			float sqrDistance = (mBeing.getPosition() - mMovingSaveState.TargetPosition).sqrMagnitude;

			if (hasMoveFlag(MoveFlags.Sprint))
			{
				if (mMoveStyle == MoveStyle.Walk || mMoveStyle == MoveStyle.Sneak)
				{
					// ActionDistance serves as the sprint radius; zero or less disables switching
					// to a sprint.
					float sprintDistance = mMovingSaveState.ActionDistance;
					if (sprintDistance > 0)
					{
						// Keep chasing for longer distances if the target is sprinting
						Being targetBeing = mMovingSaveState.TargetEntity.Value as Being;
						if (targetBeing != null && targetBeing.isSprinting())
						{
							sprintDistance *= 2;
						}

						// e.g. an ActionDistance of 10 with a sprinting target becomes 20, so a
						// sprint starts inside 20 m (squared 400).
						bool inSprintingDistance = sqrDistance < sprintDistance * sprintDistance;
						bool canSprint = canStartSprinting();
						// A target that is not a being needs only range and stamina; a being
						// target may also trigger sneaking.
						if (targetBeing == null)
						{
							if (inSprintingDistance && canSprint)
							{
								setMoveStyle(MoveStyle.Sprint);
							}
						}
						else
						{
							if (inSprintingDistance)
							{
								if (hasMoveFlag(MoveFlags.Sneak))
								{
									// With the Sneak flag, a still target farther than 5 m is
									// stalked, while a moving or close one is rushed if stamina
									// allows.
									if (targetBeing.isMoving() || sqrDistance < SqrMinSneakDistance)
									{
										if (canSprint)
										{
											setMoveStyle(MoveStyle.Sprint);
										}
									}
									else
									{
										setMoveStyle(MoveStyle.Sneak);
									}
								}
								else if (canSprint)
								{
									setMoveStyle(MoveStyle.Sprint);
								}
							}
						}
					}
				}

				if (mMoveStyle == MoveStyle.Sneak)
				{
					// Sneaking ends one metre beyond the undoubled ActionDistance, which gives
					// hysteresis against flipping between sneak and walk.
					float sprintDistance = mMovingSaveState.ActionDistance + 1;
					if (sqrDistance > sprintDistance * sprintDistance)
					{
						setMoveStyle(MoveStyle.Walk);
					}
				}

				// Stamina drains by timeStep over the being's stamina time; a true result from
				// decay ends the move, and returning false makes update skip all path work.
				if (mMoveStyle == MoveStyle.Sprint && mStamina.decay(timeStep / mBeing.getStaminaTime()))
				{
					mBeing.setIdle(AnimationType.Count);
					return false;
				}

				// Only checked under the Sprint flag; hydration at or below 0.1 ends the move.
				if (hasMoveFlag(MoveFlags.AbortWhenDehydrated) && mHydration.getValue() <= TargetDistance)
				{
					mBeing.setIdle(AnimationType.Count);
					return false;
				}
			}

			return true;
		}

		private bool canStartSprinting()
		{
			// With no stamina stat, sprinting is always allowed.
			if (mStamina != null)
			{
				// Stamina below 0.25 (the value of SqrRecalculatePathTargetDistanceClose) refuses
				// a sprint, and so does hydration below 0.1.
				if (mStamina.getValue() < SqrRecalculatePathTargetDistanceClose)
				{
					return false;
				}

				if (mHydration != null && mHydration.getValue() < TargetDistance)
				{
					return false;
				}
			}

			return true;
		}

		private void updatePath()
		{
			if (mPath == null)
			{
				// Runs only when no path exists, either at the start or after a step has discarded
				// it.
				PathingFlags pathingFlags = PathingFlags.None;
				if (mBeing.shouldUseFastPathfinding())
				{
					pathingFlags |= PathingFlags.FastMode;
				}

				if (mBeing.wasBlockedRecently())
				{
					NavigationNode nearestNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(mBeing.getPosition());
					// A recently blocked being near a node whose Regular color index is -1 paths
					// in unblock mode, which isNodeBlocked also honours.
					if (nearestNode != null && nearestNode.getColorIndex(NavigationColorType.Regular) == -1)
					{
						pathingFlags |= PathingFlags.UnblockMode;
					}
				}

				// Heavy items or any attached entity rule out swimming routes.
				if (hasMoveFlag(MoveFlags.NoSwimming) ||
					mBeing.findItem(EntityFlags.Heavy) != null ||
					mBeing.getAttachedEntity() != null)
				{
					pathingFlags |= PathingFlags.NoSwimming;
				}

				NavigationNode targetContinuityNode = null;
				PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
				// A mobile target gives the pathfinder its nearest active node as a continuity
				// node; one more than 20 m from the target position only raises a warning.
				if (targetEntity != null && targetEntity.isMobile())
				{
					targetContinuityNode = targetEntity.getNearestActiveNode();

					float distance = Vector3.Distance(mMovingSaveState.TargetPosition, targetContinuityNode.getPosition());
					if (distance > 20f)
					{
						ErrorManager.visualWarning("Distance to target node is too big: " + distance.ToString("n2") + "m, " +
						" " + mBeing + " (" + mBeing.getAiRuleName() + ") -> (" + targetEntity + " " + targetEntity.getId() + ")" +
						" position: " + mMovingSaveState.TargetPosition + ", target parent: " + targetEntity.getParent(), 120f);
					}
				}

				mPath = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().calculatePath(mBeing.getName(),
					mBeing.getPosition(),
					mBeing.getNearestActiveNode(),
					mMovingSaveState.TargetPosition,
					targetContinuityNode,
					pathingFlags);

				// The style is picked again on each new path: swim in deep water, otherwise walk
				// unless already sprinting, which also ends any sneaking.
				if (isInDeepWater())
				{
					setMoveStyle(MoveStyle.Swim);
				}
				else if (mMoveStyle != MoveStyle.Sprint)
				{
					setMoveStyle(MoveStyle.Walk);
				}
			}
		}

		private bool isInDeepWater()
		{
			// Bridge nodes count as dry even above water.
			if (mBeing.getNearestActiveNode().hasAnyFlag(NodeFlags.Bridge))
			{
				return false;
			}

			NavigationNode node = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().getNode(mBeing.getPosition());
			return node != null && node.hasAnyFlag(NodeFlags.Water);
		}

		public override string getDescription()
		{
			// A rule's own description takes priority; otherwise the text depends on the kind of
			// target.
			AiRule rule = mMovingSaveState.AiRule.getValue(mBeing);
			if (rule != null)
			{
				string ruleDescription = rule.getDescription();
				if (ruleDescription != null)
				{
					return ruleDescription;
				}
			}

			PhysicalEntity targetEntity = getTargetEntity();
			if (targetEntity != null)
			{
				if (targetEntity is Resource)
				{
					return StringList.get("description_going_resource", targetEntity.getName());
				}
				else if (targetEntity is Animal && ((Animal) targetEntity).isAlive())
				{
					// Only living animals get the animal text; dead ones fall through to the
					// generic entity text.
					return StringList.get("description_going_animal", targetEntity.getName());
				}
				else
				{
					return StringList.get("description_going_entity", targetEntity.getName());
				}
			}
			else if (mMovingSaveState.TargetTerrainRef != null)
			{
				return StringList.get("description_going_entity", mMovingSaveState.TargetTerrainRef.getName());
			}

			return StringList.get("description_moving");
		}

		public override string getAiRuleName()
		{
			AiRule rule = mMovingSaveState.AiRule.getValue(mBeing);
			if (rule != null)
			{
				// e.g. a rule type named AiRuleWander yields "Wander".
				return rule.GetType().Name.Replace("AiRule", string.Empty);
			}

			return "None";
		}

		private bool moveAlongPath(float timeStep)
		{
			// A move is impossible because new path doesn't contain enough nodes and the final position is incorrect
			if (mNextSpline == null && mPath != null && mPath.isComputed() && !calculateSpline())
			{
				return false;
			}

			// Until the path is computed no spline exists, so the being stays where it is and the
			// method still returns true.
			if (mNextSpline != null)
			{
				Vector3 tangent = mNextSpline.calculateTangent(mT);
				Vector3 position = mNextSpline.calculatePosition(mT);

				if (mFlatOrientation && mPath != null)
				{
					// Flattened only while a path exists.
					tangent.y = 0;
				}
				Vector3 direction = tangent.normalized;

				if (isSwimming())
				{
					float waterHeight = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight();
					// Curve points below the water are lifted toward the surface, blending from
					// the current height by mT.
					if (position.y < waterHeight)
					{
						position.y = Mathf.Lerp(mBeing.getPosition().y, waterHeight, mT);
					}
				}

				mBeing.setTransform(position, direction);

				// e.g. speed 2, timeStep 0.1 and a 4 m spline add 0.05 to mT.
				mT += mMovingSaveState.Speed * timeStep * mSplineLengthInv;
				if (mT >= 1)
				{
					// Any overshoot above 1 is carried into the next spline by calculateSpline.
					mNextSpline = null;
					nextPathNode();
				}
			}
			return true;
		}

		private bool checkTarget()
		{
			// Arrival ignores height; e.g. TargetDistance 2 and an offset of (1, 5, 1) give a flat
			// squared distance of 2 < 4, so the target counts as reached.
			float distance = mMovingSaveState.TargetDistance;
			Vector3 diff = mMovingSaveState.TargetPosition - mBeing.getPosition();
			diff.y = 0;
			if (diff.sqrMagnitude < distance * distance)
			{
				onTargetReached();
				return true;
			}

			return false;
		}

		private void nextPathNode()
		{
			if (mPath != null && mPath.anyNodes())
			{
				// The node just reached becomes the being's nearest active node before it is
				// removed.
				mBeing.setNearestActiveNode(mPath.getFirstNode());
				mPath.popNode();
				if (mPath.anyNodes())
				{
					// The following node decides the water effects and whether to swim.
					bool inWater = mPath.getFirstNode().hasAnyFlag(NodeFlags.Water | NodeFlags.ShallowWater);
					if (inWater)
					{
						startWaterParticles();
					}
					else
					{
						stopWaterParticles();
					}

					bool deepWater = mPath.getFirstNode().hasAnyFlag(NodeFlags.Water);
					if (deepWater)
					{
						// A sneaking being does not switch to swimming here.
						if (mMoveStyle == MoveStyle.Walk || mMoveStyle == MoveStyle.Sprint)
						{
							setMoveStyle(MoveStyle.Swim);
						}
					}

					mFlatOrientation = mBeing.hasFlatOrientation() || isSwimming();

					// Leaving deep water returns a swimmer to walking.
					if (!deepWater && mMoveStyle == MoveStyle.Swim)
					{
						setMoveStyle(MoveStyle.Walk);
					}
				}
			}
		}

		private bool calculateSpline()
		{
			// The curve starts at the being's current position and ends at the first node.
			Vector3 origin = mBeing.getPosition();
			if (mPath.anyNodes())
			{
				// If first node is too close, remove it
				if ((mPath.getFirstNode().getPosition() - mBeing.getPosition()).sqrMagnitude < MinSplineLength)
				{
					// The test compares a squared distance with 0.01, so a node within 0.1 m is
					// dropped.
					mPath.popNode();
				}
			}

			Vector3 p0;
			Vector3 p1;
			int pathCount = mPath.getNodeCount();
			// p1 sets the outgoing direction at p0: the second node, the path target, or, with no
			// nodes, a point continuing the line from the origin through the target.
			if (pathCount >= 2)
			{
				p0 = mPath.getFirstPosition();
				p1 = mPath.getPositions()[1];
			}
			else if (pathCount == 1)
			{
				p0 = mPath.getFirstPosition();
				p1 = mPath.getTargetPosition();
			}
			else
			{
				p0 = mPath.getTargetPosition();
				p1 = mPath.getTargetPosition() + p0 - origin;
			}

			NavigationNode nearestNode = null;

			if (mPath.anyNodes())
			{
				nearestNode = mPath.getFirstNode();
			}
			else
			{
				nearestNode = mPath.getTargetNode();
			}

			// The first remaining node, or the target node when none remain, becomes the being's
			// nearest active node.
			mBeing.setNearestActiveNode(nearestNode);

			// Horizontal distance to p0; segments under 0.01 or over 12 are refused, as is a
			// degenerate end direction, and moveAlongPath then reports failure.
			float distance = Vector3.Distance(MathUtil.flatten(p0), MathUtil.flatten(origin));
			if (Vector3.Distance(p1, p0) < MinSplineLength)
			{
				return false;
			}
			else if (distance < MinSplineLength ||
				distance > MaxSplineLength)
			{
				return false;
			}
			else
			{
				// Tangent lengths are capped at 4, e.g. a 2.5 m segment uses 2.5 and a 9 m one
				// uses 4.
				float lengthDiv = Mathf.Min(4, distance);
				Vector3 v0 = (p0 - origin).normalized * lengthDiv; // Tangent vector
				Vector3 v1 = (p1 - p0).normalized * lengthDiv; // Tangent vector

				mNextSpline = new HermiteSpline(origin, p0, v0, v1);
				// e.g. an mT of 1.2 left by the previous spline starts this one at 0.2, while a
				// fresh 0 stays 0.
				mT = Mathf.Clamp01(mT - 1);
				mSplineLengthInv = 1.0f / mNextSpline.getLinearLength();
				return true;
			}
		}

		private float getMoveSpeed()
		{
			// e.g. efficiency 0.6 gives a mod of 0.8, halved to 0.4 when carrying something Heavy,
			// so a move speed of 3 becomes 1.2.
			float efficiency = mBeing.getEfficiencyRatio();
			float mod = 0.5f + efficiency * 0.5f;

			if (mBeing.containsAny(EntityFlags.Heavy))
			{
				mod *= 0.5f;
			}

			Transport transport = mBeing.getAttached<Transport>();
			if (transport != null && transport.containsAny(EntityFlags.VeryHeavy))
			{
				// Scaled by the VeryHeavySpeeds entry for the transport's attachment count.
				mod *= VeryHeavySpeeds[transport.getAttachmentCount() - 1];
			}

			switch (mMoveStyle)
			{
				case MoveStyle.Sprint:
					return mod * mBeing.getSprintSpeed();
				// Swimming and sneaking use half the base move speed and ignore efficiency and
				// load.
				case MoveStyle.Swim:
				case MoveStyle.Sneak:
					return mBeing.getMoveSpeed() * 0.5f;
			}

			return mod * mBeing.getMoveSpeed();
		}

		public override NavigationPath getNavigationPath()
		{
			return mPath;
		}

		public override HermiteSpline getSpline()
		{
			return mNextSpline;
		}

		public override Vector3 getTargetPosition()
		{
			// While a path exists, its goal is reported, which can differ from the requested
			// position.
			if (mPath != null)
			{
				return mPath.getTargetPosition();
			}
			else
			{
				return base.getTargetPosition();
			}
		}

		public override PhysicalEntity getTargetEntity()
		{
			return mMovingSaveState.TargetEntity.Value;
		}

		public override TerrainRef getTargetTerrainRef()
		{
			return mMovingSaveState.TargetTerrainRef;
		}

		public override Task getTaskParameter()
		{
			return mMovingSaveState.TaskParameter.Value;
		}

		/// <summary>
		/// Zeroing the speed makes updateSpeed ramp back up from a standstill.
		/// </summary>
		public void hit()
		{
			// Reset speed
			mMovingSaveState.Speed = 0;
		}

		private void onTargetReached()
		{
			PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
			// A swimming being that reaches a mobile target heads for shore instead of firing the
			// rule.
			if (targetEntity != null && isSwimming() && targetEntity.isMobile())
			{
				goToShore(targetEntity);
			}
			else
			{
				AiRule rule = mMovingSaveState.AiRule.getValue(mBeing);
				if (rule != null)
				{
					// The rule decides what comes next; without a rule the being idles.
					rule.onTarget(mBeing);
				}
				else
				{
					mBeing.setIdle(AnimationType.Count);
				}
			}
		}

		public void goToShore(PhysicalEntity targetEntity)
		{
			// Heads for the shallow-water node nearest the target if it is more than 0.5 m away,
			// with a 0.25 arrival radius; setTarget also drops the entity target and its targeter
			// link.
			NavigationNode targetNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(targetEntity.getPosition(), NodeFlags.ShallowWater);
			if (targetNode != null && Vector3.Distance(targetNode.getPosition(), mBeing.getPosition()) > RecalculatePathTargetDistanceClose)
			{
				setTarget(targetNode.getPosition(), SqrRecalculatePathTargetDistanceClose);
			}
			else
			{
				mBeing.setIdle(AnimationType.Count);
			}
		}

		public override bool isSwimming()
		{
			return mMoveStyle == MoveStyle.Swim;
		}

		public override bool isConcealed()
		{
			// Swimming and sneaking both count as concealed.
			return mMoveStyle == MoveStyle.Swim || mMoveStyle == MoveStyle.Sneak;
		}

		public override Vector3 getVelocity()
		{
			return mBeing.getDirection() * mMovingSaveState.Speed;
		}

		public override bool isSprinting()
		{
			return mMoveStyle == MoveStyle.Sprint;
		}

		public override bool isMoving()
		{
			return true;
		}

		private Vector3 getParticlePosition()
		{
			Vector3 particlePosition = mBeing.getPosition();
			// Particles sit 0.05 above the water surface at the being's horizontal position.
			particlePosition.y = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight() + 0.05f;
			return particlePosition;
		}

		private bool hasMoveFlag(MoveFlags moveFlag)
		{
			// True if any of the given flags is set, so a combined mask acts as an OR.
			return (mMovingSaveState.MoveFlags & moveFlag) != 0;
		}

		public override bool isFinalizingTask()
		{
			return mMovingSaveState.AiRule.getValue(mBeing) is AiRuleTaskFinalize;
		}

		private void setTarget(Vector3 position, float distance)
		{
			// Replaces any terrain or entity target with a plain position; clearing the path and
			// spline forces a new route on the next update.
			mMovingSaveState.TargetPosition = position;
			mMovingSaveState.TargetTerrainRef = null;
			mMovingSaveState.TargetDistance = distance;
			mPath = null;
			mNextSpline = null;

			PhysicalEntity targetEntity = mMovingSaveState.TargetEntity.Value;
			if (targetEntity != null)
			{
				targetEntity.removeTargeter(mBeing);
				mMovingSaveState.TargetEntity.Value = null;
			}
		}

		public override bool shouldReactToAttack(PhysicalEntity attacker)
		{
			// Only active, operational attackers from another team that the being can see are
			// considered.
			if (attacker.isActive() && attacker.isOperational() && attacker.getTeam() != mBeing.getTeam())
			{
				if (!mBeing.canSee(attacker))
				{
					return false;
				}

				// A walking being that could sprint reacts to attackers within 30 m.
				if (mMoveStyle == MoveStyle.Walk &&
					canStartSprinting() &&
					attacker != null && attacker.distance(mBeing) < 30)
				{
					return true;
				}

				PhysicalEntity targetEntity = getTargetEntity();
				if (targetEntity != null && attacker != null)
				{
					// Don't turn back if it's in a fight
					if (targetEntity == attacker)
					{
						return false;
					}

					// The move continues if the current target is nearer than the attacker.
					if (mBeing.distance(targetEntity) < mBeing.distance(attacker))
					{
						return false;
					}
				}

				// If already within attack range of alerted entity then stay and fight
				Human humanBeing = mBeing as Human;
				// A human reacts when the attacker is already within melee range of its fighting
				// tool or within the range of its hunting tool.
				if (humanBeing != null)
				{
					ResourceType meleeWeapon = mBeing.findToolType(ResourceAttribute.Fighting);
					if (meleeWeapon != null &&
						Vector3.Distance(humanBeing.getPosition(), attacker.getPosition()) < humanBeing.getMeleeAttackRange(attacker, meleeWeapon))
					{
						return true;
					}

					ResourceType huntWeapon = mBeing.findToolType(ResourceAttribute.Hunting);
					if (huntWeapon != null &&
						Vector3.Distance(humanBeing.getPosition(), attacker.getPosition()) < huntWeapon.getRange(ResourceAttribute.Hunting))
					{
						return true;
					}
				}
			}

			return false;
		}

		public override bool isUnproductive()
		{
			return mMovingSaveState.AiRule.getValue(mBeing) is AiRuleWander;
		}

		public float getEntityUnblockRadius(PhysicalEntity physicalEntity)
		{
			// Half the entity's smallest size plus 1, e.g. 2.5 for a minimum half size of 1.5.
			return physicalEntity.getMinHalfSize() + 1f;
		}

		public override bool areTasksAllowed()
		{
			// Without a rule, tasks are allowed.
			AiRule aiRule = mMovingSaveState.AiRule.getValue(mBeing);
			if (aiRule != null)
			{
				return aiRule.areTasksAllowed();
			}
			return true;
		}
	}
}

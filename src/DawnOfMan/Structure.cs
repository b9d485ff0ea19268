/*
 * Models a placed building and everything it does in the world: construction and recycling, damage
 * and repair, crafting through a craft queue, gates, bridges, self-orienting walls, fireplaces,
 * mines, watchtower shooting, and its footprint in the navigation graph. Persistent values sit in
 * a nested save-state object that the constructor attaches to the base buildable state, while the
 * private fields hold scene-side objects rebuilt from it. initState fills the save state from
 * creation parameters, then init builds doors, anchors, node flags, particles and props from that
 * state. tick and update advance timers, crafting, attacks and repeated actions. end undoes the
 * node deactivations and flags recorded by the restore fields, and stops sounds and particles.
 */
using MeldeMex;
using UnityEngine;
using System.Collections.Generic;

namespace DawnOfMan
{
	public class Structure : Buildable 
	{
		/// <summary>
		/// Per-structure values kept apart from the scene-side fields below; the constructor
		/// attaches this object to the base buildable save state as its derived part.
		/// </summary>
		public class StructureSaveState
		{
			/// <summary>
			/// Gate state, open by default; read by initDoors, initGateDoors and updateGateTimers,
			/// and changed only through setOpen.
			/// </summary>
			public bool Open = true;
			/// <summary>
			/// Remaining repair materials; starts from the type's repair costs, and each repair
			/// delivery removes one unit of its type.
			/// </summary>
			public EntityAmounts PendingRepairMaterials;
			public TaskRef KeepAnimalsTask;
			/// <summary>
			/// Null unless the type has recipes or produced transports, which is why most crafting
			/// members test it before use.
			/// </summary>
			public CraftQueue CraftQueue;
			/// <summary>
			/// Seconds of fire left; any positive value counts as an active fire and drives fuel
			/// decay and fire particles.
			/// </summary>
			public float FireTimer;
			/// <summary>
			/// Mine stock; set from the produced resource amount in initState, then raised by the
			/// minable amount in onBuilt.
			/// </summary>
			public int ResourcesLeft;
			public int TotalResources;
			/// <summary>
			/// Accumulates time between watchtower shots; the period is subtracted on each shot, so
			/// any remainder carries over.
			/// </summary>
			public float AttackTime;
			/// <summary>
			/// Round-robin slot index for the next watchtower shooter.
			/// </summary>
			public int AttackerIndex;
			public int NextHumanAnchor;
			/// <summary>
			/// Set after a wall's first orientation so init does not orient it again after a
			/// reload.
			/// </summary>
			public bool Orientated;
			/// <summary>
			/// Once set, attackDamage ignores further damage.
			/// </summary>
			public bool TotallyDamaged;
			/// <summary>
			/// Seconds until the gate may toggle again; setOpen tests for exactly zero, and
			/// updateGateTimers clamps the countdown to zero.
			/// </summary>
			public float GateCooldownTime;
			/// <summary>
			/// Delay before the door node reflects a gate toggle: 2 seconds when opening, 3 when
			/// closing.
			/// </summary>
			public float GateEffectTime;
			/// <summary>
			/// Bridge span along the facing direction; used for foundations, the collider, the end
			/// node and the bounding volume.
			/// </summary>
			public float Length;
			/// <summary>
			/// Number of humans currently crafting; animation, sound and particles stop when it
			/// falls back to zero.
			/// </summary>
			public int CrafterCount;
		}
		/// <summary>
		/// Fuel stat; starts at 0.5, is enabled only for fireplaces, and decays while a fire burns.
		/// </summary>
		private Stat mFuel;

		/// <summary>
		/// Set whenever setNodesActive deactivates nodes, so end or restoreNodes knows to
		/// reactivate them.
		/// </summary>
		private bool mRestoreActiveNodes = false;
		/// <summary>
		/// Set whenever setNodeFlags adds flags, so end or restoreNodes knows to remove them again.
		/// </summary>
		private bool mRestoreFlaggedNodes = false;
		/// <summary>
		/// True between setTransitionShader and setStaticShader; setTransition does nothing
		/// otherwise.
		/// </summary>
		private bool mTransitioning = false;
		private TextureSet mTextureSet = 0;
		/// <summary>
		/// Handle of the looping hearth sound; -1 means none is playing.
		/// </summary>
		private int mFireSoundId = -1;
		/// <summary>
		/// Handle of the looping crafting sound; -1 means none is playing.
		/// </summary>
		private int mCraftingSoundSlotIndex = -1;
		private ParticleWrapper mFireParticles;
		private ParticleWrapper mCraftingParticles;
		private StructureSaveState mStructureSaveState = new StructureSaveState();
		/// <summary>
		/// Point others aim at; the structure's position unless the model has a TargetAnchor.
		/// </summary>
		private Vector3 mTargetingPosition;

		/// <summary>
		/// Door navigation node; with several doors it holds the last one initDoors processed, and
		/// a gate toggles it.
		/// </summary>
		private NavigationNode mDoorNode;
		/// <summary>
		/// Intermediate nodes created between a bridge's two end nodes, kept so they can be
		/// unlinked and destroyed.
		/// </summary>
		private List<NavigationNode> mBridgeNodes;
		private GameObject mBridgeColliderObject;
		private GameObject mTargetAnchor;
		private GameObject[] mDoors;
		private GameObject[] mResourceAnchors;
		private GameObject[] mHumanAnchors;
		private GameObject[] mBlockNodeAnchors;
		private GameObject mStorageProps;

		/// <summary>
		/// Matched with CancellableContextActionTypes: a pending task of one of these types shows a
		/// Cancel action unless the matching action is repeating.
		/// </summary>
		private static readonly System.Type[] CancellableTasks = 
		{
			typeof(TaskMineUnderground),
			typeof(TaskExtractWater),
			typeof(TaskRecycle),
			typeof(TaskUpgrade),
		};
		private static readonly ContextActionType[] CancellableContextActionTypes = 
		{
			ContextActionType.Mine,
			ContextActionType.ExtractWater,
			ContextActionType.Recycle,
			ContextActionType.Upgrade,
		};
		/// <summary>
		/// Index thresholds for the visible storage layers; once the running item index exceeds a
		/// layer's value, props move up one layer.
		/// </summary>
		private static readonly int[] StorageLayers = {10, 18, 29, 40};
		/// <summary>
		/// Per layer, only every Nth item gets a prop: every item on layer 0, every second on layer
		/// 1, and so on.
		/// </summary>
		private static readonly int[] StorageLayerSkip = {1, 2, 3, 4};
		/// <summary>
		/// Per-layer scatter radius factor, multiplied by the type's storage radius, so higher
		/// layers stay closer to the centre.
		/// </summary>
		private static readonly float[] StorageLayerRadius = {1.0f, 0.75f, 0.50f, 0.25f};

		/// <summary>
		/// Condition below this makes the structure non-operational and empties it.
		/// </summary>
		private const float MinOperationalCondition = 0.25f;
		/// <summary>
		/// Step of the 3 by 3 neighbour grid used to orient walls.
		/// </summary>
		public const float PlacementCellSize = 2.0f;
		private const float FireTime = 60.0f;
		/// <summary>
		/// Vertical distance between visible storage layers.
		/// </summary>
		private const float LayerHeight = 0.333f;

		public Structure()
		{
			// Links the derived state before any initialisation so the base save state already
			// carries the structure fields.
			mBuildableSaveState.DerivedState = mStructureSaveState;
			mFuel = addStat(StatType.Fuel, Icon.Fuel, WarningSign.Count);
		}

		/// <summary>
		/// Fills the save state from creation parameters; the wall model and length are stored
		/// before the base call, the rest after it.
		/// </summary>
		public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
		{
			mBuildableSaveState.WallModel = parameters.getWallModel();
			mStructureSaveState.Length = parameters.getLength();
			base.initState(entityId, entityType, parameters);
			StructureType structureType = (StructureType)entityType;
			EntityTypeRef<Recipe>[] recipes = getStructureType().getRecipes();
			EntityTypeRef<TransportType>[] producedTransports = getStructureType().getProducedTransports();
			// A craft queue is made if either recipes or produced transports exist; continuity
			// flags below are only ever switched on, never off.
			if (recipes != null || producedTransports != null)
			{
				mStructureSaveState.CraftQueue = new CraftQueue(recipes, producedTransports);
				if (recipes != null)
				{
					// With EnableContinousRecipes every recipe becomes continuous; otherwise only
					// recipes flagged ContinousByDefault do in the next loop.
					if (hasAnyFlag(EntityFlags.EnableContinousRecipes))
					{
						for (int i = 0; i < recipes.Length; i++)
						{
							mStructureSaveState.CraftQueue.setRecipeContinuous(i, true);
						}
					}
					for (int i = 0; i < recipes.Length; i++)
					{
						Recipe recipe = recipes[i].Value;
						if (recipe.hasAnyFlag(EntityFlags.ContinousByDefault))
						{
							mStructureSaveState.CraftQueue.setRecipeContinuous(i, true);
						}
					}
				}
			}

			EntityAmounts repairCosts = getStructureType().getRepairCosts();
			if (repairCosts != null)
			{
				// A clone of the type's repair costs is taken; addRepairMaterial removes from this
				// object and resetRepairMaterials replaces it.
				mStructureSaveState.PendingRepairMaterials = repairCosts.clone();
			}

			int variant = parameters.getVariant();
			// A variant of -1 asks for a random pick in the range of the type's variant count.
			if (variant == -1)
			{
				mBuildableSaveState.Variant = Singleton<RandomGenerator>.Instance.range(structureType.getVariantCount());
			}
			else
			{
				mBuildableSaveState.Variant = variant;
			}

			// Mines start with the produced resource amount as both remaining and total stock.
			if (hasAnyFlag(EntityFlags.Mine))
			{
				mStructureSaveState.ResourcesLeft = getStructureType().getProducedResource().getAmount();
				mStructureSaveState.TotalResources = mStructureSaveState.ResourcesLeft;
			}

			mFuel.setValue(0.5f);
		}

		/// <summary>
		/// Subject to every condition in setOpen, so the toggle can silently do nothing.
		/// </summary>
		public void toggleOpen()
		{
			setOpen(!mStructureSaveState.Open);
		}

		public bool isOpen()
		{
			return mStructureSaveState.Open;
		}

		/// <summary>
		/// Jumps to the last frame of the open or close animation so a loaded gate shows its saved
		/// pose without playing sound or starting timers.
		/// </summary>
		private void initGateDoors()
		{
			AnimationType type = mStructureSaveState.Open ? AnimationType.Open : AnimationType.Close;
			playLastFrame(type);
		}

		/// <summary>
		/// Toggles only when built, operational, cooldown at zero and the state really changes. The
		/// door node is not changed here: updateGateTimers applies it when the effect time runs
		/// out, e.g. opening now makes the node passable 2 seconds later and allows the next toggle
		/// after 5.
		/// </summary>
		public void setOpen(bool open)
		{
			if (isBuilt() && isOperational())
			{
				if (mStructureSaveState.GateCooldownTime == 0.0f)
				{
					if (open != mStructureSaveState.Open)
					{
						mStructureSaveState.Open = open;
						Singleton<SfxPlayer>.Instance.play3D(
							open ? AudioList<AudioListGame>.Instance.GateOpen : AudioList<AudioListGame>.Instance.GateClose,
							getPosition());
						AnimationType type = open ? AnimationType.Open : AnimationType.Close;
						playAnimation(type, WrapMode.ClampForever);
						mStructureSaveState.GateCooldownTime = 5.0f;
						mStructureSaveState.GateEffectTime = open ? 2.0f : 3.0f;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds scene-side state from the save state; the order matters because anchors, doors
		/// and props read the model that refreshModel and orientate choose.
		/// </summary>
		public override void init()
		{
			base.init();
			// Any build progress means foundations and blocked nodes already existed, so they are
			// recreated here just as increaseBuildProgress does on first progress.
			if (mBuildableSaveState.BuildProgress > 0.0f)
			{
				addFoundations();
				if (!hasAnyFlag(EntityFlags.NoCollision))
				{
					setNodesActive(false);
				}
			}
			// Doors and the bridge collider exist only for finished structures that are not being
			// recycled.
			if (isBuilt() && !isBeingRecycled())
			{
				initDoors();
				addBridgeCollider();
			}
			Vector3 pos = mObject.transform.position;
			mTargetingPosition = getPosition();
			// Adding flags sets mRestoreFlaggedNodes, so end later removes the same set.
			setNodeFlags(getNodeFlags(), true);

			// A saved fire that still has time left resumes its particles.
			if (mStructureSaveState.FireTimer > 0.0f)
			{
				startFireParticles();
			}

			mFuel.setEnabled(hasAnyFlag(EntityFlags.Fireplace));
			if (mStructureSaveState.CraftQueue != null)
			{
				mStructureSaveState.CraftQueue.init(this);
			}
			// Walls may change their model and rotation here, so it runs before refreshModel and
			// updateAnchors.
			orientate();
			refreshModel();
			updateAnchors();
			// Needs mBlockNodeAnchors, which updateAnchors has just filled.
			setBlockedNodeAnchors(true);
			if (hasAnyFlag(EntityFlags.Gate))
			{
				initGateDoors();
			}
			if (mStructureSaveState.CraftQueue != null)
			{
				mStructureSaveState.CraftQueue.requestUpdateCraftProps();
			}
			updateVisibleStorage();
			// Parts are snapped to the floor for flagged types and for structures with no build
			// progress yet.
			if (hasAnyFlag(EntityFlags.SnapPartsToFloor) || getBuildProgress() == 0.0f)
			{
				Buildable.snapPartsToFloor(mChildObject);
			}
			// Crafters saved as present restart the looping crafting animation.
			if (mStructureSaveState.CrafterCount > 0)
			{
				startCraftingAnimation();
			}
		}

		/// <summary>
		/// Structure is always set; AreaLimiter is added unless NoCollision, and SightBlocker for
		/// walls and gates. Recomputed on removal so the same flags are cleared.
		/// </summary>
		private NodeFlags getNodeFlags()
		{
			NodeFlags result = NodeFlags.Structure;
			if (!hasAnyFlag(EntityFlags.NoCollision))
			{
				result |= NodeFlags.AreaLimiter;
			}
			if (hasAnyFlag(EntityFlags.Wall|EntityFlags.Gate))
			{
				result |= NodeFlags.SightBlocker;
			}
			return result;
		}

		/// <summary>
		/// Rescans tagged children of the current child model, so it must run after every model
		/// change; also re-picks the nearest active node from the targeting position.
		/// </summary>
		protected override void updateAnchors()
		{
			mResourceAnchors = Util.getObjectsWithTextTag(mChildObject, "ResourceAnchor");
			mHumanAnchors = Util.getObjectsWithTextTag(mChildObject, "HumanAnchor");
			mBlockNodeAnchors = Util.getObjectsWithTextTag(mChildObject, "BlockNodeAnchor");
			mTargetAnchor = Util.getObjectWithTextTag(mChildObject, "TargetAnchor");
			if (mTargetAnchor != null)
			{
				mTargetingPosition = mTargetAnchor.transform.position;
			}
			mNearestActiveNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(mTargetingPosition);
		}

		/// <summary>
		/// Door anchors are read from the type's first model and mapped through the child object's
		/// transform. For each door, the node at the anchor and the node 2 units against the door's
		/// forward are activated, overriding the footprint deactivation; gates only set the door
		/// node to their saved open state.
		/// </summary>
		private void initDoors()
		{
			NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
			mDoors = Util.getObjectsWithTextTag(getStructureType().getModel(0), "DoorAnchor");
			if (mDoors != null && !hasAnyFlag(EntityFlags.FakeDoors))
			{
				for (int i = 0; i < mDoors.Length; i++)
				{
					GameObject door = mDoors[i];
					Vector3 position = mChildObject.transform.TransformPoint(door.transform.position);
					Vector3 right = mChildObject.transform.TransformDirection(door.transform.forward);

					mDoorNode = navigationGraph.getNode(position);
					NavigationNode outsideDoorNode = navigationGraph.getNode(position - right * 2);

					if (hasAnyFlag(EntityFlags.Gate))
					{
						mDoorNode.setActive(mStructureSaveState.Open);
					}
					else
					{
						mDoorNode.setActive(true);
						outsideDoorNode.setActive(true);
					}
				}
			}
		}

		/// <summary>
		/// Removal path: throws if already destroyed, then undoes recorded node changes, reopens
		/// the door node, unblocks anchor nodes and stops crafting sound and particles and fire
		/// particles.
		/// </summary>
		public override void end()
		{
			if (isDestroyed())
			{
				throw new System.Exception("Trying to destroy already destroyed structure: " + getEntityType().getId());
			}
			base.end();
			if (mRestoreActiveNodes)
			{
				setNodesActive(true);
			}
			if (mRestoreFlaggedNodes)
			{
				NodeFlags flags = getNodeFlags();
				setNodeFlags(flags, false);
			}
			if (mDoorNode != null)
			{
				mDoorNode.setActive(true);
			}
			setBlockedNodeAnchors(false);
			stopCraftingSound();
			stopCraftingParticles();
			stopFireParticles();
		}

		public override void destroy()
		{
			// Cleared before the base destroy so getResourceAnchors returns null afterwards.
			mResourceAnchors = null;
			base.destroy();
		}

		/// <summary>
		/// Repeated actions are cleared first so updateRepeatContextActions does not create new
		/// tasks, then all tasks on this structure are cancelled before the recycle task is queued.
		/// </summary>
		public override void startRecycling()
		{
			clearRepeatContextActions();
			TaskManager tm = TransientSingleton<TaskManager>.CurrentInstance;
			tm.cancelTasks(new TaskTarget(this));
			tm.createEntityTask<TaskRecycle>(this);
		}

		/// <summary>
		/// Unfinished normal structures give their foundations back; mines and bridges never added
		/// cell foundations. A recycled wall makes its neighbours re-orient without recursion.
		/// </summary>
		public override List<Resource> recycle()
		{
			List<Resource> result = base.recycle();
			if (!isBuilt() && !hasAnyFlag(EntityFlags.Mine|EntityFlags.Bridge))
			{
				TransientSingleton<TerrainManager>.CurrentInstance.removeFoundations(getCellBounds());
			}
			if (hasAnyFlag(EntityFlags.Wall))
			{
				// anyWallNear skips structures with non-zero recycle progress, so once this wall
				// is recycling its neighbours orient as if it were gone.
				Structure[,] wallsOrGates = this.getNeighbourWallsOrgates(null);
				for (int i = 0; i < 3; i++)
				{
					for (int j = 0; j < 3; j++)
					{
						Structure structure = wallsOrGates[i,j];
						if (structure != null && structure.hasAnyFlag(EntityFlags.Wall))
						{
							structure.orientateWallPrivate(false, null);
						}
					}
				}
			}
			return result;
		}

		public override bool increaseRecycleProgress(float amount, ref List<Resource> spawnedResources)
		{
			// On the first recycle step only, the bridge collider and nodes go away and the GUI
			// refreshes, before the base advances progress.
			if (mBuildableSaveState.RecycleProgress == 0.0f)
			{
				removeBridgeCollider();
				TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
			}
			bool result = base.increaseRecycleProgress(amount, ref spawnedResources);
			return result;
		}

		public override bool increaseBuildProgress(float amount)
		{
			// Only the very first build step lays foundations and blocks nodes; init repeats this
			// for loaded structures with progress.
			if (mBuildableSaveState.BuildProgress == 0.0f)
			{
				addFoundations();
				if (!hasAnyFlag(EntityFlags.NoCollision))
				{
					setNodesActive(false);
				}
			}
			return base.increaseBuildProgress(amount);
		}

		/// <summary>
		/// Normal structures get dirt foundations over their cell bounds, the third argument being
		/// false for water placement and the last 1 for walls else -1. Bridges get two 1-unit
		/// foundations, at the start and at start plus direction times Length; mines get none.
		/// </summary>
		private void addFoundations()
		{
			if (!hasAnyFlag(EntityFlags.Mine | EntityFlags.Bridge))
			{
				TransientSingleton<TerrainManager>.CurrentInstance.addFoundations(getCellBounds(), TerrainTexture.Dirt, !hasAnyFlag(EntityFlags.WaterPlacement), hasAnyFlag(EntityFlags.Wall) ? 1.0f : -1.0f);
			}
			if (hasAnyFlag(EntityFlags.Bridge))
			{
				TransientSingleton<TerrainManager>.CurrentInstance.addFoundations(new Bounds(getPosition(), Constants.Vector3One), TerrainTexture.Dirt, false, -1.0f);
				TransientSingleton<TerrainManager>.CurrentInstance.addFoundations(new Bounds(getPosition() + getDirection() * mStructureSaveState.Length, Constants.Vector3One), TerrainTexture.Dirt, false, -1.0f);
			}
		}

		/// <summary>
		/// Orients a wall once, recursively, so its neighbours also update; the saved Orientated
		/// flag keeps it from repeating.
		/// </summary>
		public void orientate()
		{
			if (hasAnyFlag(EntityFlags.Wall) && !mStructureSaveState.Orientated)
			{
				orientateWallPrivate(true, null);
				mStructureSaveState.Orientated = true;
			}
		}

		/// <summary>
		/// True when the yaw is within 0.1 degrees of 45, 135, 225 or 315.
		/// </summary>
		public static bool isDiagonal(GameObject obj)
		{
			float angle = Mathf.Abs(obj.transform.rotation.eulerAngles.y);
			return Mathf.Abs(angle - 45) < 0.1f || Mathf.Abs(angle - 135) < 0.1f || Mathf.Abs(angle - 225) < 0.1f || Mathf.Abs(angle - 315) < 0.1f;
		}

		/// <summary>
		/// Looks up walls or gates on a 3 by 3 grid of 2-unit cells around this structure. Entry
		/// [i,j] sits at offset (-2+2i, 0, -2+2j), so [0,1] is the -x cell, [2,1] +x, [1,0] -z,
		/// [1,2] +z, and [1,1] is this structure's own cell.
		/// </summary>
		private Structure[,] getNeighbourWallsOrgates(Structure extraWall)
		{
			float cellSize = PlacementCellSize;
			Structure[,] structures = new Structure[3,3];
			Vector3 middlePos = getPosition();
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					Structure structure = anyWallNear(middlePos + new Vector3(-cellSize + i * cellSize, 0.0f, -cellSize + j * cellSize), extraWall);
					structures[i,j] = structure;
				}
			}
			return structures;
		}

		/// <summary>
		/// Picks a wall model and yaw from which grid cells are occupied. In the recursive call
		/// each neighbour wall re-orients first, receiving this wall as extraWall so it is counted
		/// at its position whatever the entity scan returns.
		/// </summary>
		private void orientateWallPrivate(bool recursive, Structure extraWall)
		{
			if (hasAnyFlag(EntityFlags.Wall))
			{
				Structure[,] neighbours = this.getNeighbourWallsOrgates(extraWall);
				if (recursive)
				{
					for (int i = 0; i < 3; i++)
					{
						for (int j = 0; j < 3; j++)
						{
							Structure structure = neighbours[i,j];
							if (structure != null && structure.hasAnyFlag(EntityFlags.Wall))
							{
								structure.orientateWallPrivate(false, this);
							}
						}
					}
				}

				float angle = 0.0f;
				WallModel model = WallModel.Count;

				// Only the four orthogonal cells are counted; a gate end within reach counts like
				// a wall.
				int wallNeighbourCount = 0;
				if (neighbours[0, 1] != null) wallNeighbourCount++;
				if (neighbours[2, 1] != null) wallNeighbourCount++;
				if (neighbours[1, 0] != null) wallNeighbourCount++;
				if (neighbours[1, 2] != null) wallNeighbourCount++;

				// Three or four neighbours give a Triple facing away from the missing side; with
				// all four present the yaw falls through to 0.
				if (wallNeighbourCount >= 3)
				{
					model = WallModel.Triple;
					if (neighbours[0, 1] == null) angle = 90; // left
					else if (neighbours[1, 2] == null) angle = 180; // top
					else if (neighbours[2, 1] != null) angle = 0; // right
					else angle = 270; // bottom
				}

				// Two neighbours at a right angle plus one of the two diagonal cells tested in
				// each case give a Diagonal piece.
				if (model == WallModel.Count)
				{
					if (neighbours[0, 1] != null && neighbours[1, 0] != null && (neighbours[0, 2] != null || neighbours[2, 0] != null))
					{ model = WallModel.Diagonal; angle = 270; } // |--
					else if (neighbours[2, 1] != null && neighbours[1, 0] != null && (neighbours[2, 2] != null || neighbours[0, 0] != null))
					{ model = WallModel.Diagonal; angle = 180; } // --|
					else if (neighbours[2, 1] != null && neighbours[1, 2] != null && (neighbours[2, 0] != null || neighbours[0, 2] != null))
					{ model = WallModel.Diagonal; angle = 90; } // --|
					else if (neighbours[1, 2] != null && neighbours[0, 1] != null && (neighbours[0, 0] != null || neighbours[2, 2] != null))
					{ model = WallModel.Diagonal; angle = 0; } // |--
				}

				// The same right-angle pairs without the diagonal give a 90 degree corner.
				if (model == WallModel.Count)
				{
					if (neighbours[0, 1] != null && neighbours[1, 0] != null) // |_
						{ model = WallModel.Corner90; angle = 270; }
					else if (neighbours[2, 1] != null && neighbours[1, 0] != null) // _|
						{ model = WallModel.Corner90; angle = 180; }
					else if (neighbours[2, 1] != null && neighbours[1, 2] != null) // -|
						{ model = WallModel.Corner90; angle = 90; }
					else if (neighbours[1, 2] != null && neighbours[0, 1] != null) // |-
						{ model = WallModel.Corner90; angle = 0; }
				}

				// Otherwise the model stays at Count; the yaw is 90 when a -z or +z neighbour
				// exists, else 0. For example neighbours at [1,0] and [1,2] only leave Count at 90
				// degrees.
				if (model == WallModel.Count)
				{
					if (neighbours[1, 0] != null || neighbours[1, 2] != null)
					{
						angle = 90;
					}
				}

				mObject.transform.rotation = Quaternion.Euler(0, angle, 0);
				// The model and anchors are rebuilt only when the choice changed; the rotation is
				// always reapplied.
				if (mBuildableSaveState.WallModel != model)
				{
					mBuildableSaveState.WallModel = model;
					refreshModel();
					updateAnchors();
				}
					
			}
		}

		/// <summary>
		/// Returns the first wall or gate end within 2 horizontal units (squared distance below 4)
		/// of the position, checking extraWall before the entity list. Gates match only at points 2
		/// units either side along their right axis, not at their centre; structures with recycle
		/// progress are skipped.
		/// </summary>
		private Structure anyWallNear(Vector3 position, Structure extraWall)
		{
			List<Entity> structures = TransientSingleton<EntityManager>.CurrentInstance.getTypeEntities<Structure>();

			float maxSqrDist = 4.0f;

			Vector3 position2D = position.flatten();
			if (extraWall != null)
			{
				if ((extraWall.getPosition() - position2D).flatten().sqrMagnitude < maxSqrDist)
				{
					return extraWall;
				}
			}

			for (int i = 0; i < structures.Count; i++)
			{
				Structure structure = structures[i] as Structure;
				if (structure.getRecycleProgress() == 0.0f)
				{
					if (structure.hasAnyFlag(EntityFlags.Wall))
					{
						if ((structure.getPosition() - position2D).flatten().sqrMagnitude < maxSqrDist)
						{
							return structure;
						}
					}
					if (structure.hasAnyFlag(EntityFlags.Gate))
					{
						Vector3 leftGatePosition = structure.getPosition() - structure.getGameObject().transform.right * 2;
						Vector3 rightGatePosition = structure.getPosition() + structure.getGameObject().transform.right * 2;
						if ((leftGatePosition - position2D).flatten().sqrMagnitude < maxSqrDist)
						{
							return structure;
						}
						if ((rightGatePosition - position2D).flatten().sqrMagnitude < maxSqrDist)
						{
							return structure;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// True when the wall is within 1 unit of the gate's centre or of either point 2 units
		/// along the gate's right axis.
		/// </summary>
		private bool isWallInsideGate(Structure gate, Structure wall)
		{
			if ((gate.getPosition() - wall.getPosition()).magnitude < 1.0f)
			{
				return true;
			}
			Vector3 right = gate.getRight();
			Vector3 posA = gate.getPosition() + right * 2;
			if ((posA - wall.getPosition()).magnitude < 1.0f)
			{
				return true;
			}
			Vector3 posB = gate.getPosition() - right * 2;
			if ((posB - wall.getPosition()).magnitude < 1.0f)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Circular footprints are never treated as flipped, since rotation does not change them.
		/// </summary>
		public Bounds getCellBounds()
		{
			if (hasAnyFlag(EntityFlags.Circular))
			{
				return getCellBounds(mObject, getStructureType(), false);
			}
			return getCellBounds(mObject, getStructureType(), isFlipped(mObject));
		}

		/// <summary>
		/// Builds the placement footprint. For a 90 or 270 degree yaw the cell size and the x and z
		/// of the offset are swapped. Only the mesh's vertical extent is kept: extents become the
		/// cell size, and the centre is extents plus offset plus position, so the minimum corner is
		/// position plus offset. E.g. cell size (2,3), zero offset, position (10,0,20) gives x from
		/// 10 to 14 and z from 20 to 26.
		/// </summary>
		public static Bounds getCellBounds(GameObject structureObject, StructureType structureType, bool flipped)
		{
			Vector2i cellSize = structureType.getCellSize();
			Vector3 offset = structureType.getChildOffset();

			if (flipped)
			{
				int temp = cellSize.x; cellSize.x = cellSize.y; cellSize.y = temp;
				float x = offset.x; offset.x = offset.z; offset.z = x;
			}
			Bounds meshBounds = structureObject.GetComponentInChildren<MeshFilter>().sharedMesh.bounds;
			meshBounds.extents = new Vector3(cellSize.x, meshBounds.extents.y, cellSize.y);
			meshBounds.center = meshBounds.extents;
			meshBounds.center += offset;
			meshBounds.center += structureObject.transform.position;
			return meshBounds;
		}

		/// <summary>
		/// Per-frame update is needed only for a craft queue, a watchtower or an animation player.
		/// </summary>
		public override bool hasToUpdate()
		{
			return mStructureSaveState.CraftQueue != null || hasAnyFlag(EntityFlags.Watchtower) || mAnimationPlayer != null;
		}

		public override void update(float timeStep)
		{
			base.update(timeStep);
			if (mStructureSaveState.CraftQueue != null)
			{
				mStructureSaveState.CraftQueue.update(timeStep);
			}
			if (hasAnyFlag(EntityFlags.Watchtower))
			{
				updateAttack(timeStep);
			}
		}

		/// <summary>
		/// Craft queue steps run only while operational, in the order laborless progress,
		/// continuous production, ready recipes, then tasks.
		/// </summary>
		public override void tick(float timeStep)
		{
			base.tick(timeStep);
			if (isOperational() && mStructureSaveState.CraftQueue != null)
			{
				mStructureSaveState.CraftQueue.updateLaborlessCraftingProgress(timeStep);
				mStructureSaveState.CraftQueue.updateContinousProduction();
				mStructureSaveState.CraftQueue.updateReadyRecipes();
				mStructureSaveState.CraftQueue.updateTasks();
			}
			updateGateTimers(timeStep);
			updateFireParticles(timeStep);
			updateRepeatContextActions();

			// Fuel drops by timeStep/600 per tick while a fire burns, e.g. 0.1 over 60 seconds.
			if (isFireActive())
			{
				mFuel.decay(timeStep / 600.0f);
			}

			// The cached nearest node is re-found once it becomes inactive, such as when a gate
			// closes over it.
			if (mNearestActiveNode != null && !mNearestActiveNode.isActive())
			{
				mNearestActiveNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestActiveNode(mTargetingPosition);
			}
		}

		/// <summary>
		/// The cooldown is clamped at zero so setOpen's exact zero test can pass. When the effect
		/// time expires the door node's passability and SightBlocker flag are set to match the gate
		/// state, and the navigation graph is told it changed.
		/// </summary>
		private void updateGateTimers(float timeStep)
		{
			if (mStructureSaveState.GateCooldownTime > 0.0f)
			{
				mStructureSaveState.GateCooldownTime -= timeStep;
				if (mStructureSaveState.GateCooldownTime < 0.0f)
				{
					mStructureSaveState.GateCooldownTime = 0.0f;
				}
			}
			if (mStructureSaveState.GateEffectTime > 0.0f)
			{
				mStructureSaveState.GateEffectTime -= timeStep;
				if (mStructureSaveState.GateEffectTime < 0.0f)
				{
					mStructureSaveState.GateEffectTime = 0.0f;
					mDoorNode.setActive(mStructureSaveState.Open);
					if (mStructureSaveState.Open)
					{
						mDoorNode.removeFlags(NodeFlags.SightBlocker);
					}
					else
					{
						mDoorNode.addFlags(NodeFlags.SightBlocker);
					}
					TransientSingleton<EntityManager>.CurrentInstance.onNavigationGraphUpdated();
				}
			}
		}

		/// <summary>
		/// Fires at most one shot per period of 1.5 divided by the slot count, cycling through
		/// slots; with 3 slots a check runs every 0.5 seconds and each slot gets a turn every 1.5.
		/// A shot needs the slot's first entity to be a Human carrying a hunting tool and a nearest
		/// human threat within 1.5 times that tool's hunting range; the missile leaves from 70
		/// percent of the structure's height.
		/// </summary>
		private void updateAttack(float timeStep)
		{
			float attackPeriod = 1.5f / getSlotCount();
			mStructureSaveState.AttackTime += timeStep;
			if (mStructureSaveState.AttackTime > attackPeriod)
			{
				mStructureSaveState.AttackTime -= attackPeriod;
				Slot attackerSlot = mPhysicalEntitySaveState.SlotStorage.getSlot(mStructureSaveState.AttackerIndex);
				mStructureSaveState.AttackerIndex = (mStructureSaveState.AttackerIndex + 1) % mPhysicalEntitySaveState.SlotStorage.getSlotCount();
				if (attackerSlot.getAmount() > 0)
				{
					Human human = attackerSlot.getEntity(0) as Human;
					if (human != null)
					{
						ResourceType weapon = human.findToolType(ResourceAttribute.Hunting);
						if (weapon != null)
						{
							Being enemy = TransientSingleton<EntityManager>.CurrentInstance.findNearestHumanThreat(getPosition());
							if (enemy != null)
							{
								float distance = (enemy.getPosition() - getPosition()).magnitude;
								if (distance < weapon.getRange(ResourceAttribute.Hunting) * 1.5f)
								{
									Vector3 missileOrigin = getPosition();
									missileOrigin.y += getHeight() * 0.7f;
									TransientSingleton<EntityManager>.CurrentInstance.getMissileManager().throwAtTarget(missileOrigin, human, enemy, weapon, onMissileHit);
									Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGame>.Instance.AttackRanged, getPosition());
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Damage is scaled to the target's maximum health: efficiency 1, ranged damage 20 and max
		/// health 100 give 0.2. Killing an animal raises a danger event, and violence is reported
		/// for any target, hit or missed.
		/// </summary>
		private void onMissileHit(Missile missile, bool hit)
		{
			PhysicalEntity target = missile.getTarget();
			if (target != null)
			{
				if (hit)
				{
					Human attacker = (Human)missile.getAttacker();
					float damage = attacker.getEfficiencyRatio() * missile.getWeapon().getRangedDamage() / target.getMaxHealth();
					bool killed = target.attackDamage(damage, attacker);
					if (killed)
					{
						if (target as Animal != null)
						{
							TransientSingleton<AttackManager>.CurrentInstance.onDanger(null);
						}
					}
				}
				TransientSingleton<EntityManager>.CurrentInstance.onViolence(this, target);
			}
		}

		/// <summary>
		/// Counts the fire down and stops the particles when it reaches zero. For non-interior
		/// types the looping hearth sound follows whether fire particles exist; interior types
		/// never start or stop it here.
		/// </summary>
		private void updateFireParticles(float timeStep)
		{
			if (mStructureSaveState.FireTimer > 0.0f)
			{
				mStructureSaveState.FireTimer -= timeStep;
				if (mStructureSaveState.FireTimer <= 0.0f)
				{
					stopFireParticles();
				}
			}

			if (!getStructureType().isInterior())
			{
				if (mFireParticles != null)
				{
					if (mFireSoundId == -1)
					{
						mFireSoundId = Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGame>.Instance.HearthFire, getPosition(), AudioFlags.Loop | AudioFlags.Fade);
					}
				}
				else if (mFireSoundId != -1)
				{
					Singleton<SfxPlayer>.Instance.stop(mFireSoundId, AudioFlags.Fade);
					mFireSoundId = -1;
				}
			}
		}

		public bool isPendingRepairMaterial(ResourceType materialResourceType)
		{
			EntityAmounts pending = mStructureSaveState.PendingRepairMaterials;
			if (pending == null)
			{
				return false;
			}
			return pending.getAmount(materialResourceType) > 0;
		}

		/// <summary>
		/// Switches to the finished state in order: doors, built model, anchors, mine stock,
		/// blocked anchor nodes, bridge collider, then a bounding volume for the finished model.
		/// </summary>
		protected override void onBuilt()
		{
			base.onBuilt();
			initDoors();
			refreshModel();
			updateAnchors();
			TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
			if (hasAnyFlag(EntityFlags.Mine))
			{
				// Both remaining and total stock grow by the minable's amount before the minable
				// is notified.
				Minable minable = TransientSingleton<TerrainManager>.CurrentInstance.findMinable(getPosition()).getMinable();
				mStructureSaveState.ResourcesLeft += minable.getAmount();
				mStructureSaveState.TotalResources += minable.getAmount();
				minable.onMineBuilt();
			}
			setBlockedNodeAnchors(true);
			addBridgeCollider();
			mBoundingVolume = calculateBoundingVolume();
		}

		/// <summary>
		/// Adds a box collider 2 wide, 1 high and Length long on the bridges layer, centred half
		/// the length forward and 0.5 down. Both end nodes are raised to the structure's height and
		/// joined by a chain of intermediate bridge nodes.
		/// </summary>
		private void addBridgeCollider()
		{
			if (hasAnyFlag(EntityFlags.Bridge) && isBuilt())
			{
				mBridgeColliderObject = new GameObject();
				mBridgeColliderObject.name = "BridgeCollider";
				mBridgeColliderObject.layer = GameConstants.BridgesLayerIndex;
				var collider = mBridgeColliderObject.AddComponent<BoxCollider>();
				collider.size = new Vector3(2, 1, mStructureSaveState.Length);
				collider.transform.SetParent(mObject.transform, false);
				mBridgeColliderObject.transform.localPosition = new Vector3(0, -0.5f, mStructureSaveState.Length * 0.5f);

				NavigationGraph nodes = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
				Vector3 verticalOffsetPosition = getDirection() * mStructureSaveState.Length;
				NavigationNode startNode = nodes.getNode(getPosition());
				NavigationNode endNode = nodes.getNode(getPosition() + verticalOffsetPosition);
				startNode.setY(getPosition().y);
				endNode.setY(getPosition().y);

				mBridgeNodes = createBridgeNodes(startNode, endNode);
			}
		}

		/// <summary>
		/// Reverses addBridgeCollider: the collider is destroyed, both end nodes drop back to floor
		/// height, the end links to the first and last intermediate nodes are removed and those
		/// nodes destroyed.
		/// </summary>
		private void removeBridgeCollider()
		{
			if (hasAnyFlag(EntityFlags.Bridge))
			{
				UnityEngine.Object.Destroy(mBridgeColliderObject);
				mBridgeColliderObject = null;

				NavigationGraph nodes = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
				Vector3 verticalOffsetPosition = getDirection() * mStructureSaveState.Length;
				NavigationNode startNode = nodes.getNode(getPosition());
				NavigationNode endNode = nodes.getNode(getPosition() + verticalOffsetPosition);
				startNode.setY(GameUtil.floorPosition(getPosition()).y);
				endNode.setY(GameUtil.floorPosition(getPosition()).y);

				if (mBridgeNodes != null)
				{
					startNode.removeLink(mBridgeNodes[0]);
					endNode.removeLink(mBridgeNodes[mBridgeNodes.Count-1]);
					for (int i = 0; i < mBridgeNodes.Count; i++)
					{
						mBridgeNodes[i].destroy();
					}
					mBridgeNodes = null;
				}
			}
		}

		/// <summary>
		/// The GUI refreshes only when the structure becomes operational again; anchors are
		/// rescanned only when refreshModel reports a model change.
		/// </summary>
		public bool increaseCondition(float amount)
		{
			bool wasOperational = isOperational();
			bool result = mCondition.increase(amount);
			if (!wasOperational && isOperational())
			{
				TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
			}
			if (refreshModel())
			{
				updateAnchors();
			}
			return result;
		}

		public StructureType getStructureType()
		{
			return (StructureType)mSaveState.EntityType.Value;
		}

		/// <summary>
		/// Null unless the structure currently needs repair.
		/// </summary>
		public EntityAmounts getPendingRepairMaterials()
		{
			if (needsRepair())
			{
				return mStructureSaveState.PendingRepairMaterials;
			}
			return null;
		}

		/// <summary>
		/// Returns the recipe inputs minus locked resources, or null once the recipe is ready. With
		/// nothing locked the recipe's own inputs object is returned; a clone is made only when
		/// something must be subtracted.
		/// </summary>
		public EntityAmounts getPendingCraftingMaterials(CraftRecipe craftRecipe)
		{
			if (!craftRecipe.isReady())
			{
				EntityAmounts lockedState = findLockedStateResources(false);
				if (lockedState == null)
				{
					return craftRecipe.getRecipe().getInputs();
				}

				EntityAmounts result = craftRecipe.getRecipe().getInputs().clone();
				result.remove(lockedState);
				return result;
			}
			return null;
		}

		/// <summary>
		/// True when the recipe needs more of that type than the structure holds, e.g. 3 required
		/// and 1 contained leaves 2 pending.
		/// </summary>
		public bool isPendingCraftingMaterial(CraftRecipe craftRecipe, ResourceType resourceType)
		{
			Recipe recipe = craftRecipe.getRecipe();
			if (recipe != null)
			{
				EntityAmounts recipeAmounts = recipe.getInputs();
				for (int i = 0, count = recipeAmounts.getEntryCount(); i < count; i++)
				{
					ResourceType requiredResource = recipeAmounts.getEntry(i).getResourceType();
					if (resourceType == requiredResource)
					{
						int pendingAmount = recipeAmounts.getEntry(i).getAmount() - getContainedAmount(requiredResource);
						if (pendingAmount > 0)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Construction is allowed only before completion and repair only after; any other purpose
		/// needs an operational structure.
		/// </summary>
		public override bool canAddMaterial(MaterialPurpose purpose)
		{
			if (isDestroyed())
			{
				return false;
			}
			switch (purpose)
			{
				case MaterialPurpose.Construction:
					return !isBuilt();
				case MaterialPurpose.Repair:
					return isBuilt();
			}
			return isOperational();
		}

		/// <summary>
		/// Throws when canAddMaterial refuses; purposes without a case are accepted but ignored.
		/// </summary>
		public override void addMaterial(PhysicalEntity container, Resource resource, MaterialPurpose purpose)
		{
			if (!canAddMaterial(purpose))
			{
				throw new System.Exception("Can't add material: " + resource + " to structure: " + this + ", for purpose: " + purpose + ", built: " + isBuilt() + ", destroyed: " + isDestroyed());
			}
			switch (purpose)
			{
				case MaterialPurpose.Craft:
					addCraftMaterial(resource);
					break;
				case MaterialPurpose.Construction:
					addConstructionMaterial(resource);
					break;
				case MaterialPurpose.Repair:
					addRepairMaterial(resource);
					break;
				case MaterialPurpose.KeepAnimals:
					addAnimalKeepMaterial(container, resource);
					break;
				case MaterialPurpose.Fuel:
					addFuelMaterial(resource);
					break;
			}
		}

		/// <summary>
		/// When there is no room, one item is evicted from the first resource slot whose type is
		/// neither drink nor herbivore-edible; the transfer then runs either way.
		/// </summary>
		private void addAnimalKeepMaterial(PhysicalEntity container, Resource resource)
		{
			if (!canStoreEntity(resource.getResourceType()))
			{
				for (int i = 0; i < mPhysicalEntitySaveState.SlotStorage.getSlotCount(); i++)
				{
					Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
					if (slot.getSlotType() == SlotType.Resource)
					{
						EntityType entityType = slot.getEntityType();
						if (entityType != null && !entityType.hasAnyFlag(EntityFlags.Drink|EntityFlags.HerbivoreEdible))
						{
							this.extractItem(slot.getEntity(0));
							break;
						}
					}
				}
			}
			container.transferItemTo(this, resource);
		}

		/// <summary>
		/// Throws without a craft queue. When full, the whole first resource slot that is unlocked
		/// and not needed by an unfinished recipe is emptied. The resource moves only if room now
		/// exists, otherwise it stays with its parent; readiness and continuous production are then
		/// re-evaluated.
		/// </summary>
		private void addCraftMaterial(Resource resource)
		{
			if (mStructureSaveState.CraftQueue == null)
			{
				throw new System.Exception("Trying to deliver craft resource: " + resource + " to structure with no craft queue: " + this);
			}
			if (!canStoreEntity(resource.getResourceType()))
			{
				for (int i = 0; i < mPhysicalEntitySaveState.SlotStorage.getSlotCount(); i++)
				{
					Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
					if (slot.getSlotType() == SlotType.Resource && slot.getAmount() > 0)
					{
						Resource slotResource = slot.getEntity(0) as Resource;
						if (!slotResource.isLocked() && !isRequiredForCrafting(slotResource.getResourceType()))
						{
							// Remove as many as possible
							while (slot.getAmount() > 0)
							{
								this.extractItem(slot.getEntity(0));
							}
							break;
						}
					}
				}
			}

			if (canStoreEntity(resource.getResourceType()))
			{
				resource.getParent().transferItemTo(this, resource);
				mStructureSaveState.CraftQueue.updateReadyRecipes();
				mStructureSaveState.CraftQueue.updateContinousProduction();
			}
		}

		/// <summary>
		/// The delivered resource is destroyed and one unit of its type leaves the pending list.
		/// </summary>
		private void addRepairMaterial(Resource resource)
		{
			TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(resource);
			mStructureSaveState.PendingRepairMaterials.remove(resource.getResourceType(), 1);
			TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
		}

		/// <summary>
		/// The resource is consumed and its type's fuel content is added to the fuel stat.
		/// </summary>
		private void addFuelMaterial(Resource resource)
		{
			TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(resource);
			mFuel.increase(resource.getResourceType().getFuelContent());
		}

		/// <summary>
		/// Restarts repair needs from the type's costs, or clears them when the type has none.
		/// </summary>
		public void resetRepairMaterials()
		{
			EntityAmounts repairCosts = getStructureType().getRepairCosts();
			if (repairCosts != null)
			{
				mStructureSaveState.PendingRepairMaterials = repairCosts.clone();
			}
			else
			{
				mStructureSaveState.PendingRepairMaterials = null;
			}
		}

		/// <summary>
		/// Below the type's repair threshold and not being recycled.
		/// </summary>
		public bool needsRepair()
		{
			return mCondition.getValue() < getStructureType().getConditionRepairThreshold() && mBuildableSaveState.RecycleProgress == 0.0f;
		}

		/// <summary>
		/// Requires not destroyed, built, condition at least 0.25 and no recycle progress.
		/// </summary>
		public override bool isOperational()
		{
			return !isDestroyed() && isBuilt() && mCondition.getValue() >= MinOperationalCondition && mBuildableSaveState.RecycleProgress == 0.0f;
		}

		public int getCraftRecipeCount()
		{
			if (mStructureSaveState.CraftQueue != null)
			{
				return mStructureSaveState.CraftQueue.getCraftRecipeCount();
			}
			return 0;
		}

		/// <summary>
		/// Particles and sound start lazily on progress while no crafting particles exist; if the
		/// type has none, this check passes each time but the sound handle guards against a second
		/// sound.
		/// </summary>
		public bool increaseRecipeCraftingProgress(CraftRecipe craftRecipe, float timeStep, Human performer)
		{
			if (mCraftingParticles == null)
			{
				startCraftingParticles();
				startCraftingSound();
			}
			if (mStructureSaveState.CraftQueue.increaseRecipeCraftingProgress(craftRecipe, timeStep, performer))
			{
				return true;
			}
			return false;
		}

		public CraftRecipe getCraftRecipe(int i)
		{
			return mStructureSaveState.CraftQueue.getCraftRecipe(i);
		}


		public CraftRecipe findCraftRecipe(int id)
		{
			if (mStructureSaveState.CraftQueue != null)
			{
				return mStructureSaveState.CraftQueue.findCraftRecipe(id);
			}
			return null;
		}

		public bool isRecipeContinous(int i)
		{
			if (mStructureSaveState.CraftQueue != null)
			{
				return mStructureSaveState.CraftQueue.isRecipeContinous(i);
			}
			return false;
		}

		public bool isProducedTransportContinuous(int i)
		{
			if (mStructureSaveState.CraftQueue != null)
			{
				return mStructureSaveState.CraftQueue.isProducedTransportContinuous(i);
			}
			return false;
		}

		public bool isProductionContinuous(EntityType entityType)
		{
			if (mStructureSaveState.CraftQueue != null)
			{
				if (entityType is Recipe)
				{
					return mStructureSaveState.CraftQueue.isRecipeContinous((Recipe)entityType);
				}
				if (entityType is TransportType)
				{
					return mStructureSaveState.CraftQueue.isProducedTransportContinuous((TransportType)entityType);
				}
			}
			return false;
		}

		public bool hasCraftRecipe(int id)
		{
			return mStructureSaveState.CraftQueue.hasCraftRecipe(id);
		}

		/// <summary>
		/// The GUI passes the recipe index boxed as an object, unboxed here as an int.
		/// </summary>
		public void setRecipeActiveCallback(object index, bool active)
		{
			mStructureSaveState.CraftQueue.setRecipeContinuous((int)index, active);
			Singleton<GuiManager>.Instance.clearTooltip(); // otherwise particles won't stop :|
		}

		/// <summary>
		/// The GUI passes the transport index boxed as an object, unboxed here as an int.
		/// </summary>
		public void setProducedTransportActiveCallback(object index, bool active)
		{
			mStructureSaveState.CraftQueue.setProducedTransportContinuous((int)index, active);
			Singleton<GuiManager>.Instance.clearTooltip(); // otherwise particles won't stop :|
		}

		/// <summary>
		/// A built structure with a pending cancellable task shows only Cancel unless a matching
		/// action is on repeat; otherwise it lists the actions its flags allow, then Repair if
		/// needed and Recycle. Unbuilt structures offer only CancelConstruction. A priority toggle
		/// is appended when shouldHavePriorityContextAction allows it.
		/// </summary>
		public override List<ContextAction> getContextActions()
		{
			List<ContextAction> actions = new List<ContextAction>(8);
			if (isBuilt())
			{
				Task currentTask = TransientSingleton<TaskManager>.CurrentInstance.getTaskTargetting(this, CancellableTasks);
				if (currentTask != null && !anyRepeatContextActions(CancellableContextActionTypes))
				{
					ContextAction cancelTask = new ContextAction(ContextActionType.CancelTask, GameAction.Remove, ContextActionFlags.None);
					cancelTask.setTargetTask(currentTask);
					actions.Add(cancelTask);
				}
				else
				{
					if (isOperational())
					{
						if (hasAnyFlag(EntityFlags.Mine))
						{
							ContextAction mine = new ContextAction(ContextActionType.Mine, ContextActionFlags.RequiresOperational | ContextActionFlags.RepeaterAllowed);
							mine.setRequiredAttributes(ResourceAttribute.Mining);
							actions.Add(mine);
						}
						if (hasAnyFlag(EntityFlags.Fireplace))
						{
							actions.Add(new ContextAction(ContextActionType.Refuel, GameAction.Count, ContextActionFlags.RequiresOperational | ContextActionFlags.RepeaterAllowed));
						}
						if (hasAnyFlag(EntityFlags.Gate))
						{
							actions.Add(new ContextAction(ContextActionType.OpenClose, GameAction.Count, ContextActionFlags.RequiresOperational));
						}
						if (hasAnyFlag(EntityFlags.Well))
						{
							ContextAction extractWater = new ContextAction(ContextActionType.ExtractWater, ContextActionFlags.RequiresOperational | ContextActionFlags.RepeaterAllowed);
							extractWater.setRequiredTech(TransientSingleton<EntityTypeConstants>.CurrentInstance.getPotteryType());
							actions.Add(extractWater);
						}
						if (mPhysicalEntitySaveState.SlotStorage != null && mPhysicalEntitySaveState.SlotStorage.hasAnySlotsOfType(SlotType.Animal))
						{
							actions.Add(new ContextAction(ContextActionType.KeepAnimals, GameAction.Count, ContextActionFlags.RequiresOperational | ContextActionFlags.RepeaterAllowed | ContextActionFlags.RequiresAnimals));
						}
						if (getStructureType().getRecipes() != null || getStructureType().getProducedResource() != null)
						{
							actions.Add(new ContextAction(ContextActionType.Limits, ContextActionFlags.RequiresOperational));
						}

						// Only the upgrade's first requirement is used as the required tech.
						StructureType upgrade = (StructureType)getStructureType().getUpgrade();
						if (upgrade != null)
						{
							TechType techType = upgrade.getRequirementCount() > 0 ? upgrade.getRequirement(0) : null;
							ContextAction upgradeContextAction = new ContextAction(ContextActionType.Upgrade, ContextActionFlags.RequiresOperational);
							upgradeContextAction.setRequiredTech(techType);
							upgradeContextAction.setTargetEntityType(upgrade);
							upgradeContextAction.setIcon(upgrade.getIcon());
							actions.Add(upgradeContextAction);
						}
						if (canEmptySlots())
						{
							actions.Add(new ContextAction(ContextActionType.Empty, ContextActionFlags.RequiresOperational));
						}
					}
					if (needsRepair())
					{
						actions.Add(new ContextAction(ContextActionType.Repair, ContextActionFlags.RequiresDamaged | ContextActionFlags.RepeaterAllowed));
					}
					actions.Add(new ContextAction(ContextActionType.Recycle, GameAction.Remove, ContextActionFlags.None));
				}
			}
			else
			{
				actions.Add(new ContextAction(ContextActionType.CancelConstruction, ContextActionFlags.None));
			}
			if (shouldHavePriorityContextAction())
			{
				if (mPhysicalEntitySaveState.HighPriority)
				{
					actions.Add(new ContextAction(ContextActionType.PriorityDown, ContextActionFlags.RequiresPriority));
				}
				else
				{
					actions.Add(new ContextAction(ContextActionType.PriorityUp, ContextActionFlags.RequiresPriority));
				}
			}
			return actions;
		}

		/// <summary>
		/// Unbuilt structures always show priority; built ones only when operational, with no
		/// pending recycle task, and with animal food slots or recipes.
		/// </summary>
		public override bool shouldHavePriorityContextAction()
		{
			if (!isBuilt())
			{
				return true;
			}
			if (isOperational())
			{
				if (TransientSingleton<TaskManager>.CurrentInstance.anyTasksTargeting<TaskRecycle>(this))
				{
					return false; // don't show priority if recycling task is pending
				}
				if (mPhysicalEntitySaveState.SlotStorage != null && mPhysicalEntitySaveState.SlotStorage.hasAnySlotsOfType(SlotType.AnimalFood))
				{
					return true;
				}
				if (getStructureType().getRecipes() != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only recipes that are not yet ready count, so inputs of ready recipes may be evicted by
		/// addCraftMaterial.
		/// </summary>
		public bool isRequiredForCrafting(ResourceType resourceType)
		{
			for (int i = 0, count = getCraftRecipeCount(); i < count; ++i)
			{
				if (!getCraftRecipe(i).isReady() && getCraftRecipe(i).getRecipe().isInput(resourceType))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Called after inventory changes: craft props, model stage, anchors and visible storage
		/// props are refreshed.
		/// </summary>
		public override void onInventoryUpdated()
		{
			if (isOperational() && mStructureSaveState.CraftQueue != null)
			{
				mStructureSaveState.CraftQueue.requestUpdateCraftProps();
			}
			if (refreshModel())
			{
				updateAnchors();
			}
			updateVisibleStorage();
		}

		/// <summary>
		/// Each call restarts the fire at the full 60 seconds.
		/// </summary>
		public void startFire()
		{
			mStructureSaveState.FireTimer = FireTime;
			if (mFireParticles == null)
			{
				startFireParticles();
			}
		}

		/// <summary>
		/// With fuel at its minimum the timer is set to the smallest float, so the next
		/// updateFireParticles tick ends the fire.
		/// </summary>
		public void fireDone()
		{
			if (mFuel.isMin())
			{
				mStructureSaveState.FireTimer = Mathf.Epsilon;
			}
		}

		public bool isFireActive()
		{
			return mStructureSaveState.FireTimer > 0.0f;
		}

		/// <summary>
		/// Fire particles spawn 0.1 above the structure's position, only if none exist.
		/// </summary>
		private void startFireParticles()
		{
			if (mFireParticles == null)
			{
				Vector3 pos = getPosition();
				pos.y += 0.1f;
				mFireParticles = TransientSingleton<ParticleManager>.CurrentInstance.create(getStructureType().getFireParticles(), pos);
			}
		}

		private void startCraftingParticles()
		{
			GameObject particles = getStructureType().getCraftingParticles();
			if (particles != null)
			{
				Vector3 pos = getPosition();
				pos.y += 0.1f;
				mCraftingParticles = TransientSingleton<ParticleManager>.CurrentInstance.create(particles, pos, getRotation());
			}
		}

		private void stopCraftingParticles()
		{
			if (mCraftingParticles != null)
			{
				mCraftingParticles.stop(1);
				mCraftingParticles = null;
			}
		}

		private void stopFireParticles()
		{
			if (mFireParticles != null)
			{
				mFireParticles.stop(0);
				mFireParticles = null;
			}
		}

		public float getResourcesLeftRatio()
		{
			// Float ratio of remaining to total mine stock, e.g. 30 of 120 gives 0.25.
			return (float)mStructureSaveState.ResourcesLeft / mStructureSaveState.TotalResources;
		}

		public int getResourcesLeft()
		{
			return mStructureSaveState.ResourcesLeft;
		}

		public int getTotalResources()
		{
			return mStructureSaveState.TotalResources;
		}

		/// <summary>
		/// Stock never goes below zero.
		/// </summary>
		public void decreaseResourceAmount()
		{
			if (mStructureSaveState.ResourcesLeft > 0)
			{
				mStructureSaveState.ResourcesLeft--;
			}
		}

		/// <summary>
		/// Undoes recorded node changes and clears both flags so end does not repeat them.
		/// </summary>
		public void restoreNodes()
		{
			if (mRestoreActiveNodes)
			{
				setNodesActive(true);
				mRestoreActiveNodes = false;
			}
			if (mRestoreFlaggedNodes)
			{
				NodeFlags flags = getNodeFlags();
				setNodeFlags(flags, false);
				mRestoreFlaggedNodes = false;
			}
		}

		/// <summary>
		/// Deactivating records mRestoreActiveNodes so the change is undone later. Gates affect two
		/// areas of size 2 centred 2 units either side along their right axis, while other
		/// non-bridge types use their cell bounds.
		/// </summary>
		private void setNodesActive(bool active)
		{
			NavigationGraph nodes = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
			if (hasAnyFlag(EntityFlags.Bridge))
			{
				// noop, recalculated at start
			}
			else if (hasAnyFlag(EntityFlags.Circular))
			{
				nodes.setActive(getCellBounds(), active);
			}
			else if (hasAnyFlag(EntityFlags.Gate))
			{
				nodes.setActive(getPosition() + getRight() * 2, 2, active);
				nodes.setActive(getPosition() - getRight() * 2, 2, active);
			}
			else
			{
				nodes.setActive(getCellBounds(), active);
			}

			if (!active)
			{
				mRestoreActiveNodes = true;
			}

			TransientSingleton<EntityManager>.CurrentInstance.onNavigationGraphUpdated();
		}

		/// <summary>
		/// Evenly spaces max(round(dist * 0.5) - 1, 1) nodes from the start. E.g. a 10-unit span
		/// gives 4 steps of 2.5 with nodes at 0, 2.5, 5 and 7.5 from the start, linked start to
		/// first node, each to the next, and the last to the end node; a 2-unit span still gives
		/// one node.
		/// </summary>
		private List<NavigationNode> createBridgeNodes(NavigationNode startNode, NavigationNode endNode)
		{
			Vector3 startEndVector = endNode.getPosition() - startNode.getPosition();
			Vector3 normal = startEndVector.normalized;

			startNode.setY(getPosition().y);
			endNode.setY(getPosition().y);

			List<NavigationNode> result = new List<NavigationNode>();
			float dist = Vector3.Distance(startNode.getPosition(), endNode.getPosition());
			int steps = Mathf.Max(Mathf.RoundToInt(dist * 0.5f) - 1, 1);
			float step = dist / steps;
			NavigationNode last = startNode;
			for (int i = 0; i < steps; i++)
			{
				NavigationNode node = new NavigationNode(startNode.getPosition() + normal * i * step, NodeFlags.Bridge);
				result.Add(node);
				NavigationGraph.linkNodes(last, node);
				last = node;
			}
			NavigationGraph.linkNodes(last, endNode);
			return result;
		}

		/// <summary>
		/// Adding records mRestoreFlaggedNodes so the same flags are removed on end or
		/// restoreNodes; gates use the same two areas as setNodesActive.
		/// </summary>
		public void setNodeFlags(NodeFlags nodeflags, bool add)
		{
			NavigationGraph nodes = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
			if (hasAnyFlag(EntityFlags.Circular))
			{
				nodes.setFlags(getCellBounds(), nodeflags, add);
			}
			else if (hasAnyFlag(EntityFlags.Gate))
			{
				nodes.setFlags(getPosition() + getRight() * 2, 2, nodeflags, add);
				nodes.setFlags(getPosition() - getRight() * 2, 2, nodeflags, add);
			}
			else
			{
				nodes.setFlags(getCellBounds(), nodeflags, add);
			}
			if (add)
			{
				mRestoreFlaggedNodes = true;
			}
		}

		/// <summary>
		/// Rounds the yaw and folds it into 0 to 359, e.g. 359.6 rounds to 360 and becomes 0, not
		/// flipped.
		/// </summary>
		public static bool isFlipped(GameObject gameObject)
		{
			int angle = (Mathf.RoundToInt(gameObject.transform.rotation.eulerAngles.y) + 360) % 360;
			return angle == 90 || angle == 270;
		}

		/// <summary>
		/// Throws on destroyed structures; each BlockNodeAnchor deactivates the navigation node
		/// under it when blocked and reactivates it otherwise.
		/// </summary>
		private void setBlockedNodeAnchors(bool blocked)
		{
			if (isDestroyed())
			{
				throw new System.Exception("Trying to set blocked node anchors on destroyed object");
			}
			if (mBlockNodeAnchors != null)
			{
				for (int i = 0; i < mBlockNodeAnchors.Length; i++)
				{
					TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().getNode(mBlockNodeAnchors[i].transform.position).setActive(!blocked);
				}
			}
		}

		/// <summary>
		/// Starts a blend to another texture set only when built, not recycling and the set
		/// differs. Each structure-layer material gets the type's transition shader, the target
		/// set's textures in the transition slots and a blend of 0. Renderer.material yields a
		/// per-renderer material, which storeMaterial registers for cleanup. Returns whether a
		/// transition started.
		/// </summary>
		public bool setTransitionShader(TextureSet textureSet)
		{
			if (isBuilt() && mBuildableSaveState.RecycleProgress == 0.0f && mTextureSet != textureSet)
			{
				mTransitioning = true;

				StructureType structureType = getStructureType();
				Renderer[] renderers = mObject.GetComponentsInChildren<Renderer>();
				for (int j = 0; j < renderers.Length; j++)
				{
					if (renderers[j].gameObject.layer == GameConstants.StructuresLayerIndex)
					{
						Material material = renderers[j].material;
						storeMaterial(material);

						material.shader = structureType.getTransitionShader();

						BuildableVariantData variantData = structureType.getVariantData(mBuildableSaveState.Variant);
						trySetTexture(material, ShaderId.AlbedoTransition, variantData.getAlbedoTexture(textureSet));
						trySetTexture(material, ShaderId.NormalTransition, variantData.getNormalTexture(textureSet));
						if (material.HasProperty(ShaderId.Data))
						{
							trySetTexture(material, ShaderId.DataTransition, variantData.getDataTexture(textureSet));
						}
						if (material.HasProperty(ShaderId.Specular))
						{
							trySetTexture(material, ShaderId.SpecularTransition, variantData.getSpecularTexture(textureSet));
						}
						material.SetFloat(ShaderId.Transition, 0);
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Drives the blend factor on structure-layer materials, only while a transition is
		/// running.
		/// </summary>
		public void setTransition(float transition)
		{
			if (isBuilt() && mBuildableSaveState.RecycleProgress == 0.0f && mTransitioning)
			{
				int length = mRenderers.Length;
				for (int i = 0; i < length; i++)
				{
					if (mRenderers[i].gameObject.layer == GameConstants.StructuresLayerIndex)
					{
						Material material = mRenderers[i].material;
						material.SetFloat(ShaderId.Transition, transition);
					}
				}
			}
		}

		/// <summary>
		/// Ends any transition: restores the shader of the type's first model renderer, binds the
		/// set's textures to the normal slots and records the set.
		/// </summary>
		public void setStaticShader(TextureSet textureSet)
		{
			if (isBuilt() && mBuildableSaveState.RecycleProgress == 0.0f)
			{
				StructureType structureType = getStructureType();
				Shader modelShader = structureType.getModel(0).GetComponentInChildren<Renderer>().sharedMaterial.shader;
				int length = mRenderers.Length;
				for (int i = 0; i < length; i++)
				{
					if (mRenderers[i].gameObject.layer == GameConstants.StructuresLayerIndex)
					{
						Material material = mRenderers[i].material;
						storeMaterial(material);

						material.shader = modelShader;

						BuildableVariantData variantData = structureType.getVariantData(mBuildableSaveState.Variant);
						trySetTexture(material, ShaderId.Albedo, variantData.getAlbedoTexture(textureSet));
						trySetTexture(material, ShaderId.Normal, variantData.getNormalTexture(textureSet));
						if (material.HasProperty(ShaderId.Data))
						{
							trySetTexture(material, ShaderId.Data, variantData.getDataTexture(textureSet));
						}
						if (material.HasProperty(ShaderId.Specular))
						{
							trySetTexture(material, ShaderId.Specular, variantData.getSpecularTexture(textureSet));
						}
					}
				}
				mTextureSet = textureSet;
				mTransitioning = false;
			}
		}

		/// <summary>
		/// A null texture leaves the material's current texture in place.
		/// </summary>
		private bool trySetTexture(Material material, int shaderId, Texture2D texture)
		{
			if (texture != null)
			{
				material.SetTexture(shaderId, texture);
				return true;
			}
			return false;
		}

		public bool hasAnyFuel()
		{
			return !mFuel.isMin();
		}

		/// <summary>
		/// A stricter test than hasAnyFuel: fuel must exceed 0.6.
		/// </summary>
		public bool isFueled()
		{
			return mFuel.getValue() > 0.6f;
		}

		public override Vector3 getTargetingPosition()
		{
			return mTargetingPosition;
		}

		public override Vector3 getMissileTarget()
		{
			Vector3 pos = getCenter();
			if (hasAnyFlag(EntityFlags.Watchtower))
			{
				pos.y += getHeight() * MinOperationalCondition;
			}
			return pos;
		}

		/// <summary>
		/// Bridges return whichever end, start or start plus direction times Length, is closer to
		/// the targeter.
		/// </summary>
		public override Vector3 getDynamicTargetingPosition(Vector3 targeterPosition)
		{
			if (hasAnyFlag(EntityFlags.Bridge))
			{
				Vector3 pos1 = getPosition();
				Vector3 pos2 = pos1 + getDirection() * mStructureSaveState.Length;
				if ((targeterPosition - pos1).sqrMagnitude < (targeterPosition - pos2).sqrMagnitude)
				{
					return pos1;
				}
				return pos2;
			}
			return getTargetingPosition();
		}

		public override Vector3 getConstructionPosition(Vector3 targeterPosition)
		{
			if (hasAnyFlag(EntityFlags.Bridge))
			{
				return getDynamicTargetingPosition(targeterPosition);
			}
			return getPosition();
		}

		/// <summary>
		/// Advances before reading, so with 3 anchors and a saved index of 0 calls return anchors
		/// 1, 2, then 0.
		/// </summary>
		public GameObject nextHumanAnchor()
		{
			if (mHumanAnchors != null && mHumanAnchors.Length > 0)
			{
				mStructureSaveState.NextHumanAnchor = (mStructureSaveState.NextHumanAnchor + 1) % mHumanAnchors.Length;
				return mHumanAnchors[mStructureSaveState.NextHumanAnchor];
			}
			return null;
		}

		/// <summary>
		/// Structures with doors or a target anchor are approached to 0.75; others to their
		/// smallest half size plus 0.75.
		/// </summary>
		public override float getTargetDistance()
		{
			if (isBuilt() && mDoors != null && mDoors.Length > 0)
			{ // blocked by front door
				return 0.75f;
			}
			if (mTargetAnchor != null)
			{
				return 0.75f;
			}
			return getMinHalfSize() + 0.75f;
		}

		public void craft(Recipe recipe)
		{
			mStructureSaveState.CraftQueue.craft(recipe);
		}

		/// <summary>
		/// Searches square rings of radius 4, 6, 8 and 10 in steps of 2, trying the -x and +x edges
		/// before the -z and +z edges, and stops at the first success. If no spot works, nothing is
		/// produced.
		/// </summary>
		public void produceTransport(TransportType transportType)
		{
			for (float r = 4.0f; r <= 10; r += 2)
			{
				for (float i = -r; i <= r; i += 2)
				{
					if (tryProduceTransport(getPosition() + new Vector3(-r, 0.0f, i), transportType))
					{
						return;
					}
					if (tryProduceTransport(getPosition() + new Vector3(r, 0.0f, i), transportType))
					{
						return;
					}
				}
				for (float i = -r; i <= r; i += 2)
				{
					if (tryProduceTransport(getPosition() + new Vector3(i, 0.0f, -r), transportType))
					{
						return;
					}
					if (tryProduceTransport(getPosition() + new Vector3(i, 0.0f, r), transportType))
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// A spot is accepted when its node is active and no active transport is within 1 unit of
		/// it; the new transport takes this structure's rotation and variant.
		/// </summary>
		private bool tryProduceTransport(Vector3 position, TransportType transportType)
		{
			NavigationNode node = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().getNode(position);
			if (node != null && node.isActive())
			{
				Transport transport = TransientSingleton<EntityManager>.CurrentInstance.findNearestActive<Transport>(position);
				if (transport == null || Vector3.Distance(transport.getPosition(), node.getPosition()) > 1.0f)
				{
					TransientSingleton<EntityManager>.CurrentInstance.createTransport(typeof(Transport), transportType, node.getPosition(), getRotation(), getVariant(), 0, transportType.getCosts(), this);
					return true;
				}
			}
			return false;
		}

		public void cancelCrafting(CraftRecipe craftRecipe)
		{
			mStructureSaveState.CraftQueue.cancelCrafting(craftRecipe);
		}

		public void cancelPendingCrafting()
		{
			if (mStructureSaveState.CraftQueue != null)
			{
				mStructureSaveState.CraftQueue.cancelPendingCrafting();
			}
		}

		public int calculatePredictedFreeSpace()
		{
			return mStructureSaveState.CraftQueue.calculatePredictedFreeSpace();
		}

		/// <summary>
		/// Sums, per input, the smaller of the stored amount and the required amount, e.g. inputs 2
		/// wood and 1 stone with 5 wood stored give 2.
		/// </summary>
		public int countReadyRecipeItems(Recipe recipe)
		{
			EntityAmounts recipeAmounts = recipe.getInputs();
			int count = 0;
			for (int i = 0; i < recipeAmounts.getEntryCount(); i++)
			{
				EntityAmount entry = recipeAmounts.getEntry(i);
				count += Mathf.Min(mPhysicalEntitySaveState.SlotStorage.countOfType(entry.getResourceType()), entry.getAmount());
			}
			return count;
		}

		public GameObject[] getResourceAnchors()
		{
			return mResourceAnchors;
		}

		/// <summary>
		/// Returns true when this damage leaves condition at its minimum; later damage is ignored
		/// once totally damaged.
		/// </summary>
		public override bool attackDamage(float damage, Being attacker)
		{
			if (!mStructureSaveState.TotallyDamaged)
			{
				decayCondition(damage);
				return mCondition.isMin();
			}
			return false;
		}

		/// <summary>
		/// A model stage change rescans anchors. Falling below 0.25 from operational empties the
		/// structure, and reaching the minimum destroys it.
		/// </summary>
		protected override void onConditionDecay(bool wasOperational)
		{
			if (refreshModel())
			{
				updateAnchors();
				if (mTextureSet == TextureSet.Snow) // must recalculate shader if not snow anymore
				{
					setStaticShader(mTextureSet);
				}
			}
			if (wasOperational && mCondition.getValue() < MinOperationalCondition)
			{
				onNotOperational();
			}
			if (mCondition.isMin())
			{
				onTotallyDamaged();
			}
		}

		/// <summary>
		/// Cancels all crafting, drops every contained entity and refreshes the GUI.
		/// </summary>
		private void onNotOperational()
		{
			if (mStructureSaveState.CraftQueue != null)
			{
				mStructureSaveState.CraftQueue.cancelAllCrafting();
			}
			emptySlots();
			TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(this);
		}

		/// <summary>
		/// Spawns destruction particles when the type has any, creates recycled materials, plays
		/// the destroyed sound and destroys the entity, then marks it totally damaged.
		/// </summary>
		private void onTotallyDamaged()
		{
			GlobalParticles destructionParticle = getStructureType().getDestructionParticles();
			if (destructionParticle != GlobalParticles.None)
			{
				ParticleWrapper particle = TransientSingleton<ParticleManager>.CurrentInstance.create(GlobalResources.getParticles(destructionParticle), getPosition(), getRotation(), ParticleTimeScale.Full);
				particle.stop(2);
			}
			createRecycledMaterials();
			Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGame>.Instance.StructureDestroyed, getPosition());
			TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(this);
			mStructureSaveState.TotallyDamaged = true;
		}

		/// <summary>
		/// Humans are dropped and placed first, then everything else.
		/// </summary>
		public void emptySlots()
		{
			List<PhysicalEntity> humans = new List<PhysicalEntity>();
			dropItems(SlotType.Human, EntityFlags.None, humans);
			onDropItems(humans);
			List<PhysicalEntity> others = new List<PhysicalEntity>();
			dropAllItems(others);
			onDropItems(others);
		}

		private void onDropItems(List<PhysicalEntity> items)
		{
			for (int i = 0; i < items.Count; i++)
			{
				onDropItem(items[i]);
			}
		}

		/// <summary>
		/// Beings appear at the nearest active node to the targeting point with up to 1 unit of
		/// jitter; if still operational they walk to a random point 10 to 20 units beyond the
		/// building's largest half size, otherwise they go idle. Resources land at a random drop
		/// position on the floor.
		/// </summary>
		public void onDropItem(PhysicalEntity item)
		{
			RandomGenerator random = Singleton<RandomGenerator>.Instance;

			Being being = item as Being;
			if (being != null)
			{
				NavigationGraph navNodes = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
				Vector3 closeDropPos = navNodes.findNearestActiveNode(getTargetingPosition()).getPosition();
				being.setPosition(closeDropPos + random.rangeFlatVector(1));
				if (isOperational())
				{
					float radius = getMaxHalfSize() + random.range(10.0f, 20.0f);
					Vector3 awayFromBuildingPos = navNodes.findNearestActiveNode(getTargetingPosition() + random.randomFlatDirection() * radius).getPosition();
					being.goTo(awayFromBuildingPos, 1, null);
				}
				else
				{
					being.setIdle(AnimationType.Count, 0);
				}
			}
			Resource resource = item as Resource;
			if (resource != null)
			{
				resource.setPosition(getRandomDropPosition());
				resource.snapToFloor();
			}
		}

		/// <summary>
		/// Drops every entity in the slot through onDropItem.
		/// </summary>
		public void emptySlot(Slot slot)
		{
			while (slot.getAmount() > 0)
			{
				PhysicalEntity entity = slot.getEntity(0);
				extractItem(entity);
				onDropItem(entity);
			}
		}

		/// <summary>
		/// Empties only the first resource slot whose first entity has none of the given flags,
		/// placing its items at the largest half size along the facing direction with up to 1 unit
		/// of jitter.
		/// </summary>
		public void makeRoomForResource(EntityFlags flags)
		{
			SlotStorage slotStorage = mPhysicalEntitySaveState.SlotStorage;
			int slotCount = slotStorage.getSlotCount();
			for (int i = 0; i < slotCount; i++)
			{
				Slot slot = slotStorage.getSlot(i);
				if (slot.getSlotType() == SlotType.Resource)
				{
					int amount = slot.getAmount();
					if (amount > 0 && !slot.getEntity(0).hasAnyFlag(flags))
					{ // Empty finished resources
						while (slot.getAmount() > 0)
						{
							PhysicalEntity resource = slot.getEntity(0);
							extractItem(resource);
							resource.setPosition(getPosition() + getMaxHalfSize() * getDirection() + Singleton<RandomGenerator>.Instance.rangeFlatVector(1.0f));
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Runs each tick and re-creates repeated tasks, but not while a recycle task is pending.
		/// Each action adds its task only when none of that type targets this structure and its own
		/// conditions hold, such as resource space and an open limit for mining, no tension for
		/// repair, or critical fuel for refuelling.
		/// </summary>
		public void updateRepeatContextActions()
		{
			TaskManager tm = TransientSingleton<TaskManager>.CurrentInstance;
			if (mPhysicalEntitySaveState.RepeatContextActions != null && mPhysicalEntitySaveState.RepeatContextActions.Count > 0 && !tm.anyTasksTargeting<TaskRecycle>(this))
			{
				for (int i = 0; i < mPhysicalEntitySaveState.RepeatContextActions.Count; i++)
				{
					switch (mPhysicalEntitySaveState.RepeatContextActions[i])
					{
						case ContextActionType.Mine:
							if (isOperational() && anySpaceLeft(SlotType.Resource)
							    && TransientSingleton<LimitsManager>.CurrentInstance.getAmountToLimit(
								    getStructureType().getProducedResource().getResourceType()) > 0
							    && !tm.anyTasksTargeting<TaskMineUnderground>(this))
							{
								tm.createEntityTask<TaskMineUnderground>(this);
							}
							break;
						case ContextActionType.ExtractWater:
							if (isOperational()
							    && TransientSingleton<LimitsManager>.CurrentInstance.getAmountToLimit(TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType()) > 0
							    && !tm.anyTasksTargeting<TaskExtractWater>(this))
							{
								tm.createTaskExtractWater(this, null);
							}
							break;
						case ContextActionType.Repair:
							if (!TransientSingleton<AttackManager>.CurrentInstance.isInTension()
							    && needsRepair() && !tm.anyTasksTargeting<TaskRepair>(this))
							{
								tm.createEntityTask<TaskRepair>(this);
							}
							break;
						case ContextActionType.Refuel:
							if (isOperational()
							    && mFuel.isCritical() && !tm.anyTasksTargeting<TaskFuel>(this))
							{
								tm.createEntityTask<TaskFuel>(this);
							}
							break;
						case ContextActionType.KeepAnimals:
							if (containsAny(EntityFlags.Domestic))
							{
								if (getAnimalFood() < getRequiredAnimalFood()
								    || getAnimalWater() < getRequiredAnimalWater())
								{
									if (!tm.anyTasksTargeting<TaskKeepAnimals>(this))
									{
										tm.createEntityTask<TaskKeepAnimals>(this);
									}
								}
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// One unit per domestic animal, capped at 3: 5 animals need 3.
		/// </summary>
		public int getRequiredAnimalFood()
		{
			return Mathf.Min(countOfType(EntityFlags.Domestic), 3);
		}

		public int getRequiredAnimalWater()
		{
			return Mathf.Min(countOfType(EntityFlags.Domestic), 3);
		}

		public int getAnimalFood()
		{
			return countOfType(EntityFlags.HerbivoreEdible);
		}

		public int getAnimalWater()
		{
			return countOfType(TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType());
		}

		/// <summary>
		/// Bridge models are generated from build progress and length instead of the type's prefab.
		/// </summary>
		protected override GameObject instantiateModel(GameObject model)
		{
			if (hasAnyFlag(EntityFlags.Bridge))
			{
				return getStructureType().createBridgeModel(mBuildableSaveState.BuildProgress, mStructureSaveState.Length);
			}
			return base.instantiateModel(model);
		}

		private void startCraftingSound()
		{
			if (mCraftingSoundSlotIndex == -1)
			{
				SfxDefinition craftingSound = AudioList<AudioListGameEntities>.Instance.getCraftingSound(getStructureType());
				if (craftingSound != null)
				{
					mCraftingSoundSlotIndex = Singleton<SfxPlayer>.Instance.play3D(craftingSound, getPosition(), AudioFlags.Loop | AudioFlags.Fade);
				}
			}
		}

		private void startCraftingAnimation()
		{
			if (hasAnyFlag(EntityFlags.CraftingAnimation))
			{
				playAnimation(AnimationType.Crafting, WrapMode.Loop);
			}
		}

		private void stopCraftingSound()
		{
			if (mCraftingSoundSlotIndex != -1)
			{
				Singleton<SfxPlayer>.Instance.stop(mCraftingSoundSlotIndex, AudioFlags.Loop | AudioFlags.Fade);
				mCraftingSoundSlotIndex = -1;
			}
		}

		private void stopCraftingAnimation()
		{
			if (hasAnyFlag(EntityFlags.CraftingAnimation))
			{
				stopAnimation();
			}
		}

		/// <summary>
		/// Throws when the model has no mesh filter or mesh. Multi-mesh types, and unfinished ones
		/// with several filters, use a box from the cell size: centre (cx, 0.5, cy) and size twice
		/// that, so it spans 0 to 2cx, 0 to 1 and 0 to 2cy.
		/// </summary>
		public override OrientedVolume calculateBoundingVolume()
		{
			if (mChildObject != null)
			{
				Vector3 offset = getStructureType().getChildOffset();
				Vector3 scale = getStructureType().getBoundingVolumeScale();
				MeshFilter[] filters = mChildObject.GetComponentsInChildren<MeshFilter>();
				if (filters == null || filters.Length == 0)
				{
					throw new System.Exception("Structure model has no mesh filter: " + this);
				}
				if (filters[0].sharedMesh == null)
				{
					throw new System.Exception("Structure model has no mesh: " + this + ", in mesh filter: " + filters[0].name);
				}

				Bounds b;
				if (hasAnyFlag(EntityFlags.MultiMesh) || !isBuilt() && filters.Length > 1)
				{
					Vector3 cSize = new Vector3(getStructureType().getCellSize().x, 0.5f, getStructureType().getCellSize().y);
					b = new Bounds(cSize, cSize * 2);
				}
				else
				{
					b = filters[0].sharedMesh.bounds;
				}

				Vector3 extents = b.extents;
				// The hemisphere takes the larger scaled horizontal extent as radius and twice the
				// scaled vertical extent as height.
				if (hasAnyFlag(EntityFlags.HemisphereCollision))
				{
					BoundingHemiSphere hemisphere = new BoundingHemiSphere(Constants.Vector3Zero, Mathf.Max(extents.x * scale.x, extents.z * scale.z), extents.y * 2 * scale.y);
					return new OrientedVolume(mObject.transform, hemisphere);
				}

				BoundingBox bb = new BoundingBox(b);
				// Bridges stretch the box to Length and shift it forward by half of it.
				if (hasAnyFlag(EntityFlags.Bridge))
				{
					Vector3 size = bb.getSize();
					size.z = mStructureSaveState.Length;
					bb.setSize(size);
					bb.setPosition(bb.getPosition() + Constants.Vector3Forward * mStructureSaveState.Length * 0.5f);
				}
				else
				{
					// The bottom is kept while scaling: a box centred at y 1 with height 2 has
					// bottom 0, and a vertical scale of 1.5 gives height 3 centred at 1.5.
					Vector3 size = bb.getSize();
					float botY = bb.getCenter().y - bb.getSize().y * 0.5f;
					bb.setSize(Vector3.Scale(size, scale));

					Vector3 pos = bb.getPosition() + offset;
					pos.y = botY + bb.getSize().y * 0.5f;
					bb.setPosition(pos);
				}

				return new OrientedVolume(mObject.transform, bb);
			}
			return null;
		}

		/// <summary>
		/// Sound and animation start on every call; the guards in those helpers prevent duplicates.
		/// </summary>
		public void addCrafter()
		{
			startCraftingSound();
			startCraftingAnimation();
			mStructureSaveState.CrafterCount++;
		}

		/// <summary>
		/// When the last crafter leaves, sound, animation and particles stop.
		/// </summary>
		public void removeCrafter()
		{
			mStructureSaveState.CrafterCount--;
			if (mStructureSaveState.CrafterCount == 0)
			{
				stopCraftingSound();
				stopCraftingAnimation();
				stopCraftingParticles();
			}
		}

		/// <summary>
		/// A CleanupBehaviour is added to the child object on first use and collects materials
		/// passed to it.
		/// </summary>
		public void storeMaterial(Material material)
		{
			CleanupBehaviour cleanupBehaviour = mChildObject.GetComponent<CleanupBehaviour>();
			if (cleanupBehaviour == null)
			{
				cleanupBehaviour = mChildObject.AddComponent<CleanupBehaviour>();
			}
			cleanupBehaviour.addMaterial(material);
		}

		/// <summary>
		/// Rebuilds the storage prop object from scratch on each call. The random generator is
		/// seeded with the entity id, so props land in the same spots on every rebuild. The first
		/// prop sits at the centre; later ones are scattered within the layer radius and pushed 0.5
		/// further out. With the layer tables, items 0 to 10 all get props on the ground layer,
		/// then 12, 14, 16 and 18, then 21, 24 and 27, then every fourth item on the top layer.
		/// </summary>
		private void updateVisibleStorage()
		{
			if (isBuilt() && hasAnyFlag(EntityFlags.VisibleStorage))
			{
				RandomGenerator deterministicRandom = new RandomGenerator(getId());
				int index = 0;
				int layer = 0;
				UnityEngine.Object.Destroy(mStorageProps);
				mStorageProps = new GameObject();
				mStorageProps.name = "Storage props";
				mStorageProps.transform.SetParent(mObject.transform, false);
				int slotCount = getSlotCount();
				for (int i = 0; i < slotCount; i++)
				{
					Slot slot = getSlot(i);
					int amount = slot.getAmount();
					for (int j = 0; j < amount; j++)
					{
						if (index % StorageLayerSkip[layer] == 0)
						{
							ResourceType type = slot.getEntityType() as ResourceType;
							GameObject obj = UnityEngine.Object.Instantiate(type.getModelStorage());
							obj.transform.SetParent(mStorageProps.transform, false);
							Vector3 offset = Constants.Vector3Zero;
							if (index > 0)
							{
								float rad = StorageLayerRadius[layer] * getStructureType().getStorageRadius();
								offset = deterministicRandom.rangeFlatVector(rad * 0.5f);
								if (offset.sqrMagnitude > 0.05f)
								{
									offset += offset.normalized * 0.5f;
								}
							}
							obj.transform.position = getPosition() + offset + layer * Constants.Vector3Up * LayerHeight;
							obj.transform.rotation = Quaternion.Euler(0, deterministicRandom.range(-20.0f, 20.0f), 0);
						}
						index++;
						if (layer < StorageLayers.Length - 1 && index > StorageLayers[layer])
						{
							layer++;
						}
					}
				}
				Util.setLayerRecursive(mStorageProps, GameConstants.StructurePropsLayerIndex);
			}
		}

		/// <summary>
		/// Throws while there is no bounding volume; the sign floats 1.5 above the structure's
		/// height.
		/// </summary>
		public override Vector3 getSignPosition()
		{
			if (mBoundingVolume == null)
			{
				throw new System.Exception("Can not get sign for inactive entity: " + getName());
			}
			return getPosition() + Constants.Vector3Up * (getHeight() + 1.5f);
		}

		public bool isRegular()
		{
			return !getStructureType().hasAnyFlag(EntityFlags.Wall);
		}

		public Resource extractEmergencyFood()
		{
			if (isOperational() && mStructureSaveState.CraftQueue != null)
			{
				return mStructureSaveState.CraftQueue.extractEmergencyFood();
			}
			return null;
		}

		public bool anyReadyRecipes()
		{
			if (isOperational() && mStructureSaveState.CraftQueue != null)
			{
				return mStructureSaveState.CraftQueue.anyReadyRecipes();
			}
			return false;
		}

		/// <summary>
		/// Picks a random door and drops one unit in front of it, with up to 0.5 jitter; without
		/// doors the jitter is around the position.
		/// </summary>
		public Vector3 getRandomDropPosition()
		{
			Vector3 dropPos = getPosition();
			if (mDoors != null && mDoors.Length > 0)
			{
				GameObject door = mDoors[Singleton<RandomGenerator>.Instance.range(mDoors.Length)];
				dropPos = mChildObject.transform.TransformPoint(door.transform.position + door.transform.forward);
			}
			return dropPos + Singleton<RandomGenerator>.Instance.rangeFlatVector(0.5f);
		}

		/// <summary>
		/// Only storage, shelter or watchtower types with slots and no recipes can be emptied.
		/// </summary>
		public override bool canEmptySlots()
		{
			return getSlotCount() > 0 && hasAnyFlag(EntityFlags.Storage | EntityFlags.Shelter | EntityFlags.Watchtower) && getStructureType().getRecipes() == null;
		}

		/// <summary>
		/// Appends a continuous production on or off line and a crafting hint line to the entity
		/// type's tooltip layout.
		/// </summary>
		public GuiLayout getProductionLayout(EntityType entityType)
		{
			GuiLayout layout = entityType.getTooltipLayout();
			string toggleText = StringList.get("tooltip_continuous_production") + ": (b)" + StringList.get(isProductionContinuous(entityType) ? "on" : "off") + "(/b)";
			toggleText = StringReplacer.replace(toggleText, ReplacementFlags.Markup);
			GuiLabel productionLabel = new GuiLabel(toggleText, GuiElementSize.Small, GuiFlags.Rich | GuiFlags.AutoSize, float.MaxValue);
			productionLabel.setTextColor(GuiSettings.Instance.TextColor);
			layout.add(productionLabel);

			float width = GuiConstants.getAdjustedSize(320);
			string infoText = StringList.get("tooltip_craft");
			infoText = StringReplacer.replace(infoText, ReplacementFlags.Markup);
			GuiLabel infoLabel = new GuiLabel(infoText, GuiElementSize.VerySmall, GuiFlags.Rich | GuiFlags.AutoHeight | GuiFlags.CenterHorizontally, width);
			infoLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			layout.add(infoLabel);
			return layout;
		}

		public override void onContainedResourceDecayed()
		{
			onInventoryUpdated();
		}
	}
}

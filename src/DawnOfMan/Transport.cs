/*
 * Defines Transport, a buildable entity that is dragged behind whatever is attached to it, and
 * Entity, the abstract base that keeps id, type, team and the destroyed mark in one serialized
 * SaveState. Transport puts its own persisted data into the buildable state's DerivedState slot.
 * Each frame, update steers and places the transport behind an attached Being, switches the moving
 * animation on or off, moves stored items along, and redraws one rope per attachment. updateProps
 * shows a model on each resource anchor for a non-empty storage slot. initState runs before init.
 * After Entity.destroy clears the type, flag queries throw.
 */
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class Transport : Buildable
	{
		/// <summary>
		/// Persisted transport-only data; the constructor stores this instance in
		/// mBuildableSaveState.DerivedState so it travels with that state instead of being held
		/// separately.
		/// </summary>
		public class TransportSaveState
		{
			/// <summary>
			/// Kept so that init and instantiateModel can restore the Load object's active state
			/// whenever a model is (re)created.
			/// </summary>
			public bool LoadVisible;
			public EntityRef<Structure> ProducerStructure = new EntityRef<Structure>();
		};
	    private TransportSaveState mTransportSaveState = new TransportSaveState();

		/// <summary>
		/// One LineRenderer per attachment, built lazily by updateRopes; mPullerRopeAnchors is a
		/// parallel array of the same length holding each puller's hand object or root object.
		/// </summary>
		private LineRenderer[] mRopes;
		private GameObject[] mPullerRopeAnchors;
		
	    private GameObject mLoad;
		private GameObject mRopeAnchor;
		/// <summary>
		/// Each anchor shows at most one prop, for one non-empty storage slot, in slot order.
		/// </summary>
		private GameObject[] mResourceAnchors;

		private Vector3 mTargetDirection;
		private bool mPlayingAnimation;
		private bool mHasAnimation;
		/// <summary>
		/// Taken from the z of the puller anchor's position in updateAnchors and left at 0 until an
		/// anchor is found; update keeps the puller this far ahead, and getTargetingPosition uses
		/// it too.
		/// </summary>
		private float mPullDistance;

        public Transport()
		{
			mBuildableSaveState.DerivedState = mTransportSaveState;
		}

		public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
		{
			base.initState(entityId, entityType, parameters);
			// Producer structure recorded at creation; onBuilt asks the GUI to refresh it, and
			// getProducerStructure returns it.
			mTransportSaveState.ProducerStructure = new EntityRef<Structure>(parameters.getProducerStructure());
		}

		public override void destroy()
		{
			base.destroy();
		    mRopes = null;
		    mPullerRopeAnchors = null;
            mLoad = null;
			mRopeAnchor = null;
			mResourceAnchors = null;
		}

		public override void init()
		{
			base.init();

			// Unbuilt transports skip anchor lookup here; onBuilt performs it once construction
			// finishes.
			if (isBuilt())
				updateAnchors();

			mHasAnimation = getModel().GetComponentInChildren<Animation>() != null;
		    // Looked up again after base.init so the saved LoadVisible value is applied to the
		    // current model, for example after loading.
		    mLoad = getGameObject().getObjectWithTextTag("Load");
		    if (mLoad != null) {
				mLoad.SetActive (mTransportSaveState.LoadVisible);
			}
			// Does nothing while mResourceAnchors is unset, which is the case for transports that
			// are not built yet.
			updateProps();
        }

        protected override void onBuilt()
		{
			base.onBuilt();
			updateAnchors();
			// Both this transport and its producer structure get GUI refreshes, since either may
			// show the finished transport.
			GameGuiManager.CurrentInstance.requestRefresh(this);
			GameGuiManager.CurrentInstance.requestRefresh(mTransportSaveState.ProducerStructure.Value);
        }

		protected override GameObject instantiateModel(GameObject model)
		{
			var obj = base.instantiateModel(model);
			mHasAnimation = getModel().GetComponentInChildren<Animation>() != null;
			mLoad = obj.getObjectWithTextTag("Load");
			if (mLoad != null) {
				mLoad.SetActive (mTransportSaveState.LoadVisible);
			}
			return obj;
		}

		protected override void updateAnchors()
		{
			// HumanAnchor is preferred and AnimalAnchor is the fallback; if neither exists,
			// mPullDistance keeps its previous value. Rope and resource anchors come from
			// mChildObject, not from the model.
			var anchor = getModel().getObjectWithTextTag("HumanAnchor");
			if (anchor == null)
				anchor = getModel().getObjectWithTextTag("AnimalAnchor");
			if (anchor != null)
				mPullDistance = anchor.transform.position.z;
			mRopeAnchor = mChildObject.getObjectWithTextTag("RopeAnchor");
			mResourceAnchors = mChildObject.getObjectsWithTextTag("ResourceAnchor");
		}

		public override void update(float timeStep)
		{
			base.update(timeStep);

			var being = getAttachedEntity() as Being;
			if (being != null)
			{
				var direction = being.getPosition() - getPosition();
				var distance = direction.magnitude;
				// The 0.1 threshold avoids normalizing a near-zero offset when the puller is
				// almost on top of the transport.
				if (distance > 0.1f)
				{
					var currentDirection = getDirection();
					mTargetDirection = direction.normalized;
					Vector3 turnDirection;
					// If the new heading is within 90 degrees of the current facing, MoveTowards
					// moves the facing vector by at most 0.5 per second, e.g. 0.05 at timeStep
					// 0.1. Otherwise, with a dot product of 0 or less, the transport snaps
					// straight to the new heading.
					if (Vector3.Dot(mTargetDirection, currentDirection) > 0)
					{
						turnDirection = Vector3.MoveTowards(currentDirection, mTargetDirection, timeStep * 0.5f);
					}
					else
					{
						turnDirection = mTargetDirection;
					}

					// Only a puller that is too far away drags the transport. Example: being at
					// (10,0,0), transport at (0,0,0), pull distance 2 gives distance 10 and
					// direction (1,0,0), so the new position is (8,0,0). A closer puller only
					// turns it.
					if (distance > mPullDistance)
					{
						var pos = being.getPosition() - mPullDistance * mTargetDirection;
						setTransform(pos, turnDirection);
					}
					else
						setDirection(turnDirection);
				}
			}

			if (mHasAnimation)
			{
			    // mPlayingAnimation makes start and stop happen once per change of state, instead
			    // of restarting the looped clip every frame.
			    if ((being != null) && being.isMoving())
				{
					if (!mPlayingAnimation)
					{
						playAnimation(AnimationType.Moving, WrapMode.Loop);
						mPlayingAnimation = true;
					}
				}
				else
				{
					if (mPlayingAnimation)
					{
						stopAnimation();
						mPlayingAnimation = false;
					}
				}
			}

			// Runs after the transform may have moved this frame, so stored items follow the
			// transport's new position.
			mPhysicalEntitySaveState.SlotStorage?.updatePositionsFromParent();

			var entity = getAttachedEntity();
			if (entity != null)
				mNearestActiveNode = entity.getNearestActiveNode();
		
			updateRopes();		
    }

		void updateRopes()
		{
		    // Ropes need both the PullWithRope type flag and a finished build. Otherwise the
		    // method returns without touching any rope objects that already exist.
		    var hasRopeFlag = hasAnyFlag(EntityFlags.PullWithRope);
		    var wantRopes = (hasRopeFlag && isBuilt());

		    if (!wantRopes)
		        return;

            //we want ropes, but currently have no ropes or need different number
		    if (mRopes == null || mRopes.Length != getAttachmentCount())
		    {
		        if (mRopes != null)
		        {
		            for (var i=0; i<mRopes.Length; i++)
		                Object.Destroy(mRopes[i].gameObject);
		        }
		        mRopes = new LineRenderer[getAttachmentCount()];
		        for (var i=0; i < mRopes.Length; i++)
		        {
		            var obj = new GameObject();
		            obj.name = "rope" + i;
		            obj.transform.parent = getGameObject().transform;
		            var lineRenderer = obj.AddComponent<LineRenderer>();
		            lineRenderer.positionCount = 2;
		            lineRenderer.startWidth = 0.1f;
		            lineRenderer.endWidth = 0.1f;
		            lineRenderer.material = GlobalResources.getMaterial(GlobalMaterial.Rope);
		            mRopes[i] = lineRenderer;
		        }
		        mPullerRopeAnchors = new GameObject[mRopes.Length];
		        for (var i=0; i<mPullerRopeAnchors.Length; i++)
		        {
		            // Expects AttachedEntities to hold at least getAttachmentCount entries, since
		            // it is indexed by rope number.
		            var entity = mPhysicalEntitySaveState.AttachedEntities[i].getGameObject();
		            var rHand = entity.getObjectWithTextTag("HandAnchorRight");
		            // The rope ends at the puller's right hand if its model has one, otherwise at
		            // the puller's root object.
		            mPullerRopeAnchors[i] = (rHand != null) ? rHand : entity;
		        }
		    }
                //update our ropes
            for (var i=0; i<mRopes.Length; i++)
            {
                if (mPullerRopeAnchors[i] != null)
                {
                    var line = mRopes[i];
                    // Assumes updateAnchors found a RopeAnchor on the child object.
                    line.SetPosition(0, mRopeAnchor.transform.position);
                    line.SetPosition(1, mPullerRopeAnchors[i].transform.position);
                }
            }
		}

		public bool isAttached()
		{
			return mPhysicalEntitySaveState.AttachedEntities != null && (mPhysicalEntitySaveState.AttachedEntities.Count > 0);
		}
				
		/// <summary>
		/// Matches by reference equality and throws instead of returning -1, so callers must only
		/// ask about entities that are actually attached.
		/// </summary>
		public int getAttachmentIndex(PhysicalEntity physicalEntity)
		{
			if (mPhysicalEntitySaveState.AttachedEntities != null)
			{
				for (var i = 0; i < mPhysicalEntitySaveState.AttachedEntities.Count; ++i)
				{
					if (mPhysicalEntitySaveState.AttachedEntities[i] == physicalEntity)
						return i;
				}
			}
			throw new System.Exception("Could not find puller index for entity: " + physicalEntity + ", in transport: " + this);
		}

		/// <summary>
		/// For an animal-pulled transport, it counts as free when the attached animal has exactly
		/// one attachment. Any other transport must have no attachments. In both cases it must be
		/// operational and have no targeters.
		/// </summary>
		public bool isFree()
		{
			if (isOperational() && (getTargeterCount() == 0))
			{
				if (hasAnyFlag(EntityFlags.PulledByAnimal))
				{
					var animal = (Animal) getAttachedEntity();
					if ((animal != null) && (animal.getAttachmentCount() == 1))
						return true;
				}
				else if (getAttachmentCount() == 0)
					return true;
			}
			return false;
		}

	    /// <summary>
	    /// Unlike isFree, this ignores targeters, and a human-pulled transport keeps accepting
	    /// humans until getMaxAttachments is reached.
	    /// </summary>
	    public bool canAttachHuman()
	    {
	        if (!isOperational())
	            return false;

	        if (hasAnyFlag(EntityFlags.PulledByAnimal))
	        {
	            var animal = (Animal) getAttachedEntity();
	            return (animal != null) && (animal.getAttachmentCount() == 1);
	        }
	        return needsAttachments();
	    }

		public bool isUnpowered()
		{
			return hasAnyFlag(EntityFlags.PulledByAnimal) && isOperational() && !isAttached() && getTargeterCount() == 0;
		}

		public TransportType getTransportType()
		{
			// The explicit cast requires the entity type to be a TransportType and throws
			// otherwise.
			return (TransportType) mSaveState.EntityType.Value;
		}

		public override bool isOperational()
		{
			// Any recycle progress above zero makes a built transport non-operational.
			return !isDestroyed() && isBuilt() && mBuildableSaveState.RecycleProgress == 0f;
		}

	    public bool needsAttachments()
	    {
	        return getAttachmentCount() < getTransportType().getMaxAttachments();
        }

        public override Vector3 getTargetingPosition()
		{
			// The point a puller should stand at, pull distance ahead along the facing: position
			// (0,0,0), facing (0,0,1) and pull distance 2 give (0,0,2).
			if (isBuilt())
				return getPosition() + (getDirection() * mPullDistance);
			else
				return base.getTargetingPosition();
		}

		public override float getTargetDistance()
		{
		    if (isBuilt())
		        return 1.0f;

			return base.getTargetDistance();
		}

		public override bool isMobile()
		{
			return true;
		}

		public float getPullDistance()
		{
			return mPullDistance;
		}

		public void attachHuman(Human human)
		{
			// With an animal, the human attaches to the animal rather than to the transport; this
			// expects an animal to be attached and throws if it is dead. After either path, the
			// human's active prop is cleared.
			if (hasAnyFlag(EntityFlags.PulledByAnimal))
			{
				var animal = (Animal) getAttachedEntity();
				if (animal.isDead())
					throw new System.Exception("Trying to attach to dead animal: " + human);
				animal.attach(human);
			}
			else
				attach(human);

			human.setActiveProp(null, null, null);
		}

		public Human getAttachedHuman()
		{
			// Mirrors attachHuman: for animal-pulled transports the human is found through the
			// animal's attachments.
			if (hasAnyFlag(EntityFlags.PulledByAnimal))
			{
				var animal = getAttachedEntity() as Animal;
				if (animal != null)
					return animal.getAttached<Human>();
				else
					return null;
			}
			else
				return getAttachedEntity() as Human;
		}

		public void updateProps()
		{
			if (isDestroyed())
				throw new System.Exception("Trying to update props in destroyed transport: " + mSaveState.Id);
			
			// Anchors and non-empty slots are walked together. With amounts [0,5,0,3] and three
			// anchors, anchor 0 shows slot 1, anchor 1 shows slot 3, and anchor 2 is cleared and
			// left empty. Non-empty slots beyond the anchor count are not shown.
			if ((mResourceAnchors != null) && (mResourceAnchors.Length > 0))
			{
				var nextSlot = 0;
				// Expects SlotStorage to exist whenever resource anchors are present.
				var slotCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
				for (var i=0; i < mResourceAnchors.Length; i++)
				{
					MeldeMex.Util.destroyChildren(mResourceAnchors[i]);
					nextSlot = getNextSlotIndex(nextSlot);
					if (nextSlot < slotCount)
					{
					    var obj = Object.Instantiate(mPhysicalEntitySaveState.SlotStorage.getSlot(nextSlot).getEntityType().getModel());
						obj.transform.SetParent(mResourceAnchors[i].transform, false);
						// Advances past the slot just shown so the next anchor searches from the
						// following slot.
						nextSlot++;
					}
				}
			}
		}

		public void setLoadVisible(bool visible)
		{
			// Persisted first, so a later model instantiation applies the value even when no Load
			// object exists yet.
			mTransportSaveState.LoadVisible = visible;
			if (null != mLoad) {
				mLoad.SetActive (visible);
			}
		}

		private int getNextSlotIndex(int slotIndex)
		{
		    var slotCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
            // Returns slotCount when no non-empty slot remains, which callers treat as nothing to
            // show.
            while (slotIndex < slotCount && mPhysicalEntitySaveState.SlotStorage.getSlot(slotIndex).getAmount() == 0)
				slotIndex++;
			return slotIndex;
		}

		public override List<ContextAction> getContextActions()
		{
			var actions = new List<ContextAction>(8);
			// Built transports offer Recycle only to the player's team; unbuilt ones offer
			// cancellation. Priority toggles appear only while unbuilt, per
			// shouldHavePriorityContextAction.
			if (isBuilt())
			{
				if (Team.Player == getTeam())
					actions.Add(new ContextAction(ContextActionType.Recycle, GameAction.Remove, ContextActionFlags.RequiresPlayerTeam));
			}
			else
				actions.Add(new ContextAction(ContextActionType.CancelConstruction));
			
			if (shouldHavePriorityContextAction())
			{
				if (mPhysicalEntitySaveState.HighPriority)
					actions.Add(new ContextAction(ContextActionType.PriorityDown, ContextActionFlags.RequiresPriority));
				else
					actions.Add(new ContextAction(ContextActionType.PriorityUp, ContextActionFlags.RequiresPriority));
			}

			return actions;
		}

		protected override void onConditionDecay(bool wasOperational)
		{
			// Decay to the minimum recycles the transport, but only while no human is attached,
			// and logs a condensable message.
			if (getAttachedHuman() == null)
			{
				if (mCondition.isMin())
				{
					startRecycling();
					MessageLog.CurrentInstance.add(StringList.get("message_transport_decay", getName()), GlobalResources.getIcon(Icon.Decay), getIcon(), this, MessageFlags.Condensable);
				}
			}
		}

		public override void tick(float timeStep)
		{
			base.tick(timeStep);
			// Neutral transports with nothing attached are removed on the next tick.
			if (getAttachmentCount() == 0 && getTeam() == Team.Neutral)
				EntityManager.CurrentInstance.destroyPhysicalEntity(this);
		}

		public override bool shouldHavePriorityContextAction()
		{
			return !isBuilt();
		}

		public override OrientedVolume calculateBoundingVolume()
		{
			// Animal-pulled transports use a fixed 1.5-unit box whose center is 0.75 above the
			// origin, instead of the base volume.
			if (hasAnyFlag(EntityFlags.PulledByAnimal))
				return new OrientedVolume(getGameObject().transform, new BoundingBox(new Vector3(0f, 0.75f, 0f), new Vector3(1.5f, 1.5f, 1.5f)));
			else
				return base.calculateBoundingVolume();
		}

		public override bool canStoreEntity(PhysicalEntityType entityType)
		{
			// Very heavy transports may also hold very heavy entity types; every other case
			// follows the base rule.
			if (hasAnyFlag(EntityFlags.VeryHeavy) && entityType.hasAnyFlag(EntityFlags.VeryHeavy))
				return true;
			return base.canStoreEntity(entityType);
		}

		public Structure getProducerStructure()
		{
			return mTransportSaveState.ProducerStructure.Value;
		}

		public override void onContainedResourceDecayed()
		{
			// Refreshing props lets a slot whose amount has dropped to zero lose its displayed
			// model.
			updateProps();
		}

		public override void startRecycling()
		{
			// The human is handled separately because on animal-pulled transports it is attached
			// to the animal, not listed in this transport's AttachedEntities.
			var human = getAttachedHuman();
			if (human != null)
				human.setIdle(AnimationType.Count, 0.0f);

			if (mPhysicalEntitySaveState.AttachedEntities != null)
			{
				for (var i = 0; i < mPhysicalEntitySaveState.AttachedEntities.Count; i++)
				{
					var being = mPhysicalEntitySaveState.AttachedEntities[i] as Being;
					if (being != null)
						being.setIdle(AnimationType.Count, 0.0f);
				}
			}

			// Order matters: pullers are idled and detached before recycle runs and the entity is
			// destroyed.
			detachAll();
			recycle();
			EntityManager.CurrentInstance.destroyPhysicalEntity(this);
		}
	}

	/// <summary>
	/// Base for all entities; all persisted base data sits in SaveState, which serialize and
	/// deserialize pass as a whole, and subclasses attach extra data through DerivedState.
	/// </summary>
	public abstract class Entity : SelfSerializable
	{
		public class SaveState
		{
			public int Id;
			public EntityTypeRef<EntityType> EntityType;
			public object DerivedState;
			public bool Destroyed;
			public Team Team;
		}

		protected SaveState mSaveState = new SaveState();

		protected Entity()
		{
		}

		public virtual void initState(int entityId, EntityType entityType, EntityParameters parameters)
		{
			mSaveState.EntityType = new EntityTypeRef<EntityType>(entityType);
			mSaveState.Id = entityId;
			// Team.Count means no team was given, so the default team value is kept.
			if (parameters != null && parameters.getTeam() != Team.Count)
				mSaveState.Team = parameters.getTeam();
		}

		public virtual void preInit()
		{
		}

		public virtual void init()
		{
		}

		public virtual void update(float timeStep)
		{
		}

		public virtual void tick(float timeStep)
		{
		}

		public virtual void yearTick()
		{
		}

		public virtual void onSeasonStart(SeasonDefinition season, SeasonDefinition previousSeason)
		{
		}

		public virtual void end()
		{
		}

		public virtual void destroy()
		{
			// Clearing the type means that afterwards getName, getIcon and getEntityType cannot
			// rely on a type, and hasAnyFlag throws.
			mSaveState.Destroyed = true;
			mSaveState.EntityType.Value = null;
		}

		public int getId()
		{
			return mSaveState.Id;
		}

		public virtual string getName()
		{
			return mSaveState.EntityType.Value.getName();
		}

		public virtual string getSubtitle()
		{
			return string.Empty;
		}

		public virtual Texture2D getIcon()
		{
			return mSaveState.EntityType.Value.getIcon();
		}

		public virtual string getDescription()
		{
			return string.Empty;
		}

		public virtual void serialize(Serializer serializer, SerializerState serialzerState)
		{
			serializer.serialize(mSaveState, serialzerState);
		}

		public virtual void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mSaveState, deserializerState);
		}

		public virtual void onTimeScaleChanged(float timeScale)
		{
		}

		public virtual bool isTemporary()
		{
			return false;
		}

		public virtual List<ContextAction> getContextActions()
		{
			return null;
		}

		public EntityType getEntityType()
		{
			return mSaveState.EntityType.Value;
		}

	    protected void setEntityType(EntityType entityType)
	    {
	        mSaveState.EntityType = new EntityTypeRef<EntityType>(entityType);
	    }

	    public virtual GuiLayout getTooltipLayout()
		{
			return null;
		}

		public override string ToString()
		{
			// Destroyed entities have no type left, so the numeric id is used instead: id 42
			// becomes "42 (Destroyed)".
			var id = isDestroyed() ? mSaveState.Id.ToString() : getEntityType().getId();
			if (isDestroyed())
				id += " (Destroyed)";
			return id;
		}

		public bool hasAnyFlag(EntityFlags flags)
		{
			if (isDestroyed())
				throw new GameException("Trying to query flag from destroyed entity: " + GetType().Name);
			return mSaveState.EntityType.Value.hasAnyFlag(flags);
		}

		public bool isDestroyed()
		{
			return mSaveState.Destroyed;
		}

		public Team getTeam()
		{
			return mSaveState.Team;
		}

		public virtual bool hasColorIcon()
		{
			return false;
		}

		public virtual bool hasToUpdate()
		{
			return true;
		}
	}
}

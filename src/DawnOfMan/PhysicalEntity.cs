/*
 * Gives world entities a physical presence: a saved transform, a Unity GameObject built from the
 * type's model, slot inventory, bilateral attachments, targeters, stats and a floating warning
 * sign. All persistent data sits in PhysicalEntitySaveState, which the constructor hangs off the
 * base save state. The GameObject, renderer object, animation player and bounding volume are
 * transient and exist only while the entity is active. initState must create SlotStorage before
 * preInit and init use it. activate and deactivate move an entity between the world and a
 * container slot, and destroyObject writes the live transform back so position queries still work
 * while inactive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public abstract class PhysicalEntity : Entity
	{
		/// <summary>
		/// Persistent per-entity data, reached through the base save state's DerivedState; its own
		/// DerivedState lets subclasses chain further state in the same way.
		/// </summary>
		public class PhysicalEntitySaveState
		{
			/// <summary>
			/// Authoritative position and rotation while the entity has no GameObject; while it has
			/// one, the GameObject's local transform is current and is copied back here by
			/// destroyObject and serialize.
			/// </summary>
			public SerializableTransform Transform;
			/// <summary>
			/// Defaults to true, so a freshly created entity gets a GameObject in init unless
			/// something clears the flag first.
			/// </summary>
			public bool Active = true;
			/// <summary>
			/// Stays null until addStat creates it, so getStatCount and getStat need a stat to have
			/// been added or loaded first.
			/// </summary>
			public List<Stat> Stats;
			/// <summary>
			/// Null for entities whose getSlotDefinitions returns null; most inventory wrappers
			/// below test for that and return 0, null or false.
			/// </summary>
			public SlotStorage SlotStorage;
			public EntityList<Being> Targeters;
			public EntityList<PhysicalEntity> AttachedEntities;
			/// <summary>
			/// Slot this entity is stored in; initState sets it to a SlotRef wrapping null so
			/// Container.Value can be read without a null check.
			/// </summary>
			public SlotRef Container;
			public StatusFlags StatusFlags;
			public List<ContextActionType> RepeatContextActions;
			public bool HighPriority;
			public object DerivedState;
		}

		/// <summary>
		/// Created per instance and linked into mSaveState in the constructor, so base
		/// serialization carries it.
		/// </summary>
		protected PhysicalEntitySaveState mPhysicalEntitySaveState = new PhysicalEntitySaveState();

		public PhysicalEntity()
		{
			// Attaching here, before any initState or deserialize, means the physical state
			// travels with the base save state from the start.
			mSaveState.DerivedState = mPhysicalEntitySaveState;
		}

		public override void initState(int entityId, EntityType entityType, EntityParameters parameters)
		{
			// Transform and Container are filled before base.initState runs, so they already exist
			// if the base step reads them.
			mPhysicalEntitySaveState.Transform = new SerializableTransform(parameters.getPosition(), parameters.getRotation());
			mPhysicalEntitySaveState.Container = new SlotRef(null);
			base.initState(entityId, entityType, parameters);

			// getSlotDefinitions returns null when the type has no slots or canHaveSlots is false;
			// in that case SlotStorage stays null.
			SlotDefinition[] slots = getSlotDefinitions();
			if (slots != null)
			{
				mPhysicalEntitySaveState.SlotStorage = new SlotStorage();
				mPhysicalEntitySaveState.SlotStorage.initState(slots, getPhysicalEntityType().getStorageRestrictions());
			}
		}

		public override void preInit()
		{
			// The same null test as in initState stands in for a SlotStorage null check, because
			// storage exists exactly when slot definitions exist.
			SlotDefinition[] slots = getSlotDefinitions();
			if (slots != null)
			{
				mPhysicalEntitySaveState.SlotStorage.preInit(this, slots, getPhysicalEntityType().getStorageRestrictions());
			}
		}

		public override void init()
		{
			base.init();

			SlotDefinition[] slots = getSlotDefinitions();
			if (slots != null)
			{
				mPhysicalEntitySaveState.SlotStorage.init(this, slots, getPhysicalEntityType().getStorageRestrictions(), getPhysicalEntityType().getDurabilityFactor());
			}

			// Only active entities get a GameObject; inactive ones are expected to sit in a
			// container slot.
			if (mPhysicalEntitySaveState.Active)
			{
				createObject();
			}

			// Fallback if active state is wrong:
			if (!mPhysicalEntitySaveState.Active && mPhysicalEntitySaveState.Container.Value == null)
			{
				// An inactive entity with no container would be invisible and unreachable, so it
				// is warned about and forced back into the world.
				ErrorManager.visualWarning("Inactive entity has no parent: " + getName(), 120.0f);
				mPhysicalEntitySaveState.Active = true;
				createObject();
			}

			 // getPosition falls back to the saved transform, so this lookup also works for
			 // entities that stay inactive inside a container.
			 mNearestActiveNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestActiveNode(getPosition());
		}

		public void activate(Vector3 position, Quaternion rotation)
		{
			// The saved transform is set before createObject because createObject copies it onto
			// the new GameObject.
			mPhysicalEntitySaveState.Transform = new SerializableTransform(position, rotation);
			createObject();
			mPhysicalEntitySaveState.Active = true;
			onActivate();
		}

		public void deactivate()
		{
			if (!mPhysicalEntitySaveState.Active)
			{
				// deactivate must not run twice; destroyObject would also throw on a missing
				// object.
				throw new GameException("Trying to deactivate an already inactive object: " + getName());
			}
			// destroyObject saves the live transform first, so an item later extracted from this
			// position starts where it was stored.
			destroyObject();
			mPhysicalEntitySaveState.Active = false;

			// Force remove warning sign:
			mCurrentSign = WarningSign.Count;
			onDeactivate();
		}

		/// <summary>
		/// Rebuilds the GameObject in place, with Active unchanged; destroyObject stores the
		/// transform so the new object appears at the same spot.
		/// </summary>
		public void rectivate()
		{
			destroyObject();
			createObject();

			// createObject may have made a fresh animation player, so idle is started explicitly
			// to avoid a frozen pose.
			if (mAnimationPlayer != null)
			{
				// Reset animation
				mAnimationPlayer.play(AnimationType.Idle, WrapMode.Loop);
			}
		}

		/// <summary>
		/// Base behaviour on leaving the world is to break all attachments in both directions;
		/// overrides should call this to keep that rule.
		/// </summary>
		protected virtual void onDeactivate()
		{
			detachAll();
		}

		protected virtual void onActivate()
		{
		}

		/// <summary>
		/// Builds a root GameObject holding an instance of the type's model, under the manager's
		/// parent object. Order matters: colliders are stripped and onModelCreated runs before
		/// parenting, and the bounding volume is computed last, after the saved transform is
		/// applied.
		/// </summary>
		protected void createObject()
		{
			PhysicalEntityType entityType = getPhysicalEntityType();
			// Guards the rule that at most one GameObject exists per entity; callers must pair it
			// with destroyObject.
			if (mObject != null)
			{
				throw new Exception("Trying to create object that is already created: " + getName());
			}
			GameObject sourceObject = getModel();
			if (sourceObject == null)
			{
				throw new GameException("Could not load model for entity: " + getEntityType().getId());
			}
			mObject = new GameObject();
			mRendererObject = instantiateModel(sourceObject);
			// Every GameObject that carries a Collider in the instantiated model is destroyed
			// outright, together with its children, not just the component.
			Collider[] colliders = mRendererObject.GetComponentsInChildren<Collider>();
			int colliderCount = colliders.Length;
			for (int i = 0; i < colliderCount; i++)
			{
				GameObject.Destroy(colliders[i].gameObject);
			}
			onModelCreated(mRendererObject);

			mRendererObject.transform.parent = mObject.transform;
			mObject.transform.parent = EntityManager.CurrentInstance.getParentObject(this).transform;
			// Spaces are stripped from name plus subtitle, so a name "Flint Knife" with an empty
			// subtitle gives "FlintKnife".
			mObject.name = (getName() + getSubtitle()).Replace(" ", string.Empty);
            mObject.SetActive(true); 
            mRendererObject.SetActive(true);

            // Layer:
            Util.setLayerRecursive(mObject, entityType.getLayer());
            
			// Animation:
			AnimationVariants[] animations = entityType.getAnimations();
			if (animations != null)
			{
				if (animations != null)
				{
					Animation component = mRendererObject.GetComponent<Animation>();
					// If the model already has an Animation component, its existing clips are kept
					// and no clips are added; only a newly added component is filled from the
					// type's animation variants.
					if (component == null)
					{
						component = mRendererObject.AddComponent<Animation>();
						int animationsCount = animations.Length;
						for (int i = 0; i < animationsCount; i++)
						{
							addAnimations(animations[i], component);
						}
					}
					mAnimationPlayer = new AnimationPlayer(this, component);
				}
			}

			// Transform:
			mPhysicalEntitySaveState.Transform.copyTo(mObject.transform);

			// Bounding Volume:
			mBoundingVolume = calculateBoundingVolume();
		}

		/// <summary>
		/// The base version passes Age.Count and Gender.Count; subclasses can override to choose
		/// other variants.
		/// </summary>
		protected virtual void addAnimations(AnimationVariants variants, Animation component)
		{
			variants.addToComponent(component, Age.Count, Gender.Count);
		}

		public virtual void onModelCreated(GameObject model)
		{

		}

		/// <summary>
		/// Counterpart of createObject: it writes the live transform back into the save state
		/// before destroying, so getPosition, getRotation and later createObject calls keep the
		/// last world pose.
		/// </summary>
		protected void destroyObject()
		{
			if (mObject == null)
			{
				throw new Exception("Trying to destroy object that is already destroyed");
			}

			// Save transform
			mPhysicalEntitySaveState.Transform.copyFrom(mObject.transform);

			UnityEngine.Object.Destroy(mObject);
			mObject = null;
			mRendererObject = null;
			mAnimationPlayer = null;
			mBoundingVolume = null;

			// The sign material was taken from Renderer.material, which Unity copies per renderer,
			// so it is destroyed separately from the GameObject.
			UnityEngine.Object.Destroy(mCurrentSignMaterial);
			mCurrentSignMaterial = null;
		}

		public bool isActive()
		{
			return mPhysicalEntitySaveState.Active;
		}

		public virtual bool isSelectable()
		{
			return isActive();
		}

		/// <summary>
		/// Inventory is dropped into the world before attachments are broken.
		/// </summary>
		public override void end()
		{
			base.end();
			dropAllItems();
			detachAll();
		}

		/// <summary>
		/// Unlike destroyObject, this does not save the transform and also drops SlotStorage and
		/// clears Active, leaving the entity with neither inventory nor presence.
		/// </summary>
		public override void destroy()
		{
			base.destroy();

			mPhysicalEntitySaveState.SlotStorage = null;

			UnityEngine.Object.Destroy(mObject);
			mObject = null;
			mRendererObject = null;
			mPhysicalEntitySaveState.Active = false;

			mAnimationPlayer = null;
			UnityEngine.Object.Destroy(mCurrentSignMaterial);
			mCurrentSignMaterial = null;
		}

		/// <summary>
		/// The overloads do nothing while there is no animation player, which holds for inactive
		/// entities and types without animations; the short forms pass 0.2 as interpolation time
		/// and no flags.
		/// </summary>
		public void playAnimation(AnimationType animation, WrapMode wrapMode = WrapMode.Loop, SfxDefinition3D sound = null)
		{
			if (mAnimationPlayer != null)
			{
				mAnimationPlayer.play(animation, wrapMode, 0.2f, AnimationFlags.None, sound);
			}
		}

		public void playAnimation(AnimationType animation, AnimationType secondaryAnimation, WrapMode wrapMode, SfxDefinition3D sound = null)
		{
			if (mAnimationPlayer != null)
			{
				mAnimationPlayer.play(animation, secondaryAnimation, wrapMode, 0.2f, AnimationFlags.None, sound);
			}
		}

		public void playAnimation(AnimationType animation, WrapMode wrapMode, float interpolationTime, AnimationFlags flags = AnimationFlags.None, SfxDefinition3D sound = null)
		{
			if (mAnimationPlayer != null)
			{
				mAnimationPlayer.play(animation, wrapMode, interpolationTime, flags, sound);
			}
		}

		public void stopAnimation()
		{
			if (mAnimationPlayer != null)
			{
				mAnimationPlayer.stop();
			}
		}

		public virtual AnimationClip[] getAnimations(AnimationType animation)
		{
			return getPhysicalEntityType().getAnimations(animation, Age.Count, Gender.Count);
		}

		/// <summary>
		/// Returns 0 when there is no animation player, so timing code should not treat 0 as a real
		/// clip length.
		/// </summary>
		public float getLongestVariant(AnimationType animation)
		{
			return mAnimationPlayer == null ? 0.0f : mAnimationPlayer.getLongestVariant(animation);
		}

		public virtual float getAnimationSpeedScale(AnimationType animationType)
		{
			return 1.0f;
		}

		public void playLastFrame(AnimationType animation)
		{
			if (mAnimationPlayer != null)
			{
				mAnimationPlayer.playLastFrame(animation);
			}
		}

		public float getAnimationTime(AnimationType animation)
		{
			if (mAnimationPlayer != null)
			{
				return mAnimationPlayer.getAnimationTime(animation);
			}
			return 0.0f;
		}

		public override void onTimeScaleChanged(float timeScale)
		{
			if (mAnimationPlayer != null)
			{
				mAnimationPlayer.onTimeScaleChanged(timeScale);
			}
		}

		/*
		 * Properties:
		 */
		public PhysicalEntityType getPhysicalEntityType()
		{
			// Cast without a check: the stored entity type must be a PhysicalEntityType, or this
			// throws InvalidCastException.
			return (PhysicalEntityType)mSaveState.EntityType.Value;
		}

		public GameObject getGameObject()
		{
			return mObject;
		}

		public GameObject getRendererObject()
		{
			return mRendererObject;
		}

		public virtual GameObject getSelectionObject()
		{
			return getGameObject();
		}

		public Vector3 getPosition()
		{
			// Uses localPosition, relative to the manager's parent object, when active, and the
			// saved transform otherwise.
			return mObject != null ? mObject.transform.localPosition : mPhysicalEntitySaveState.Transform.getPosition();
		}

		public Vector3 getCenter()
		{
			// Falls back to the pivot position when there is no bounding volume, e.g. while
			// inactive or when the model has no MeshFilter.
			return mBoundingVolume != null ? mBoundingVolume.getCenter() : getPosition();
		}

		public virtual Vector3 getTargetingPosition()
		{
			return getPosition();
		}

		public virtual Vector3 getMissileTarget()
		{
			return getCenter();
		}

		public virtual Vector3 getVelocity()
		{
			return Constants.Vector3Zero;
		}

		public Vector3 getDirection()
		{
			// Rotates the forward unit vector by the current rotation; with a 90 degree yaw the
			// result is the world right axis.
			return mObject != null ? mObject.transform.localRotation * Constants.Vector3Forward : mPhysicalEntitySaveState.Transform.getRotation() * Constants.Vector3Forward;
		}

		public Vector3 getRight()
		{
			return mObject != null ? mObject.transform.localRotation * Constants.Vector3Right : mPhysicalEntitySaveState.Transform.getRotation() * Constants.Vector3Right;
		}

		public Quaternion getRotation()
		{
			return mObject != null ? mObject.transform.localRotation : mPhysicalEntitySaveState.Transform.getRotation();
		}

		public void setDirection(Vector3 direction)
		{
			// Requires an active entity: mObject is dereferenced without a null check.
			mObject.transform.localRotation = Quaternion.LookRotation(direction);
		}

		public List<Stat> getStats()
		{
			return mPhysicalEntitySaveState.Stats;
		}

		/// <summary>
		/// Counts only stats whose isEnabled is true; returns 0 when Stats is null.
		/// </summary>
		public int getEnabledStatCount()
		{
			int count = 0;
			if (mPhysicalEntitySaveState.Stats != null)
			{
				for (int i = 0, l = mPhysicalEntitySaveState.Stats.Count; i < l; i++)
				{
					if (mPhysicalEntitySaveState.Stats[i].isEnabled())
					{
						count++;
					}
				}
			}
			return count;
		}

		public Stat addStat(StatType statType, Icon icon = Icon.Count, WarningSign warningSign = WarningSign.Count)
		{
			// hasStat returns true in the base class, so every stat is added unless a subclass
			// refuses it, in which case null is returned. Duplicate stat types are not checked.
			if (hasStat(statType))
			{
				Stat stat = new Stat(statType, icon, warningSign);
				if (mPhysicalEntitySaveState.Stats == null)
				{
					mPhysicalEntitySaveState.Stats = new List<Stat>();
				}
				mPhysicalEntitySaveState.Stats.Add(stat);
				return stat;
			}
			return null;
		}

		public int getStatCount()
		{
			return mPhysicalEntitySaveState.Stats.Count;
		}

		public Stat getStat(int i)
		{
			return mPhysicalEntitySaveState.Stats[i];
		}

		public virtual GameObject getCollisionModel()
		{
			return getModel();
		}

		/// <summary>
		/// Uses model variant 0 of the type; subclasses can pick other variants or instantiate
		/// differently through instantiateModel.
		/// </summary>
		public virtual GameObject getModel()
		{
			return (getPhysicalEntityType().getModel(0));
		}

		protected virtual GameObject instantiateModel(GameObject model)
		{
			return UnityEngine.Object.Instantiate(model) as GameObject;
		}

		/*
		 * Calculated stats:
		 */
		public float getHeight()
		{
			// Needs a bounding volume, which exists only after createObject found a MeshFilter;
			// otherwise this throws.
			if (mBoundingVolume == null)
			{
				throw new Exception("Can not get height for inactive entity: " + this);
			}
			return getGameplaySize().y;
		}

		public virtual Vector3 getSignPosition()
		{
			if (mBoundingVolume == null)
			{
				throw new Exception("Can not get sign for inactive entity: " + this);
			}
			// Places the sign one unit above the gameplay height: at position (0,0,0) with height
			// 1.5 the sign sits at y = 2.5.
			return getPosition() + Constants.Vector3Up * (getHeight() + 1.0f);
		}

		/**
		 * gameplay size for half of size
		 */
		public float getMaxHalfSize()
		{
			if (mBoundingVolume == null)
			{
				throw new Exception("Can not get size of inactive entity: " + this);
			}
			// With gameplay size (2, 1.5, 3) the half size is (1, 0.75, 1.5) and this returns 1.5;
			// getMinHalfSize returns 1.
			Vector3 size = getGameplaySize() * 0.5f;
			return Mathf.Max(size.x, size.z);
		}

		/**
		 * gameplay size for half of size
		 */
		public float getMinHalfSize()
		{
			if (mBoundingVolume == null)
			{
				throw new Exception("Can not get size of inactive entity: " + this);
			}
			Vector3 size = getGameplaySize() * 0.5f;
			return Mathf.Min(size.x, size.z);
		}

		/*
		 * Serialization:
		 */
		public override void serialize(Serializer serializer, SerializerState serialzerState)
		{
			// save object transform:
			if (mObject != null)
			{
				// The GameObject holds the current pose while active, so it is copied into the
				// save state before the base class writes it out.
				mPhysicalEntitySaveState.Transform.copyFrom(mObject.transform);
			}

			base.serialize(serializer, serialzerState);
		}

		public override void deserialize(Deserializer deserializer, DeserializerState deserialzerState)
		{
			base.deserialize(deserializer, deserialzerState);
		}

		/*
		 * Inventory stuff:
		 */
		public int getSlotCount()
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.getSlotCount();
			}
			return 0;
		}

		public Slot getSlot(int i)
		{
			// Unlike getSlotCount, this throws when the entity has no SlotStorage.
			return mPhysicalEntitySaveState.SlotStorage.getSlot(i);
		}

		public PhysicalEntity getFirstItem()
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				// Only resource slots are searched.
				return mPhysicalEntitySaveState.SlotStorage.getFirstItem(SlotType.Resource);
			}
			return null;
		}

		public PhysicalEntity findItem(EntityFlags flag)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.findOfType(flag);
			}
			return null;
		}

		public Resource findResource(EntityFlags flag)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.findOfType(flag) as Resource;
			}
			return null;
		}

		public Resource findItem(SlotType slotType)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.findInSlotType(slotType);
			}
			return null;
		}

		public Resource findItem(ResourceType resourceType)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.findOfType(resourceType);
			}
			return null;
		}

		public Resource findItemWithLockedState(ResourceType resourceType, bool locked)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.findItemWithLockedState(resourceType, locked);
			}
			return null;
		}

		/// <summary>
		/// Moves an item out of this entity's inventory back into the world at this entity's
		/// position and rotation, then grounds it. The item must be inactive and unlocked; an item
		/// that is not in this storage throws after the checks pass.
		/// </summary>
		public void extractItem(PhysicalEntity entity)
		{
			if (entity.isLocked())
			{
				throw new GameException("Trying to extract locked item: " + entity.getName() + " from " + this);
			}
			if (entity.isActive())
			{
				throw new GameException("Trying to extract active item: " + entity.getName() + " from " + this);
			}
			if (mPhysicalEntitySaveState.SlotStorage.removeItem(entity))
			{
				entity.activate(getPosition(), getRotation());
				// activate runs first, so snapToFloor finds a GameObject when it needs
				// setTransform.
				entity.snapToFloor();
                onInventoryUpdated();
			}
			else
			{
				throw new GameException("Could not find item to activate: " + entity.getName() + " from " + this);
			}
		}

		/// <summary>
		/// SlotType.Count means any slot type. The item is added to storage first and deactivated
		/// only on success, so a full storage leaves it in the world and returns false.
		/// </summary>
		public bool storeItem(PhysicalEntity item, SlotType slotType = SlotType.Count)
		{
			if (canStoreEntity(item.getPhysicalEntityType()))
			{
				if (!item.isActive())
				{
					throw new Exception("Trying to store inactive item: " + item.getName());
				}
				if (mPhysicalEntitySaveState.SlotStorage.addItem(item, slotType))
				{
					item.deactivate();
					onInventoryUpdated();
					return true;
				}
			}
			return false;
		}

		public bool transferItemTo(PhysicalEntity entity, PhysicalEntity item, SlotType slotType = SlotType.Count)
		{
			// Moves an item directly from this storage into another entity's storage without
			// reactivating it. Removal happens before the add, and a refused add then throws. Both
			// entities get onInventoryUpdated.
			if (entity.canStoreEntity(item.getPhysicalEntityType()))
			{
				if (item.isLocked())
				{
					throw new Exception("Trying to extract locked resource: " + item + ", to " + entity);
				}
				if (mPhysicalEntitySaveState.SlotStorage.removeItem(item))
				{
					if (!entity.mPhysicalEntitySaveState.SlotStorage.addItem(item, slotType))
					{
						throw new Exception("Failed to add " + item.getName() + " to " + entity.getName());
					}
					else
					{
						// The item stays inactive, so setPosition writes to its saved transform;
						// on extraction it will appear near the receiver's targeting position.
						item.setPosition(entity.getTargetingPosition());
					}

                    onInventoryUpdated();
					entity.onInventoryUpdated();
					return true;
				}
			}
			return false;
		}

		public void storeAllResources(PhysicalEntity storage, SlotType slotType = SlotType.Resource)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				int slotCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
				for (int i = 0; i < slotCount; i++)
				{
					Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
					// SlotType.Count acts as a wildcard that selects every slot.
					if (slot.getSlotType() == slotType || slotType == SlotType.Count)
					{
						for (int j = 0; j < slot.getAmount(); j++)
						{
							if (transferItemTo(storage, slot.getEntity(j)))
							{
								// A successful transfer removes the entity from the slot and
								// shifts later entries down, so index j is revisited; a refused
								// item is skipped and the loop moves on.
								j--;
							}
						}
					}
				}
			}
		}

		public void storeAllResources(PhysicalEntity storage, EntityFlags entityFlags)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				int slotCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
				for (int i = 0; i < slotCount; i++)
				{
					Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
					for (int j = 0; j < slot.getAmount(); j++)
					{
						PhysicalEntity item = slot.getEntity(j);
						if (item.hasAnyFlag(entityFlags))
						{
							if (!transferItemTo(storage, item))
							{
								// This overload stops at the first refused transfer, unlike the
								// slot-type overload, which keeps trying the rest.
								return;
							}
							j--;
						}
					}
				}
			}
		}

		public void dropAllItems(List<PhysicalEntity> list = null)
		{
			dropItems(SlotType.Count, EntityFlags.None, list);
		}

		/// <summary>
		/// SlotType.Count selects every slot and EntityFlags.None selects every entity type; a slot
		/// whose entity type is null is skipped when flags are given. Each dropped entity is
		/// appended to list when one is supplied.
		/// </summary>
		public void dropItems(SlotType slotType = SlotType.Count, EntityFlags flags = EntityFlags.None, List<PhysicalEntity> list = null)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				int slotCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
				for (int i = 0; i < slotCount; i++)
				{
					Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
					if (slot.getSlotType() == slotType || slotType == SlotType.Count)
					{
						EntityType entityType = slot.getEntityType();
						if (flags == EntityFlags.None || (entityType != null && entityType.hasAnyFlag(flags)))
						{
							// extractItem removes the entity from the slot, so index 0 is read
							// until the slot empties; a failed extract throws instead of looping
							// forever.
							while (slot.getAmount() > 0)
							{
								PhysicalEntity resource = slot.getEntity(0);
								extractItem(resource);
								if (list != null)
								{
									list.Add(resource);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Picks up a resource either from the structure holding it or from the ground if it is
		/// active in the world; a resource held by any other non-structure container gives false.
		/// </summary>
		public bool loadResourceFromStructureOrGround(Resource resource, SlotType slotType = SlotType.Count)
		{
			Structure structure = resource.getParentStructure();
			if (structure != null)
			{
				return structure.transferItemTo(this, resource, slotType);
			}
			else if (resource.isActive())
			{
				return storeItem(resource, slotType);
			}

			return false;
		}

		public virtual void onInventoryUpdated()
		{
			
		}

		public int getContainedAmount(PhysicalEntityType entityType)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.countOfType(entityType);
			}
			return 0;
		}
        public int getContainedAmountWithLockedState(ResourceType resourceType, bool locked)
        {
            if (mPhysicalEntitySaveState.SlotStorage != null)
            {
                return mPhysicalEntitySaveState.SlotStorage.countOfTypeWithLockedState(resourceType, locked);
            }
            return 0;
        }
        public EntityAmounts findLockedStateResources(bool lockedState)
        {
            if (mPhysicalEntitySaveState.SlotStorage != null)
            {
                return mPhysicalEntitySaveState.SlotStorage.findLockedStateResources(lockedState);
            }
            return null;
        }

		public int getSpaceLeft(PhysicalEntityType entityType)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.countSpaceLeft(entityType);
			}
			return 0;
		}

        public bool containsAnyLockedEntities()
        {
            if (mPhysicalEntitySaveState.SlotStorage != null)
            {
                return mPhysicalEntitySaveState.SlotStorage.containsAnyLockedEntities();
            }
            return false;
        }

		/// <summary>
		/// Exact slot type match only; SlotType.Count is not a wildcard here, unlike in dropItems.
		/// </summary>
		public bool isCarrying(SlotType slotType)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				int slotCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
				for (int i = 0; i < slotCount; i++)
				{
					Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
					if (slot.getSlotType() == slotType && slot.getAmount() > 0)
					{
						return true;
					}
				}
			}
			return false;
		}

		public Resource findTool(ResourceAttribute attribute, bool freeOnly = false)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.findTool(attribute, freeOnly);
			}
			return null;
		}

		public ResourceType findToolType(ResourceAttribute attribute)
		{
			Resource tool = findTool(attribute);
			return tool != null ? tool.getResourceType() : null;
		}

		public bool hasTool(ResourceAttribute attribute, bool freeOnly = false)
		{
			return findTool(attribute, freeOnly) != null;
		}

		public virtual bool canStoreEntity(PhysicalEntityType entityType)
		{
			return isOperational() && mPhysicalEntitySaveState.SlotStorage != null && mPhysicalEntitySaveState.SlotStorage.canStoreEntity(entityType);
		}

		public bool anySpaceLeft(SlotType slotType = SlotType.Resource)
		{
			return mPhysicalEntitySaveState.SlotStorage != null && mPhysicalEntitySaveState.SlotStorage.anySpaceLeft(slotType);
		}

		public bool anyEmptySlots(SlotType slotType = SlotType.Resource)
		{
			return mPhysicalEntitySaveState.SlotStorage != null && mPhysicalEntitySaveState.SlotStorage.anyEmptySlots(slotType);
		}

		public bool hasResourceSpace(PhysicalEntityType entityTypeToStore)
		{
			return mPhysicalEntitySaveState.SlotStorage != null && mPhysicalEntitySaveState.SlotStorage.hasResourceSpace(entityTypeToStore);
		}

		public int countEmptySlots(SlotType slotType)
		{
			return mPhysicalEntitySaveState.SlotStorage != null ? mPhysicalEntitySaveState.SlotStorage.countEmptySlots(slotType) : 0;
		}

		public float calculateSlotFillRatio(SlotType slotType)
		{
			return mPhysicalEntitySaveState.SlotStorage != null ? mPhysicalEntitySaveState.SlotStorage.calculateSlotFillRatio(slotType) : 0;
		}

		public int countResources()
		{
			return mPhysicalEntitySaveState.SlotStorage != null ? mPhysicalEntitySaveState.SlotStorage.countResources() : 0;
		}

		/// <summary>
		/// Looks first for the first non-empty resource slot whose type is not VeryHeavy. Failing
		/// that, it asks the first attached Transport and, for humans only, the first attached
		/// Animal; that answer is returned even if it is null.
		/// </summary>
		public ResourceType getStoreableResource()
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				int slotCount = mPhysicalEntitySaveState.SlotStorage.getSlotCount();
				for (int i = 0; i < slotCount; i++)
				{
					Slot slot = mPhysicalEntitySaveState.SlotStorage.getSlot(i);
					if (slot.getSlotType() == SlotType.Resource && slot.getAmount() > 0 && !slot.getEntityType().hasAnyFlag(EntityFlags.VeryHeavy))
					{
						// The slot's entity type is assumed to be a ResourceType for resource
						// slots; any other type would make this cast throw.
						return (ResourceType)slot.getEntityType();
					}
				}
			}

			if (mPhysicalEntitySaveState.AttachedEntities != null)
			{
				for (int i = 0; i < mPhysicalEntitySaveState.AttachedEntities.Count; i++)
				{
					PhysicalEntity attached = mPhysicalEntitySaveState.AttachedEntities[i];
					Transport transport = attached as Transport;
					if (transport != null)
					{
						return transport.getStoreableResource();
					}
					else if (this is Human)
					{
						Animal animal = attached as Animal;
						if (animal != null)
						{
							return animal.getStoreableResource();
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Air entities hover 25 units above the floor. Floor-aligned entities keep their right
		/// vector and take forward = right x floorNormal, so they tilt with the slope. Others only
		/// get their height set.
		/// </summary>
		public void snapToFloor() 
		{
			Vector3 worldPos = getPosition();
			PhysicalEntityType entityType = getPhysicalEntityType();

			if (entityType.getEnvironmentType() == EnvironmentType.Air)
			{
				setPosition(GameUtil.floorPosition(worldPos) + Constants.Vector3Up * 25.0f);
			}
			else if (isAlignedToFloor())
			{
				Vector3 floorNormal;
				Vector3 right = getRotation() * Constants.Vector3Right;
				// setTransform dereferences mObject, so this branch needs an active entity.
				setTransform(GameUtil.floorPosition(worldPos, out floorNormal), Quaternion.LookRotation(Vector3.Cross(right, floorNormal)));
			}
			else
			{
				setPosition(GameUtil.floorPosition(worldPos));
			}
		}

		public virtual bool isAlignedToFloor()
		{
			return getEntityType().isAlignedToFloor();
		}


		public int countOfType(PhysicalEntityType entityType)
		{
			return mPhysicalEntitySaveState.SlotStorage == null ? 0 : mPhysicalEntitySaveState.SlotStorage.countOfType(entityType);
		}
        public int countOfType(EntityFlags entityFlags)
        {
            return mPhysicalEntitySaveState.SlotStorage == null ? 0 : mPhysicalEntitySaveState.SlotStorage.countOfType(entityFlags);
        }

		public bool containsAny<T>() where T : PhysicalEntityType
		{
			return mPhysicalEntitySaveState.SlotStorage == null ? false : mPhysicalEntitySaveState.SlotStorage.containsAny<T>();
		}

		public bool containsAny(EntityType entityType)
		{
			return mPhysicalEntitySaveState.SlotStorage == null ? false : mPhysicalEntitySaveState.SlotStorage.containsAny(entityType);
		}

		public bool containsAny(SlotType slotType)
		{
			return mPhysicalEntitySaveState.SlotStorage == null ? false : mPhysicalEntitySaveState.SlotStorage.containsAny(slotType);
		}

		/// <summary>
		/// Counts as containing when findOfType finds any entity matching the flags.
		/// </summary>
		public bool containsAny(EntityFlags flags)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.findOfType(flags) != null;
			}
			return false;
		}

		public bool containsUnfilledSlots(EntityType entityType)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.containsUnfilledSlots(entityType);
			}
			return false;
		}

		public virtual EntityAmounts getExtractableResources()
		{
			return null;
		}

		public virtual ResourceAttribute getExtractionTool()
		{
			return ResourceAttribute.Count;
		}

		public EnvironmentType getEnvironmentType()
		{
			return getPhysicalEntityType().getEnvironmentType();
		}

		/// <summary>
		/// Both overloads require an active entity; they write the GameObject directly and never
		/// the saved transform.
		/// </summary>
		public void setTransform(Vector3 position, Vector3 forward)
		{
			mObject.transform.localPosition = position;
			mObject.transform.localRotation = Quaternion.LookRotation(forward);
		}

		public void setTransform(Vector3 position, Quaternion rotation)
		{
			mObject.transform.localPosition = position;
			mObject.transform.localRotation = rotation;
		}

		/// <summary>
		/// Works in both states: the live object when active, the saved transform when not, so it
		/// is safe on stored items.
		/// </summary>
		public void setPosition(Vector3 position)
		{
			if (mObject != null)
			{
				mObject.transform.localPosition = position;
			}
			else
			{
				mPhysicalEntitySaveState.Transform.setPosition(position);
			}
		}

		public void setUp(Vector3 up)
		{
			mObject.transform.up = up;
		}

		public void setRendererPosition(Vector3 position)
		{
			// Sets a world position on the renderer child only, offsetting the visual from the
			// root that holds the gameplay position.
			mRendererObject.transform.position = position;
		}

		public virtual bool isOperational()
		{
			return true;
		}

		/*
		 * Game update:
		 */
		public override void update(float timeStep)
		{
			base.update(timeStep);
			if (mAnimationPlayer != null)
			{
				mAnimationPlayer.update(timeStep);
			}
		}

		/// <summary>
		/// Ticks only refresh the warning sign and prune targeters; per-frame animation runs in
		/// update.
		/// </summary>
		public override void tick(float timeStep)
		{
			updateWarningSigns();
			updateTargeters();
		}

		/// <summary>
		/// Runs only for active entities that have stats. The sign model is rebuilt whenever the
		/// computed sign or its colour changes, and it is removed when markers are hidden because
		/// the sign is then treated as WarningSign.Count.
		/// </summary>
		private void updateWarningSigns()
		{
			if (isActive() && mPhysicalEntitySaveState.Stats != null)
			{
				Color color = Constants.ColorWhite;
				WarningSign warningSign = calculateWarningSign(ref color);
				// Alpha is always forced to 0.9 before comparing, so a colour that differs only in
				// alpha does not cause a rebuild.
				color.a = 0.9f;

				if (!EntityManager.CurrentInstance.shouldShowMarkers())
				{
					warningSign = WarningSign.Count;
				}

				if (warningSign != mCurrentSign || color != mCurrentSignColor)
				{						
					GameObject.Destroy(mCurrentSignObject);
					GameObject.Destroy(mCurrentSignMaterial);

					if (warningSign != WarningSign.Count) 
					{
						// Parented to mObject, so the sign moves with the entity and is destroyed
						// with it in destroyObject.
						mCurrentSignObject = UnityEngine.Object.Instantiate(GlobalResources.getModel(GlobalModel.WarningSign), getSignPosition(), Quaternion.identity, mObject.transform);
						mCurrentSignObject.name = "Warning Sign " + warningSign;
						Util.setLayerRecursive(mCurrentSignObject, GameConstants.BillboardMarkersLayerIndex);

						mCurrentSignMaterial = mCurrentSignObject.GetComponentInChildren<Renderer>().material;
						mCurrentSignMaterial.mainTexture = GlobalResources.getWarningSign(warningSign);
						mCurrentSignMaterial.SetFloat(YOffset, 0);
						mCurrentSignMaterial.color = color;
						mCurrentSignMaterial.name = "Warning Sign Material " + warningSign;
					}

					mCurrentSign = warningSign;
				}
				// Records the colour so the next tick compares against it; when the sign did not
				// change it also recolours the existing material.
				if (color != mCurrentSignColor)
				{
					mCurrentSignColor = color;
					if (mCurrentSignMaterial != null)
					{
						mCurrentSignMaterial.color = mCurrentSignColor;
					}
				}
			}
		}

		/// <summary>
		/// Shader property id looked up once and shared by all instances.
		/// </summary>
		private static readonly int YOffset = Shader.PropertyToID("_YOffset");
		private Color mCurrentSignColor;
		/// <summary>
		/// WarningSign.Count means no sign is shown; deactivate resets to it so a sign is rebuilt
		/// after reactivation.
		/// </summary>
		private WarningSign mCurrentSign = WarningSign.Count;
		private GameObject mCurrentSignObject;
		private Material mCurrentSignMaterial;

		/// <summary>
		/// The base class never shows a sign; subclasses return a sign and may change the colour
		/// passed by reference.
		/// </summary>
		protected virtual WarningSign calculateWarningSign(ref Color color)
		{
			return WarningSign.Count;
		}

		/// <summary>
		/// Removes at most one null or dead targeter per call, because the loop breaks after the
		/// first removal; since tick calls this, several stale entries are cleared over several
		/// ticks.
		/// </summary>
		public void updateTargeters()
		{
			if (mPhysicalEntitySaveState.Targeters != null)
			{
				for (int i = mPhysicalEntitySaveState.Targeters.Count, j = 0; j < i; j++)
				{
					Being being = mPhysicalEntitySaveState.Targeters[j];
					if (being == null || being.isDead())
					{
						mPhysicalEntitySaveState.Targeters.removeAt(j);
						i--;
						j--;
						break;
					}
				}
			}
		}

		public void setContainer(Slot slot)
		{
			mPhysicalEntitySaveState.Container = new SlotRef(slot);
		}

		public Slot getContainer()
		{
			return mPhysicalEntitySaveState.Container.Value;
		}

		public void addTargeter(Being targeter)
		{
			if (mPhysicalEntitySaveState.Targeters == null)
			{
				mPhysicalEntitySaveState.Targeters = new EntityList<Being>();
			}
			mPhysicalEntitySaveState.Targeters.add(targeter);
		}

		/// <summary>
		/// Removes only the first matching entry; an entry added twice stays once.
		/// </summary>
		public void removeTargeter(Being targeter)
		{
			if (mPhysicalEntitySaveState.Targeters == null)
			{
				return;
			}
			for (int i = mPhysicalEntitySaveState.Targeters.Count, j = 0; j < i; j++)
			{
				if (mPhysicalEntitySaveState.Targeters[j] == targeter)
				{
					mPhysicalEntitySaveState.Targeters.removeAt(j);
					return;
				}
			}
		}

		public int getTargeterCount()
		{
			return mPhysicalEntitySaveState.Targeters != null ? mPhysicalEntitySaveState.Targeters.Count : 0;
		}

		public Being getTargeter(int i)
		{
			return mPhysicalEntitySaveState.Targeters[i];
		}

		public Structure getParentStructure()
		{
			Slot slot = getContainer();
			// Null when the entity is not in a slot or the slot's parent is not a Structure.
			return slot != null ? slot.getParent() as Structure : null;
		}

		public PhysicalEntity getParent()
		{
			Slot slot = getContainer();
			return slot != null ? slot.getParent() : null;
		}

		public virtual SlotDefinition[] getSlotDefinitions()
		{
			PhysicalEntityType entityType = getPhysicalEntityType();
			return entityType != null && canHaveSlots() ? entityType.getSlots() : null;
		}

		public virtual float getSelectionRadius()
		{
			return 1.8f;
		}

		public virtual TerrainRef getWrappedTerrainEntity()
		{
			return null;
		}

		public virtual string getSelectionTooltip()
		{
			return getName();
		}

		public virtual bool isMobile()
		{
			return false;
		}

		/// <summary>
		/// Active entities use their largest horizontal half size; inactive ones, which have no
		/// bounding volume, fall back to 1.
		/// </summary>
		public virtual float getTargetDistance()
		{
			if (isActive())
			{
				return getMaxHalfSize();
			}
			return 1.0f;
		}

		public virtual DangerLevel getDangerLevel()
		{
			return DangerLevel.VeryLow;
		}

		public virtual bool canHaveSlots()
		{
			return true;
		}

		public virtual bool hasStat(StatType statType)
		{
			return true;
		}

		public virtual void onSelected()
		{
		}

		/*
		 * Attaching is a bilateral operation: if A is attached to B, then B is also attached to A
		 */

		public void attach(PhysicalEntity entity)
		{
			// Each side records the other; if either side rejects the link, the exception leaves
			// the call part way done.
			attachPrivate(entity);
			entity.attachPrivate(this);
		}

		private void attachPrivate(PhysicalEntity entity)
		{
			if (mPhysicalEntitySaveState.AttachedEntities == null)
			{
				mPhysicalEntitySaveState.AttachedEntities = new EntityList<PhysicalEntity>();
			}
			// The distance check compares positions with a limit of 20 units, and the count must
			// stay below the type's maximum attachment count.
			if (distance(entity) > 20.0f)
			{
				throw new Exception("Trying to attach entities that are too far from each other: " + this + " and " + entity);
			}
			if (mPhysicalEntitySaveState.AttachedEntities.Count >= getPhysicalEntityType().getMaxAttachments())
			{
				throw new Exception("Trying to attach too many things on " + this + ", trying to attach: " + entity);
			}
			mPhysicalEntitySaveState.AttachedEntities.add(entity);
		}

		public void detachAll()
		{
			if (mPhysicalEntitySaveState.AttachedEntities != null)
			{
				for (int i = 0; i < mPhysicalEntitySaveState.AttachedEntities.Count; i++)
				{
					// Each partner is told to drop this entity first, then the own list is cleared
					// at once instead of calling detachPrivate on itself.
					mPhysicalEntitySaveState.AttachedEntities[i].detachPrivate(this);
				}
				mPhysicalEntitySaveState.AttachedEntities.clear();
			}
		}

		public void detach(PhysicalEntity entity)
		{
			detachPrivate(entity);
			entity.detachPrivate(this);
		}

		private void detachPrivate(PhysicalEntity entity)
		{
			for (int i = 0; i < mPhysicalEntitySaveState.AttachedEntities.Count; i++)
			{
				PhysicalEntity attached = mPhysicalEntitySaveState.AttachedEntities[i];
				if (attached == entity)
				{
					mPhysicalEntitySaveState.AttachedEntities.removeAt(i);
					return;
				}
			}
			// A missing link is an error, so detach should only be called for entities known to be
			// attached.
			throw new Exception("Could not find entity to detach: " + entity + ", from entity: " + this);
		}

		/// <summary>
		/// Returns the first attachment only; entities with several attachments need
		/// getAttachmentCount and the list.
		/// </summary>
		public PhysicalEntity getAttachedEntity()
		{
			if (mPhysicalEntitySaveState.AttachedEntities != null && mPhysicalEntitySaveState.AttachedEntities.Count > 0)
			{
				return mPhysicalEntitySaveState.AttachedEntities[0];
			}
			return null;
		}

		public int getAttachmentCount()
		{
			return mPhysicalEntitySaveState.AttachedEntities == null ? 0 : mPhysicalEntitySaveState.AttachedEntities.Count;
		}

		/// <summary>
		/// Flags combine bitwise, so setting A then B leaves A|B; hasAnyStatusFlag is true when any
		/// requested bit is set.
		/// </summary>
		public void setStatusFlag(StatusFlags flag)
		{
			mPhysicalEntitySaveState.StatusFlags |= flag;
		}

		public void clearStatusFlag(StatusFlags flag)
		{
			mPhysicalEntitySaveState.StatusFlags &= ~flag;
		}

		public bool hasAnyStatusFlag(StatusFlags flag)
		{
			return (mPhysicalEntitySaveState.StatusFlags & flag) != 0;
		}

		/**
		 * Defense:
		 */
		public virtual float getMaxHealth()
		{
			return getPhysicalEntityType().getMaxHealth();
		}

		public virtual bool attackDamage(float damage, Being attacker)
		{
			throw new Exception("Physical entity has no attack damage function: " + getName());
		}

		public virtual bool isValidAttackTarget()
		{
			return !isDestroyed();
		}

		/// <summary>
		/// Checks run cheapest first. Inactive targets and targets over 100 units away are unseen.
		/// Entities within both min half sizes plus 3 always see each other: half sizes 1.0 and 0.5
		/// allow up to 4.5. Watchtowers on either side always see. Otherwise the navigation graph
		/// decides by line of sight between the two nodes.
		/// </summary>
		public bool canSee(PhysicalEntity physicalEntty)
		{
			if (!physicalEntty.isActive())
			{
				return false;
			}

			float distance = this.distance(physicalEntty);

			if (distance > 100.0f)
			{
				return false;
			}
			if (distance < physicalEntty.getMinHalfSize() + getMinHalfSize() + 3.0f)
			{
				return true;
			}

			if (hasAnyFlag(EntityFlags.Watchtower) || physicalEntty.hasAnyFlag(EntityFlags.Watchtower))
			{
				return true;
			}

			NavigationGraph navGraph = EntityManager.CurrentInstance.getNavigationGraph();

			return navGraph.lineOfSight(navGraph.getNode(getPosition()), navGraph.getNode(physicalEntty.getPosition()));
		}

		/*
		 * Repeat ContextActions
		 */
		public void setRepeatContextAction(ContextActionType repeatContextAction, bool value)
		{
			if (mPhysicalEntitySaveState.RepeatContextActions == null)
			{
				mPhysicalEntitySaveState.RepeatContextActions = new List<ContextActionType>();
			}

			List<ContextActionType> list = mPhysicalEntitySaveState.RepeatContextActions;
			// The list stays free of duplicates: adding an existing action or removing a missing
			// one does nothing.
			if (value)
			{
				if (!list.Contains(repeatContextAction))
				{
					list.Add(repeatContextAction);
				}
			}
			else
			{
				if (list.Contains(repeatContextAction))
				{
					list.Remove(repeatContextAction);
				}
			}
		}

		/// <summary>
		/// True when any stored repeat action appears in the given array.
		/// </summary>
		public bool anyRepeatContextActions(ContextActionType[] repeatContextActions)
		{
			if (mPhysicalEntitySaveState.RepeatContextActions != null)
			{
				for (int i = 0; i < mPhysicalEntitySaveState.RepeatContextActions.Count; i++)
				{
					if (Array.IndexOf(repeatContextActions, mPhysicalEntitySaveState.RepeatContextActions[i]) != -1)
					{
						return true;
					}
				}
			}
			return false;
		}

		public bool isRepeatContextAction(ContextActionType repeatContextAction)
		{
			return mPhysicalEntitySaveState.RepeatContextActions != null && mPhysicalEntitySaveState.RepeatContextActions.Contains(repeatContextAction);
		}

		public void clearRepeatContextActions()
		{
			// Setting null instead of clearing is fine because every reader treats a null list as
			// empty.
			mPhysicalEntitySaveState.RepeatContextActions = null;
		}

		public virtual bool isConcealed()
		{
			return false;
		}

		public virtual void onSpawn()
		{

		}

		/// <summary>
		/// Uses the first MeshFilter under the root object and wraps its local mesh bounds with the
		/// root transform; with no MeshFilter the entity has no bounding volume and the size
		/// queries throw.
		/// </summary>
		public virtual OrientedVolume calculateBoundingVolume()
		{
			MeshFilter filter = getGameObject().GetComponentInChildren<MeshFilter>();
			if (filter != null)
			{
				BoundingBox bounds = new BoundingBox(filter.sharedMesh.bounds);
				return new OrientedVolume(getGameObject().transform, bounds);
			}

			return null;
		}

		public bool intersectsRay(Ray ray)
		{
			float distance = 0.0f;
			return intersectsRay(ray, out distance);
		}

		/// <summary>
		/// Without a bounding volume there is no hit, and distance is reported as 0.
		/// </summary>
		public bool intersectsRay(Ray ray, out float distance)
		{
			if (mBoundingVolume != null)
			{
				return mBoundingVolume.intersectsRay(ray, out distance);
			}
			distance = 0.0f;
			return false;
		}

		public OrientedVolume getBoundingVolume()
		{
			return mBoundingVolume;
		}

		public virtual bool isSimilar(PhysicalEntity physicalEntity)
		{
			return mSaveState.EntityType.Value == physicalEntity.getEntityType();
		}

		public virtual SfxDefinition3D getHitVoice()
		{
			return null;
		}

		public bool isAllowedStoreEntity(EntityType entityType)
		{
			if (mPhysicalEntitySaveState.SlotStorage != null)
			{
				return mPhysicalEntitySaveState.SlotStorage.isAllowedEntity(entityType);
			}
			return false;
		}

		/// <summary>
		/// Throws when the entity has no SlotStorage, unlike isAllowedStoreEntity, which returns
		/// false.
		/// </summary>
		public void setAllowedStoreEntity(EntityType entityType, bool value)
		{
			mPhysicalEntitySaveState.SlotStorage.setAllowedEntity(entityType, value);
		}

		/// <summary>
		/// Computed on first call and cached in mGameplaySize. With scaled size (2, 1, 3), centre y
		/// 1.2 and position y 0.2, the height is 1.2 - 0.2 + 0.5 = 1.5, giving (2, 1.5, 3) for most
		/// entities and (3, 1.5, 2) for beings, whose x and z are swapped. Humans get a fixed 0.75
		/// footprint and height scaled x plus 0.5.
		/// </summary>
		public Vector3 getGameplaySize()
		{
			if (mGameplaySize == null)
			{
				if (mBoundingVolume != null)
				{
					Vector3 scaledSize = Vector3.Scale(mBoundingVolume.getSize(), mBoundingVolume.getScale());
					
					if (this is Human)
					{
						mGameplaySize = new Vector3(0.75f, scaledSize.x + 0.5f, 0.75f);
					}
					else if (this is Being)
					{
						mGameplaySize = new Vector3(scaledSize.z, mBoundingVolume.getCenter().y - getPosition().y + scaledSize.y * 0.5f, scaledSize.x);
					}
					else
					{
						mGameplaySize = new Vector3(scaledSize.x, mBoundingVolume.getCenter().y - getPosition().y + scaledSize.y * 0.5f, scaledSize.z);
					}
				}
				else
				{
					// Called before any bounding volume exists, e.g. on an entity that was never
					// active, this throws and caches nothing.
					throw new Exception("Can not calculate gameplay size for entity: " + getName());
				}
			}
			return mGameplaySize.Value;
		}

		public float distance(PhysicalEntity other)
		{
			return Vector3.Distance(getPosition(), other.getPosition());
		}

		/// <summary>
		/// Ignores height: entities at (0,0,0) and (3,10,4) are 5 apart.
		/// </summary>
		public float flatDistance(PhysicalEntity other)
		{
			Vector3 delta = getPosition() - other.getPosition();
			delta.y = 0.0f;
			return delta.magnitude;
		}

		public void setNearestActiveNode(NavigationNode node)
		{
			if (node != null)
			{
				float dist = Vector3.Distance(node.getPosition(), getPosition());
				// A far node is only reported; it is still stored.
				if (dist > 20.0f)
				{
					ErrorManager.visualWarning(
						"Nearest node is very far from entity: (" + dist.ToString("n2") + "m) " + this +
						", entity position: " + getPosition() +
						", node position: " + node.getPosition() +
						", entity parent: " + getParent(), 120.0f);
				}
			}
			mNearestActiveNode = node;
		}

		public NavigationNode getNearestActiveNode()
		{
			return mNearestActiveNode;
		}

		public virtual bool shouldHavePriorityContextAction()
		{
			return false;
		}

		public void setHighPriority(bool highPriority)
		{
			mPhysicalEntitySaveState.HighPriority = highPriority;
		}

		public void refreshWarning()
		{
			updateWarningSigns();
		}

		public bool isHighPriority()
		{
			return mPhysicalEntitySaveState.HighPriority;
		}

		/// <summary>
		/// Only changes the flag; no GameObject is created or destroyed, so the caller must keep
		/// the object and the flag consistent.
		/// </summary>
		public void setManuallyActive(bool active)
		{
			mPhysicalEntitySaveState.Active = active;
		}

		public virtual bool isLocked()
		{
			return false;
		}

		public virtual bool canEmptySlots()
		{
			return false;
		}

		public virtual void onContainedResourceDecayed()
		{

		}

		public virtual void startRecycling()
		{

		}

		protected NavigationNode mNearestActiveNode;
		/// <summary>
		/// Cached by getGameplaySize from the bounding volume at the time of first use.
		/// </summary>
		protected Vector3? mGameplaySize;

		/// <summary>
		/// Set by createObject and cleared by destroyObject; null also when the model has no
		/// MeshFilter.
		/// </summary>
		protected OrientedVolume mBoundingVolume;
		/// <summary>
		/// Exists only while the entity is active and its type defines animations; all animation
		/// wrappers test it for null.
		/// </summary>
		protected AnimationPlayer mAnimationPlayer;

		// transient
		protected GameObject mObject;
		protected GameObject mRendererObject; // used for animations and visuals
	}
}

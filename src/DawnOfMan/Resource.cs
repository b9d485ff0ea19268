using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
/// <summary>
/// A stored or carried good whose Condition falls over time and through use; when it reaches zero
/// the resource is destroyed.
/// </summary>
public class Resource : PhysicalEntity
{
	private Stat           mCondition;
	private ResourceSaveState mResourceSaveState = new ResourceSaveState();

	public class ResourceSaveState
	{
		public bool  Cooked;
		public bool  Indestructible;
		public bool  Locked;
		public float UnstoredTime;
	}

	public Resource()
	{
		mCondition = addStat(StatType.Condition, Icon.Condition);
		
		mPhysicalEntitySaveState.DerivedState = mResourceSaveState;
	}

	public ResourceType getResourceType()
	{
		return (ResourceType) mSaveState.EntityType.Value;
	}
	
	public Stat getCondition()
	{
		return mCondition;
	}

	public override void tick(float timeStep)
	{
		base.tick(timeStep);

		// Contained resources follow their parent's position and navigation node, so targeting and
		// messages use the carrier's location.
		PhysicalEntity parent = getParent();

		if (parent is not null)
		{
			mNearestActiveNode = parent.getNearestActiveNode();
			setPosition(parent.getPosition());
		}

		if (shouldDecay())
		{
			ResourceType resourceType = getResourceType();
			float decayTime = resourceType.getDecayTime();
			Slot slot = mPhysicalEntitySaveState.Container.Value;
		
			if (slot is not null)
			{
				// The container slot scales the decay time, so a factor of 2 halves the decay
				// rate.
				decayTime *= slot.getDurabilityFactor();
			}

			// Each tick removes timeStep / decayTime of condition. With a decay time of 100 and a
			// step of 1, a full resource is gone after 100 ticks.
			if (mCondition.decay(timeStep / decayTime))
			{
				if (hasAnyFlag(EntityFlags.Edible))
				{
					MessageLog.CurrentInstance.add(StringList.get("message_resource_decay", getName()),
					                               GlobalResources.getIcon(Icon.Decay), getIcon(),
					                               getPosition(), MessageFlags.Condensable | MessageFlags.ColoredTexture);
				}

				// The parent is told only after this entity has been destroyed, so it sees the
				// updated contents.
				EntityManager.CurrentInstance.destroyPhysicalEntity(this);

				if (parent is not null)
				{
					parent.onContainedResourceDecayed();
				}
			}
		}

		if (isCurrentlyUnstored())
		{
			mResourceSaveState.UnstoredTime += timeStep;
		}
		else
		{
			mResourceSaveState.UnstoredTime = 0.0f;
		}
	}

	/// <summary>
	/// Decay is skipped for locked resources, for types with a decay time of zero (which also
	/// avoids dividing by zero in tick), for clothing on a human with NoOutfitChange, and for any
	/// tool held by a human.
	/// </summary>
	public bool shouldDecay()
	{
		if (isLocked())
		{
			return false;
		}
		
		if (getResourceType().getDecayTime() == 0.0f)
		{
			return false; // Resources with 0.0 decay time are not affected by it.
		}

		Human human = getParent() as Human;

		if (human is not null &&
		    hasAnyFlag(EntityFlags.Clothing) &&
		    human.hasAnyBehaviorFlag(BehaviorFlags.NoOutfitChange))
		{
			return false; // We won't degrade our newly crafted Clothing if we are, for example, working...
		}

		if (human is not null &&
		    hasAnyFlag(EntityFlags.Tool))
		{
			return false; // We won't degrade our newly crafted Tools if we are, for example, working...
		}

		return true;
	}

	public override GuiLayout getTooltipLayout()
	{
		GuiGridLayout rootLayout = new GuiGridLayout(1);
		
		rootLayout.setOuterMargin(GuiConstants.getMargin());

		GuiGridLayout gridLayout = new GuiGridLayout(1);

		gridLayout.setMargin(0.0f);
		
		GuiGridLayout layout = new GuiGridLayout(-1);
	
		layout.setMargin(0.0f);
		
		layout.add(new GuiImage(GlobalResources.getIcon(mCondition.getIcon()), GuiElementSize.VerySmall));
		layout.add(new GuiSpacing(GuiConstants.getMargin() * 0.5f, 1.0f));
		layout.add(new GuiBar(mCondition.getName(), mCondition.getValue, mCondition.getColor,
		                      GuiElementSize.Small, GuiFlags.CenterVertically));
		
		gridLayout.add(layout);
		rootLayout.add(gridLayout);
		
		return rootLayout;
	}

	/// <summary>
	/// Decides whether workers may take this resource. Anything already targeted is never free.
	/// Very heavy items are free only when attached to a working transport that needs attachments.
	/// Inside a structure, storage always releases the item; locked items, fodder or drink in a
	/// structure that holds animals, and crafting inputs the structure requires are kept.
	/// </summary>
	public bool isFree()
	{
		if (getTargeterCount() > 0)
		{
			return false;
		}
		
		if (hasAnyFlag(EntityFlags.VeryHeavy))
		{
			Transport transport = getParent() as Transport;
			
			return transport is not null && transport.isOperational() && transport.needsAttachments();
		}

		if (isActive())
		{
			return true;
		}
		
		Structure structure = getParentStructure();

		if (structure is not null)
		{
			if (structure.hasAnyFlag(EntityFlags.Storage))
			{
				return true;
			}
			
			if (mResourceSaveState.Locked)
			{
				return false;
			}
			
			if (hasAnyFlag(EntityFlags.Drink | EntityFlags.HerbivoreEdible) && structure.containsAny<AnimalType>())
			{
				return false;
			}
			
			if (structure.isRequiredForCrafting(getResourceType()))
			{
				return false;
			}
			
			return true;
		}

		return false;
	}

	/// <summary>
	/// Counts resources lying loose, or held in a structure that is neither storage nor shelter and
	/// does not need them for crafting. This feeds UnstoredTime, which restarts from zero once the
	/// resource is stored.
	/// </summary>
	public bool isCurrentlyUnstored()
	{
		if (isLocked())
		{
			return false;
		}
		
		if (isActive())
		{
			return true;
		}
		
		Structure structure = getParentStructure();

		if (structure is not null)
		{
			if (!structure.hasAnyFlag(EntityFlags.Storage | EntityFlags.Shelter) &&
			    !structure.isRequiredForCrafting(getResourceType()))
			{
				return true;
			}
		}

		return false;
	}

	public float getUnstoredTime()
	{
		return mResourceSaveState.UnstoredTime;
	}

	protected override void onActivate()
	{
		// Activation clears the lock, so a resource dropped into the world can decay and be taken
		// again.
		mResourceSaveState.Locked = false;
		mNearestActiveNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestActiveNode(getPosition());
	}

	protected override void onDeactivate()
	{
		// Used on deactivation, which assumes a parent exists.
		mNearestActiveNode = getParent().getNearestActiveNode();
	}

	public bool onUsage(int amount = 1)
	{
		// Indestructible resources never lose condition through use; otherwise the loss is usage
		// decay times the amount used.
		if (!mResourceSaveState.Indestructible &&
		    mCondition.decay(getResourceType().getUsageDecay() * amount))
		{
			EntityManager.CurrentInstance.destroyPhysicalEntity(this);
			
			return true;
		}

		return false;
	}

	public void setCooked()
	{
		mResourceSaveState.Cooked = true;
	}

	public bool isCooked()
	{
		return mResourceSaveState.Cooked;
	}

	public override List<ContextAction> getContextActions()
	{
		List<ContextAction> outActions = new List<ContextAction>();

		PhysicalEntityType outputType = getPhysicalEntityType().getUpgrade();

		if (outputType is not null)
		{
			ContextAction upgradeAction = new ContextAction(ContextActionType.PrepareForTransport);
			
			upgradeAction.setTargetEntityType(outputType);
			upgradeAction.setIcon(outputType.getIcon());

			outActions.Add(upgradeAction);
		}

		if (isActive())
		{
			outActions.Add(new ContextAction(ContextActionType.Recycle, GameAction.Remove));
		}

		return outActions;
	}
	
	public void setIndestructible(bool indestructuble)
	{
		mResourceSaveState.Indestructible = indestructuble;
	}

	public override Vector3 getTargetingPosition()
	{
		PhysicalEntity parent = getParent();

		if (parent is not null)
		{
			mNearestActiveNode = parent.getNearestActiveNode();
			setPosition(parent.getPosition());
		}

		if (hasAnyFlag(EntityFlags.VeryHeavy))
		{
			if (isActive())
			{
				// Very heavy items are approached at their front edge rather than their centre.
				return getPosition() + getDirection() * getMaxHalfSize();
			}
			
			if (parent is not null)
			{
				return getPosition() + parent.getDirection() * parent.getMaxHalfSize();
			}
			
			return getPosition();
		}

		if (parent is not null)
		{
			return parent.getTargetingPosition();
		}

		return base.getTargetingPosition();
	}

	public override float getTargetDistance()
	{
		if (hasAnyFlag(EntityFlags.VeryHeavy))
		{
			return 1.0f;
		}

		return base.getTargetDistance();
	}

	public override bool isMobile()
	{
		PhysicalEntity parent = getParent();

		if (parent is not null)
		{
			return parent.isMobile();
		}

		return false;
	}

	public void setLocked(bool locked)
	{
		mResourceSaveState.Locked = locked;
	}

	public override bool isLocked()
	{
		return mResourceSaveState.Locked;
	}
	
	public override bool hasColorIcon()
	{
		return true;
	}
	
	public override bool hasToUpdate()
	{
		return false;
	}

	public bool isTradeable()
	{
		if (!getResourceType().isTradeable())
		{
			return false;
		}

		// Items below 10% condition are never offered for trade.
		if (mCondition.getValue() < 0.1f)
		{
			return false;
		}

		if (!isFree())
		{
			return false;
		}

		Structure structure = getParentStructure();

		if (structure is null || !structure.hasAnyFlag(EntityFlags.Storage))
		{
			return false;
		}
		
		// This is checked last because destruction queued this tick still leaves the entity in its
		// storage structure.
		if (EntityManager.CurrentInstance.isPendingDestruction(this))
		{
			return false;
		}

		return true;
	}

	public override void startRecycling()
	{
		if (isActive())
		{
			EntityManager.CurrentInstance.destroyPhysicalEntity(this);
		}
	}
}
} // namespace DawnOfMan

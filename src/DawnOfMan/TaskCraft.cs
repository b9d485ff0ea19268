/*
 * Crafting task bound to a Structure and one of its craft recipes, with optional extra materials,
 * all kept in a derived save state. It is valid only while the recipe and structure exist and the
 * structure is operational. Recipes that need labor are worked in the crafting state once ready.
 * Other recipes only need their materials delivered, as long as the structure has room for the
 * output. The priority group depends on whether the outputs are food and whether every output type
 * already exists in the world.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	
	public class TaskCraft : Task
	{
		private class CraftSaveState
		{
			public EntityRef<Structure> Structure;
			public CraftRecipeRef CraftRecipe;
			public EntityAmounts OptionalMaterials;
		};
		/// <summary>
		/// Assigned to DerivedState in the constructor, so it is saved with the base task state.
		/// </summary>
		private CraftSaveState mCraftSaveState = new CraftSaveState();

		public TaskCraft() : base()
		{
			mTaskSaveState.DerivedState = mCraftSaveState;
		}

		public void initState(int id, Structure structure, CraftRecipe craftRecipe, EntityAmounts optionalMaterials)
		{
			// The task position is the structure's position.
			initState(id, structure.getPosition());
			mCraftSaveState.Structure = new EntityRef<Structure>(structure);
			mCraftSaveState.CraftRecipe = new CraftRecipeRef(structure, craftRecipe);
			mCraftSaveState.OptionalMaterials = optionalMaterials;
		}

		public override bool update(float realTime, float gameTime)
		{
			CraftRecipe craftRecipe = getCraftRecipe();
			// Each early false skips base.update, so neither time nor performer cleanup advances
			// for that call.
			if (craftRecipe == null)
			{
				return false;
			}

			Structure structure = mCraftSaveState.Structure.Value;
			if (structure == null)
			{
				return false;
			}

			if (!structure.isOperational())
			{
				return false;
			}

			return base.update(realTime, gameTime);
		}

		public override void destroy()
		{
			base.destroy();
		}

		public override void init()
		{
			base.init();
		}

		public override BeingState createState()
		{
			CraftRecipe craftRecipe = getCraftRecipe();
			// A labor recipe that is ready gets actual crafting work. In every other case the
			// performer is left idle.
			if (craftRecipe.getRecipe().isLaborRequired() && craftRecipe.isReady())
			{
				return BeingStateCrafting.create(mCraftSaveState.Structure.Value, getCraftRecipe());
			}
			else
			{
				return BeingStateIdle.create();
			}
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getIcon(Icon.Tools);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.Tools);
		}

		public override bool isTargetting(TaskTarget taskTarget)
		{
			return taskTarget.getEntity() == mCraftSaveState.Structure.Value;
		}

		public override string getTargetDescription()
		{
			// Describes the target by the first output entry of the recipe.
			return getCraftRecipe().getRecipe().getOutputs().getEntry(0).getResourceType().getName();
		}

		public override Texture2D getTargetIcon()
		{
			return getCraftRecipe().getRecipe().getOutputs().getEntry(0).getResourceType().getIcon();
		}

		public override EntityAmounts getRequiredMaterials()
		{
			Structure structure = mCraftSaveState.Structure.Value;
			if (structure != null)
			{
				return structure.getPendingCraftingMaterials(getCraftRecipe());
			}
			return null;
		}

		public override EntityAmounts getOptionalMaterials()
		{
			return mCraftSaveState.OptionalMaterials;
		}

		public override PhysicalEntity getTargetEntity()
		{
			return mCraftSaveState.Structure.Value;
		}

		public override bool isDone()
		{
			// If the structure no longer holds the recipe, the task counts as done. Otherwise
			// labor recipes finish when crafted, and the rest finish once ready.
			if (mCraftSaveState.Structure.Value.hasCraftRecipe(mCraftSaveState.CraftRecipe.getId()))
			{
				CraftRecipe craftRecipe = getCraftRecipe();
				if (craftRecipe.getRecipe().isLaborRequired())
				{
					return craftRecipe.isDone();
				}
				return craftRecipe.isReady();
			}
			return true;
		}

		public override bool canBeAssigned()
		{
			if (!base.canBeAssigned())
			{
				return false;
			}
			CraftRecipe craftRecipe = getCraftRecipe();
			if (craftRecipe == null)
			{
				return false;
			}
			// Ready labor recipes skip the space check.
			if (craftRecipe.getRecipe().isLaborRequired() && craftRecipe.isReady())
			{
				return true;
			}
			Structure structure = mCraftSaveState.Structure.Value;
			if (structure == null)
			{
				return false;
			}
			Recipe recipe = craftRecipe.getRecipe();
			int freeSpace = structure.calculatePredictedFreeSpace();
			int requiredSpace = recipe.calculateRequiredSpace();
			int craftableItems = structure.countReadyRecipeItems(recipe);
			// The output must fit. For example, free space 2 plus 1 ready item covers a required
			// space of 3.
			return freeSpace + craftableItems >= requiredSpace;
		}

		public CraftRecipe getCraftRecipe()
		{
			return mCraftSaveState.CraftRecipe.Value;
		}

		public override MaterialPurpose getMaterialPurpose()
		{
			return MaterialPurpose.Craft;
		}

		public override string ToString()
		{
			return "Task Craft: " + mCraftSaveState.CraftRecipe.Value.getRecipe().getName();
		}

		public override TaskIndicator getTaskIndicator()
		{
			return TaskIndicator.None;
		}

		public override bool isChildDoable()
		{
			// Children may only take recipes that need no labor.
			return !mCraftSaveState.CraftRecipe.Value.getRecipe().isLaborRequired();
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			CraftRecipe craftRecipe = getCraftRecipe();
			if (craftRecipe != null)
			{
				bool food = false;
				// Starts true and is cleared when any output type currently has an entity count of
				// zero.
				bool anyNeeded = true;
				EntityAmounts outputs = craftRecipe.getRecipe().getOutputs();

				if (outputs.hasAnyWithFlags(EntityFlags.Food))
				{
					food = true;
				}

				for (int i = outputs.getEntryCount(), j = 0; j < i; j++)
				{
					if (EntityManager.CurrentInstance.getEntityCount(outputs.getEntry(j).getResourceType()) == 0)
					{
						anyNeeded = false;
					}
				}
				
				// Food where some output type is missing gives HighPriority. Food where all output
				// types exist gives ProcessFood. Non-food where some output type is missing gives
				// CraftPriority. Everything else falls to Craft.
				if (food)
				{
					if (anyNeeded)
					{
						return TaskPriorityGroup.ProcessFood;
					}
					else
					{
						return TaskPriorityGroup.HighPriority;
					}
				}
				if (!anyNeeded)
				{
					return TaskPriorityGroup.CraftPriority;
				}
			}
			return TaskPriorityGroup.Craft;
		}

		public override bool canFinalize(Human human)
		{
			if (!base.canFinalize(human))
			{
				return false;
			}
			CraftRecipe craftRecipe = getCraftRecipe();
			if (craftRecipe != null)
			{
				// Finalizing is allowed only between ready and done.
				return craftRecipe.isReady() && !craftRecipe.isDone();
			}
			return false;
		}

		public override ResourceType getPriorityResource()
		{
			CraftRecipe craftRecipe = getCraftRecipe();
			if (craftRecipe != null)
			{
				Recipe recipe = craftRecipe.getRecipe();
				// Only a recipe with exactly one input names a priority resource.
				if (recipe.getInputs().getEntryCount() == 1)
				{
					return recipe.getInputs().getEntry(0).getResourceType();
				}
			}

			return null;
		}
	}
}

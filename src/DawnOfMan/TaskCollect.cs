/*
 * Collection task on a tree, referenced through a TaskTerrain's terrain ref cast to TreeRef. Tasks
 * are refused on busy trees. init lifts the marker above the tree model and picks which gameplay
 * parameters apply. The task stays valid while the tree exists, still has resources, and the
 * current season matches those parameters. An optional Plant reference is passed to the collecting
 * state.
 */
using System;

using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class TaskCollect : TaskTerrain
	{
		private class CollectSaveState
		{
			public EntityRef<Plant> Plant = new EntityRef<Plant>();
		};
		/// <summary>
		/// Not part of the saved state. init recomputes it, so init must run before createState or
		/// update use it.
		/// </summary>
		GameplayParameters mParameters;

		private CollectSaveState mCollectSaveState = new CollectSaveState();

		public TaskCollect() : base()
		{
			// Registers the collect state with the terrain save state, so the plant reference is
			// serialized with the task.
			mTerrainSaveState.DerivedDtate = mCollectSaveState;
		}

		public override void initState(int id, TerrainRef terrainRef)
		{
			TreeRef treeRef = (TreeRef)(object)terrainRef;
			if (treeRef.isBusy())
			{
				throw new Exception("Trying to add collect task on busy tree: " + getTree());
			}
			base.initState(id, terrainRef);
		}

		public override void init()
		{
			base.init();

			TreeRef treeRef = getTree();
			TreePrototypeParameters parameters = TerrainManager.CurrentInstance.getTreePrototype(treeRef);
			Renderer renderer = parameters.Prefab.GetComponentInChildren<Renderer>();
			// Extents are half sizes, so doubling the y extent lifts the marker by the full height
			// of the prefab's renderer bounds.
			mObject.transform.position = mTaskSaveState.Position + Constants.Vector3Up * renderer.bounds.extents.y * 2;
			
			TreeModel treeModel = TerrainManager.CurrentInstance.getTreeModel(getTree().getTreePrototypeIndex());
			TreePrototypeParameters paremeters = TerrainManager.CurrentInstance.getTreePrototype(treeModel.getIndex());
			// Uses the primary parameters when their production mode is Collection, and the
			// secondary ones otherwise.
			mParameters = (paremeters.GameplayParameters.ProductionMode == ProductionMode.Collection) ? paremeters.GameplayParameters : paremeters.SecondaryGameplayParameters;
		}

		public override BeingState createState()
		{
			return BeingStateCollecting.create(getTree(), mCollectSaveState.Plant.Value, mParameters);
		}

		public override RequiredEmptySlots getRequiredEmptySlots()
		{
			return RequiredEmptySlots.Any;
		}

		public override Texture2D getMarker()
		{
			return GlobalResources.getTaskMarker(TaskMarker.Collect);
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getTaskIcon(TaskMarker.Collect);
		}

		public override bool isDone()
		{
			TreeRef treeRef = getTree();
			return TerrainManager.CurrentInstance.treeIsRemoved(treeRef) || !TerrainManager.CurrentInstance.treeHasResources(treeRef);
		}

		public override string getTargetDescription()
		{
			return TerrainManager.CurrentInstance.getTreePrototype(getTree()).getLocalizedName();
		}

		public override Texture2D getTargetIcon()
		{
			return TerrainManager.CurrentInstance.getTreePrototype(getTree()).getIcon();
		}

		public override bool update(float realTime, float gameTime)
		{
			if (!base.update(realTime, gameTime))
			{
				return false;
			}

			TreeRef treeRef = getTree();
			if (TerrainManager.CurrentInstance.treeIsRemoved(treeRef) || !TerrainManager.CurrentInstance.treeHasResources(treeRef))
			{
				return false;
			}

			// Outside the matching season, update reports false even though the tree still has
			// resources.
			return mParameters.SeasonalAvailability == SeasonManager.CurrentInstance.getSeasonId();
		}

		private TreeRef getTree()
		{
			return (TreeRef)(object)mTerrainSaveState.TerrainRef;
		}

		public override bool isChildDoable()
		{
			return true;
		}

		public override TaskPriorityGroup getPriorityGroup()
		{
			return TaskPriorityGroup.CollectFood;
		}

		public override float getTargetDistance(Human human)
		{
			return 2.0f;
		}

		public void setPlant(Plant plant)
		{
			mCollectSaveState.Plant.Value = plant;
		}
	}
}

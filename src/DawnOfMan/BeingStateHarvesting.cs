/*
 * Harvests a tree through the shared tree-action base, using a 75-second action, the tool's speed
 * and the tree's seasonal availability. While the tree still stands and the season matches, tick
 * drains a little morale and defers to the base timer. When onTreeActionDone runs, the tree is
 * harvested, the resources are placed and the harvesting tool is used once.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
	public class BeingStateHarvesting : BeingStateTreeAction {
		private const float TaskSearchDistance = 30.0f;

		public BeingStateHarvesting() {
		}

		public static BeingStateHarvesting create(TreeRef treeRef, GameplayParameters gameplayParameters) {
			BeingStateHarvesting stateHarvesting = new BeingStateHarvesting();
			stateHarvesting.initState(treeRef, 75.0f, gameplayParameters);
			return stateHarvesting;
		}

		public override void onInit() {
			mBeing.playAnimation(AnimationType.Harvesting, WrapMode.Loop);
		}

		public override void onFirstInit() {
			Human human = (Human)mBeing;
			// Tool speed is stored in the base save state, where the base tick can use it.
			mTreeActionSaveState.SpeedFactor = human.getToolSpeedFactor(ResourceAttribute.Harvesting);
			
			// This requires a harvesting tool to be present, because findTool's result is used
			// directly.
			mBeing.setActiveProp(human.findTool(ResourceAttribute.Harvesting, false).getResourceType(), null, null);
		}

		public override void tick(float timeStep) {
			if (canHarvest()) {
				Human human = (Human)mBeing;
				// A decay of 0.1 is spread over 75 seconds, so one full unscaled action costs 0.1
				// morale.
				human.getMorale().decay(timeStep * 0.1f / 75.0f);
				base.tick(timeStep);
			} else {
				mBeing.setIdle();
			}
		}
		
		public override void onTreeActionDone() {
			if (canHarvest()) {
				TransientSingleton<TerrainManager>.CurrentInstance.harvestTree(mTreeActionSaveState.Tree);
				
				Task task = TransientSingleton<TaskManager>.CurrentInstance.findNearestUnassignedTask<TaskHarvest>(mBeing.getPosition());
				// If another unassigned harvest task lies within 30 units, the resources drop at
				// the tree for pickup; otherwise they go straight to the human.
				if (task != null && Vector3.Distance(task.getPosition(),  mBeing.getPosition()) < TaskSearchDistance) {
					TransientSingleton<EntityManager>.CurrentInstance.generateEntities(mTreeActionSaveState.ProducedResources, mTreeActionSaveState.Tree.getPosition(), GenerationFlags.None);
				} else {
					TransientSingleton<EntityManager>.CurrentInstance.generateEntities(mTreeActionSaveState.ProducedResources, mBeing, GenerationFlags.None);
				}

				Resource resource = mBeing.findTool(ResourceAttribute.Harvesting, false);
				if (resource != null) {
					resource.onUsage(1);
				}		
			}
			// Idle and deselection happen even when the tree or season check failed.
			mBeing.setIdle();
			TransientSingleton<Selection>.CurrentInstance.deselect(mTreeActionSaveState.Tree);
		}

		public override bool isHarvesting() {
			return true;
		}

		private bool canHarvest() {
			return !TransientSingleton<TerrainManager>.CurrentInstance.treeIsRemoved(mTreeActionSaveState.Tree)
				&& mTreeActionSaveState.GameplayParameters.SeasonalAvailability == TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId();
		}
	}
}

/*
 * Keeps a human at a plant, holding the planting prop and looping the planting animation, until
 * the plant is fully planted; it then places a terrain tree and idles. Each tick decays morale and
 * advances the planting progress, and the state also ends if the plant no longer resolves or
 * nutrition, hydration or temperature is critical.
 */
using MeldeMex;
using UnityEngine;
using SaveState = MeldeMex.GameSerializer.SaveState;

namespace DawnOfMan
{
	public class BeingStatePlanting : BeingState
	{
		private class PlantingSaveState
		{
			public float Time = 0;
			public EntityRef<Plant> Plant;
		}

		private PlantingSaveState mPlantingSaveState = new PlantingSaveState();

		public BeingStatePlanting()
		{
			mSaveState.DerivedState = mPlantingSaveState;
		}

		public static BeingStatePlanting create(Plant plant)
		{
			BeingStatePlanting beingStatePlanting = new BeingStatePlanting();
			beingStatePlanting.initState(plant);
			return beingStatePlanting;
		}

		public void initState(Plant plant)
		{
			mPlantingSaveState.Plant = new EntityRef<Plant>(plant);
		}

		public override void onInit()
		{
			mBeing.setActiveProp(TransientSingleton<EntityTypeConstants>.CurrentInstance.getPlantingProp(), null, null);
			mBeing.playAnimation(AnimationType.Planting, WrapMode.Loop);
		}

		public override void onFirstInit()
		{
			base.onFirstInit();
			mBeing.resetWanderTime();
		}

		public override void tick(float timeStep)
		{
			Human human = (Human) mBeing;
			// Planting drains morale by timeStep/500.
			human.getMorale().decay(timeStep / 500f);

			mPlantingSaveState.Time += timeStep;
			Plant plant = mPlantingSaveState.Plant.Value;
			if (plant != null)
			{
				// Progress grows by timeStep/50; once increasePlantingProgress returns true, a
				// tree is placed at the plant with a random angle from 0 to 2π, and the plant
				// records it.
				if (plant.increasePlantingProgress(timeStep / 50f))
				{
					TreeRef treeRef = TransientSingleton<TerrainManager>.CurrentInstance.plantTree(plant.getPosition(), plant.getPlantType().getTreePrototypeIndex(), 0f, Singleton<RandomGenerator>.Instance.range(0f, Mathf.PI * 2f));
					plant.setPlanted(treeRef);
					mBeing.setIdle(AnimationType.Count);
				}
				else if (mBeing.getNutrition().isCritical() || mBeing.getHydration().isCritical() || mBeing.getTemperature().isCritical())
				{
					mBeing.setIdle(AnimationType.Count);
				}
			}
			else
			{
				mBeing.setIdle(AnimationType.Count);
			}
		}

		public override PhysicalEntity getTargetEntity()
		{
			return mPlantingSaveState.Plant.Value;
		}

		public override bool isPlanting()
		{
			return true;
		}
	}
}

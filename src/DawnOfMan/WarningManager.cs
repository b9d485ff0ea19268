/*
 * Cycles through sixteen settlement checks and runs one every 3.75 seconds of ticked time while
 * enabled. A failed check posts a warning to the message log. tick accumulates time, runs
 * checkAlert for mNext, then advances the index and wraps at WarningCount, so each check repeats
 * every 60 seconds (16 × 3.75). Only the enabled flag is serialized; the timer and the check index
 * are not part of the saved state.
 */
using UnityEngine;
using MeldeMex;
using System.Collections.Generic;

namespace DawnOfMan {

public class WarningManager : TransientSingleton<WarningManager>, SelfSerializable {

	public WarningManager () { }

	/// <summary>
	/// The strict greater-than fires a check on the first tick after 3.75 s has passed. The
	/// leftover time is dropped by resetting to zero instead of subtracting, so even a large time
	/// step runs at most one check per tick.
	/// </summary>
	public void tick (float timeStep) {
		if (mSaveState.Enabled) {
			mTime += timeStep;
			if (mTime > Time) {
				checkAlert (mNext);
				mTime = 0;
				mNext = (mNext + 1) % WarningCount;
			}
		}
	}

	/// <summary>
	/// Each case index is one check, and indices outside 0–15 do nothing. A warning is posted again
	/// on every cycle in which its condition still holds.
	/// </summary>
	private void checkAlert (int index) {
		EntityManager entityManager = EntityManager.CurrentInstance;

		switch (index) {
		case 0:
		    // Out of food?
			int residentCount = entityManager.getResidentCount ();
		    // The check is skipped when there are no residents. Low food means fewer than one food
		    // item per four residents: with 10 residents, 2 items gives 8 < 10 and a warning,
		    // while 3 items gives 12 and none.
		    if (residentCount > 0) {
			    int foodCount = entityManager.countEntitiesWithFlags<Resource> (EntityFlags.Cookable | EntityFlags.Edible);
				if (foodCount == 0) {
					showWarning (StringList.get ("warning_no_food"), GlobalResources.getIcon (Icon.Food), "foods");
				} else if (foodCount * 4 < residentCount) {
					showWarning (StringList.get ("warning_low_food"), GlobalResources.getIcon (Icon.Food), "foods");
				}
			}
			break;
		case 1:
		    // No storage slots?
		    if (entityManager.getEntityCount<Structure> () > 0 && !entityManager.anyStorageSlots ()) {
				showWarning (StringList.get ("warning_no_storage"), GlobalResources.getIcon (Icon.Storage), "resource_decay");
			}
			break;
		case 2:
		    // Out of tools
			Resident residentInNeedOfTool = entityManager.findToolLessResident ();
			if (residentInNeedOfTool != null) {
				showWarning (StringList.get ("warning_no_tools"), GlobalResources.getIcon (Icon.Tools), "category_tool");
			}
			break;
		case 3:
			// Cold outfits
			if (SeasonManager.CurrentInstance.getTemperature () < 15.0f) {
				// Below 15 degrees, the outfits with warmth level 2 in stock plus those the craft
				// queue is predicted to produce must cover every resident.
				EntityAmounts predictedProduction = CraftQueue.calculatePredictedProduction ();
				int warmOutfits = EntityManager.CurrentInstance.getResourceCount (ResourceAttribute.Warmth, 2) + predictedProduction.getResourceCount (ResourceAttribute.Warmth, 2);
				if (warmOutfits < EntityManager.CurrentInstance.getResidentCount ()) {
					showWarning (StringList.get ("warning_no_warm_outfits"), GlobalResources.getIcon (Icon.ClothingWarm), "category_clothing");
				}
			}
		    break;
		case 4:
			// Warm outfits
			if (SeasonManager.CurrentInstance.getTemperature () > 15.0f && KnowledgeManager.CurrentInstance.getEra () >= Era.CopperAge) {
				// Above 15 degrees and from the Copper Age on, level-1 warmth outfits are checked
				// the same way. At exactly 15 degrees neither outfit check fires.
				EntityAmounts predictedProduction = CraftQueue.calculatePredictedProduction ();
				int lightOutfits = EntityManager.CurrentInstance.getResourceCount (ResourceAttribute.Warmth, 1) + predictedProduction.getResourceCount (ResourceAttribute.Warmth, 1);
				if (lightOutfits < EntityManager.CurrentInstance.getResidentCount ()) {
					showWarning (StringList.get ("warning_no_light_outfits"), GlobalResources.getIcon (Icon.ClothingLight), "category_clothing");
				}
			}
		    break;
		case 5:
		    // No fuel?
		    if (SeasonManager.CurrentInstance.getTemperature () < 15.0f && !entityManager.anyFuel ()) {
		  	    showWarning (StringList.get ("warning_no_fuel"), GlobalResources.getIcon (Icon.Fuel), "fuel");
		   }
		    break;
		case 6:
		    // No stables?
			EntityType stablesType = EntityTypeConstants.CurrentInstance.getStablesType ();
			// Warns when more sheltering animals exist than the animal capacity. The stables type
			// is fetched only for its icon.
			if (entityManager.getShelteringAnimalCount () > entityManager.getAnimalCapacity ()) {
				showWarning (StringList.get ("warning_no_stables"), stablesType.getIcon (), "farming");
			}
			break;
		case 7:
			// No fishing tools?
			if (!entityManager.anyResourcesWithAttibute (ResourceAttribute.Fishing)) {
				showWarning (StringList.get ("warning_no_fishing_tools"), GlobalResources.getCategoryIcon (SubCategory.Fishing), "category_tool");
			}
			break;
		case 8:
			// No harvesting tools?
			if (KnowledgeManager.CurrentInstance.getEra () >= Era.Neolithic) {
				List<Resource> harvestingTools = EntityManager.CurrentInstance.getAttributeResources (ResourceAttribute.Harvesting);
				if (harvestingTools == null || harvestingTools.Count == 0) {
					showWarning (StringList.get ("warning_no_harvesting_tools"), GlobalResources.getCategoryIcon (SubCategory.Sickle), "category_tool");
				} else {
					// Not enough harvesting tools?
					int residents = entityManager.getResidentCount ();
					int plants = entityManager.getPlantCount ();
					// The low-tools warning needs both residents and plants to exceed five per
					// tool. With 2 tools, 12 residents and 8 plants, 10 < 12 holds but 10 < 8
					// fails, so there is no warning.
					if (harvestingTools.Count * 5 < residents && harvestingTools.Count * 5 < plants) {
						showWarning (StringList.get ("warning_low_harvesting_tools"), GlobalResources.getCategoryIcon (SubCategory.Sickle), "category_tool");
					}
				}
			}
			break;
		case 9:
		    // No mining tools?
			if (TaskManager.CurrentInstance.anyTask<TaskMine> () || TaskManager.CurrentInstance.anyTask<TaskMineUnderground> ()) {
				// Picks are checked only while a surface or underground mining task exists.
				if (!entityManager.anyResourcesWithAttibute (ResourceAttribute.Mining)) {
					showWarning (StringList.get ("warning_no_picks"), GlobalResources.getCategoryIcon (SubCategory.Pick), "category_tool");
				}
			}
			break;
		case 10:
		    // No flint?
			if (KnowledgeManager.CurrentInstance.getEra () <= Era.Neolithic) {
				// Flint is checked only up to and including the Neolithic era.
				EntityType flintType = EntityTypeConstants.CurrentInstance.getFlintType ();
				if (entityManager.getEntityCount (flintType) == 0) {
					showWarning (StringList.get ("warning_no_flint"), flintType.getIcon (), "flint", MessageFlags.ColoredTexture);
				}
			}
			break;
		case 11:
		    // No straw?
			if (TerrainManager.CurrentInstance.getSeasonDefinition ().ReducedFauna) {
				EntityType strawType = EntityTypeConstants.CurrentInstance.getStrawType ();
				// Straw here and water in case 15 are checked only for seasons flagged
				// ReducedFauna, and only when sheltering animals exist.
				if (entityManager.getEntityCount (strawType) == 0 && entityManager.getShelteringAnimalCount () > 0) {
					showWarning (StringList.get ("warning_no_straw"), strawType.getIcon (), "farming", MessageFlags.ColoredTexture);
				}
			}
			break;
		case 12:
		    // No knives?
			List<Resource> knives = EntityManager.CurrentInstance.getAttributeResources (ResourceAttribute.Butchering);
			if (knives == null || knives.Count == 0) {
				showWarning (StringList.get ("warning_no_knives"), GlobalResources.getCategoryIcon (SubCategory.Knife), "category_tool");
			} else {
				// Not enough knives?
				int butchers = EntityManager.CurrentInstance.getResidentCount ();
				// Knives and hunting tools share the one-tool-per-five-residents ratio, counting
				// every resident. For example, 3 knives with 16 residents gives 15 < 16, so a
				// warning is posted.
				if (knives.Count * 5 < butchers) {
					showWarning (StringList.get ("warning_low_knives"), GlobalResources.getCategoryIcon (SubCategory.Knife), "category_tool");
				}
			}
			break;
		case 13:
			// No hunting tools?
			List<Resource> huntingTools = EntityManager.CurrentInstance.getAttributeResources (ResourceAttribute.Hunting);
			if (huntingTools == null || huntingTools.Count == 0) {
				showWarning (StringList.get ("warning_no_hunting_tools"), GlobalResources.getCategoryIcon (SubCategory.Spear), "category_tool");
			} else {
				// Not enough hunting tools?
				int hunters = entityManager.getResidentCount ();
				if (huntingTools.Count * 5 < hunters) {
					showWarning (StringList.get ("warning_low_hunting_tools"), GlobalResources.getCategoryIcon (SubCategory.Spear), "category_tool");
				}
			}
		    break;
		case 14:
			// High work load?
			if (TaskManager.CurrentInstance.getWorkLoad () > 1.5f && entityManager.getResidentCount () > 15) {
				// Needs both a workload above 1.5 and more than 15 residents, so settlements of 15
				// or fewer never get this warning.
				showWarning (StringList.get ("warning_high_workload"), GlobalResources.getIcon (Icon.Tasks), "workload");
			}
			break;
		case 15:
			// No water?
			if (TerrainManager.CurrentInstance.getSeasonDefinition ().ReducedFauna) {
				EntityType waterType = EntityTypeConstants.CurrentInstance.getWaterType ();
				if (entityManager.getEntityCount (waterType) == 0 && entityManager.getShelteringAnimalCount () > 0) {
					showWarning (StringList.get ("warning_no_water"), waterType.getIcon (), "farming", MessageFlags.ColoredTexture);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Every warning carries MessageFlags.Warning. Callers OR in extra flags such as ColoredTexture
	/// for icons taken from entity types, and target is passed to the log unchanged.
	/// </summary>
	private void showWarning (string text, Texture2D icon, string target, MessageFlags flags = MessageFlags.None) {
		MessageLog.CurrentInstance.add (text, icon, target, MessageFlags.Warning | flags);
	}

	public void serialize (Serializer serializer, SerializerState serializerState) {
		serializer.serialize (mSaveState, serializerState);
	}

	public void deserialize (Deserializer deserializer, DeserializerState deserializerState) {
		deserializer.deserialize (mSaveState, deserializerState);
	}

	/// <summary>
	/// Toggles only the saved flag. While disabled, tick neither accumulates time nor advances the
	/// index, so checks resume from the same index when re-enabled.
	/// </summary>
	public void setEnabled (bool enabled) {
		mSaveState.Enabled = enabled;
	}

	public class State {

		public bool Enabled = true;

	}

	private State mSaveState = new State ();

	/// <summary>
	/// Seconds accumulated since the last check ran.
	/// </summary>
	private float mTime;
	/// <summary>
	/// Index of the next check to run, kept within 0..WarningCount-1 by the modulo in tick.
	/// </summary>
	private int mNext;

	// Time between each warning check
	private const float Time = 3.75f;
	// Count of distinct warning checks
	private const int WarningCount = 16;

}

}

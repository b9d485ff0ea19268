using UnityEngine;
using MeldeMex;
using System.Collections.Generic;
using System;

namespace DawnOfMan {

public class WorkAreaTypeBank : WorkAreaType {

	public WorkAreaTypeBank (string id, string resourceTypeId, string requiredTechId = null) : base (id, getResourceTaskType (resourceTypeId), resourceTypeId, requiredTechId) { }

	/// <summary>
	/// Returns null when every bank in range is already targeted by a task; exhausted is never set
	/// to true here.
	/// </summary>
	public override Task createTask (Vector3 position, float radius, out bool exhausted) {
		exhausted = false;
        List<BankRef> banks = findBanks (position, radius);
        if (banks != null) {
			EntityComparer comparer = new EntityComparer (position);
			// The closest bank to the village is tried first, so new work clusters near storage.
			banks.Sort (comparer.villageDistance);

            int count = banks.Count;
            TaskManager taskManager = TaskManager.CurrentInstance;
			for (int i = 0; i < count; i++) {
                // The first untargeted bank is used, so each bank carries at most one task from
                // this area at a time.
                if (!taskManager.anyTasksTargeting (new TaskTarget (banks [i]))) {
                    return createTask (banks [i]);
                }
            }
        }
        return null;
	}

	/// <summary>
	/// Runs during base construction, so only the three resource ids handled here can build this
	/// type; any other throws.
	/// </summary>
	private static Type getResourceTaskType (string resourceTypeId) {
		TaskManager taskManager = TaskManager.CurrentInstance;
		// Note that there is no specific "fish for water" work area.
		if (resourceTypeId == "raw_fish") {
			return typeof(TaskFish);
		}
		if (resourceTypeId == "mud") {
			return typeof(TaskExtractMud);
		}
		if (resourceTypeId == "water") {
			return typeof(TaskExtractWater);
		}
		throw new GameException("Unknown resource ID for work bank area: " + resourceTypeId);
    }

	private Task createTask (BankRef bank) {
		// Cheap hack: assume that this task type creates task for a single source resource type.
		string resourceId = mTargetResourceTypes [0].getId ();
		TaskManager taskManager = TaskManager.CurrentInstance;
		// Note that there is no specific "fish for water" work area.
		if (resourceId == "raw_fish") {
         	return taskManager.createTerrainTask<TaskFish> (bank);
		}
		if (resourceId == "mud") {
         	return taskManager.createTerrainTask<TaskExtractMud> (bank);
		}
		if (resourceId == "water") {
         	return taskManager.createTaskExtractWater (null, bank);
		}
		throw new GameException("Unknown resource ID for work bank area: " + resourceId);
    }

    private List<BankRef> findBanks (Vector3 position, float radius) {
		// Cheap hack: assume that this task type creates task for a single source resource type.
		string resourceTypeId = mTargetResourceTypes [0].getId ();
		TaskManager taskManager = TaskManager.CurrentInstance;
		BankManager bankManager = BankManager.CurrentInstance;
		// Note that there is no specific "fish for water" work area.
		if (resourceTypeId == "raw_fish") {
			return bankManager.findFishableBanks (position, radius);
		}
		if (resourceTypeId == "mud") {
			return bankManager.findMudBanks (position, radius);
		}
		if (resourceTypeId == "water") {
			return bankManager.findWaterBanks (position, radius);
		}

		throw new GameException("Unknown resource ID for work bank area: " + resourceTypeId);
	}

	public override bool isValidLocation (Vector3 position, float radius) {
		// Checks banks of any kind in range, unlike findBanks, so a location can be valid yet give
		// createTask nothing to target.
		List<BankRef> banks = BankManager.CurrentInstance.findBanks (position, radius, null);
        return banks != null && banks.Count > 0;
	}

	public override TerrainRef[] getTerrainRefs (Vector3 position, float radius) {
		return convertToTerrainRefs (BankManager.CurrentInstance.findBanks (position, radius, null));
	}

}

}

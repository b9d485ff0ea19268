/*
 * Stores one scenario's progress in the profile: its id, the mode it was completed in and the
 * milestones unlocked.
 */
using System.Collections.Generic;

namespace DawnOfMan
{
	internal class ScenarioData
	{
		public string ScenarioId;
		/// <summary>
		/// Starts at GameModeType.Count until completeScenario records a mode.
		/// </summary>
		public GameModeType CompletedMode = GameModeType.Count;
		public List<MilestoneData> Milestones;

		public ScenarioData()
		{
		}
		
		public ScenarioData(string scenarioId)
		{
			ScenarioId = scenarioId;
			Milestones = new List<MilestoneData>();
		}

		public MilestoneData findMilestoneData(string id)
		{
			// Milestones is null after the parameterless constructor, so both lookups check for
			// it.
			if (Milestones != null) {
				for (int i = 0; i < Milestones.Count; ++i) {
					if (Milestones[i].Id == id) {
						return Milestones[i];
					}
				}
			}

			return null;
		}

		public bool isUnlocked(string id, GameModeType gameModeType)
		{
			if (Milestones != null) {
				for (int i = 0; i < Milestones.Count; ++i) {
					// A milestone unlocked at a mode at or above the requested one counts as
					// unlocked.
					if (Milestones[i].Id == id && Milestones[i].GameModeType >= gameModeType) {
						return true;
					}
				}
			}

			return false;
		}
	}
}

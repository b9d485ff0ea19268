/*
 * Scenario metadata for listing and selection: category, unlock requirements, milestone ids,
 * locations, loading screens and allowed options. load resolves the id through
 * Scenario.getScenarioPath and deserializes the file into this object. Category defaults to
 * Community here, while Scenario.State defaults to Challenge.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
    public class MilestoneMetadata
    {
        public string Id;
    }

    public class ScenarioMetadata
	{
        public string GroupId = null;
        public ScenarioCategory Category = ScenarioCategory.Community;
        public string RelativePath;

        public int RequiredMilestones = 0;
        public string RequiredScenario = null;

        public MilestoneMetadata[] Milestones;
        public bool HardcoreModeAllowed = false;
        public bool CustomSettlementNameAllowed = true;

        public ScenarioLocation[] Locations;
        public string[] LoadingScreens = null;
        public bool ShowCompletionIcon = false;

        public ScenarioAvailability Available;

        public ScenarioMetadata()
        {
        }

        public void load(string id)
        {
            string relativeFilePath = Scenario.getScenarioPath(id);
            // An unresolved id throws instead of leaving this object with its default values.
            if (relativeFilePath == null)
                throw new Exception("Could not find scenario: " + id);

            Deserializer d = new Deserializer(relativeFilePath, "events");
            // events are skipped here because the scenario list does not need them
            d.deserialize(this);
            d.close();
        }
    }

}

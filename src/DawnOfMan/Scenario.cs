/*
 * Loads one scenario definition file into a private State object and serves its locations, goals,
 * milestones, events, disasters and starting conditions through accessors that assume load has
 * already run. load derives the id from the file name, fills State through a Deserializer, stores
 * the chosen location index and hands environment, size and location to the terrain manager. The
 * static helpers turn an id into a path by trying the tutorial, then the scenario list, then
 * filesystem folders: the files folder's Scenarios subfolder plus workshop item folders, each
 * scanned one level deep.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    /// <summary>
    /// The message names the current Scenario's id, so a current instance must exist; before load
    /// sets mId, the id part concatenates as an empty string.
    /// </summary>
    internal class ScenarioDefinitionError : Error
    {
        public ScenarioDefinitionError(string message) : base("Error in scenario definition: " + TransientSingleton<Scenario>.CurrentInstance.getId() + "\n" + message)
        {

        }
    }

    public class Scenario : TransientSingleton<Scenario>
    {
        public static readonly string DefaultLoadingScreen = "loading_screen_default";


        /// <summary>
        /// Field initializers are the values State holds before deserialization fills it.
        /// </summary>
        private class State
        {
            public string GroupId = null;
            public ScenarioCategory Category = ScenarioCategory.Challenge;
            public bool ShowCompletionIcon = false;
            public int RequiredMilestones = 0;
            public bool HardcoreModeAllowed = false;

            public ScenarioLocation[] Locations = null;
            public int Size = 4;
            public ScenarioDisaster[] Disasters = null;

            public StartingConditions StartingConditions = new StartingConditions();

            public Milestone[] Milestones = null;

            public Goal[] Goals = null;

            public ScenarioEvent[] Events;

            /// <summary>
            /// load overwrites this with the caller's index after deserialization, so a value read
            /// from the file does not survive.
            /// </summary>
            public int LocationIndex = 0;

            public ScenarioAvailability Available = ScenarioAvailability.Soon;
        }

        private Vector3 mStartLocation;
        private State mState;
        private string mId;
        public Scenario()
        {
            mState = new State();
        }


        // public load(path: string)
        // Purpose: load scenario
        // Arguments:
        //  - path: path of scenario to load
        //  - locationIndex: a valid index into Locations[] which hints at the
        //                   location that the player has chosen to use
        public void load(string path, int locationIndex)
        {
            // Example: "Scenarios/Foo.scn.xml" becomes "Foo" via getScenarioIdFromPath before the
            // lower-case conversion.
            mId = Util.camelCaseToLowerCase(getScenarioIdFromPath(path));

            Deserializer deserializer = new Deserializer(path);
            // Action and condition types are registered on this deserializer before it reads
            // mState, whose events contain actions and conditions.
            ScenarioAction.addAllToDeserializer(deserializer);
            LogicalCondition.addAllToDeserializer(deserializer);
            deserializer.deserialize(mState);
            deserializer.close();

            mState.LocationIndex = locationIndex;
            // There is no range or null check: a bad index or a file without Locations throws
            // here.
            ScenarioLocation location = mState.Locations[locationIndex];

            TransientSingleton<TerrainManager>.CurrentInstance.setScenarioParameters(EnvironmentsFolder + "/" + location.Environment, mState.Size, location);
        }

        // public Scenario.getScenarioIdFromPath(path: string): string
        // Purpose: given a path to a scenario file, this function distils it
        //          down to just the filename (no extension)
        // Arguments:
        //  - path: path of scenario
        // Notes: The generic .scn.xml extension is removed if present.
        private static string getScenarioIdFromPath(string path)
        {
            string scenarioId = System.IO.Path.GetFileNameWithoutExtension(path);
            // GetFileNameWithoutExtension strips only ".xml", so "Foo.scn.xml" gives "Foo.scn" and
            // the 4-character ".scn" is cut to "Foo"; "Foo.scn" is already "Foo" at this point.
            if (scenarioId.EndsWith(".scn"))
            {
                scenarioId = scenarioId.Substring(0, scenarioId.Length - 4);
            }
            return scenarioId;
        }

        public ScenarioLocation getLocation()
        {
            return mState.Locations[mState.LocationIndex];
        }

        public int getLocationIndex()
        {
            return mState.LocationIndex;
        }

        public ScenarioCategory getCategory()
        {
            return mState.Category;
        }

        public ScenarioEvent[] getEvents()
        {
            return mState.Events;
        }

        public Goal[] getGoals()
        {
            return mState.Goals;
        }

        public int getMilestoneCount()
        {
            // A missing Milestones array counts as zero, but getMilestone below indexes it without
            // that check.
            if (mState.Milestones != null)
                return mState.Milestones.Length;
            return 0;
        }

        public Milestone getMilestone(int i)
        {
            return mState.Milestones[i];
        }

        public string getId()
        {
            return mId;
        }

        public string getName()
        {
            return StringList.get("scenario_" + mId);
        }

        /// <summary>
        /// Linear search returning the first disaster whose type equals id, or null when none
        /// matches or the file defined no disasters.
        /// </summary>
        public ScenarioDisaster findDisaster(string id)
        {
            if (mState.Disasters != null)
            {
                var disasterCount = mState.Disasters.Length;
                for (int i = 0; i < disasterCount; i++)
                {
                    if (mState.Disasters[i].DisasterType == id)
                        return mState.Disasters[i];
                }
            }
            return null;
        }

        private const string EnvironmentsFolder = "Environments";
        public const string ScenarioPath = "Scenarios";
        public const string ScenarioListPath = "Scenarios/scenario_list";
        public static readonly string TutorialPath = "Scenarios/Tutorial/tutorial.scn";
        public static string getScenarioPath(string scenarioId)
        {
            if (scenarioId == "tutorial")
                return TutorialPath;
            // List entries are compared by the lower-cased file-name part and returned as
            // "Scenarios/<entry>.scn", a path relative to the scenario list rather than a
            // filesystem path.
            var scenarioSources = Deserializer.getPathList(ScenarioListPath);


            for (int i = 0; i < scenarioSources.Count; i++)
            {
                var scenarioPath = scenarioSources[i];
                var scenarioPathId = Util.camelCaseToLowerCase(System.IO.Path.GetFileName(scenarioPath));

                if (scenarioPathId == scenarioId)
                {
                    return ScenarioPath + "/" + scenarioPath + ".scn";
                }
            }
            var filesystemScenarioFolders = getFilesystemScenarioFolders();

            // look for files named scenarioId.scn.xml
            for (int i = 0; i < filesystemScenarioFolders.Count; i++)
            {
                var path = scanFilesystemFolderForScenario(filesystemScenarioFolders[i], scenarioId);
                if (path != null)
                    return path;
            }

            return null;
        }

        /// <summary>
        /// Files in folderPath are checked first, then each immediate subfolder is scanned with
        /// subfolders false, so the search reaches one level down; a missing folder yields null.
        /// The id is compared exactly against getScenarioIdFromPath, with no lower-casing.
        /// </summary>
        public static string scanFilesystemFolderForScenario(string folderPath, string scenarioId, bool subfolders = true)
        {
            if (System.IO.Directory.Exists(folderPath))
            {
                var foundFiles = System.IO.Directory.GetFiles(folderPath, "*.scn.xml");
                if (foundFiles != null)
                {
                    for (int j = 0; j < foundFiles.Length; j++)
                    {
                        if (getScenarioIdFromPath(foundFiles[j]) == scenarioId)
                        {
                            return foundFiles[j];
                        }
                    }
                }
                if (subfolders)
                {
                    var foundFolders = System.IO.Directory.GetDirectories(folderPath);
                    if (foundFolders != null)
                    {
                        for (int i = 0; i < foundFolders.Length; i++)
                        {
                            var path = scanFilesystemFolderForScenario(foundFolders[i], scenarioId, false);
                            if (path != null)
                                return path;
                        }
                    }
                }

            }
            return null;
        }


        /// <summary>
        /// Throws rather than returning -1 when no goal matches or Goals is null.
        /// </summary>
        public int findGoalIndex(string id)
        {
            if (mState.Goals != null)
            {
                var goalCount = mState.Goals.Length;
                for (int i = 0; i < goalCount; i++)
                {
                    if (mState.Goals[i].getId() == id)
                        return i;
                }
            }
            throw new Exception("Could not find goal with id: " + id);
        }

        public StartingConditions getStartingConditions()
        {
            return mState.StartingConditions;
        }

        public string getLocationName()
        {
            var locationId = mState.Locations[mState.LocationIndex].Id;
            // The location's Id doubles as the string-table key for its display name.
            return StringList.get(locationId);
        }

        public static List<string> getFilesystemScenarioFolders()
        {
            var folders = new List<string>();

            string scenarioPath = Util.getFilesFolder() + "/" + ScenarioPath;

            // The local Scenarios folder is added only if it exists, while workshop folders are
            // added unchecked; scanFilesystemFolderForScenario tolerates missing folders.
            if (System.IO.Directory.Exists(scenarioPath))
            {
                folders.Add(scenarioPath);
            }

            var workshopItems = GameApi.Instance.getWorkshopItems();
            if (workshopItems != null)
            {
                folders.AddRange(workshopItems);
            }

            return folders;
        }
    }
}

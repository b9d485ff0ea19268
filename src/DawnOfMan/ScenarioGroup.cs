/*
 * Holds scenario entries in named groups: each ScenarioInfo pairs a path with its metadata, and a
 * ScenarioGroup keeps an id plus an ordered list of them, which callers fill with addScenario and
 * then read by index from 0 to getScenarioCount() - 1.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    public class
    ScenarioInfo
    {
        string mPath;
        ScenarioMetadata mMetadata;


        public
        ScenarioInfo(string path, ScenarioMetadata metadata)
        {
            mPath = path;
            mMetadata = metadata;
        }
		
		
        public string
        getPath()
        {
            return mPath;
        }
		
        public ScenarioMetadata
        getMetadata()
        {
            return mMetadata;
        }

    }

    public class
    ScenarioGroup
    {
        string mGroupId;
        /// <summary>
        /// Kept in insertion order, with no duplicate or null check, so getScenario(i) returns the
        /// i-th added entry.
        /// </summary>
        List<ScenarioInfo> mScenarios = new List<ScenarioInfo>();

        public
        ScenarioGroup(string id)
        {
            mGroupId = id;
        }

        public string
        getGroupId()
        {
            return mGroupId;
        }

        public void
        addScenario(ScenarioInfo scenario)
        {
            mScenarios.Add(scenario);
        }

        public int
        getScenarioCount()
        {
            return mScenarios.Count;
        }

        public ScenarioInfo
        getScenario(int i)
        {
            return mScenarios[i];
        }
        
    }

}

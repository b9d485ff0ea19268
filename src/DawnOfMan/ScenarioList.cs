/*
 * Holds scenario entries read from a path; each load replaces the list with a freshly deserialized
 * one.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class ScenarioList
	{
        List<string> mScenarios;

        public ScenarioList()
        {
        }

        public void load(string path)
        {
            mScenarios = new List<string>();
            Deserializer.deserializePath(path, mScenarios);
        }
    }
}

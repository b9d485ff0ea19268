/*
 * One selectable location; Scenario.load joins Environment to the Environments folder, and Id
 * doubles as the display-name key.
 */
using System;

using UnityEngine;

namespace DawnOfMan
{
    public class ScenarioLocation
	{
        public string Id;
        public int Seed;
        public string Environment;
        public Vector2 MapLocation = Vector2.zero;
        public bool Island = false;
        public bool River = true;
        public int Lakes = -1;
        public Vector2 Position = MeldeMex.Constants.Vector2Zero;

    }

}

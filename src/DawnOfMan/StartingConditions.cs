/*
 * A plain data holder for a scenario's starting weather, wind, visual setup id and season id.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class StartingConditions
    {
        public Weather Weather;
        public Wind Wind;
        public string VisualSetupId;
        public string SeasonId;
    }
}

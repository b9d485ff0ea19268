using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that removes every location marker.
    /// </summary>
    public class ActionClearLocationMarkers : ScenarioAction
    {
        public override void run(Scenario scenario)
        {
            TransientSingleton<MarkerManager>.CurrentInstance.clearLocationMarkers();
        }
    }
}

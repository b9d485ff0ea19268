using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that removes every UI marker.
    /// </summary>
    public class ActionClearUiMarkers : ScenarioAction
    {
        public override void run(Scenario scenario)
        {
            TransientSingleton<MarkerManager>.CurrentInstance.clearUiMarkers();
        }
    }
}

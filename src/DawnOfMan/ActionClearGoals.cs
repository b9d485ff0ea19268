using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that removes every current goal and the goals hint.
    /// </summary>
    public class ActionClearGoals : ScenarioAction
    {
        public override void run(Scenario scenario)
        {
            TransientSingleton<GoalManager>.CurrentInstance.clearGoals();
        }
    }
}

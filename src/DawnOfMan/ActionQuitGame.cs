using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that asks the game to quit, as the quit dialog does.
    /// </summary>
    public class ActionQuitGame : ScenarioAction
    {
        public override void run(Scenario scenario)
        {
            TransientSingleton<GameGuiManager>.CurrentInstance.requestQuitGame();
        }
    }
}

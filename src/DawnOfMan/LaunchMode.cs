namespace DawnOfMan
{
/// <summary>
/// How a game starts: a new game, a saved game, or a scenario that comes with a save (.sav
/// beside its .scn).
/// </summary>
public enum LaunchMode
	{
	NewGame,
	LoadGame,
	NewSaveScenario
	};
}

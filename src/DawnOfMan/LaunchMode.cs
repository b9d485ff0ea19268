/*
 * Three launch modes, valued 0 to 2 in declaration order.
 */
namespace DawnOfMan
{
public enum                     LaunchMode
	{
	LoadGame,
	NewGame,
	NewSaveScenario
	};
}

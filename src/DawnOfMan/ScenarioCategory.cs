/*
 * Scenario categories; Count equals 4, the number of categories.
 */
namespace DawnOfMan
{
public enum                 ScenarioCategory
	{
	Freeplay,
	Challenge,
	Community,
	Development,

	Count
	};
}

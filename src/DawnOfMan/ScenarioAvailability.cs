/*
 * Whether a scenario is available now or soon.
 */
namespace DawnOfMan
{
public enum					ScenarioAvailability
	{
	Now,
	Soon
	};
}

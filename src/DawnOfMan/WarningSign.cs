/*
 * Warning sign kinds; Count equals 11, one per sign.
 */
namespace DawnOfMan
{
public enum WarningSign
    {
	Health,
	Nutrition,
	Hydration,
	Temperature,
    Morale,
    Rest,
	Infection,
	Disease,
	Tools,
	Trade,
	HighPriority,
    
	Count
    };
}

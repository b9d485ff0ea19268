/*
 * Ten stat types, with Count equal to 10 after them.
 */
namespace DawnOfMan
{
public enum StatType
    {
    Condition,
    Fuel,
    Health,
    Nutrition,
    Hydration,
    Rest,
    Temperature,
    Stamina,
    Morale,
    Production,

	Count
    };
}

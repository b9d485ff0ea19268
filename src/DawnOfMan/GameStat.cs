/*
 * Two tracked statistics, HumanBirths 0 and MigrantsArrived 1; Count is 2.
 */
namespace DawnOfMan
{
	public enum GameStat
	{
		HumanBirths,
		MigrantsArrived,
		Count
	}
}

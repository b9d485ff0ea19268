/*
 * Five weather kinds, with Sunny as zero; Count equals 5.
 */
namespace DawnOfMan
{
public enum                 Weather
    {
	Sunny,
	Rainy,
	Snowy,
	Storm,
	Blizzard,

	Count
    };
}

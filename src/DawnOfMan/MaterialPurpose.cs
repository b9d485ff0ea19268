/*
 * Purposes a material can be put to; Count equals 5.
 */
namespace DawnOfMan
{
public enum					MaterialPurpose
    {
	Fuel,
	Construction,
	Repair,
	KeepAnimals,
	Craft,

	Count
    };
}

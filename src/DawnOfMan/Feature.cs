/*
 * Five features numbered 0 to 4, Hints first; Count equals 5.
 */
namespace DawnOfMan
{
	public enum Feature
	{
		Hints,
		Warnings,
		Knowledge,
		TameableAnimalSpawn,
		TechConfirmMessages,
		Count
	}
}

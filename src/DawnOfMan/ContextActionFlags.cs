/*
 * Twenty option bits for context actions, each a distinct power of two from 1 to 524288, so values
 * combine with bitwise OR.
 */
namespace DawnOfMan
{
	public enum ContextActionFlags
	{
		None = 0,
		/// <summary>
		/// DirectAllowed and RequiresGrown together give 17, and each bit can be tested separately
		/// with AND.
		/// </summary>
		DirectAllowed = 1,
		RepeaterAllowed = 2,
		Hidden = 4,
		RequiresNotPlanted = 8,
		RequiresGrown = 16,
		RequiresDamaged = 32,
		RequiresResource = 64,
		RequiresFish = 128,
		RequiresMud = 256,
		RequiresAnimals = 512,
		RequiresYoungAnimal = 1024,
		RequiresPriority = 2048,
		RequiresAliveAnimal = 4096,
		RequiresExtractable = 8192,
		RequiresAdult = 16384,
		RequiresOperational = 32768,
		RequiresWildTreee = 65536,
		RequiresPlayerTeam = 131072,
		RequiresNotBusy = 262144,
		RequiresCuttable = 524288
	}
}

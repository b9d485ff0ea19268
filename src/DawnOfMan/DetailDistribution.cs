/*
 * Two detail distributions: Mountainside is 0 and Humid is 1.
 */
namespace DawnOfMan
{
	public enum DetailDistribution
	{
		Mountainside,
		Humid
	}
}

/*
 * Resource status, with Unknown as zero ahead of None, which is 1.
 */
namespace DawnOfMan
{
	public enum ResourceStatus
	{
		Unknown,
		None,
		Some,
		All
	}
}

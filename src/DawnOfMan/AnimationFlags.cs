/*
 * Animation options where None is 0 and RandomomizeStart is 1.
 */
namespace DawnOfMan
{
	public enum AnimationFlags
	{
		None,
		RandomomizeStart
	}
}

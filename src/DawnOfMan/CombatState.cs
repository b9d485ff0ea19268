/*
 * Three combat states, from None at 0 up to ExtremeTension at 2.
 */
namespace DawnOfMan
{
	public enum CombatState
	{
		None,
		Tension,
		ExtremeTension
	}
}

/*
 * Three states of a minable, from Available to MineBuilt.
 */
namespace DawnOfMan
{
public enum MinableState
	{
	Available,
	SurfaceExhausted,
	MineBuilt
	};
}

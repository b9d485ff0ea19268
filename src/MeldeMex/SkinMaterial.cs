/*
 * Two skin materials for lines; Count equals 2.
 */
namespace MeldeMex
{
public enum						SkinMaterial
	{
	ChartLine,
	ToggleLine,

	Count
	}
}

/*
 * Four teams, with Player first at zero; Count equals 4.
 */
namespace DawnOfMan
{
public enum                 Team
	{
	Player,
	Nature,
	Neutral,
	Hostile,

	Count
	};
}

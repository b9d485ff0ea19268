/*
 * Three wind strengths from calm to very windy; Count equals 3.
 */
namespace DawnOfMan
{
public enum                 Wind
	{
	Calm,
	Windy,
	VeryWindy,

	Count
    };
}

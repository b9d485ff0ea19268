/*
 * Two navigation color kinds; Count equals 2.
 */
namespace MeldeMex
{
public enum						NavigationColorType
	{
	Regular,
	Area,
	
	Count
	}
}

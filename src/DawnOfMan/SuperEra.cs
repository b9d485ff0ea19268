/*
 * Two broad eras, stone and metal; Count equals 2.
 */
namespace DawnOfMan
{
public enum                 SuperEra
	{
	StoneAge,
	MetalAge,

	Count
	};
}

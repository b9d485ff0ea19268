/*
 * Regular and snow texture sets; Count equals 2.
 */
namespace DawnOfMan
{
public enum					TextureSet
    {
	Regular,
	Snow,

	Count
	};
}

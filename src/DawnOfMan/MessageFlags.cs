/*
 * Combinable message flags, one bit each, from 1 to 256.
 */
using System;
namespace DawnOfMan
{
[Flags]
public enum			MessageFlags
	{
	None = 0,
	Negative = 1,
	Important = 2,
	Warning = 4,
	Hint = 8,
	Knowledge = 16,
	Era = 32,
	Condensable = 64,
	Unique = 128,
	ColoredTexture = 256,
	};
}

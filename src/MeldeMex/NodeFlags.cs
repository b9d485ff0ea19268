/*
 * Navigation node property bits, eight in all, combinable with bitwise OR.
 */
using System;

namespace MeldeMex
{
	[Flags]
	public enum NodeFlags
	{
		None = 0,
		Water = 1 << 0,
		ShallowWater = 1 << 1,
		EdiblePlant = 1 << 2,
		Accessible = 1 << 3,
		Structure = 1 << 4,
		SightBlocker = 1 << 5,
		Bridge = 1 << 6,
		AreaLimiter = 1 << 7,
	};
}

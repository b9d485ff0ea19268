/*
 * Pathing option bits; no member takes the value 2, and UnblockMode is 4.
 */
using System;

namespace MeldeMex
{
	[Flags]
	public enum					PathingFlags
	{
		None = 0,
		FastMode = 1 << 0,
		UnblockMode = 1 << 2,
		NoSwimming = 1 << 3
	}
}

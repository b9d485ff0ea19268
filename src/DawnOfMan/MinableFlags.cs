/*
 * Combinable flags for minables: four single bits, with None as zero.
 */
using System;
namespace DawnOfMan
{
[Flags]
public enum				MinableFlags
	{
	None            	= 0,    
	Selection3d       	= 1 << 0,
	Buildable           = 1 << 1,
	Deposit             = 1 << 2,
	NavCollision        = 1 << 3
    };
}

/*
 * Combinable movement flags; bits 3 and 4 are unassigned, so DontPursue is 32.
 */
using System;
namespace DawnOfMan
{
[Flags]
public enum             MoveFlags
{
	None                    	= 0,
	Sprint               		= 1<<0,
	Sneak                		= 1<<1,
	AbortWhenDehydrated     	= 1<<2,
	DontPursue           		= 1<<5,
	NoSwimming		        	= 1<<6,
	RandomizeAnimation		    = 1<<7
}
}

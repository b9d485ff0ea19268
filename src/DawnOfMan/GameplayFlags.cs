/*
 * Gameplay bit flags OneShotHunt 1, DisableFailureConditions 2 and AnimalControl 4 combine freely.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum GameplayFlags
	{
		None = 0,
		OneShotHunt = 1,
		DisableFailureConditions = 2,
		AnimalControl = 4
	}
}

/*
 * Event bit flags RequiresPrevious 1, ClearUi 2 and MultipleExecutions 4 combine freely.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum EventFlags
	{
		None = 0,
		RequiresPrevious = 1,
		ClearUi = 2,
		MultipleExecutions = 4
	}
}

/*
 * Tech unlock options as bits: skip the message, skip knowledge points.
 */
using System;
namespace DawnOfMan
{
[Flags]
public enum UnlockTechFlags
	{
	None = 0,
	NoMessage = 1,
	NoKnowledgePoints = 2
	};
}

/*
 * Combinable panel options, one bit each, from 1 to 16.
 */
using System;
using UnityEngine;

namespace MeldeMex
{
[Flags]
public enum                 GuiPanelFlags
	{
	None = 0,
	NoBackground = 1,
	CloseButton = 2,
	Tooltip = 4,
	Modal = 8,
	SmallTexture = 16
	};
}

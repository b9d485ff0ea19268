/*
 * Layout and behavior options for interface elements. Each option is a separate bit from 1<<0 to
 * 1<<26, so several can be OR-combined in one value. The highest, AlwaysDisplay, is 67108864, well
 * within the int range.
 */
using UnityEngine;

namespace MeldeMex
{
public enum                 GuiFlags
	{
	None = 0,
	CenterHorizontally = 1 << 0,
	CenterVertically = 1 << 1,
	AutoSize = 1 << 2,
	AutoHeight = 1 << 3,
	Mosaic = 1 << 4,
	Narrow = 1 << 5,
	CancelSound = 1 << 6,
	Background = 1 << 7,
	AlignBottom = 1 << 8,
	AlignRight = 1 << 9,
	Wide = 1 << 10,
	Vertical = 1 << 11,
	DisplayPercentage = 1 << 12,
	Smooth = 1 << 13,
	SmallTexture = 1 << 14,
	LeftClickToggle = 1 << 15,
	NoBackground = 1 << 16,
	SimpleCharacters = 1 << 17,
	Rich = 1 << 18,
	NumbersOnRight = 1 << 19,
	AutoTextResize = 1 << 20,
	AutoOneWordTextResize = 1 << 21,
	HandOn = 1 << 22,
	UseShortcuts = 1 << 23,
	NoUpdates = 1 << 24,
	Color = 1 << 25,
	AlwaysDisplay = 1 << 26,

	}
}

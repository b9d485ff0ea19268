/*
 * Delegate mapping a tooltip string to a GuiLayout.
 */
using UnityEngine;

namespace MeldeMex
{
public delegate GuiLayout TooltipCallback( string tooltip );
}

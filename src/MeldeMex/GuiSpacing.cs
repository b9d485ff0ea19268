/*
 * Adds an invisible control that only reserves a rect of the given size in a layout; render draws
 * nothing.
 */
using UnityEngine;

namespace MeldeMex
{
	public class GuiSpacing : GuiControl
	{
		public GuiSpacing(GuiElementSize elementSize)
		{
			this.mRect.size = new Vector2(GuiConstants.getIconSize(elementSize), GuiConstants.getIconSize(elementSize));
		}

		public GuiSpacing(float width, float height)
		{
			this.mRect.size = new Vector2(width, height);
		}

		public GuiSpacing(float size)
		{
			this.mRect.size = new Vector2(size, size);
		}

		public override void render()
		{
		}
	}
}

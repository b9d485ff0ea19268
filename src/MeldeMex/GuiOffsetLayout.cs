using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Holds one element drawn shifted by an offset from where the layout is placed; it keeps the
	/// element's size, so the shift does not change the space it takes.
	/// </summary>
	public class GuiOffsetLayout : GuiLayout
	{
		private Vector2 mOffset;

		public GuiOffsetLayout(GuiElement element, Vector2 offset)
		{
			mOffset = offset;
			mOuterMargin = 0;
			add(element);
		}

		public void setOffset(Vector2 offset)
		{
			mOffset = offset;
			layoutElements(true);
		}

		protected override void layoutElements(bool place)
		{
			mRect.size = fitSize(mElements[0].getSize());
			if (place)
			{
				mElements[0].setPosition(mRect.position + mOffset);
			}
		}
	}
}

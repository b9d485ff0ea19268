using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Stacks its elements on the same spot, the first added at the bottom; as large as the
	/// largest of them plus the margin on every side.
	/// </summary>
	public class GuiFrameLayout : GuiLayout
	{
		public GuiFrameLayout(GuiFlags flags = GuiFlags.None)
		{
			mFlags = flags;
			layoutElements(false);
		}

		/// <summary>
		/// Replaces all elements with this one.
		/// </summary>
		public void setElement(GuiElement element)
		{
			mElements.Clear();
			add(element);
		}

		protected override void layoutElements(bool place)
		{
			Vector2 content = Vector2.zero;
			for (int i = 0; i < mElements.Count; i++)
			{
				content.x = Mathf.Max(content.x, mElements[i].getWidth());
				content.y = Mathf.Max(content.y, mElements[i].getHeight());
			}
			mRect.size = fitSize(content + new Vector2(mOuterMargin, mOuterMargin) * 2);
			if (place)
			{
				Rect cell = new Rect(mRect.x + mOuterMargin, mRect.y + mOuterMargin, mRect.width - mOuterMargin * 2, mRect.height - mOuterMargin * 2);
				for (int i = 0; i < mElements.Count; i++)
				{
					placeElement(mElements[i], cell);
				}
			}
		}
	}
}

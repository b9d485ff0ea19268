using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Shows one element in a scroll view of the given height; a taller element scrolls and the
	/// view widens by a scroll bar. The element is placed at the view's own origin.
	/// </summary>
	public class GuiScrollLayout : GuiLayout
	{
		private float mMaxHeight;
		private Vector2 mScrollPosition;

		public GuiScrollLayout(GuiElement element, float height, GuiFlags flags = GuiFlags.None)
		{
			mFlags = flags;
			mMaxHeight = height;
			mOuterMargin = 0;
			setElement(element);
		}

		/// <summary>
		/// Replaces the element and keeps the scroll position.
		/// </summary>
		public void setElement(GuiElement element)
		{
			mElements.Clear();
			add(element);
		}

		/// <summary>
		/// Sets the height of the view.
		/// </summary>
		public override void setHeight(float height)
		{
			mMaxHeight = height;
			layoutElements(false);
		}

		protected override void layoutElements(bool place)
		{
			Vector2 size = mElements[0].getSize();
			if (size.y > mMaxHeight)
			{
				size.x += GuiConstants.getMargin();
			}
			size.y = mMaxHeight;
			mRect.size = fitSize(size);
			if (place)
			{
				mElements[0].setPosition(Vector2.zero);
			}
		}

		public override void render()
		{
			renderBackground();
			mScrollPosition = GUI.BeginScrollView(mRect, mScrollPosition, new Rect(Vector2.zero, mElements[0].getSize()));
			mElements[0].render();
			GUI.EndScrollView();
		}

		public override void onEvent()
		{
			mScrollPosition = GUI.BeginScrollView(mRect, mScrollPosition, new Rect(Vector2.zero, mElements[0].getSize()));
			mElements[0].onEvent();
			GUI.EndScrollView();
		}
	}
}

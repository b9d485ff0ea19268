using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Square check box that reports each change through its callback with its tag.
	/// </summary>
	public class GuiToggle : GuiControl
	{
		private bool mValue;
		private ToggleCallback mCallback;
		private object mTag;

		public GuiToggle(GuiElementSize elementSize, ToggleCallback callback, object tag)
		{
			float size = GuiConstants.getIconSize(elementSize);
			mRect.size = new Vector2(size, size);
			mCallback = callback;
			mTag = tag;
		}

		public override void render()
		{
			GUI.Toggle(mRect, mValue, string.Empty);
		}

		public override void onEvent()
		{
			bool value = GUI.Toggle(mRect, mValue, string.Empty);
			if (value != mValue)
			{
				mValue = value;
				mCallback(mTag, mValue);
			}
		}

		/// <summary>
		/// Sets the state without calling back.
		/// </summary>
		public void setValue(bool value)
		{
			mValue = value;
		}
	}
}

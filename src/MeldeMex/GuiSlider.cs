/*
 * Implements a horizontal slider over 0 to 1 whose callback fires only when a render changes the
 * value. setValue updates the value silently. onEvent renders again so drags are handled.
 */
using UnityEngine;

namespace MeldeMex
{
	public class GuiSlider : GuiControl
	{
		private float mValue;

		private FloatParameterCallback mValueCallback;

		private GuiElementSize mElementSize;

		public GuiSlider(FloatParameterCallback valueCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
		{
			// The slider is three quarters of an icon high and eight times as wide as it is high.
			float sliderHeight = GuiConstants.getIconSize(elementSize) * 0.75f;
			this.mRect.size = new Vector2(sliderHeight * 8f, sliderHeight);
			this.mValueCallback = valueCallback;
			this.mFlags = flags;
		}

		public override void render()
		{
			float previousValue = this.mValue;
			this.mValue = GUI.HorizontalSlider(this.mRect, this.mValue, 0f, 1f);
			if (previousValue != this.mValue)
			{
				this.mValueCallback(this.mValue);
			}
		}

		public override void onEvent()
		{
			this.render();
		}

		public void setValue(float value)
		{
			this.mValue = value;
		}
	}
}

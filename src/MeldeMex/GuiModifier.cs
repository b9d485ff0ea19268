/*
 * Render and event passes run the wrapped element between begin and end, which save GUI.enabled
 * and one of GUI.color, GUI.contentColor or GUI.backgroundColor, set them from the modifier, and
 * then restore them. Update passes straight through. After arrange, the size follows the element
 * again, and a new position is passed on unchanged.
 */
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Wraps an element to disable it or tint it: while the element draws or takes events,
	/// GUI.enabled is off when disabled, and the chosen GUI colour is set to the modifier's colour.
	/// It takes the element's size, place and flags.
	/// </summary>
	public class GuiModifier : GuiElement
	{
		private GuiElement mElement;
		private bool mEnabled = true;
		private Color mColor = Constants.ColorWhite;
		private ColorModifierType mColorModifierType = ColorModifierType.Color;
		/// <summary>
		/// Set by begin and read by end, so the two must run as a pair around each call to the
		/// element.
		/// </summary>
		private bool mPreviousEnabled;
		private Color mPreviousColor;

		public GuiModifier(GuiElement element)
		{
			mElement = element;
			// The size is copied once here; only arrange refreshes it after the element changes
			// size.
			mRect.size = element.getSize();
			mFlags = element.mFlags;
		}

		public GuiModifier(GuiElement element, bool enabled) : this(element)
		{
			mEnabled = enabled;
		}

		public GuiModifier(GuiElement element, Color color, ColorModifierType colorModifierType = ColorModifierType.Color) : this(element)
		{
			mColor = color;
			mColorModifierType = colorModifierType;
		}

		public GuiModifier(GuiElement element, bool enabled, Color color, ColorModifierType colorModifierType) : this(element, color, colorModifierType)
		{
			mEnabled = enabled;
		}

		public void setEnabled(bool enabled)
		{
			mEnabled = enabled;
		}

		public void setColor(Color color)
		{
			mColor = color;
		}

		public void setColorModifierType(ColorModifierType colorModifierType)
		{
			mColorModifierType = colorModifierType;
		}

		public override void render()
		{
			begin();
			mElement.render();
			end();
		}

		public override void onEvent()
		{
			begin();
			mElement.onEvent();
			end();
		}

		public override void update(float timeStep)
		{
			// Update sets no GUI state, so it is not wrapped by begin and end.
			mElement.update(timeStep);
		}

		public override void arrange()
		{
			mElement.arrange();
			mRect.size = mElement.getSize();
		}

		public override void setPosition(Vector2 position)
		{
			mRect.position = position;
			mElement.setPosition(position);
		}

		private void begin()
		{
			mPreviousEnabled = GUI.enabled;
			// Combined with the current value, so a surrounding disabled scope keeps this element
			// disabled even when mEnabled is true.
			GUI.enabled = mPreviousEnabled && mEnabled;
			switch (mColorModifierType)
			{
				case ColorModifierType.Color:
					mPreviousColor = GUI.color;
					GUI.color = mColor;
					break;
				case ColorModifierType.ContentColor:
					mPreviousColor = GUI.contentColor;
					GUI.contentColor = mColor;
					break;
				case ColorModifierType.BackgroundColor:
					mPreviousColor = GUI.backgroundColor;
					GUI.backgroundColor = mColor;
					break;
			}
		}

		private void end()
		{
			// GUI.enabled is always restored; only the colour that begin saved for the current
			// type is restored.
			GUI.enabled = mPreviousEnabled;
			switch (mColorModifierType)
			{
				case ColorModifierType.Color:
					GUI.color = mPreviousColor;
					break;
				case ColorModifierType.ContentColor:
					GUI.contentColor = mPreviousColor;
					break;
				case ColorModifierType.BackgroundColor:
					GUI.backgroundColor = mPreviousColor;
					break;
			}
		}
	}
}

/*
 * Implements a selector that steps through a string array with left and right arrow buttons,
 * wrapping at both ends. It works in immediate mode: render draws the label and the two GUI.Button
 * arrows and handles clicks in the same call. onEvent runs render again so input events reach the
 * buttons. On a click the callback runs before the shown text is updated. Both styles are built
 * once, while the arrow images are reread from the skin on every render.
 */
using UnityEngine;

namespace MeldeMex
{
	public class GuiSelector : GuiControl
	{
		private SkinFont mSkinFont;

		private GUIStyle mButtonStyle;

		private GUIStyle mLabelStyle;

		private GUIContent mLeftContent = new GUIContent();

		private GUIContent mRightContent = new GUIContent();

		private GUIContent mMainContent = new GUIContent();

		private Color mTextColor = Constants.ColorWhite;

		private Color mArrowColor = Constants.ColorWhite;

		/// <summary>
		/// Caches the result of the auto text-fit loop; every selection change clears it so the
		/// font is refitted once for the new text.
		/// </summary>
		private bool mTextIsFitted;

		private object mTag;

		private int mSelectedOption;

		private GuiElementSize mElementSize;

		private string[] mOptions;

		private SelectorChangedCallback mCallback;

		public GuiSelector(string[] options, int selectedOption, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None, SelectorChangedCallback callback = null, object tag = null)
		{
			this.mElementSize = elementSize;
			this.mSelectedOption = selectedOption;
			this.mOptions = options;
			this.mRect.size = this.calculateSize();
			this.mFlags = flags;
			this.mCallback = callback;
			this.mTag = tag;
			// selectedOption must be a valid index into options, or this array access throws.
			this.mMainContent.text = this.mOptions[this.mSelectedOption];
			this.mSkinFont = GuiConstants.getSkinFont(elementSize);
		}

		/// <summary>
		/// Unlike the other overload, this one sets no flags, so AutoTextResize cannot be enabled
		/// through it.
		/// </summary>
		public GuiSelector(string[] options, int selectedOption, GuiElementSize elementSize, SelectorChangedCallback callback = null, object tag = null)
		{
			this.mElementSize = elementSize;
			this.mSelectedOption = selectedOption;
			this.mOptions = options;
			this.mRect.size = this.calculateSize();
			this.mCallback = callback;
			this.mTag = tag;
			this.mMainContent.text = this.mOptions[this.mSelectedOption];
			this.mSkinFont = GuiConstants.getSkinFont(elementSize);
		}

		private Vector2 calculateSize()
		{
			// Sizes from the icon one enum step below the element size: six icons wide and one
			// icon high.
			int typeMinusOne = Mathf.Max((int)this.mElementSize - 1, 0);
			float iconSize = GuiConstants.getIconSize((GuiElementSize)typeMinusOne);
			float x = iconSize * 6f;
			return new Vector2(x, iconSize);
		}

		public override void render()
		{
			Vector2 position = this.mRect.position;
			Vector2 size = this.mRect.size;
			// Arrow buttons are squares whose side is the rect height.
			Vector2 arrowButtonSize = new Vector2(this.mRect.height, this.mRect.height);
			this.createStyle();
			Vector2 labelSize = size;
			// The label reaches one margin above and below the rect, so its text stays vertically
			// centered with extra room.
			labelSize.y += GuiConstants.getMargin() * 2f;
			Vector2 labelPosition = position;
			labelPosition.y -= GuiConstants.getMargin();
			if (this.hasAnyFlag(GuiFlags.AutoTextResize) && !this.mTextIsFitted)
			{
				this.mLabelStyle.fontSize = GuiConstants.getFontSize(this.mElementSize);
				// Text may use the width minus one and a half arrow widths, e.g. 240 wide and 40
				// high leaves 180.
				float maxTextWidth = labelSize.x - arrowButtonSize.x * 1.5f;
				while (this.mLabelStyle.fontSize > 1 && this.mLabelStyle.CalcSize(this.mMainContent).x > maxTextWidth)
				{
					this.mLabelStyle.fontSize--;
				}
				this.mTextIsFitted = true;
			}
			GUI.Label(new Rect(labelPosition, labelSize), this.mMainContent, this.mLabelStyle);
			Color contentColor = GUI.contentColor;
			GUI.contentColor = this.mArrowColor;
			if (GUI.Button(new Rect(position, arrowButtonSize), this.mLeftContent, this.mButtonStyle))
			{
				this.playSound();
				// Adding the length before the modulo keeps the index non-negative: index 0 of 5
				// options steps back to 4.
				this.mSelectedOption = (this.mSelectedOption - 1 + this.mOptions.Length) % this.mOptions.Length;
				this.mTextIsFitted = false;
				if (this.mCallback != null)
				{
					this.mCallback(this, this.mTag, this.mSelectedOption);
				}
				this.mMainContent.text = this.mOptions[this.mSelectedOption];
			}
			// Moves the origin so the right arrow sits flush with the right edge.
			position.x += size.x - arrowButtonSize.x;
			if (GUI.Button(new Rect(position, arrowButtonSize), this.mRightContent, this.mButtonStyle))
			{
				this.playSound();
				this.mSelectedOption = (this.mSelectedOption + 1 + this.mOptions.Length) % this.mOptions.Length;
				this.mTextIsFitted = false;
				if (this.mCallback != null)
				{
					this.mCallback(this, this.mTag, this.mSelectedOption);
				}
				this.mMainContent.text = this.mOptions[this.mSelectedOption];
			}
			// Restores the content color so later controls are not tinted with the arrow color.
			GUI.contentColor = contentColor;
		}

		public override void onEvent()
		{
			this.render();
		}

		private void playSound()
		{
			SfxDefinition2D sound = Singleton<GuiManager>.Instance.getSkin().getSound(SkinSound.Click);
			if (sound != null)
			{
				Singleton<SfxPlayer>.Instance.play2D(sound, AudioFlags.None, 1f, 0f);
			}
		}

		public int getSelectedOption()
		{
			return this.mSelectedOption;
		}

		public string getSelectedOptionString()
		{
			return this.mOptions[this.mSelectedOption];
		}

		private void createStyle()
		{
			GuiManager instance = Singleton<GuiManager>.Instance;
			GuiSkin skin = instance.getSkin();
			if (this.mButtonStyle == null)
			{
				this.mButtonStyle = new GUIStyle(GUI.skin.button);
				this.mButtonStyle.fontSize = GuiConstants.getFontSize(this.mElementSize);
				this.mButtonStyle.wordWrap = false;
				this.mButtonStyle.alignment = TextAnchor.MiddleCenter;
				this.mButtonStyle.fontStyle = FontStyle.Bold;
				this.mButtonStyle.margin = new RectOffset(0, 0, 0, 0);
				this.mButtonStyle.padding = new RectOffset(0, 0, 0, 0);
				FontDefinition fontDefinition = skin.getFontDefinition(GuiConstants.getSkinFont(this.mElementSize));
				fontDefinition.applyToStyle(this.mButtonStyle);
				if (skin != null)
				{
					this.mButtonStyle.normal.background = Texture2D.blackTexture;
					this.mButtonStyle.hover.background = skin.getTexture(SkinTexture.ButtonHover);
					this.mButtonStyle.active.background = skin.getTexture(SkinTexture.ButtonActive);
				}
				this.mButtonStyle.normal.textColor = Color.red;
			}
			if (this.mLabelStyle == null)
			{
				this.mLabelStyle = new GUIStyle(GUI.skin.label);
				this.mLabelStyle.fontSize = GuiConstants.getFontSize(this.mElementSize);
				this.mLabelStyle.wordWrap = false;
				this.mLabelStyle.alignment = TextAnchor.MiddleCenter;
				this.mLabelStyle.normal.textColor = this.mTextColor;
				skin.getFontDefinition(this.mSkinFont).applyToStyle(this.mLabelStyle);
			}
			this.mLeftContent.image = skin.getTexture(SkinTexture.SelectorLeft);
			this.mRightContent.image = skin.getTexture(SkinTexture.SelectorRight);
		}

		public void setTooltip(string tooltip)
		{
			this.mMainContent.tooltip = tooltip;
			this.mLeftContent.tooltip = tooltip;
			this.mRightContent.tooltip = tooltip;
		}

		public void setSelectedOptionString(string option)
		{
			// Picks the first option equal to the string; with no match the index and text stay as
			// they were.
			this.mTextIsFitted = false;
			for (int i = 0; i < this.mOptions.Length; i++)
			{
				if (this.mOptions[i] == option)
				{
					this.mSelectedOption = i;
					this.mMainContent.text = this.mOptions[this.mSelectedOption];
					break;
				}
			}
		}

		/// <summary>
		/// i must be a valid index into the options, or this call throws.
		/// </summary>
		public void setSelectedOptionIndex(int i)
		{
			this.mTextIsFitted = false;
			this.mSelectedOption = i;
			this.mMainContent.text = this.mOptions[this.mSelectedOption];
		}

		/// <summary>
		/// Only the shown text changes; the selected index stays, and the next arrow click shows an
		/// option again.
		/// </summary>
		public void setDisplayString(string displayString)
		{
			this.mMainContent.text = displayString;
		}

		public void setTextColor(Color color)
		{
			this.mTextColor = color;
		}

		public void setArrowColor(Color color)
		{
			this.mArrowColor = color;
		}

		public void setSkinFont(SkinFont skinFont)
		{
			this.mSkinFont = skinFont;
		}
	}
}

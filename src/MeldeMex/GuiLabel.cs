/*
 * Shows text and/or an icon whose text and tooltip can be fixed or refetched on every update from
 * callbacks. Sizing happens eagerly in calculateSize, using AutoSize, AutoHeight or a fixed ratio
 * of icon size. The setters that change font, padding or ratio rerun it, but text changes do not
 * resize the rect. The GUIStyle is built once on the first render, so the word wrap, alignment,
 * background, clipping and color setters only take effect if called before that.
 */
using System;
using UnityEngine;

namespace MeldeMex
{
	public class GuiLabel : GuiControl
	{
		private int mFontSize;

		private SkinFont mSkinFont = SkinFont.Count;

		/// <summary>
		/// With non-empty text and neither auto flag, label width is iconSize times this ratio.
		/// </summary>
		private float mWidthRatio = 6f;

		private TextAnchor mAlignment;

		private float mPadding;

		private TextClipping mTextClipping = TextClipping.Clip;

		private bool mWordWrap = true;

		private Color mTextColor = Constants.ColorWhite;

		private GUIContent mContent = new GUIContent();

		private GUIStyle mStyle;

		private StringCallback mStringCallback;

		private StringCallback mTooltipCallback;

		private Texture2D mImageBackground;

		private GuiElementSize mElementSize;

		private float mFixedWidth;

		public GuiLabel(Texture2D image, string text, GuiElementSize elementSize = GuiElementSize.Medium, GuiFlags flags = GuiFlags.None)
		{
			this.mFlags = flags;
			this.mAlignment = TextAnchor.MiddleLeft;
			this.mContent.image = image;
			this.mContent.text = text;
			this.mElementSize = elementSize;
			this.mFontSize = GuiConstants.getFontSize(elementSize);
			this.mSkinFont = GuiConstants.getSkinFont(elementSize);
			this.calculateSize();
		}

		public GuiLabel(Texture2D image, GuiElementSize elementSize = GuiElementSize.Medium, GuiFlags flags = GuiFlags.None)
		{
			this.mFlags = flags;
			this.mAlignment = TextAnchor.MiddleLeft;
			this.mContent.text = null;
			this.mContent.image = image;
			this.mElementSize = elementSize;
			this.mFontSize = GuiConstants.getFontSize(elementSize);
			this.mSkinFont = GuiConstants.getSkinFont(elementSize);
			this.calculateSize();
		}

		/// <summary>
		/// fixedWidth matters only with AutoHeight, where it becomes both the wrap width and the
		/// rect width, so the float.MaxValue default leaves the rect that wide.
		/// </summary>
		public GuiLabel(string text, GuiElementSize elementSize = GuiElementSize.Medium, GuiFlags flags = GuiFlags.None, float fixedWidth = 3.40282347E+38f)
		{
			this.mFlags = flags;
			this.mAlignment = TextAnchor.UpperLeft;
			this.mContent.text = text;
			this.mElementSize = elementSize;
			this.mFixedWidth = fixedWidth;
			this.mFontSize = GuiConstants.getFontSize(elementSize);
			this.mSkinFont = GuiConstants.getSkinFont(elementSize);
			this.calculateSize();
		}

		public GuiLabel(StringCallback stringCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
		{
			this.mFlags = flags;
			this.mAlignment = TextAnchor.UpperLeft;
			this.mStringCallback = stringCallback;
			if (stringCallback != null)
			{
				this.mContent.text = stringCallback();
			}
			this.mElementSize = elementSize;
			this.mFontSize = GuiConstants.getFontSize(elementSize);
			this.mSkinFont = GuiConstants.getSkinFont(elementSize);
			this.calculateSize();
		}

		public GuiLabel(Texture2D image, StringCallback stringCallback, string tooltip, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
		{
			this.mFlags = flags;
			this.mAlignment = TextAnchor.MiddleLeft;
			this.mStringCallback = stringCallback;
			this.mContent.image = image;
			if (stringCallback != null)
			{
				this.mContent.text = stringCallback();
			}
			this.mContent.tooltip = tooltip;
			this.mElementSize = elementSize;
			this.mFontSize = GuiConstants.getFontSize(elementSize);
			this.mSkinFont = GuiConstants.getSkinFont(elementSize);
			this.calculateSize();
		}

		public GuiLabel(Texture2D image, StringCallback stringCallback, StringCallback tooltipCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
		{
			this.mFlags = flags;
			this.mAlignment = TextAnchor.MiddleLeft;
			this.mContent.image = image;
			if (stringCallback != null)
			{
				this.mContent.text = stringCallback();
			}
			this.mStringCallback = stringCallback;
			this.mTooltipCallback = tooltipCallback;
			this.mElementSize = elementSize;
			this.mFontSize = GuiConstants.getFontSize(elementSize);
			this.mSkinFont = GuiConstants.getSkinFont(elementSize);
			this.calculateSize();
		}

		public override void render()
		{
			this.createStyle();
			GUI.Label(this.mRect, this.mContent, this.mStyle);
		}

		/// <summary>
		/// Callback text replaces the content on every update, but the rect keeps the size computed
		/// at construction.
		/// </summary>
		public override void update(float timeStep)
		{
			if (this.mStringCallback != null)
			{
				this.mContent.text = this.mStringCallback();
			}
			if (this.mTooltipCallback != null)
			{
				this.mContent.tooltip = this.mTooltipCallback();
			}
		}

		private void calculateSize()
		{
			FontDefinition fontDefinition = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(this.mSkinFont);
			// Sizes from the icon one enum step below elementSize, clamped at step 0.
			int typeMinusOne = Mathf.Max((int)this.mElementSize - 1, 0);
			float iconSize = GuiConstants.getIconSize((GuiElementSize)typeMinusOne);
			Vector2 labelSize = Constants.Vector2Zero;
			if (this.hasAnyFlag(GuiFlags.AutoSize))
			{
				// AutoSize measures the text unwrapped; an image adds the icon width plus half a
				// margin, and the height is at least the icon height.
				labelSize = Util.getTextSize(this.mContent.text, fontDefinition.Font, this.mFontSize, fontDefinition.FontStyle, float.MaxValue);
				if (this.mContent.image != null)
				{
					labelSize.x += iconSize + GuiConstants.getMargin() * 0.5f;
					labelSize.y = Mathf.Max(iconSize, labelSize.y);
				}
			}
			else if (this.hasAnyFlag(GuiFlags.AutoHeight))
			{
				// AutoHeight wraps the text at the fixed width and keeps that width, so only the
				// height follows the text.
				labelSize = Util.getTextSize(this.mContent.text, fontDefinition.Font, this.mFontSize, fontDefinition.FontStyle, this.mFixedWidth);
				labelSize.x = this.mFixedWidth;
				if (this.mContent.image != null)
				{
					labelSize.y = Mathf.Max(iconSize, labelSize.y);
				}
			}
			else
			{
				// Null or empty text collapses the label to a square of the icon size.
				float labelWidth = (this.mContent.text != null && this.mContent.text.Length > 0) ? (iconSize * this.mWidthRatio) : iconSize;
				labelSize = new Vector2(labelWidth, iconSize);
			}
			// Padding is added on both sides, so padding 3 grows each dimension by 6.
			labelSize += new Vector2(this.mPadding * 2f, this.mPadding * 2f);
			this.mRect.size = labelSize;
		}

		public void setFontSize(int fontSize)
		{
			this.mFontSize = fontSize;
			this.calculateSize();
		}

		public int getFontSize()
		{
			return this.mFontSize;
		}

		public void setSkinFont(SkinFont skinFont)
		{
			this.mSkinFont = skinFont;
			this.calculateSize();
		}

		private void createStyle()
		{
			if (this.mStyle == null)
			{
				this.mStyle = new GUIStyle(GUI.skin.label);
				this.mStyle.fontSize = this.mFontSize;
				this.mStyle.wordWrap = this.mWordWrap;
				this.mStyle.margin = new RectOffset(0, 0, 0, 0);
				this.mStyle.padding = new RectOffset(0, 0, 0, 0);
				this.mStyle.border = new RectOffset(0, 0, 0, 0);
				this.mStyle.alignment = this.mAlignment;
				this.mStyle.normal.background = this.mImageBackground;
				this.mStyle.clipping = this.mTextClipping;
				this.mStyle.normal.textColor = this.mTextColor;
				int padding = Mathf.RoundToInt(this.mPadding);
				// Rounded padding replaces the zero padding set just above, matching the padding
				// that calculateSize added to the rect.
				this.mStyle.padding = new RectOffset(padding, padding, padding, padding);
				FontDefinition fontDefinition = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(this.mSkinFont);
				fontDefinition.applyToStyle(this.mStyle);
				if (this.hasAnyFlag(GuiFlags.Rich))
				{
					this.mStyle.richText = true;
				}
				// For single-word text, the font shrinks one point at a time until the text fits
				// the rect width or the size reaches 1.
				if (this.hasAnyFlag(GuiFlags.AutoOneWordTextResize) && !this.mContent.text.Contains(" "))
				{
					while (this.mStyle.fontSize > 1 && this.mStyle.CalcSize(this.mContent).x > this.mRect.width)
					{
						this.mStyle.fontSize--;
					}
				}
			}
		}

		public void setWordWrap(bool wordWrap)
		{
			this.mWordWrap = wordWrap;
		}

		public void setText(string text)
		{
			this.mContent.text = text;
		}

		public void setTooltip(string tooltip)
		{
			this.mContent.tooltip = tooltip;
		}

		public void setAlignment(TextAnchor alignment)
		{
			this.mAlignment = alignment;
		}

		public void setImageBackground(Texture2D imageBackground)
		{
			this.mImageBackground = imageBackground;
		}

		public void setPadding(float padding)
		{
			this.mPadding = padding;
			this.calculateSize();
		}

		public void setWidthRatio(float widthRatio)
		{
			this.mWidthRatio = widthRatio;
			this.calculateSize();
		}

		public void setTextClipping(TextClipping textClipping)
		{
			this.mTextClipping = textClipping;
		}

		public void setTextColor(Color color)
		{
			this.mTextColor = color;
		}
	}
}

/*
 * Implements a single-line text field. render draws it, takes the edited text back from
 * GUI.TextField, then enforces the character limit and, with the SimpleCharacters flag, strips
 * other characters. focus makes the field name itself and request keyboard focus on every render
 * from then on. The style is built once, so setTextColor only takes effect before the first
 * render.
 */
using UnityEngine;

namespace MeldeMex
{
	public class GuiTextBox : GuiControl
	{
		private bool mFocus;

		private GuiElementSize mElementSize;

		/// <summary>
		/// Stays at the default transparent black unless set before the first render.
		/// </summary>
		private Color mTextColor;

		private GUIStyle mStyle;

		private string mText;

		/// <summary>
		/// The int.MaxValue default means no limit.
		/// </summary>
		private int mMaxCharacters = 2147483647;

		public GuiTextBox(string text, GuiElementSize elementSize = GuiElementSize.Medium, GuiFlags flags = GuiFlags.None)
		{
			this.mText = text;
			// Six icons wide and one icon high, using the icon one enum step below elementSize.
			int typeMinusOne = Mathf.Max((int)elementSize - 1, 0);
			float iconSize = GuiConstants.getIconSize((GuiElementSize)typeMinusOne);
			this.mElementSize = elementSize;
			this.mRect.width = iconSize * 6f;
			this.mRect.height = iconSize;
			this.mFlags = flags;
		}

		public override void render()
		{
			this.createStyle();
			if (this.mFocus)
			{
				GUI.SetNextControlName("TextField");
			}
			this.mText = GUI.TextField(this.mRect, this.mText, this.mStyle);
			if (this.mFocus)
			{
				GUI.FocusControl("TextField");
			}
			if (this.mText.Length > this.mMaxCharacters)
			{
				// The limit is applied after the edit is accepted, so extra typed characters are
				// cut off on the same pass.
				this.mText = this.mText.Substring(0, this.mMaxCharacters);
			}
			if (this.hasAnyFlag(GuiFlags.SimpleCharacters))
			{
				for (int i = 0; i < this.mText.Length; i++)
				{
					if (!this.isSimpleCharacter(this.mText[i]))
					{
						this.mText = this.mText.Remove(i, 1);
						// Removing a character shifts the next one into index i, so i steps back
						// to check it: "a-b" becomes "ab" and 'b' is still checked.
						i--;
					}
				}
			}
		}

		public override void onEvent()
		{
			this.render();
		}

		private bool isSimpleCharacter(char c)
		{
			// Accepts only ASCII letters, digits and space.
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ';
		}

		public void createStyle()
		{
			if (this.mStyle == null)
			{
				this.mStyle = new GUIStyle(GUI.skin.textField);
				this.mStyle.normal.textColor = this.mTextColor;
				this.mStyle.normal.background = Constants.getBlackTexture();
				this.mStyle.hover.background = Constants.getBlackTexture();
				this.mStyle.focused.background = Constants.getBlackTexture();
				int padding = Mathf.RoundToInt(GuiConstants.getAdjustedSize(2f));
				this.mStyle.margin = new RectOffset(0, 0, 0, 0);
				// Padding is applied on the left, right and top, with none at the bottom.
				this.mStyle.padding = new RectOffset(padding, padding, padding, 0);
				this.mStyle.border = new RectOffset(0, 0, 0, 0);
				this.mStyle.fontSize = GuiConstants.getFontSize(this.mElementSize);
				FontDefinition fontDefinition = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(GuiConstants.getSkinFont(this.mElementSize));
				fontDefinition.applyToStyle(this.mStyle);
			}
		}

		public void setTextColor(Color color)
		{
			this.mTextColor = color;
		}

		public void setMaxCharacters(int maxCharacters)
		{
			this.mMaxCharacters = maxCharacters;
		}

		public string getText()
		{
			return this.mText;
		}

		public void focus()
		{
			// Focus is never cleared, so the field requests keyboard focus on every later render.
			this.mFocus = true;
		}
	}
}

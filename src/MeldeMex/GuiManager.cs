using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Keeps the panels on the screen and draws them in the order they were made, with the
	/// tooltip of the control under the mouse, a toast, the info text, a fade and a letter box.
	/// Events go to the panels from the top down and stop at the first modal panel.
	/// </summary>
	public class GuiManager : Singleton<GuiManager>
	{
		private List<GuiPanel> mPanels = new List<GuiPanel>();
		private GuiSkin mSkin;
		private TooltipCallback mTooltipCallback;
		private string mTooltip;
		private GuiLayout mTooltipLayout;
		private string mToastText;
		private float mToastTime;
		private float mToastDelay;
		private string mInfoText;
		private float mLetterBox;
		private float mFade;
		private Color mDefaultTextColor = Constants.ColorWhite;
		private GUIStyle mTextStyle;

		public GuiManager()
		{
		}

		public void loadSkin(string path)
		{
			mSkin = new GuiSkin(path);
		}

		public GuiSkin getSkin()
		{
			return mSkin;
		}

		public GuiPanel createPanel(GuiElement element, string title = null, AlignmentFlags alignment = AlignmentFlags.None, GuiPanelFlags flags = GuiPanelFlags.None)
		{
			GuiPanel panel = new GuiPanel(element, title, alignment, flags);
			mPanels.Add(panel);
			return panel;
		}

		public GuiPanel createPanel(GuiElement element, AlignmentFlags alignment, GuiPanelFlags flags)
		{
			return createPanel(element, null, alignment, flags);
		}

		/// <summary>
		/// Removing a panel calls its close callback, once.
		/// </summary>
		public void removePanel(GuiPanel panel)
		{
			if (mPanels.Remove(panel))
			{
				panel.onClose();
			}
		}

		/// <summary>
		/// Drops every panel and the tooltip without calling close callbacks.
		/// </summary>
		public void clear()
		{
			mPanels.Clear();
			clearTooltip();
		}

		public bool anyModalPanels()
		{
			for (int i = 0; i < mPanels.Count; i++)
			{
				if (mPanels[i].isModal())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The position is in GUI coordinates (top left origin).
		/// </summary>
		public bool isInsideAnyPanels(Vector2 position)
		{
			for (int i = 0; i < mPanels.Count; i++)
			{
				if (mPanels[i].isVisible() && mPanels[i].contains(position))
				{
					return true;
				}
			}
			return false;
		}

		public void setTooltipCallback(TooltipCallback tooltipCallback)
		{
			mTooltipCallback = tooltipCallback;
		}

		public void clearTooltip()
		{
			mTooltip = null;
			mTooltipLayout = null;
		}

		/// <summary>
		/// The plain tooltip: the text in one label.
		/// </summary>
		public GuiLayout tooltipStringToLayout(string tooltip)
		{
			GuiGridLayout layout = new GuiGridLayout(GuiConstants.LayoutSingle);
			GuiLabel label = new GuiLabel(tooltip, GuiElementSize.Small, GuiFlags.AutoSize | GuiFlags.Rich);
			label.setTextColor(mDefaultTextColor);
			layout.add(label);
			return layout;
		}

		/// <summary>
		/// Shows the text in the middle of the screen for the given seconds, after the delay; a
		/// new toast replaces the one showing.
		/// </summary>
		public void showToast(string text, float time = 3f, float delay = 0f)
		{
			mToastText = text;
			mToastTime = time;
			mToastDelay = delay;
		}

		/// <summary>
		/// Text shown at the top of the screen until it is set to null.
		/// </summary>
		public void setInfoText(string infoText)
		{
			mInfoText = infoText;
		}

		/// <summary>
		/// Black bars over the top and bottom of the screen, each this share of its height.
		/// </summary>
		public void setLetterBox(float letterBox)
		{
			mLetterBox = letterBox;
		}

		/// <summary>
		/// Darkens the screen under the panels, from 0 (clear) to 1 (black).
		/// </summary>
		public void setFade(float fade)
		{
			mFade = fade;
		}

		public void setDefaultTextColor(Color color)
		{
			mDefaultTextColor = color;
		}

		public void update(float timeStep)
		{
			GuiPanel[] panels = mPanels.ToArray();
			for (int i = 0; i < panels.Length; i++)
			{
				if (panels[i].isVisible())
				{
					panels[i].update(timeStep);
				}
			}
			if (mTooltipLayout != null)
			{
				mTooltipLayout.update(timeStep);
			}
			if (mToastDelay > 0)
			{
				mToastDelay -= timeStep;
			}
			else if (mToastTime > 0)
			{
				mToastTime -= timeStep;
			}
		}

		/// <summary>
		/// Nothing in the GUI runs on the fixed step.
		/// </summary>
		public void fixedUpdate(float timeStep)
		{
		}

		public void onGui()
		{
			GuiPanel[] panels = mPanels.ToArray();
			if (Event.current.type != EventType.Repaint)
			{
				for (int i = panels.Length - 1; i >= 0; i--)
				{
					if (panels[i].isVisible())
					{
						panels[i].onEvent();
						if (panels[i].isModal())
						{
							break;
						}
					}
				}
				return;
			}
			if (mFade > 0)
			{
				GUI.color = new Color(1f, 1f, 1f, mFade);
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Constants.getBlackTexture());
				GUI.color = Constants.ColorWhite;
			}
			if (mLetterBox > 0)
			{
				float height = Screen.height * mLetterBox;
				GUI.DrawTexture(new Rect(0, 0, Screen.width, height), Constants.getBlackTexture());
				GUI.DrawTexture(new Rect(0, Screen.height - height, Screen.width, height), Constants.getBlackTexture());
			}
			for (int i = 0; i < panels.Length; i++)
			{
				if (panels[i].isVisible())
				{
					panels[i].render();
				}
			}
			renderTooltip();
			if (mInfoText != null)
			{
				renderText(mInfoText, Screen.height * 0.1f);
			}
			if (mToastDelay <= 0 && mToastTime > 0)
			{
				renderText(mToastText, Screen.height * 0.3f);
			}
		}

		/// <summary>
		/// The layout for the tooltip that the last control under the mouse set is made once and
		/// kept while that tooltip shows; it sits below and right of the mouse, inside the screen.
		/// </summary>
		private void renderTooltip()
		{
			string tooltip = GUI.tooltip;
			if (string.IsNullOrEmpty(tooltip))
			{
				clearTooltip();
				return;
			}
			if (tooltip != mTooltip)
			{
				mTooltip = tooltip;
				mTooltipLayout = (mTooltipCallback != null) ? mTooltipCallback(tooltip) : tooltipStringToLayout(tooltip);
			}
			if (mTooltipLayout == null)
			{
				return;
			}
			mTooltipLayout.arrange();
			Vector2 size = mTooltipLayout.getSize();
			Vector2 mouse = Event.current.mousePosition;
			float margin = GuiConstants.getMargin();
			Vector2 position = new Vector2(Mathf.Min(mouse.x + margin, Screen.width - size.x), mouse.y + margin * 1.5f);
			if (position.y + size.y > Screen.height)
			{
				position.y = mouse.y - margin - size.y;
			}
			mTooltipLayout.setPosition(position);
			GuiLayout.drawBackground(new Rect(position, size), mSkin.getTexture(SkinTexture.BoxTooltip), BackgroundType.Mosaic, 0.25f);
			mTooltipLayout.render();
		}

		private void renderText(string text, float y)
		{
			if (mTextStyle == null)
			{
				mTextStyle = new GUIStyle(GUI.skin.label);
				mTextStyle.alignment = TextAnchor.MiddleCenter;
				mTextStyle.richText = true;
				mTextStyle.wordWrap = true;
				mTextStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.Large);
				mSkin.getFontDefinition(SkinFont.Normal).applyToStyle(mTextStyle);
			}
			mTextStyle.normal.textColor = mDefaultTextColor;
			GUI.Label(new Rect(0, y, Screen.width, mTextStyle.fontSize * 3), text, mTextStyle);
		}
	}
}

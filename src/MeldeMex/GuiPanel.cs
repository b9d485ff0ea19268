/*
 * Layout arranges the element, measures the header and padding, sets the panel's size, aligns the
 * panel on the screen unless its position is pinned, and then places the title, close button and
 * element inside it. Update runs layout every frame, so the panel follows changes in its content's
 * size. setPosition pins the position and calculateSize releases it. The close button removes the
 * panel through the GuiManager, which then calls the close callback.
 */
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Window made by the GuiManager around one element: a background, an optional title and close
	/// button above the element, and a place on the screen from its alignment (centred by default)
	/// unless a position is set. Each update it re-measures its content.
	/// </summary>
	public class GuiPanel : GuiElement
	{
		private GuiElement mElement;
		private string mTitle;
		private GuiLabel mTitleLabel;
		private Color mTitleColor = Constants.ColorWhite;
		/// <summary>
		/// Wrapped with the ContentColor modifier so that setCloseButtonColor tints the button's
		/// icon.
		/// </summary>
		private GuiModifier mCloseButton;
		private AlignmentFlags mAlignment;
		private GuiPanelFlags mPanelFlags;
		private Texture2D mBackground;
		private BackgroundType mBackgroundType = BackgroundType.Mosaic;
		private float mMosaicRatio = 0.25f;
		private Texture2D mDetailLeft;
		private Texture2D mDetailRight;
		private bool mVisible = true;
		private bool mFixedPosition;
		private VoidCallback mOnCloseCallback;

		public GuiPanel(GuiElement element, string title, AlignmentFlags alignment, GuiPanelFlags flags)
		{
			mElement = element;
			mTitle = title;
			mAlignment = alignment;
			mPanelFlags = flags;
			GuiSkin skin = GuiManager.Instance.getSkin();
			if ((flags & GuiPanelFlags.NoBackground) == 0)
			{
				mBackground = skin.getTexture(((flags & GuiPanelFlags.SmallTexture) != 0) ? SkinTexture.BoxPanelSmall : SkinTexture.BoxPanel);
			}
			if ((flags & GuiPanelFlags.CloseButton) != 0)
			{
				// Clicking runs close, which goes through GuiManager.removePanel, which in turn
				// calls onClose.
				GuiButton closeButton = new GuiButton(skin.getTexture(SkinTexture.CloseWindow), null, GuiElementSize.Small, close, 0, GuiFlags.CancelSound);
				mCloseButton = new GuiModifier(closeButton, Constants.ColorWhite, ColorModifierType.ContentColor);
			}
			// Builds the title label and runs calculateSize, which gives the panel its first size
			// and place.
			setTitleSize(GuiElementSize.Large);
		}

		/// <summary>
		/// Measures the content again and puts the panel back in its aligned place.
		/// </summary>
		public void calculateSize()
		{
			// Dropping the pin lets layout align the panel again from mAlignment.
			mFixedPosition = false;
			layout();
		}

		public override void setPosition(Vector2 position)
		{
			// Later layouts keep this position; place only moves the children here, without
			// measuring them again.
			mFixedPosition = true;
			mRect.position = position;
			place();
		}

		public void setY(float y)
		{
			// Keeps the current x and pins the position like setPosition.
			setPosition(new Vector2(mRect.x, y));
		}

		public void setVisible(bool visible)
		{
			mVisible = visible;
		}

		public bool isVisible()
		{
			return mVisible;
		}

		public void setOnCloseCallback(VoidCallback onCloseCallback)
		{
			mOnCloseCallback = onCloseCallback;
		}

		public void setBackground(Texture2D background)
		{
			mBackground = background;
		}

		public void setBackgroundType(BackgroundType backgroundType)
		{
			mBackgroundType = backgroundType;
		}

		public void setMosaicRatio(float mosaicRatio)
		{
			mMosaicRatio = mosaicRatio;
		}

		/// <summary>
		/// Ornaments drawn over the top left and top right corners.
		/// </summary>
		public void setBackgroundDetails(SkinTexture left, SkinTexture right)
		{
			GuiSkin skin = GuiManager.Instance.getSkin();
			mDetailLeft = skin.getTexture(left);
			mDetailRight = skin.getTexture(right);
		}

		public void setTitleColor(Color color)
		{
			mTitleColor = color;
			if (mTitleLabel != null)
			{
				mTitleLabel.setTextColor(color);
			}
		}

		public void setTitleSize(GuiElementSize elementSize)
		{
			// Rebuilt on each call; an empty or null title leaves no label and so no title row.
			mTitleLabel = null;
			if (!string.IsNullOrEmpty(mTitle))
			{
				mTitleLabel = new GuiLabel(mTitle, elementSize, GuiFlags.AutoSize);
				mTitleLabel.setSkinFont(SkinFont.Title);
				mTitleLabel.setTextColor(mTitleColor);
			}
			calculateSize();
		}

		public void setCloseButtonColor(Color color)
		{
			if (mCloseButton != null)
			{
				mCloseButton.setColor(color);
			}
		}

		public override void render()
		{
			if (mBackground != null)
			{
				GuiLayout.drawBackground(mRect, mBackground, mBackgroundType, mMosaicRatio);
			}
			if (mDetailLeft != null)
			{
				// Each ornament is centred on its corner, so half of it lies outside the panel.
				// The right texture is drawn whenever the left one is set.
				float size = GuiConstants.getIconSize(GuiElementSize.Medium);
				GUI.DrawTexture(new Rect(mRect.x - size * 0.5f, mRect.y - size * 0.5f, size, size), mDetailLeft);
				GUI.DrawTexture(new Rect(mRect.xMax - size * 0.5f, mRect.y - size * 0.5f, size, size), mDetailRight);
			}
			if (mTitleLabel != null)
			{
				mTitleLabel.render();
			}
			if (mCloseButton != null)
			{
				mCloseButton.render();
			}
			// Drawn last, so the content lies over the background, title and button.
			mElement.render();
		}

		public override void onEvent()
		{
			if (mCloseButton != null)
			{
				// The close button gets events before the content.
				mCloseButton.onEvent();
			}
			mElement.onEvent();
		}

		public override void update(float timeStep)
		{
			mElement.update(timeStep);
			// The panel is measured and placed again every update, after its content has updated.
			layout();
		}

		internal bool isModal()
		{
			return (mPanelFlags & GuiPanelFlags.Modal) != 0;
		}

		/// <summary>
		/// Called by the GuiManager when it removes the panel.
		/// </summary>
		internal void onClose()
		{
			if (mOnCloseCallback != null)
			{
				mOnCloseCallback();
			}
		}

		private void close()
		{
			GuiManager.Instance.removePanel(this);
		}

		private float getPadding()
		{
			// A panel without a background has no padding, so its content touches its edges.
			return ((mPanelFlags & GuiPanelFlags.NoBackground) != 0) ? 0 : GuiConstants.getMargin();
		}

		/// <summary>
		/// The title row: the title, then the close button, and half a margin below them.
		/// </summary>
		private Vector2 getHeaderSize()
		{
			Vector2 size = Vector2.zero;
			if (mTitleLabel != null)
			{
				size = mTitleLabel.getSize();
			}
			if (mCloseButton != null)
			{
				// For example, a 100x30 title, a 20x20 button and a margin of 10 give 130x30; the
				// half margin below then makes it 130x35.
				size.x += GuiConstants.getMargin() + mCloseButton.getWidth();
				size.y = Mathf.Max(size.y, mCloseButton.getHeight());
			}
			if (size.y > 0)
			{
				size.y += GuiConstants.getMargin() * 0.5f;
			}
			return size;
		}

		private void layout()
		{
			mElement.arrange();
			float padding = getPadding();
			Vector2 header = getHeaderSize();
			Vector2 content = mElement.getSize();
			// The wider of the content and the header, plus padding on both sides. For example,
			// content 200x150, a 130x35 header and padding 10 give a 220x205 panel.
			mRect.size = new Vector2(Mathf.Max(content.x, header.x) + padding * 2, content.y + header.y + padding * 2);
			if (!mFixedPosition)
			{
				// Centred by default. Left takes precedence over Right and Top over Bottom when
				// both flags are set.
				Vector2 position = new Vector2((Screen.width - mRect.width) * 0.5f, (Screen.height - mRect.height) * 0.5f);
				if ((mAlignment & AlignmentFlags.Left) != 0)
				{
					position.x = 0;
				}
				else if ((mAlignment & AlignmentFlags.Right) != 0)
				{
					position.x = Screen.width - mRect.width;
				}
				if ((mAlignment & AlignmentFlags.Top) != 0)
				{
					position.y = 0;
				}
				else if ((mAlignment & AlignmentFlags.Bottom) != 0)
				{
					position.y = Screen.height - mRect.height;
				}
				mRect.position = position;
			}
			place();
		}

		private void place()
		{
			float padding = getPadding();
			Vector2 position = mRect.position + new Vector2(padding, padding);
			if (mTitleLabel != null)
			{
				mTitleLabel.setPosition(position);
			}
			if (mCloseButton != null)
			{
				// The close button sits at the right edge inside the padding, level with the top
				// of the title.
				mCloseButton.setPosition(new Vector2(mRect.xMax - padding - mCloseButton.getWidth(), position.y));
			}
			// The header height includes its half margin, so the content starts below the title
			// row; it is zero when there is no title or button.
			mElement.setPosition(position + new Vector2(0, getHeaderSize().y));
		}
	}
}

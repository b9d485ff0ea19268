using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Element that holds other elements: it takes its size from theirs (plus margins) unless a
	/// width or height is set, places them when it is placed, and passes render, update and events
	/// down in the order they were added.
	/// </summary>
	public abstract class GuiLayout : GuiElement
	{
		private const float MosaicRatio = 0.25f;

		protected List<GuiElement> mElements = new List<GuiElement>();
		protected float mOuterMargin = GuiConstants.getMargin();
		protected float mInnerMargin = GuiConstants.getMargin() * 0.5f;
		/// <summary>
		/// A width or height set by the caller; zero follows the content.
		/// </summary>
		protected Vector2 mFixedSize;
		private Texture2D mBackground;
		private BackgroundType mBackgroundType;

		/// <summary>
		/// Sizes the layout from the current sizes of its elements and, with place, moves them to
		/// their spots inside mRect.
		/// </summary>
		protected abstract void layoutElements(bool place);

		public void add(GuiElement element)
		{
			mElements.Add(element);
			layoutElements(false);
		}

		public void insert(int index, GuiElement element)
		{
			mElements.Insert(index, element);
			layoutElements(false);
		}

		public void remove(int index)
		{
			mElements.RemoveAt(index);
			layoutElements(false);
		}

		public void clear()
		{
			mElements.Clear();
			layoutElements(false);
		}

		/// <summary>
		/// Appends the other layout's elements; the other layout itself is not added.
		/// </summary>
		public void addElements(GuiLayout layout)
		{
			mElements.AddRange(layout.mElements);
			layoutElements(false);
		}

		public int getElementCount()
		{
			return mElements.Count;
		}

		public void setMargin(float margin)
		{
			mOuterMargin = margin;
			mInnerMargin = margin;
			layoutElements(false);
		}

		public float getMargin()
		{
			return mOuterMargin;
		}

		public void setOuterMargin(float margin)
		{
			mOuterMargin = margin;
			layoutElements(false);
		}

		public float getOuterMargin()
		{
			return mOuterMargin;
		}

		public void setInnerMargin(float margin)
		{
			mInnerMargin = margin;
			layoutElements(false);
		}

		public float getInnerMargin()
		{
			return mInnerMargin;
		}

		public void setBackground(Texture2D background, BackgroundType backgroundType)
		{
			mBackground = background;
			mBackgroundType = backgroundType;
		}

		public void setBackground(SkinTexture background, BackgroundType backgroundType)
		{
			setBackground(GuiManager.Instance.getSkin().getTexture(background), backgroundType);
		}

		public override void setWidth(float width)
		{
			mFixedSize.x = width;
			layoutElements(false);
		}

		public override void setHeight(float height)
		{
			mFixedSize.y = height;
			layoutElements(false);
		}

		public override void arrange()
		{
			for (int i = 0; i < mElements.Count; i++)
			{
				mElements[i].arrange();
			}
			layoutElements(false);
		}

		public override void setPosition(Vector2 position)
		{
			mRect.position = position;
			layoutElements(true);
		}

		public override void render()
		{
			renderBackground();
			for (int i = 0; i < mElements.Count; i++)
			{
				mElements[i].render();
			}
		}

		public override void update(float timeStep)
		{
			for (int i = 0; i < mElements.Count; i++)
			{
				mElements[i].update(timeStep);
			}
		}

		public override void onEvent()
		{
			for (int i = 0; i < mElements.Count; i++)
			{
				mElements[i].onEvent();
			}
		}

		/// <summary>
		/// The set background, or with the Background flag the skin's layout box.
		/// </summary>
		protected void renderBackground()
		{
			if (mBackground != null)
			{
				drawBackground(mRect, mBackground, mBackgroundType, MosaicRatio);
			}
			else if (hasAnyFlag(GuiFlags.Background))
			{
				drawBackground(mRect, GuiManager.Instance.getSkin().getTexture(SkinTexture.BoxLayout), BackgroundType.Mosaic, MosaicRatio);
			}
		}

		internal static void drawBackground(Rect rect, Texture2D texture, BackgroundType backgroundType, float mosaicRatio)
		{
			if (backgroundType == BackgroundType.Mosaic)
			{
				Util.renderMosaicTexture(rect, texture, mosaicRatio);
			}
			else if (backgroundType == BackgroundType.HorizontalMosaic)
			{
				Util.renderHorizontalMosaicTexture(rect, texture, mosaicRatio);
			}
			else
			{
				GUI.DrawTexture(rect, texture);
			}
		}

		/// <summary>
		/// The size set by the caller where there is one, else the content's.
		/// </summary>
		protected Vector2 fitSize(Vector2 size)
		{
			if (mFixedSize.x > 0)
			{
				size.x = mFixedSize.x;
			}
			if (mFixedSize.y > 0)
			{
				size.y = mFixedSize.y;
			}
			return size;
		}

		/// <summary>
		/// Puts the element at the top left of its cell, or centred, right or bottom aligned when
		/// it or this layout has the matching flag.
		/// </summary>
		protected void placeElement(GuiElement element, Rect cell)
		{
			Vector2 position = cell.position;
			Vector2 space = cell.size - element.getSize();
			if (element.hasAnyFlag(GuiFlags.CenterHorizontally) || hasAnyFlag(GuiFlags.CenterHorizontally))
			{
				position.x += space.x * 0.5f;
			}
			else if (element.hasAnyFlag(GuiFlags.AlignRight) || hasAnyFlag(GuiFlags.AlignRight))
			{
				position.x += space.x;
			}
			if (element.hasAnyFlag(GuiFlags.CenterVertically) || hasAnyFlag(GuiFlags.CenterVertically))
			{
				position.y += space.y * 0.5f;
			}
			else if (element.hasAnyFlag(GuiFlags.AlignBottom) || hasAnyFlag(GuiFlags.AlignBottom))
			{
				position.y += space.y;
			}
			element.setPosition(position);
		}
	}
}

using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Base of every GUI piece: a rect in GUI coordinates (top left origin) and layout flags.
	/// Layouts size themselves from their elements and move them into place.
	/// </summary>
	public abstract class GuiElement
	{
		protected Rect mRect;
		protected internal GuiFlags mFlags;

		public abstract void render();

		public virtual void update(float timeStep)
		{
		}

		/// <summary>
		/// Called for every GUI event but Repaint, so that controls can take clicks and keys.
		/// </summary>
		public virtual void onEvent()
		{
		}

		/// <summary>
		/// Recomputes the size from the content; only layouts and wrappers have content.
		/// </summary>
		public virtual void arrange()
		{
		}

		public bool hasAnyFlag(GuiFlags flags)
		{
			return (mFlags & flags) != 0;
		}

		public virtual void setPosition(Vector2 position)
		{
			mRect.position = position;
		}

		public Vector2 getPosition()
		{
			return mRect.position;
		}

		public Vector2 getSize()
		{
			return mRect.size;
		}

		public float getWidth()
		{
			return mRect.width;
		}

		public float getHeight()
		{
			return mRect.height;
		}

		public void setSize(float width, float height)
		{
			setWidth(width);
			setHeight(height);
		}

		public void setSize(Vector2 size)
		{
			setSize(size.x, size.y);
		}

		public virtual void setWidth(float width)
		{
			mRect.width = width;
		}

		public virtual void setHeight(float height)
		{
			mRect.height = height;
		}

		public bool contains(Vector2 point)
		{
			return mRect.Contains(point);
		}
	}
}

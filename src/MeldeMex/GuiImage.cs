/*
 * Draws a texture in its rect, optionally over a background texture. The image is drawn either
 * scaled with mScaleMode or, when the Mosaic flag is set, as a mosaic. The constructors differ
 * only in how the rect size is chosen and whether flags and a background are set.
 */
using UnityEngine;

namespace MeldeMex
{
	public class GuiImage : GuiControl
	{
		/// <summary>
		/// Left at the enum's zero value, StretchToFill, until setScaleMode is called; the mosaic
		/// path ignores it.
		/// </summary>
		private ScaleMode mScaleMode;

		protected Texture2D mImage;

		protected Texture2D mBackgroundImage;

		public GuiImage(Texture2D image, float height, GuiFlags flags = GuiFlags.None)
		{
			this.mImage = image;
			// Keeps the image's aspect ratio, e.g. a 256x128 texture at height 64 gets width 128.
			this.mRect.width = height * (float)image.width / (float)image.height;
			this.mRect.height = height;
			this.mFlags = flags;
		}

		public GuiImage(Texture2D image, float width, float height, GuiFlags flags = GuiFlags.None)
		{
			this.mImage = image;
			this.mRect.width = width;
			this.mRect.height = height;
			this.mFlags = flags;
		}

		/// <summary>
		/// A square icon-sized rect; flags stay at their default here.
		/// </summary>
		public GuiImage(Texture2D image, GuiElementSize elementSize)
		{
			this.mImage = image;
			this.mRect.width = GuiConstants.getIconSize(elementSize);
			this.mRect.height = this.mRect.width;
		}

		public GuiImage(Texture2D image, Texture2D backgroundImage, GuiElementSize elementSize)
		{
			this.mImage = image;
			this.mBackgroundImage = backgroundImage;
			this.mRect.width = GuiConstants.getIconSize(elementSize);
			this.mRect.height = this.mRect.width;
		}

		public override void render()
		{
			if (this.mBackgroundImage != null)
			{
				GUI.DrawTexture(this.mRect, this.mBackgroundImage);
			}
			if (this.mImage != null)
			{
				if (this.hasAnyFlag(GuiFlags.Mosaic))
				{
					Util.renderMosaicTexture(this.mRect, this.mImage, 0.0625f);
				}
				else
				{
					GUI.DrawTexture(this.mRect, this.mImage, this.mScaleMode);
				}
			}
		}

		public Texture2D getTexture()
		{
			return this.mImage;
		}

		public void setScaleMode(ScaleMode scaleMode)
		{
			this.mScaleMode = scaleMode;
		}
	}
}

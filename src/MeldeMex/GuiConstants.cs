using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// GUI measures, given for a 1080 pixel high screen and scaled to the real height.
	/// </summary>
	public static class GuiConstants
	{
		/// <summary>
		/// Grid column count that puts any number of elements in one row.
		/// </summary>
		public const int AnyCell = -1;

		/// <summary>
		/// Grid column count for a single column.
		/// </summary>
		public const int LayoutSingle = 1;

		/// <summary>
		/// Colour of highlighted words in hint texts.
		/// </summary>
		public static readonly Color HighlightColor = new Color(1f, 0.8f, 0.3f);

		private const float ReferenceHeight = 1080f;
		private const float Margin = 10f;

		// Indexed by GuiElementSize, VerySmall to Huge.
		private static readonly float[] IconSizes = { 32f, 40f, 56f, 72f, 96f, 128f };
		private static readonly float[] TextButtonSizes = { 32f, 40f, 48f, 56f, 64f, 80f };
		private static readonly float[] FontSizes = { 16f, 19f, 23f, 28f, 36f, 48f };

		public static float getAdjustedSize(float size)
		{
			return size * Screen.height / ReferenceHeight;
		}

		public static Vector2 getAdjustedSize(Vector2 size)
		{
			return size * (Screen.height / ReferenceHeight);
		}

		public static Vector2 getAdjustedSize(float width, float height)
		{
			return getAdjustedSize(new Vector2(width, height));
		}

		public static float getMargin()
		{
			return getAdjustedSize(Margin);
		}

		public static float getIconSize(GuiElementSize elementSize)
		{
			return getAdjustedSize(IconSizes[(int)elementSize]);
		}

		/// <summary>
		/// Height of a text button.
		/// </summary>
		public static float getTextButtonSize(GuiElementSize elementSize)
		{
			return getAdjustedSize(TextButtonSizes[(int)elementSize]);
		}

		public static int getFontSize(GuiElementSize elementSize)
		{
			return Mathf.RoundToInt(getAdjustedSize(FontSizes[(int)elementSize]));
		}

		/// <summary>
		/// The smallest elements use the small font, all others the normal one.
		/// </summary>
		public static SkinFont getSkinFont(GuiElementSize elementSize)
		{
			return (elementSize == GuiElementSize.VerySmall) ? SkinFont.Small : SkinFont.Normal;
		}
	}
}

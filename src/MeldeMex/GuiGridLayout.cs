using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Grid filled row by row: each column is as wide as its widest element and each row as tall
	/// as its tallest, with the inner margin between cells and the outer margin around them.
	/// </summary>
	public class GuiGridLayout : GuiLayout
	{
		/// <summary>
		/// As many columns as there are elements, so all of them sit in one row.
		/// </summary>
		public const int AUTO = -1;

		private int mColumns;

		public GuiGridLayout(int columns, GuiFlags flags = GuiFlags.None)
		{
			mColumns = columns;
			mFlags = flags;
			layoutElements(false);
		}

		/// <summary>
		/// A width or height set above the content's goes to the last column or row.
		/// </summary>
		protected override void layoutElements(bool place)
		{
			int count = mElements.Count;
			int columns = Mathf.Max(1, (mColumns > 0) ? Mathf.Min(mColumns, count) : count);
			int rows = Mathf.Max(1, (count + columns - 1) / columns);
			float[] widths = new float[columns];
			float[] heights = new float[rows];
			for (int i = 0; i < count; i++)
			{
				Vector2 size = mElements[i].getSize();
				widths[i % columns] = Mathf.Max(widths[i % columns], size.x);
				heights[i / columns] = Mathf.Max(heights[i / columns], size.y);
			}
			Vector2 content = new Vector2(mOuterMargin * 2 + mInnerMargin * (columns - 1), mOuterMargin * 2 + mInnerMargin * (rows - 1));
			for (int i = 0; i < columns; i++)
			{
				content.x += widths[i];
			}
			for (int i = 0; i < rows; i++)
			{
				content.y += heights[i];
			}
			mRect.size = fitSize(content);
			if (place)
			{
				widths[columns - 1] += Mathf.Max(0, mRect.width - content.x);
				heights[rows - 1] += Mathf.Max(0, mRect.height - content.y);
				float y = mRect.y + mOuterMargin;
				for (int row = 0; row < rows; row++)
				{
					float x = mRect.x + mOuterMargin;
					for (int column = 0; column < columns && row * columns + column < count; column++)
					{
						placeElement(mElements[row * columns + column], new Rect(x, y, widths[column], heights[row]));
						x += widths[column] + mInnerMargin;
					}
					y += heights[row] + mInnerMargin;
				}
			}
		}
	}
}

/*
 * Draws a line chart of integer values pulled from a callback. The constructor fetches the first
 * values. After that, update counts down and refresh refetches every 2 seconds, dropping the line
 * renderer. render runs only on Repaint. It lazily rebuilds the style and the line points, then
 * draws a black background, a gray midline, the line, and labels for the top value and half of it.
 */
using UnityEngine;

namespace MeldeMex
{
	public class GuiChart : GuiControl
	{
		private int[] mValues;

		private Vector3 mTextSize;

		private GUIStyle mStyle;

		private int mTopValue;

		/// <summary>
		/// Starts at a full tick because the constructor has already fetched values, so the first
		/// refetch comes 2 seconds later.
		/// </summary>
		private float mTickTime = 2f;

		private LineRenderer2D mLineRenderer2D;

		private ValuesCallback mValuesCallback;

		private const float TickTime = 2f;

		public GuiChart(Vector2 size, ValuesCallback valuesCallback, GuiFlags flags = GuiFlags.None)
		{
			this.mFlags = flags;
			this.mRect.size = size;
			this.mValuesCallback = valuesCallback;
			this.mValues = this.mValuesCallback();
		}

		public override void render()
		{
			// The chart is drawn only during Repaint, so layout and input events do not rebuild
			// points or draw labels twice.
			if (Event.current.type != EventType.Repaint)
			{
				return;
			}
			this.createStyle();
			this.setPoints();
			GUI.DrawTexture(this.mRect, Constants.getBlackTexture());
			float midlineY = this.mRect.y + this.mRect.height * 0.5f;
			// Scales the midline thickness to the screen height, e.g. 2 pixels on a 1080-high
			// screen.
			float lineThickness = (float)Screen.height / 540f;
			GUI.color = Color.gray;
			GUI.DrawTexture(new Rect(this.mRect.x, midlineY, this.mRect.width, lineThickness), Texture2D.whiteTexture);
			GUI.color = Color.white;
			if (this.mLineRenderer2D != null)
			{
				this.mLineRenderer2D.render();
			}
			if (this.hasAnyFlag(GuiFlags.NumbersOnRight))
			{
				float x = this.mRect.x + this.mRect.width - this.mTextSize.x - lineThickness;
				GUI.Label(new Rect(x, this.mRect.y, this.mTextSize.x, this.mTextSize.y), this.mTopValue.ToString(), this.mStyle);
				GUI.Label(new Rect(x, midlineY, this.mTextSize.x, this.mTextSize.y), (this.mTopValue / 2).ToString(), this.mStyle);
			}
			else
			{
				GUI.Label(new Rect(this.mRect.x, this.mRect.y, this.mTextSize.x, this.mTextSize.y), this.mTopValue.ToString(), this.mStyle);
				GUI.Label(new Rect(this.mRect.x, midlineY, this.mTextSize.x, this.mTextSize.y), (this.mTopValue / 2).ToString(), this.mStyle);
			}
		}

		public override void update(float timeStep)
		{
			this.mTickTime -= timeStep;
			if (this.mTickTime < 0f)
			{
				this.refresh();
			}
		}

		public void refresh()
		{
			this.mTickTime = 2f;
			this.mValues = this.mValuesCallback();
			// Clearing the renderer makes the next render call setPoints, which rebuilds the line
			// from the new values.
			this.mLineRenderer2D = null;
		}

		public void setPoints()
		{
			// Fewer than two values build no renderer; render then skips the line and keeps the
			// previous mTopValue for the labels.
			if (this.mLineRenderer2D == null && this.mValues != null && this.mValues.Length >= 2)
			{
				Vector2[] points = new Vector2[this.mValues.Length];
				this.mTopValue = 10;
				for (int i = 0; i < points.Length; i++)
				{
					if (this.mValues[i] > this.mTopValue)
					{
						// Rounds the largest value up to the next multiple of 10 strictly above
						// it: 37 gives 40 and 40 gives 50. All values at or below 10 keep the top
						// at 10.
						this.mTopValue = 10 + 10 * (this.mValues[i] / 10);
					}
				}
				// With n points there are n-1 segments, so the first point sits on the left edge
				// and the last at width - 1.
				int segmentCount = Mathf.Max(1, points.Length - 1);
				for (int j = 0; j < points.Length; j++)
				{
					// A value of 0 maps to the bottom of the rect and mTopValue to its top, then
					// the y is flipped for the line renderer. For example, with y 100, height 200,
					// value 20, top 40 and screen height 1080, the GUI y is 200 and the point y is
					// 880.
					points[j] = new Vector2(this.mRect.x + (this.mRect.width - 1f) * (float)j / (float)segmentCount, (float)Screen.height - (this.mRect.y + this.mRect.height - this.mRect.height * (float)this.mValues[j] / (float)this.mTopValue));
				}
				this.mLineRenderer2D = new LineRenderer2D(points, GuiConstants.getAdjustedSize(2f), Singleton<GuiManager>.Instance.getSkin().getMaterial(SkinMaterial.ChartLine), LineRenderMode.Lines);
			}
		}

		private void createStyle()
		{
			if (this.mStyle == null)
			{
				this.mStyle = new GUIStyle(GUI.skin.label);
				FontDefinition fontDefinition = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Normal);
				fontDefinition.applyToStyle(this.mStyle);
				// Charts no taller than a tenth of the screen height use the Medium font size;
				// taller ones use Large.
				this.mStyle.fontSize = GuiConstants.getFontSize((this.mRect.size.y <= (double)Screen.height * 0.1) ? GuiElementSize.Medium : GuiElementSize.Large);
				this.mStyle.wordWrap = false;
				this.mStyle.margin = new RectOffset(0, 0, 0, 0);
				this.mStyle.padding = new RectOffset(0, 0, 0, 0);
				this.mStyle.border = new RectOffset(0, 0, 0, 0);
				this.mStyle.padding = new RectOffset(0, 0, 0, 0);
				this.mStyle.alignment = (this.hasAnyFlag(GuiFlags.NumbersOnRight) ? TextAnchor.UpperRight : TextAnchor.UpperLeft);
				Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Normal).applyToStyle(this.mStyle);
				// Label boxes are a fixed square a tenth of the screen height on a side, whatever
				// the text.
				this.mTextSize = new Vector2((float)Screen.height * 0.1f, (float)Screen.height * 0.1f);
			}
		}
	}
}

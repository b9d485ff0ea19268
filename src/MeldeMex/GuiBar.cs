/*
 * Draws a horizontal or vertical meter whose fill fraction comes from a float callback, clamped to
 * 0..1 on each update. update polls the name, value and color callbacks and rebuilds the tooltip,
 * optionally easing the shown value toward its target. render then draws a black label that
 * carries the tooltip, plus a tinted fill texture inside a padded inset. The size is fixed at
 * construction from the element size and the Vertical, Narrow and Wide flags, while the text style
 * and fill texture are created on the first render.
 */
using UnityEngine;

namespace MeldeMex
{
    public class GuiBar : GuiControl
    {
        private GUIStyle mTextStyle;
        /// <summary>
        /// Gap between the outer rect and the fill on every side, rounded to whole pixels.
        /// </summary>
        private float mPadding = Mathf.RoundToInt(GuiConstants.getAdjustedSize(2));
        private Texture2D mForegroundTexture;
        GUIContent mRenderContent = new GUIContent();
        /// <summary>
        /// Displayed fraction, which stays within 0..1 after the constructor's update(0). With
        /// Smooth it lags behind the callback value.
        /// </summary>
        private float mCurrentValue;
        private Vector2 mBarSize;
        private Vector2 mBarOffset;
        private Rect mBarTexCoords;
        private Color mColor = Constants.ColorWhite;
        /// <summary>
        /// When above zero, update appends a current/maximum points readout to the tooltip.
        /// </summary>
        private int mMaxPoints = 0;
        private string mTooltip;

        private GuiElementSize mElementSize;
        private StringCallback mNameCallback;
        private FloatCallback mValueCallback;
        private ColorCallback mColorCallback;

        public GuiBar(string name, FloatCallback valueCallback, ColorCallback colorCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
        {            
            mTooltip = name;
            mValueCallback = valueCallback;
            mColorCallback = colorCallback;
            mElementSize = elementSize;
            mFlags = flags;
            mCurrentValue = mValueCallback();

            calculateSize();
            // update(0) clamps the first value and builds the tooltip and color before any render.
            // With Smooth, a zero step cannot move the value, so the raw initial value is only
            // clamped.
            update(0);
        }

        public GuiBar(StringCallback nameCallback, FloatCallback valueCallback, ColorCallback colorCallback, GuiElementSize elementSize,
            GuiFlags flags = GuiFlags.None)
        {
            mNameCallback = nameCallback;
            mValueCallback = valueCallback;
            mColorCallback = colorCallback;
            mElementSize = elementSize;
            mFlags = flags;
            mCurrentValue = mValueCallback();

            calculateSize();
            update(0);
        }

        public GuiBar(StringCallback stringCallback, FloatCallback valueCallback, GuiElementSize elementSize, GuiFlags flags = GuiFlags.None)
        {
            mNameCallback = stringCallback;
            mValueCallback = valueCallback;
            mFlags = flags;
            mElementSize = elementSize;
            mCurrentValue = mValueCallback();

            calculateSize();
            update(0);
        }

        /// <summary>
        /// The unit is half the icon size. Horizontal bars are 6, 10 or 16 units wide and one unit
        /// high, with Narrow checked before Wide. Vertical bars are one unit wide and six high. For
        /// example, icon size 32 and padding 2 give a 160x16 default bar with a 156x12 fill area.
        /// </summary>
        private void calculateSize()
        {
            bool isHorizontal = !hasAnyFlag(GuiFlags.Vertical);

            if (isHorizontal)
            {
                float defaultSize = GuiConstants.getIconSize(mElementSize) / 2;
                if (hasAnyFlag(GuiFlags.Narrow))
                {
                    mRect.size = new Vector2(defaultSize * 6, defaultSize);
                }
                else if (hasAnyFlag(GuiFlags.Wide))
                {
                    mRect.size = new Vector2(defaultSize * 16, defaultSize);
                }
                else
                {
                    mRect.size = new Vector2(defaultSize * 10, defaultSize);
                }
            }
            else
            {
                var defaultSize = GuiConstants.getIconSize(mElementSize) / 2;
                mRect.size = new Vector2(defaultSize, defaultSize * 6);
            }

            mBarOffset = new Vector2(mPadding, mPadding);
            mBarSize = mRect.size - mBarOffset * 2;
            if (hasAnyFlag(GuiFlags.Vertical))
            {
                mBarTexCoords = new Rect(0, 0, 1, 1);
            }
            else
            {
                mBarTexCoords = new Rect(0, 0, 1, 1);
            }
        }

        public override void render()
        {
            createStyle();
            GUI.Label(mRect, mRenderContent, mTextStyle);
            // At zero nothing is filled, and the black label alone shows the empty bar.
            if (mCurrentValue > 0)
            {
                Vector2 barRectOffset = mRect.position + mBarOffset;
                GUI.color = mColor;
                if (hasAnyFlag(GuiFlags.Vertical))
                {
                    // Shrinking the texture coordinates by the same fraction as the rect crops the
                    // texture instead of squashing it. The vertical fill is anchored at the bottom
                    // by moving y down by (1 - value) of the height: value 0.25 on a 120-pixel bar
                    // starts 90 pixels down.
                    mBarTexCoords.height = mCurrentValue;
                    Rect barRect = new Rect(barRectOffset.x, barRectOffset.y + (1 - mCurrentValue) * mBarSize.y,
                    mBarSize.x,
                    mBarSize.y * mCurrentValue);
                    GUI.DrawTextureWithTexCoords(barRect, mForegroundTexture, mBarTexCoords);
                }
                else
                {
                    mBarTexCoords.width = mCurrentValue;
                    Rect barRect = new Rect(barRectOffset.x, barRectOffset.y,
                    mBarSize.x * mCurrentValue,
                    mBarSize.y);
                    GUI.DrawTextureWithTexCoords(barRect, mForegroundTexture, mBarTexCoords);
                }
                // Resets the global tint so that controls drawn after this bar are not colored.
                GUI.color = Constants.ColorWhite;
            }
        }

        public override void update(float timeStep)
        {
            if (mNameCallback != null)
            {
                mTooltip = mNameCallback();
            }

            float newValue = Mathf.Clamp01(mValueCallback());
            // Smooth moves by at most timeStep per call, which is one full bar per second of
            // steps: going from 0.2 toward 0.8 with timeStep 0.016 gives 0.216. A difference of
            // 0.001 or less snaps to the target, so the value settles exactly.
            if (hasAnyFlag(GuiFlags.Smooth))
            {
                float diff = newValue - mCurrentValue;
                if (Mathf.Abs(diff) > 0.001f)
                {
                    float actualMove = Mathf.Min(Mathf.Abs(diff), timeStep);
                    mCurrentValue = Mathf.Clamp01(mCurrentValue + Mathf.Sign(diff) * actualMove);
                }
                else
                {
                    mCurrentValue = newValue;
                }
            }
            else
            {
                mCurrentValue = newValue;
            }

            mRenderContent.tooltip = mTooltip;
            if (mMaxPoints > 0)
            {
                // With value 0.5 and max 40 this appends " 20/40". If DisplayPercentage is also
                // set, " 50%" follows.
                mRenderContent.tooltip += " " + Mathf.RoundToInt(mCurrentValue * mMaxPoints) + "/" + Mathf.RoundToInt(mMaxPoints);
            }

            if(hasAnyFlag(GuiFlags.DisplayPercentage))
            {
                mRenderContent.tooltip += " " + Mathf.RoundToInt(mCurrentValue * 100) + "%";
            }

            if (mColorCallback != null)
            {
                mColor = mColorCallback();
            }
        }

        /// <summary>
        /// Runs only while mTextStyle is null, so later flag changes do not rebuild it. When no
        /// skin is set it falls back to Unity's white texture; otherwise it uses the vertical,
        /// narrow or regular bar texture.
        /// </summary>
        public void createStyle()
        {
            if (mTextStyle == null)
            {
                mTextStyle = new GUIStyle(GUI.skin.label);
                mTextStyle.alignment = TextAnchor.MiddleCenter;
                mTextStyle.fontSize = GuiConstants.getFontSize(mElementSize);
                mTextStyle.fontStyle = FontStyle.Bold;
                mTextStyle.normal.background = Constants.getBlackTexture();

                mForegroundTexture = Texture2D.whiteTexture;
                GuiSkin skin = GuiManager.Instance.getSkin();
                if (skin != null)
                {
                    if (hasAnyFlag(GuiFlags.Vertical))
                    {
                        mForegroundTexture = skin.getTexture(SkinTexture.BarVertical);
                    }
                    else if (hasAnyFlag(GuiFlags.Narrow))
                    {
                        mForegroundTexture = skin.getTexture(SkinTexture.BarHorizontalNarrow);
                    }
                    else
                    {
                        mForegroundTexture = skin.getTexture(SkinTexture.BarHorizontal);
                    }
                }
            }
        }

        public void setTooltip(string tooltip)
        {
            mTooltip = tooltip;
        }

        public void setMaxPoints(int maxPoints)
        {
            mMaxPoints = maxPoints;
        }

        public void setColor(Color color)
        {
            // When a color callback was given, the next update overwrites this color.
            mColor = color;
        }
    }
}

/*
 * Button that, after its normal rendering, draws an optional overlay image enlarged by a margin
 * and an optional small corner badge with text. Both overlays are set by setter calls after
 * construction. They are drawn in that order on every render, so the badge lies on top of the
 * overlay image.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// Gui button that can overlay an image on top of the button, as well as an optional corner overlay.
  /// This does not take flags, it centers horizontally and vertically.
  /// </summary>
  public class GuiOverlayButton : GuiButton
  {
    private float mMargin;

    private Texture2D mOverlayImage;

    private float mCornerSize;
    private Texture2D mCornerOverlay;
    private string mCornerText;
    private GUIStyle mTextStyle;

    /// <summary>
    /// Passes 0 and GuiFlags.None to the base button, so callers cannot supply flags.
    /// </summary>
    public GuiOverlayButton(Texture2D image, string toltip, GuiElementSize elementSize, VoidParameterCallback callback, object tag)
      : base(image, toltip, elementSize, callback, tag, 0, GuiFlags.None)
    {
    }

    public void setOverlayImage(Texture2D overlayImage, float margin)
    {
      mOverlayImage = overlayImage;
      mMargin = margin;
    }

    public void setCornerOverlay(Texture2D overlayImage, string text, float cornerSize)
    {
      mCornerOverlay = overlayImage;
      mCornerText = text;
      mCornerSize = cornerSize;
    }

    override public void render()
    {
      base.render();

      createStyle();

      if( mOverlayImage != null )
      {
        Rect rect = mRect;
        // Grows the rect by the margin on every side: a 40x40 button at (100,100) with margin 4
        // gets a 48x48 overlay at (96,96).
        rect.position -= new Vector2(mMargin, mMargin);
        rect.size += (new Vector2(mMargin, mMargin) * 2);
        GUI.DrawTexture(rect, mOverlayImage);
      }

      // The badge needs both an image and a text, and both stay null until setCornerOverlay is
      // called.
      if( mCornerOverlay != null && mCornerText != null )
      {
        Rect rect = mRect;
        // Centers the badge on the bottom-right corner: a 40x40 rect at (100,100) with cornerSize
        // 16 gives a 16x16 badge at (132,132).
        rect.position += rect.size - (new Vector2(mCornerSize, mCornerSize) * 0.5f);
        rect.size = new Vector2(mCornerSize, mCornerSize);
        GUI.DrawTexture(rect, mCornerOverlay);
        GUI.Label(rect, mCornerText, mTextStyle);
      }
    }

    private void createStyle()
    {
      if( mTextStyle == null )
      {
        mTextStyle = new GUIStyle(GUI.skin.label);
        mTextStyle.alignment = TextAnchor.MiddleCenter;
        FontDefinition fontDefinition = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(SkinFont.Small);
        fontDefinition.applyToStyle(mTextStyle);
        // Set after the font definition is applied, so the very small size is the one in effect.
        mTextStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.VerySmall);
      }
    }
  }
}

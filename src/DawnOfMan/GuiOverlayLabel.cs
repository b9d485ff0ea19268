/*
 * Image label that draws an optional overlay image enlarged by a margin and an optional text badge
 * in the corner, on top of its normal rendering. The badge text uses a bold, very small label
 * style built on first render.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// Gui label that can overlay an image on top of the button, as well as an optional corner overlay
  /// </summary>
  public class GuiOverlayLabel : GuiLabel
  {
    private float mMargin;

    private Texture2D mOverlayImage;

    private float mCornerSize;
    private Texture2D mCornerOverlay;
    private string mCornerText;
    private GUIStyle mTextStyle;

    /// <summary>
    /// The base label gets the image, null as its second argument and no flags.
    /// </summary>
    public GuiOverlayLabel(Texture2D image, GuiElementSize elementSize)
      : base(image, null, elementSize, GuiFlags.None)
    {
    }

    public void setOverlayImage(Texture2D overlayImage, float margin)
    {
      mOverlayImage = overlayImage;
      mMargin = margin;
    }

    override public void render()
    {
      base.render();

      createStyle();

      if( mOverlayImage != null )
      {
        Rect rect = mRect;
        rect.position -= new Vector2(mMargin, mMargin);
        // The margin is added on each side, so the overlay is 2 * margin wider and taller than the
        // label.
        rect.size += (new Vector2(mMargin, mMargin) * 2);
        GUI.DrawTexture(rect, mOverlayImage);
      }

      if( mCornerOverlay != null && mCornerText != null )
      {
        Rect rect = mRect;
        // The badge's center sits on the label's bottom-right corner, with half of it outside the
        // label.
        rect.position += rect.size - (new Vector2(mCornerSize, mCornerSize) * 0.5f);
        rect.size = new Vector2(mCornerSize, mCornerSize);
        GUI.DrawTexture(rect, mCornerOverlay);
        GUI.Label(rect, mCornerText, mTextStyle);
      }
    }

    private void createStyle()
    {
      // No skin font definition is applied here; only alignment, size and bold are set.
      if( mTextStyle == null )
      {
        mTextStyle = new GUIStyle(GUI.skin.label);
        mTextStyle.alignment = TextAnchor.MiddleCenter;
        mTextStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.VerySmall);
        mTextStyle.fontStyle = FontStyle.Bold;
      }
    }

    public void setCornerOverlay(Texture2D overlayImage, string text, float cornerSize)
    {
      mCornerOverlay = overlayImage;
      mCornerText = text;
      mCornerSize = cornerSize;
    }
  }
}

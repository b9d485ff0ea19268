using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// A gui element that draws an icon behind another gui element.
  /// </summary>
  public class GuiMarker : GuiElement
  {
    private GuiElementSize mElementSize;
    private GuiElement mElement;
    private Texture2D mMarkerTextuire;

    public GuiMarker(GuiElement element, GuiElementSize elementSize = GuiElementSize.Medium)
    {
      mElementSize = elementSize;
      mElement = element;
      mMarkerTextuire = GlobalResources.getUiImage(UiImage.UiMarker);
      mRect.size = element.getSize();

      if( element.hasAnyFlag(GuiFlags.CenterVertically) == true )
      {
        mFlags |= GuiFlags.CenterVertically;
      }
    }

    override public void render()
    {
      float width = mRect.size.x;
      float height = mRect.size.y;
      float iconSize = GuiConstants.getIconSize(mElementSize);
      Vector2 iconSizeVector = new Vector2(iconSize, iconSize);

      // Centres a three-icon-wide marker on the element: it starts one icon up and left from the
      // centred icon slot.
      Vector2 lastPosition = mRect.position - iconSizeVector + ((new Vector2(width - iconSize, height - iconSize)) * 0.5f);
      Rect rect = new Rect(lastPosition, iconSizeVector * 3.0f);

      // When the marker would start above the screen it is drawn flipped vertically through
      // inverted texture coordinates.
      if( lastPosition.y < 0 )
      {
        //if the image is off top of the screen, it needs to be flipped
        rect.position = lastPosition;
        GUI.DrawTextureWithTexCoords(rect, mMarkerTextuire, new Rect(0, 1, 1, -1));
      }
      else
      {
        GUI.DrawTexture(rect, mMarkerTextuire);
      }

      //render element
      mElement.setPosition(mRect.position);
      // The element is drawn after the marker, so it stays in front of the marker texture.
      mElement.render();
    }

    override public void update(float timeStep)
    {
      mElement.update(timeStep);
    }

    override public void onEvent()
    {
      mElement.onEvent();
    }
  }
}

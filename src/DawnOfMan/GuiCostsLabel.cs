/*
 * Draws a row of resource costs from an EntityAmounts list. Each entry appears either as an icon
 * plus a number or, when condensed, as the icon repeated once per unit. The constructor computes
 * the width once from the entries and the margin, and sets the height to one small icon. render
 * then walks the same entries from left to right, using a lazily built label style for the numbers
 * and the tooltips.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// Gui control that displays resource costs for a given task.
  /// </summary>
  public class GuiCostsLabel : GuiControl
  {
    private bool mCondensed;
    private float mMargin;
    private GUIStyle mStyle;
    private EntityAmounts mAmounts;

    public GuiCostsLabel(EntityAmounts costs, bool condensed = false)
    {
      // Default spacing is half the standard GUI margin.
      mMargin = GuiConstants.getMargin() * 0.5f;
      mAmounts = costs;
      mCondensed = condensed;
      calculateSize();
    }

    public GuiCostsLabel(EntityAmounts costs, float margin, bool condensed = false)
    {
      mMargin = margin;
      mAmounts = costs;
      mCondensed = condensed;
      calculateSize();
    }

    /// <summary>
    /// Example, not condensed, with two entries, 32-pixel icons and margin 4: 64 + 4 + 64 = 132.
    /// Only gaps between entries add margin, and entries with zero amount still take room.
    /// </summary>
    private void calculateSize()
    {
      int count = mAmounts.getEntryCount();
      mRect.width = 0;
      for( int i = 0; i < count; i++ )
      {
        float iconSize = GuiConstants.getIconSize(GuiElementSize.Small);
        if( i < count - 1 )
        {
          mRect.width += mMargin;
        }
        if( mCondensed == true )
        {
          mRect.width += (iconSize)*mAmounts.getEntry(i).getAmount();
        }
        else
        {
          // Room for the icon and the number beside it.
          mRect.width += (iconSize) * 2;
        }
      }
      mRect.height = GuiConstants.getIconSize(GuiElementSize.Small);
    }

    override public void render()
    {
      createStyle();
      Vector2 position = mRect.position;
      int entryCount = mAmounts.getEntryCount();
      for( int i = 0; i < entryCount; i++ )
      {
        EntityAmount entry = mAmounts.getEntry(i);
        // Entries whose amount is zero or less draw nothing.
        if( entry.getAmount() > 0 )
        {
          Texture2D image = entry.getEntityType().getIcon();
          string amount = entry.getAmount().ToString();
          // Icons are squares as tall as the control, which calculateSize set to the small icon
          // size.
          Vector2 imageSize = new Vector2(mRect.height, mRect.height);

          if( mCondensed == true )
          {
            for( int j = 0; j < entry.getAmount(); j++ )
            {
              GUI.DrawTexture(new Rect(position, imageSize), image);
              position.x += mRect.height + mMargin;
            }
          }
          else
          {
            Vector2 labelPosition = position;
            GUI.DrawTexture(new Rect(position, imageSize), image);
            position.x += mRect.height + mMargin;
            GUI.Label(new Rect(position, imageSize), amount, mStyle);
            position.x += mRect.height + mMargin;
            imageSize.x *= 2;
            // An invisible label spanning both icon and number carries the entity type name as its
            // tooltip.
            GUI.Label(new Rect(labelPosition, imageSize), new GUIContent(string.Empty, entry.getEntityType().getName()), mStyle);
          }
        }
      }
    }

    private void createStyle()
    {
      // Built on first render because GUI.skin can only be read during Unity's OnGUI pass.
      if( mStyle == null )
      {
        mStyle = new GUIStyle(GUI.skin.label);
        mStyle.fontSize = GuiConstants.getFontSize(GuiElementSize.Small);
        mStyle.normal.textColor = GuiSettings.Instance.TextColor;
        mStyle.padding = new RectOffset(0, 0, 0, 0);
        mStyle.margin = new RectOffset(0, 0, 0, 0);
        mStyle.border = new RectOffset(0, 0, 0, 0);
        mStyle.alignment = TextAnchor.MiddleLeft;

        FontDefinition fontDefinition = Singleton<GuiManager>.Instance.getSkin().getFontDefinition(GuiConstants.getSkinFont(GuiElementSize.Small));
        fontDefinition.applyToStyle(mStyle);
      }
    }
  }
}

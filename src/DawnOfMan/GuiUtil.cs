/*
 * Factories for the menu GUI. They make buttons in three sizes that share the same enter sound,
 * text colors and normal font, plus title and subtitle labels and icon-plus-text rows for
 * requirements and entities. Resource types keep their own icon colors, while other entity icons
 * are tinted with the settings' IconColor. The class also repeats GameUtil's shortcut text, folder
 * paths and floor raycasts, but the raycasts here hit only the terrain layer, not bridges.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
  public static class GuiUtil
  {
    private const string SavesFolderName = "Saves";

    public static string createShortcutText(GameAction gameAction)
    {
      return Util.createShortcutText(Singleton<Settings>.Instance.getBinding(gameAction));
    }

    public static Vector3 floorPosition(Vector3 position)
    {
      RaycastHit raycastHit;
      // Only the terrain mask is used, so a bridge overhead is ignored and the returned point is
      // the ground below it.
      if (Physics.Raycast(position + Constants.Vector3Up * 200f, Constants.Vector3Down, out raycastHit, 400f,
                          TerrainConstants.TerrainLayerMask))
      {
        return raycastHit.point;
      }
      throw new Exception("Could not find floor for position: " + position);
    }

    public static Vector3 floorPosition(Vector3 position, out Vector3 normal)
    {
      RaycastHit raycastHit;
      // Probes from 100 above over 200 units; the returned normal is the terrain surface normal at
      // the hit.
      if (Physics.Raycast(position + Constants.Vector3Up * 100f, Constants.Vector3Down, out raycastHit, 200f,
                          TerrainConstants.TerrainLayerMask))
      {
        normal = raycastHit.normal;
        return raycastHit.point;
      }
      throw new Exception("Could not find floor for position: " + position);
    }

    public static string getProfileFolder()
    {
      return Util.getFilesFolder() + "/" + FolderConstants.Profile + "/";
    }

    public static string getSettingsFolder()
    {
      return Util.getFilesFolder() + "/" + FolderConstants.Settings + "/";
    }

    /// <summary>
    /// Medium-size button. The styling below matches createSmallMenuButton and
    /// createLargeMenuButton, so the three stay alike only if they are edited together.
    /// </summary>
    public static GuiButton createMenuButton(string text, VoidCallback callback, GuiFlags flags = GuiFlags.None)
    {
      GuiButton result = new GuiButton(text, GuiElementSize.Medium, callback, 0f, flags);
      result.setEnterSound(AudioList<AudioListGlobal>.Instance.ButtonEnter);
      result.setTextColor(GuiSettings.Instance.ButtonTextColor);
      result.setTextHoverColor(GuiSettings.Instance.ButtonTextColorHover);
      result.setSkinFont(SkinFont.Normal);
      return result;
    }

    public static GuiButton createSmallMenuButton(string text, VoidCallback callback, GuiFlags flags = GuiFlags.None)
    {
      GuiButton result = new GuiButton(text, GuiElementSize.Small, callback, 0f, flags);
      result.setEnterSound(AudioList<AudioListGlobal>.Instance.ButtonEnter);
      result.setTextColor(GuiSettings.Instance.ButtonTextColor);
      result.setTextHoverColor(GuiSettings.Instance.ButtonTextColorHover);
      result.setSkinFont(SkinFont.Normal);
      return result;
    }

    public static GuiButton createLargeMenuButton(string text, VoidCallback callback, GuiFlags flags = GuiFlags.None)
    {
      GuiButton result = new GuiButton(text, GuiElementSize.Large, callback, 0f, flags);
      result.setEnterSound(AudioList<AudioListGlobal>.Instance.ButtonEnter);
      result.setTextColor(GuiSettings.Instance.ButtonTextColor);
      result.setTextHoverColor(GuiSettings.Instance.ButtonTextColorHover);
      result.setSkinFont(SkinFont.Normal);
      return result;
    }

    public static GuiButton createBackButton(VoidCallback callback, GuiFlags flags = GuiFlags.None)
    {
      // CancelSound is added to whatever flags the caller passes, so a back button always has it;
      // the label comes from the menu_back string.
      return createMenuButton(StringList.get("menu_back"), callback, flags | GuiFlags.CancelSound);
    }

    public static GuiLabel createMenuTitle(string text, GuiFlags flags = GuiFlags.None)
    {
      GuiLabel result = new GuiLabel(text, GuiElementSize.Huge, GuiFlags.AutoSize);
      result.setSkinFont(SkinFont.Title);
      result.setTextColor(GuiSettings.Instance.TextColorTitles);
      return result;
    }

    public static GuiLabel createMenuSubtitle(string text, GuiFlags flags = GuiFlags.None)
    {
      // Same as createMenuTitle but Large size and the ordinary text color.
      GuiLabel result = new GuiLabel(text, GuiElementSize.Large, GuiFlags.AutoSize);
      result.setSkinFont(SkinFont.Title);
      result.setTextColor(GuiSettings.Instance.TextColor);
      return result;
    }

    public static GuiLayout createRequirementLabel(string text)
    {
      // Text-only row: with a null image the layout skips the icon.
      return createRequirementLabel(null, text, false);
    }

    public static GuiLayout createRequirementLabel(EntityType entityType)
    {
      // Resource icons are passed as colored, so they are shown untinted; any other entity type's
      // icon gets the IconColor tint.
      if (entityType is ResourceType)
      {
        return createRequirementLabel(entityType.getIcon(), entityType.getName(), true);
      }
      return createRequirementLabel(entityType.getIcon(), entityType.getName());
    }

    public static GuiLayout createRequirementLabel(Texture2D image, string text, bool coloredImage = false)
    {
      GuiGridLayout guiLayout = new GuiGridLayout(-1);
      guiLayout.setOuterMargin(0f);
      // Icon and text sit a quarter margin apart with no outer margin, tighter than the half
      // margin in createEntityLabel.
      guiLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);

      if (image != null)
      {
        if (coloredImage)
        {
          guiLayout.add(new GuiImage(image, GuiElementSize.VerySmall));
        }
        else
        {
          // An uncolored image is wrapped in a GuiModifier carrying IconColor.
          guiLayout.add(new GuiModifier(new GuiImage(image, GuiElementSize.VerySmall), GuiSettings.Instance.IconColor));
        }
      }

      GuiLabel label = new GuiLabel(text, GuiElementSize.Small);
      label.setTextColor(GuiSettings.Instance.TextColorDark);
      guiLayout.add(label);
      return guiLayout;
    }

    /// <summary>
    /// Larger form of the requirement row: a small icon and a medium label in the normal text
    /// color, always with an icon. entityType must be non-null.
    /// </summary>
    public static GuiLayout createEntityLabel(EntityType entityType)
    {
      GuiGridLayout guiLayout = new GuiGridLayout(-1);
      guiLayout.setOuterMargin(0f);
      guiLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);

      if (entityType is ResourceType)
      {
        guiLayout.add(new GuiImage(entityType.getIcon(), GuiElementSize.Small));
      }
      else
      {
        guiLayout.add(new GuiModifier(new GuiImage(entityType.getIcon(), GuiElementSize.Small),
                                      GuiSettings.Instance.IconColor));
      }

      GuiLabel label = new GuiLabel(entityType.getName(), GuiElementSize.Medium);
      label.setTextColor(GuiSettings.Instance.TextColor);
      guiLayout.add(label);
      return guiLayout;
    }
  }
}

/*
 * Static helpers for the game. They build the saves, profile and settings folder paths under
 * Util.getFilesFolder and find the most recently written save. They also read input bindings from
 * the Settings singleton, snap positions to terrain or bridges with a downward raycast, and wrap
 * text in rich-text color tags. The class holds no state, so each call reads the singleton or the
 * file system afresh.
 */
using System;
using System.IO;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
  public static class GameUtil
  {
    private const string SavesFolderName = "Saves";

    /// <summary>
    /// Creating the directory does nothing when it already exists, so callers always get an
    /// existing path.
    /// </summary>
    public static String getSavesFolder()
    {
      string result = Util.getFilesFolder() + "/" + SavesFolderName;
      Directory.CreateDirectory(result);
      return result;
    }

    public static String getLatestSave()
    {
      String savesFolder = getSavesFolder();
      if (Directory.Exists(savesFolder))
      {
        String[] filenames = Directory.GetFiles(savesFolder, "*.sav");
        String result = null;
        DateTime lastWriteTime = new DateTime();
        for (int i = 0; i < filenames.Length; ++i)
        {
          DateTime otherLastWriteTime = File.GetLastWriteTime(filenames[i]);
          // The first file is taken unconditionally, and later files replace it only when strictly
          // newer, so on equal times the earlier listed file is kept. Returns null when there is
          // no .sav file.
          if ((result == null) || (otherLastWriteTime > lastWriteTime))
          {
            result = filenames[i];
            lastWriteTime = otherLastWriteTime;
          }
        }
        return result;
      }
      return null;
    }

    public static bool isGameActionActive(GameAction gameAction)
    {
      return Singleton<Settings>.Instance.getBinding(gameAction).isActive();
    }

    public static bool isGameActionDown(GameAction gameAction)
    {
      return Singleton<Settings>.Instance.getBinding(gameAction).isDown();
    }

    public static float getInputAxis(GameAction negative, GameAction positive)
    {
      Settings settings = Singleton<Settings>.Instance;
      return Binding.getAxis(settings.getBinding(negative), settings.getBinding(positive));
    }

    public static string createShortcutText(GameAction gameAction)
    {
      return Util.createShortcutText(Singleton<Settings>.Instance.getBinding(gameAction));
    }

    public static Vector3 tryFloorPosition(Vector3 position)
    {
      RaycastHit raycastHit;
      // Casts down 400 units from 200 above the position, so it finds ground up to 200 above or
      // below; on a miss it returns the position unchanged instead of throwing.
      return (Physics.Raycast(position + Constants.Vector3Up * 200f,
                              Constants.Vector3Down, out raycastHit, 400f,
                              TerrainConstants.TerrainLayerMask | GameConstants.BridgesLayerMask)) ?
             raycastHit.point : position;
    }

    public static Vector3 floorPosition(Vector3 position)
    {
      RaycastHit raycastHit;
      if (Physics.Raycast(position + Constants.Vector3Up * 200f, Constants.Vector3Down, out raycastHit, 400f,
                          TerrainConstants.TerrainLayerMask | GameConstants.BridgesLayerMask))
      {
        return raycastHit.point;
      }
      throw new Exception("Could not find floor for position: " + position);
    }

    public static Vector3 floorPosition(Vector3 position, out Vector3 normal)
    {
      RaycastHit raycastHit;
      // Shorter probe than the other overload: it starts 100 above and spans 200, so a floor more
      // than 100 units away is missed and this throws.
      if (Physics.Raycast(position + Constants.Vector3Up * 100f, Constants.Vector3Down, out raycastHit, 200f,
                          TerrainConstants.TerrainLayerMask | GameConstants.BridgesLayerMask))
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

    public static string highlightText(string text, string textToHighlight)
    {
      // Every occurrence is wrapped; an empty textToHighlight makes string.Replace throw
      // ArgumentException.
      return text.Replace(textToHighlight, "<color=#FFDDAFFF>" + textToHighlight + "</color>");
    }

    public static string highlightText(string text)
    {
      return "<color=#FFDDAFFF>" + text + "</color>";
    }

    public static string highlightText(string text, Color color)
    {
      // ToHtmlStringRGB drops alpha, so the tag color is always opaque.
      return "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>";
    }
  }
}

/*
 * Expands placeholders in text. With Controls, each known control token becomes the current
 * binding text from Settings, wrapped in a highlight color tag. With Markup, (b) and (/b) become
 * the opening and closing color tags. Controls runs before Markup.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// Bit flags; All sets both, and a value of 0 leaves the string unchanged.
  /// </summary>
  [System.Flags]
  public enum ReplacementFlags
  {
    Controls = 0x1 << 0,
    Markup   = 0x1 << 1,
    All = Controls | Markup
  }

  public static class StringReplacer
  {
    public static string replace(string str, ReplacementFlags flags)
    {
      if ((flags & ReplacementFlags.Controls) != 0)
      {
        str = replace(str, "(camera_move_keys)",
                      Singleton<Settings>.Instance.getCameraMoveString());

        str = replace(str, "(camera_rotate_keys)",
                      Singleton<Settings>.Instance.getCameraRotateString());

        str = replace(str, "(primal_vision_key)",
                      Singleton<Settings>.Instance.getBindingString(GameAction.PrimalVision));

        str = replace(str, "(techs_key)",
                      Singleton<Settings>.Instance.getBindingString(GameAction.OpenPanelTechs));

        str = replace(str, "(timescale8_key)",
                      Singleton<Settings>.Instance.getBindingString(GameAction.Timescale8));

        str = replace(str, "(camera_center_town_key)",
                      Singleton<Settings>.Instance.getBindingString(GameAction.CameraCenterTown));


        str = replace(str, "(hunter_selection_key)",
                      Singleton<Settings>.Instance.getBindingString(GameAction.HunterSelection));

        str = replace(str, "(fighter_selection_key)",
                      Singleton<Settings>.Instance.getBindingString(GameAction.FighterSelection));
      }

      if ((flags & ReplacementFlags.Markup) != 0)
      {
        str = str.Replace("(b)", "<color=#FFDDAFFF>");
        str = str.Replace("(/b)", "</color>");
      }

      return str;
    }

    private static string replace(string str, string stringToReplace, string replacement)
    {
      // Returns str unchanged when the token is absent; the caller has already fetched the binding
      // text either way.
      if (str.Contains(stringToReplace))
      {
        return (str = str.Replace(stringToReplace, "<color=#FFDDAFFF>" + replacement + "</color>"));
      }
      return str;
    }
  }
}

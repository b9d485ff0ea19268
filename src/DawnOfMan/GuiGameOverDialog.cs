/*
 * Shows a modal game-over message with a single OK button, and pauses game time as soon as it is
 * built. Any close of this dialog, whether from the button or from other code, asks the game GUI
 * manager to quit the game.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
  /// <summary>
  /// Gui dialog that is displayed when the game has ended.
  /// </summary>
  public class GuiGameOverDialog : GuiGameDialog
  {
    public GuiGameOverDialog(SfxDefinition2D enterSound = null, SfxDefinition2D exitSound = null)
    {
      string title = StringList.get("game_over_title");
      // Trimming drops outer whitespace, and doubling each newline puts an empty line between
      // paragraphs: "a\nb" becomes "a\n\nb".
      string text = StringList.get("game_over_text").Trim().Replace("\n", "\n\n");

      GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
      layout.setOuterMargin(GuiConstants.getMargin() * 2.0f);
      layout.setInnerMargin(GuiConstants.getMargin());
      GuiLabel label = new GuiLabel(text, GuiElementSize.Small, GuiFlags.CenterVertically, Screen.height * 0.395f);
      label.setTextColor(GuiSettings.Instance.TextColor);

      GuiGridLayout bgLayout = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
      bgLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
      bgLayout.add(label);
      bgLayout.add(new GuiSpacing(GuiElementSize.Medium));
      layout.add(bgLayout);

      GuiButton button = GuiUtil.createMenuButton(StringList.get("ok"), onOk, GuiFlags.CenterHorizontally);
      button.setEnterSound(enterSound);
      button.setExitSound(exitSound);
      layout.add(button);

      mPanel = Singleton<GuiManager>.Instance.createPanel(layout, title, AlignmentFlags.None, GuiPanelFlags.Modal);
      mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
      mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);

      TimeManager.CurrentInstance.realPause();
    }

    private void onOk()
    {
      close();
    }

    override public void close()
    {
      base.close();
      // Runs on every close call, because base.close only guards the panel removal.
      GameGuiManager.CurrentInstance.requestQuitGame();
    }
  }
}

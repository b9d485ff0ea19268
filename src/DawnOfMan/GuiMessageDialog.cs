/*
 * Shows a modal message panel with a title, a markup-processed text and an OK button. Building it
 * plays a dialog sound and pauses game time. Closing removes the panel and unpauses, and pressing
 * OK also requests a GUI refresh after the close.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
  /// <summary>
  /// Gui dialog that displays information with a OK button.
  /// </summary>
  public class GuiMessageDialog : GuiGameDialog
  {
    public GuiMessageDialog(string title, string text, SfxDefinition2D enterSound = null, SfxDefinition2D exitSound = null)
    {
      GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
      layout.setOuterMargin(GuiConstants.getMargin() * 2.0f);
      layout.setInnerMargin(GuiConstants.getMargin());
      // Example: on a 1080-pixel-high screen the text box is at least 216 pixels tall, so short
      // messages still get a sizeable panel.
      float minHeight = Screen.height * 0.2f;
      // Trailing whitespace is trimmed before markup replacement, so it adds no empty lines at the
      // bottom.
      GuiLabel label = new GuiLabel(StringReplacer.replace(text.TrimEnd(), ReplacementFlags.Markup), GuiElementSize.Small, GuiFlags.CenterVertically | GuiFlags.CenterHorizontally, Screen.height * 0.425f);
      label.setTextColor(GuiSettings.Instance.TextColor);
      if( label.getHeight() < minHeight )
      {
        label.setHeight(minHeight);
      }

      GuiGridLayout bgLayout = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
      bgLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
      bgLayout.add(label);
      layout.add(bgLayout);

      GuiButton button = GuiUtil.createMenuButton(StringList.get("ok"), onOk, GuiFlags.CenterHorizontally);
      button.setEnterSound(enterSound);
      button.setExitSound(exitSound);
      layout.add(button);

      Singleton<SfxPlayer>.Instance.play2D(AudioList<AudioListGameUi>.Instance.MessageDialog, AudioFlags.None, 1.0f, 0.0f);

      mPanel = Singleton<GuiManager>.Instance.createPanel(layout, title, AlignmentFlags.None, GuiPanelFlags.Modal);
      mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
      mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
      // Matched by the unpause in close.
      TimeManager.CurrentInstance.realPause();
    }

    private void onOk()
    {
      close();
      GameGuiManager.CurrentInstance.requestRefresh();
    }

    override public void close()
    {
      base.close();
      TimeManager.CurrentInstance.unpause();
    }
  }
}

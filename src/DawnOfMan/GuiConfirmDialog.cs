/*
 * Builds a modal yes/no panel around a text whose markup is replaced first. The panel exists from
 * construction on. Either button closes it through the base dialog and then invokes the stored
 * callback for that button, if one was given.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// Gui dialog that displays yes and no buttons.
  /// </summary>
  public class GuiConfirmDialog : GuiGameDialog
  {
    private VoidCallback mYesCallback;
    private VoidCallback mNoCallback;

    public GuiConfirmDialog(string text, VoidCallback yesCallback, VoidCallback noCallback = null, SfxDefinition2D enterSound = null)
    {
      text = StringReplacer.replace(text, ReplacementFlags.Markup);
      // Outer layout is one column holding the boxed text and then the button row.
      GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
      layout.setOuterMargin(GuiConstants.getMargin() * 2.0f);
      layout.setInnerMargin(GuiConstants.getMargin());
      GuiLabel label = new GuiLabel(text, GuiElementSize.Small, GuiFlags.CenterVertically | GuiFlags.CenterHorizontally, Screen.height * 0.395f);
      label.setTextColor(GuiSettings.Instance.TextColor);
      GuiGridLayout bgLayout = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
      bgLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
      bgLayout.add(label);
      bgLayout.add(new GuiSpacing(GuiElementSize.Medium));
      layout.add(bgLayout);


      // Two columns, so No lands on the left and Yes on the right, in the order they are added.
      GuiGridLayout buttonLayout = new GuiGridLayout(2, GuiFlags.None);
      buttonLayout.setOuterMargin(0);
      buttonLayout.setInnerMargin(GuiConstants.getMargin());
      GuiButton noButton = GuiUtil.createMenuButton(StringList.get("no"), onNo, GuiFlags.None);
      noButton.setEnterSound(enterSound);
      buttonLayout.add(noButton);
      GuiButton yesButton = GuiUtil.createMenuButton(StringList.get("yes"), onYes, GuiFlags.None);
      yesButton.setEnterSound(enterSound);
      buttonLayout.add(yesButton);
      layout.add(buttonLayout);

      mPanel = Singleton<GuiManager>.Instance.createPanel(layout, StringList.get("confirm_title"), AlignmentFlags.None, GuiPanelFlags.Modal);
      mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
      mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);

      mYesCallback = yesCallback;
      mNoCallback = noCallback;
    }

    private void onYes()
    {
      // Closing before the callback means a callback that opens another dialog or checks isVisible
      // already sees this one removed.
      close();
      if( mYesCallback != null )
      {
        mYesCallback.Invoke();
      }
    }

    private void onNo()
    {
      close();
      // noCallback defaults to null, so No can simply dismiss the dialog.
      if( mNoCallback != null )
      {
        mNoCallback.Invoke();
      }
    }
  }
}

/*
 * Builds a modal panel that asks the player for a save name: a text box of at most 20 characters
 * above a cancel and an ok button. The constructor lays out the grid, creates the panel through
 * GuiManager and stores both callbacks, while the buttons route to onYes and onNo.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class GuiSaveNameDialog : GuiGameDialog
	{
		private GuiTextBox mTextBox;
		private VoidParameterCallback mYesCallback;
		private VoidCallback mNoCallback;

		public GuiSaveNameDialog (string text, VoidParameterCallback yesCallback, VoidCallback noCallback = null, 
			SfxDefinition2D enterSound = null, SfxDefinition2D exitSound = null)
		{
			GuiGridLayout background = new GuiGridLayout(1, GuiFlags.None);
			background.setOuterMargin(GuiConstants.getMargin()*2.0f);
			background.setInnerMargin(GuiConstants.getMargin());

			mTextBox = new GuiTextBox(text, GuiElementSize.Medium, GuiFlags.CenterHorizontally);
			// Width is ten times the box's own height, so it scales with the Medium element size.
			mTextBox.setWidth(mTextBox.getHeight()*10.0f);
			mTextBox.setTextColor(GuiSettings.Instance.TextColor);
			mTextBox.setMaxCharacters(20);
			// Focusing lets typed characters go straight into the box once the panel opens.
			mTextBox.focus();

			GuiGridLayout textBoxBG = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
			textBoxBG.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			textBoxBG.add(mTextBox);

			// add the text box into the background
			background.add(textBoxBG);

			//buttons
			GuiGridLayout buttonGroup = new GuiGridLayout(2, GuiFlags.None);
			buttonGroup.setOuterMargin(0.0f);
			buttonGroup.setInnerMargin(GuiConstants.getMargin() * 1.0f);

			GuiButton cancelButton = GuiUtil.createMenuButton(StringList.get("cancel"), onNo, GuiFlags.None);
			cancelButton.setEnterSound(enterSound);
			cancelButton.setExitSound(exitSound);
			buttonGroup.add(cancelButton);

			// Despite its name, noButton is the ok button and calls onYes.
			GuiButton noButton = GuiUtil.createMenuButton(StringList.get("ok"), onYes, GuiFlags.None);
			noButton.setEnterSound(enterSound);
			noButton.setExitSound(exitSound);
			buttonGroup.add(noButton);

			background.add (buttonGroup);

			//Creating panel
			mPanel = Singleton<GuiManager>.Instance.createPanel(background, StringList.get("save_name_title"), AlignmentFlags.None, GuiPanelFlags.Modal);
			mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
			mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);

			mYesCallback 	= yesCallback;
			// noCallback defaults to null, so onNo checks it before calling.
			mNoCallback 	= noCallback;
		}

		//--------------------------------
		private void onYes()
		{
			// Closing comes first, so the callback runs with the dialog gone; the text is still
			// read from the field-held box.
			close();

			if (mYesCallback != null)
			{
				mYesCallback(mTextBox.getText());
			}
		}

		//--------------------------------
		private void onNo()
		{
			close();
			
			if (mNoCallback != null)
			{
				mNoCallback();
			}
		}
	}
}

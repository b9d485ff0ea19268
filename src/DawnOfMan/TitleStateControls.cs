/*
 * Builds the title-screen controls page as a scrollable four-column grid, where each game action
 * gets a description, a primary key button, an alternative key button and a spacer. Clicking a key
 * button stores the action and the slot in fields, then opens a modal prompt. While the prompt is
 * open, onGui waits for the next KeyDown, stores a valid key in Settings, saves, closes the prompt
 * and rebuilds the grid. The reset button restores the bindings, saves and rebuilds the grid in
 * the same way.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// State controller for control settings on title screen.
	/// </summary>
	public class TitleStateControls : TitleState
	{
		/// <summary>
		/// Width ratio for descriptions in binding list.
		/// </summary>
		const float DescriptionWidthRatio = 0.35f;

		/// <summary>
		/// Bindings to modify.
		/// </summary>
		GameAction mGameAction = GameAction.Count;

		/// <summary>
		/// Layout for bindings panel.
		/// </summary>
		GuiGridLayout mBindingsLayout;

		/// <summary>
		/// Whether the binding for <see cref="mGameAction"/> to modify is the primary or alternative binding.
		/// </summary>
		bool mPrimary;

		/// <summary>
		/// Panel with dialog to prompt user to press a key.
		/// </summary>
		GuiPanel mPressKeyPanel;
		
		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void init()
		{
			var contentGridLayout = new GuiGridLayout(1);

			// The height fits 15 small button rows plus 14 half-margin gaps between them, so a
			// button size of 30 and a margin of 10 give 450 + 70 = 520 before the list scrolls.
			var maxHeight = GuiConstants.getTextButtonSize(GuiElementSize.Small) * 15 + GuiConstants.getMargin() * 0.5f * 14;
			float maxBindingWidth = GuiConstants.getTextButtonSize(GuiElementSize.Small) * 5;

			//create layout for bindings
			mBindingsLayout = new GuiGridLayout(4);
			mBindingsLayout.setOuterMargin(0);

			// This must run after mBindingsLayout exists. It fills the grid and returns the widest
			// description, which sets the width of the action header column.
			float maxAction = refreshUi ();

			//create title
			var titleGridLayout = new GuiGridLayout(3);
			titleGridLayout.setOuterMargin(0);
			var actionTitleLabel = createTitlelabel ("binding_title_action");
			actionTitleLabel.setTextColor (GuiSettings.Instance.TextColor);
			actionTitleLabel.setWidth (maxAction);
			titleGridLayout.add(actionTitleLabel);
			var keyTitleLabel = createTitlelabel ("binding_title_control", TextAnchor.MiddleCenter);
			keyTitleLabel.setWidth (maxBindingWidth);
			keyTitleLabel.setTextColor (GuiSettings.Instance.TextColor);
			titleGridLayout.add(keyTitleLabel);
			var altKeyTitleLabel = createTitlelabel ("binding_title_alternative", TextAnchor.MiddleCenter);
			altKeyTitleLabel.setWidth (maxBindingWidth);
			altKeyTitleLabel.setTextColor (GuiSettings.Instance.TextColor);
			titleGridLayout.add(altKeyTitleLabel);

			//create panel with transparent background
			var panelLayout = new GuiGridLayout(1);
			panelLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			panelLayout.setOuterMargin(GuiConstants.getMargin());
			panelLayout.add(titleGridLayout);
			panelLayout.add(new GuiScrollLayout(mBindingsLayout, maxHeight));

			var resetButton = new GuiButton (GlobalResources.getIcon (Icon.ResetControls), StringList.get ("bindings_reset"), GuiElementSize.Small, onResetControls, 0, GuiFlags.AlignRight);

			contentGridLayout.add (panelLayout);
			contentGridLayout.add (new GuiModifier (resetButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
			contentGridLayout.add (GuiUtil.createBackButton (onBack));

			var contentPanel = GuiManager.Instance.createPanel(
				contentGridLayout,
				StringList.get("controls"));

			contentPanel.setTitleSize (GuiElementSize.Huge);
			contentPanel.setTitleColor (GuiSettings.Instance.TextColorTitles);
		}

		/// <summary>
		/// Each action adds exactly four cells to match the grid's four columns, which keeps the
		/// rows aligned. The method returns the widest description label, or 0 if there are no
		/// actions. Only init uses the return value.
		/// </summary>
		float refreshUi()
		{
			float maxAction = 0;

			//create content
			mBindingsLayout.clear();
		
			for(var a = 0; a < (int)GameAction.Count; ++a)
			{
				var gameAction = (GameAction)a;
				var binding = Settings.Instance.getBinding(gameAction);

				// The string id comes from the enum name converted by Util.camelCaseToLowerCase
				// and prefixed with "game_action_".
				var descriptionLabel = new GuiLabel(StringList.get("game_action_"+Util.camelCaseToLowerCase(gameAction.ToString())), GuiElementSize.Medium, GuiFlags.AutoSize);
				descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
				mBindingsLayout.add(descriptionLabel);

				// The game action is passed as the button tag, and onControlChanged and
				// onAltControlChanged cast it back.
				mBindingsLayout.add(createBindingButton(getBindingString(binding.getKeyCode()), onControlChanged, gameAction));
				mBindingsLayout.add(createBindingButton(getBindingString(binding.getAltKeyCode()), onAltControlChanged, gameAction));

				mBindingsLayout.add(new GuiSpacing(1, GuiConstants.getMargin()));

				maxAction = Mathf.Max (maxAction, descriptionLabel.getWidth ());
			}

			return maxAction;
		}

		GuiButton createBindingButton(string str, VoidParameterCallback callback, GameAction gameAction)
		{
			var button = new GuiButton(str, GuiElementSize.Small, callback, gameAction, 0, GuiFlags.Color);
			button.setTextColor(GuiSettings.Instance.ButtonTextColor);
			return button;
		}

		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public override void destroy()
		{
			GuiManager.Instance.clear();
		}

		public override void onGui()
		{
			// With no prompt open, the page ignores keyboard events.
			if (mPressKeyPanel == null)
			{
				return;
			}

			if(Event.current.type == EventType.KeyDown)
			{
				var key = Event.current.keyCode;

				// An invalid key still closes the prompt below but leaves the binding unchanged,
				// so any key press dismisses the dialog.
				if (Binding.isValidKey(key))
				{
					var settings = Settings.Instance;

					if(mPrimary)
					{
						settings.setBindingKeyCode(mGameAction, key);
					}
					else
					{
						settings.setBindingAltKeyCode(mGameAction, key);
					}
					settings.save();
				}

				GuiManager.Instance.removePanel(mPressKeyPanel);
				mPressKeyPanel = null;

				// The grid is rebuilt so the buttons show the new key text.
				refreshUi ();
			}
		}
		
		void onResetControls()
		{
			Settings.Instance.resetBindings();
			Settings.Instance.save();

			refreshUi ();
		}

		string getBindingString (KeyCode keyCode)
		{
			// KeyCode.None is shown as an empty button, for example an unset alternative binding.
			if (keyCode == KeyCode.None) {
				return string.Empty;
			}

			return Binding.keyCodeToString(keyCode);
		}

		GuiLabel createTitlelabel (string id, TextAnchor textAnchor = TextAnchor.MiddleLeft)
		{
			var title = new GuiLabel (StringList.get (id), GuiElementSize.Large, GuiFlags.None);
			title.setAlignment (textAnchor);
			return title;
		}
		
		void onControlChanged(object tag)
		{
			// onGui reads mGameAction and mPrimary once the key is pressed.
			mGameAction = (GameAction)tag;
			mPrimary = true;

			createPressKeyPanel ();
		}
		
		void onAltControlChanged(object tag)
		{
			mGameAction = (GameAction)tag;
			mPrimary = false;

			createPressKeyPanel ();
		}
		
		void onBack()
		{
			// Going back returns to the settings page rather than the main title page.
			setState(new TitleStateSettings());
		}

		void createPressKeyPanel()
		{
			var content = new GuiGridLayout(1);
			content.add(new GuiLabel(StringList.get("binding_press_key"), GuiElementSize.Medium, GuiFlags.AutoSize));

			// The modal panel's reference doubles as the flag that onGui checks, and it is set
			// back to null once a key is handled.
			mPressKeyPanel = GuiManager.Instance.createPanel(
				content,
				AlignmentFlags.None,
				GuiPanelFlags.Modal);
		}
	}
}

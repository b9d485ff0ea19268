using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// State controller of Main page in the title screen.
	/// </summary>
	public class TitleStateMain : TitleState
	{
		/// <summary>
		/// Initialize this instance.
		/// </summary>
		public override void init()
		{
			var outerGridLayout = new GuiFrameLayout(GuiFlags.None);

			//detect if latest save exists
			bool isContinueButtonVisible = !(SavegameManager.Instance.getLatestSave () == null);

			var logoTexture = GlobalResources.getImage (GlobalImage.GameLogo);
			// 648 is a size at the reference resolution, adjusted to the current screen like the
			// other sizes here.
			var scaledWidth = GuiConstants.getAdjustedSize(648);
			var optionMargin = Screen.height * 0.025f;
			
			//create main layout: this one is the real menu
			var mainLayout = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
			mainLayout.setOuterMargin(GuiConstants.getMargin()*2);
			mainLayout.setInnerMargin(0);
			mainLayout.setWidth(scaledWidth);
				
			mainLayout.add(new GuiSpacing(1, Screen.height*0.05f));
			// The logo height is its texture height, scaled the same way as the menu width.
			mainLayout.add(new GuiImage(GlobalResources.getImage (GlobalImage.GameLogo), GuiConstants.getAdjustedSize (logoTexture.height), GuiFlags.CenterHorizontally));
			mainLayout.add(new GuiSpacing(GuiElementSize.Medium));
			mainLayout.add(new GuiImage(GlobalResources.getUiImage (UiImage.TitleSeparator), GuiConstants.getAdjustedSize (4), GuiFlags.CenterHorizontally));
			mainLayout.add(new GuiSpacing(GuiElementSize.Medium));

			//create main menu options
			addMainOption(mainLayout, "menu_new_game", onNewGame);
			// Disabled buttons are wrapped instead of left out, so the menu keeps the same layout
			// whether or not a save exists.
			addMainOption(mainLayout, "menu_continue", onContinue, isContinueButtonVisible); //continue button depends on availability of latest save
			addMainOption(mainLayout, "menu_load", onLoad, isContinueButtonVisible); //load button depends on availability of latest save
			addMainOption(mainLayout, "menu_tutorial", onTutorial);
			addMainOption(mainLayout, "menu_settings", onSettings);
			addMainOption(mainLayout, "menu_quit", onQuit);

			mainLayout.add(new GuiSpacing(GuiElementSize.Medium));
			mainLayout.add(new GuiImage(GlobalResources.getUiImage (UiImage.TitleSeparator), GuiConstants.getAdjustedSize (4), GuiFlags.CenterHorizontally));
			mainLayout.add(new GuiSpacing(GuiElementSize.Large));

			//create secondary menu options
			var secondaryGridLayout = new GuiGridLayout(-1, GuiFlags.CenterHorizontally);
			secondaryGridLayout.setOuterMargin(GuiConstants.getMargin()*2);

			addSecondaryOption(secondaryGridLayout, "menu_credits", Icon.Credits, onCredits);
			addSecondaryOption(secondaryGridLayout, "menu_achievements", Icon.Achievements, onAchievements, true);

			mainLayout.add(secondaryGridLayout);

			mainLayout.add(new GuiSpacing(GuiElementSize.Medium));

			//create version label
			var labelVersion = new GuiLabel("1.0.4", GuiElementSize.Small, GuiFlags.AutoSize | GuiFlags.CenterHorizontally);
			labelVersion.setTextColor(GuiSettings.Instance.TextColorDark);
			mainLayout.add(labelVersion);

			//create build date label
			var labelBuildDate = new GuiLabel(Util.getBuildDateString(), GuiElementSize.VerySmall, GuiFlags.AutoSize | GuiFlags.CenterHorizontally);
			labelBuildDate.setTextColor(GuiSettings.Instance.TextColorDark);
			mainLayout.add(labelBuildDate);

			//create api version label
			var labelApiVersion = new GuiLabel(GameApi.Instance.getName(), GuiElementSize.VerySmall, GuiFlags.AutoSize | GuiFlags.CenterHorizontally);
			labelApiVersion.setTextColor(GuiSettings.Instance.TextColorDark);
			mainLayout.add(labelApiVersion);

			//create background layout
			outerGridLayout.setMargin(0);
			// The background is sized to the screen height and is added before the menu, so the
			// menu draws on top.
			outerGridLayout.add(new GuiImage(GlobalResources.getUiImage (UiImage.TitleBackground), Screen.height, GuiFlags.None));

			//create panel
			outerGridLayout.add(mainLayout);
			var titlePanel = GuiManager.Instance.createPanel(outerGridLayout, null, AlignmentFlags.None, GuiPanelFlags.NoBackground);
			// Shifts the whole panel right by 2.5% of the screen height.
			titlePanel.setPosition(new Vector2(optionMargin, 0));
		}

		void addMainOption(GuiGridLayout gridLayout, string id, VoidCallback callback, bool enabled = true)
		{
			var button = new GuiButton(StringList.get (id), GuiElementSize.Large, callback, 0, GuiFlags.CenterHorizontally);
			button.setEnterSound (AudioList<AudioListGlobal>.Instance.ButtonEnter);
			button.setSkinFont (SkinFont.Normal);
			button.setTextColor(GuiSettings.Instance.ButtonTextColor);
			button.setTextHoverColor(GuiSettings.Instance.ButtonTextColorHover);
			button.setTextAlignment(TextAnchor.MiddleLeft);
			button.setTextOffset(Mathf.Round(GuiConstants.getAdjustedSize(32)));
			button.setFontSize(Mathf.RoundToInt(GuiConstants.getAdjustedSize(22)));

			if (enabled) {
				gridLayout.add (button);
			} else {
				// The button stays visible but is wrapped by a modifier given false, which is how
				// the disabled look is made.
				gridLayout.add (new GuiModifier (button, false));
			}
		}

		void addSecondaryOption(GuiGridLayout gridLayout, string id, Icon icon, VoidCallback callback, bool enabled = true)
		{
			var button = new GuiButton(GlobalResources.getIcon (icon), StringList.get (id), GuiElementSize.Small, callback);
			button.setBackground (Texture2D.blackTexture);
			gridLayout.add (new GuiModifier (button, enabled, GuiSettings.Instance.ButtonIconColor, ColorModifierType.Color));
		}

		/// <summary>
		/// Destroy this instance.
		/// </summary>
		public override void destroy()
		{
			GuiManager.Instance.clear();
		}

		/// <summary>
		/// Callback for the new game button.
		/// </summary>
		public void onNewGame()
		{
			// Freeplay opens directly once the tutorial is done or at least 3 normal-mode
			// milestones are reached; otherwise a dialog offers the tutorial first, and declining
			// goes to scenario select.
			if (Profile.Instance.isTutorialCompleted () || Profile.Instance.getTotalMilestones(GameModeType.Normal) >= 3) {
				setStateScenarioSelect ();
			} else {
				new GuiConfirmDialog (StringList.get ("tutorial_advice"), onTutorial, setStateScenarioSelect);
			}
		}
		
		void setStateScenarioSelect()
		{
			setState(new TitleStateSelectScenario(ScenarioCategory.Freeplay));
		}

		/// <summary>
		/// Callback for the continue button.
		/// </summary>
		public void onContinue()
		{
			setState(new TitleStateStartGame(new GameParameters(SavegameManager.Instance.getLatestSave ())));
		}
		
		/// <summary>
		/// Callback for the load button.
		/// </summary>
		public void onLoad()
		{
			setState(new TitleStateLoad());
		}
		
		
		/// <summary>
		/// Callback for the tutorial button.
		/// </summary>
		public void onTutorial()
		{
			// A fixed seed of 0 makes every tutorial run start the same way.
			int randomSeed = 0;
			setState(new TitleStateStartGame(new GameParameters(Scenario.TutorialPath, randomSeed, StringList.get ("tutorial_settlement_name"), GameModeType.Normal, null)));
		}
		
		/// <summary>
		/// Callback for the settings button.
		/// </summary>
		public void onSettings()
		{
			setState(new TitleStateSettings());;
		}
		
		/// <summary>
		/// Callback for the credits button.
		/// </summary>
		public void onCredits()
		{
			setState(new TitleStateCredits());;
		}
		
		/// <summary>
		/// Callback for the achievements button.
		/// </summary>
		public void onAchievements()
		{
			setState(new TitleStateAchievements());;
		}
		
		/// <summary>
		/// Callback for the quit button.
		/// </summary>
		public void onQuit()
		{
			Util.quitApplication();
		}
	}
}

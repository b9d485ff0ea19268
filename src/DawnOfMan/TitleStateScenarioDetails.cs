/*
 * Builds and runs the title-menu screen for one scenario: init lays out the map or image, the
 * localized title and texts, an optional settlement name box, an optional location selector, an
 * optional game-mode selector, and back and start buttons. The chosen location index lives in
 * mSelectedLocation and is shared by the map buttons and the selector; both lead into
 * onLocationSelected, which rebuilds the map through updateLocations. Start reads the text box and
 * the mode selector and hands everything to TitleStateStartGame as GameParameters, while back
 * reopens the scenario list for the same category.
 */
using UnityEngine;
using MeldeMex;
using System.IO;

namespace DawnOfMan
{
    public class
    TitleStateScenarioDetails : TitleState
    {
        /// <summary>
        /// Unscaled font size; init passes it through getAdjustedSize and rounds it to an int for
        /// the description label only.
        /// </summary>
        const int DescriptionFontSize = 19;
        /// <summary>
        /// Unscaled width shared by the description and context labels and the map image; the image
        /// height is this width divided by 1.5.
        /// </summary>
        const float TextWidth = 520f;

        private const float LabelWidth = 220f;
        /// <summary>
        /// Selector and text box widths are their own height times this ratio, so a height of 30
        /// gives a width of 270.
        /// </summary>
        private const float SelectorRatio = 9f;

        /// <summary>
        /// Kept only so onBack can reopen the scenario list for the same category.
        /// </summary>
        private ScenarioCategory mScenarioCategory;

        /// <summary>
        /// Not null once init has run: it falls back to a black texture when neither image file
        /// loads.
        /// </summary>
        private Texture2D mMap;

        private GuiFrameLayout mLocationLayout;

        /// <summary>
        /// Null unless the scenario allows hardcore mode; getSelectedGameModeType then reports
        /// Normal.
        /// </summary>
        private GuiSelector mGameModeSelector;
        /// <summary>
        /// Null unless the scenario has more than one location; updateLocations checks for it
        /// before syncing.
        /// </summary>
        private GuiSelector mLocationSelector;
        /// <summary>
        /// Null unless custom settlement names are allowed; when it is null, launchScenario sends
        /// an empty name.
        /// </summary>
        private GuiTextBox mTextBox;

        /// <summary>
        /// Index into mScenarioMetadata.Locations passed to GameParameters; it stays 0 for
        /// scenarios with a single location.
        /// </summary>
        private int mSelectedLocation;

        private ScenarioMetadata mScenarioMetadata;
        private string mRelativePath;
        private string mName;

        public
        TitleStateScenarioDetails(string relativePath, string name, ScenarioMetadata metadata, ScenarioCategory scenarioCategory)
        {
            mRelativePath = relativePath;
            mName = name;
            mScenarioCategory = scenarioCategory;
            mScenarioMetadata = metadata;
        }

        public override void
        init()
        {
            GuiGridLayout outerLayout = new GuiGridLayout(1, GuiFlags.None);
            outerLayout.setOuterMargin(0f);

            GuiGridLayout mainLayout = new GuiGridLayout(2, GuiFlags.Background);
            mainLayout.setInnerMargin(GuiConstants.getMargin() * 3f);

            float textWidth = GuiConstants.getAdjustedSize(TextWidth);

            // The converted name keys both the image file names and the StringList entries
            // scenario_<name>, scenario_<name>_description and scenario_<name>_context.
            var scenarioName = Util.camelCaseToLowerCase(mName);

            // Images are looked up in the scenario file's directory: first map_<name>, then
            // image_<name>.
            var mapFilename = Path.GetDirectoryName(mRelativePath) + "/map_" + scenarioName;
            string titleText = StringList.get("scenario_" + scenarioName);
            var descriptionText = StringList.get("scenario_" + scenarioName + "_description");
            var contextText = StringList.get("scenario_" + scenarioName + "_context");

            mMap = Util.loadImagePath(mapFilename);
            if (mMap == null)
            {
                mapFilename = Path.GetDirectoryName(mRelativePath) + "/image_" + scenarioName;
                mMap = Util.loadImagePath(mapFilename);
            }
            // The black texture fills the image slot when neither file loads.
            if (mMap == null)
                mMap = Constants.getBlackTexture();

            GuiGridLayout textLayout = new GuiGridLayout(1, GuiFlags.None);
            textLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);
            textLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);
            textLayout.add(GuiUtil.createMenuSubtitle(titleText, GuiFlags.AutoSize));
            textLayout.add(new GuiImage(GlobalResources.getUiImage(UiImage.LocationSelectSeparator),
                GuiConstants.getAdjustedSize(4f), GuiFlags.None));

            textLayout.add(new GuiSpacing(GuiConstants.getMargin(), 1f));

            GuiLabel descriptionLabel = new GuiLabel(descriptionText, GuiElementSize.Small, GuiFlags.AutoHeight, textWidth);
            descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            descriptionLabel.setFontSize(Mathf.RoundToInt(GuiConstants.getAdjustedSize(DescriptionFontSize)));
            textLayout.add(descriptionLabel);

            GuiLabel contextLabel = new GuiLabel(contextText, GuiElementSize.Small, GuiFlags.AutoHeight, textWidth);
            contextLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            contextLabel.setSkinFont(SkinFont.Normal);
            textLayout.add(contextLabel);

            textLayout.add(new GuiImage(GlobalResources.getUiImage(UiImage.LocationSelectSeparator),
                GuiConstants.getAdjustedSize(4f), GuiFlags.None));

            textLayout.add(createTextBoxLayout());

            // Only with several locations is a random starting location chosen and the selector
            // added; with one location, mSelectedLocation stays 0.
            if (mScenarioMetadata.Locations != null && mScenarioMetadata.Locations.Length > 1)
            {
                // The selector created next starts at option 0; updateLocations below moves it to
                // this random pick.
                mSelectedLocation = Singleton<RandomGenerator>.Instance.range(0, mScenarioMetadata.Locations.Length);
                textLayout.add(createLocationSelectorLayout());
            }

            if (mScenarioMetadata.HardcoreModeAllowed)
            {
                textLayout.add(createGameModeLayout());
            }

            // The map frame must exist before updateLocations, which clears and refills it.
            mLocationLayout = new GuiFrameLayout(GuiFlags.None);
            mLocationLayout.setMargin(0f);
            updateLocations();

            mainLayout.add(mLocationLayout);
            mainLayout.add(textLayout);

            GuiGridLayout commandLayout = new GuiGridLayout(2, GuiFlags.CenterHorizontally);
            commandLayout.setInnerMargin(GuiConstants.getMargin() * 2f);
            commandLayout.add(GuiUtil.createBackButton(
                new VoidCallback(onBack), GuiFlags.None));
            commandLayout.add(GuiUtil.createMenuButton(StringList.get("menu_start"),
                new VoidCallback(onPlay), GuiFlags.None));

            outerLayout.add(mainLayout);
            outerLayout.add(commandLayout);

            GuiGridLayout topLayout = new GuiGridLayout(1, GuiFlags.None);
            topLayout.setMargin(0f);
            // The heading reads select_location for multi-location scenarios and scenario_details
            // otherwise.
            string titleStringId = (mScenarioMetadata.Locations.Length > 1) ? "select_location" : "scenario_details";
            topLayout.add(GuiUtil.createMenuTitle(StringList.get(titleStringId), GuiFlags.AutoSize));

            GuiGridLayout completeLayout = new GuiGridLayout(1, GuiFlags.None);
            completeLayout.add(topLayout);
            completeLayout.add(outerLayout);
            completeLayout.setInnerMargin(GuiConstants.getMargin());

            // The panel is created through GuiManager, and destroy clears that manager when this
            // state ends.
            GuiPanel panel = Singleton<GuiManager>.Instance.createPanel(completeLayout, AlignmentFlags.None, GuiPanelFlags.None);
            panel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
        }

        void
        updateLocations()
        {
            // Rebuilds the whole frame on each call, so the active icon moves to the newly
            // selected location.
            mLocationLayout.clear();

            GuiFrameLayout imageLayout = new GuiFrameLayout(GuiFlags.None);
            imageLayout.setMargin(1f);
            float width = GuiConstants.getAdjustedSize(TextWidth);
            imageLayout.setElement(new GuiImage(mMap, width, width / 1.5f, GuiFlags.None));
            mLocationLayout.add(imageLayout);
            mLocationLayout.setBackground(GlobalResources.getUiImage(UiImage.ImageFrame), BackgroundType.Mosaic);

            // Location buttons are drawn only with more than one location, matching the selector
            // condition in init.
            if (mScenarioMetadata.Locations.Length > 1)
            {
                for (int i = 0; i < mScenarioMetadata.Locations.Length; i++)
                {
                    ScenarioLocation location = mScenarioMetadata.Locations[i];

                    string locationText = StringList.get(location.Id);

                    // Only the selected location gets the active icon as its normal background;
                    // the others use the plain icon.
                    Icon locationIcon = (mSelectedLocation == i) ? Icon.LocationActive : Icon.Location;
                    // The loop index is the button tag, which onLocationSelected casts back to
                    // int.
                    GuiButton locationButton = new GuiButton(null, locationText, GuiElementSize.Medium,
                        new VoidParameterCallback(onLocationSelected), i, 0f, GuiFlags.CenterVertically | GuiFlags.Narrow);
                    locationButton.setBackground(GlobalResources.getIcon(locationIcon));
                    locationButton.setHoverBackground(GlobalResources.getIcon(Icon.LocationHover));
                    locationButton.setActiveBackground(GlobalResources.getIcon(Icon.LocationActive));

                    // MapLocation is scaled component by component by the frame size, so (0.5,
                    // 0.25) in a 520 by 346.7 frame places the button at (260, 86.7).
                    Vector2 location_position = Vector2.Scale(location.MapLocation, mLocationLayout.getSize());
                    mLocationLayout.add(new GuiOffsetLayout(locationButton, location_position));
                }
            }

            // Keeps the selector showing the same location after a click on a map button, and
            // after the random pick in init.
            if (mLocationSelector != null)
            {
                mLocationSelector.setSelectedOptionIndex(mSelectedLocation);
            }
        }

        GuiGridLayout
        createTextBoxLayout()
        {
            GuiGridLayout textBoxLayout = new GuiGridLayout(-1, GuiFlags.None);
            textBoxLayout.setOuterMargin(0f);
            if (mScenarioMetadata.CustomSettlementNameAllowed)
            {
                GuiLabel textBoxLabel = new GuiLabel(StringList.get("settlement_name"),
                    GuiElementSize.Small, GuiFlags.CenterHorizontally | GuiFlags.AlwaysDisplay, GuiConstants.getAdjustedSize(LabelWidth));

                textBoxLabel.setTextColor(GuiSettings.Instance.TextColor);
                textBoxLayout.add(textBoxLabel);
                // Prefilled with a generated settlement name and capped at 20 characters; its text
                // is read only when the game is launched.
                mTextBox = new GuiTextBox(NameGenerator.Instance.generateSettlement(), GuiElementSize.Small, GuiFlags.CenterHorizontally);
                mTextBox.setTextColor(GuiSettings.Instance.TextColor);
                mTextBox.setMaxCharacters(20);
                mTextBox.setWidth(mTextBox.getHeight() * SelectorRatio);
                textBoxLayout.add(mTextBox);
            }
            return textBoxLayout;
        }

        GuiGridLayout
        createGameModeLayout()
        {
            GuiGridLayout gameModeLayout = new GuiGridLayout(-1, GuiFlags.None);
            gameModeLayout.setOuterMargin(0f);
            GuiLabel label = new GuiLabel(StringList.get("game_mode"), GuiElementSize.Small,
                GuiFlags.AlwaysDisplay | GuiFlags.CenterVertically, GuiConstants.getAdjustedSize(LabelWidth));
            label.setTextColor(GuiSettings.Instance.TextColor);
            gameModeLayout.add(label);

            // Two entries for the first two GameModeType values; index i holds the label for
            // (GameModeType)i, so a selector index casts straight back to its mode.
            string[] gameModeTypes = new string[2];
            for (int i = 0; i < gameModeTypes.Length; i++)
            {
                GameModeType type = (GameModeType)i;
                gameModeTypes[i] = StringList.get("game_mode_" + Util.camelCaseToLowerCase(type.ToString()));
            }

            // Starts at index 0, which getSelectedGameModeType reads as the mode with value 0.
            mGameModeSelector = new GuiSelector(gameModeTypes, 0, GuiElementSize.Small, GuiFlags.None, onGameModeUpdated, null);
            mGameModeSelector.setArrowColor(GuiSettings.Instance.TextColorDark);
            mGameModeSelector.setTextColor(GuiSettings.Instance.TextColor);
            mGameModeSelector.setWidth(mGameModeSelector.getHeight() * SelectorRatio);
            gameModeLayout.add(mGameModeSelector);
            // Has to come after mGameModeSelector is assigned, since updateGameModeLabel sets the
            // tooltip on it.
            updateGameModeLabel();
            return gameModeLayout;
        }

        GuiGridLayout
        createLocationSelectorLayout()
        {
            GuiGridLayout selectorLayout = new GuiGridLayout(-1, GuiFlags.None);
            selectorLayout.setOuterMargin(0f);
            GuiLabel label = new GuiLabel(StringList.get("scenario_location"), GuiElementSize.Small,
                GuiFlags.AlwaysDisplay | GuiFlags.CenterVertically, GuiConstants.getAdjustedSize(LabelWidth));
            label.setTextColor(GuiSettings.Instance.TextColor);
            selectorLayout.add(label);


            // Options follow the Locations order, so the selector index is the same location index
            // the map buttons use.
            string[] options = new string[mScenarioMetadata.Locations.Length];
            for (int i = 0; i < options.Length; i++)
            {
                options[i] = StringList.get(mScenarioMetadata.Locations[i].Id);
            }

            mLocationSelector = new GuiSelector(options, 0, GuiElementSize.Small, GuiFlags.AutoTextResize, onLocationSelectorSelected, null);
            mLocationSelector.setArrowColor(GuiSettings.Instance.TextColorDark);
            mLocationSelector.setTextColor(GuiSettings.Instance.TextColor);
            mLocationSelector.setWidth(mLocationSelector.getHeight() * SelectorRatio);
            selectorLayout.add(mLocationSelector);
            return selectorLayout;
        }

        public override void
        destroy()
        {
            Singleton<GuiManager>.Instance.clear();
        }

        public void
        onPlay()
        {
            launchScenario();
        }

        void
        launchScenario()
        {
            // Stays empty when the scenario disallows custom settlement names and no text box was
            // built.
            string name = string.Empty;
            if (mTextBox != null)
            {
                name = mTextBox.getText();
            }

            // The new state receives the scenario path, location index, settlement name, game mode
            // and the scenario's loading screens.
            setState(new TitleStateStartGame(new GameParameters(mRelativePath, mSelectedLocation, name, getSelectedGameModeType(), mScenarioMetadata.LoadingScreens)));
        }

        public void
        onBack()
        {
            setState(new TitleStateSelectScenario(mScenarioCategory));
        }

        void
        onLocationSelected(object tag)
        {
            // tag is either a boxed int from a map button or the selector value forwarded by
            // onLocationSelectorSelected.
            mSelectedLocation = (int)tag;
            updateLocations();
        }

        void
        onLocationSelectorSelected(GuiSelector selector, object tag, int value)
        {
            // Boxes the selector index and routes it through the same path as a map button click.
            onLocationSelected(value);
        }

        GameModeType
        getSelectedGameModeType()
        {
            // Without the game-mode selector the mode is always Normal.
            if (mGameModeSelector != null)
            {
                return (GameModeType)mGameModeSelector.getSelectedOption();
            }
            return GameModeType.Normal;
        }

        void
        onGameModeUpdated(GuiSelector selector, object tag, int value)
        {
            updateGameModeLabel();
        }

        void
        updateGameModeLabel()
        {
            GameModeType type = getSelectedGameModeType();
            // The tooltip key adds _description to the label key built in createGameModeLayout, so
            // the tooltip follows each mode change.
            mGameModeSelector.setTooltip(StringList.get("game_mode_" + Util.camelCaseToLowerCase(type.ToString()) + "_description"));
        }

    }
}

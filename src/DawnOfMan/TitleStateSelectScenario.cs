/*
 * Builds the title-screen menu that lists playable scenarios by category and passes the chosen one
 * to the details screen. init first collects scenario paths, built-in ones from a list resource
 * and then .scn.xml files found in external folders. It deserializes each into metadata and
 * buckets them by category and group id, and only then builds the UI from those buckets. initUi
 * rebuilds the panel content for mCurrentCategory: a tab row, a scroll area of scenario entries
 * and a bottom bar. It runs again whenever a tab is clicked or workshop items change, and each
 * entry's look and clickability come from isAvailable and the profile's completion and milestone
 * state.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;
using System.IO;

namespace DawnOfMan {
    public class TitleStateSelectScenario: TitleState {
        /// <summary>
        /// Base size of a full-width scenario entry before GuiConstants.getAdjustedSize scaling;
        /// half-width entries and the empty-community label are derived from it.
        /// </summary>
        private static readonly Vector2 EntrySize = new Vector2(780f, 168f);

	    /// <summary>
	    /// One bucket of groups per category, indexed by the category's int value, so every
	    /// category value used must cast to 0..3; the tab loop in initUi also iterates exactly
	    /// these four indices.
	    /// </summary>
	    private List<ScenarioGroup>[] mScenarioCategories =
	        new List<ScenarioGroup>[4];

        // List of scenario descriptors (relative path of .scn.xml file).
        private List<string> mScenarios;

        // List of scenario metadatas.
        private ScenarioMetadata[] mScenarioMetadatas;

        /// <summary>
        /// Root layout handed to the panel once in init; initUi clears and refills it rather than
        /// replacing it, so the panel keeps showing the same object.
        /// </summary>
        private GuiGridLayout mMainLayout;
        /// <summary>
        /// Selected tab; it decides which bucket initUi reads and is passed on to the details
        /// screen.
        /// </summary>
        private ScenarioCategory mCurrentCategory;

        private const int GridScenarioCount = 3;

        // Optionally opens the menu directly on a given scenario category.
        public TitleStateSelectScenario(ScenarioCategory category = ScenarioCategory.Freeplay) {
            // Only stored here; nothing is loaded until init runs.
            mCurrentCategory = category;
        }

        public override void init() {
            // Must run before initUi, which indexes mScenarioCategories and would find null
            // buckets otherwise.
            initScenarios();

            // Created before initUi because initUi calls clear and add on it.
            mMainLayout = new GuiGridLayout(1);
            initUi();

            GuiPanel panel = GuiManager.Instance.createPanel(mMainLayout);
            panel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft,
                SkinTexture.BoxPanelDetailRight);
        }

        // Load all scenario names and associated metadata.
        private void initScenarios() {
            // Get builtin scenarios.
            mScenarios = new List<string>();
            // Built-in paths are added first, so any index at or above builtinCount is known to
            // come from the filesystem.
            addBuiltinScenarios(mScenarios);
            int builtinCount = mScenarios.Count;

            // Look in the filesystem for additional scenarios that can be played,
            // e.g. downloaded from Steam.
            addFilesystemScenarios(mScenarios);

            // Read back all metadata from the XML files.
            mScenarioMetadatas = new ScenarioMetadata[mScenarios.Count];
            // mScenarios and mScenarioMetadatas share indices, so position i in one always
            // describes position i in the other.
            for (int i = 0; i < mScenarios.Count; i++) {
                ScenarioMetadata metadata = new ScenarioMetadata();
                Deserializer.deserializePath(mScenarios[i], metadata);
                mScenarioMetadatas[i] = metadata;
                // The path is assigned after deserializing, so it overrides any RelativePath value
                // the XML itself sets; onScenarioSelected later derives the scenario name from it.
                mScenarioMetadatas[i].RelativePath = mScenarios[i];

                // Any scenario that came from outside the game client should show up
                // as a 'community' scenario.
                if (i >= builtinCount) mScenarioMetadatas[i].Category = ScenarioCategory.Community;
            }
            
            // Initialize category buckets
            for (int i = 0; i < mScenarioCategories.Length; i++)
                mScenarioCategories[i] = new List<ScenarioGroup>();
                
            // Bucket scenarios into categories and groups.
            for (int i = 0; i < mScenarios.Count; i++) {
            	// A category whose int value falls outside 0..3 makes this index throw an
            	// IndexOutOfRangeException.
            	var containingList = mScenarioCategories[(int) mScenarioMetadatas[i].Category];
            	
                string scenarioGroupId = mScenarioMetadatas[i].GroupId;
                // Groups are found by linear search, so scenarios with equal group ids in the same
                // category share one group, in first-seen order; files without a group id all
                // share the null group.
                ScenarioGroup scenarioGroupObject = findGroup(containingList, scenarioGroupId);
                if (scenarioGroupObject == null) {
                    scenarioGroupObject = new ScenarioGroup(scenarioGroupId);
                    containingList.Add(scenarioGroupObject);
                }
                // Scenarios keep their load order inside a group, built-ins before filesystem
                // ones.
                scenarioGroupObject.addScenario(new ScenarioInfo(mScenarios[i], mScenarioMetadatas[i]));
            }
        }

        // Looks for .scn.xml files in the given folder and one level of
        // subfolders below it.
        private string[] scanFolderForChallenges(string path) {
            // Get a list of all .scn.xml files in top-level folder.
            List<string> files = new List<string>();
            // Directory.GetFiles throws if the folder does not exist, which aborts the whole scan;
            // the pattern matches only names ending in .scn.xml.
            files.AddRange(Directory.GetFiles(path, "*.scn.xml"));

            // Scan one level of subdirectory.
            string[] paths = Directory.GetDirectories(path);
            // Only direct subfolders are searched, so files two or more levels deep are never
            // found.
            for (int i = 0; i < paths.Length; i++)
                files.AddRange(Directory.GetFiles(paths[i], "*.scn.xml"));

            return files.ToArray();
        }

        /// <summary>
        /// Returns null when no group matches, which makes the caller create one; == on strings
        /// compares by value, and a null id matches only another null id.
        /// </summary>
        private ScenarioGroup findGroup(List<ScenarioGroup> groups, string groupId) {
            for (int i = 0; i < groups.Count; i++) {
                if (groups[i].getGroupId() == groupId) return groups[i];
            }

            return null;
        }

        /// <summary>
        /// Rebuilds everything under mMainLayout for the current category, so calling it again, as
        /// tab clicks and workshop updates do, replaces the old content instead of adding to it.
        /// </summary>
        private void initUi() {
        	GameApi apiWrapper = GameApi.Instance;
            mMainLayout.clear();
            mMainLayout.setInnerMargin(GuiConstants.getMargin() * 1f);

			GuiGridLayout innerLayout = new GuiGridLayout(1);
            innerLayout.setInnerMargin(0f);
            innerLayout.setOuterMargin(GuiConstants.getMargin());
            innerLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			
			GuiLabel titleLabel = GuiUtil.createMenuTitle(StringList.get("menu_select_scenario"));
			mMainLayout.add(titleLabel);

            // Every tab except Freeplay shows half-size entries, two per row inside each group.
            bool small = mCurrentCategory != ScenarioCategory.Freeplay;

            List<ScenarioGroup> scenarioGroups = mScenarioCategories[(int) mCurrentCategory];

            GuiGridLayout mainScrollLayout = new GuiGridLayout(1);
            mainScrollLayout.setOuterMargin(GuiConstants.getMargin());

            // Non-Freeplay tabs show each group under a heading, with its entries in a two-column
            // grid.
            if (mCurrentCategory != ScenarioCategory.Freeplay) {
                // Add scrollable scenario list.
                for (int i = 0; i < scenarioGroups.Count; i++) {
                    ScenarioGroup scenarioGroup = scenarioGroups[i];

                    // A null group id has no string id of its own, so it is labelled with the
                    // generic misc heading.
                    string groupName = scenarioGroup.getGroupId() != null ? StringList.get(scenarioGroup.getGroupId()) : StringList.get("menu_misc_scenarios");
                    GuiGridLayout groupLayout = new GuiGridLayout(1);
                    groupLayout.setOuterMargin(0f);
                    groupLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
                    GuiLabel groupTitle = new GuiLabel(groupName, GuiElementSize.Medium, GuiFlags.AutoSize);
                    groupTitle.setTextColor(GuiSettings.Instance.TextColorBright);
                    groupLayout.add(groupTitle);

                    GuiGridLayout groupList = new GuiGridLayout(2);
                    groupList.setOuterMargin(0f);

                    // Ends up holding the size of the last entry added, which the padding below
                    // reuses; every entry in a group has the same size, so any of them would do.
                    Vector2 sizePadding = Constants.Vector2Zero;

                    for (int j = 0; j < scenarioGroup.getScenarioCount(); j++) {
                        ScenarioInfo scenarioInfo = scenarioGroup.getScenario(j);

                        GuiElement element = createScenarioElement(scenarioInfo.getPath(),
                            scenarioInfo.getMetadata(), GuiConstants.getMargin(), small);

                        groupList.add(element);
                        sizePadding = element.getSize();
                    }

                    // Pad out individual row if there aren't enough items to fill it.
                    if (scenarioGroup.getScenarioCount() == 1) {
                        groupList.add(new GuiSpacing(sizePadding.x, sizePadding.y));
                    }

                    groupLayout.add(groupList);
                    groupLayout.add(new GuiSpacing(GuiElementSize.Small));

                    mainScrollLayout.add(groupLayout);
                }
            } else {
                // Freeplay mode - only one group (stored in first element)
                ScenarioGroup scenarioGroup = scenarioGroups[0];
                for (int j = 0; j < scenarioGroup.getScenarioCount(); j++) {
                    ScenarioInfo scenarioInfo = scenarioGroup.getScenario(j);

                    mainScrollLayout.add(createScenarioElement(scenarioInfo.getPath(),
                        scenarioInfo.getMetadata(), GuiConstants.getMargin(), small));
                }
            }
            // An empty Community tab shows an explanatory text in place of entries, with wording
            // that depends on whether the workshop is enabled.
            if (mCurrentCategory == ScenarioCategory.Community && scenarioGroups.Count == 0) {
                string workshopText = StringList.get(apiWrapper.isWorkshopEnabled()?"community_workshop_text":"community_generic_text");
                GuiLabel errorLabel = new GuiLabel(workshopText, GuiElementSize.Small,
                    GuiFlags.None);
                // Sized like a full-width entry, minus half a margin, and three entries tall so
                // the message fills part of the scroll area.
                errorLabel.setSize(GuiConstants.getAdjustedSize(EntrySize.x) - GuiConstants.getMargin()*0.5f, GuiConstants.getAdjustedSize(EntrySize.y) * 3);
                errorLabel.setTextColor(GuiSettings.Instance.TextColor);
                errorLabel.setAlignment(TextAnchor.MiddleCenter);

                mainScrollLayout.add(errorLabel);
            }

            // Scenario filter switch.
            GuiGridLayout filterLayout = new GuiGridLayout(3);
            filterLayout.setBackground(SkinTexture.BoxLayout,
                BackgroundType.Mosaic);

            float tabheight = GuiConstants.getAdjustedSize(52);
            // Each tab is five times as wide as it is tall.
            float tabwidth = 5*tabheight;
            // Walks all four category values; disabled categories get no tab at all.
            for (int i = 0; i < 4; i++) {
            	var catId = (ScenarioCategory) i;
            	if (isCategoryEnabled(catId)) {
	            	// The tab's string id is "scenario_category_" followed by the enum name passed
	            	// through Util.camelCaseToLowerCase, and clicking passes catId back to
	            	// onScenarioCategorySelected.
	            	var category = new GuiButton(
		                    StringList.get("scenario_category_" +
		                    Util.camelCaseToLowerCase(catId.ToString())),
		                GuiElementSize.Large, onScenarioCategorySelected, catId);
	                category.setSkinFont(SkinFont.Normal);
	                category.setTextColor(GuiSettings.Instance.ButtonTextColor);
	                category.setTextHoverColor(GuiSettings.Instance.ButtonTextColorHover);
	                category.setFontSize(Mathf.RoundToInt(GuiConstants.getAdjustedSize(22f)));
	                
	                category.setSize(tabwidth, tabheight);
	                category.setEnterSound(AudioList<AudioListGlobal>.Instance.ButtonEnter);
	
	                // The tab of the current category gets the active texture, so only the
	                // selected one looks pressed.
	                if (mCurrentCategory == catId) {
	                    category.setBackground(GuiManager.Instance.getSkin()
	                        .getTexture(SkinTexture.WideButtonActive));
	                }
	
	                filterLayout.add(category);
	            }
            }
            mMainLayout.add(filterLayout);

            // The scroll area is capped at half the screen height, and longer lists scroll.
            GuiScrollLayout scrollLayout = new GuiScrollLayout(mainScrollLayout, 0.5f * Screen.height);
            innerLayout.add(scrollLayout);
            mMainLayout.add(innerLayout);

            GuiGridLayout bottomLayout = new GuiGridLayout(-1);
            bottomLayout.setOuterMargin(0);

            GuiButton backButton = GuiUtil.createBackButton(onBack);
            bottomLayout.add(backButton);
            
            if (mCurrentCategory == ScenarioCategory.Community && apiWrapper.isWorkshopEnabled()) {
				// The spacing width is the scroll content width minus the back button and two
				// margins, which pushes the workshop button toward the right edge.
				bottomLayout.add(new GuiSpacing(mainScrollLayout.getWidth()-backButton.getWidth() - GuiConstants.getMargin()*2, 1));
				bottomLayout.add(new GuiButton(
						GlobalResources.getIcon(Icon.SteamWorkshop),
						StringList.get("tooltip_steam_workshop_scenarios"), GuiElementSize.Medium, onWorkshop));
				
            }
            if (mCurrentCategory == ScenarioCategory.Freeplay) {
                GuiLayout milestonesLayout = createTotalMilestonesLayout();
                // bottomLayout.getWidth() already includes the back button here, so the spacing
                // takes whatever width is left and moves the milestone total to the right side.
                bottomLayout.add(new GuiSpacing(mainScrollLayout.getWidth()-milestonesLayout.getWidth()-bottomLayout.getWidth(), 1));
                bottomLayout.add(milestonesLayout);
            }

            mMainLayout.add(bottomLayout);
        }

        /// <summary>
        /// Development never gets a tab, Community only when GameApi reports community content as
        /// enabled, and every other category always does.
        /// </summary>
        private bool isCategoryEnabled(ScenarioCategory category) {
            if (category == ScenarioCategory.Community) {
                return GameApi.Instance.isCommunityContentEnabled();
            } else if (category == ScenarioCategory.Development) {
                return false;
            }
            return true;
        }

        private void onWorkshop() {
            // Opens the workshop with the "scenario" argument; the list on this screen is
            // refreshed through onWorkshopItemsChanged.
            GameApi.Instance.openWorkshop("scenario");
        }

        /// <summary>
        /// Shows the profile's total Normal-mode milestones beside a milestone icon, with the same
        /// tooltip on both.
        /// </summary>
        private GuiLayout createTotalMilestonesLayout() {
            GuiGridLayout milestoneRowLayout = new GuiGridLayout(-1, GuiFlags.AlignRight);
            milestoneRowLayout.setMargin(0);

            GuiLabel milestoneIcon = new GuiLabel(
                GlobalResources.getIcon(Icon.Milestone), GuiElementSize.Large);
            milestoneIcon.setTooltip(StringList.get("tooltip_milestones"));

            milestoneRowLayout.add(new GuiModifier(milestoneIcon,
                GuiSettings.Instance.TextColor, ColorModifierType.Color));

            // Only GameModeType.Normal milestones count here, which is the same total isAvailable
            // compares against RequiredMilestones.
            GuiLabel label = new GuiLabel(Singleton<Profile>.Instance.getTotalMilestones(GameModeType.Normal).ToString(),
                GuiElementSize.VeryLarge, GuiFlags.AutoSize);
            
            label.setTooltip(StringList.get("tooltip_milestones"));

            milestoneRowLayout.add(new GuiModifier(label, GuiSettings.Instance.TextColor, ColorModifierType.Color));

            return milestoneRowLayout;
        }

        /// <summary>
        /// Builds an icon-only button with a black background, wrapped in a modifier that tints it
        /// with the text color.
        /// </summary>
        private GuiElement createArrow(SkinTexture skinTexture, VoidCallback callback) {
            GuiSkin skin = GuiManager.Instance.getSkin();
            GuiButton rightArrow = new GuiButton(skin.getTexture(skinTexture),
                string.Empty, GuiElementSize.Medium, callback);
            rightArrow.setBackground(Texture2D.blackTexture);

            return new GuiModifier(rightArrow, GuiSettings.Instance.TextColor,
                ColorModifierType.Color);
        }

        /// <summary>
        /// Simple accessor for mCurrentCategory.
        /// </summary>
        private ScenarioCategory getCurrentCategory() {
            return mCurrentCategory;
        }

        /// <summary>
        /// Builds one scenario card: a clickable background button sized to the entry, with the
        /// thumbnail, titles, milestones and completion icon on top of it. The button's tag is the
        /// metadata, which onScenarioSelected receives.
        /// </summary>
        private GuiElement createScenarioElement(string scenarioRelativePath,
                ScenarioMetadata scenarioMetadata, float layoutMargin, bool small) {
            // GetFileNameWithoutExtension only strips ".xml", so the remaining ".scn" is removed
            // here. It is used for the completion lookups below, while strippedName drives
            // the string ids.
            string name = Util.camelCaseToLowerCase(Path.GetFileNameWithoutExtension(
                scenarioRelativePath)).Replace(".scn", string.Empty);

            Vector2 size = new Vector2(GuiConstants.getAdjustedSize(
                EntrySize.x), GuiConstants.getAdjustedSize(EntrySize.y));
            // Half-size card math: for example, if the adjusted sizes were the raw 780x168 and the
            // margin 16, the card becomes 390-4 = 386 wide and about 111.9 tall.
            if (small) {
                size.x *= 0.5f;
                size.y *= 0.666f;
                size.x -= GuiConstants.getMargin() * 0.25f;
            }

            // Built by the same steps as name above, so both hold the same string.
            string strippedName = Util.camelCaseToLowerCase(Path.GetFileNameWithoutExtension(scenarioRelativePath)).Replace(".scn", string.Empty);

            GuiFrameLayout clickableScenarioLayout = new GuiFrameLayout();
            clickableScenarioLayout.setMargin(0);

            GuiButton button = new GuiButton(string.Empty, GuiElementSize.Medium, onScenarioSelected,
                scenarioMetadata);
            button.setBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.ScenarioButton));
            button.setHoverBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.ScenarioButtonHover));
            button.setActiveBackground(GuiManager.Instance.getSkin().getTexture(SkinTexture.ScenarioButtonActive));

            GuiModifier clickableModifier = new GuiModifier(button, true);
            // The button gets the full card size so that the whole card area responds to clicks.
            button.setSize(size);
            clickableScenarioLayout.add(clickableModifier);

            GuiGridLayout mainLayout = new GuiGridLayout(2);
            mainLayout.setMargin(GuiConstants.getMargin() *
                (small ? 1f : 1.5f));

            GuiFrameLayout thumbnailLayout = new GuiFrameLayout();
            thumbnailLayout.setMargin(Mathf.Round(GuiConstants.getAdjustedSize(1.0f)));
            thumbnailLayout.setBackground(GlobalResources.getUiImage(UiImage.ImageFrame),
                BackgroundType.Simple);

            // The thumbnail height is the card height minus both margins of mainLayout and of the
            // frame, so the frame fits inside the card; the width is then 2.5 times that height,
            // or 1.5 times on small cards.
            float imageHeight = size.y - mainLayout.getOuterMargin() * 2 - thumbnailLayout.getMargin() * 2;
            GuiImage thumbnail = new GuiImage(getThumbnail(scenarioRelativePath),
                imageHeight * (small ? 1.5f : 2.5f), imageHeight);
            GuiModifier thumbnailOpacityModifier = new GuiModifier(thumbnail, true);
            thumbnail.setScaleMode(ScaleMode.ScaleAndCrop);
            thumbnailLayout.add(thumbnailOpacityModifier);

            mainLayout.add(thumbnailLayout);

            GuiGridLayout innerLayout = new GuiGridLayout(1);
            GuiModifier innerLayoutModifier = new GuiModifier(innerLayout);
            innerLayout.setOuterMargin(0);

            if (small) {
                innerLayout.setInnerMargin(0);
            }

            string titleId = "scenario_" + strippedName;
            // A "_short_title" string, when one exists, is used in place of the full title.
            string titleName = StringList.exists(titleId + "_short_title")?StringList.get(titleId + "_short_title") : StringList.get(titleId);
            GuiLabel titleLabel = new GuiLabel(titleName,
                small ? GuiElementSize.Large : GuiElementSize.VeryLarge, GuiFlags.AutoSize);
            titleLabel.setTextColor(GuiSettings.Instance.TextColorBright);
            titleLabel.setSkinFont(SkinFont.Title);
            innerLayout.add(titleLabel);

            if (!small) {
                innerLayout.add(new GuiImage(GlobalResources
                    .getUiImage(UiImage.ScenarioSelectSeparator),
                    GuiConstants.getAdjustedSize(4f)));
            }

            string subtitleId = "scenario_" + strippedName + "_subtitle";
            string subtitle = StringList.get(subtitleId);
            GuiLabel subtitleLabel = new GuiLabel(subtitle,
                small ? GuiElementSize.Medium : GuiElementSize.Large, GuiFlags.AutoSize);
            subtitleLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            subtitleLabel.setSkinFont(SkinFont.Title);
            innerLayout.add(subtitleLabel);

            string availableMessage, availableTooltip;
            // Returns the unavailability text and tooltip through out parameters; both are empty
            // when the scenario is available.
            bool available = isAvailable(scenarioMetadata, out availableMessage,
                out availableTooltip);

            // Scenarios with no Milestones array show neither milestones nor the unavailability
            // message on the card itself; the button tooltip below still explains the lock.
            if (scenarioMetadata.Milestones != null) {
                if (available) {
                    innerLayout.add(createMilestonesLayout(strippedName, scenarioMetadata));
                } else {
                    innerLayout.add(new GuiLabel(availableMessage, GuiElementSize.Medium,
                        GuiFlags.AutoSize));
                }
            }

            // A locked card stays visible but is greyed out: clicks and inner content are disabled
            // and the thumbnail is tinted gray.
            if (!available) {
                clickableModifier.setEnabled(false);
                innerLayoutModifier.setEnabled(false);
                thumbnailOpacityModifier.setColor(Constants.ColorGray);
                button.setTooltip(availableTooltip);
            }

            // Normal completion is checked before Hardcore, so a scenario finished in both modes
            // shows the Normal icon.
            if (scenarioMetadata.ShowCompletionIcon && available) {
				Icon icon = Icon.MilestoneLocked;
				string icontooltip = "tooltip_scenario_not_completed";
				if (Singleton<Profile>.Instance.isCompleted(name, GameModeType.Normal)) {
					icon = Icon.MilestoneUnlocked;
					icontooltip = "tooltip_scenario_completed";
				} else if (Singleton<Profile>.Instance.isCompleted(name, GameModeType.Hardcore)) {
					icon = Icon.MilestoneUnlockedHardcore;
					icontooltip = "tooltip_scenario_completed_hardcore";
				}
                GuiLabel iconLabel = new GuiLabel(GlobalResources.getIcon(icon), GuiElementSize.Large);
                iconLabel.setTooltip(StringList.get(icontooltip));

                innerLayout.add(iconLabel);
            } else {
                // Puts an empty Large label where the icon would go, so both branches end the
                // inner layout with one element of the same size.
                innerLayout.add(new GuiLabel(string.Empty, GuiElementSize.Large));
            }

            mainLayout.add(innerLayoutModifier);
            clickableScenarioLayout.add(mainLayout);
            // The frame is given the same size as the button so that layouts sizing from the card,
            // such as the padding in initUi, get the full card size.
            clickableScenarioLayout.setSize(size);

            return clickableScenarioLayout;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: not yet released, then a
        /// required scenario not completed in Normal mode, then too few milestones.
        /// </summary>
        private bool isAvailable(ScenarioMetadata metadata, out string message,
                out string tooltip) {
            // Not released.
            if (metadata.Available == ScenarioAvailability.Soon) {
                message = StringList.get("tooltip_available_soon");
                tooltip = message;
                return false;

            // Requires another story scenario to have been completed first.
            } else if (metadata.RequiredScenario != null &&
                    !Singleton<Profile>.Instance.isCompleted(metadata.RequiredScenario,
                        GameModeType.Normal)) {
                // The required scenario's display name comes from the "scenario_" string id plus
                // its RequiredScenario value.
                message = StringList.get("tooltip_requires_scenario", 
                    StringList.get("scenario_" + metadata.RequiredScenario));
                tooltip = message;

                return false;

            // Requires enough milestones to be unlocked.
            } else if (metadata.RequiredMilestones > Singleton<Profile>.Instance
                    .getTotalMilestones(GameModeType.Normal)) {
                // For example, RequiredMilestones 10 with a profile total of 7 fails here. The
                // short text goes on the card and the longer one into the tooltip, both filled
                // with the required count.
                message = StringList.get("tooltip_requires_milestones_short",
                    metadata.RequiredMilestones.ToString());
                tooltip = StringList.get("tooltip_requires_milestones",
                    metadata.RequiredMilestones.ToString());

                return false;
            }

            message = string.Empty;
            tooltip = string.Empty;

            return true;
        }

        /// <summary>
        /// Returns a blank the size of a half-size card, computed the same way as the small branch
        /// of createScenarioElement.
        /// </summary>
        private GuiControl createEmptyScenarioElement() {
            Vector2 size = new Vector2(GuiConstants.getAdjustedSize(
                EntrySize.x), GuiConstants.getAdjustedSize(EntrySize.y));
            size.x *= 0.5f;
            size.y *= 0.666f;
            size.x -= GuiConstants.getMargin() * 0.25f;

            return new GuiSpacing(size.x, size.y);
        }

        /// <summary>
        /// For example, "Scenarios/X.scn" and "Folder/X.scn.xml" both give X passed through
        /// Util.camelCaseToLowerCase, so the texture path becomes
        /// "Scenarios/thumbnail_&lt;name&gt;" or "Folder/thumbnail_&lt;name&gt;".
        /// </summary>
        private Texture2D getThumbnail(string scenarioRelativePath) {
            string name = Util.camelCaseToLowerCase(Path.GetFileNameWithoutExtension(
                scenarioRelativePath));

            // Replace removes every ".scn" occurrence, not just the trailing one, once the name
            // ends with it.
            if (name.EndsWith(".scn")) name = name.Replace(".scn", string.Empty);

            string thumbnailPath = Path.GetDirectoryName(scenarioRelativePath) + "/" +
                "thumbnail_" + name;
            Texture2D thumbnail = Util.loadImagePath(thumbnailPath);
            // A missing image falls back to a black texture, so the GuiImage always gets a
            // texture.
            if (thumbnail == null) thumbnail = Constants.getBlackTexture();

            return thumbnail;
        }

        /// <summary>
        /// Builds a "requires milestones" row: a label, a small milestone icon and the required
        /// count, all in the button text color.
        /// </summary>
        private GuiLayout createRequiredMilestonesLayout(ScenarioMetadata scenarioMetadata) {
            GuiGridLayout milestoneRowLayout = new GuiGridLayout(-1);
            milestoneRowLayout.setOuterMargin(0);

            Color textColor = GuiSettings.Instance.ButtonTextColor;

            GuiLabel label = new GuiLabel(StringList.get("requires_milestones"),
                GuiElementSize.Medium, GuiFlags.AutoSize);
            label.setTextColor(textColor);
            label.setSkinFont(SkinFont.Normal);
            milestoneRowLayout.add(label);

            milestoneRowLayout.add(new GuiModifier(new GuiLabel(
                GlobalResources.getIcon(Icon.Milestone), GuiElementSize.Small),
                textColor, ColorModifierType.Color));

            GuiLabel requiredMilestoneLabel = new GuiLabel(
                scenarioMetadata.RequiredMilestones.ToString(), GuiElementSize.Medium, GuiFlags.AutoSize);
            requiredMilestoneLabel.setTextColor(textColor);
            milestoneRowLayout.add(requiredMilestoneLabel);

            return milestoneRowLayout;
        }

        // List the milestones of a scenario, each with a mouse-over tooltip.
        private GuiLayout createMilestonesLayout(string name, ScenarioMetadata
                scenarioMetadata) {
            GuiGridLayout milestoneRowLayout = new GuiGridLayout(-1);
            milestoneRowLayout.setOuterMargin(0);

            // Each milestone's state is looked up by the scenario name and milestone id, and
            // Hardcore is checked first, so a milestone unlocked in both modes shows the Hardcore
            // icon.
            for (int i = 0; i < scenarioMetadata.Milestones.Length; i++) {
                string milestoneName = scenarioMetadata.Milestones[i].Id;
                bool unlocked = Singleton<Profile>.Instance.isMilestoneUnlocked(
                    name, milestoneName, GameModeType.Normal);
                bool unlockedHardcore = Singleton<Profile>.Instance.isMilestoneUnlocked(
                    name, milestoneName, GameModeType.Hardcore);

                Icon icon = Icon.MilestoneLocked;
                string tooltip = "milestone_locked";

                if (unlockedHardcore) {
                    icon = Icon.MilestoneUnlockedHardcore;
                    tooltip = "milestone_unlocked_hardcore";
                } else if (unlocked) {
                    icon = Icon.MilestoneUnlocked;
                    tooltip = "milestone_unlocked";
                }

                GuiLabel label = new GuiLabel(GlobalResources.getIcon(icon),
                    GuiElementSize.Large);

                // The tooltip has three lines: the highlighted milestone name, its description in
                // the dark text color, and the locked or unlocked state text.
                string text = GameUtil.highlightText(StringList.get(
                    "milestone_" + milestoneName)) + "\n";
                text += GameUtil.highlightText(StringList.get(
                    "milestone_" + milestoneName + "_description"),
                    GuiSettings.Instance.TextColorDark) + "\n";

                text += StringList.get(tooltip);
                label.setTooltip(text);

                // Each icon label is made half as wide as it is tall, so the icons sit close
                // together in the row.
                label.setWidth(label.getHeight() * 0.5f);
                milestoneRowLayout.add(label);
            }

            return milestoneRowLayout;
        }

        public override void destroy() {
            // Clears the whole GUI through GuiManager, which removes the panel created in init
            // along with its content.
            GuiManager.Instance.clear();
        }

        private void onScenarioSelected(object tag) {
            // The tag is the ScenarioMetadata given to the button in createScenarioElement, so the
            // cast matches what was stored there.
            ScenarioMetadata metadata = (ScenarioMetadata) tag;
            string name = Util.camelCaseToLowerCase(Path.GetFileNameWithoutExtension(
                metadata.RelativePath)).Replace(".scn", string.Empty);
            // Passes the current category so the details screen receives it along with the
            // scenario.
            setState(new TitleStateScenarioDetails(metadata.RelativePath,
                name, metadata, mCurrentCategory));
        }

        public void onBack() {
            setState(new TitleStateMain());
        }

        /// <summary>
        /// Only switches the tab and rebuilds the UI; the scenario buckets are reused without
        /// reloading files.
        /// </summary>
        private void onScenarioCategorySelected(object category) {
            mCurrentCategory = (ScenarioCategory) category;
            initUi();
        }

        private void addBuiltinScenarios(List<string> scenarioList) {
            // Each listed name becomes "Scenarios/<name>.scn".
            List<string> scenarios = Deserializer.getPathList("Scenarios/scenario_list");
            for (int i = 0; i < scenarios.Count; i++)
                scenarioList.Add("Scenarios/" + scenarios[i] + ".scn");
        }

        // Add scenarios stored in external folders.
        private void addFilesystemScenarios(List<string> scenarioList) {
            // A null folder list adds nothing, and the result is then built-ins only.
            List<string> folders = Scenario.getFilesystemScenarioFolders();
            if (folders != null) {
                for (int i = 0; i < folders.Count; i++) {
                    string[] challenges = scanFolderForChallenges(folders[i]);
                    for (int j = 0; j < challenges.Length; j++) 
                        scenarioList.Add(challenges[j]);
                }
            }
        }

        /// <summary>
        /// Workshop changes can add or remove files, so the scenarios are reloaded before the UI is
        /// rebuilt; this keeps the current tab selected.
        /// </summary>
        public override void onWorkshopItemsChanged() {
            initScenarios();
            initUi();
        }
    }
}

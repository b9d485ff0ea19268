/*
 * Runs the title-menu settings screen: it builds video, audio, gameplay and misc selectors, each
 * starting from the value stored in the Settings singleton, and each selector callback writes its
 * new value back and saves at once. initUi can run again, after a language or workshop change, to
 * rebuild every widget inside the same panel with fresh strings. The Back and Controls buttons
 * apply video settings and set a flag. update then leaves for the next state, but after a
 * resolution change it waits until the screen size matches the saved resolution. The FPS limit row
 * is enabled only while VSync is off.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
    public class TitleStateSettings : TitleState {
        /// <summary>
        /// Index i stands for volume i/10: a stored 0.7 opens at index 7, and choosing index 7
        /// stores 0.7f.
        /// </summary>
        private static readonly string[] VolumeOptions = {
            "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "10"
        };

        /// <summary>
        /// Index order must match currentFpsLimit and getSelectedFpsLimit: index 0 is the localized
        /// unlimited entry and is stored as 0, and the others are parsed as numbers.
        /// </summary>
        private static readonly string[] FpsLimitOptions = {
            StringList.get("inf"), "30", "60", "120"
        };

        private List<string> mLanguages;
        /// <summary>
        /// Set by the Back and Controls callbacks and read every frame by update, so the state
        /// change happens in update rather than inside the GUI callback.
        /// </summary>
        private bool mGoBack;
        private bool mGoControls;
        /// <summary>
        /// True when the chosen resolution index differs from mCurrentResolution; setNewState then
        /// holds the transition until the screen has taken the new size.
        /// </summary>
        private bool mResolutionChange;
        /// <summary>
        /// Index into mResolutions that was selected when the video section was built.
        /// </summary>
        private int mCurrentResolution;
        /// <summary>
        /// Duplicate-free list from initResolutions; its indices match both mResolutionStrings and
        /// the resolution selector's options.
        /// </summary>
        private Resolution[] mResolutions;
        private string[] mResolutionStrings;
        private GuiSelector mVSyncSelector;
        private GuiSelector mFpsLimitSelector;
        /// <summary>
        /// Wraps the FPS limit selector so the whole row can be enabled or disabled as VSync
        /// changes.
        /// </summary>
        private GuiModifier mFpsLimitModifier;
        private GuiSelector mAntiAliasingSelector;
        private GuiSelector mSfxVolumeSelector;
        private GuiSelector mMusicVolumeSelector;
        private GuiSelector mLanguageSelector;
        private GuiSelector mCameraRotationSelector;
        private GuiLayout mMainLayout;

        public TitleStateSettings() {
        }

        public override void init() {
            // The root layout must exist before initUi fills it and before the panel is created
            // around it.
            mMainLayout = new GuiGridLayout(1, GuiFlags.None);
            initUi();

            GuiPanel panel = Singleton<GuiManager>.Instance.createPanel(mMainLayout, "", AlignmentFlags.None, GuiPanelFlags.None);
            panel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
        }

        private void initUi() {
            mLanguages = LanguageUtil.getLanguages();
            // Clearing first lets later calls replace the old widgets instead of appending a
            // second copy.
            mMainLayout.clear();
            mMainLayout.add(GuiUtil.createMenuTitle(StringList.get("menu_settings"), GuiFlags.None));
            // The four sections are added to this two-column grid in the order video, audio,
            // gameplay, misc.
            GuiGridLayout settingsLayout = new GuiGridLayout(2, GuiFlags.None);
            settingsLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            settingsLayout.setOuterMargin(0);
            settingsLayout.setInnerMargin(0);
            settingsLayout.add(createVideoSettingsLayout());
            settingsLayout.add(createAudioSettingsLayout());
            settingsLayout.add(createGameplayLayout());
            settingsLayout.add(createMiscSettingsLayout());
            mMainLayout.add(settingsLayout);
            mMainLayout.add(GuiUtil.createBackButton(onBack, GuiFlags.CancelSound));
        }

        private GuiLayout createVideoSettingsLayout() {
            GuiGridLayout videoSettingsLayout = new GuiGridLayout(1, GuiFlags.None);

            int qualityLevels = QualitySettings.names.Length;
            string[] qualityLevelsString = new string[qualityLevels];
            // Selector index i stands for Unity quality level i, so onQualityChanged can pass the
            // index straight to setQualityLevel.
            for (int i = 0; i < qualityLevels; i++) {
                qualityLevelsString[i] = StringList.get("quality_level_" + Util.camelCaseToLowerCase(QualitySettings.names[i]));
            }

            GuiGridLayout innerLayout = new GuiGridLayout(2, GuiFlags.None);
            innerLayout.setOuterMargin(GuiConstants.getMargin());

            addSettingLabel(innerLayout, "resolution");
            // Must run before the selector is created, because it fills mResolutionStrings and
            // mResolutions.
            mCurrentResolution = initResolutions();
            innerLayout.add(createSelector(mResolutionStrings, mCurrentResolution, onResolutionChanged));

            addSettingLabel(innerLayout, "quality");
            innerLayout.add(createSelector(qualityLevelsString, QualitySettings.GetQualityLevel(), onQualityChanged));

            string[] vSyncOptions = {
                StringList.get("vsync_off"),
                StringList.get("vsync_on")
            };
            // These selectors are created before being added to the layout because the FPS
            // modifier's enabled state is set from the stored VSync flag.
            mVSyncSelector = createSelector(vSyncOptions, Singleton<Settings>.Instance.getVSync() ? 1 : 0, onVSyncChanged);
            mFpsLimitSelector = createSelector(FpsLimitOptions, currentFpsLimit(), onFpsLimitChanged);
            mFpsLimitModifier = new GuiModifier(mFpsLimitSelector);
            mFpsLimitModifier.setEnabled(!Singleton<Settings>.Instance.getVSync());

            string[] antiAliasingOptions = {
                StringList.get("antialiasing_off"),
                StringList.get("antialiasing_on")
            };
            mAntiAliasingSelector = createSelector(antiAliasingOptions, Singleton<Settings>.Instance.getAntiAliasing() ? 1 : 0, onAntiAliasingChanged);

            addSettingLabel(innerLayout, "vsync");
            innerLayout.add(mVSyncSelector);
            addSettingLabel(innerLayout, "fps_limit");
            innerLayout.add(mFpsLimitModifier);
            addSettingLabel(innerLayout, "anti_aliasing");
            innerLayout.add(mAntiAliasingSelector);

            videoSettingsLayout.add(GuiUtil.createMenuSubtitle(StringList.get("menu_video_settings"), GuiFlags.None));
            videoSettingsLayout.add(innerLayout);
            return videoSettingsLayout;
        }

        /// <summary>
        /// Maps the stored limit to an index in FpsLimitOptions; any value other than 30, 60 or
        /// 120, including 0 for unlimited, gives index 0, so a stored 144 shows as unlimited.
        /// </summary>
        private int currentFpsLimit() {
            switch (Singleton<Settings>.Instance.getFpsLimit()) {
                case 30:
                    return 1;
                case 60:
                    return 2;
                case 120:
                    return 3;
                default:
                    return 0;
            }
        }

        private GuiLayout createAudioSettingsLayout() {
            GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
            GuiGridLayout audioSettingsLayout = new GuiGridLayout(2, GuiFlags.None);
            audioSettingsLayout.setOuterMargin(GuiConstants.getMargin());

            // The stored volume is scaled by ten and rounded to an index, for example 0.7 gives 7.
            mSfxVolumeSelector = createSelector(VolumeOptions, Mathf.RoundToInt(Singleton<Settings>.Instance.getSfxVolume() * 10), onSfxVolumeChanged);
            mMusicVolumeSelector = createSelector(VolumeOptions, Mathf.RoundToInt(Singleton<Settings>.Instance.getMusicVolume() * 10), onMusicVolumeChanged);

            addSettingLabel(audioSettingsLayout, "sfx_volume");
            audioSettingsLayout.add(mSfxVolumeSelector);
            addSettingLabel(audioSettingsLayout, "music_volume");
            audioSettingsLayout.add(mMusicVolumeSelector);
            layout.add(GuiUtil.createMenuSubtitle(StringList.get("menu_audio_settings"), GuiFlags.None));
            layout.add(audioSettingsLayout);

            return layout;
        }

        private GuiLayout createMiscSettingsLayout() {
            GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
            GuiGridLayout gameplaySettingsLayout = new GuiGridLayout(2, GuiFlags.None);
            gameplaySettingsLayout.setOuterMargin(GuiConstants.getMargin());

            // The selector is created at index 0 and then moved to the entry whose text equals the
            // stored language, while its shown text is the localized language name.
            mLanguageSelector = createSelector(mLanguages.ToArray(), 0, onLanguageChanged);
            mLanguageSelector.setSelectedOptionString(Singleton<Settings>.Instance.getLanguage());
            mLanguageSelector.setDisplayString(StringList.get("language_name"));
            addSettingLabel(gameplaySettingsLayout, "language");
            gameplaySettingsLayout.add(mLanguageSelector);

            // The workshop button is added only when the workshop is enabled; it opens the
            // translation section.
            if (GameApi.Instance.isWorkshopEnabled()) {
                gameplaySettingsLayout.add(new GuiButton(GlobalResources.getIcon(Icon.SteamWorkshop), StringList.get("tooltip_steam_workshop_languages"), GuiElementSize.Small, onWorkshop, 0, GuiFlags.None));
            }

            layout.add(GuiUtil.createMenuSubtitle(StringList.get("menu_misc_settings"), GuiFlags.None));
            layout.add(gameplaySettingsLayout);

            return layout;
        }

        private void onWorkshop() {
            GameApi.Instance.openWorkshop("translation");
        }

        private GuiLayout createGameplayLayout() {
            GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
            GuiGridLayout gameplaySettingsLayout = new GuiGridLayout(2, GuiFlags.None);
            gameplaySettingsLayout.setOuterMargin(GuiConstants.getMargin());

            string[] cameraRotationOptions = {
                StringList.get("camera_rotation_turn"),
                StringList.get("camera_rotation_orbit")
            };
            // Option order must match the numeric values of CameraRotationMode, because the index
            // and the enum are cast into each other here and in onCameraRotationChanged.
            mCameraRotationSelector = createSelector(cameraRotationOptions, 0, onCameraRotationChanged);
            CameraRotationMode currentRotationMode = Singleton<Settings>.Instance.getCameraRotationMode();
            mCameraRotationSelector.setSelectedOptionIndex((int) currentRotationMode);

            addSettingLabel(gameplaySettingsLayout, "camera_rotation_mode");
            gameplaySettingsLayout.add(mCameraRotationSelector);
            gameplaySettingsLayout.add(GuiUtil.createMenuButton(StringList.get("controls"), onControls, GuiFlags.None));

            layout.add(GuiUtil.createMenuSubtitle(StringList.get("menu_gameplay_settings"), GuiFlags.None));
            layout.add(gameplaySettingsLayout);

            return layout;
        }

        private void addSettingLabel(GuiGridLayout layout, string id) {
            // Each label has a fixed adjusted width of 250, so the selectors in the second column
            // line up.
            GuiLabel settingLabel = new GuiLabel(StringList.get(id), GuiElementSize.Medium, GuiFlags.CenterVertically, GuiConstants.getAdjustedSize(250));
            settingLabel.setTextColor(GuiSettings.Instance.TextColorDark);

            layout.add(settingLabel);
        }

        /// <summary>
        /// Builds the list of resolutions without adjacent entries of the same width and height,
        /// since Unity reports each size once per refresh rate; for example 1920x1080@60,
        /// 1920x1080@144 and 2560x1440@60 become two entries. Only neighbouring duplicates are
        /// merged. It returns the index of the saved resolution, or else the current screen size,
        /// or else 0.
        /// </summary>
        private int initResolutions() {
            Resolution[] allResolutions = Screen.resolutions;
            List<Resolution> customResolutions = new List<Resolution>();

            for (int i = 0; i < allResolutions.Length; i++) {
                if (i == 0 || allResolutions[i - 1].height != allResolutions[i].height || allResolutions[i - 1].width != allResolutions[i].width) {
                    customResolutions.Add(allResolutions[i]);
                }
            }
            mResolutions = customResolutions.ToArray();

            mResolutionStrings = new string[mResolutions.Length];
            for (int i = 0; i < mResolutionStrings.Length; i++) {
                mResolutionStrings[i] = mResolutions[i].width + "x" + mResolutions[i].height;
            }

            // return saved resolution if available
            Vector2i savedResolution = Singleton<Settings>.Instance.getResolution();
            // A zero vector means no resolution has been saved.
            if (savedResolution != Vector2i.Zero) {
                for (int i = 0; i < mResolutions.Length; i++) {
                    if (mResolutions[i].width == savedResolution.x && mResolutions[i].height == savedResolution.y) {
                        return i;
                    }
                }
            }

            // try to find the current resolution and return its index
            Vector2i currentResolution = new Vector2i(Screen.width, Screen.height);
            for (int i = 0; i < mResolutions.Length; i++) {
                if (mResolutions[i].width == currentResolution.x && mResolutions[i].height == currentResolution.y) {
                    return i;
                }
            }

            // fall back to the first resolution option
            return 0;
        }

        /// <summary>
        /// Removes all GUI elements when the state ends.
        /// </summary>
        public override void destroy() {
            Singleton<GuiManager>.Instance.clear();
        }

        public void onQualityChanged(GuiSelector selector, object tag, int value) {
            Settings settings = Singleton<Settings>.Instance;
            settings.setQualityLevel(value);
            // The VSync choice is written again right after the quality level, so Settings keeps
            // the value shown in the VSync selector.
            settings.setVSync(mVSyncSelector.getSelectedOption() != 0);
            settings.save();
        }

        public void onVSyncChanged(GuiSelector selector, object tag, int value) {
            Settings settings = Singleton<Settings>.Instance;
            settings.setVSync(mVSyncSelector.getSelectedOption() != 0);
            settings.save();

            // This reads Unity's applied vSyncCount rather than the selector, so it relies on
            // setVSync having already taken effect.
            mFpsLimitModifier.setEnabled(QualitySettings.vSyncCount == 0);
        }

        public void onFpsLimitChanged(GuiSelector selector, object tag, int value) {
            Settings settings = Singleton<Settings>.Instance;
            settings.setFpsLimit(getSelectedFpsLimit());
            settings.save();
        }

        /// <summary>
        /// Index 0 is the unlimited entry and becomes 0; other entries are parsed from their text,
        /// for example "60" gives 60.
        /// </summary>
        private int getSelectedFpsLimit() {
            if (mFpsLimitSelector.getSelectedOption() == 0) {
                return 0;
            }
            return int.Parse(mFpsLimitSelector.getSelectedOptionString());
        }

        public void onAntiAliasingChanged(GuiSelector selector, object tag, int value) {
            Settings settings = Singleton<Settings>.Instance;
            settings.setAntiAliasing(mAntiAliasingSelector.getSelectedOption() != 0);
            settings.save();
        }

        public void onSfxVolumeChanged(GuiSelector selector, object tag, int value) {
            Settings settings = Singleton<Settings>.Instance;
            // Turns the selector index back into a volume, for example 7 gives 0.7f.
            settings.setSfxVolume(value * 0.1f);
            settings.save();
        }

        public void onMusicVolumeChanged(GuiSelector selector, object tag, int value) {
            Settings settings = Singleton<Settings>.Instance;
            settings.setMusicVolume(value * 0.1f);
            settings.save();
        }

        public void onResolutionChanged(GuiSelector selector, object tag, int value) {
            Settings settings = Singleton<Settings>.Instance;
            settings.setResolution(new Vector2i(mResolutions[value].width, mResolutions[value].height));
            settings.save();
            // Compared with the index from when the screen was built, so choosing another size and
            // then going back to the first one clears the flag.
            mResolutionChange = value != mCurrentResolution;
        }

        public void onLanguageChanged(GuiSelector selector, object tag, int value) {
            string selectedLanguage = mLanguageSelector.getSelectedOptionString();
            Settings settings = Singleton<Settings>.Instance;
            settings.setLanguage(selectedLanguage);
            // loadLanguage returns how many strings are missing in the chosen language; a positive
            // count shows a toast before saving.
            int missingStrings = settings.loadLanguage(selectedLanguage);
            if (missingStrings > 0) {
                Singleton<GuiManager>.Instance.showToast("Language '" + selectedLanguage + "' is missing " + missingStrings + " strings, see output_log.txt for details", 5, 0);
            }
            settings.save();
            // Rebuilding the whole UI redraws every label in the new language and reads every
            // selector value again from Settings.
            initUi();
        }

        public void onCameraRotationChanged(GuiSelector selector, object tag, int value) {
            Settings settings = Singleton<Settings>.Instance;
            settings.setCameraRotationMode((CameraRotationMode) value);
            settings.save();
        }

        public void onBack() {
            // Video settings are applied before the state change, and that change waits in update,
            // so a resolution switch can finish first.
            Singleton<Settings>.Instance.applyVideoSettings();
            mGoBack = true;
        }

        public void onControls() {
            Singleton<Settings>.Instance.applyVideoSettings();
            mGoControls = true;
        }

        /// <summary>
        /// Runs every frame, so while setNewState is waiting for a resolution change, the call
        /// repeats until the screen matches.
        /// </summary>
        public override void update(float timeStep) {
            if (mGoBack) {
                setNewState(new TitleStateMain());
            }
            if (mGoControls) {
                setNewState(new TitleStateControls());
            }
        }

        /// <summary>
        /// With no resolution change the switch happens at once. Otherwise it happens only in the
        /// frame where Screen.width and Screen.height equal the saved resolution.
        /// </summary>
        private void setNewState(TitleState titleState) {
            // First apply resolution change seperately
            if (mResolutionChange) {
                Vector2i res = Singleton<Settings>.Instance.getResolution();
                // True when changed resolution already took place, go to new state.
                if (Screen.width == res.x && Screen.height == res.y) {
                    setState(titleState);
                }
            } else {
                setState(titleState);
            }
        }

        /// <summary>
        /// All selectors share medium size, the normal text color for the arrows, the dark text
        /// color for the labels, and a null tag.
        /// </summary>
        private GuiSelector createSelector(string[] options, int currentOption, SelectorChangedCallback callback) {
            GuiSelector selector = new GuiSelector(options, currentOption, GuiElementSize.Medium, callback, null);
            selector.setArrowColor(GuiSettings.Instance.TextColor);
            selector.setTextColor(GuiSettings.Instance.TextColorDark);
            return selector;
        }

        /// <summary>
        /// Rebuilds the screen so that mLanguages is read again and the language selector lists any
        /// newly added workshop languages.
        /// </summary>
        public override void onWorkshopItemsChanged() {
            initUi();
        }
    }
}

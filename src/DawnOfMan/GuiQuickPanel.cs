/*
 * Draws one side panel of the in-game GUI showing whichever QuickPanelLayout its save state holds:
 * population and season readouts, resource, animal or transport counts, speed or defense buttons,
 * a chart, or a selector of layouts. refreshLayout creates the GuiManager panel on first use, then
 * clears and refills its grid with a toggle button on the aligned side plus the content from
 * createCurrentLayout. Button callbacks change the stored layout or game state, then ask
 * GameGuiManager for a refresh. init must run before getPosition or getSize, and only the chosen
 * layout is serialized.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
//============================================================================================
/**
 * GUI at left/right sides of the application.
 */
//============================================================================================

public class GuiQuickPanel : SelfSerializable
{
	//--------------------------------------------------------------------------------------------------------
	private class SaveState
	{
		/// <summary>
		/// The only value that serialize and deserialize persist; Count stands for no content, in
		/// which case the panel shows just its toggle button.
		/// </summary>
		public QuickPanelLayout CurrentLayout;
	}

	/// <summary>
	/// Created at construction so CurrentLayout can be set by the constructor and later overwritten
	/// by deserialize without replacing the object.
	/// </summary>
	private SaveState					mSaveState = new SaveState();
	/// <summary>
	/// Cached tooltip texts rebuilt by updateStrings; labels receive the getter methods as
	/// callbacks, so they read the newest text instead of the value current at build time.
	/// </summary>
	private string						mPopulationTooltip;
	private string						mKnowledgeTooltip;
	private string						mShelteredAnimalsTooltip;
	/// <summary>
	/// Assigned only by createGeneralLayout; updateStrings recolours it whenever it is non-null,
	/// and it is not cleared when another layout is chosen.
	/// </summary>
	private GuiModifier					mPopulationModifier;
	/// <summary>
	/// One slot per alert level, indexed by the AlertLevel integer value; filled by
	/// createAlertButton and read by onAlert.
	/// </summary>
	private GuiButtonToggle[]			mAlertButtons = new GuiButtonToggle[2];
	/// <summary>
	/// Optional panel this one is stacked beneath; its position, size and visibility are read on
	/// every refreshLayout, so the parent's panel must exist first.
	/// </summary>
	private GuiQuickPanel				mParent;
	private GuiPanel					mPanel;
	private GuiGridLayout				mMainLayout;
	/// <summary>
	/// Tested for the Left and Right flags to decide where the toggle button goes, and passed to
	/// GuiManager when the panel is created.
	/// </summary>
	private AlignmentFlags				mAlignment;
	/// <summary>
	/// Loaded once in the constructor for the population button of the general layout.
	/// </summary>
	private Texture2D					mHumanIcon;

	//--------------------------------------------------------------------------------------------------
	public GuiQuickPanel(AlignmentFlags alignmentFlags, GuiQuickPanel parent, QuickPanelLayout layout)
	{
		mParent			= parent;
		mAlignment		= alignmentFlags;
		mHumanIcon		= GlobalResources.getIcon(Icon.Humans);
		mSaveState.CurrentLayout = layout;
	}

	//--------------------------------------------------------------------------------------------------
	public void destroy()
	{
		// Removes the panel from GuiManager and drops both references, so a later refreshLayout
		// creates a fresh panel instead of clearing a removed one; a second call only repeats the
		// assignments.
		if (mPanel != null)
		{
			Singleton<GuiManager>.Instance.removePanel(mPanel);
		}
		mPanel			= null;
		mMainLayout		= null;
	}

	//--------------------------------------------------------------------------------------------------
	public void init()
	{
		// Builds the panel for the first time; unlike refresh it does not update the tooltip
		// strings beforehand.
		refreshLayout();
	}

	//--------------------------------------------------------------------------------------------------
	private void refreshLayout()
	{
		// Rebuilds the content from scratch on every call: the panel and its outer grid are
		// created once and afterwards only cleared, so the same GuiManager panel is kept while
		// every child element is newly allocated.
		Color color = (Color)GuiSettings.Instance.ButtonIconColor;

		if (mPanel == null)
		{
			mMainLayout	= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
			mMainLayout.setOuterMargin(GuiConstants.getAdjustedSize(8));
			mMainLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
			mPanel		= Singleton<GuiManager>.Instance.createPanel(mMainLayout, string.Empty, mAlignment, GuiPanelFlags.None);
		}
		else
		{
			mMainLayout.clear();
		}

		// Toggle button between quick panel and selector
		Texture2D quickPanelSelect = GlobalResources.getIcon(mSaveState.CurrentLayout ==
			QuickPanelLayout.Selector ? Icon.QuickPanelHide : Icon.QuickPanelShow);
		// The icon shows Hide while the selector is open and Show otherwise; clicking runs
		// showSelector, which flips between Selector and Count.
		GuiButton panelButton = new GuiButton(quickPanelSelect,
			string.Empty, GuiElementSize.VerySmall, showSelector, 0, GuiFlags.SmallTexture);

		// With left alignment the toggle comes first, followed by a quarter-margin gap only when
		// content follows it; at Count the panel holds the button alone.
		if ((mAlignment & AlignmentFlags.Left) != 0)
		{
			mMainLayout.add(
				new GuiModifier(panelButton, color, ColorModifierType.ContentColor));
			if (mSaveState.CurrentLayout != QuickPanelLayout.Count)
			{
				mMainLayout.add(new GuiSpacing(GuiConstants.getMargin() * 0.25f));
			}
		}

		if (mSaveState.CurrentLayout != QuickPanelLayout.Count)
		{
			mMainLayout.add(createCurrentLayout());
		}

		// With right alignment the order is mirrored, content then gap then toggle, so the button
		// sits on the aligned side in both cases.
		if ((mAlignment & AlignmentFlags.Right) != 0)
		{
			if (mSaveState.CurrentLayout != QuickPanelLayout.Count)
			{
				mMainLayout.add(new GuiSpacing(GuiConstants.getMargin() * 0.25f));
			}
			mMainLayout.add(
				new GuiModifier(panelButton, color, ColorModifierType.ContentColor));
		}

		// Size has to be computed from the new children before the Y offset below is applied and
		// before any child panel reads getSize.
		mPanel.calculateSize();

		if (mParent != null)
		{
			// Stacks this panel half a margin below the parent's bottom edge; a parent at y 100
			// with height 60 and a margin of 10 gives y 165. Visibility copies the parent's
			// isVisible, so a parent showing no layout also hides this one.
			mPanel.setY(mParent.getPosition().y + mParent.getSize().y + GuiConstants.getMargin() * 0.5f);
			mPanel.setVisible(mParent.isVisible());
		}

		// The background depends only on the current layout, so it is reapplied after each
		// rebuild.
		setPanelOptions();
	}

	//--------------------------------------------------------------------------------------------------
	private bool isVisible()
	{
		// True only when any parent is visible and the layout is below Count, so Count means
		// hidden; refreshLayout calls this on the parent instance.
		return ((mParent == null) || (mParent.isVisible())) && (mSaveState.CurrentLayout < QuickPanelLayout.Count);
	}

	//--------------------------------------------------------------------------------------------------
	private int getOptionCount()
	{
		// Number of layout values below Count plus one.
		return ((int)QuickPanelLayout.Count) + 1;
	}

	//--------------------------------------------------------------------------------------------------
	/**
	 * Refreshes content of the component.
	 * To be called whenever there has been a change in for example number of settlers.
	 */
	public void refresh()
	{
		// Strings are updated before the rebuild so elements that copy a tooltip string at
		// construction, such as the population button, receive the current text.
		updateStrings();
		refreshLayout();
	}

	//--------------------------------------------------------------------------------------------------
	/**
	 * Ticks any time sensitive information.
	 */
	public void tick()
	{
		// The amount of allocations we do is a bit out of control.
		// This means that we will have an unacceptable amount of lag spikes when we garbage collect.
		// The quick way to improve this a bit is to keep a panel up update less often.
		switch (mSaveState.CurrentLayout)
		{
			// These three layouts are rebuilt every tick, so resource lists drop entries whose
			// count has fallen to zero; refresh already calls updateStrings, so for them the
			// strings are computed twice per tick. Other layouts keep their elements and only
			// receive new tooltip text.
			case QuickPanelLayout.General:
			case QuickPanelLayout.Resources:
			case QuickPanelLayout.GroupedResources:
				refresh();
				break;
		}

		updateStrings();
	}

	//--------------------------------------------------------------------------------------------------
	private void updateStrings()
	{
		// Rebuilds the cached tooltip strings from the entity and knowledge managers; the
		// population part runs only after createGeneralLayout has built the modifier it recolours.
		EntityManager mgr = TransientSingleton<EntityManager>.CurrentInstance;
		if (mPopulationModifier != null)
		{
			int residents	= mgr.getAliveResidentCount();
			int housing		= mgr.getHumanCapacity();

			mPopulationTooltip		= StringList.get("tooltip_population", residents.ToString(), housing.ToString());
			// populationFull is true while residents are below housing, that is, while there is
			// still room. With 8 residents and 10 housing the tooltip is plain and the icon uses
			// IconColor; with 10 and 10 the no-housing line is appended and the icon turns
			// NegativeColor.
			bool populationFull		= residents < housing;
			if (!populationFull)
			{
				mPopulationTooltip	+= "\n" + StringList.get("tooltip_no_housing");
			}
			mPopulationModifier.setColor(populationFull ? (Color)GuiSettings.Instance.IconColor : GameGuiManager.NegativeColor);
		}
		// The knowledge text is the localized label, the colon string and the current knowledge
		// amount joined together.
		mKnowledgeTooltip = StringList.get("knowledge") + StringList.get("colon") + TransientSingleton<KnowledgeManager>.CurrentInstance.getKnowledgeAmount();
		mShelteredAnimalsTooltip = calculateShelteredAnimalTooltip();
	}

	//--------------------------------------------------------------------------------------------------
	private string calculateShelteredAnimalTooltip()
	{
		// Two lines: the sheltering animal count, then the animal capacity, each after a localized
		// label and colon.
		EntityManager mgr = TransientSingleton<EntityManager>.CurrentInstance;
		string shelteredTooltip = StringList.get("tooltip_sheltering_animals") + StringList.get("colon") + mgr.getShelteringAnimalCount() + "\n";
		shelteredTooltip += StringList.get("tooltip_animal_capacity") + StringList.get("colon") + mgr.getAnimalCapacity();
		return shelteredTooltip;
	}

	//--------------------------------------------------------------------------------------------------
	private string getShelteredAnimalsTooltip()
	{
		// Passed as a tooltip callback by createAnimalsLayout, so it returns whatever tick or
		// refresh last cached.
		return mShelteredAnimalsTooltip;
	}

	//--------------------------------------------------------------------------------------------------
	private GuiElement createCurrentLayout()
	{
		// Maps the stored layout to its builder: Resources merges all categories into one grid,
		// GroupedResources keeps each category on its own rows, and the two charts use tracked
		// variable indexes 0 and 1. Any value without a case yields an empty one-column grid.
		switch (mSaveState.CurrentLayout)
		{
			case QuickPanelLayout.General:
				return createGeneralLayout();
			case QuickPanelLayout.Resources:
				return createResourceLayout(true);
			case QuickPanelLayout.GroupedResources:
				return createResourceLayout(false);
			case QuickPanelLayout.Animals:
				return createAnimalsLayout();
			case QuickPanelLayout.Transports:
				return createTransportsLayout();
			case QuickPanelLayout.Speed:
				return createSpeedLayout();
			case QuickPanelLayout.Defense:
				return createDefenseLayout();
			case QuickPanelLayout.FoodChart:
				return createChartsLayout(0);
			case QuickPanelLayout.StrawChart:
				return createChartsLayout(1);
			case QuickPanelLayout.Selector:
				return createSelectorLayout();
		}

		return new GuiGridLayout(1, GuiFlags.None);
	}
		
	//--------------------------------------------------------------------------------------------------
	private Texture2D getIcon(QuickPanelLayout layout)
	{
		// Icon for each layout in the selector; the straw chart uses the straw entity type's own
		// icon, and any value without a case, such as Selector, gets the Cancel icon.
		switch (layout)
		{
			case QuickPanelLayout.General:
				return GlobalResources.getIcon(Icon.Humans);
			case QuickPanelLayout.Resources:
				return GlobalResources.getIcon(Icon.Resources);
			case QuickPanelLayout.GroupedResources:
				return GlobalResources.getIcon(Icon.GroupedResources);
			case QuickPanelLayout.Animals:
				return GlobalResources.getIcon(Icon.DomesticAnimals);
			case QuickPanelLayout.Transports:
				return GlobalResources.getBuildableCategoryIcon(BuildableCategory.Transport);
			case QuickPanelLayout.Speed:
				return GlobalResources.getIcon(Icon.Speed);
			case QuickPanelLayout.Defense:
				return GlobalResources.getIcon(Icon.Defense);
			case QuickPanelLayout.FoodChart:
				return GlobalResources.getIcon(Icon.Food);
			case QuickPanelLayout.StrawChart:
				return TransientSingleton<EntityTypeConstants>.CurrentInstance.getStrawType().getIcon();
			default:
				return GlobalResources.getIcon(Icon.Cancel);
		}
	}

	//--------------------------------------------------------------------------------------------------
	private void setPanelOptions()
	{
		// Only General, Transports and Animals get the horizontal mosaic background; because this
		// runs after every rebuild, switching layouts also switches the background.
		switch (mSaveState.CurrentLayout)
		{
			case QuickPanelLayout.General:
			case QuickPanelLayout.Transports:
			case QuickPanelLayout.Animals:
				//these modes will be rendered as a long horizontal strip on the bottom left instead of a column
				mPanel.setBackgroundType(BackgroundType.HorizontalMosaic);
				mPanel.setBackground(GlobalResources.getUiImage(UiImage.BoxQuickPanelGeneral));
				break;
			default:
				// Every other layout, including Selector and Count, uses the skin's small box
				// texture as a mosaic.
				mPanel.setBackgroundType(BackgroundType.Mosaic);
				mPanel.setBackground(Singleton<GuiManager>.Instance.getSkin().getTexture
					(SkinTexture.BoxPanelSmall));
				break;
		}
	}

	//--------------------------------------------------------------------------------------------------
	public GuiGridLayout createSelectorLayout()
	{
		// Adds one button per layout value below Count, each passing its own value to
		// onPanelSelected; the localization key is quick_panel_ followed by the enum name
		// converted with Util.camelCaseToLowerCase.
		GuiGridLayout layout = new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
		layout.setOuterMargin(0);

		for (int i = 0; i < ((int) QuickPanelLayout.Count); ++i)
		{
			QuickPanelLayout panel = (QuickPanelLayout) i;
			string text = StringList.get("quick_panel_" + Util.camelCaseToLowerCase(panel.ToString()));
			GuiButton button = new GuiButton(getIcon(panel), text, GuiElementSize.Small, onPanelSelected, panel, 0, 
				GuiFlags.None);

			GuiElement container = button;
			// Every button except the last is wrapped in a ButtonIconColor modifier; the last
			// keeps its icon's own colours.
			if (i != ((int) QuickPanelLayout.Count) - 1)
			{
				container = new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
			}
			layout.add(container);
		}

		return layout;
	}

	//--------------------------------------------------------------------------------------------------
	private void onPanelSelected(object parameter)
	{
		// parameter is the QuickPanelLayout boxed by the selector button; the rebuild is left to
		// GameGuiManager's refresh request rather than done here.
		mSaveState.CurrentLayout = (QuickPanelLayout)parameter;
		TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
	}

	//--------------------------------------------------------------------------------------------------
	private void onPanelSelectionCancelled()
	{
		// Setting Count hides all content and leaves only the toggle button.
		mSaveState.CurrentLayout = QuickPanelLayout.Count;
		TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
	}

	//--------------------------------------------------------------------------------------------------
	private GuiLayout createGeneralLayout()
	{
		// Builds the strip of population, optional knowledge, temperature and season readouts;
		// counters and bars take callbacks, so their numbers follow the game between rebuilds.
		Color32				iconColor	= GuiSettings.Instance.IconColor;
		GuiGridLayout		layout		= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
		SeasonManager		seasonMgr	= TransientSingleton<SeasonManager>.CurrentInstance;

		layout.setOuterMargin(0);
		layout.setInnerMargin(GuiConstants.getMargin() * 0.5f);

		// Population
		GuiButton	populationButton	= new GuiButton(mHumanIcon, getPopulationTooltip(), GuiElementSize.VerySmall, onPopulationClick, 0, GuiFlags.HandOn | GuiFlags.SmallTexture);
		// Kept in a field so updateStrings can recolour the population icon when housing runs out;
		// the button itself received the tooltip string current at this moment, not a callback.
		mPopulationModifier		= new GuiModifier(populationButton, GuiSettings.Instance.IconColor, ColorModifierType.Color);
		layout.add(mPopulationModifier);

		// The label reads the resident count through the counter's callback, and its width is
		// fixed to a small icon size with overflow clipping, so longer numbers run past the label
		// instead of wrapping.
		CallbackCounter	pop					= new CallbackCounter(TransientSingleton<EntityManager>.CurrentInstance.getAliveResidentCount, false);
		GuiLabel		populationLabel		= new GuiLabel(null, pop.getCountString, getPopulationTooltip, GuiElementSize.Small, GuiFlags.CenterVertically);
		populationLabel.setWidth(GuiConstants.getIconSize(GuiElementSize.Small));
		populationLabel.setWordWrap(false);
		populationLabel.setTextClipping(TextClipping.Overflow);
		layout.add(populationLabel);

		// Knowledge
		if (TransientSingleton<KnowledgeManager>.CurrentInstance.isKnowledgeEnabled())
		{
			// Shown only when knowledge is enabled. When any tech can be unlocked the button gets
			// an extra tooltip line and white tint instead of IconColor, and pending research
			// markers wrap it in a GuiMarker.
			string tooltip = getKnowledgeTooltip();
			Color color = iconColor;

			GuiButton knowledgeButton = new GuiButton(GlobalResources.getIcon(Icon.Techs), tooltip, GuiElementSize.VerySmall, onKnowledgeClick, 0, GuiFlags.HandOn | GuiFlags.SmallTexture);
			if (TransientSingleton<KnowledgeManager>.CurrentInstance.anyTechsUnlockable())
			{
				knowledgeButton.setTooltip(tooltip + "\n" + StringList.get("tooltip_techs_unlockable"));
				color = Constants.ColorWhite;
			}

			GuiModifier readyForTechButtonColor	= new GuiModifier(knowledgeButton, color, ColorModifierType.Color);
			GuiElement	finalTechsButton		= readyForTechButtonColor;

			if (TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.Research))
			{
				finalTechsButton = new GuiMarker(finalTechsButton, GuiElementSize.VerySmall);
			}

			layout.add(finalTechsButton);
			CallbackCounter knowledge	= new CallbackCounter(TransientSingleton<KnowledgeManager>.CurrentInstance.getKnowledgeAmount, false);
			GuiLabel knowledgeLabel		= new GuiLabel(null, knowledge.getCountString, getKnowledgeTooltip, GuiElementSize.Small, GuiFlags.CenterVertically);
			knowledgeLabel.setWidth(GuiConstants.getIconSize(GuiElementSize.Small));
			layout.add(knowledgeLabel);
		}

		// Temperature
		GuiGridLayout temperatureLayout	= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.CenterVertically);
		// The temperature icon and bar share seasonMgr.getTemperatureString as text; the bar's
		// fill and colour come from the ratio and colour callbacks.
		temperatureLayout.setMargin(0);
		temperatureLayout.add(new GuiModifier(new GuiLabel(GlobalResources.getIcon(Icon.EnvironmentTemperature), null, new StringCallback(seasonMgr.getTemperatureString), GuiElementSize.VerySmall), iconColor, ColorModifierType.Color));
		temperatureLayout.add(new GuiBar(new StringCallback(seasonMgr.getTemperatureString), seasonMgr.getTemperatureRatio, seasonMgr.getTemperatureColor, 
			GuiElementSize.VerySmall, GuiFlags.HandOn | GuiFlags.UseShortcuts));
		layout.add(temperatureLayout);

		// Empty space
		layout.add(new GuiSpacing(GuiConstants.getMargin(), 1));

		// Season
		GuiGridLayout seasonLayout	= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.CenterVertically);
		// The season icon is chosen from the season id at build time, while the name and progress
		// come through callbacks; getSeasonColor keeps the bar a fixed neutral colour.
		seasonLayout.setMargin(0);
		seasonLayout.add(new GuiModifier(new GuiLabel(SeasonManager.getSeasonIcon(seasonMgr.getSeasonId()), null,
			new StringCallback(seasonMgr.getSeasonName), GuiElementSize.VerySmall), iconColor, ColorModifierType.Color));

		GuiBar seasonBar = new GuiBar(new StringCallback(seasonMgr.getSeasonName), seasonMgr.getSeasonProgress,
			getSeasonColor, GuiElementSize.VerySmall, GuiFlags.HandOn | GuiFlags.UseShortcuts);

		seasonLayout.add(seasonBar);
		layout.add(seasonLayout);

		// Empty space
		layout.add(new GuiSpacing(1, 1));
		// Called after mPopulationModifier is assigned, so the population colour and tooltips
		// match the current counts as soon as the layout exists.
		updateStrings();

		return layout;
	}

	//--------------------------------------------------------------------------------------------------
	private void onPopulationClick()
	{
		// Opens the stats panel only while no Management lock is set.
		if (!TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.Management))
		{
			TransientSingleton<GameGuiManager>.CurrentInstance.openPanel(GameAction.OpenPanelStats);
		}
	}

	//--------------------------------------------------------------------------------------------------
	private void onKnowledgeClick()
	{
		// Unlike population, the techs panel still opens under a Management lock when research
		// markers are pending.
		if (!TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.Management) ||
			TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.Research))
		{
			TransientSingleton<GameGuiManager>.CurrentInstance.openPanel(GameAction.OpenPanelTechs);
		}
	}

	//--------------------------------------------------------------------------------------------------
	private GuiLayout createSpeedLayout()
	{
		// Pause is offered only when the current game mode allows it; each timescale button passes
		// its factor, 1, 2, 4 or 8, as the parameter to GameGuiManager.onTimeScale, and every
		// tooltip ends with the action's shortcut text.
		GuiGridLayout layout = new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
		layout.setOuterMargin(0);

		if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().isPauseAllowed())
		{
			layout.add(createPauseButton());
		}
		layout.add(createTimeScaleButton(Icon.Timescale1, StringList.get("timescale1") + " " + GameUtil.createShortcutText(GameAction.Timescale1), 1.0f));
		layout.add(createTimeScaleButton(Icon.Timescale2, StringList.get("timescale2") + " " + GameUtil.createShortcutText(GameAction.Timescale2), 2.0f));
		layout.add(createTimeScaleButton(Icon.Timescale4, StringList.get("timescale4") + " " + GameUtil.createShortcutText(GameAction.Timescale4), 4.0f));
		layout.add(createTimeScaleButton(Icon.Timescale8, StringList.get("timescale8") + " " + GameUtil.createShortcutText(GameAction.Timescale8), 8.0f));

		return layout;
	}

	//--------------------------------------------------------------------------------------------------
	private GuiElement createPauseButton()
	{
		// Clicking calls GameGuiManager.togglePause with no parameter, and the tooltip carries the
		// pause shortcut like the timescale buttons.
		GuiButton pauseButton = new GuiButton(GlobalResources.getIcon(Icon.Timescale0), StringList.get("pause") + " " +
			GameUtil.createShortcutText(GameAction.Pause), GuiElementSize.Small, TransientSingleton<GameGuiManager>.CurrentInstance.togglePause);
		return new GuiModifier(pauseButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
	}

	//--------------------------------------------------------------------------------------------------
	private GuiElement createTimeScaleButton(Icon icon, string name, float timescale)
	{
		GuiButton button = new GuiButton(GlobalResources.getIcon(icon), name, GuiElementSize.Small,
			TransientSingleton<GameGuiManager>.CurrentInstance.onTimeScale, timescale, 0, GuiFlags.None);
		return new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
	}

	//--------------------------------------------------------------------------------------------------
	private Color getSeasonColor()
	{
		// The season bar colour does not vary with progress or season.
		return GuiSettings.Instance.BarNeutral;
	}

	//--------------------------------------------------------------------------------------------------
	private GuiGridLayout createResourceLayout(bool mergeItems)
	{
		// Builds the four category grids first and then copies their elements into one grid of at
		// most eight columns, so the inner grids only serve as element sources. Food and tools
		// pass their subcategory lists, so those items appear per subcategory instead of per item.
		float outerMargin = 0.0f;
		float innerMargin = GuiConstants.getMargin() * 0.334f;

		GuiGridLayout foodLayout = createResourceLayout(EntityFlags.Food | EntityFlags.Drink, ResourceType.FoodSubCategories);
		GuiGridLayout materialLayout = createResourceLayout(EntityFlags.Material, null);
		GuiGridLayout toolLayout = createResourceLayout(EntityFlags.Tool, ResourceType.ToolSubCategories);
		GuiGridLayout clothingLayout = createResourceLayout(EntityFlags.Clothing, null);

		if (mergeItems==true)
		{
			// Everything flows together: 3 food, 5 material, 10 tool and 0 clothing entries give
			// 18 elements in 8 columns, so rows break at every eighth element regardless of
			// category.
			int numOfElements = foodLayout.getElementCount() + materialLayout.getElementCount() + toolLayout.getElementCount() + clothingLayout.getElementCount();

			int		columns = Mathf.Min(numOfElements, 8);
			GuiGridLayout layout = new GuiGridLayout(columns, GuiFlags.None);
			layout.setOuterMargin(outerMargin);
			layout.setInnerMargin(innerMargin);

			layout.addElements(foodLayout);
			layout.addElements(materialLayout);
			layout.addElements(toolLayout);
			layout.addElements(clothingLayout);

			return layout;
		}
		else
		{
			// Columns follow the largest category, capped at 8 and kept at least 1 so the modulo
			// below never divides by zero.
			int elementCount = Mathf.Max(foodLayout.getElementCount(), materialLayout.getElementCount(), toolLayout.getElementCount(), clothingLayout.getElementCount());

			int columns = Mathf.Max(Mathf.Min(elementCount, 8), 1);
			GuiGridLayout layout = new GuiGridLayout(columns, GuiFlags.None);
			layout.setOuterMargin(outerMargin);
			layout.setInnerMargin(innerMargin);

			layout.addElements(foodLayout);
			// Pads each category to the end of its row so the next one starts on a fresh row. With
			// 8 columns, 3 food entries get 5 blanks and 10 tool entries get 6; a count that fills
			// its rows exactly, including 0, still adds a full row of 8 blanks.
			addBlanks(layout, columns - foodLayout.getElementCount() % columns);
			layout.addElements(materialLayout);
			addBlanks(layout, columns - materialLayout.getElementCount() % columns);
			layout.addElements(toolLayout);
			addBlanks(layout, columns - toolLayout.getElementCount() % columns);
			layout.addElements(clothingLayout);
			addBlanks(layout, columns - clothingLayout.getElementCount() % columns);

			return layout;
		}
	}

	//--------------------------------------------------------------------------------------------------
	private void addBlanks(GuiLayout layout, int count)
	{
		// Adds count unit-sized spacers; a count of zero or less adds none.
		for (int i = 0; i < count; ++i)
		{
			layout.add(new GuiSpacing(1.0f, 1.0f));
		}
	}

	//--------------------------------------------------------------------------------------------------
	private GuiGridLayout createResourceLayout(EntityFlags categoryFlags, SubCategory[] subCategories)
	{
		// Collects in-stock resource types of the category and, separately, the given
		// subcategories that have stock, then lays out subcategory labels first and individual
		// resources after, at most eight per row.
		EntityManager			entityMgr		= TransientSingleton<EntityManager>.CurrentInstance;
		EntityTypeManager		typeMgr			= TransientSingleton<EntityTypeManager>.CurrentInstance;
		List<EntityType>		resourceTypes	= typeMgr.getTypeEntities<ResourceType>();
		List<ResourceType>		subResourceTypes	= new List<ResourceType>(16);
		List<SubCategory>		subCategoryTypes	= new List<SubCategory>(16);

		// Get relevant items from resource pile
		foreach (ResourceType resource in resourceTypes)
		{
			if (resource == null)
			{
				continue;
			}

			// Resources in one of the given subcategories are skipped here because they are shown
			// through their subcategory label instead.
			if (subCategories != null && System.Array.IndexOf(subCategories, resource.getSubCategory()) > -1)
			{
				continue;
			}

			// EntityFlags.None matches every resource; otherwise the resource needs at least one
			// of the flags.
			if (!resource.hasAnyFlag(categoryFlags) && categoryFlags != EntityFlags.None)
			{
				continue;
			}

			EntityCounter counter = new EntityCounter(resource);
			// Only types with a positive count get a label, so entries disappear at the next
			// rebuild once their stock is gone.
			if (counter.getCount() > 0) 
			{
				subResourceTypes.Add(resource);
			}
		}

		// Get items from subcategory like straw
		if (subCategories != null)
		{
			for (int i=0; i < subCategories.Length; ++i)
			{
				SubCategory subCategory = subCategories[i];
				SubCategoryCounter subCategoryCounter = new SubCategoryCounter(subCategory);
				if (subCategoryCounter.getCount() > 0)
				{
					subCategoryTypes.Add(subCategory);
				}
			}
		}

		// The column count is the entry total capped at 8: 11 entries give 8 columns and two rows,
		// while no entries give zero columns.
		GuiGridLayout resourceLayout = new GuiGridLayout(Mathf.Min(subCategoryTypes.Count + subResourceTypes.Count, 8), GuiFlags.None);
		resourceLayout.setOuterMargin(0.0f);
		resourceLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);

		// render subcategoriess
		for (int i=0; i < subCategoryTypes.Count; ++i)
		{
			SubCategory subCategory = subCategoryTypes[i];
			SubCategoryCounter counter = new SubCategoryCounter(subCategory);

			//Create SubCategory Icon using this method
			GuiLabel label = createLabel(
				GlobalResources.getCategoryIcon(subCategory),
				counter.getCountString, "SubCategoryAmounts:" + subCategory, GuiElementSize.VerySmall);

			// Subcategory icons are tinted with IconColor, while the individual resource icons
			// below are added untinted.
			resourceLayout.add(new GuiModifier(label, GuiSettings.Instance.IconColor, ColorModifierType.Color));
		}

		// render sub resources
		for (int i=0; i < subResourceTypes.Count; ++i)
		{
			ResourceType resource = subResourceTypes[i];
			EntityCounter counter = new EntityCounter(resource);

            //create resource icons using this method
			GuiLabel label = createLabel(resource.getIcon(),
				counter.getCountString, resource.getName(), GuiElementSize.VerySmall);
			// The resource name also becomes the label's tooltip.
			label.setTooltip(resource.getName ());
			resourceLayout.add(label);
		}

		return resourceLayout;
	}

	//--------------------------------------------------------------------------------------------------
	private GuiLabel createLabel(Texture2D icon, StringCallback callback, string name, GuiElementSize size)
	{
		// Builds a double-width VerySmall label on the resource background with its count from the
		// callback. The callback is invoked once here, and text of three or more characters gets a
		// font of 85 percent, so 20 becomes 17; a count growing from 99 to 100 keeps the larger
		// font until the layout is rebuilt.
		GuiLabel label	= new GuiLabel(icon, callback, name, GuiElementSize.VerySmall, GuiFlags.None);
		label.setWidthRatio(2);
		label.setImageBackground(GlobalResources.getUiImage(UiImage.ResourceBackground));
		label.setWordWrap(false);
		label.setTextClipping(TextClipping.Overflow);
		if (callback().Length >= 3)
		{
			label.setFontSize(label.getFontSize() * 85 / 100);
		}
		return label;
	}

	//--------------------------------------------------------------------------------------------------
	private GuiLabel createLabel(Texture2D icon, StringCallback callback, 
		StringCallback tooltipCallbacl, GuiElementSize size)
	{
		// Same as createLabel() just using a tooltip callback instead of a string
		GuiLabel label = new GuiLabel(icon, callback, tooltipCallbacl, GuiElementSize.VerySmall, GuiFlags.None);
		// Same setup as the string overload, except that the tooltip comes from a callback instead
		// of a fixed string.
		label.setWidthRatio(2);
		label.setImageBackground(GlobalResources.getUiImage(UiImage.ResourceBackground));
		label.setWordWrap(false);
		label.setTextClipping(TextClipping.Overflow);
		if (callback().Length >= 3)
		{
			label.setFontSize(label.getFontSize() * 85 / 100);
		}
		return label;
	}

	//--------------------------------------------------------------------------------------------------
	public GuiGridLayout createAnimalsLayout()
	{
		// Lists domestic animal types that are not commensal, each in its own inner grid and
		// tinted with IconColor, with a BeingCounter supplying the live count.
		GuiGridLayout layout			= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
		layout.setOuterMargin(0.0f);
		layout.setInnerMargin(GuiConstants.getMargin() * 0.334f);

		EntityTypeManager					mgr			= TransientSingleton<EntityTypeManager>.CurrentInstance;
		List<EntityType>					animalTypes = mgr.getTypeEntities<AnimalType>();
		for (int i = 0, length = animalTypes.Count; i < length; ++i)
		{
			AnimalType animalType = (AnimalType) animalTypes[i];
			if (!animalType.hasAnyFlag(EntityFlags.Domestic) || animalType.hasAnyFlag(EntityFlags.Commensal))
			{
				continue;
			}

			GuiGridLayout inner		= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
			inner.setMargin(0.0f);

			BeingCounter counter	= new BeingCounter(animalType, true);
			GuiLabel animalLabel	= createLabel(animalType.getSmallIcon(), 
				counter.getCountString, animalType.getName(), GuiElementSize.VerySmall);
			inner.add(new GuiModifier(animalLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color));

			layout.add(inner);
		}

		// Commensal animals show up as sheltering instead
		CallbackCounter				count		= new CallbackCounter(TransientSingleton<EntityManager>.CurrentInstance.getAnimalCapacity, true);
		// A final label with the stables icon counts animal capacity and uses the two-line
		// sheltering and capacity tooltip from mShelteredAnimalsTooltip.
		GuiLabel					shelteredLabel = createLabel(
			TransientSingleton<EntityTypeConstants>.CurrentInstance.getStablesType().getIcon(), count.getCountString, getShelteredAnimalsTooltip, GuiElementSize.VerySmall);
		layout.add(new GuiModifier(shelteredLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color));

		return layout;
	}

	//--------------------------------------------------------------------------------------------------
	public GuiGridLayout createTransportsLayout()
	{
		// Lists every transport type, including those with a count of zero, each counted by a
		// BuildableCounter.
		GuiGridLayout layout			= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
		layout.setOuterMargin(0.0f);
		layout.setInnerMargin(GuiConstants.getMargin() * 0.334f);

		EntityTypeManager				mgr = TransientSingleton<EntityTypeManager>.CurrentInstance;
		List<EntityType>				transportTypes = mgr.getTypeEntities<TransportType>();
		for (int i = 0, length = transportTypes.Count; i < length; ++i)
		{
			TransportType transportType = (TransportType) transportTypes[i];
			GuiGridLayout inner			= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
			inner.setMargin(0.0f);

			BuildableCounter counter	= new BuildableCounter(transportType);
			GuiLabel animalLabel		= createLabel(transportType.getSmallIcon(), 
				counter.getCountString, transportType.getName(), GuiElementSize.VerySmall);
			inner.add(new GuiModifier(animalLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color));
			layout.add(inner);
		}

		return layout;
	}

	//--------------------------------------------------------------------------------------------------
	public GuiGridLayout createChartsLayout(int index)
	{
		// index selects the tracked variable for both the chart values and the icon; the chart is
		// sized from screen height, so a height of 1080 gives 243 by 81.
		GuiGridLayout layout			= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
		layout.setOuterMargin(0);

		GuiFrameLayout chartLayout		= new GuiFrameLayout(GuiFlags.None);
		chartLayout.setMargin(0);
		TrackedVariable variable		= TransientSingleton<ChartsManager>.CurrentInstance.getTrackedVariable(index);
		ChartCallback chartCallback		= new ChartCallback(index);
		GuiChart chart					= new GuiChart(
			new Vector2(Screen.height * 0.225f, Screen.height * 0.075f), chartCallback.getValues, GuiFlags.NumbersOnRight);
		chartLayout.add(chart);

		GuiLabel chartVariableIcon	= new GuiLabel(variable.getIcon(), GuiElementSize.VerySmall, GuiFlags.None);
		chartVariableIcon.setTooltip(variable.getName());

		GuiElement iconContainer	= chartVariableIcon;
		// Icons that carry their own colours are left untinted; the rest get IconColor.
		if (!variable.isColorIcon())
		{
			iconContainer = new GuiModifier(chartVariableIcon, GuiSettings.Instance.IconColor, ColorModifierType.Color);
		}

		chartLayout.add(iconContainer);
		layout.add(chartLayout);

		return layout;
	}

	//--------------------------------------------------------------------------------------------------
	/// Creates panel with guard control buttons.
	public GuiGridLayout createDefenseLayout()
	{
		// Two alert toggles followed by open and close gate buttons; the toggles are created while
		// the layout is built, before any click, so onAlert finds both mAlertButtons slots filled.
		GuiGridLayout layout	= new GuiGridLayout(GuiConstants.AnyCell, GuiFlags.None);
		layout.setOuterMargin(0);
		layout.setOuterMargin(0);

		layout.add(createAlertButton(AlertLevel.NoAlert, Icon.AlertLevelNoAlert));
		layout.add(createAlertButton(AlertLevel.Alert, Icon.AlertLevelAlert));

		layout.setOuterMargin(0);
		layout.add(createGateButton(GlobalResources.getIcon(Icon.OpenGates), StringList.get("tooltip_open_all_gates"), openGates));
		layout.add(createGateButton(GlobalResources.getIcon(Icon.CloseGates), StringList.get("tooltip_close_all_gates"), closeGates));

		return layout;
	}

	//--------------------------------------------------------------------------------------------------
	private GuiElement createGateButton(Texture2D icon, string text, VoidCallback callback)
	{
		// Gate buttons take a parameterless callback and are tinted like the other buttons.
		GuiButton button = new GuiButton(icon, text, GuiElementSize.Small, callback);
		return new GuiModifier(button, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
	}

	//--------------------------------------------------------------------------------------------------
	private GuiElement createAlertButton(AlertLevel alertLevel, Icon icon)
	{
		// The tooltip key is tooltip_ plus the converted alert level name. The button is stored in
		// the slot equal to the level's integer value, which must be below 2, and starts pressed
		// only if it matches the settlement's current level.
		GuiButtonToggle	alertButton		= new GuiButtonToggle(GlobalResources.getIcon(icon), StringList.get("tooltip_" + Util.camelCaseToLowerCase(alertLevel.ToString())), 
			GuiElementSize.Small, onAlert, alertLevel, 0, GuiFlags.None);
		mAlertButtons[(int) alertLevel] = alertButton;
		alertButton.setToggleCallback(onToggle, alertLevel);
		if (TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == alertLevel)
		{
			alertButton.setValue(true);
		}
		return new GuiModifier(alertButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
	}

	//--------------------------------------------------------------------------------------------------
	private void openGates()
	{
		TransientSingleton<SettlementManager>.CurrentInstance.setGatesOpen(true);
	}

	//--------------------------------------------------------------------------------------------------
	private void closeGates()
	{
		TransientSingleton<SettlementManager>.CurrentInstance.setGatesOpen(false);
	}

	//--------------------------------------------------------------------------------------------------
	private void onAlert(object parameter)
	{
		// Acts like a radio group: all stored toggles are cleared, the chosen one is set, and the
		// level goes to SettlementManager; parameter must be a boxed AlertLevel.
		for (int i = 0; i < mAlertButtons.Length; ++i)
		{
			mAlertButtons[i].setValue(false);
		}
		mAlertButtons[(int) parameter].setValue(true);
		TransientSingleton<SettlementManager>.CurrentInstance.setAlertLevel((AlertLevel) parameter);
	}

	//--------------------------------------------------------------------------------------------------
	private void onToggle(object tag, bool active)
	{
		// Every toggle event is routed through onAlert regardless of active, so the clicked level
		// is set again whether the toggle reported on or off.
		onAlert(tag);
	}

	//--------------------------------------------------------------------------------------------------
	public void serialize(Serializer serializer, SerializerState serializerState)
	{
		// Only CurrentLayout is written; the GUI elements are rebuilt from it by refreshLayout.
		serializer.serializeCondensed(mSaveState, serializerState);
	}

	//--------------------------------------------------------------------------------------------------
	public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
	{
		// Restores CurrentLayout into the existing save state; the panel shows it after the next
		// refreshLayout.
		deserializer.deserializeCondensed(mSaveState, deserializerState);
	}

	//--------------------------------------------------------------------------------------------------
	private void showSelector()
	{
		// Sets the CustomizePanels interaction flag on every click; opening shows the selector and
		// closing sets Count, so leaving the selector shows no content rather than the previous
		// layout.
		TransientSingleton<GameGuiManager>.CurrentInstance.setGameInteractionFlag(GameInteractionFlags.CustomizePanels);

		if (mSaveState.CurrentLayout == QuickPanelLayout.Selector)
		{
			mSaveState.CurrentLayout = QuickPanelLayout.Count;
		}
		else
		{
			mSaveState.CurrentLayout = QuickPanelLayout.Selector;
		}
		TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
	}

	//--------------------------------------------------------------------------------------------------
	private string getPopulationTooltip()
	{
		return mPopulationTooltip;
	}

	//--------------------------------------------------------------------------------------------------
	private string getKnowledgeTooltip()
	{
		return mKnowledgeTooltip;
	}

	//--------------------------------------------------------------------------------------------------
	public Vector2 getPosition()
	{
		// getPosition and getSize read mPanel directly, so they need init to have run and destroy
		// not to have run since; getHeight returns 0 in that case instead.
		return mPanel.getPosition();
	}

	//--------------------------------------------------------------------------------------------------
	public Vector2 getSize()
	{
		return mPanel.getSize();
	}

	//--------------------------------------------------------------------------------------------------
	// Convenience function
	public float getHeight()
	{
		// Returns 0 before init or after destroy.
		if (mPanel == null)
		{
			return 0;
		}

		return mPanel.getHeight();
	}
}

//============================================================================================
} // namespace DawnOfMan

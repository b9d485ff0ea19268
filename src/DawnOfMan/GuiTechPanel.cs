/*
 * Builds the technology tree panel. Techs are grouped into requirement chains, and each chain
 * becomes one row of a grid with one column per era. Each tech is drawn as an unlocked label, a
 * research button or a locked label. createLayout creates the root grid and populateLayout fills
 * it, also rebuilding the knowledge-points header that getTitleExtra returns. A research button
 * calls onTechResearched, which keeps the chosen tech in a field until onTechConfirmed unlocks it,
 * either at once or from a confirmation dialog.
 */
using System.Collections.Generic;
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{

public class GuiTechPanel : GuiInfoPanel
{
	/// <summary>
	/// Tech chosen by a research button and waiting for onTechConfirmed; onTechResearched sets it
	/// and onTechConfirmed resets it to null after unlocking.
	/// </summary>
	private TechType mResearchedTech = null;

	// Constants
	private const float EraSeparation = 8.0f;
	/// <summary>
	/// Number of era columns. Loops cast 0 to EraCount - 1 to Era, so the names row, the tech rows
	/// and the backgrounds all share these six columns.
	/// </summary>
	private const int EraCount = 6;

	// Graphics
	private Texture2D mBackgroundLocked;
	private Texture2D mBackgroundUnlocked;
	private Texture2D mBackgroundCurrent;

	private Texture2D mIconLockedBackground;
	private Texture2D mIconUnlockedBackground;
	private Texture2D mEraTechOverlay;
	private Texture2D mEraTechOverlayLocked;
	private Texture2D mPointsOverlay;

	// Other
	private GuiGridLayout mTitleExtra;
	private GuiGridLayout mMainLayout;
	private EntityManager mEntityManager;
	private KnowledgeManager mKnowledgeManager;

	/// <summary>
	/// Requirement chains built by addTech; each inner list becomes one grid row, in the order its
	/// techs were added.
	/// </summary>
	private List<List<TechType>> mTechLists = new List<List<TechType>>();

	/// <summary>
	/// Caches the current entity and knowledge managers and loads every panel texture once, so
	/// populateLayout only has to arrange them.
	/// </summary>
	public GuiTechPanel()
	{
		mEntityManager = TransientSingleton<EntityManager>.CurrentInstance;
		mKnowledgeManager = TransientSingleton<KnowledgeManager>.CurrentInstance;

		mBackgroundLocked = ResourceUtil.load<Texture2D>("Main/TechPanel/age_background_locked");
		mBackgroundUnlocked = ResourceUtil.load<Texture2D>("Main/TechPanel/age_background_unlocked");
		mBackgroundCurrent = ResourceUtil.load<Texture2D>("Main/TechPanel/age_background_current");

		mIconLockedBackground = ResourceUtil.load<Texture2D>("Main/TechPanel/icon_locked_background");
		mIconUnlockedBackground = ResourceUtil.load<Texture2D>("Main/TechPanel/icon_unlocked_background");
		mEraTechOverlay = ResourceUtil.load<Texture2D>("Main/TechPanel/era_tech_overlay");
		mEraTechOverlayLocked = ResourceUtil.load<Texture2D>("Main/TechPanel/era_tech_overlay_locked");
		mPointsOverlay = ResourceUtil.load<Texture2D>("Main/TechPanel/points_overlay");
	}

	/// <summary>
	/// Creates the single-column root grid and fills it. populateLayout clears it first, so running
	/// it again rebuilds the panel from current state.
	/// </summary>
	protected override GuiLayout createLayout()
	{
		mMainLayout = new GuiGridLayout(1, GuiFlags.None);

		populateLayout();

		return mMainLayout;
	}

	private void populateLayout()
	{
		Era era = mKnowledgeManager.getEra();
		float techSpacing = getTechSpacing();
		float eraWidth = getEraWidth();
		float eraSeparation = GuiConstants.getAdjustedSize(EraSeparation);

		mMainLayout.clear();
		mMainLayout.setMargin(0);

		// Top layout
		mTitleExtra = new GuiGridLayout(-1, GuiFlags.None);
		// The header returned by getTitleExtra is recreated on every rebuild and stays null until
		// createLayout has run.
		mTitleExtra.setInnerMargin(GuiConstants.getMargin());
		mTitleExtra.setOuterMargin(0);

		GuiLabel iconLabel = new GuiLabel(GlobalResources.getIcon(Icon.Techs), GuiElementSize.Large, GuiFlags.None);
		iconLabel.setTooltip(StringList.get("tooltip_knowledge_points"));

		mTitleExtra.add(new GuiModifier(iconLabel, GuiSettings.Instance.TechPanelKnowledgeIconColor, ColorModifierType.Color));

		// knowledgePointsString is passed as a method rather than a string, so the label receives
		// a way to read the current amount instead of a fixed value.
		GuiLabel pointsLabel = new GuiLabel(null, knowledgePointsString, StringList.get("tooltip_knowledge_points"), GuiElementSize.Large, GuiFlags.None);
		pointsLabel.setSkinFont(SkinFont.Title);
		pointsLabel.setTextColor(GuiSettings.Instance.TechPanelKnowledgeTextColor);
		pointsLabel.setWidth(GuiConstants.getIconSize(GuiElementSize.VeryLarge));

		mTitleExtra.add(pointsLabel);

		// TechTypes
		List<EntityType> techTypeEntities = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<TechType>();

		// Clearing first stops chains from a previous build from being added again.
		mTechLists.Clear();

		foreach (TechType techType in techTypeEntities)
		{
			addTech(techType);
		}

		// Era names
		GuiGridLayout eraNamesLayout = new GuiGridLayout(-1, GuiFlags.None);
		eraNamesLayout.setMargin(0);

		// Each era name is colored by comparing its column with the current era: earlier columns
		// get the unlocked color, the current one the current color, and later ones the locked
		// color.
		for (int eraI = 0; eraI < EraCount; ++eraI)
		{
			GuiGridLayout eraNameLayout = new GuiGridLayout(1, GuiFlags.CenterHorizontally);
			eraNameLayout.setOuterMargin(0);

			Era currEra = (Era)eraI;
			Color textColor = GuiSettings.Instance.TechPanelTextLockedColor;

			if (era == currEra)
			{
				textColor = GuiSettings.Instance.TechPanelTextCurrentColor;
			}
			else if (currEra < era)
			{
				textColor = GuiSettings.Instance.TechPanelTextUnlockedColor;
			}

			GuiLabel eraNameLabel = new GuiLabel(StringList.get("era_" + Util.camelCaseToLowerCase(currEra.ToString())),
												 GuiElementSize.Large, GuiFlags.AutoSize, float.MaxValue);
			// Makes the names row half again as tall as its auto-sized text.
			eraNameLabel.setHeight(eraNameLabel.getSize().y * 1.5f);
			eraNameLabel.setTextColor(textColor);
			eraNameLabel.setSkinFont(SkinFont.Bold);
			eraNameLabel.setWidth(eraWidth);
			eraNameLabel.setAlignment(TextAnchor.MiddleCenter);

			eraNameLayout.add(eraNameLabel);

			eraNamesLayout.add(eraNameLayout);

			// A spacer goes between columns but not after the last one, matching the separation
			// used in the tech and background rows.
			if (eraI < EraCount - 1)
			{
				eraNamesLayout.add(new GuiSpacing(eraSeparation, 1.0f));
			}
		}

		// Techs
		GuiGridLayout eraTechsLayout = new GuiGridLayout(EraCount, GuiFlags.None);
		// With EraCount columns, every EraCount cells added form one row: first a margin row, then
		// one row per chain, then another margin row.
		eraTechsLayout.setMargin(0);

		for (int margin = 0; margin < EraCount; ++margin)
		{
			eraTechsLayout.add(new GuiSpacing(0, GuiConstants.getMargin()));
		}

		int techTypesCount = mTechLists.Count;
		// For each chain row, holds the first arrow drawn inside it; arrows from later rows start
		// from it.
		GuiArrow[]	firstArrows = new GuiArrow[techTypesCount];

		for (int techI = 0; techI < techTypesCount; ++techI)
		{
			List<TechType> techList = mTechLists[techI];
			int techAddedCount = 0;
			GuiElement prevElement = null;

			// Each row gets exactly EraCount cells, one per era, even when a chain has no tech in
			// an era, so the columns stay aligned.
			for (int eraI = 0; eraI < EraCount; ++eraI)
			{
				Era currEra = (Era)eraI;
				GuiGridLayout eraLayout = new GuiGridLayout(-1, GuiFlags.None);
				eraLayout.setOuterMargin(GuiConstants.getMargin() * 0.75f);
				eraLayout.setInnerMargin(0);
				eraLayout.add(new GuiSpacing(techSpacing * 0.25f, 1.0f));

				// Techs are taken from the chain in order while they belong to this column's era.
				// The first tech of another era stops the loop and is tried again in the next
				// column. For the chain [A era 0, B era 0, C era 1], A and B land in column 0 and
				// C lands in column 1.
				if (techAddedCount < mTechLists[techI].Count)
				{
					while (techAddedCount < mTechLists[techI].Count)
					{
						TechType techType = mTechLists[techI][techAddedCount];

						if (techType.getEra() != currEra)
						{
							break;
						}

						GuiElement techElement = createTechElement(techType);

						eraLayout.add(techElement);

						if (techAddedCount < mTechLists[techI].Count - 1)
						{
							TechType nextTechType = mTechLists[techI][techAddedCount + 1];

							// Extra spacing is added only when the next tech in the chain requires
							// this one.
							if (nextTechType.hasRequirement(techType))
							{
								eraLayout.add(new GuiSpacing(techSpacing, 1.0f));
							}
						}

						// An arrow joins the previously placed tech of this row to this one,
						// crossing a column boundary when they are in different eras.
						if (prevElement != null)
						{
							GuiArrow arrow = new GuiArrow(prevElement, techElement);
							eraLayout.add(arrow);

							if (firstArrows[techI] == null)
							{
								firstArrows[techI] = arrow;
							}
						}

						// When this tech relates to a tech in a row above, an arrow is drawn from
						// that row's first arrow to this element.
						int prevIndex = findPreviousRequirement(techType, techI);

						if (prevIndex >= 0)
						{
							eraLayout.add(new GuiArrow(firstArrows[prevIndex], techElement));
						}

						++techAddedCount;
						prevElement = techElement;
					}
				}

				// Each cell gets a quarter spacing at both ends. Its width is fixed to eraWidth,
				// or to eraWidth plus the separation for every column but the last, matching the
				// names and background rows.
				eraLayout.add(new GuiSpacing(techSpacing * 0.25f, 1.0f));
				eraLayout.setWidth(eraWidth);

				if (eraI < EraCount - 1)
				{
					eraLayout.add(new GuiSpacing(eraSeparation, 1.0f));
					eraLayout.setWidth(eraWidth + eraSeparation);
				}

				eraTechsLayout.add(eraLayout);
			}
		}

		// Techs margin
		for (int margin = 0; margin < EraCount; ++margin)
		{
			eraTechsLayout.add(new GuiSpacing(0, GuiConstants.getMargin()));
		}

		// Backgrounds
		GuiGridLayout eraBackgrounds = new GuiGridLayout(-1, GuiFlags.None);
		eraBackgrounds.setMargin(0);

		// The backgrounds take eraTechsLayout's height, so they are built only after all tech rows
		// and margins are in place.
		for (int eraI = 0; eraI < EraCount; ++eraI)
		{
			Era currEra = (Era)eraI;

			if (era < currEra)
			{
				eraBackgrounds.add(new GuiImage(mBackgroundLocked, eraWidth, eraTechsLayout.getSize().y, GuiFlags.None));
			}
			else if (era == currEra)
			{
				eraBackgrounds.add(new GuiImage(mBackgroundCurrent, eraWidth, eraTechsLayout.getSize().y, GuiFlags.None));
			}
			else
			{
				eraBackgrounds.add(new GuiImage(mBackgroundUnlocked, eraWidth, eraTechsLayout.getSize().y, GuiFlags.None));
			}

			if (eraI < EraCount - 1)
			{
				eraBackgrounds.add(new GuiSpacing(eraSeparation, 1.0f));
			}
		}

		// The frame layout draws the backgrounds and the tech grid in the same area, with the grid
		// added second.
		GuiFrameLayout techLayouts = new GuiFrameLayout(GuiFlags.None);
		techLayouts.setMargin(0);

		techLayouts.add(eraBackgrounds);
		techLayouts.add(eraTechsLayout);

		// Main
		GuiGridLayout mainLayout = new GuiGridLayout(1, GuiFlags.None);

		mainLayout.add(eraNamesLayout);
		mainLayout.add(techLayouts);
		mainLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

		mMainLayout.add(mainLayout);
	}

	/// <summary>
	/// Returns the index of the first chain before maxI that holds a tech this one requires, or a
	/// tech that requires this one. Returns -1 when there is none. Only rows already built are
	/// searched.
	/// </summary>
	private int findPreviousRequirement(TechType techType, int maxI)
	{
		for (int i = 0; i < maxI; ++i)
		{
			for (int j = 0; j < mTechLists[i].Count; ++j)
			{
				if (techType.hasRequirement(mTechLists[i][j]))
				{
					return i;
				}
				else if (mTechLists[i][j].hasRequirement(techType))
				{
					return i;
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Chooses the gap between tech icons from the screen aspect ratio. Below 1.4 (4:3 is about
	/// 1.33) it is half a very small icon. Below 1.6 (3:2 is 1.5) it is a very small icon.
	/// Otherwise (16:9 is about 1.78) it is a small icon.
	/// </summary>
	private float getTechSpacing()
	{
		float aspectRatio = Util.getAspectRatio();

		if (aspectRatio < 1.4f)
		{
			return GuiConstants.getIconSize(GuiElementSize.VerySmall) * 0.5f;
		}
		else if (aspectRatio < 1.6f)
		{
			return GuiConstants.getIconSize(GuiElementSize.VerySmall);
		}
		else
		{
			return GuiConstants.getIconSize(GuiElementSize.Small);
		}
	}

	private float getTechIconSize()
	{
		return GuiConstants.getIconSize(GuiElementSize.Medium);
	}

	/// <summary>
	/// Width of one era column: three medium icons, two margins and two and a half spacings. With
	/// icon 48, margin 8 and spacing 16, that is 144 + 16 + 40 = 200.
	/// </summary>
	private float getEraWidth()
	{
		float spacing = getTechSpacing();

		return getTechIconSize() * 3.0f + GuiConstants.getMargin() * 2.0f + spacing * 2.5f;
	}

	/// <summary>
	/// Returns one of three forms. If any entity of this tech already exists, it is a plain
	/// unlocked label. If the knowledge manager reports the tech as unlockable, it is a research
	/// button. Otherwise it is a locked label tinted with the locked icon color.
	/// </summary>
	private GuiElement createTechElement(TechType tech)
	{
		bool isEraTech = tech.hasAnyFlag(EntityFlags.EraTech);

		if (mEntityManager.anyOfEntityType(tech))
		{
			GuiOverlayLabel unlockedTechLabel = new GuiOverlayLabel(tech.getIcon(), GuiElementSize.Large);
			unlockedTechLabel.setTooltip("EntityTypeUnlocked:" + tech.getId());
			unlockedTechLabel.setImageBackground(mIconUnlockedBackground);

			return new GuiModifier(unlockedTechLabel, GuiSettings.Instance.TechPanelIconUnlockedColor, ColorModifierType.ContentColor);
		}

		bool unlockable = mKnowledgeManager.isUnlockable(tech);

		if (unlockable)
		{
			// The button passes the tech as its tag to onTechResearched, which casts it back to
			// TechType.
			GuiOverlayButton unlockableButton = new GuiOverlayButton(tech.getIcon(), "EntityTypeUnlock:" + tech.getId(),
																	 GuiElementSize.Medium, onTechResearched, tech);
			GuiElement	unlockableElement = unlockableButton;

			unlockableButton.setClickSound(AudioList<AudioListGameUi>.Instance.UnlockTech);

			if (isEraTech)
			{
				unlockableButton.setOverlayImage(mEraTechOverlay, GuiConstants.getAdjustedSize(8.0f));
			}

			// The corner overlay shows the tech's knowledge cost.
			unlockableButton.setCornerOverlay(mPointsOverlay, tech.getKnowledgeRequired().ToString(), GuiConstants.getAdjustedSize(24.0f));

			// A research marker for this tech wraps the button in a GuiMarker. Without one, the
			// button is wrapped in a GuiModifier with false while techs are lock-flagged. The
			// marker check comes first.
			if (TransientSingleton<MarkerManager>.CurrentInstance.anyResearchMarkers(tech))
			{
				unlockableElement = new GuiMarker(unlockableElement, GuiElementSize.Medium);
			}
			else if (TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.Techs))
			{
				unlockableElement = new GuiModifier(unlockableElement, false);
			}

			return unlockableElement;
		}

		// Cannot unlock tech yet
		GuiOverlayLabel lockedTechLabel = new GuiOverlayLabel(tech.getIcon(), GuiElementSize.Large);
		lockedTechLabel.setTooltip("EntityTypeRequirements:" + tech.getId());
		lockedTechLabel.setImageBackground(mIconLockedBackground);

		if (isEraTech)
		{
			lockedTechLabel.setOverlayImage(mEraTechOverlayLocked, GuiConstants.getAdjustedSize(8.0f));
		}

		Era era = TransientSingleton<KnowledgeManager>.CurrentInstance.getEra();

		// Locked techs show their cost only if they belong to the current or an earlier era, or if
		// they are era techs one era ahead. With the current era at index 1, a normal era-2 tech
		// shows no cost, while an era-2 era tech does.
		if (tech.getEra() <= era || (isEraTech && tech.getEra() <= era + 1))
		{
			lockedTechLabel.setCornerOverlay(mPointsOverlay, tech.getKnowledgeRequired().ToString(), GuiConstants.getAdjustedSize(24.0f));
		}

		return new GuiModifier(lockedTechLabel, GuiSettings.Instance.TechPanelIconLockedColor, ColorModifierType.ContentColor);
	}

	/// <summary>
	/// Current knowledge amount as text, read again on every call.
	/// </summary>
	private string knowledgePointsString()
	{
		return mKnowledgeManager.getKnowledgeAmount().ToString();
	}

	/// <summary>
	/// Appends the tech to the first chain whose last tech requires it or is required by it, and
	/// otherwise starts a new chain. Given A, then B requiring A, then an unrelated D, the chains
	/// are [A, B] and [D]. The arrival order of techs shapes the result.
	/// </summary>
	private void addTech(TechType techType)
	{
		int techListCount = mTechLists.Count;

		for (int techListI = 0; techListI < techListCount; ++techListI)
		{
			List<TechType> techList = mTechLists[techListI];

			if (techList.Count > 0)
			{
				TechType lastTechType = mTechLists[techListI][techList.Count - 1];

				if (lastTechType.hasRequirement(techType))
				{
					techList.Add(techType);
					return;
				}
				else if (techType.hasRequirement(lastTechType))
				{
					techList.Add(techType);
					return;
				}
			}
		}

		// No suitable list found, create a new one
		List<TechType> addedList = new List<TechType>();
		addedList.Add(techType);

		mTechLists.Add(addedList);
	}

	public override string getTitle()
	{
		return StringList.get("techs");
	}

	public override GuiLayout getTitleExtra()
	{
		return mTitleExtra;
	}

	public override Texture2D getIcon()
	{
		return GlobalResources.getIcon(Icon.Techs);
	}

	public override GameAction getGameAction()
	{
		return GameAction.OpenPanelTechs;
	}

	/// <summary>
	/// The tech is stored first because onTechConfirmed takes no argument and reads it from the
	/// field. If the game mode has confirm texts, confirm messages are on and the tech carries
	/// ConfirmResearch, the panel closes and a dialog keyed confirm_research_ plus the tech id gets
	/// onTechConfirmed as its callback. Otherwise the tech is unlocked at once.
	/// </summary>
	public void onTechResearched(object tag)
	{
		mResearchedTech = (TechType)tag;

		if (TransientSingleton<GameModeManager>.CurrentInstance.getCurrentGameMode().hasTechConfirmTexts() &&
			TransientSingleton<KnowledgeManager>.CurrentInstance.showTechConfirmMessages() &&
			mResearchedTech.hasAnyFlag(EntityFlags.ConfirmResearch))
		{
			close();

			TransientSingleton<GameGuiManager>.CurrentInstance.showConfirmResearchDialog(StringList.get("confirm_research_" + mResearchedTech.getId()),
																						 onTechConfirmed);
		}
		else
		{
			onTechConfirmed();
		}
	}

	/// <summary>
	/// Unlocks the stored tech with no flags, then resets the field so no research stays pending.
	/// </summary>
	public void onTechConfirmed()
	{
		mKnowledgeManager.unlockTech(mResearchedTech, UnlockTechFlags.None);
		mResearchedTech = null;
	}

	public override string getHelpId()
	{
		return "techs";
	}

	/// <summary>
	/// Closes this panel before asking the game GUI to show the knowledge progress panel.
	/// </summary>
	public void openKnowledgeProgressPanel()
	{
		close();
		TransientSingleton<GameGuiManager>.CurrentInstance.showKnowledgeProgressPanel();
	}
}

} // namespace DawnOfMan

/*
 * Builds the settlement statistics panel as one column: a title made from the scenario and
 * settlement names, then four boxed sections, each under its own heading. The sections are main
 * indicators (welfare and prestige bars), humans, domestic animals and transport. Each section
 * comes from its own create method and is set to the same adjusted width. populateLayout clears
 * mMainLayout and adds everything again, so createLayout must run once to create that grid before
 * update can call populateLayout. Live counts reach labels through counter objects whose
 * getCountString is passed as a StringCallback. Tooltip percentages are only worked out when the
 * panel is rebuilt.
 */
using MeldeMex;
using UnityEngine;
using System.Collections.Generic;

namespace DawnOfMan
{
	public class GuiStatsPanel : GuiInfoPanel
	{

		/// <summary>
		/// Root single-column grid, created in createLayout and then cleared and refilled by every
		/// populateLayout call, so calling populateLayout before createLayout would dereference
		/// null.
		/// </summary>
		private GuiGridLayout mMainLayout;

		/// <summary>
		/// Unscaled width given to every section box through GuiConstants.getAdjustedSize, so the
		/// four boxes share one width.
		/// </summary>
		private const float LayoutWidth = 540f;

		public GuiStatsPanel() : base()
		{
		}

		protected override GuiLayout createLayout()
		{
			mMainLayout = new GuiGridLayout(1, GuiFlags.None);
			mMainLayout.setOuterMargin(0f);
			// Fills the grid right after it is created, so the returned layout already holds all
			// sections.
			populateLayout();
			return mMainLayout;
		}

		public void populateLayout()
		{
			EntityTypeManager primitiveEntityTypeManager = EntityTypeManager.CurrentInstance;
			EntityManager primitiveEntityManager = EntityManager.CurrentInstance;

			// Clearing first keeps each update from stacking a second copy of every section under
			// the first.
			mMainLayout.clear();

			string titleText = Scenario.CurrentInstance.getName();
			string settlementName = SettlementManager.CurrentInstance.getSettlementName();
			// The separator is added only for a non-empty settlement name, giving "Scenario -
			// Settlement" or just the scenario name.
			if (settlementName.Length > 0)
			{
				titleText += " - " + settlementName;
			}
			GuiLabel lTitle = new GuiLabel(titleText, GuiElementSize.Large, GuiFlags.AutoSize, float.MaxValue);
			lTitle.setTextColor(GuiSettings.Instance.TextColorTitles);
			// The location name is only reachable as the title's tooltip.
			lTitle.setTooltip(Scenario.CurrentInstance.getLocationName());
			mMainLayout.add(lTitle);

			mMainLayout.add(createTitleLabel(StringList.get("main")));
			mMainLayout.add(createMainLayout());
			// A spacer follows each section except transport, the last one.
			mMainLayout.add(new GuiSpacing(1f, 1f));

			mMainLayout.add(createTitleLabel(StringList.get("humans")));
			mMainLayout.add(createHumansLayout());
			mMainLayout.add(new GuiSpacing(1f, 1f));

			mMainLayout.add(createTitleLabel(StringList.get("animals")));
			mMainLayout.add(createAnimalsLayout());
			mMainLayout.add(new GuiSpacing(1f, 1f));

			mMainLayout.add(createTitleLabel(StringList.get("transport")));
			mMainLayout.add(createTransportLayout());
		}

		private GuiLabel createTitleLabel(string str)
		{
			GuiLabel lLabel = new GuiLabel(str, GuiElementSize.Medium, GuiFlags.None, float.MaxValue);
			lLabel.setTextColor(GuiSettings.Instance.TextColor);
			return lLabel;
		}

		/// <summary>
		/// Maps welfare to four colour bands using strict greater-than checks. Above 0.75 is green,
		/// above 0.5 yellow, above 0.25 orange, and anything else red. Exactly 0.5 therefore shows
		/// orange and exactly 0.25 shows red. The welfare bar calls this through a ColorCallback.
		/// </summary>
		private Color getWelfareColor()
		{
			float welfare = SettlementManager.CurrentInstance.getWelfare();
			if (welfare > 0.75f)
			{
				return Constants.ColorGreen;
			}
			if (welfare > 0.5f)
			{
				return Constants.ColorYellow;
			}
			if (welfare > 0.25f)
			{
				return Constants.ColorOrange;
			}
			return Constants.ColorRed;
		}

		/// <summary>
		/// Returns green whatever the prestige is; it exists to supply the ColorCallback that the
		/// prestige bar constructor takes.
		/// </summary>
		private Color getPrestigeColor()
		{
			return Constants.ColorGreen;
		}

		public GuiLayout createMainLayout()
		{
			Color iconColor = GuiSettings.Instance.IconColor;

			GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

			GuiGridLayout welfareLayout = new GuiGridLayout(GuiGridLayout.AUTO, GuiFlags.None);
			welfareLayout.setOuterMargin(0f);
			// The tooltip text is fixed when built. Welfare 0.634 gives 63.4, which rounds to 63
			// and shows "63%". It only changes when populateLayout runs again.
			string welfareTooltip = StringList.get("tooltip_welfare", Mathf.RoundToInt(SettlementManager.CurrentInstance.getWelfare() * 100f) + "%");
			welfareLayout.add(new GuiModifier(new GuiImage(GlobalResources.getIcon(Icon.Welfare), GuiElementSize.Medium), iconColor, ColorModifierType.Color));
			// The bar reads its value and colour through callbacks rather than a stored number.
			GuiBar welfareBar = new GuiBar(StringList.get("welfare"), new FloatCallback(SettlementManager.CurrentInstance.getWelfare), new ColorCallback(getWelfareColor), GuiElementSize.Medium, GuiFlags.NoUpdates);
			welfareBar.setTooltip(welfareTooltip);
			welfareLayout.add(welfareBar);
			layout.add(welfareLayout);

			GuiGridLayout prestigeLayout = new GuiGridLayout(GuiGridLayout.AUTO, GuiFlags.None);
			prestigeLayout.setOuterMargin(0f);
			// Prestige is shown per thousand. For example, 0.4567 times 1000 is 456.7, which
			// rounds to 457 and shows "457/1000".
			string prestigeTooltip = StringList.get("tooltip_prestige", Mathf.RoundToInt(SettlementManager.CurrentInstance.getPrestige() * 1000) + "/1000");
			prestigeLayout.add(new GuiModifier(new GuiImage(GlobalResources.getIcon(Icon.Prestige), GuiElementSize.Medium), iconColor, ColorModifierType.Color));
			GuiBar prestigeBar = new GuiBar(StringList.get("prestige"), new FloatCallback(SettlementManager.CurrentInstance.getPrestige), new ColorCallback(getPrestigeColor), GuiElementSize.Medium, GuiFlags.NoUpdates);
			prestigeBar.setTooltip(prestigeTooltip);
			prestigeLayout.add(prestigeBar);
			layout.add(prestigeLayout);

			layout.setWidth(GuiConstants.getAdjustedSize(LayoutWidth));
			return layout;
		}

		public GuiLayout createHumansLayout()
		{
			EntityManager primitiveEntityManager = EntityManager.CurrentInstance;
			// Any HumanType will do here; it is used only to pick the icon for each gender and age
			// pair.
			HumanType humanType = EntityTypeManager.CurrentInstance.findAnyOfType<HumanType>();

			GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

			GuiGridLayout countLayout = new GuiGridLayout(3, GuiFlags.None);
			countLayout.setOuterMargin(0);

			// CallbackCounter wraps a method that returns a count, and the label pulls its text
			// from getCountString.
			CallbackCounter entityCounter = new CallbackCounter(EntityManager.CurrentInstance.getAliveResidentCount, true);
			countLayout.add(createLabel(GlobalResources.getIcon(Icon.Humans), new StringCallback(entityCounter.getCountString), StringList.get("tooltip_total_population")));

			CallbackCounter housingCounter = new CallbackCounter(EntityManager.CurrentInstance.getHumanCapacity, true);
			countLayout.add(createLabel(GlobalResources.getIcon(Icon.Housing), new StringCallback(housingCounter.getCountString), StringList.get("tooltip_housing")));

			layout.add(countLayout);

			// Three columns, so the six calls below fill two rows: male young, adult and old
			// first, then female.
			GuiGridLayout humanCountLayout = new GuiGridLayout(3, GuiFlags.None);
			humanCountLayout.setOuterMargin(0);

			addHumanCountLabel(humanType, humanCountLayout, Gender.Male, Age.Young);
			addHumanCountLabel(humanType, humanCountLayout, Gender.Male, Age.Adult);
			addHumanCountLabel(humanType, humanCountLayout, Gender.Male, Age.Old);
			addHumanCountLabel(humanType, humanCountLayout, Gender.Female, Age.Young);
			addHumanCountLabel(humanType, humanCountLayout, Gender.Female, Age.Adult);
			addHumanCountLabel(humanType, humanCountLayout, Gender.Female, Age.Old);

			layout.add(humanCountLayout);
			layout.setWidth(GuiConstants.getAdjustedSize(LayoutWidth));

			return layout;
		}

		/// <summary>
		/// Builds one two-column cell: a tinted icon and a left-aligned count label. Both parts
		/// carry the same tooltip, so hovering either shows it. The count label's width is fixed at
		/// three times its height so that cells line up however many digits the count has.
		/// </summary>
		private GuiLayout createLabel(Texture2D image, StringCallback callback, string tooltip)
		{
			GuiGridLayout layout = new GuiGridLayout(2, GuiFlags.None);
			layout.setMargin(0f);

			GuiLabel iconLabel = new GuiLabel(image, GuiElementSize.Medium, GuiFlags.None);
			iconLabel.setTooltip(tooltip);
			layout.add(new GuiModifier(iconLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color));

			GuiLabel countLabel = new GuiLabel(callback, GuiElementSize.Medium, GuiFlags.None);
			countLabel.setTooltip(tooltip);
			countLabel.setAlignment(TextAnchor.MiddleLeft);
			countLabel.setWidth(countLabel.getHeight() * 3);
			layout.add(countLabel);

			return layout;
		}

		public GuiLayout createAnimalsLayout()
		{
			GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.None);
			layout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			layout.setOuterMargin(GuiConstants.getMargin());

			GuiGridLayout countLayout = new GuiGridLayout(3, GuiFlags.None);
			countLayout.setOuterMargin(0);

			CallbackCounter animalsCounter = new CallbackCounter(EntityManager.CurrentInstance.getResidentAnimalCount, true);
			countLayout.add(createLabel(GlobalResources.getIcon(Icon.DomesticAnimals), new StringCallback(animalsCounter.getCountString), StringList.get("tooltip_animal_count")));

			CallbackCounter animalsSheltering = new CallbackCounter(EntityManager.CurrentInstance.getShelteringAnimalCount, true);
			countLayout.add(createLabel(GlobalResources.getIcon(Icon.ShelteringAnimals), new StringCallback(animalsSheltering.getCountString), StringList.get("tooltip_sheltering_animals")));

			CallbackCounter stableCounter = new CallbackCounter(EntityManager.CurrentInstance.getAnimalCapacity, true);
			countLayout.add(createLabel(EntityTypeConstants.CurrentInstance.getStablesType().getIcon(), new StringCallback(stableCounter.getCountString), StringList.get("tooltip_animal_capacity")));

			layout.add(countLayout);

			// Four-column grid for per-species counts. The cast relies on
			// getTypeEntities<AnimalType> returning only AnimalType entries. Only types carrying
			// the Domestic flag get a cell.
			GuiGridLayout animalCountLayout = new GuiGridLayout(4, GuiFlags.None);
			animalCountLayout.setOuterMargin(0);

			List<EntityType> entityTypes = EntityTypeManager.CurrentInstance.getTypeEntities<AnimalType>();
			int len = entityTypes.Count;
			for (int i = 0; i < len; i++)
			{
				AnimalType animalType = (AnimalType)entityTypes[i];
				if (animalType.hasAnyFlag(EntityFlags.Domestic))
				{
					BeingCounter counter = new BeingCounter(animalType, true);
					animalCountLayout.add(createLabel(animalType.getIcon(), new StringCallback(counter.getCountString), animalType.getName()));
				}
			}

			layout.add(animalCountLayout);
			layout.setWidth(GuiConstants.getAdjustedSize(LayoutWidth));

			return layout;
		}

		public GuiLayout createTransportLayout()
		{
			// Three columns with one cell per TransportType, each counting buildables of that type
			// owned by Team.Player.
			GuiGridLayout layout = new GuiGridLayout(3, GuiFlags.None);
			layout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
			layout.setOuterMargin(GuiConstants.getMargin());

			List<EntityType> entityTypes = EntityTypeManager.CurrentInstance.getTypeEntities<TransportType>();
			int len = entityTypes.Count;
			for (int i = 0; i < len; i++)
			{
				TransportType transportType = (TransportType)entityTypes[i];

				BuildableCounter counter = new BuildableCounter(Team.Player, transportType);
				layout.add(createLabel(transportType.getIcon(), new StringCallback(counter.getCountString), transportType.getName()));
			}

			layout.setWidth(GuiConstants.getAdjustedSize(LayoutWidth));
			return layout;
		}

		public void addHumanCountLabel(HumanType primitiveHuman, GuiLayout layout, Gender gender, Age age)
		{
			// The string key is built from lowercased enum names. Gender.Female with Age.Adult
			// gives "human_count_female_adult".
			string name = "human_count_" + gender.ToString().ToLower() + "_" + age.ToString().ToLower();
			string tooltip = StringList.get(name);

			// Only the adult female cell gets the pregnant count, and only when it is above zero.
			// With 2 pregnant, the text " (", the pregnant string, the colon string and "2)" is
			// appended. Like the other tooltips, it is computed at build time.
			if (gender == Gender.Female && age == Age.Adult)
			{
				int pregnantCount = EntityManager.CurrentInstance.getPregnantHumanCount();
				if (pregnantCount > 0)
				{
					tooltip += " (" + StringList.get("pregnant") + StringList.get("colon") + pregnantCount + ")";
				}
			}

			ResidentCounter counter = new ResidentCounter(gender, age);
			layout.add(createLabel(primitiveHuman.getIcon(gender, age), new StringCallback(counter.getCountString), tooltip));
		}

		/// <summary>
		/// Each update rebuilds every section from scratch, which also refreshes the build-time
		/// tooltips.
		/// </summary>
		public override void update()
		{
			populateLayout();
		}

		public override string getTitle()
		{
			return StringList.get("stats");
		}

		public override Texture2D getIcon()
		{
			return GlobalResources.getIcon(Icon.Stats);
		}

		public override GameAction getGameAction()
		{
			return GameAction.OpenPanelStats;
		}

	}
}

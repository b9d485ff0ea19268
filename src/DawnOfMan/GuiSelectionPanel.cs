/*
 * Builds and refreshes the bottom-right selection panel from the current Selection: a header for
 * one entity or an icon grid for several, a middle block of entity-type-specific details, and a
 * bottom row of context actions, status icons or description. setVisible must run first, because
 * it stores the context actions and creates mPanel and mMainLayout, which update, refresh and
 * getPosition then use. Every rebuild goes through createInnerLayout, which asks the create/add
 * helpers for fresh layouts and swaps them into mMainLayout. Button callbacks either act on the
 * game and rebuild the content through refresh, or only change game, camera or selection state.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
	public class GuiSelectionPanel
	{
		/// <summary>
		/// Lower bound for the panel width before GuiConstants.getAdjustedSize; a wider middle
		/// layout can still raise it.
		/// </summary>
		private const float MinWidth = 320.0f;
		/// <summary>
		/// Column count of the multi-selection icon grid, which is also padded with spacers up to
		/// this many cells.
		/// </summary>
		private const int SelectionPanelColumns = 5;

		private static readonly float OuterMargin = GuiConstants.getMargin();
		/// <summary>
		/// Gap between the top, middle and bottom rows of the panel; also reused between rows of
		/// the multi-selection layout.
		/// </summary>
		private static readonly float InnerMargin = GuiConstants.getMargin();

		/// <summary>
		/// Outer frame that owns the panel content; rebuilding swaps its element and never
		/// recreates the panel.
		/// </summary>
		private GuiFrameLayout mMainLayout;
		/// <summary>
		/// Non-null exactly while the panel is shown, which makes it the visibility flag that
		/// isVisible reads.
		/// </summary>
		private GuiPanel mPanel;
		/// <summary>
		/// Context actions for the current selection, kept from the last setVisible call and read
		/// on every rebuild by createBottomLayout.
		/// </summary>
		private List<ContextAction> mContextActions;

		/// <summary>
		/// Always removes the existing panel before deciding whether to create a new one, so
		/// repeated calls never leave two panels registered with GuiManager. Passing false hides
		/// the panel but still stores the given context actions.
		/// </summary>
		public void setVisible(bool visible, List<ContextAction> contextActions)
		{
			mContextActions = contextActions;
			if (mContextActions != null)
			{
				string text = string.Empty;
				for (int i = 0; i < mContextActions.Count; ++i)
				{
					text += mContextActions[i].getName() + " ";
				}
			}

			if (mPanel != null)
			{
				Singleton<GuiManager>.Instance.removePanel(mPanel);
				mPanel = null;
			}

			if (visible)
			{
				// The frame uses zero margin so that the spacing around the content comes only
				// from OuterMargin in createInnerLayout.
				mMainLayout = new GuiFrameLayout(GuiFlags.None);
				mMainLayout.setMargin(0.0f);
				mMainLayout.setElement(createInnerLayout());
				// The panel is anchored to the right and bottom of the screen, so it grows up and
				// to the left as its content grows.
				mPanel = Singleton<GuiManager>.Instance.createPanel(mMainLayout,
					string.Empty, AlignmentFlags.Right | AlignmentFlags.Bottom, GuiPanelFlags.SmallTexture);
			}
		}

		public bool isVisible()
		{
			return (mPanel != null);
		}

		/// <summary>
		/// Rebuilds the whole content on every call while visible, so bars, labels and buttons
		/// always match the current selection; calculateSize then lets the panel follow the new
		/// content size.
		/// </summary>
		public void update()
		{
			if (isVisible())
			{
				mMainLayout.setElement(createInnerLayout());
				mPanel.calculateSize();
			}
		}

		/// <summary>
		/// Assembles the three rows in the order top, middle, bottom. The middle layout is built
		/// first because its width fixes panelWidth, and that width then sizes the header labels
		/// and the bottom-row filler. The top row is inserted at index 0 afterwards, so it still
		/// shows above the middle row.
		/// </summary>
		private GuiLayout createInnerLayout()
		{
			GuiGridLayout outerLayout = new GuiGridLayout(1, GuiFlags.None);
			outerLayout.setOuterMargin(OuterMargin);
			outerLayout.setInnerMargin(InnerMargin);

			Selection selection = TransientSingleton<Selection>.CurrentInstance;
			int selectionCount = selection.getCount();

			PhysicalEntity singleEntity = null;
			// With an empty selection singleEntity stays null. That is harmless because every
			// later use first checks selectionCount == 1, and the && operator never reaches
			// isDestroyed in that case.
			if (selectionCount > 0)
			{
				singleEntity = selection.getEntity(0);
			}

			GuiGridLayout singleLayout = null;
			// A destroyed single entity gets no detail block and falls through to the
			// multi-selection layout below.
			if (selectionCount == 1 && !singleEntity.isDestroyed())
			{
				singleLayout = createMiddleLayout(singleEntity);
			}

			// An empty middle layout is not added, but its width still feeds the width calculation
			// below.
			if (singleLayout != null && singleLayout.getElementCount() > 0)
			{
				outerLayout.add(singleLayout);
			}

			// Worked example: if getAdjustedSize(320) gives 320 and the middle layout is 280 wide,
			// it is stretched to 320; if it is 400 wide, panelWidth becomes 400, so the panel is
			// never narrower than the adjusted minimum.
			float panelWidth = GuiConstants.getAdjustedSize(MinWidth);
			if (singleLayout != null)
			{
				if (singleLayout.getWidth() < panelWidth)
				{
					singleLayout.setWidth(panelWidth);
				}
				panelWidth = singleLayout.getWidth();
			}

			GuiLayout topLayout = null;
			if (selectionCount == 1 && !singleEntity.isDestroyed())
			{
				topLayout = createTopLayout(singleEntity, panelWidth);
			}
			else
			{
				// Used for any selection count other than one, including zero, and for a destroyed
				// single entity; with nothing selected it shows only spacers.
				topLayout = createMultiSelectionLayout(selection);
			}
			outerLayout.insert(0, topLayout);

			GuiLayout bottomLayout = createBottomLayout(panelWidth);
			outerLayout.add(bottomLayout);
			return outerLayout;
		}

		/// <summary>
		/// Builds a three-column header: the entity icon, a column holding the name and subtitle
		/// labels, and a small column of camera and help buttons. The label width is whatever is
		/// left of the panel width after the icons and spacing.
		/// </summary>
		private GuiLayout createTopLayout(PhysicalEntity entity, float width)
		{
			Color32 buttonIconColor = GuiSettings.Instance.ButtonIconColor;
			float spacing = GuiConstants.getMargin();
			float spacing2 = GuiConstants.getMargin() * 0.25f;

			GuiGridLayout infoIconLayout = new GuiGridLayout(3, GuiFlags.None);
			infoIconLayout.setOuterMargin(0.0f);
			infoIconLayout.setInnerMargin(spacing);
			// Clicking the large icon focuses the camera on the entity through onSelectionClick.
			GuiButton iconButton = new GuiButton(entity.getIcon(), entity.getName(), GuiElementSize.Medium,
				onSelectionClick, entity, 0.0f, GuiFlags.None);
			// Icons that carry their own colours are left as they are; any other icon is tinted
			// with the shared button icon colour.
			if (entity.hasColorIcon())
			{
				infoIconLayout.add(iconButton);
			}
			else
			{
				infoIconLayout.add(new GuiModifier(iconButton, buttonIconColor, ColorModifierType.ContentColor));
			}

			GuiGridLayout infoLayout = new GuiGridLayout(1, GuiFlags.None);
			infoLayout.setMargin(0.0f);
			float iconWidh = GuiConstants.getIconSize(GuiElementSize.Medium);
			float smallIconWidth = GuiConstants.getIconSize(GuiElementSize.VerySmall);
			// Example with made-up sizes: width 320, spacing 8, medium icon 48, very small icon
			// 24, spacing2 2 gives 320 - 16 - 48 - 48 - 2 = 206 for both labels.
			float labelWidth = width - spacing * 2.0f - iconWidh - smallIconWidth * 2.0f - spacing2;
			GuiLabel nameLabel = new GuiLabel(entity.getName(), GuiElementSize.Medium, GuiFlags.AutoSize, labelWidth);
			nameLabel.setTextColor(GuiSettings.Instance.TextColor);
			nameLabel.setSkinFont(SkinFont.Bold);
			GuiLabel infoLabel = new GuiLabel(entity.getSubtitle(), GuiElementSize.Small, GuiFlags.AutoHeight, labelWidth);
			infoLabel.setSkinFont(SkinFont.Normal);
			infoLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			Being being = entity as Being;
			if (being != null)
			{
				// The age tooltip is only added for beings on the player team.
				if (being.getTeam() == Team.Player)
				{
					infoLabel.setTooltip(StringList.get("years_old") + StringList.get("colon") + being.getYearsOld());
				}
			}
			infoLayout.add(nameLabel);
			infoLayout.add(infoLabel);

			infoIconLayout.add(infoLayout);

			GuiGridLayout iconLayout = new GuiGridLayout(-1, GuiFlags.None);
			iconLayout.setInnerMargin(spacing2);
			iconLayout.setOuterMargin(0.0f);
			// Temporary entities get no camera-focus button.
			if (!entity.isTemporary())
			{
				iconLayout.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Camera), StringList.get("tooltip_focus_camera"),
					GuiElementSize.VerySmall, onFocusCamera, entity, 0.0f, GuiFlags.None),
					buttonIconColor, ColorModifierType.ContentColor));
			}

			// The help button is only added when HelpManager finds a topic for the entity type's
			// help id; onHelp later looks up the same id again.
			HelpTopic help = TransientSingleton<HelpManager>.CurrentInstance.findTopic(entity.getEntityType().getHelpTopicId());
			if (help != null)
			{
				iconLayout.add(new GuiModifier(new GuiButton(GlobalResources.getIcon(Icon.Help), StringList.get("tooltip_help"),
					GuiElementSize.VerySmall, onHelp, entity, 0.0f, GuiFlags.None),
					buttonIconColor, ColorModifierType.ContentColor));
			}

			// The bound is evaluated again after each insert, because inserting raises
			// getElementCount. With one icon: i = 0 < 1 inserts a spacer, then i = 1 < 0 stops,
			// giving two cells; with two icons nothing is inserted. Spacers go in at index 0, so
			// the real icons stay aligned to the end.
			for (int i = 0; i < 2 - iconLayout.getElementCount(); ++i)
			{
				iconLayout.insert(0, new GuiSpacing(GuiElementSize.VerySmall));
			}

			infoIconLayout.add(iconLayout);

			return infoIconLayout;
		}

		/// <summary>
		/// Stacks the detail sections in a fixed order (resources, stats or condition, slots,
		/// crafting, structure info, then one section per entity type). The type checks are not
		/// exclusive, so an entity matching several types gets each matching section in this order.
		/// </summary>
		private GuiGridLayout createMiddleLayout(PhysicalEntity entity)
		{
			GuiGridLayout layout = new GuiGridLayout(1, GuiFlags.Background);
			layout.setOuterMargin(GuiConstants.getMargin());
			layout.setInnerMargin(GuiConstants.getMargin());

			// Humans never show extractable resources; every other entity shows them when it has
			// any.
			if (!(entity is Human))
			{
				addResourceAmounts(entity.getExtractableResources(), StringList.get("extractable_resources"), layout);
			}

			Structure structure = entity as Structure;

			if (entity.isOperational())
			{
				// entity stats
				List<Stat> stats = entity.getStats();
				// Stats are only shown for operational entities. Up to two enabled stats get
				// full-width horizontal rows; three or more are laid out side by side as vertical
				// columns. getEnabledStatCount decides this, not the raw list length.
				if (stats != null && stats.Count > 0)
				{
					GuiGridLayout statLayout = new GuiGridLayout(1, GuiFlags.None);
					statLayout.setMargin(0.0f);
					if (stats != null)
					{
						if (entity.getEnabledStatCount() > 2)
						{
							addVerticalStats(entity, stats, statLayout);
						}
						else
						{
							addHorizontalStats(entity, stats, statLayout);
						}
					}
					layout.add(statLayout);
				}
			}
			else if (structure != null && structure.isBuilt())
			{
				// A built structure that is not operational shows only its condition stat as a
				// single horizontal bar.
				GuiGridLayout conditionLayout = new GuiGridLayout(1, GuiFlags.None);
				conditionLayout.setMargin(0.0f);
				addHorizontalStat(structure, structure.getCondition(), conditionLayout);
				layout.add(conditionLayout);
			}

			if (entity.isOperational() && entity.getSlotCount() > 0)
			{
				// The five slot groups share one row, separated by twice the margin. The last
				// argument of each call is that group's default column cap.
				GuiGridLayout layout2 = new GuiGridLayout(-1, GuiFlags.None);
				layout2.setOuterMargin(0.0f);
				layout2.setInnerMargin(GuiConstants.getMargin() * 2.0f);
				addSlots(entity, SlotType.Human, GuiElementSize.Small, layout2, 5);
				addSlots(entity, SlotType.Animal, GuiElementSize.Small, layout2, 5);
				addSlots(entity, SlotType.Food, GuiElementSize.Small, layout2, 6);
				addSlots(entity, SlotType.AnimalFood, GuiElementSize.Small, layout2, 4);
				// SlotType.Count acts as a catch-all group here; addSlots maps it to the clothing,
				// wood, rock, resource, tool and single-resource slots.
				addSlots(entity, SlotType.Count, GuiElementSize.Small, layout2, 6);
				layout.add(layout2);
			}

			if (structure != null)
			{
				addCraftingItems(structure, layout);
			}

			if (structure != null)
			{
				addStructureInfo(structure, layout);
			}

			Buildable buildable = entity as Buildable;
			if (buildable != null)
			{
				addBuildableInfo(buildable, layout);
			}

			Plant plant = entity as Plant;
			if (plant != null)
			{
				addPlantInfo(plant, layout);
			}

			TreeEntity treeEntity = entity as TreeEntity;
			if (treeEntity != null)
			{
				addTreeInfo(treeEntity, layout);
			}

			BankEntity bankEntity = entity as BankEntity;
			if (bankEntity != null)
			{
				addBank(bankEntity, layout);
			}

			MinableEntity minableEntity = entity as MinableEntity;
			if (minableEntity != null)
			{
				addMinable(minableEntity, layout);
			}

			WorkAreaEntity workAreaEntity = entity as WorkAreaEntity;
			if (workAreaEntity != null)
			{
				addWorkArea(workAreaEntity.getWorkArea(), layout);
			}

			Animal animal = entity as Animal;
			if (animal != null)
			{
				addDomesticAnimalInfo(animal, layout);
			}

			Resource resource = entity as Resource;
			if (resource != null)
			{
				addResourceInfo(resource, layout);
			}
			return layout;
		}

		/// <summary>
		/// Builds the bottom row. When there are context actions, it holds their buttons plus
		/// either a description (animals) or status icons (structures and plants) on the right.
		/// With a single selection and no context actions it holds status icons and a description
		/// instead. Nothing is added for multi-selection except the context actions.
		/// </summary>
		private GuiLayout createBottomLayout(float width)
		{
			GuiGridLayout outerLayout = new GuiGridLayout(-1, GuiFlags.None);
			outerLayout.setOuterMargin(0.0f);

			// selectionCount and selection read the same singleton; selectionCount drives the
			// single-entity branch, while the context-action condition calls getCount again.
			int selectionCount = TransientSingleton<Selection>.CurrentInstance.getCount();
			Selection selection = TransientSingleton<Selection>.CurrentInstance;

			// context actions
			if (TransientSingleton<GameGuiManager>.CurrentInstance.shouldShowContextActions() &&
				mContextActions != null && mContextActions.Count > 0 && selection.getCount() > 0)
			{
				// Context actions are shown only when GameGuiManager allows it, the stored list is
				// non-empty and something is selected.
				outerLayout.add(createContextLayout(mContextActions));
			}

			if (selectionCount == 1)
			{
				PhysicalEntity selectedEntity = selection.getEntity(0);
				if (mContextActions == null || mContextActions.Count == 0)
				{
					GuiLayout bottomLayout = createBottomRightLayout(selectedEntity, width);
					outerLayout.add(bottomLayout);
				}
				else
				{
					if (selectedEntity is Animal)
					{
						// The description gets whatever width is left after the context buttons
						// and one inner margin, and is one medium icon high so it lines up with
						// the buttons.
						addDescriptionLabel(outerLayout, selectedEntity, width - outerLayout.getWidth() - outerLayout.getInnerMargin(),
							GuiConstants.getIconSize(GuiElementSize.Medium));
					}
					else if (selectedEntity is Structure || selectedEntity is Plant)
					{
						addStatus(selectedEntity, outerLayout);
						// When the context layout sits at index 0, this spacer lands between it
						// and the status icons and pushes them to the right edge. Its width is the
						// panel width minus what the row already uses, measured after addStatus
						// has added the status icons.
						outerLayout.insert(1, new GuiSpacing(width - outerLayout.getWidth() - outerLayout.getInnerMargin(), 1.0f));
					}
				}
			}
			return outerLayout;
		}

		/// <summary>
		/// The label is bound to getDescription through a callback rather than a fixed string, so
		/// the text is read again whenever the label asks for it. Right alignment with overflow
		/// clipping keeps the text anchored to the panel's right edge.
		/// </summary>
		private void addDescriptionLabel(GuiGridLayout layout, Entity entity, float width, float height)
		{
			GuiLabel descriptionLabel = new GuiLabel(new StringCallback(entity.getDescription), GuiElementSize.Small, GuiFlags.AlignRight);
			descriptionLabel.setSize(width, height);
			descriptionLabel.setAlignment(TextAnchor.LowerRight);
			descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
			descriptionLabel.setTextClipping(TextClipping.Overflow);
			layout.add(descriptionLabel);
		}

		/// <summary>
		/// Shows repair materials still owed, then, for built structures only, a
		/// remaining-resources bar and one toggle per storage-restricted entity type.
		/// </summary>
		private void addStructureInfo(Structure structure, GuiGridLayout gridLayout)
		{
			addResourceAmounts(structure.getPendingRepairMaterials(), StringList.get("pending_repair_materials"), gridLayout);

			// resource left
			if (structure.isBuilt())
			{
				// The bar's name and fill ratio are callbacks, so the fill follows
				// getResourcesLeftRatio while the total from getTotalResources is fixed when the
				// layout is built.
				EntityAmount producedAmount = structure.getStructureType().getProducedResource();
				if (producedAmount != null)
				{
					ResourceType producedType = producedAmount.getResourceType();
					GuiGridLayout producedResourcesLayout = new GuiGridLayout(2, GuiFlags.None);
					producedResourcesLayout.setMargin(0.0f);
					GuiLabel nameLabel = new GuiLabel(producedType.getIcon(), null, producedType.getName(), GuiElementSize.Medium, GuiFlags.None);
					producedResourcesLayout.add(nameLabel);
					GuiBar barLabel = new GuiBar(
						new StringCallback(producedType.getName), new FloatCallback(structure.getResourcesLeftRatio),
						GuiElementSize.Small, GuiFlags.CenterVertically);
					barLabel.setMaxPoints(structure.getTotalResources());
					producedResourcesLayout.add(barLabel);
					gridLayout.add(producedResourcesLayout);
				}
				// storage restrictions
				EntityTypeRef<EntityType>[] restrictions = structure.getStructureType().getStorageRestrictions();
				if (restrictions != null)
				{
					// Storage toggles wrap after six per row.
					GuiGridLayout restrictionsLayout = new GuiGridLayout(6, GuiFlags.None);
					restrictionsLayout.setOuterMargin(0.0f);
					for (int i = 0; i < restrictions.Length; ++i)
					{
						EntityType entityType = restrictions[i].Value;
						// Each toggle carries its own structure and entity type pair as its tag,
						// so the shared handler knows which setting to change.
						KeyValuePair<Structure, EntityType> tag = new KeyValuePair<Structure, EntityType>(structure, entityType);
						bool isActive = structure.isAllowedStoreEntity(entityType);
						string tooltip = StringList.get("tooltip_storage_restrictions", entityType.getName());
						// The yes/no suffix shows the state at build time;
						// onStorageRestrictionChanged requests a refresh so the tooltip gets
						// rebuilt after a change.
						tooltip += StringList.get("colon") + StringList.get(isActive ? "yes" : "no");
						GuiButtonToggle restrictionButton = new GuiButtonToggle(entityType.getIcon(), tooltip,
							GuiElementSize.Small, onStorageRestrictionChanged, tag, 0.0f, GuiFlags.LeftClickToggle);
						restrictionButton.setValue(isActive);
						restrictionsLayout.add(restrictionButton);
					}
					gridLayout.add(restrictionsLayout);
				}
			}
		}

		/// <summary>
		/// Unboxes the pair built in addStructureInfo, stores the new setting on the structure and
		/// asks GameGuiManager to refresh the GUI.
		/// </summary>
		private void onStorageRestrictionChanged(object tag, bool active)
		{
			KeyValuePair<Structure, EntityType> data = (KeyValuePair<Structure, EntityType>)tag;
			data.Key.setAllowedStoreEntity(data.Value, active);
			TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh();
		}

		/// <summary>
		/// Only living animals that produce something get a bar, and only the first entry of the
		/// animal type's recurrent production is shown.
		/// </summary>
		private void addDomesticAnimalInfo(Animal animal, GuiGridLayout gridLayout)
		{
			if (animal.producesResource() && animal.isAlive())
			{
				EntityAmounts productionTotal = animal.getAnimalType().getRecurrentProduction();
				EntityAmount productionAmount = productionTotal.getEntry(0);
				if (productionAmount != null)
				{
					ResourceType productionType = productionAmount.getResourceType();
					GuiGridLayout productionLayout = new GuiGridLayout(2, GuiFlags.None);
					productionLayout.setMargin(0.0f);
					GuiLabel productionLabel = new GuiLabel(productionType.getIcon(), null, productionType.getName(), GuiElementSize.Medium, GuiFlags.None);
					productionLayout.add(productionLabel);
					GuiBar productionBar = new GuiBar(
						new StringCallback(productionType.getName), new FloatCallback(animal.getProductionRatio),
						GuiElementSize.Small, GuiFlags.CenterVertically | GuiFlags.Smooth | GuiFlags.AutoSize);
					productionLayout.add(productionBar);
					gridLayout.add(productionLayout);
				}
			}
		}

		private void addResourceInfo(Resource resource, GuiGridLayout gridLayout)
		{
			gridLayout.add(resource.getResourceType().getAttributesLayout());
		}

		/// <summary>
		/// Collects small status icons from independent checks on the entity's type and state, then
		/// adds them as one tinted row. If no check matches, nothing is added, so callers can
		/// measure the row width either way.
		/// </summary>
		private void addStatus(PhysicalEntity entity, GuiGridLayout gridLayout)
		{
			GuiGridLayout statusLayout = new GuiGridLayout(-1, GuiFlags.None);
			statusLayout.setOuterMargin(0.0f);
			Structure structure = entity as Structure;
			if (entity.isOperational())
			{
				// A durability icon appears only for factors above 1.0; a factor of exactly 1.0 or
				// below shows nothing.
				float durabilityFactor = entity.getPhysicalEntityType().getDurabilityFactor();
				if (durabilityFactor > 1.0f)
				{
					statusLayout.add(createStatusIcon(Icon.Durability, StringList.get("tooltip_durability", durabilityFactor.ToString())));
				}
				if (entity.getEntityType().hasAnyFlag(EntityFlags.Fireplace))
				{
					statusLayout.add(createStatusIcon(Icon.Fireplace, StringList.get("tooltip_fireplace")));
				}
				if (structure != null)
				{
					int prestige = structure.getStructureType().getPrestige();
					if (prestige > 0)
					{
						statusLayout.add(createStatusIcon(Icon.Prestige, prestige.ToString(), StringList.get("tooltip_status_prestige", prestige.ToString())));
					}
					// The capacity icon needs both the Restplace flag and a human slot capacity
					// above zero.
					if (entity.hasAnyFlag(EntityFlags.Restplace))
					{
						int capacity = structure.getStructureType().getCapacity(SlotType.Human);
						if (capacity > 0)
						{
							statusLayout.add(createStatusIcon(Icon.Humans, capacity.ToString(), StringList.get("tooltip_status_capacity", capacity.ToString())));
						}
					}
				}
			}
			Being being = entity as Being;
			if (being != null)
			{
				if (being.getCondition() == Condition.Disease)
				{
					statusLayout.add(createStatusIcon(Icon.Disease, StringList.get("tooltip_disease")));
				}
				if (being.getCondition() == Condition.Infection)
				{
					statusLayout.add(createStatusIcon(Icon.Infection, StringList.get("tooltip_infection")));
				}
			}
			Resource resource = entity as Resource;
			if (resource != null)
			{
				// Heavy is checked first, so a resource with both flags shows only the plain Heavy
				// icon; VeryHeavy alone shows the same icon tinted with the negative colour.
				if (resource.hasAnyFlag(EntityFlags.Heavy))
				{
					statusLayout.add(createStatusIcon(Icon.Heavy, StringList.get("tooltip_heavy")));
				}
				else if (resource.hasAnyFlag(EntityFlags.VeryHeavy))
				{
					GuiLabel veryHeavyLabel = createStatusIcon(Icon.Heavy, StringList.get("tooltip_very_heavy"));
					statusLayout.add(new GuiModifier(veryHeavyLabel, GameGuiManager.NegativeColor, ColorModifierType.Color));
				}
			}
			Resident resident = entity as Resident;
			// Shown for living residents whose efficiency ratio is below 1.0, for example 0.8.
			if (resident != null && resident.isAlive() && resident.getEfficiencyRatio() < 1.0f)
			{
				GuiLabel lowStatsLabel = createStatusIcon(Icon.LowStats, StringList.get("tooltip_low_stats"));
				statusLayout.add(new GuiModifier(lowStatsLabel, GameGuiManager.NegativeColor, ColorModifierType.Color));
			}
			Plant plant = entity as Plant;
			if (plant != null)
			{
				if (plant.isDiseased())
				{
					statusLayout.add(createStatusIcon(Icon.PlantDisease, StringList.get("tooltip_plant_disease")));
				}
			}
			if (statusLayout.getElementCount() > 0)
			{
				// The row is tinted as a whole with the icon colour.
				gridLayout.add(new GuiModifier(statusLayout, GuiSettings.Instance.IconColor, ColorModifierType.Color));
			}
		}

		/// <summary>
		/// Lists materials still owed, then a build bar once none are owed and building has not
		/// finished. A recycle bar is shown only while recycling is strictly between 0 and 1.
		/// </summary>
		private void addBuildableInfo(Buildable buildable, GuiGridLayout gridLayout)
		{
			addResourceAmounts(buildable.getPendingConstructionMaterials(), StringList.get("pending_construction_materials"), gridLayout);
			if (!buildable.isBuilt() && !buildable.anyPendingConstructionMaterials())
			{
				addProgress(gridLayout, GlobalResources.getIcon(Icon.Build), StringList.get("build_progress"),
					new FloatCallback(buildable.getBuildProgress));
			}
			float recycleProgress = buildable.getRecycleProgress();
			if (recycleProgress > 0.0f && recycleProgress < 1.0f)
			{
				addProgress(gridLayout, GlobalResources.getContextIcon(ContextActionType.Recycle), StringList.get("recycle_progress"),
					new FloatCallback(buildable.getRecycleProgress));
			}
		}

		/// <summary>
		/// Builds an icon label plus a smooth, auto-sized bar that reads its value through the
		/// callback, so progress keeps moving without a rebuild.
		/// </summary>
		private void addProgress(GuiGridLayout gridLayout, Texture2D icon, string name, FloatCallback callback)
		{
			GuiGridLayout innerLayout = new GuiGridLayout(3, GuiFlags.None);
			innerLayout.setOuterMargin(0.0f);
			innerLayout.add(new GuiModifier(
				new GuiLabel(icon, null, name, GuiElementSize.Medium, GuiFlags.None),
					GuiSettings.Instance.IconColor, ColorModifierType.Color));
			innerLayout.add(new GuiBar(name, callback, null, GuiElementSize.Small, GuiFlags.Smooth | GuiFlags.AutoSize));
			gridLayout.add(innerLayout);
		}

		/// <summary>
		/// The planting bar is shown only while progress is strictly between 0 and 1. After it, one
		/// resource limit row is added per produced resource.
		/// </summary>
		private void addPlantInfo(Plant plant, GuiGridLayout gridLayout)
		{
			float plantingProgress = plant.getPlantingProgress();
			if (plantingProgress > 0.0f && plantingProgress < 1.0f)
			{
				addProgress(gridLayout, GlobalResources.getIcon(Icon.Plant), StringList.get("planting_progress"),
					new FloatCallback(plant.getPlantingProgress));
			}
			TreePrototypeParameters parameters = plant.getPlantType().getTreePrototypeParameters();
			EntityAmounts producedResources = null;
			// Plants in Cutting mode show the resources from the secondary gameplay parameters;
			// every other mode uses the primary ones.
			if (parameters.GameplayParameters.ProductionMode != ProductionMode.Cutting)
			{
				producedResources = new EntityAmounts(parameters.GameplayParameters.ProducedResources);
			}
			else
			{
				producedResources = new EntityAmounts(parameters.SecondaryGameplayParameters.ProducedResources);
			}
			for (int i = 0; i < producedResources.getEntryCount(); ++i)
			{
				gridLayout.add(GuiLimitsPanel.createResourceLimitLayout(producedResources.getEntry(i).getResourceType()));
			}
		}

		/// <summary>
		/// The tree's action bar appears only while an action is in progress, that is strictly
		/// between 0 and 1.
		/// </summary>
		private void addTreeInfo(TreeEntity treeEntity, GuiGridLayout gridLayout)
		{
			TreeRef treeRef = treeEntity.getTreeRef();
			float actionProgress = treeRef.getActionProgress();
			if (actionProgress > 0.0f && actionProgress < 1.0f)
			{
				gridLayout.add(new GuiBar(StringList.get("action_progress"),
					new FloatCallback(treeRef.getActionProgress), null, GuiElementSize.Small, GuiFlags.Smooth));
			}
		}

		/// <summary>
		/// Adds nothing when the amounts are null or contain no entities; otherwise adds a caption
		/// in the dark text colour above a GuiCostsLabel listing the amounts.
		/// </summary>
		private void addResourceAmounts(EntityAmounts resourceAmounts, String text, GuiGridLayout gridLayout)
		{
			if (resourceAmounts != null && resourceAmounts.anyEntities())
			{
				GuiGridLayout innerLayout = new GuiGridLayout(1, GuiFlags.None);
				innerLayout.setOuterMargin(0.0f);
				innerLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);
				if (resourceAmounts != null && resourceAmounts.getEntryCount() > 0)
				{
					// float.MaxValue as the width limit together with AutoSize leaves the caption
					// at its natural width on one line.
					GuiLabel costLabel = new GuiLabel(text, GuiElementSize.Small, GuiFlags.AutoSize, float.MaxValue);
					costLabel.setTextColor(GuiSettings.Instance.TextColorDark);
					innerLayout.add(costLabel);
					innerLayout.add(new GuiCostsLabel(resourceAmounts, false));
				}
				gridLayout.add(innerLayout);
			}
		}

		/// <summary>
		/// Lays out the enabled stats in a single row of columns, each with its bar above an
		/// optional icon. Null and disabled stats are skipped.
		/// </summary>
		private void addVerticalStats(PhysicalEntity entity, List<Stat> stats, GuiGridLayout gridLayout)
		{
			GuiGridLayout innerLayout = new GuiGridLayout(-1, GuiFlags.None);
			innerLayout.setMargin(0.0f);
			innerLayout.setInnerMargin(GuiConstants.getMargin() * 1.5f);
			for (int i = 0; i < stats.Count; ++i)
			{
				if (stats[i] != null)
				{
					if (stats[i].isEnabled())
					{
						Icon iconIndex = stats[i].getIcon();
						GuiGridLayout statLayout = new GuiGridLayout(1, GuiFlags.None);
						statLayout.setOuterMargin(0.0f);
						GuiLabel statLabel = null;
						// Icon.Count serves as the "no icon" value; such stats get a bar without
						// an icon.
						if (iconIndex != Icon.Count)
						{
							statLabel = new GuiLabel(GlobalResources.getIcon(iconIndex), null, stats[i].getName(), GuiElementSize.Medium, GuiFlags.None);
						}
						Stat stat = stats[i];
						GuiBar statBar = new GuiBar(stat.getName(),
							new FloatCallback(stat.getValue), new ColorCallback(stat.getColor), GuiElementSize.Small,
							GuiFlags.AutoHeight | GuiFlags.Smooth);
						// Health and Condition bars get a point scale equal to the entity's max
						// health rounded to an int, for example 149.6 gives 150; other stats have
						// no point scale.
						if (stat.getStatType() == StatType.Health || stat.getStatType() == StatType.Condition)
						{
							statBar.setMaxPoints(Mathf.RoundToInt(entity.getMaxHealth()));
						}
						statLayout.add(statBar);
						if (statLabel != null)
						{
							statLayout.add(new GuiModifier(statLabel, GuiSettings.Instance.StatIconColor, ColorModifierType.Color));
						}
						innerLayout.add(statLayout);
					}
				}
			}
			gridLayout.add(innerLayout);
		}

		private void addHorizontalStats(PhysicalEntity entity, List<Stat> stats, GuiGridLayout gridLayout)
		{
			for (int i = 0; i < stats.Count; ++i)
			{
				if (stats[i] != null)
				{
					if (stats[i].isEnabled())
					{
						addHorizontalStat(entity, stats[i], gridLayout);
					}
				}
			}
		}

		/// <summary>
		/// Builds one row: an optional tinted icon, a half-margin gap, then an auto-sized bar.
		/// Icon.Count means no icon, and the Health and Condition scaling matches addVerticalStats.
		/// </summary>
		private void addHorizontalStat(PhysicalEntity entity, Stat stat, GuiGridLayout gridLayout)
		{
			Icon iconIndex = stat.getIcon();
			GuiGridLayout conditionLayout = new GuiGridLayout(-1, GuiFlags.None);
			conditionLayout.setMargin(0.0f);
			if (iconIndex != Icon.Count)
			{
				Texture2D icon = GlobalResources.getIcon(iconIndex);
				conditionLayout.add(new GuiModifier(new GuiLabel(icon, null, stat.getName(), GuiElementSize.Medium, GuiFlags.None),
					GuiSettings.Instance.StatIconColor, ColorModifierType.Color));
			}
			conditionLayout.add(new GuiSpacing(GuiConstants.getMargin() * 0.5f, 1.0f));
			GuiBar conditionBar = new GuiBar(stat.getName(),
				new FloatCallback(stat.getValue), new ColorCallback(stat.getColor), GuiElementSize.Small,
				GuiFlags.Smooth | GuiFlags.AutoSize);
			if (stat.getStatType() == StatType.Health || stat.getStatType() == StatType.Condition)
			{
				conditionBar.setMaxPoints(Mathf.RoundToInt(entity.getMaxHealth()));
			}
			conditionLayout.add(conditionBar);
			gridLayout.add(conditionLayout);
		}

		/// <summary>
		/// Variant with a visible short text next to the icon, such as a prestige or capacity
		/// number, plus a separate tooltip.
		/// </summary>
		private GuiLabel createStatusIcon(Icon icon, String text, String tooltip)
		{
			GuiLabel iconLabel = new GuiLabel(GlobalResources.getIcon(icon), text, GuiElementSize.Small, GuiFlags.AutoSize);
			iconLabel.setTooltip(tooltip);
			return iconLabel;
		}

		/// <summary>
		/// Icon-only variant; the text is passed in the label's name position rather than as
		/// visible text.
		/// </summary>
		private GuiLabel createStatusIcon(Icon icon, String tooltip)
		{
			GuiLabel iconLabel = new GuiLabel(GlobalResources.getIcon(icon), null, tooltip, GuiElementSize.Small, GuiFlags.None);
			return iconLabel;
		}

		/// <summary>
		/// Builds the crafting area for operational structures with at least one recipe or produced
		/// transport. The upper grid holds recipe and transport buttons. The lower grid holds the
		/// queue, or a "no recipe" note when the queue is empty.
		/// </summary>
		private void addCraftingItems(Structure structure, GuiGridLayout gridLayout)
		{
			if (structure.isOperational())
			{
				int possibleRecipeCount = 0;
				EntityTypeRef<Recipe>[] possibleRecipes = structure.getStructureType().getRecipes();
				if (possibleRecipes != null && possibleRecipes.Length > 0)
				{
					possibleRecipeCount += possibleRecipes.Length;
				}
				EntityTypeRef<TransportType>[] producedTransports = structure.getStructureType().getProducedTransports();
				if (producedTransports != null && producedTransports.Length > 0)
				{
					possibleRecipeCount += producedTransports.Length;
				}
				if (possibleRecipeCount > 0)
				{
					// Eight columns is the default; a positive recipe column count on the
					// structure type replaces it.
					int rightColumns = 8;
					int specifiedColumns = structure.getStructureType().getRecipeColumns();
					if (specifiedColumns > 0)
					{
						rightColumns = specifiedColumns;
					}
					// The queue size counts queued recipes plus transports this structure is still
					// building; for example 12 recipes and 4 unbuilt transports reach the limit of
					// 16.
					int currentCraftRecipeCount = structure.getCraftRecipeCount();
					List<Transport> constructingTransports = null;
					if (structure.getStructureType().getProducedTransports() != null)
					{
						constructingTransports = TransientSingleton<EntityManager>.CurrentInstance.findUnbuildTransports(structure);
						if (constructingTransports != null)
						{
							currentCraftRecipeCount += constructingTransports.Count;
						}
					}

					GuiGridLayout layout2 = new GuiGridLayout(rightColumns, GuiFlags.None);
					layout2.setOuterMargin(0.0f);

					// At 16 or more queued items, every recipe and transport button is disabled.
					bool limitReached = currentCraftRecipeCount >= 16;
					addRecipes(structure, layout2, limitReached);
					addProducedTransports(structure, layout2, limitReached);
					gridLayout.add(layout2);

					int bottomColumns = 8;
					GuiGridLayout layout3 = new GuiGridLayout(bottomColumns, GuiFlags.Background);
					layout3.setOuterMargin(GuiConstants.getMargin() * 0.5f);
					if (currentCraftRecipeCount > 0)
					{
						addQueuedRecipes(structure, layout3);
						if (constructingTransports != null)
						{
							addQueuedTransports(constructingTransports, layout3);
						}
					}
					else
					{
						GuiLabel noRecipeLabel = new GuiLabel(StringList.get("no_recipe"), GuiElementSize.Small,
							GuiFlags.AutoSize, float.MaxValue);
						noRecipeLabel.setTextColor(GuiSettings.Instance.TextColorDark);
						layout3.add(noRecipeLabel);
					}
					float iconSize = GuiConstants.getIconSize(GuiElementSize.Small);
					// Sized to fit exactly eight small icons with seven inner gaps and two outer
					// margins. For example, icon 32, inner margin 4 and outer margin 2 gives 256 +
					// 28 + 4 = 288 wide and 64 high, so the queue box keeps its size whether it is
					// full or empty.
					layout3.setSize(iconSize * (float)(bottomColumns) + layout3.getInnerMargin() * (float)(bottomColumns - 1) + layout3.getOuterMargin() * 2.0f,
						iconSize * 2.0f);

					gridLayout.add(layout3);
				}
			}
		}

		/// <summary>
		/// Adds a toggle button per visible recipe. A click queues one craft through onCraft; the
		/// toggle part switches continuous production for the recipe at index i. Buttons whose
		/// requirements are unmet are hidden when GameGuiManager asks to hide disabled UI, and
		/// otherwise shown disabled.
		/// </summary>
		private void addRecipes(Structure structure, GuiGridLayout gridLayout, bool limitReached)
		{
			EntityTypeRef<Recipe>[] possibleRecipes = structure.getStructureType().getRecipes();
			// Recipe buttons are sized halfway between a small and a medium icon; for example 32
			// and 48 give 40.
			float recipeIconSize = (GuiConstants.getIconSize(GuiElementSize.Small) + GuiConstants.getIconSize(GuiElementSize.Medium)) * 0.5f;
			int recipeCount = possibleRecipes.Length;
			for (int i = 0; i < recipeCount; ++i)
			{
				Recipe recipe = possibleRecipes[i].Value;
				if (TransientSingleton<GameGuiManager>.CurrentInstance.isVisible(recipe))
				{
					GuiButtonToggle toggle = new GuiButtonToggle(recipe.getIcon(),
						"Production:" + structure.getId() + ":" + recipe.getId(),
						GuiElementSize.Medium, onCraft, new Pair<Structure, Recipe>(structure, recipe), 0.0f, GuiFlags.None);
					toggle.setSize(recipeIconSize, recipeIconSize);
					// The index i passed here is the recipe's position in the structure type's
					// recipe array, so hiding a recipe does not shift the indices of the others.
					toggle.setToggleCallback(new ToggleCallback(structure.setRecipeActiveCallback), i);
					toggle.setValue(structure.isRecipeContinous(i));
					toggle.setBackground(GlobalResources.getUiImage(UiImage.ButtonCraft));
					bool requirementsMet = TransientSingleton<EntityManager>.CurrentInstance.areRequirementsMet(recipe);
					if (requirementsMet || !TransientSingleton<GameGuiManager>.CurrentInstance.shouldHideDisabledUi())
					{
						GuiModifier modifier = new GuiModifier(toggle);
						// The marker is checked against the entity type of the recipe's first
						// output.
						if (TransientSingleton<MarkerManager>.CurrentInstance.anyMarkers(UiMarkerType.Craft,
							recipe.getOutputs().getEntry(0).getEntityType()))
						{
							gridLayout.add(new GuiMarker(modifier, GuiElementSize.Medium));
						}
						else
						{
							// The lock check only runs when the recipe has no marker, so a marked
							// recipe stays clickable under the CraftRecipes lock.
							if (TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.CraftRecipes))
							{
								modifier.setEnabled(false);
								toggle.setFrozen(true);
							}
							gridLayout.add(modifier);
						}
						if (limitReached)
						{
							modifier.setEnabled(false);
						}
						// An unmet requirement disables the button and replaces its tooltip with
						// the requirements key for the recipe.
						if (!requirementsMet)
						{
							modifier.setEnabled(false);
							toggle.setTooltip("EntityTypeRequirements:" + recipe.getId());
						}
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as addRecipes for transports, with differences: no per-recipe visibility
		/// filter, no marker, and the CraftRecipes lock or the queue limit always disables the
		/// button. Clicks go to onProduceTransport and toggles to
		/// setProducedTransportActiveCallback with the array index.
		/// </summary>
		private void addProducedTransports(Structure structure, GuiGridLayout gridLayout, bool limitReached)
		{
			if (structure.isOperational())
			{
				EntityTypeRef<TransportType>[] producedTransports = structure.getStructureType().getProducedTransports();
				if (producedTransports != null && producedTransports.Length > 0)
				{
					int producedTransportCount = producedTransports.Length;
					float recipeIconSize = (GuiConstants.getIconSize(GuiElementSize.Small) + GuiConstants.getIconSize(GuiElementSize.Medium)) * 0.5f;
					for (int i = 0; i < producedTransportCount; ++i)
					{
						TransportType transportType = producedTransports[i].Value;
						GuiButtonToggle toggle = new GuiButtonToggle(transportType.getIcon(),
							"Production:" + structure.getId() + ":" + transportType.getId(),
							GuiElementSize.Medium, onProduceTransport, new Pair<Structure, TransportType>(structure, transportType), 0.0f, GuiFlags.None);
						toggle.setSize(recipeIconSize, recipeIconSize);
						toggle.setToggleCallback(new ToggleCallback(structure.setProducedTransportActiveCallback), i);
						toggle.setValue(structure.isProducedTransportContinuous(i));
						toggle.setBackground(GlobalResources.getUiImage(UiImage.ButtonCraft));
						bool requirementsMet = TransientSingleton<EntityManager>.CurrentInstance.areRequirementsMet(transportType);
						if (requirementsMet || !TransientSingleton<GameGuiManager>.CurrentInstance.shouldHideDisabledUi())
						{
							GuiModifier modifier = new GuiModifier(toggle, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor);
							if (TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.CraftRecipes) ||
								limitReached)
							{
								modifier.setEnabled(false);
							}
							gridLayout.add(modifier);
							if (!requirementsMet)
							{
								modifier.setEnabled(false);
								toggle.setTooltip("EntityTypeRequirements:" + transportType.getId());
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds one progress button per queued craft, skipping null entries. Only labor-requiring
		/// crafts can be cancelled by right click, and only when the CraftRecipes lock is not set.
		/// </summary>
		private void addQueuedRecipes(Structure structure, GuiGridLayout gridLayout)
		{
			int registeredRecipeCount = structure.getCraftRecipeCount();
			for (int i = 0; i < registeredRecipeCount; ++i)
			{
				CraftRecipe craftRecipe = structure.getCraftRecipe(i);
				if (craftRecipe != null)
				{
					bool isLaborRequired = craftRecipe.getRecipe().isLaborRequired();
					string tooltip = isLaborRequired ? StringList.get("tooltip_crafting_progress", craftRecipe.getRecipe().getName()) :
						craftRecipe.getRecipe().getName();
					GuiButtonBar currentRecipeBar = new GuiButtonBar(craftRecipe.getRecipe().getIcon(),
						tooltip, GuiElementSize.Small,
						new FloatCallback(structure.getCraftRecipe(i).getProgress), null, null, 0);
					if (!isLaborRequired || TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.CraftRecipes))
					{
						gridLayout.add(new GuiModifier(currentRecipeBar, false));
					}
					else
					{
						currentRecipeBar.setRightClickCallback(onCancelCrafting, craftRecipe);
						gridLayout.add(currentRecipeBar);
					}
				}
			}
		}

		/// <summary>
		/// Adds a progress button per transport under construction; right click cancels its
		/// construction through onCancelTransport.
		/// </summary>
		private void addQueuedTransports(List<Transport> transports, GuiGridLayout gridLayout)
		{
			for (int i = 0; i < transports.Count; ++i)
			{
				Transport transport = transports[i];
				GuiButtonBar currentTransportBar = new GuiButtonBar(transport.getIcon(),
					StringList.get("tooltip_crafting_progress", transport.getName()), GuiElementSize.Small,
					new FloatCallback(transport.getBuildProgress), null, null, 0);
				currentTransportBar.setRightClickCallback(onCancelTransport, transport);
				gridLayout.add(new GuiModifier(currentTransportBar,
					GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
			}
		}

		/// <summary>
		/// Shows the deposit's resource icon and a remaining-amount bar whose point scale is the
		/// original amount.
		/// </summary>
		private void addMinable(MinableEntity minableEntity, GuiGridLayout gridLayout)
		{
			GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
			layout.setOuterMargin(0.0f);

			Minable minable = minableEntity.getMinableRef().getMinable();

			GuiLabel iconLabel = new GuiLabel(minable.getResourceType().getIcon(), GuiElementSize.Medium, GuiFlags.None);
			iconLabel.setTooltip(minableEntity.getName());
			layout.add(iconLabel);
			GuiBar bar = new GuiBar(minableEntity.getName(), new FloatCallback(minable.getRatio), null, GuiElementSize.Small,
				GuiFlags.Smooth | GuiFlags.AutoSize);
			bar.setMaxPoints(minable.getOriginalAmount());
			layout.add(bar);
			gridLayout.add(layout);
		}

		/// <summary>
		/// Adds two rows for a bank entity, fish amount and mud amount, each an icon, a half-margin
		/// gap and a live bar. The mud type is looked up by its id.
		/// </summary>
		private void addBank(BankEntity bankEntity, GuiGridLayout gridLayout)
		{
			GuiGridLayout layout1 = new GuiGridLayout(-1, GuiFlags.None);
			layout1.setMargin(0.0f);

			ResourceType fishType = TransientSingleton<EntityTypeConstants>.CurrentInstance.getRawFishType();
			layout1.add(new GuiLabel(fishType.getIcon(), null, StringList.get("fish_amount"), GuiElementSize.Medium, GuiFlags.None));
			layout1.add(new GuiSpacing(GuiConstants.getMargin() * 0.5f, 1.0f));
			layout1.add(new GuiBar(StringList.get("fish_amount"),
				new FloatCallback(bankEntity.getBankRef().getBank().getFishAmount), null, GuiElementSize.Small,
				GuiFlags.AutoSize | GuiFlags.Smooth | GuiFlags.CenterVertically));

			GuiGridLayout layout2 = new GuiGridLayout(-1, GuiFlags.None);

			ResourceType mudType = TransientSingleton<EntityTypeManager>.CurrentInstance.findById<ResourceType>("mud");
			layout2.setMargin(0.0f);
			layout2.add(new GuiLabel(mudType.getIcon(), null, StringList.get("mud_amount"), GuiElementSize.Medium, GuiFlags.None));
			layout2.add(new GuiSpacing(GuiConstants.getMargin() * 0.5f, 1.0f));
			layout2.add(new GuiBar(StringList.get("mud_amount"),
				new FloatCallback(bankEntity.getBankRef().getBank().getMudAmount), null, GuiElementSize.Small,
				GuiFlags.AutoSize | GuiFlags.Smooth | GuiFlags.CenterVertically));

			gridLayout.add(layout1);
			gridLayout.add(layout2);
		}

		/// <summary>
		/// Adds a grid of the entity's slots that match slotType, with SlotType.Count matching the
		/// listed bulk slot types. A positive getClotColumns value on the entity type replaces the
		/// caller's column cap for every group.
		/// </summary>
		private void addSlots(PhysicalEntity entity, SlotType slotType, GuiElementSize elementSize,
			GuiGridLayout gridLayout, int maxColumns)
		{
			int clotColumns = entity.getPhysicalEntityType().getClotColumns();
			if (clotColumns > 0)
			{
				maxColumns = clotColumns;
			}
			int slotCount = entity.getSlotCount();
			if (slotCount > 0)
			{
				List<Slot> filteredSlots = new List<Slot>();
				for (int i = 0; i < slotCount; ++i)
				{
					Slot slot = entity.getSlot(i);
					bool slotTypeFound = (slot.getSlotType() == slotType);
					if (!slotTypeFound && slotType == SlotType.Count)
					{
						if (slot.getSlotType() == SlotType.Clothing ||
							slot.getSlotType() == SlotType.Wood ||
							slot.getSlotType() == SlotType.Rock ||
							slot.getSlotType() == SlotType.Resource ||
							slot.getSlotType() == SlotType.Tool ||
							slot.getSlotType() == SlotType.SingleResource)
						{
							slotTypeFound = true;
						}
					}
					if (slotTypeFound)
					{
						filteredSlots.Add(slot);
					}
				}

				// The column count is the smaller of the cap and the number of matches; for
				// example 3 food slots with cap 6 gives 3 columns. With no matches the grid stays
				// empty and is not added.
				GuiGridLayout innerLayout1 = new GuiGridLayout(Mathf.Min(maxColumns, filteredSlots.Count), GuiFlags.None);
				innerLayout1.setOuterMargin(0.0f);

				for (int s = 0; s < filteredSlots.Count; ++s)
				{
					// Slots are only clickable on structures that allow emptying slots; the slot
					// is passed as the callback parameter.
					if (entity is Structure && entity.canEmptySlots())
					{
						innerLayout1.add(new GuiSlot(filteredSlots[s], elementSize, onSlotCallback, filteredSlots[s]));
					}
					else
					{
						innerLayout1.add(new GuiSlot(filteredSlots[s], elementSize, null, null));
					}
				}
				if (innerLayout1.getElementCount() > 0)
				{
					gridLayout.add(innerLayout1);
				}
			}
		}

		/// <summary>
		/// Empties the clicked slot on the first selected entity, which must be a Structure; any
		/// other selection does nothing.
		/// </summary>
		private void onSlotCallback(object parameter)
		{
			Structure structure = TransientSingleton<Selection>.CurrentInstance.getEntity(0) as Structure;
			if (structure != null)
			{
				structure.emptySlot((Slot)parameter);
			}
		}

		/// <summary>
		/// Builds a row with a people icon and a selector for the maximum task count, then one
		/// resource limit row per run of target resource types that share a subcategory.
		/// </summary>
		private void addWorkArea(WorkArea workArea, GuiGridLayout gridLayout)
		{
			WorkAreaType workAreaType = workArea.getWorkAreaType();

			GuiGridLayout taskLayout = new GuiGridLayout(-1, GuiFlags.None);
			taskLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
			taskLayout.setOuterMargin(0.0f);
			// max task selection
			string[] options = new string[] { "1", "2", "3", "4", "5" };
			// The selector index is zero-based while the task count starts at 1, so maxTasks 3
			// selects index 2, the option labelled "3".
			GuiSelector taskSelector = new GuiSelector(options,
				workArea.getMaxTasks() - 1, GuiElementSize.Small, GuiFlags.CenterVertically, onTaskCount, workArea);
			string tooltip = StringList.get("tooltip_work_area_max_people");

			// The selector width is 3.5 times its own height.
			taskSelector.setWidth(taskSelector.getSize().y * 3.5f);

			taskLayout.add(new GuiModifier(new GuiLabel(GlobalResources.getIcon(Icon.Humans), null, tooltip, GuiElementSize.Medium, GuiFlags.None),
				GuiSettings.Instance.IconColor, ColorModifierType.Color));
			taskSelector.setTooltip(tooltip);
			if (TransientSingleton<MarkerManager>.CurrentInstance.anyWorkAreaMarkers(UiMarkerType.WorkAreaMaxPeople, workArea.getWorkAreaType()))
			{
				taskLayout.add(new GuiMarker(taskSelector, GuiElementSize.Small));
			}
			else
			{
				taskLayout.add(taskSelector);
			}
			taskSelector.setTextColor(GuiSettings.Instance.TextColor);
			taskSelector.setArrowColor(GuiSettings.Instance.TextColor);
			gridLayout.add(taskLayout);

			GuiGridLayout innerLayout = new GuiGridLayout(1, GuiFlags.None);
			innerLayout.setOuterMargin(0.0f);
			innerLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
			// target resource types
			int resourceTypeCount = workAreaType.getTargetResourceTypeCount();
			// SubCategory.Count starts as a value no real type has, so the first type always adds
			// a row. Only consecutive types with the same subcategory are merged; a subcategory
			// that appears again later adds another row.
			SubCategory lastSubCategory = SubCategory.Count;
			for (int i = 0; i < resourceTypeCount; ++i)
			{
				ResourceType resourceType = workAreaType.getTargetResourceType(i);
				if (resourceType.getSubCategory() != lastSubCategory)
				{
					innerLayout.add(GuiLimitsPanel.createResourceLimitLayout(resourceType));
					lastSubCategory = resourceType.getSubCategory();
				}
			}
			gridLayout.add(innerLayout);
		}

		/// <summary>
		/// Turns the zero-based selector index back into a task count; choosing index 4 sets 5
		/// tasks.
		/// </summary>
		public void onTaskCount(GuiSelector selector, object tag, int value)
		{
			WorkArea workArea = (WorkArea)tag;
			workArea.setMaxTasks(value + 1);
		}

		/// <summary>
		/// Shows every selected entity as a button in a five-column grid. When fewer than five are
		/// selected, the row is padded with medium-icon spacers, for example three entities plus
		/// two spacers, so the header keeps a stable width.
		/// </summary>
		private GuiLayout createMultiSelectionLayout(Selection selection)
		{
			GuiGridLayout outerLayout = new GuiGridLayout(1, GuiFlags.None);
			outerLayout.setOuterMargin(0.0f);
			outerLayout.setInnerMargin(InnerMargin);

			float iconSize = GuiConstants.getIconSize(GuiElementSize.Medium);
			GuiGridLayout multiIconLayout = new GuiGridLayout(SelectionPanelColumns, GuiFlags.None);
			multiIconLayout.setOuterMargin(0.0f);
			for (int i = 0; i < selection.getCount(); ++i)
			{
				PhysicalEntity multipleSelectedEntity = selection.getEntity(i);
				Color buttonIconColor = GuiSettings.Instance.ButtonIconColor;
				Animal selectedAnimal = multipleSelectedEntity as Animal;
				// Animals that are not adults get the plain icon colour instead of the button icon
				// colour.
				if (selectedAnimal != null && selectedAnimal.getAge() != Age.Adult)
				{
					buttonIconColor = GuiSettings.Instance.IconColor;
				}
				GuiButton iconButton = new GuiButton(multipleSelectedEntity.getIcon(),
					multipleSelectedEntity.getSelectionTooltip() + "\n" + StringList.get("tooltip_multiselected_entity"), GuiElementSize.Medium,
					onMultiSelectionClick, multipleSelectedEntity, 0.0f, GuiFlags.None);
				multiIconLayout.add(new GuiModifier(iconButton,
					buttonIconColor, ColorModifierType.ContentColor));
			}
			for (int i = selection.getCount(); i < SelectionPanelColumns; ++i)
			{
				multiIconLayout.add(new GuiSpacing(iconSize, iconSize));
			}
			outerLayout.add(multiIconLayout);
			return outerLayout;
		}

		/// <summary>
		/// Queues one craft of the recipe on the structure, then rebuilds the content so the queue
		/// reflects it.
		/// </summary>
		private void onCraft(object parameter)
		{
			Pair<Structure, Recipe> recipePair = (Pair<Structure, Recipe>)parameter;
			Structure structure = recipePair.getFirst();
			structure.craft(recipePair.getSecond());
			refresh();
		}

		private void onProduceTransport(object parameter)
		{
			Pair<Structure, TransportType> transportPair = (Pair<Structure, TransportType>)parameter;
			Structure structure = transportPair.getFirst();
			structure.produceTransport(transportPair.getSecond());
			refresh();
		}

		/// <summary>
		/// Swaps freshly built content into the frame without calculateSize; update does both.
		/// </summary>
		private void refresh()
		{
			mMainLayout.setElement(createInnerLayout());
		}

		/// <summary>
		/// Cancels on the first selected entity, cast to Structure, then rebuilds the content.
		/// </summary>
		private void onCancelCrafting(object parameter)
		{
			CraftRecipe recipe = (CraftRecipe)parameter;
			((Structure)TransientSingleton<Selection>.CurrentInstance.getEntity(0)).cancelCrafting(recipe);
			refresh();
		}

		/// <summary>
		/// Cancels through TaskManager only; the content is rebuilt on the next update.
		/// </summary>
		private void onCancelTransport(object parameter)
		{
			TransientSingleton<TaskManager>.CurrentInstance.cancelConstruction((Transport)parameter);
		}

		private void onSelectionClick(object tag)
		{
			TransientSingleton<GameCamera>.CurrentInstance.focus((PhysicalEntity)tag);
		}

		/// <summary>
		/// Shift-click removes the clicked entity from the selection; a plain click passes it to
		/// Selection.select.
		/// </summary>
		private void onMultiSelectionClick(object tag)
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				TransientSingleton<Selection>.CurrentInstance.deselect((PhysicalEntity)tag);
			}
			else
			{
				TransientSingleton<Selection>.CurrentInstance.select((PhysicalEntity)tag);
			}
		}

		public void onHelp(object tag)
		{
			string helpTopicId = ((Entity)tag).getEntityType().getHelpTopicId();
			TransientSingleton<GameGuiManager>.CurrentInstance.showHelpPanel(helpTopicId);
		}

		public void onFocusCamera(object tag)
		{
			PhysicalEntity entity = (PhysicalEntity)tag;
			TransientSingleton<GameCamera>.CurrentInstance.setCameraModeFocusEntity(entity);
		}

		/// <summary>
		/// Reads mPanel, so it needs the panel to be visible.
		/// </summary>
		public Vector2 getPosition()
		{
			return mPanel.getPosition();
		}

		/// <summary>
		/// Builds one button per non-hidden context action. Actions that allow repeating become
		/// toggles whose state comes from the first selected entity. Each button is disabled when
		/// GameGuiManager has locked context actions (unless a marker is present) or when no
		/// selected entity can perform the action.
		/// </summary>
		private GuiLayout createContextLayout(List<ContextAction> contextActions)
		{
			GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
			layout.setOuterMargin(0.0f);

			PhysicalEntity selectedEntity = TransientSingleton<Selection>.CurrentInstance.getEntity(0);

			for (int i = 0; i < contextActions.Count; ++i)
			{
				ContextAction contextAction = contextActions[i];
				if (!contextAction.hasAnyFlag(ContextActionFlags.Hidden))
				{
					ContextActionType contextActionType = contextAction.getContextActionType();
					Texture2D contextIcon = contextAction.getIcon();
					string tooltip = contextAction.getTooltip();
					GuiButton contextButton = null;
					if (contextAction.hasAnyFlag(ContextActionFlags.RepeaterAllowed))
					{
						GuiButtonToggle contextToggle = new GuiButtonToggle(contextIcon, tooltip, GuiElementSize.Medium,
							TransientSingleton<GameGuiManager>.CurrentInstance.onContextAction, contextAction, 0.0f, GuiFlags.None);
						// The toggle callback gets the action type, while a click gets the
						// ContextAction itself through onContextAction.
						contextToggle.setToggleCallback(TransientSingleton<GameGuiManager>.CurrentInstance.onContextActionToggleRepeater, contextActionType);
						if (selectedEntity != null)
						{
							contextToggle.setValue(selectedEntity.isRepeatContextAction(contextActionType));
						}
						contextButton = contextToggle;
					}
					else
					{
						contextButton = new GuiButton(contextIcon, tooltip, GuiElementSize.Medium,
							TransientSingleton<GameGuiManager>.CurrentInstance.onContextAction, contextAction, 0.0f, GuiFlags.None);
					}
					GuiModifier modifier = new GuiModifier(contextButton);

					bool anyMarkers = TransientSingleton<MarkerManager>.CurrentInstance.anyContextMarkers(contextActions[i].getContextActionType());
					if (anyMarkers)
					{
						layout.add(new GuiMarker(modifier, GuiElementSize.Medium));
					}
					else
					{
						layout.add(modifier);
					}
					// Tint settings are applied after the modifier is added to the layout; the
					// modifier object is the same either way.
					modifier.setColor(GuiSettings.Instance.ButtonIconColor);
					modifier.setColorModifierType(ColorModifierType.ContentColor);

					if (!anyMarkers && TransientSingleton<GameGuiManager>.CurrentInstance.hasAnyLockFlags(LockFlags.ContextActions))
					{
						modifier.setEnabled(false);
					}

					string overallMessage = string.Empty;
					// If any selected entity can do the action, the extended tooltip with the
					// shortcut text is written back only when the action has a game action other
					// than Count. Otherwise the button is disabled and the reason from anyDoable
					// is appended to the tooltip.
					if (anyDoable(contextAction, ref overallMessage))
					{
						if (contextAction.hasAnyFlag(ContextActionFlags.RepeaterAllowed))
						{
							tooltip += "\n" + StringList.get("tooltip_context_action_multiple");
						}
						GameAction gameAction = contextAction.getGameAction();
						if (gameAction != GameAction.Count)
						{
							contextButton.setTooltip(tooltip + " " + GameUtil.createShortcutText(gameAction));
						}
					}
					else
					{
						modifier.setEnabled(false);
						tooltip += "\n" + overallMessage;
						contextButton.setTooltip(tooltip);
					}
				}
			}
			return layout;
		}

		/// <summary>
		/// Returns true at the first selected entity that can perform the action. When none can,
		/// overallMessage holds whatever the doable calls last wrote, which becomes the reason
		/// shown in the tooltip.
		/// </summary>
		private bool anyDoable(ContextAction contextAction, ref string overallMessage)
		{
			int entityCount = TransientSingleton<Selection>.CurrentInstance.getCount();
			for (int i = 0; i < entityCount; ++i)
			{
				if (contextAction.doable(TransientSingleton<Selection>.CurrentInstance.getEntity(i), ref overallMessage))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Puts the status icons first, then, for a non-empty description, a label filling the
		/// width left over after them and one inner margin, one very small icon high.
		/// </summary>
		private GuiLayout createBottomRightLayout(PhysicalEntity entity, float width)
		{
			GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
			layout.setOuterMargin(0.0f);

			addStatus(entity, layout);

			string description = entity.getDescription();
			if (description != null && description.Length > 0)
			{
				addDescriptionLabel(layout, entity, width - layout.getWidth() - layout.getInnerMargin(), GuiConstants.getIconSize(GuiElementSize.VerySmall));
			}
			return layout;
		}
	}
}

/*
 * Builds the limits panel: a vertical list of titled boxes in which each Limit from LimitsManager
 * gets its icon and a selector for its value. populateLayout clears the shared grid, then adds
 * boxes for food and drink, clothing, material, tools, transport and domestic animals, with
 * spacers between them. Each box scans the full limit list. A limit with an entity type is placed
 * by its flags or its exact runtime type, and one without an entity type is placed by its
 * subcategory. Changing a selector writes the chosen option index into the Limit and refreshes the
 * tooltips.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class GuiLimitsPanel: GuiInfoPanel
    {
        GuiGridLayout mMainLayout;

        protected override GuiLayout createLayout()
        {
            mMainLayout = new GuiGridLayout(1);
            mMainLayout.setOuterMargin(0.0f);

            populateLayout();

            return mMainLayout;
        }

        public void populateLayout()
        {
            mMainLayout.clear();

            // Food and drink share one box; limits without an entity type join it when their
            // subcategory is in FoodSubCategories.
            createCategory(EntityFlags.Food | EntityFlags.Drink, ResourceType.FoodSubCategories);

            mMainLayout.add(new GuiSpacing(1.0f,1.0f));

            createCategory(EntityFlags.Clothing);

            mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

            createCategory(EntityFlags.Material);

            mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

            createSubCategories(EntityFlags.Tool, ResourceType.ToolSubCategories);

            mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

            // Transport is matched by type rather than by flag, so None is passed and the box
            // relies on the runtime type being exactly TransportType.
            createCategory(EntityFlags.None, null, typeof(TransportType));

            mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

            createCategory(EntityFlags.Domestic);
        }

        void createCategory(EntityFlags category,SubCategory[] subCategories = null, Type type = null)
        {
            GuiGridLayout mainLayout = new GuiGridLayout(6);
            mainLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            mainLayout.setOuterMargin(GuiConstants.getMargin());
            mainLayout.setInnerMargin(GuiConstants.getMargin());

            List<Limit> limits = LimitsManager.CurrentInstance.getLimits();

            // Every box walks the whole limit list, so a limit whose entity type carries flags of
            // several categories appears in each matching box.
            foreach (Limit limit in limits)
            {
                EntityType entityType = limit.getEntityType();

                if (entityType != null)
                {
                    // GetType() == type is an exact match, so subclasses of the given type are not
                    // included; with type left null this side never matches.
                    if (entityType.hasAnyFlag(category) || entityType.GetType() == type)
                    {
                        mainLayout.add(createResourceLimitLayout(limit));
                    }
                }
                else
                {
                    // Limits without an entity type are grouped by subcategory only; when
                    // subCategories is null they appear in none of these boxes.
                    if(subCategories != null && Array.IndexOf(subCategories,limit.getSubCategory()) != -1)
                    {
                        mainLayout.add(createResourceLimitLayout(limit));
                    }
                }
            }

            // The title is the transport string when the type filter is TransportType, otherwise
            // the shared category name from GuiResourcesPanel.
            GuiLabel label = new GuiLabel(type == typeof(TransportType) ? StringList.get("transport") : GuiResourcesPanel.getCategoryName(category), GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
            label.setTextColor(GuiSettings.Instance.TextColor);

            mMainLayout.add(label);
            mMainLayout.add(mainLayout);
        }

        void createSubCategories(EntityFlags category, SubCategory[] subCategories)
        {
            // Same matching as createCategory but without the type test, and the box uses the
            // Background flag instead of the mosaic skin.
            GuiGridLayout mainLayout = new GuiGridLayout(6, GuiFlags.Background);
            mainLayout.setOuterMargin(GuiConstants.getMargin());
            mainLayout.setInnerMargin(GuiConstants.getMargin());

            List<Limit> limits = LimitsManager.CurrentInstance.getLimits();

            foreach (Limit limit in limits)
            {
                EntityType entityType = limit.getEntityType();
                
                if (entityType == null)
                {
                    if (subCategories != null && Array.IndexOf(subCategories, limit.getSubCategory()) != -1)
                    {
                        mainLayout.add(createResourceLimitLayout(limit));
                    }
                }
                else
                {
                    if (entityType.hasAnyFlag(category))
                    {
                        mainLayout.add(createResourceLimitLayout(limit));
                    }                    
                }
            }

            GuiLabel label = new GuiLabel(GuiResourcesPanel.getCategoryName(category), GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
            label.setTextColor(GuiSettings.Instance.TextColor);

            mMainLayout.add(label);
            mMainLayout.add(mainLayout);
        }

        void createCategories()
        {

        }

        public static GuiLayout createResourceLimitLayout(ResourceType resourceType)
        {
            // Looks up the limit for a resource type and builds the same icon-and-selector pair
            // from it.
            return createResourceLimitLayout(LimitsManager.CurrentInstance.findLimit(resourceType));
        }

        public static GuiLayout createResourceLimitLayout(Limit limit)
        {
            string tooltip = limit.getTooltip();

            GuiGridLayout resourceLayout = new GuiGridLayout(2);
            resourceLayout.setInnerMargin(GuiConstants.getMargin() * 0.25f);
            resourceLayout.setOuterMargin(0.0f);

            GuiLabel label = new GuiLabel(limit.getIcon(), null, tooltip, GuiElementSize.Medium, GuiFlags.None);

            // Only a limit with subcategory Count and a ResourceType entity keeps its icon
            // untinted; all others are wrapped in a modifier using the shared icon color.
            if (limit.getSubCategory() == SubCategory.Count && limit.getEntityType() is ResourceType)
            {
                resourceLayout.add(label);
            }
            else
            {
                resourceLayout.add(new GuiModifier(label, GuiSettings.Instance.IconColor, ColorModifierType.Color));
            }

            // The selector starts at the limit's current option index into Limit.Options.
            GuiSelector limitSelector = new GuiSelector(Limit.Options, limit.getValueOptionIndex(), GuiElementSize.Small, GuiFlags.CenterVertically, delegate (GuiSelector guiSelector, object tag, int value) {

                // The new index is stored before the tooltip is reread, so the text reflects the
                // chosen value.
                limit.setLimitIndex(value);

                string currentTooltip = limit.getTooltip();

                // Both selector and icon get the fresh tooltip, because the one captured at build
                // time no longer matches after a change.
                guiSelector.setTooltip(currentTooltip);
                label.setTooltip(currentTooltip);

            });
            // Width is 3.5 times the selector's height.
            limitSelector.setWidth(limitSelector.getSize().y * 3.5f);
            limitSelector.setTooltip(tooltip);
            limitSelector.setSkinFont(SkinFont.Bold);
            limitSelector.setTextColor(GuiSettings.Instance.TextColor);
            limitSelector.setArrowColor(GuiSettings.Instance.TextColor);

            resourceLayout.add(limitSelector);

            return resourceLayout;
        }

        public override string getTitle()
        {
            return StringList.get("limits");
        }

        public override string getHelpId()
        {
            return "resource_limits";
        }

        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.ResourceLimits);
        }

        public override GameAction getGameAction()
        {
            return GameAction.OpenPanelLimits;
        }
    }
}

/*
 * Builds the resources panel: titled boxes for food and drink, clothing, material and tools, each
 * listing resource types with an icon and a count label. Food and drink share one flat grid, while
 * every other category is split into one row grid per resource subcategory. update calls
 * populateLayout, which clears the shared grid and rebuilds everything with new counters.
 * getCategoryName is public and static, and the limits panel uses it for its box titles as well.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class GuiResourcesPanel: GuiInfoPanel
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

            // Food and drink are shown in one grid without subcategory grouping.
            createCategoryUnsorted(EntityFlags.Food | EntityFlags.Drink);

            mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

            createCategory(EntityFlags.Clothing);

            mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

            createCategory(EntityFlags.Material);

            mMainLayout.add(new GuiSpacing(1.0f, 1.0f));

            createCategory(EntityFlags.Tool);
        }

        void createCategory(EntityFlags category)
        {
            GuiGridLayout resourceLayout = new GuiGridLayout(1);
            resourceLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            resourceLayout.setOuterMargin(GuiConstants.getMargin());
            resourceLayout.setInnerMargin(0.0f);

            List<EntityType> resourceTypes = EntityTypeManager.CurrentInstance.getTypeEntities<ResourceType>();

            // Buckets are indexed by the numeric SubCategory value, so every resource type's
            // subcategory must convert to an int below 16 or the indexing below fails.
            int subCategoryCount = 16;
            List<ResourceType>[] resources = new List<ResourceType>[subCategoryCount];
            for (int i = 0; i < subCategoryCount; i++)
            {
                resources[i] = new List<ResourceType>();
            }

            // The foreach casts each listed EntityType to ResourceType; within a bucket, types
            // keep the order of the source list.
            foreach (ResourceType resourceType in resourceTypes)
            {
                resources[(int)resourceType.getSubCategory()].Add(resourceType);
            }

            for(int i = 0; i < subCategoryCount; i++)
            {
                GuiGridLayout subLayout = new GuiGridLayout(7);
                subLayout.setOuterMargin(0.0f);
                subLayout.setInnerMargin(GuiConstants.getMargin()* 0.5f);

                foreach (ResourceType resourceType in resources[i])
                {
                    // All resource types were bucketed regardless of category, so the flag filter
                    // is applied here.
                    if (resourceType != null && resourceType.hasAnyFlag(category))
                    {
                        EntityCounter resourceCounter = new EntityCounter(resourceType);

                        // The count text is read through the counter's getCountString callback,
                        // and the resource name serves as the tooltip.
                        GuiLabel resourceLabel = new GuiLabel(resourceType.getIcon(), resourceCounter.getCountString, resourceType.getName(), GuiElementSize.Medium, GuiFlags.None);
                        // Each label is made three times as wide as it is tall.
                        resourceLabel.setWidth(resourceLabel.getHeight() * 3);
                        subLayout.add(resourceLabel);
                    }
                }

                // Subcategories with no matching resource add no empty row.
                if(subLayout.getElementCount() > 0)
                {
                    resourceLayout.add(subLayout);
                }                
            }

            GuiLabel label = new GuiLabel(getCategoryName(category), GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
            label.setTextColor(GuiSettings.Instance.TextColor);

            mMainLayout.add(label);
            mMainLayout.add(resourceLayout);
        }

        void createCategoryUnsorted(EntityFlags category)
        {
            GuiGridLayout categoryLayout= new GuiGridLayout(1);
            categoryLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            categoryLayout.setOuterMargin(GuiConstants.getMargin());
            categoryLayout.setInnerMargin(0.0f);

            List<EntityType> resourceTypes = EntityTypeManager.CurrentInstance.getTypeEntities<ResourceType>();

            GuiGridLayout resourceLayout = new GuiGridLayout(7);
            resourceLayout.setOuterMargin(0.0f);
            resourceLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);

            foreach (ResourceType resourceType in resourceTypes)
            {
                if (resourceType != null && resourceType.hasAnyFlag(category))
                {
                    EntityCounter resourceCounter = new EntityCounter(resourceType);

                    GuiLabel resourceLabel = new GuiLabel(resourceType.getIcon(), resourceCounter.getCountString, resourceType.getName(), GuiElementSize.Medium, GuiFlags.None);
                    resourceLabel.setWidth(resourceLabel.getHeight() * 3);
                    resourceLayout.add(resourceLabel);
                }
            }

            // Only the inner grid is skipped when empty; the titled box itself is still added.
            if (resourceLayout.getElementCount() > 0)
            {
                categoryLayout.add(resourceLayout);
            }

            GuiLabel label = new GuiLabel(getCategoryName(category), GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
            label.setTextColor(GuiSettings.Instance.TextColor);

            mMainLayout.add(label);
            mMainLayout.add(categoryLayout);
        }

        public static string getCategoryName(EntityFlags category)
        {
            // Any flag value with the Food or Drink bit maps to the one combined name, so Food
            // alone and Food|Drink both give the food-and-drink title.
            if ((category & EntityFlags.Food) != 0 || (category & EntityFlags.Drink) != 0)
                return StringList.get("category_food_and_drink");

            // Other categories use a key of "category_" followed by the flag name passed through
            // camelCaseToLowerCase.
            return StringList.get("category_" + Util.camelCaseToLowerCase(category.ToString()));
        }

        public override void update()
        {
            // Rebuilds the whole layout on every update call.
            populateLayout();
        }

        public override string getTitle()
        {
            return StringList.get("resources");
        }

        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.Resources);
        }

        public override GameAction getGameAction()
        {
            return GameAction.OpenPanelResources;
        }
    }
}

/*
 * Builds a knowledge-progress panel as one vertical grid of titled boxes. The first box is a
 * general one with bars for population, killed raiders and domestic animals, followed by boxes for
 * hunted animals, built structures and acquired resources. Each entry is an icon plus a bar fed by
 * a text callback and a progress callback, so it reports a current value against the next
 * threshold. createLayout creates the shared mMainLayout and fills it. populateLayout clears that
 * grid before rebuilding, and each category method appends its title and box to it.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class GuiKnowledgeProgressPanel: GuiInfoPanel
    {
        /// <summary>
        /// Outer single-column grid that every category appends to; it is only created in
        /// createLayout, so populateLayout depends on that having run.
        /// </summary>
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
            // Clearing first lets repeated calls rebuild the panel instead of appending duplicate
            // categories.
            mMainLayout.clear();

            // Element size and column count shrink per box: medium with 6 columns here, small with
            // 8 for animals and structures, very small with 10 for resources.
            createGeneralCategory(StringList.get("progress_general"), GuiElementSize.Medium, 6);

            createCategory<AnimalType>(StringList.get("progress_hunted_animals"), GuiElementSize.Small, 8);

            createCategory<StructureType>(StringList.get("progress_built_structures"), GuiElementSize.Small, 8);

            createCategory<ResourceType>(StringList.get("progress_resources_acquired"), GuiElementSize.VerySmall, 10);
        }

        void createGeneralCategory(string title, GuiElementSize elementSize, int columns)
        {
            // The outer single-column box carries the background and outer margin, while the inner
            // grid carries the columns and half-margin cell spacing.
            GuiGridLayout globalLayout = new GuiGridLayout(1);
            globalLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            globalLayout.setOuterMargin(GuiConstants.getMargin());
            globalLayout.setInnerMargin(0.0f);

            GuiGridLayout mainLayout = new GuiGridLayout(columns);
            mainLayout.setOuterMargin(0.0f);
            mainLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);

            mainLayout.add(createEntityLayout(GlobalResources.getIcon(Icon.Humans), getPopulationTooltip, getPopulationProgress, elementSize));

            mainLayout.add(createEntityLayout(GlobalResources.getIcon(Icon.Death), getRaiderTooltip, getRaiderProgress, elementSize));

            mainLayout.add(createEntityLayout(GlobalResources.getIcon(Icon.DomesticAnimals), getResidentAnimalsTooltip, getResidentAnimalsProgress, elementSize));

            globalLayout.add(mainLayout);

            //Title
            GuiLabel titleLabel = new GuiLabel(title, GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
            titleLabel.setTextColor(GuiSettings.Instance.TextColor);

            // The title is built last but added first, so it sits above its box in the
            // single-column main grid.
            mMainLayout.add(titleLabel);
            mMainLayout.add(globalLayout);
        }

        string getPopulationTooltip()
        {
            int currentValue = EntityManager.CurrentInstance.getAliveResidentCount();

            // The tooltip and the matching progress method read the same two values, so the bar
            // text and its fill agree.
            int next = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.PopulationCounts, currentValue);

            return EntityProgress.getText(StringList.get("tooltip_total_population"), currentValue, next, 3);
        }

        float getPopulationProgress()
        {
            int currentValue = EntityManager.CurrentInstance.getAliveResidentCount();

            int next = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.PopulationCounts, currentValue);

            // Progress is the current count divided by the threshold chosen from PopulationCounts;
            // for example, 12 residents with a next count of 20 gives 0.6.
            return (float)currentValue / next;
        }

        string getRaiderTooltip()
        {
            int currentValue = KnowledgeManager.CurrentInstance.getKilledRaiderCount();

            int next = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.RaiderCounts, currentValue);

            return EntityProgress.getText(StringList.get("progress_raiders_killed"), currentValue, next, 2);
        }

        float getRaiderProgress()
        {
            int currentValue = KnowledgeManager.CurrentInstance.getKilledRaiderCount();

            int next = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.RaiderCounts, currentValue);

            // Same ratio as population, here killed raiders against the threshold from
            // RaiderCounts.
            return (float)currentValue / next;
        }

        string getResidentAnimalsTooltip()
        {
            int currentValue = EntityManager.CurrentInstance.getResidentAnimalCount();

            int next = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.AnimalPopulationCounts, currentValue);

            return EntityProgress.getText(StringList.get("domestic_animals"), currentValue, next, 1);
        }

        float getResidentAnimalsProgress()
        {
            int currentValue = EntityManager.CurrentInstance.getResidentAnimalCount();

            int next = KnowledgeManager.CurrentInstance.getNextCount(KnowledgeManager.AnimalPopulationCounts, currentValue);

            // Resident animal count against AnimalPopulationCounts; for example, 3 animals with a
            // next count of 5 gives 0.6.
            return (float)currentValue / next;
        }

        void createCategory<T>(string title, GuiElementSize elementSize, int columns)
        {
            GuiGridLayout globalLayout = new GuiGridLayout(1);
            globalLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            globalLayout.setOuterMargin(GuiConstants.getMargin());
            globalLayout.setInnerMargin(0.0f);

            // The type parameter only selects which list of types is scanned; the checks below
            // decide which of them get an entry.
            List<EntityType> entities = EntityTypeManager.CurrentInstance.getTypeEntities<T>();
            //Main
            GuiGridLayout mainLayout = new GuiGridLayout(columns);
            mainLayout.setOuterMargin(0.0f);
            mainLayout.setInnerMargin(GuiConstants.getMargin() * 0.5f);

            foreach (EntityType type in entities)
            {
                PhysicalEntityType physicalType = type as PhysicalEntityType;

                // An entry is made only for a physical type with knowledge above zero that is not
                // flagged Domestic; types that are not PhysicalEntityType fail the cast and are
                // skipped.
                if (physicalType != null && physicalType.getKnowledge() > 0 && !physicalType.hasAnyFlag(EntityFlags.Domestic))
                {
                    AnimalType animalType = physicalType as AnimalType;
                    // Non-animal types pass straight through, while animal types appear only when
                    // their environment is Land.
                    if(animalType == null || animalType.getEnvironmentType() == EnvironmentType.Land)
                    {
                        mainLayout.add(createEntityLayout(physicalType, elementSize));
                    }
                }
            }

            globalLayout.add(mainLayout);

            //Title
            GuiLabel titleLabel = new GuiLabel(title, GuiElementSize.Medium, GuiFlags.AutoSize, float.MaxValue);
            titleLabel.setTextColor(GuiSettings.Instance.TextColor);

            mMainLayout.add(titleLabel);
            mMainLayout.add(globalLayout);
        }

        GuiGridLayout createEntityLayout(PhysicalEntityType entityType, GuiElementSize elementSize)
        {
            // Each entry gets its own EntityProgress, whose getText and getProgress are handed on
            // as the bar's callbacks.
            EntityProgress progress = new EntityProgress(entityType);

            return createEntityLayout(entityType.getIcon(), progress.getText, progress.getProgress, elementSize);
        }

        GuiGridLayout createEntityLayout(Texture2D icon, StringCallback stringCallback, FloatCallback floatCallback, GuiElementSize elementSize)
        {
            GuiGridLayout layout = new GuiGridLayout(-1);
            layout.setOuterMargin(0.0f);
            layout.setInnerMargin(GuiConstants.getMargin() * 0.5f);

            GuiLabel label = new GuiLabel(icon, elementSize, GuiFlags.None);
            // The icon tooltip is evaluated once here, whereas the bar receives the callbacks
            // themselves.
            label.setTooltip(stringCallback());

            // The bar shows the progress value as a percentage and uses the neutral bar color set
            // just below.
            GuiBar bar = new GuiBar(stringCallback, floatCallback, elementSize, GuiFlags.DisplayPercentage | GuiFlags.CenterVertically);
            bar.setColor(GuiSettings.Instance.BarNeutral);

            layout.add(label);
            layout.add(bar);

            return layout;
        }

        public override string getTitle()
        {
            return StringList.get("knowledge_progress");
        }

        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.KnowledgeProgress);
        }

        public override GameAction getGameAction()
        {
            return GameAction.OpenPanelKnowledgeProgress;
        }
    }
}

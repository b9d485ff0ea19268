/*
 * Builds the domestic animals info panel as one column holding two blocks. The first is a strip of
 * three icon-and-count cells for resident animals, sheltering animals and animal capacity. The
 * second is a table of player animal counts with one column per domestic animal type, filled row
 * by row: each row is a header cell followed by one count per type, first the total, then each
 * gender, then each age within that gender. The counts come from CallbackCounter and BeingCounter
 * objects, whose getCountString methods are handed to labels as text callbacks rather than fixed
 * strings.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan {
    public class GuiDomesticAnimalsPanel : GuiInfoPanel {
        private GuiGridLayout mMainLayout;
        private const float LayoutWidth = 540.0f;

        public GuiDomesticAnimalsPanel() { }

        protected override GuiLayout createLayout() {
            mMainLayout = new GuiGridLayout(1, GuiFlags.None);
            mMainLayout.setOuterMargin(0.0f);
            // populateLayout replaces mMainLayout, so the layout returned here is the one
            // populateLayout builds, not the one created just above.
            populateLayout();

            return mMainLayout;
        }

        public void populateLayout() {
            GuiGridLayout topLayout = new GuiGridLayout(-1, GuiFlags.None);
            topLayout.setOuterMargin(GuiConstants.getMargin());
            topLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

            // Each counter wraps an entity manager query. Its getCountString method is passed to
            // the label, so the text is fetched through the callback rather than set once.
            CallbackCounter animalCount = new CallbackCounter(EntityManager.CurrentInstance.getResidentAnimalCount, true);
            topLayout.add(createLabel(GlobalResources.getIcon(Icon.DomesticAnimals), animalCount.getCountString, StringList.get("tooltip_animal_count")));

            CallbackCounter animalsSheltering = new CallbackCounter(EntityManager.CurrentInstance.getShelteringAnimalCount, true);
            topLayout.add(createLabel(GlobalResources.getIcon(Icon.ShelteringAnimals), animalsSheltering.getCountString, StringList.get("tooltip_sheltering_animals")));

            CallbackCounter animalCapacity = new CallbackCounter(EntityManager.CurrentInstance.getAnimalCapacity, true);
            topLayout.add(createLabel(EntityTypeConstants.CurrentInstance.getStablesType().getIcon(), animalCapacity.getCountString, StringList.get("tooltip_animal_capacity")));


            List<EntityType> animalList = EntityTypeManager.CurrentInstance.getFlaggedEntityTypes(EntityFlags.Domestic);

            // One column for the row headers plus one per domestic type. With 3 types the grid has
            // 4 columns, and every row below adds exactly 4 cells, which keeps each count under
            // its icon.
            GuiGridLayout animalLayout = new GuiGridLayout(animalList.Count + 1, GuiFlags.None);
            animalLayout.setOuterMargin(GuiConstants.getMargin());
            animalLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);

            // Empty corner cell above the header column, so each icon sits over its own column of
            // counts.
            animalLayout.add(new GuiSpacing(1, 1));
            for (int i = 0; i < animalList.Count; i++) {
                // Every Domestic-flagged type must be an AnimalType, or this cast throws
                // InvalidCastException.
                AnimalType animalType = (AnimalType)animalList[i];
                GuiLabel label = new GuiLabel(animalType.getIcon(), GuiElementSize.Small, GuiFlags.None);
                label.setTooltip(animalType.getName());
                animalLayout.add(new GuiModifier(label, GuiSettings.Instance.IconColor, ColorModifierType.ContentColor));
            }

            GuiLabel totalLabel = new GuiLabel(StringList.get("animal_count_total"), GuiElementSize.Medium, GuiFlags.None, float.MaxValue);
            animalLayout.add(totalLabel);
            totalLabel.setTextColor(GuiSettings.Instance.TextColorBright);

            for (int i = 0; i < animalList.Count; i++) {
                AnimalType animalType = (AnimalType)animalList[i];
                BeingCounter beingCounter = new BeingCounter(Team.Player, animalType, false);
                GuiLabel label = new GuiLabel(beingCounter.getCountString, GuiElementSize.Medium, GuiFlags.None);
                label.setTextColor(GuiSettings.Instance.TextColor);
                // Count cells are narrowed to half their default width, and the gender and age
                // rows below do the same so all count cells share one width.
                label.setWidth(label.getWidth() * 0.5f);
                animalLayout.add(label);
            }

            // Steps down from Female to Male, visiting every enum value between them, so the
            // Female rows come before the Male rows.
            for (Gender g = Gender.Female; g >= Gender.Male; g--) {
                GuiLabel genderLabel = new GuiLabel(StringList.get("animal_count_" + Util.camelCaseToLowerCase(g.ToString())), GuiElementSize.Medium, GuiFlags.None, float.MaxValue);
                genderLabel.setTextColor(GuiSettings.Instance.TextColorBright);
                animalLayout.add(genderLabel);

                for (int i = 0; i < animalList.Count; i++) {
                    AnimalType animalType = (AnimalType)animalList[i];
                    BeingCounter beingCounter = new BeingCounter(Team.Player, animalType, g, false);
                    GuiLabel label = new GuiLabel(beingCounter.getCountString, GuiElementSize.Medium, GuiFlags.None);
                    label.setTextColor(GuiSettings.Instance.TextColorDark);
                    label.setWidth(label.getWidth() * 0.5f);
                    animalLayout.add(label);
                }

                // Within each gender there is one row per age from Young up to Old inclusive, and
                // each row counts only animals of that gender and age.
                for (Age a = Age.Young; a <= Age.Old; a++) {
                    GuiLabel ageLabel = new GuiLabel(AgeUtil.getAnimalAgeString(a), GuiElementSize.Small, GuiFlags.None, float.MaxValue);
                    ageLabel.setTextColor(GuiSettings.Instance.TextColor);
                    animalLayout.add(ageLabel);

                    for (int i = 0; i < animalList.Count; i++) {
                        AnimalType animalType = (AnimalType)animalList[i];
                        BeingCounter beingCounter = new BeingCounter(Team.Player, animalType, g, a, false);
                        GuiLabel label = new GuiLabel(beingCounter.getCountString, GuiElementSize.Small, GuiFlags.None);
                        label.setTextColor(GuiSettings.Instance.TextColorDark);
                        label.setWidth(label.getWidth() * 0.5f);
                        animalLayout.add(label);
                    }
                }
            }

            // The main layout is assembled last, once both blocks are complete, and stacks the
            // strip above the table.
            mMainLayout = new GuiGridLayout(1, GuiFlags.None);
            mMainLayout.setOuterMargin(0.0f);
            mMainLayout.add(topLayout);
            mMainLayout.add(animalLayout);
        }


        private GuiLayout createLabel(Texture2D image, StringCallback callback, string tooltip) {
            // Two cells side by side, the tinted icon and the count, both carrying the same
            // tooltip so hovering either one explains the number.
            GuiGridLayout layout = new GuiGridLayout(2, GuiFlags.None);
            layout.setMargin(0.0f);

            GuiLabel imageLabel = new GuiLabel(image, GuiElementSize.Medium, GuiFlags.None);
            imageLabel.setTooltip(tooltip);
            layout.add(new GuiModifier(imageLabel, GuiSettings.Instance.IconColor, ColorModifierType.Color));

            GuiLabel dataLabel = new GuiLabel(callback, GuiElementSize.Medium, GuiFlags.None);
            dataLabel.setTooltip(tooltip);
            dataLabel.setAlignment(TextAnchor.MiddleLeft);
            // The width is set to three times the label height, which gives the count text a fixed
            // amount of room.
            dataLabel.setWidth(dataLabel.getHeight() * 3.0f);
            layout.add(dataLabel);

            return layout;
        }

        public override string getTitle() {
            return StringList.get("domestic_animals");
        }

        public override Texture2D getIcon() {
            return GlobalResources.getIcon(Icon.DomesticAnimals);
        }

        public override GameAction getGameAction() {
            return GameAction.OpenPanelDomesticAnimals;
        }
    }
}

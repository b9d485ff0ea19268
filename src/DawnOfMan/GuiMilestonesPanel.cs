/*
 * Builds the milestones panel: a two-column grid with one entry per milestone of the current
 * scenario. Each entry shows a locked or unlocked icon, the milestone's name and a description
 * tooltip. populateLayout clears and restyles the shared grid before refilling it, so the lock
 * states are read again each time it runs.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class GuiMilestonesPanel : GuiInfoPanel
    {
        GuiGridLayout mMainLayout;
        protected override GuiLayout createLayout()
        {
            mMainLayout = new GuiGridLayout(1);
            populateLayout();

            return mMainLayout;
        }

        public void populateLayout()
        {
            mMainLayout.clear();
            mMainLayout.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            mMainLayout.setInnerMargin(0f);

            GuiGridLayout milestonesLayout = new GuiGridLayout(2);
            milestonesLayout.setOuterMargin(0f);

            Scenario scenario = Scenario.CurrentInstance;

            int count = scenario.getMilestoneCount();
            // Milestones are listed in scenario index order from 0 to count minus one; a count of
            // zero leaves the grid empty.
            for (int i = 0; i < count; i++)
            {
                milestonesLayout.add(createMilestoneLayout(i));
            }
            mMainLayout.add(milestonesLayout);
        }

        private GuiLayout createMilestoneLayout(int milestoneIndex)
        {
            Scenario scenario = Scenario.CurrentInstance;
            Milestone milestone = scenario.getMilestone(milestoneIndex);

            bool unlocked = MilestoneManager.CurrentInstance.isMilestoneUnlocked(milestone);

            Icon iconId = Icon.MilestoneLocked;
            // Unlocked milestones get a separate icon in Hardcore mode, while locked ones use the
            // same icon in every mode.
            if (unlocked) iconId = (GameModeManager.CurrentInstance.getGameModeType() == GameModeType.Hardcore) ? Icon.MilestoneUnlockedHardcore : Icon.MilestoneUnlocked;
            
            GuiGridLayout layout = new GuiGridLayout(2);
            layout.setOuterMargin(0f);

            // Name and description are looked up by keys built from the milestone id; for an id x
            // they are "milestone_x" and "milestone_x_description".
            GuiLabel label = new GuiLabel(GlobalResources.getIcon(iconId), StringList.get("milestone_" + milestone.getId()), GuiElementSize.Large,GuiFlags.AutoSize | GuiFlags.CenterVertically);
            label.setTooltip(StringList.get("milestone_" + milestone.getId() + "_description"));
            label.setTextColor(GuiSettings.Instance.TextColor);
            // The label is laid out at Large size but its text uses the Medium font size.
            label.setFontSize(GuiConstants.getFontSize(GuiElementSize.Medium));
            layout.add(label);

            return layout;
        }

        public override string getTitle()
        {
            return StringList.get("panel_milestones");
        }

        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.Milestone);
        }

        public override GameAction getGameAction()
        {
            return GameAction.OpenPanelMilestones;
        }
    }
}

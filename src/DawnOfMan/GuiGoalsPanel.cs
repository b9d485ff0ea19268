/*
 * Builds a top-aligned GUI panel listing goals in a two-column grid, description on the left and
 * completion status on the right, with an optional hint label after them. The constructor creates
 * the panel and registers it with GuiManager, and it stays until destroy removes it.
 */
using MeldeMex;
using UnityEngine;
using System.Collections.Generic;
namespace DawnOfMan
{
    public class GuiGoalsPanel
    {
        private GuiPanel mPanel;
        public GuiGoalsPanel(List<GoalData> goals, string hintId)
        {
            GuiGridLayout grid = new GuiGridLayout(2, GuiFlags.None);
            grid.setOuterMargin(GuiConstants.getMargin());
            for (int i = 0; i < goals.Count; ++i)
            {
                // Goal text is looked up under the key goal_ plus the goal's id, then has markup
                // and control placeholders replaced.
                string description = StringReplacer.replace(StringList.get("goal_" + goals[i].Goal.Value.getId()), ReplacementFlags.Markup | ReplacementFlags.Controls);
                GuiLabel descriptionLabel = new GuiLabel(description, GuiElementSize.Small, GuiFlags.AutoSize | GuiFlags.CenterVertically, float.MaxValue);
                descriptionLabel.setTextColor(GuiSettings.Instance.TextColor);

                grid.add(descriptionLabel);
                // Completed goals get the bright text colour and pending ones the normal colour,
                // both bold and centred.
                if(goals[i].Goal.Value.hasToShowStatus())
                {
                    if (goals[i].Completed)
                    {
                        GuiLabel statusLabel = new GuiLabel(StringList.get("goal_completed"), GuiElementSize.Small, GuiFlags.None, float.MaxValue);
                        statusLabel.setTextColor(GuiSettings.Instance.TextColorBright);
                        statusLabel.setSkinFont(SkinFont.Bold);
                        statusLabel.setAlignment(TextAnchor.UpperCenter);
                        grid.add(statusLabel);
                    } else
                    {
                        GuiLabel statusLabel = new GuiLabel(StringList.get("goal_pending"), GuiElementSize.Small, GuiFlags.None, float.MaxValue);
                        statusLabel.setTextColor(GuiSettings.Instance.TextColor);
                        statusLabel.setSkinFont(SkinFont.Bold);
                        statusLabel.setAlignment(TextAnchor.UpperCenter);
                        grid.add(statusLabel);
                    }
                } else
                {
                    // Goals without a status still add a zero-size cell so each goal fills exactly
                    // two cells and the next description stays in the left column.
                    grid.add(new GuiSpacing(0.0f));
                }
            }
            // The hint is added as one more cell after the goal rows, and a null hintId leaves it
            // out.
            if(hintId != null)
            {
                string hint = StringReplacer.replace(StringList.get(hintId), ReplacementFlags.Markup | ReplacementFlags.Controls);
                GuiLabel hintLabel = new GuiLabel(hint, GuiElementSize.Small, GuiFlags.AutoSize | GuiFlags.CenterVertically, float.MaxValue);
                hintLabel.setTextColor(GuiSettings.Instance.TextColor);
                grid.add(hintLabel);
            }
            mPanel = Singleton<GuiManager>.Instance.createPanel(grid, AlignmentFlags.Top, GuiPanelFlags.SmallTexture);
        }

        /// <summary>
        /// Removes the panel created by the constructor from GuiManager and clears the reference.
        /// </summary>
        public void destroy()
        {
            Singleton<GuiManager>.Instance.removePanel(mPanel);
            mPanel = null;
        }
    }
}

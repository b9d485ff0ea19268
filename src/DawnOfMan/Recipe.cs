/*
 * Describes a crafting recipe loaded from a data file. State holds input, output and cost amounts,
 * a crafting time that defaults to 20 seconds, and a labor flag. load fills State. When the data
 * gives no icon, or the string list has no recipe_ entry for the id, load borrows the icon and
 * name from the first output's entity type. That first output entry also drives the tooltip, so a
 * recipe's data needs at least one output.
 */
namespace DawnOfMan
{
    using MeldeMex;
    using UnityEngine;

    /// <summary>
    /// The entity type refers to static data that is not instance specific.
    /// </summary>
    public class Recipe : EntityType
    {
        private class State
        {
            public EntityAmounts Inputs = null;
            public EntityAmounts Outputs = null;
            public EntityAmounts Costs = null;
            public TimeValue CraftingTime;
            public bool LaborRequired = false;

            public State()
            {
                CraftingTime = new TimeValue(20.0f, TimeUnit.Seconds);
                Inputs = null;
                Outputs = null;
                Costs = null;
            }
        }


        private State mState = new State();

        public Recipe()
        {
        }

        public override void load(string path)
        {
            base.load(path);
            // The deserializer is opened, used and closed before any output is read, so the
            // fallbacks below see the loaded State.
            Deserializer deserializer = new Deserializer(path);
            deserializer.deserialize(mState);
            deserializer.close();
            if (mIcon == null)
            {
                // The first output entry stands in for the whole recipe when no icon was loaded.
                mIcon = mState.Outputs.getEntry(0).getEntityType().getIcon();
            }
            // Without a dedicated string list entry, the recipe is named after its first output.
            if (!StringList.exists("recipe_" + mId.lowerCaseToCamelCase()))
            {
                mName = mState.Outputs.getEntry(0).getEntityType().getName();
            }
        }

        /// <summary>
        /// Counts all the inputs. There may be multiple final outputs.
        /// </summary>
        public int countInputs()
        {
            int amount = 0;
            // Adds amounts across all input entries. Example: entries of 2 and 1 give 3,
            // regardless of resource type.
            for (int i = 0; i < mState.Inputs.getEntryCount(); i++)
            {
                amount += mState.Inputs.getEntry(i).getAmount();
            }
            return amount;
        }

        public EntityAmounts getInputs()
        {
            return mState.Inputs;
        }

        public EntityAmounts getOutputs()
        {
            return mState.Outputs;
        }

        public float getCraftingTime()
        {
            return mState.CraftingTime.Value;
        }

        /// <summary>
        /// Indicates whether this crafting recipe requires labor.
        /// </summary>
        public bool isLaborRequired()
        {
            return mState.LaborRequired;
        }

        public bool isInput(ResourceType resourceType)
        {
            // Matches on each input's resource type and returns at the first hit. A recipe with no
            // input entries returns false.
            for (int i = 0; i < mState.Inputs.getEntryCount(); i++)
            {
                if (mState.Inputs.getEntry(i).getResourceType() == resourceType)
                {
                    return true;
                }
            }
            return false;
        }

        public override GuiLayout getTooltipLayout()
        {
            // The tooltip starts from the first output's own layout. The description and a spacing
            // are inserted at positions 1 and 2, after that layout's first element.
            GuiLayout tooltipLayout = mState.Outputs.getEntry(0).getEntityType().getTooltipLayout();
            float tooltipSize = GuiConstants.getAdjustedSize(320.0f);
            GuiLabel descriptionLabel = new GuiLabel(mState.Outputs.getEntry(0).getEntityType().getShortDescription(), GuiElementSize.Small, GuiFlags.AutoHeight, tooltipSize);
            descriptionLabel.setTextColor(GuiSettings.Instance.TextColorDark);
            tooltipLayout.insert(1, descriptionLabel);
            tooltipLayout.insert(2, new GuiSpacing(1, 1));
            // A three-column grid places inputs, an arrow icon and outputs in a single row
            // appended at the end.
            GuiGridLayout layout = new GuiGridLayout(3, GuiFlags.Background);
            layout.setOuterMargin(GuiConstants.getMargin() * 0.5f);
            float separatorSize = GuiConstants.getMargin() * 0;
            layout.add(new GuiCostsLabel(mState.Inputs, separatorSize, true));
            GuiModifier arrow = new GuiModifier(new GuiImage(GlobalResources.getIcon(Icon.Arrow), GuiElementSize.Small), GuiSettings.Instance.ButtonIconColor);
            layout.add(arrow);
            layout.add(new GuiCostsLabel(mState.Outputs, separatorSize, true));
            tooltipLayout.add(layout);
            return tooltipLayout;
        }

        public int calculateRequiredSpace()
        {
            // Space is the larger of the two totals. Example: inputs totalling 3 and outputs
            // totalling 1 need 3.
            return Mathf.Max(mState.Inputs.calculateTotalCount(), mState.Outputs.calculateTotalCount());
        }
    }
}

/*
 * Defines a technology: load fills in a knowledge cost when the data leaves it zero, and
 * getKnowledgeRequired scales that cost by the current tech cost multiplier. Tooltip and unlock
 * panels show the requirements plus a "required for" section. That section lists the entities,
 * trees and domesticated animals that depend on this tech, each looked up lazily and cached per
 * instance. Help grouping, the help icon and the fallback trade value are all derived from the
 * tech's era.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class TechType : EntityType
    {
        /// <summary>
        /// Base knowledge cost, percent multiplier for era techs, and per-era percent factors
        /// indexed by (int)Era.
        /// </summary>
        private const int BasKnowledgeCost = 5;
        private const int EraTechFactor = 200;
        private static readonly int[] EraFactors = new int[] { 100, 150, 150, 200, 200, 250 };
        
        private class State
        {
            public Era Era;
            public int KnowledgeRequired;
            public string ConfirmText;
        }
        private State mState = new State();
        private TreePrototypeParameters[] mDependentTrees = null;
        private EntityType[] mDependentEntities = null;
        private AnimalType[] mDomesticatedAnimals = null;

        public override void load (string path)
		{
            base.load(path);
			Deserializer.deserializePath (path, mState);
            // Only a zero cost from data is computed. Example: an era tech in era 1 gets 5 * 200 /
            // 100 = 10, then 10 * 150 / 100 = 15; a plain era-1 tech gets 5 * 150 / 100 = 7, since
            // integer division truncates.
            if (mState.KnowledgeRequired == 0)
            {
                mState.KnowledgeRequired = BasKnowledgeCost;
                if (hasAnyFlag(EntityFlags.EraTech))
                {
                    mState.KnowledgeRequired = mState.KnowledgeRequired * EraTechFactor / 100;
                }
                mState.KnowledgeRequired = mState.KnowledgeRequired * EraFactors[(int)mState.Era] / 100;
            }
        }

        public int getKnowledgeRequired()
        {
            // The multiplier is applied on each call rather than stored, so a changed multiplier
            // takes effect immediately.
            return Mathf.RoundToInt(mState.KnowledgeRequired * KnowledgeManager.CurrentInstance.getTechCostMultiplier());
        }

        public Era getEra()
        {
            return mState.Era;
        }

        public override GuiLayout getTooltipRequirementsLayout()
        {
            GuiLayout table = base.getTooltipRequirementsLayout();
            // Inserted at a fixed position in the base layout; the era-tech inserts at 1 and 2
            // below push this label further down.
            table.insert(3, GuiUtil.createRequirementLabel(GlobalResources.getIcon(Icon.Techs), "knowledge".get() + " x" + getKnowledgeRequired(), false));
            if (hasAnyFlag(EntityFlags.EraTech))
            {
                table.add(new GuiSpacing(1f, GuiConstants.getMargin() * 0.5f));
                var gui = new GuiLabel("era_tech".get(("era_" + Util.camelCaseToLowerCase(getEra().ToString())).get()));
                table.insert(1, new GuiModifier(gui, GuiSettings.Instance.TextColorBright, ColorModifierType.Color));
                table.insert(2, new GuiSpacing(1f, GuiConstants.getMargin() * 0.5f));
            }
            // Non-era techs after the Paleolithic get an era line instead of the era-tech heading.
            if (!hasAnyFlag(EntityFlags.EraTech) && getEra() > Era.Paleolithic)
            {
                table.insert(3, GuiUtil.createRequirementLabel("era".get() + "colon".get() + ("era_" + Util.camelCaseToLowerCase(getEra().ToString())).get()));
            }
            table.add(new GuiSpacing(1f, GuiConstants.getMargin() * 0.5f));
            addRequiredForSection(table);
            return table;
        }

        public override GuiLayout getUnlockLayout()
        {
            var layout = new GuiGridLayout(1, GuiFlags.None);
            layout.setOuterMargin(GuiConstants.getMargin());
            layout.add(new GuiLabel("click_to_unlock".get()));
            layout.add(new GuiSpacing(1f, GuiConstants.getMargin() * 0.5f));
            // Reuses the full requirements tooltip under the click-to-unlock prompt.
            layout.addElements(getTooltipRequirementsLayout());
            return layout;
        }

        public override GuiLayout getUnlockedLayout()
        {
            var layout = new GuiGridLayout(1, GuiFlags.None);
            layout.setOuterMargin(GuiConstants.getMargin());
            var unlocked = new GuiLabel("already_unlocked".get());
            unlocked.setTextColor(GuiSettings.Instance.TextColorBright);
            layout.add(unlocked);
            layout.add(new GuiSpacing(1f, GuiConstants.getMargin() * 0.5f));
            layout.add(GuiUtil.createEntityLabel(this));
            layout.add(new GuiSpacing(1f, GuiConstants.getMargin() * 0.5f));
            addRequiredForSection(layout);
            return layout;
        }

        private void addRequiredForSection(GuiLayout layout)
        {
            var requiredFor = new GuiLabel("required_for".get(), GuiElementSize.Small);
            requiredFor.setTextColor(GuiSettings.Instance.TextColor);
            layout.add(requiredFor);

            var dependentEntities = getDependentEntities();
            foreach (var dependentEntity in dependentEntities)
            {
                layout.add(GuiUtil.createRequirementLabel(dependentEntity));
            }

            var dependentTrees = getDependentTrees();
            foreach (var tree in dependentTrees)
            {
                layout.add(GuiUtil.createRequirementLabel(tree.getIcon(), tree.getLocalizedName(), false));
            }

            var animals = getDomesticatedAnimals();
            foreach (var animal in animals)
            {
                layout.add(GuiUtil.createRequirementLabel(animal.getIcon(), animal.getName(), false));
            }
        }

        private EntityType[] getDependentEntities()
        {
            // Computed once per instance; afterwards the cached, already-flattened array is
            // returned.
            if (mDependentEntities == null)
            {
                mDependentEntities = EntityTypeManager.CurrentInstance.findDependentEntitites(this);
                var set = new System.Collections.Generic.List<EntityType>();
                for (int i = 0; i < mDependentEntities.Length; ++i)
                {
                    // Recipes are replaced by the entity types they output, and duplicates are
                    // dropped, so the list shows products rather than recipes.
                    var recipe = mDependentEntities[i] as Recipe;

                    if (recipe != null)
                    {
                        var outputs = recipe.getOutputs();
                        for (int j = 0; j < outputs.getEntryCount(); ++j)
                        {
                            EntityType entityType = outputs.getEntry(j).getEntityType();
                            if (!set.Contains(entityType))
                            {
                                set.Add(entityType);
                            }
                        }
                    }
                    else if (!set.Contains(mDependentEntities[i]))
                    {
                        set.Add(mDependentEntities[i]);
                    }
                }
                // Overwrites the raw lookup result with the flattened, de-duplicated list.
                mDependentEntities = set.ToArray();
            }
            return mDependentEntities;
        }

        private TreePrototypeParameters[] getDependentTrees()
        {
            if (mDependentTrees == null)
            {
                // Trees are looked up by this tech's id rather than the object, then cached.
                mDependentTrees = TerrainManager.CurrentInstance.findDependentTrees(mId);
            }
            return mDependentTrees;
        }

        private AnimalType[] getDomesticatedAnimals()
        {
            if (mDomesticatedAnimals == null)
            {
                mDomesticatedAnimals = EntityTypeManager.CurrentInstance.findDomesticatedAnimals(this);
            }
            return mDomesticatedAnimals;
        }

        public override string getHelpGroup()
        {
            return "era_" + Util.camelCaseToLowerCase(getEra().ToString());
        }

        public override int getHelpGroupOrder()
        {
            return (int)getEra();
        }

        public override int getTradeValue()
        {
            var value = base.getTradeValue();
            if (value == 0 && !hasAnyFlag(EntityFlags.Untradeable))
            {
                // Fallback when the base value is zero and the tech is tradeable; for example era
                // index 2 gives 50 + 3 * 50 = 200.
                return 50 + ((int)getEra() + 1) * 50;
            }
            return value;
        }

        public override Texture2D getHelpGroupIcon()
        {
            // Uses the era tech's icon for the group, falling back to the composite tools icon
            // when the era has no era tech.
            var eraTech = EntityTypeManager.CurrentInstance.findEraTech(getEra());
            if (eraTech != null)
            {
                return eraTech.getIcon();
            }
            return EntityTypeConstants.CurrentInstance.getCompositeToolsType().getIcon();
        }
    }
}

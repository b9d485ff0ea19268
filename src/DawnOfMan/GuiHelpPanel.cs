/*
 * Shows a help browser inside an info panel: one topic at a time, with its marked-up description,
 * an optional context line, type-specific sections for entity types and tree prototypes, grids of
 * link buttons to other topics, and a short row of history buttons. The inherited createLayout
 * builds mMainLayout once. After that, link clicks, history clicks and setTopic clear that same
 * layout and refill it with createLayout(HelpTopic), which also records the shown topic in mTopic.
 * onLink pushes the outgoing topic into mHistory, onHistory cuts the list back to the chosen
 * entry, and setTopic resets it.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class GuiHelpPanel : GuiInfoPanel
    {
        /// <summary>
        /// Topic currently shown. It starts as the main topic, is overwritten on every
        /// createLayout(HelpTopic) call, and is what onLink pushes onto the history before moving
        /// on.
        /// </summary>
        private HelpTopic mTopic;

        /// <summary>
        /// Outer container kept across rebuilds so navigation can swap its single child in place.
        /// It is null until the inherited createLayout runs, so setTopic, onLink and onHistory
        /// depend on that having happened first.
        /// </summary>
        private GuiGridLayout mMainLayout;

        /// <summary>
        /// Reference to the entity type whose id matches the shown topic, or an empty reference
        /// when there is none. It is only read to decide whether the title icon is tinted.
        /// </summary>
        private EntityTypeRef<EntityType> mEntityType;

        /// <summary>
        /// Topics behind the current one, oldest first. Each entry becomes a button whose parameter
        /// is its index in this list, and onHistory relies on that index.
        /// </summary>
        private List<HelpTopic> mHistory = new List<HelpTopic>();

        public GuiHelpPanel()
        {
            // Default topic is main help
            mTopic = HelpManager.CurrentInstance.getMainTopic();
        }

        /// <summary>
        /// Called through GuiInfoPanel.setVisible and refresh. It rebuilds from mTopic, so
        /// reopening or refreshing shows the last topic viewed rather than the main one.
        /// </summary>
        protected override GuiLayout createLayout()
        {
            // Create main layout if needed
            if (mMainLayout == null)
            {
                mMainLayout = new GuiGridLayout(-1, GuiFlags.None);
                mMainLayout.setMargin(0);
            }

            // Create layout for our current topic
            mMainLayout.clear();
            mMainLayout.add(createLayout(mTopic));

            return mMainLayout;
        }

        public override string getTitle()
        {
            return StringList.get("help");
        }

        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.Help);
        }

        public override GameAction getGameAction()
        {
            return GameAction.OpenPanelHelp;
        }

        /// <summary>
        /// Upper bound that onLink keeps on mHistory's length. The history grid gets two more
        /// columns than this.
        /// </summary>
        const int MaxHistory = 4;
        /// <summary>
        /// Number of link columns the info area width is sized for. createLinkLayout's grid also
        /// uses four columns.
        /// </summary>
        const int LinkColumns = 4;

        /// <summary>
        /// Builds the whole page for one topic and stores that topic as mTopic. The page stacks the
        /// title row, the scrollable info box, the link groups and the history row. Each call makes
        /// new layouts, and a link to an id that HelpManager can't find throws from inside this
        /// call.
        /// </summary>
        public GuiLayout createLayout(HelpTopic helpTopic)
        {
            mTopic = helpTopic;

            // Try to find an entity type
            if (EntityTypeManager.CurrentInstance.findById(mTopic.getId()) != null)
            {
                // Only ids known to EntityTypeManager get a bound reference. The reference decides
                // below whether the title icon keeps its own colours.
                mEntityType = new EntityTypeRef<EntityType>(mTopic.getId());
            }
            else
            {
                mEntityType = new EntityTypeRef<EntityType>();
            }

            // Main layout
            GuiGridLayout mainLayout = new GuiGridLayout(GuiConstants.LayoutSingle, GuiFlags.None);
            mainLayout.setOuterMargin(0);

            // Create general info layout
            float linkWidth = getLinkWidth() * LinkColumns;
            // The info box is as wide as LinkColumns link widths less one margin, and its starting
            // height is 60% of the screen. For example, with VerySmall icons of 16 pixels a link
            // width is 144, so the box is 576 minus the margin, and on a 1000-pixel-high screen
            // the height starts at 600.
            Vector2 infoSize = new Vector2(linkWidth - GuiConstants.getMargin(), Screen.height * 0.6f);
            GuiGridLayout infoLayout = new GuiGridLayout(GuiConstants.LayoutSingle, GuiFlags.None);
            infoLayout.setOuterMargin(GuiConstants.getMargin() * .5f);
            infoLayout.setInnerMargin(GuiConstants.getMargin());
            string description = helpTopic.getDescription();
            // Add markup
            description = addMarkup(description, helpTopic);
            GuiLabel infoLabel = new GuiLabel(description, GuiElementSize.Small, GuiFlags.AutoHeight, infoSize.x);
            infoLabel.setSkinFont(SkinFont.Normal);
            infoLabel.setTextColor(GuiSettings.Instance.TextColor);
            infoLabel.setFontSize((GuiConstants.getFontSize(GuiElementSize.Small) + GuiConstants.getFontSize(GuiElementSize.Medium)) / 2);
            infoLayout.add(infoLabel);
            string context = helpTopic.getContext();
            // The context line is optional: a null context adds nothing, while the spacing after
            // it is always added.
            if (context != null)
            {
                GuiLabel contextLabel = new GuiLabel(context, GuiElementSize.Small, GuiFlags.AutoHeight,
                                                           infoSize.x);
                contextLabel.setSkinFont(SkinFont.Italic);
                contextLabel.setTextColor(GuiSettings.Instance.TextColor);
                contextLabel.setFontSize((GuiConstants.getFontSize(GuiElementSize.Small) +
                                         GuiConstants.getFontSize(GuiElementSize.Medium)) / 2);
                infoLayout.add(contextLabel);
            }
            infoLayout.add(new GuiSpacing(1, 1));

            // Special layout
            EntityType entityType = EntityTypeManager.CurrentInstance.findById(helpTopic.getId());
            // Every section is requested regardless of the type's kind. The helpers return null
            // for kinds they don't cover, and addInfoLayout drops null or empty results, so only
            // the sections that apply to this kind of type appear.
            if (entityType != null)
            {
                addInfoLayout(infoLayout, createCostsLayout(entityType), StringList.get("help_cost"));
                addInfoLayout(infoLayout, createRecurentProductionLayout(entityType), StringList.get("help_recurrent_production"));
                addInfoLayout(infoLayout, createByproductsLayout(entityType), StringList.get("help_byproducts"));
                addInfoLayout(infoLayout, createStatsLayout(entityType), StringList.get("help_stats"));
            }

            // Add trees
            int index = TerrainManager.CurrentInstance.findTreePrototypeIndex(helpTopic.getId());
            // findTreePrototypeIndex gives -1 when the topic id names no tree prototype, so the
            // production section appears only for trees.
            if (index != -1)
            {
                TreePrototypeParameters parameters = TerrainManager.CurrentInstance.getTreePrototype(index);
                EntityAmounts amounts = new EntityAmounts(parameters.GameplayParameters.ProducedResources);
                string producedResources2 = parameters.SecondaryGameplayParameters.ProducedResources;
                // Secondary produced resources are merged into the primary ones only when their
                // string is non-empty, so both sources end up in one costs label.
                if (producedResources2.Length > 0)
                {
                    amounts.add(new EntityAmounts(producedResources2));
                }
                addInfoLayout(infoLayout, createCostsLayout(amounts), StringList.get("help_production"));
            }

            // Create links layout
            GuiScrollLayout scrollLayout = new GuiScrollLayout(
                infoLayout, infoSize.y, GuiFlags.None);
            GuiLayout linkLayout = createLinkLayout(helpTopic);
            // The scroll area is shortened by the link block's height so the info box plus the
            // links keep the starting height. For example, 600 with 200 of links leaves a 400-high
            // scroll view.
            scrollLayout.setHeight(scrollLayout.getSize().y - linkLayout.getSize().y);

            GuiGridLayout scrollLayout2 = new GuiGridLayout(-1, GuiFlags.None);
            scrollLayout2.setBackground(SkinTexture.BoxLayout, BackgroundType.Mosaic);
            scrollLayout2.setOuterMargin(GuiConstants.getMargin());
            scrollLayout2.add(scrollLayout);

            GuiGridLayout topLayout = new GuiGridLayout(-1, GuiFlags.None);
            topLayout.setOuterMargin(0);
            GuiElement icon = new GuiLabel(helpTopic.getIcon(), GuiElementSize.Medium, GuiFlags.None);
            // If it's not a resource type, tint it with the text color
            if (!(mEntityType.Value is ResourceType))
            {
                icon = new GuiModifier(icon, GuiSettings.Instance.TextColor, ColorModifierType.ContentColor);
            }
            topLayout.add(icon);
            GuiLabel helpLabel = new GuiLabel(helpTopic.getTitle(), GuiElementSize.Large, GuiFlags.AutoSize);
            helpLabel.setTextColor(GuiSettings.Instance.TextColor);
            topLayout.add(helpLabel);
            
            mainLayout.add(topLayout);
            mainLayout.add(scrollLayout2);
            mainLayout.add(linkLayout);
            mainLayout.add(createHistoryLayout());

            return mainLayout;
        }

        /// <summary>
        /// Adds a titled section to the scrolling info area, but only when the section exists and
        /// holds at least one element. This keeps a heading from appearing with nothing under it.
        /// </summary>
        private void addInfoLayout(GuiGridLayout innnerScrollLayout, GuiGridLayout infoLayout, string name)
        {
            if (infoLayout != null && infoLayout.getElementCount() > 0)
            {
                GuiGridLayout layout = new GuiGridLayout(GuiConstants.LayoutSingle, GuiFlags.None);
                layout.setMargin(0);
                layout.add(createLabel(name));
                layout.add(infoLayout);

                innnerScrollLayout.add(layout);
            }
        }

        /// <summary>
        /// Dispatches to the resource, structure or animal overload by runtime type, checked in
        /// that order. Any other kind, or null, yields null and so no stats section.
        /// </summary>
        private GuiGridLayout createStatsLayout(EntityType entityType)
        {
            if (entityType != null)
            {
                ResourceType resourceType = entityType as ResourceType;
                if (resourceType != null)
                {
                    return createStatsLayout(resourceType);
                }
                else
                {
                    StructureType structureType = entityType as StructureType;
                    if (structureType != null)
                    {
                        return createStatsLayout(structureType);
                    }
                    else
                    {
                        AnimalType animalType = entityType as AnimalType;
                        if (animalType != null)
                        {
                            return createStatsLayout(animalType);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gives a costs section only for buildable types. Anything else gives null, which
        /// addInfoLayout skips.
        /// </summary>
        private GuiGridLayout createCostsLayout(EntityType entityType)
        {
            BuildableType buildableType = entityType as BuildableType;
            if (buildableType != null)
            {
                return createCostsLayout(buildableType.getCosts());
            }
            return null;
        }

        /// <summary>
        /// Recurrent production and byproducts come only from animal types. Both reuse the costs
        /// layout, so they render exactly like costs.
        /// </summary>
        private GuiGridLayout createRecurentProductionLayout(EntityType entityType)
        {
            AnimalType animalType = entityType as AnimalType;
            if (animalType != null)
            {
                return createCostsLayout(animalType.getRecurrentProduction());
            }
            return null;
        }

        private GuiGridLayout createByproductsLayout(EntityType entityType)
        {
            AnimalType animalType = entityType as AnimalType;
            if (animalType != null)
            {
                return createCostsLayout(animalType.getByproducts());
            }
            return null;
        }

        /// <summary>
        /// Combines the type's own attribute layout with a row of decay and durability stats,
        /// adding each part only when it holds elements. The result may be empty, in which case
        /// addInfoLayout skips the section.
        /// </summary>
        private GuiGridLayout createStatsLayout(ResourceType resourceType)
        {
            // Attributes
            GuiGridLayout resourceLayout = resourceType.getAttributesLayout();

            // Stats layout
            GuiGridLayout statusLayout = new GuiGridLayout(-1, GuiFlags.None);
            statusLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

            // Decay time
            TimeValue decayTime = resourceType.getDecayTimeValue();
            if (decayTime.Value > 0)
            {
                // The decay value is divided by 4800 and printed in general format, the same
                // scaling used for structure condition decay. A zero or negative value hides the
                // stat.
                string value1 = (decayTime.Value / 4800).ToString("g");
                statusLayout.add(createStat(Icon.Decay, value1, StringList.get("tooltip_decay_time", value1)));
            }

            // Durability
            int useCount = resourceType.getUseCount();
            if (useCount > 0)
            {
                statusLayout.add(createStat(Icon.Durability, useCount.ToString(),
                                            StringList.get("tooltip_use_count", useCount.ToString())));
            }

            // Main layout
            GuiGridLayout layout = new GuiGridLayout(GuiConstants.LayoutSingle, GuiFlags.None);
            layout.setOuterMargin(0);
            if (resourceLayout.getElementCount() > 0)
            {
                layout.add(resourceLayout);
            }
            if (statusLayout.getElementCount() > 0)
            {
                layout.add(statusLayout);
            }
            return layout;
        }

        /// <summary>
        /// Builds one row of icon stats for a structure. Each stat appears only when its value
        /// passes its check, so a structure that passes none yields an empty row and no section.
        /// </summary>
        private GuiGridLayout createStatsLayout(StructureType structureType)
        {
            // Stats layout
            GuiGridLayout statusLayout = new GuiGridLayout(-1, GuiFlags.None);
            statusLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

            // Condition decay factor
            float conditionDecayTime = structureType.getConditionDecayTime();
            if (conditionDecayTime > 0)
            {
                string value1 = (conditionDecayTime / 4800).ToString("g");
                statusLayout.add(createStat(Icon.Repair, value1, StringList.get("tooltip_condition_decay_time", value1)));
            }

            // Durability
            float durabilityFactor = structureType.getDurabilityFactor();
            // Only factors above 1 get an icon.
            if (durabilityFactor > 1)
            {
                statusLayout.add(createStat(Icon.Durability, durabilityFactor.ToString(), StringList.get("tooltip_durability", durabilityFactor.ToString())));
            }

            // Fireplace
            if (structureType.hasAnyFlag(EntityFlags.Fireplace))
            {
                // Flag-only stats pass a single space as their text, so the meaning is carried by
                // the icon and the tooltip.
                statusLayout.add(createStat(Icon.Fireplace, " ", StringList.get("tooltip_fireplace")));
            }

            // Prestige
            int prestige = structureType.getPrestige();
            if (prestige > 0)
            {
                statusLayout.add(createStat(Icon.Prestige, prestige.ToString(), StringList.get("tooltip_status_prestige", prestige.ToString())));
            }

            // Morale
            float moraleRestore = structureType.getMoraleRestore();
            if (moraleRestore > 0)
            {
                statusLayout.add(createStat(Icon.Morale, moraleRestore.ToString(), StringList.get("tooltip_status_morale", moraleRestore.ToString())));
            }

            // Capacity
            if (structureType.hasAnyFlag(EntityFlags.Restplace))
            {
                // Capacity counts human slots. It is checked only for rest places and is hidden
                // when zero.
                int capacity = structureType.getCapacity(SlotType.Human);
                if (capacity > 0)
                {
                    statusLayout.add(createStat(Icon.Humans, capacity.ToString(), StringList.get("tooltip_status_capacity", capacity.ToString())));
                }
            }
            return statusLayout;
        }

        /// <summary>
        /// Knowledge, retaliation and predator markers appear only for non-domestic animals, while
        /// the draught and shelter markers apply to any animal. Retaliation and predator share the
        /// hunt icon and differ only in their tooltip.
        /// </summary>
        private GuiGridLayout createStatsLayout(AnimalType animalType)
        {
            // Stats layout
            GuiGridLayout statusLayout = new GuiGridLayout(-1, GuiFlags.None);
            statusLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);

            // Wildanimal
            if (!animalType.hasAnyFlag(EntityFlags.Domestic))
            {
                int knowledge = animalType.getKnowledge();
                if (knowledge > 0)
                {
                    statusLayout.add(createStat(Icon.Techs, knowledge.ToString(),
                                                StringList.get("tooltip_knowledge_earned", knowledge.ToString())));
                }
                if (animalType.hasAnyFlag(EntityFlags.Retaliates))
                {
                    statusLayout.add(createStat(GlobalResources.getContextIcon(ContextActionType.Hunt), " ",
                                              StringList.get("tooltip_retaliates")));
                }
                if (animalType.isPredator())
                {
                    statusLayout.add(createStat(GlobalResources.getContextIcon(ContextActionType.Hunt), " ",
                                              StringList.get("tooltip_predator")));
                }
            }

            // Draught
            if (animalType.hasAnyFlag(EntityFlags.Draught))
            {
                statusLayout.add(createStat(GlobalResources.getBuildableCategoryIcon(BuildableCategory.Transport), " ", StringList.get("tooltip_draught")));
            }

            // Requires shelter
            if (animalType.requiresShelter())
            {
                statusLayout.add(createStat(Icon.ShelteringAnimals, " ", StringList.get("tooltip_requires_shelter")));
            }

            return statusLayout;
        }

        /// <summary>
        /// Wraps a costs label around the amounts. Null amounts, or amounts with zero entries, give
        /// null, so addInfoLayout leaves the section out.
        /// </summary>
        private GuiGridLayout createCostsLayout(EntityAmounts amounts)
        {
            if (amounts != null && amounts.getEntryCount() > 0)
            {
                GuiGridLayout layout = new GuiGridLayout(-1, GuiFlags.None);
                layout.setOuterMargin(GuiConstants.getMargin() * 0.5f);
                layout.add(new GuiCostsLabel(amounts, false));
                return layout;
            }
            return null;
        }

        /// <summary>
        /// Builds an icon label with a tooltip. Its width is halved from what the label computed,
        /// and the whole label is coloured with the icon colour rather than the text colour.
        /// </summary>
        private GuiElement createStat(Texture2D icon, string text, string tooltip)
        {
            GuiLabel label = new GuiLabel(icon, text, GuiElementSize.Small, GuiFlags.None);
            label.setTooltip(tooltip);
            label.setWidth(label.getWidth() * 0.5f);
            return new GuiModifier(label, GuiSettings.Instance.IconColor, ColorModifierType.Color);
        }

        private GuiElement createStat(Icon icon, string text, string tooltip)
        {
            return createStat(GlobalResources.getIcon(icon), text, tooltip);
        }

        private GuiElement createLabel(string text)
        {
            GuiLabel label = new GuiLabel(text, GuiElementSize.Medium, GuiFlags.AutoSize);
            label.setTextColor(GuiSettings.Instance.TextColorTitles);
            return label;
        }

        /// <summary>
        /// Builds one button per mHistory entry, passing its index so onHistory knows where to cut.
        /// With no history it returns a blank spacer one Small icon high instead, so the row still
        /// takes space.
        /// </summary>
        private GuiLayout createHistoryLayout()
        {
            if (mHistory.Count > 0)
            {
                // Uses six columns (MaxHistory + 2), more than the history can hold.
                GuiGridLayout layout = new GuiGridLayout(MaxHistory + 2, GuiFlags.Background);
                layout.setMargin(0);
                // Add history
                for (int n = 0; n < mHistory.Count; n++)
                {
                    HelpTopic helpTopic = mHistory[n];
                    layout.add(createTopicLayout(helpTopic, onHistory, n));
                }
                return layout;
            }
            // Add some blank, for good looks
            GuiGridLayout layout2 = new GuiGridLayout(MaxHistory + 2, GuiFlags.None);
            layout2.setMargin(0);
            layout2.add(new GuiSpacing(1, GuiConstants.getIconSize(GuiElementSize.Small)));
            return layout2;
        }

        /// <summary>
        /// Stacks each of the topic's link groups as an optional name label, a four-wide grid of
        /// link buttons, then a margin-high spacer. Each link button carries the target topic id as
        /// its parameter, which onLink casts back to a string.
        /// </summary>
        private GuiLayout createLinkLayout(HelpTopic helpTopic)
        {
            GuiGridLayout linkLayout = new GuiGridLayout(1, GuiFlags.None);
            linkLayout.setMargin(0);

            int linkGroups = helpTopic.getLinkGroupCount();
            for (int n = 0; n < linkGroups; n++)
            {
                HelpLinkGroup linkGroup = helpTopic.getLinkGroup(n);
                int linkCount = linkGroup.getLinkCount();

                if (linkGroup.getName() != null)
                {
                    GuiLabel labelLinks = new GuiLabel(linkGroup.getName(), GuiElementSize.Medium, GuiFlags.AutoSize);
                    labelLinks.setTextColor(GuiSettings.Instance.TextColor);
                    linkLayout.add(labelLinks);
                }

                GuiGridLayout gridLayout = new GuiGridLayout(4, GuiFlags.None);
                gridLayout.setMargin(0);
                for (int i = 0; i < linkCount; ++i)
                {
                    string helpId = linkGroup.getLink(i);
                    HelpTopic topic = HelpManager.CurrentInstance.findTopic(helpId);
                    if (topic == null)
                    {
                        // A link to an unknown id throws, so a single bad link stops the whole
                        // help page from being built.
                        throw new Exception("Could not find help link: " + helpId);
                    }
                    gridLayout.add(createTopicLayout(topic, onLink, topic.getId()));
                }
                linkLayout.add(gridLayout);

                linkLayout.add(new GuiSpacing(1, GuiConstants.getMargin()));
            }

            return linkLayout;
        }

        /// <summary>
        /// Nine VerySmall icon sizes, written as eight plus one, to match createTopicLayout, which
        /// puts an icon beside a button eight times its own height wide. Multiplied by LinkColumns,
        /// this gives the info box width.
        /// </summary>
        private float getLinkWidth()
        {
            return GuiConstants.getIconSize(GuiElementSize.VerySmall) * 8 + GuiConstants.getIconSize(GuiElementSize.VerySmall);
        }

        /// <summary>
        /// Builds one link or history entry: a VerySmall topic icon tinted with the icon colour,
        /// then a titled button using the help button images. The callback receives parameter when
        /// the button is clicked.
        /// </summary>
        private GuiLayout createTopicLayout(HelpTopic topic, VoidParameterCallback callback, object parameter)
        {
            float half = GuiConstants.getMargin() * 0.25f;
            GuiGridLayout topicLayout = new GuiGridLayout(-1, GuiFlags.None);
            topicLayout.setInnerMargin(0);
            topicLayout.setOuterMargin(half);
            GuiImage iconImage = new GuiImage(topic.getIcon(), GuiElementSize.VerySmall);
            topicLayout.add(new GuiModifier(iconImage, GuiSettings.Instance.IconColor, ColorModifierType.Color));

            GuiButton button = new GuiButton(topic.getTitle(), GuiElementSize.VerySmall, callback, parameter, 0, GuiFlags.SmallTexture);
            button.setWidth(button.getHeight() * 8);
            button.setBackground(GlobalResources.getUiImage(UiImage.HelpButton));
            button.setHoverBackground(GlobalResources.getUiImage(UiImage.HelpButtonHover));
            button.setActiveBackground(GlobalResources.getUiImage(UiImage.HelpButtonActive));
            topicLayout.add(new GuiModifier(button, GuiSettings.Instance.TextColor, ColorModifierType.ContentColor));

            return topicLayout;
        }

        /// <summary>
        /// Follows a link: it looks the target up by id, saves the outgoing mTopic in the history,
        /// and rebuilds mMainLayout for the target, which becomes the new mTopic.
        /// </summary>
        private void onLink(object parameter)
        {
            string helpId = (string)parameter;
            HelpTopic nextTopic = HelpManager.CurrentInstance.findTopic(helpId);

            // When the history is full, index 1 is dropped rather than 0, so the first entry stays
            // (such as the main topic placed there by setTopic) while the oldest visited one goes.
            // For example, leaving D with [Main, A, B, C] gives [Main, B, C, D].
            if (mHistory.Count >= MaxHistory)
            {
                mHistory.RemoveAt(1);
            }
            mHistory.Add(mTopic);

            mMainLayout.clear();
            mMainLayout.add(createLayout(nextTopic));
        }

        /// <summary>
        /// Jumps back to a history entry, where the tag is that entry's index. The entry and
        /// everything after it are removed, so the shown topic is never in its own history. For
        /// example, clicking index 1 of [Main, A, B] shows A and leaves [Main].
        /// </summary>
        private void onHistory(object tag)
        {
            int index = (int)tag;
            HelpTopic nextTopic = mHistory[index];
            mHistory.RemoveRange(index, mHistory.Count - index);

            mMainLayout.clear();
            mMainLayout.add(createLayout(nextTopic));
        }

        /// <summary>
        /// Opens a given topic from outside with a fresh history that holds only the main topic, or
        /// nothing when the requested topic is the main one. Unknown ids throw GameException, and
        /// mMainLayout must already exist.
        /// </summary>
        public void setTopic(string topicId)
        {
            HelpTopic helpTopic = HelpManager.CurrentInstance.findTopic(topicId);
            if (helpTopic == null)
            {
                throw new GameException("Could not find help topic: " + topicId);
            }
            mHistory.Clear();
            HelpTopic mainTopic = HelpManager.CurrentInstance.getMainTopic();
            if (helpTopic != mainTopic)
            {
                mHistory.Add(mainTopic);
            }

            mMainLayout.clear();
            mMainLayout.add(createLayout(helpTopic));
        }

        /// <summary>
        /// Runs the description text through StringReplacer with markup replacement before it is
        /// placed in the label.
        /// </summary>
        private string addMarkup(string text, HelpTopic topic)
        {
            return StringReplacer.replace(text, ReplacementFlags.Markup);
        }
    }
}

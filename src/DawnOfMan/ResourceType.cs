/*
 * Describes a resource type such as food, material, tool or clothing, loaded from a data file with
 * prefab models in the same folder. load runs the base loader, loads the Item model plus optional
 * Crafting, Projectile and Storage variants, and picks a flag-based default decay time. It then
 * deserializes State over that default and parses the string Attributes dictionary into
 * mAttributes, an integer array indexed by ResourceAttribute. Trade value, use count, tool decay,
 * tooltip rows and damage and speed lookups are all computed from that array, either its maximum
 * or a single entry. The model getters fall back to the Item model whenever a variant is missing.
 */
namespace DawnOfMan
{
    using MeldeMex;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    /// <summary>
    /// The entity type refers to static data that is not instance specific.
    /// </summary>
    public class ResourceType : PhysicalEntityType
    {
        public static readonly SubCategory[] FoodSubCategories = new SubCategory[] { SubCategory.Meat, SubCategory.Fish, SubCategory.Vegetables };
        public static readonly SubCategory[] ToolSubCategories = new SubCategory[] { SubCategory.Spear, SubCategory.Knife, SubCategory.Axe, SubCategory.Fishing, SubCategory.Sickle, SubCategory.Pick, SubCategory.Bow, SubCategory.Sword };
        public static readonly SubCategory[] ShowableSubCategories = new SubCategory[] { SubCategory.Meat, SubCategory.Fish, SubCategory.Spear, SubCategory.Knife, SubCategory.Axe, SubCategory.Fishing, SubCategory.Sickle, SubCategory.Pick, SubCategory.Sword };
        /// <summary>
        /// Icon slots shown for the Warmth and Style rows in the attributes tooltip.
        /// </summary>
        private const int MaxUsabilityClothing = 2;
        /// <summary>
        /// Icon slots shown for every other attribute row.
        /// </summary>
        private const int MaxUsability = 4;

        private class State
        {
            public TimeValue DecayTime;
            /// <summary>
            /// Keys are lower-cased ResourceAttribute names and values are integer strings. load
            /// parses them into mAttributes.
            /// </summary>
            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
            public float Range = 1.5f;
            public float MeleeRange = 1.5f;
            public AnimationType AttackMeleeAnimation = AnimationType.Count;
            public AnimationType AttackRangedAnimation = AnimationType.Count;
            public float FuelContent = 0.0f;
            public ProjectileType ProjectileType = ProjectileType.None;
            public Era MinTradeEra;
            public Era MaxTradeEra = Era.IronAge;
            public Color32 PrimalVisionColor = Constants.ColorCyan;
            public string DefaultLimit = "Inf";
            public SubCategory SubCategory = SubCategory.Other;
            public OutfitColorSet OutfitColors = null;
            public SuperEra OutfitEra = SuperEra.Count;
            public Era ForceTraderEra = Era.Count;
        }

        private State mState = new State();

        /// <summary>
        /// One entry per ResourceAttribute, and 0 means the resource lacks that attribute. Entries
        /// are filled only from State.Attributes in load.
        /// </summary>
        public int[] mAttributes = new int[(int)ResourceAttribute.Count];


        public ResourceType()
        {
        }

        public override void load(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            string folder = Path.GetDirectoryName(path);
            base.load(path);
            // Replaces any model array the base loader built, so a resource's models always come
            // from its own Prefab path, indexed by GameObjectType.
            mModels = new GameObject[(int)GameObjectType.Count];
            string modelPath = folder + "/Prefab" + name.lowerCaseToCamelCase();
            // Uses load rather than tryLoad because the Item model is required. A missing Item
            // model aborts loading with an exception.
            GameObject defaultModel = ResourceUtil.load<GameObject>(modelPath);
            if (defaultModel != null)
            {
                mModels[(int)GameObjectType.Item] = defaultModel;
                mModels[(int)GameObjectType.Crafting] = ResourceUtil.tryLoad<GameObject>(modelPath + "Crafting");
                mModels[(int)GameObjectType.Projectile] = ResourceUtil.tryLoad<GameObject>(modelPath + "Projectile");
                mModels[(int)GameObjectType.Storage] = ResourceUtil.tryLoad<GameObject>(modelPath + "Storage");
            }
            else
            {
                throw new Exception("Could not find model: " + modelPath);
            }
            // The default is chosen before deserialization so a DecayTime in the data overrides
            // it. RawEdible is tested before Food, so raw-edible food gets the raw decay time.
            mState.DecayTime = new TimeValue(0, TimeUnit.Seconds);
            if (hasAnyFlag(EntityFlags.RawEdible))
            {
                mState.DecayTime = GameplayConstants.DefaultRawFoodDecayTime;
            }
            else if (hasAnyFlag(EntityFlags.Food))
            {
                mState.DecayTime = GameplayConstants.DefaultFoodDecayTime;
            }
            else if (hasAnyFlag(EntityFlags.Tool))
            {
                mState.DecayTime = new TimeValue(0, TimeUnit.Seconds);
            }
            else
            {
                mState.DecayTime = GameplayConstants.DefaultResourceDecayTime;
            }
            Deserializer.deserializePath(path, mState);
            for (ResourceAttribute attribute = ResourceAttribute.Butchering; attribute < ResourceAttribute.Count; attribute++)
            {
                string attributeValue;
                // Example: the Butchering attribute is looked up under the key butchering.
                // int.Parse throws on a value that is not an integer, and attributes not listed
                // stay 0.
                if (mState.Attributes.TryGetValue(attribute.ToString().ToLower(), out attributeValue))
                {
                    mAttributes[(int)attribute] = int.Parse(attributeValue);
                }
            }
            // Attributes on a resource flagged neither Tool nor Clothing are kept but reported
            // with a visual warning.
            if (mState.Attributes != null && mState.Attributes.Count > 0 && !hasAnyFlag(EntityFlags.Tool | EntityFlags.Clothing))
            {
                ErrorManager.visualWarning("Resource " + getName() + " has attributes, but is not a tool or an item of clothing");
            }
            // A tool whose decay time is still 0 after loading, whether by default or from the
            // data, derives one from quality. Example: max attribute 3 gives 2 + 3 × 2 = 8 game
            // years.
            if (mState.DecayTime.Value == 0 && hasAnyFlag(EntityFlags.Tool))
            {
                mState.DecayTime = new TimeValue(2.0f + getMaxAttribute() * 2.0f, TimeUnit.GameYear);
            }
            mDescription = mDescription.Trim();
        }

        public override int getTradeValue()
        {
            int tradeValue = base.getTradeValue();
            // Only a zero base value is replaced by the computed value, and only for tradeable
            // resources.
            if (tradeValue == 0 && !hasAnyFlag(EntityFlags.Untradeable))
            {
                return calculateValue();
            }
            return tradeValue;
        }

        private int calculateValue()
        {
            int value = 1; // Value 1 indicates a normal resource.
            if (hasAnyFlag(EntityFlags.Tool))
            {
                // Example: a tool whose best attribute is 3 is worth 15. A tool or piece of
                // clothing with no attributes is worth 0, below the plain-resource value of 1.
                value = getMaxAttribute() * 5;
            }
            else if (hasAnyFlag(EntityFlags.Clothing))
            {
                value = getMaxAttribute() * 5;
            }
            return value;
        }

        /// <summary>
        /// Gets the maximum value of all attributes. Useful for determining quality.
        /// </summary>
        /// <returns>The max attribute.</returns>
        public int getMaxAttribute()
        {
            int maxAttributeValue = 0;
            for (int attributeIndex = 0; attributeIndex < mAttributes.Length; attributeIndex++)
            {
                maxAttributeValue = Mathf.Max(maxAttributeValue, mAttributes[attributeIndex]);
            }
            return maxAttributeValue;
        }

        /// <summary>
        /// Gets the primary attribute.
        /// </summary>
        /// <returns>The primary attribute.</returns>
        public ResourceAttribute getPrimaryAttribute()
        {
            int maxAttributeValue = 0;
            ResourceAttribute primaryAttribute = ResourceAttribute.Count;
            for (int attributeIndex = 0; attributeIndex < mAttributes.Length; attributeIndex++)
            {
                // The comparison is strictly greater, so ties keep the earlier attribute. When all
                // attributes are 0, Count is returned.
                if (mAttributes[attributeIndex] > maxAttributeValue)
                {
                    primaryAttribute = (ResourceAttribute)attributeIndex;
                    maxAttributeValue = mAttributes[attributeIndex];
                }
            }
            return primaryAttribute;
        }

        /// <summary>
        /// Determines whether this resource type is better than another.
        /// </summary>
        /// <returns>true if this instance is better than the specified resourceType; otherwise, false.</returns>
        /// <param name="resourceType">Resource type to check.</param>
        public bool isBetterThan(ResourceType resourceType)
        {
            // Types in different sub-categories are never compared, and a type is never better
            // than itself.
            if (resourceType == this || resourceType.getSubCategory() != mState.SubCategory)
            {
                return false;
            }
            ResourceAttribute primaryAttribute = resourceType.getPrimaryAttribute();
            // Passing ResourceAttribute.Count would index past mAttributes, so a type with no
            // non-zero attribute is beaten by any type that has one.
            if (primaryAttribute == ResourceAttribute.Count)
            {
                return getMaxAttribute() > 0;
            }
            // Compares on the other type's primary attribute. This type's own strengths elsewhere
            // do not count.
            return getAttribute(primaryAttribute) > resourceType.getAttribute(primaryAttribute);
        }


        /// <summary>
        /// Gets the attribute.
        /// </summary>
        /// <returns>The attribute.</returns>
        /// <param name="attribute">Attribute.</param>
        public int getAttribute(ResourceAttribute attribute)
        {
            return mAttributes[(int)attribute];
        }

        /// <summary>
        /// Gets the range.
        /// </summary>
        /// <returns>The range.</returns>
        public float getRange(ResourceAttribute attribute)
        {
            // Fishing uses a fixed range of 1.0 whatever the data says. Fighting uses MeleeRange
            // and every other attribute uses Range.
            if (attribute == ResourceAttribute.Fishing)
            {
                return 1.0f;
            }
            else if (attribute == ResourceAttribute.Fighting)
            {
                return mState.MeleeRange;
            }
            else
            {
                return mState.Range;
            }
        }

        /// <summary>
        /// Gets the decay time.
        /// </summary>
        /// <returns>The decay time.</returns>
        public float getDecayTime()
        {
            return mState.DecayTime.Value;

        }

        public TimeValue getDecayTimeValue()
        {
            return mState.DecayTime;
        }

        /// <summary>
        /// Gets the usage decay.
        /// </summary>
        public float getUsageDecay()
        {
            int useCount = getUseCount();
            if (useCount == 0)
            {
                return 0.0f;
            }
            // Example: a tool with max attribute 2 has 30 uses, so each use costs 1/30 of its
            // condition. Non-tools report 0 decay.
            return 1.0f / useCount;
        }

        public int getUseCount()
        {
            if (hasAnyFlag(EntityFlags.Tool))
            {
                // 10 uses plus 10 per level of the best attribute.
                return getMaxAttribute() * 10 + 10;
            }
            return 0;
        }

        /// <summary>
        /// Get a tooltip layout for this resource.
        /// </summary>
        public override GuiLayout getTooltipLayout()
        {
            GuiLayout tooltipLayout = base.getTooltipLayout();
            tooltipLayout.addElements(getAttributesLayout());
            return tooltipLayout;
        }

        /// <summary>
        /// Gets the attributes as a layout.
        /// </summary>
        public GuiGridLayout getAttributesLayout()
        {
            GuiGridLayout attributesLayout = new GuiGridLayout(1);
            attributesLayout.setOuterMargin(GuiConstants.getMargin() * 0.5f);
            for (ResourceAttribute attribute = ResourceAttribute.Butchering; attribute < ResourceAttribute.Count; attribute++)
            {
                int attributeValue = getAttribute(attribute);
                if (attributeValue > 0)
                {
                    // Only Warmth and Style rows are capped at 2 icons. The others get 4.
                    int max = attribute == ResourceAttribute.Warmth || attribute == ResourceAttribute.Style ? MaxUsabilityClothing: MaxUsability;
                    GuiGridLayout layout = new GuiGridLayout(10, GuiFlags.None);
                    layout.setMargin(0);
                    string attributeName = attribute.ToString().camelCaseToLowerCase();
                    GuiLabel nameLabel = new GuiLabel(StringList.get("attribute_" + attributeName), GuiElementSize.Small, GuiFlags.None, float.MaxValue);
                    nameLabel.setTextColor(GuiSettings.Instance.TextColorDark);
                    string attributeDescription = StringList.get("attribute_description_" + attributeName);
                    nameLabel.setTooltip(attributeDescription);
                    layout.add(nameLabel);
                    // One filled icon per attribute point, each carrying the same bonus tooltip
                    // for the full value.
                    for (int i = 0; i < attributeValue; i++)
                    {
                        GuiLabel on = new GuiLabel(GlobalResources.getIcon(Icon.Usability), GuiElementSize.VerySmall);
                        string attributeTooltip = getBonusTooltip(attribute, attributeValue);
                        on.setTooltip(attributeTooltip);
                        GuiModifier onColor = new GuiModifier(on, GuiSettings.Instance.IconColor);
                        layout.add(onColor);
                    }
                    // Pads with blank icons up to the cap. A value at or above the cap gets no
                    // blanks.
                    for (int i = attributeValue; i < max; i++)
                    {
                        layout.add(new GuiImage(GlobalResources.getIcon(Icon.UsabilityBlank), GuiElementSize.VerySmall));
                    }
                    attributesLayout.add(layout);
                }
            }
            return attributesLayout;
        }

        public GameObject getModelCrafting()
        {
            // Each variant getter returns the Item model when that variant failed to load.
            if (mModels[(int)GameObjectType.Crafting] != null)
            {
                return mModels[(int)GameObjectType.Crafting];
            }
            return mModels[(int)GameObjectType.Item];
        }

        public GameObject getModelProjectile()
        {
            if (mModels[(int)GameObjectType.Projectile] != null)
            {
                return mModels[(int)GameObjectType.Projectile];
            }
            return mModels[(int)GameObjectType.Item];
        }

        public GameObject getModelStorage()
        {
            if (mModels[(int)GameObjectType.Storage] != null)
            {
                return mModels[(int)GameObjectType.Storage];
            }
            return mModels[(int)GameObjectType.Item];
        }

        /// <summary>
        /// Gets the attack ranged animation type.
        /// </summary>
        public AnimationType getAttackRangedAnimation()
        {
            return mState.AttackRangedAnimation;
        }

        /// <summary>
        /// Gets the attack melee animation type.
        /// </summary>
        public AnimationType getAttackMeleeAnimation()
        {
            return mState.AttackMeleeAnimation;
        }

        /// <summary>
        /// Gets the fuel content.
        /// </summary>
        public float getFuelContent()
        {
            return mState.FuelContent;
        }

        /// <summary>
        /// Gets the ProjectileType (if this is a ranged weapon).
        /// </summary>
        public ProjectileType getProjectileType()
        {
            return mState.ProjectileType;
        }

        /// <summary>
        /// Gets the minimum trade era.
        /// </summary>
        /// <returns>The trade era.</returns>
        public Era getMinTradeEra()
        {
            return mState.MinTradeEra;
        }

        /// <summary>
        /// Gets the maximum trade era.
        /// </summary>
        /// <returns>The maximum trade era.</returns>
        public Era getMaxTradeEra()
        {
            return mState.MaxTradeEra;
        }

        public bool isValidTradeEra(Era era)
        {
            // Both bounds are inclusive. MinTradeEra starts at the enum's default value unless the
            // data sets it.
            return era >= mState.MinTradeEra && era <= mState.MaxTradeEra;
        }

        /// <summary>
        /// Indicates whether this instance is tradeable.
        /// </summary>
        /// <returns><c>true</c> if this instance is tradeable; otherwise, <c>false</c>.</returns>
        public bool isTradeable()
        {
            return !hasAnyFlag(EntityFlags.Untradeable);
        }

        /// <summary>
        /// Gets the primal vision color.
        /// </summary>
        public Color32 getPrimalVisionColor()
        {
            return mState.PrimalVisionColor;
        }

        /// <summary>
        /// Gets the help group for this resource type.
        /// </summary>
        public override string getHelpGroup()
        {
            // Checks run in order, so a resource flagged both Food and Tool is grouped as food and
            // drink.
            if (hasAnyFlag(EntityFlags.Food | EntityFlags.Drink))
            {
                return "category_food_and_drink";
            }
            if (hasAnyFlag(EntityFlags.Material))
            {
                return "category_material";
            }
            if (hasAnyFlag(EntityFlags.Tool))
            {
                return "category_tool";
            }
            if (hasAnyFlag(EntityFlags.Clothing))
            {
                return "category_clothing";
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the help group icon.
        /// </summary>
        public override Texture2D getHelpGroupIcon()
        {
            if (hasAnyFlag(EntityFlags.Food | EntityFlags.Drink))
            {
                return GlobalResources.getIcon(Icon.HelpCategoryFoodAndDrink);
            }
            if (hasAnyFlag(EntityFlags.Material))
            {
                return GlobalResources.getIcon(Icon.HelpCategoryMaterials);
            }
            if (hasAnyFlag(EntityFlags.Tool))
            {
                return GlobalResources.getIcon(Icon.HelpCategoryTools);
            }
            if (hasAnyFlag(EntityFlags.Clothing))
            {
                return GlobalResources.getIcon(Icon.HelpCategoryClothing);
            }
            return null;
        }

        /// <summary>
        /// Gets the speed factor for a resource attribute.
        /// </summary>
        public float getSpeedFactor(ResourceAttribute attribute)
        {
            // An attribute value of n reads entry n − 1, so value 1 maps to the first speed. The
            // lookup expects a value of at least 1.
            return GameplayConstants.AttributeSpeeds[getAttribute(attribute) - 1];
        }

        public string getDefaultLimit()
        {
            return mState.DefaultLimit;
        }

        public override SelectionMode getSelectionMode()
        {
            return SelectionMode.Simple;
        }

        /// <summary>
        /// Gets the melee damage based on the fighting attribute.
        /// </summary>
        public float getMeleeDamage()
        {
            return GameplayConstants.AttackDamages[getAttribute(ResourceAttribute.Fighting) - 1];
        }

        /// <summary>
        /// Gets the ranged damage based on the hunting attribute.
        /// </summary>
        public float getRangedDamage()
        {
            float damage = GameplayConstants.AttackDamages[getAttribute(ResourceAttribute.Hunting) - 1];
            if (SettlementManager.CurrentInstance.hasAnyGameplayFlag(GameplayFlags.OneShotHunt))
            {
                // The OneShotHunt gameplay flag multiplies ranged damage tenfold. Melee damage is
                // unaffected.
                damage *= 10.0f;
            }
            return damage;
        }

        /// <summary>
        /// Gets the sub category.
        /// </summary>
        public SubCategory getSubCategory()
        {
            return mState.SubCategory;
        }

        /// <summary>
        /// Gets the sub category name.
        /// </summary>
        /// <returns>The sub category name.</returns>
        /// <param name="subCategory">Sub category.</param>
        public static string getSubCategoryName(SubCategory subCategory)
        {
            return StringList.get("sub_category_" + Util.camelCaseToLowerCase(subCategory.ToString()));
        }

        public OutfitColorSet getOutfitColorSet()
        {
            return mState.OutfitColors;
        }

        public SuperEra getOutfitEra()
        {
            return mState.OutfitEra;
        }

        public static string getBonusTooltip(ResourceAttribute attribute, int value)
        {
            switch (attribute)
            {
                case ResourceAttribute.Butchering:
                case ResourceAttribute.Fishing:
                case ResourceAttribute.Woodcutting:
                case ResourceAttribute.Harvesting:
                case ResourceAttribute.Mining:
                    // Gathering attributes report a speed bonus and combat attributes report a
                    // damage bonus, both read at index value − 1.
                    return StringList.get("attribute_bonus_speed", GameplayConstants.AttributeSpeeds[value - 1].ToString());
                case ResourceAttribute.Hunting:
                case ResourceAttribute.Fighting:
                    return StringList.get("attribute_bonus_damage", GameplayConstants.AttackDamages[value - 1].ToString());
                case ResourceAttribute.Warmth:
                    // Each warmth point lowers the covered temperature by 7.5 degrees from 15.
                    // Example: value 2 gives 0 °C.
                    float celsius = 15.0f - (value * 7.5f);
                    float fahrenheight = MathUtil.celsiusToFarenheight(celsius);
                    return StringList.get("attribute_bonus_temperature", celsius + StringList.get("celsius") + "/" + fahrenheight + StringList.get("fahrenheit"));
                case ResourceAttribute.Style:
                    // Style values are read as SuperEra members shifted by one, so value 1 names
                    // the SuperEra whose numeric value is 0.
                    SuperEra superEra = (SuperEra)(value - 1);
                    return StringList.get("attribute_bonus_style", StringList.get("super_era_" + superEra.ToString().camelCaseToLowerCase()));
            }
            return string.Empty;
        }


        /// <summary>
        /// Gets the forced trader era. This is the minimum era a trader will trade with.
        /// </summary>
        /// <returns>The era.</returns>
        public Era getForceTraderEra()
        {
            return mState.ForceTraderEra;
        }

        /// <summary>
        /// Indicates whether this instance is aligned with the floor.
        /// </summary>
        /// <returns><c>true</c> if this instance is aligned to floor; otherwise, <c>false</c>.</returns>
        public override bool isAlignedToFloor()
        {
            return true;
        }
    }
}

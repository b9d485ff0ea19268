/*
 * Holds one stock limit, either for a resource subcategory or for a single entity type, in one of
 * three modes: a fixed amount, a percentage of the resident count, or no limit. The UI side works
 * through indexes into Options: setLimitIndex turns a chosen index into a type and amount, and
 * getValueOptionIndex maps the stored state back to an index. getAmountToLimit turns the stored
 * rule and a current count into remaining headroom. All state lives in the nested SaveState, which
 * serialize and deserialize hand to the serializer.
 */
using MeldeMex;
using System;
using UnityEngine;

namespace DawnOfMan
{
    public class Limit : SelfSerializable
    {
        /// <summary>
        /// Matches the text a resource type's default limit uses for "no limit";
        /// LimitsManager.initState compares against it, and it is not the localized last entry of
        /// Options.
        /// </summary>
        public const string InfinityString = "Inf";
        /// <summary>
        /// Choices for a limit, addressed by index: plain numbers are absolute amounts, entries
        /// ending in % are shares of the resident count, and the last, localized entry means no
        /// limit, so getInfIndex is Options.Length - 1 (20 with these 21 entries).
        /// </summary>
        public static readonly string[] Options =
        {
            "0", "1", "2", "3", "4", "5", "10", "15", "20", "25", "30", "40", "50", "100", "25%", "50%", "75%", "100%", "125%", "150%", StringList.get("inf")
        };

        private SaveState mState = new SaveState();
        public Limit()
        {
        }
        public Limit(SubCategory category, LimitType limitType, int amount = 0)
        {
            mState.SubCategory  = category;
            mState.Type         = limitType;
            mState.Amount       = amount;
        }
        public Limit(EntityType entityType, LimitType limitType, int amount = 0)
        {
            mState.EntityType       = new EntityTypeRef<EntityType>(entityType);
            mState.Type             = limitType;
            mState.Amount           = amount;
        }
        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }
        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
        public void         setLimitIndex(int limit)
        {
            string option = Options[limit];
            // The infinity entry is localized text that cannot be parsed, so it is recognised by
            // index before any parsing; index 14 is "25%" and gives Percentage 25, and index 6
            // gives Amount 10.
            if (limit == getInfIndex())
            {
                mState.Type = LimitType.Infinity;
                mState.Amount = 0;
            }
            else if (option.EndsWith("%"))
            {
                mState.Type     = LimitType.Percentage;
                mState.Amount   = int.Parse(option.Replace("%", string.Empty));
            }
            else
            {
                mState.Type     = LimitType.Amount;
                mState.Amount   = int.Parse(Options[limit]);
            }
        }
        public EntityType   getEntityType()
        {
            return mState.EntityType.Value;
        }
        public SubCategory  getSubCategory()
        {
            return mState.SubCategory;
        }
        public Texture2D    getIcon()
        {
            // A null entity type marks a subcategory limit, so the icon and name come from the
            // category instead.
            if(getEntityType() != null)
            {
                return getEntityType().getIcon();
            }
            return GlobalResources.getCategoryIcon(mState.SubCategory);
        }
        public string       getName()
        {
            if (getEntityType() != null)
            {
                return getEntityType().getName();
            }
            return ResourceType.getSubCategoryName(mState.SubCategory);
        }
        public int          getValueOptionIndex()
        {
            // An amount with no matching entry, such as Amount 7, makes IndexOf return -1, and the
            // Max turns that into index 0.
            switch (mState.Type)
            {
                case LimitType.Infinity:    return getInfIndex();
                case LimitType.Percentage:  return Mathf.Max(0, Array.IndexOf(Options, mState.Amount + "%"));
                default:                    return Mathf.Max(0, Array.IndexOf(Options, mState.Amount.ToString()));
            }
        }
        private int         getInfIndex()
        {
            return Options.Length - 1;
        }
        /// <summary>
        /// Returns how many more may be added given the current count; the result goes negative
        /// once the count is over, and Infinity returns int.MaxValue so callers can treat it as
        /// unbounded.
        /// </summary>
        public int          getAmountToLimit(int amount)
        {
            switch (mState.Type)
            {
                case LimitType.Infinity:    return int.MaxValue;
                // Integer division on the live resident count: 40 residents at 50% allow 20, so
                // with 12 present it returns 8, while 3 residents at 50% allow only 1.
                case LimitType.Percentage:  return TransientSingleton<EntityManager>.CurrentInstance.getResidentCount() * mState.Amount / 100 - amount;
                default:                    return mState.Amount - amount;
            }
        }
        public string       getTooltip()
        {
            if (mState.Type == LimitType.Amount)
            {
                return StringList.get("tooltip_resource_limit_amount", getName(), mState.Amount.ToString());
            }
            else if (mState.Type == LimitType.Percentage)
            {
                return StringList.get("tooltip_resource_limit_percentage", getName(), mState.Amount.ToString());
            }
            // Infinity is the only type left after the two checks above.
            return StringList.get("tooltip_resource_limit_infinity", getName());
        }

        private class SaveState
        {
            /// <summary>
            /// A limit sets either the subcategory or the entity type, and the other keeps its
            /// default here: SubCategory.Count or an empty reference.
            /// </summary>
            public SubCategory                      SubCategory     = SubCategory.Count;
            public EntityTypeRef<EntityType>        EntityType      = new EntityTypeRef<EntityType>();

            public LimitType                        Type            = LimitType.Infinity;
            public int                              Amount          = 0;
        }
    }
}

/*
 * Keeps the game's list of stock limits and answers how many more of a resource, animal, transport
 * or subcategory may still be added. initState builds the default list from the registered entity
 * types, and deserialize replaces it from a save; one of them must run before any lookup. Every
 * lookup walks the list in order and uses the first matching Limit, so list order decides which
 * limit applies when both a subcategory entry and an entity entry fit. The count passed to
 * Limit.getAmountToLimit comes from the EntityManager, and no match means int.MaxValue, that is,
 * unlimited.
 */
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan {
    public class LimitsManager : TransientSingleton<LimitsManager>, SelfSerializable
    {
        private SaveState mState = new SaveState();
        public LimitsManager()
        {

        }
        public          override void                       destroy()
        {
            base.destroy();
        }
        public void                 initState()
        {
            // Rebuilds the list from scratch. Because lookups stop at the first match, these three
            // subcategory entries take precedence over any later entry that would also match a
            // resource in them.
            mState.Limits = new List<Limit>();

            List<EntityType> resources  = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<ResourceType>();
            List<AnimalType> domestic   = TransientSingleton<EntityTypeManager>.CurrentInstance.findTagged<AnimalType>(EntityFlags.Domestic);
            List<TransportType> transports = TransientSingleton<EntityTypeManager>.CurrentInstance.findAllOfType<TransportType>();

            mState.Limits.Add(new Limit(SubCategory.Meat, LimitType.Infinity));
            mState.Limits.Add(new Limit(SubCategory.Fish, LimitType.Amount, 10));
            mState.Limits.Add(new Limit(SubCategory.Vegetables, LimitType.Infinity));

            for (int i = 0; i < resources.Count; i++)
            {
                ResourceType type = (ResourceType)resources[i];

                // Tools, food and very heavy resources are left out. Food in SubCategory.Other is
                // added back whatever its other flags are, and tools get their own percentage
                // entries further down.
                bool valid = !type.hasAnyFlag(EntityFlags.Tool) && ! type.hasAnyFlag(EntityFlags.Food) && ! type.hasAnyFlag(EntityFlags.VeryHeavy);
                if(type.hasAnyFlag(EntityFlags.Food) && type.getSubCategory() == SubCategory.Other)
                {
                    valid = true;
                }

                if(valid)
                {
                    // The default is read by its form: exactly Limit.InfinityString means no
                    // limit, a trailing % gives a percentage ("50%" becomes 50), and anything else
                    // must parse as an integer or int.Parse throws.
                    string defaultLimit = type.getDefaultLimit();
                    if(defaultLimit == Limit.InfinityString)
                    {
                        mState.Limits.Add(new Limit(type, LimitType.Infinity));
                    }
                    else if(defaultLimit.EndsWith("%"))
                    {
                        mState.Limits.Add(new Limit(type, LimitType.Percentage, int.Parse(defaultLimit.Replace("%", string.Empty))));
                    }
                    else
                    {
                        mState.Limits.Add(new Limit(type, LimitType.Amount, int.Parse(defaultLimit)));
                    }
                }
            }

            // Tool subcategories are limited relative to the resident count: 100% allows one spear
            // or knife per resident, and 50% allows one per two residents.
            mState.Limits.Add(new Limit(SubCategory.Spear, LimitType.Percentage, 100));
            mState.Limits.Add(new Limit(SubCategory.Knife, LimitType.Percentage, 100));
            mState.Limits.Add(new Limit(SubCategory.Axe, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Fishing, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Sickle, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Pick, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Bow, LimitType.Percentage, 50));
            mState.Limits.Add(new Limit(SubCategory.Sword, LimitType.Percentage, 50));
            // The sling is limited by its entity type rather than by a subcategory.
            mState.Limits.Add(new Limit(TransientSingleton<EntityTypeConstants>.CurrentInstance.getSlingType(), LimitType.Percentage, 50));

            for (int i = 0; i < transports.Count; i++)
            {
                TransportType type = transports[i];
                // Only buildable transports and non-commensal domestic animals get entries, each
                // with no limit by default.
                if(! type.hasAnyFlag(EntityFlags.Unbuildable))
                {
                    mState.Limits.Add(new Limit(type, LimitType.Infinity));
                }
            }
            for (int i = 0; i < domestic.Count; i++)
            {
                AnimalType animalType = domestic[i];
                if(! animalType.hasAnyFlag(EntityFlags.Commensal))
                {
                    mState.Limits.Add(new Limit(animalType, LimitType.Infinity));
                }
            }
        }
        /// <summary>
        /// Returns the first limit whose subcategory or entity type matches, or null when none
        /// does.
        /// </summary>
        public Limit                findLimit(ResourceType resourceType)
        {
            for (int i = 0; i < mState.Limits.Count; i++)
            {
                Limit limit = mState.Limits[i];
                if (resourceType.getSubCategory() == limit.getSubCategory() || resourceType == limit.getEntityType())
                {
                    return limit;
                }
            }
            return null;
        }
        public Limit                findLimit(TransportType transportType)
        {
            for (int i = 0; i < mState.Limits.Count; i++)
            {
                Limit limit = mState.Limits[i];
                if (transportType == limit.getEntityType())
                {
                    return limit;
                }
            }
            return null;
        }
        public void                 serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }
        public void                 deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
        /// <summary>
        /// Returns the live list, so any change made through it alters the saved state.
        /// </summary>
        public List<Limit>          getLimits()
        {
            return mState.Limits;
        }
        /// <summary>
        /// The overload is chosen by the argument's static type. The first limit matching by entity
        /// type counts only that type, while the first matching by subcategory counts the whole
        /// subcategory; for example, the default Fish limit of 10 with 7 fish of any type returns
        /// 3.
        /// </summary>
        public int                  getAmountToLimit(ResourceType resourceType)
        {
            int count = mState.Limits.Count;
            for (int i = 0; i < count; i++)
            {
                Limit limit = mState.Limits[i];
                if (limit.getEntityType() == resourceType)
                {
                    return limit.getAmountToLimit(TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(resourceType));
                }
                else if(limit.getSubCategory() == resourceType.getSubCategory())
                {
                    return limit.getAmountToLimit(TransientSingleton<EntityManager>.CurrentInstance.getSubCategoryCount(limit.getSubCategory()));
                }
            }
            return int.MaxValue;
        }
        /// <summary>
        /// Animals match only by entity type, and the count is the player team's living beings
        /// rather than entities.
        /// </summary>
        public int                  getAmountToLimit(AnimalType animalType)
        {
            int count = mState.Limits.Count;
            for (int i = 0; i < count; i++)
            {
                Limit limit = mState.Limits[i];
                if (limit.getEntityType() == animalType)
                {
                    return limit.getAmountToLimit(TransientSingleton<EntityManager>.CurrentInstance.getAliveBeingCount(Team.Player, animalType));
                }
            }
            return int.MaxValue;
        }
        public int                  getAmountToLimit(EntityType entityType)
        {
            int count = mState.Limits.Count;
            for (int i = 0; i < count; i++)
            {
                Limit limit = mState.Limits[i];
                if (limit.getEntityType() == entityType)
                {
                    return limit.getAmountToLimit(TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(entityType));
                }
            }
            return int.MaxValue;
        }
        /// <summary>
        /// Matches by subcategory only; with no limit for the subcategory the result is
        /// int.MaxValue.
        /// </summary>
        public int                  getAmountToLimit(SubCategory subCategory)
        {
            int count = mState.Limits.Count;
            for (int i = 0; i < count; i++)
            {
                Limit limit = mState.Limits[i];
                if (limit.getSubCategory() == subCategory)
                {
                    return limit.getAmountToLimit(TransientSingleton<EntityManager>.CurrentInstance.getSubCategoryCount(subCategory));
                }
            }
            return int.MaxValue;
        }

        private class SaveState
        {
            /// <summary>
            /// Null until initState or deserialization fills it; the lookups read it directly.
            /// </summary>
            public List<Limit>                      Limits;
        }
    }
}

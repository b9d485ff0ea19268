/*
 * Keeps rolling histories of a handful of game statistics for charts. tick accumulates game time,
 * and each time 400 units pass it samples every tracked variable into its list, keeping the latest
 * 48 values. The histories live in a State object that is saved and loaded. init creates empty
 * lists when there is no such data or fewer lists than variables. The TrackedVariable subclasses
 * supply each statistic's name, icon and current count from the entity or task managers.
 */
using MeldeMex;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan
{
    public class ChartsManager : TransientSingleton<ChartsManager>, SelfSerializable
    {
        private class State
        {
            public float ChartTime = 0.0f;
            public TrackedData[] TrackedData = null;
        }

        private class TrackedData
        {
            /// <summary>
            /// Values run oldest first; init sets the list before any value is added.
            /// </summary>
            public List<int> Values;

            public TrackedData()
            {
            }

            public void addValue(int value)
            {
                Values.Add(value);
                // Values are trimmed from the front, so adding a 49th value drops the oldest one.
                while (Values.Count > TrackedValues)
                {
                    Values.RemoveAt(0);
                }
            }
        }

        private State mState = new State();

        private const int TrackedValues = 48;
        /// <summary>
        /// Game-time interval between samples.
        /// </summary>
        private const float ChartPeriod = 400.0f;

        /// <summary>
        /// Entry i pairs with TrackedData[i] in the saved state, so reordering or inserting entries
        /// would attach loaded histories to the wrong statistic.
        /// </summary>
        private TrackedVariable[] mTrackedVariables = new TrackedVariable[]
        {
            new TrackedFlagged<Resource>(EntityFlags.Food, StringList.get("tracked_variable_food"), GlobalResources.getIcon(Icon.Food)),
            new TrackedResource("straw"),
            new TrackedPopulation(),
            new TrackedFlagged<Animal>(EntityFlags.Domestic, StringList.get("tracked_variable_domestic_animals"), GlobalResources.getIcon(Icon.DomesticAnimals)),
            new TrackedWorkload()
        };

        public ChartsManager()
        {
        }

        public void init()
        {
            // Existing lists are kept when there are at least as many as variables. If there are
            // fewer, all histories are replaced by empty ones.
            if ((mState.TrackedData == null) || (mTrackedVariables.Length > mState.TrackedData.Length))
            {
                mState.TrackedData = new TrackedData[mTrackedVariables.Length];
                for (int i = 0; i < mTrackedVariables.Length; i++)
                {
                    mState.TrackedData[i] = new TrackedData();
                    mState.TrackedData[i].Values = new List<int>();
                }
            }
        }

        public void tick(float timeStep)
        {
            mState.ChartTime += timeStep;
            // Subtracting the period keeps the remainder, so samples stay on a 400-unit rhythm. A
            // single tick records at most one sample even if it spans several periods.
            if (mState.ChartTime > ChartPeriod)
            {
                mState.ChartTime -= ChartPeriod;
                track();
            }
        }

        private void track()
        {
            for (int i = 0; i < mTrackedVariables.Length; i++)
            {
                // This needs init to have created at least as many TrackedData entries as there
                // are variables.
                mState.TrackedData[i].addValue(mTrackedVariables[i].getValue());
            }
        }

        public int getTrackedVariableCount()
        {
            return mTrackedVariables.Length;
        }

        public TrackedVariable getTrackedVariable(int i)
        {
            return mTrackedVariables[i];
        }

        public List<int> getTrackedVariableValues(int i)
        {
            // This returns the stored list itself, which grows and shifts on each later sample.
            return mState.TrackedData[i].Values;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }
    }

    public abstract class TrackedVariable
    {
        public abstract string getName();
        public abstract Texture2D getIcon();
        public abstract int getValue();

        protected TrackedVariable()
        {
        }

        public virtual bool isColorIcon()
        {
            return false;
        }
    }

    public class TrackedResource : TrackedVariable
    {
        private EntityTypeRef<ResourceType> mResourceType;

        public TrackedResource(string resourceId)
        {
            mResourceType = new EntityTypeRef<ResourceType>(resourceId);
        }

        public override string getName()
        {
            return mResourceType.Value.getName();
        }

        public override Texture2D getIcon()
        {
            return mResourceType.Value.getIcon();
        }

        public override int getValue()
        {
            // Counts entities of the resource type looked up by the id given at construction.
            return TransientSingleton<EntityManager>.CurrentInstance.getEntityCount(mResourceType.Value);
        }

        public override bool isColorIcon()
        {
            return true;
        }
    }

    public class TrackedFlagged<T> : TrackedVariable
        where T : Entity
    {
        private string mName;
        private Texture2D mIcon;
        private EntityFlags mEntityFlags;

        public TrackedFlagged(EntityFlags entityFlags, string name, Texture2D icon)
        {
            mEntityFlags = entityFlags;
            mName = name;
            mIcon = icon;
        }

        public override string getName()
        {
            return mName;
        }

        public override Texture2D getIcon()
        {
            return mIcon;
        }

        public override int getValue()
        {
            // Counts entities of type T carrying the given flags, for example food resources or
            // domestic animals.
            return TransientSingleton<EntityManager>.CurrentInstance.countEntitiesWithFlags<T>(mEntityFlags);
        }
    }

    public class TrackedPopulation : TrackedVariable
    {
        public TrackedPopulation()
        {
        }

        public override string getName()
        {
            return StringList.get("tracked_variable_population");
        }

        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.Humans);
        }

        public override int getValue()
        {
            return TransientSingleton<EntityManager>.CurrentInstance.getResidentCount();
        }
    }

    public class TrackedWorkload : TrackedVariable
    {
        public TrackedWorkload()
        {
        }

        public override string getName()
        {
            return StringList.get("tracked_variable_workload");
        }

        public override Texture2D getIcon()
        {
            return GlobalResources.getIcon(Icon.Tasks);
        }

        public override int getValue()
        {
            // Workload is shown as a percentage, so 0.75 is recorded as 75.
            return Mathf.RoundToInt(100.0f * TransientSingleton<TaskManager>.CurrentInstance.getWorkLoad());
        }
    }
}

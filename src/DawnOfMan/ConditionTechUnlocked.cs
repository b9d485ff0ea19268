/*
 * Checks tech unlocks in EntityManager, either for one tech or for a list of techs, depending on
 * which the data filled in.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class ConditionTechUnlocked : LogicalCondition
    {
        private State mState = new State();

        public ConditionTechUnlocked()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            // A single Tech takes priority: when it is set, the Techs array is not examined.
            if (mState.Tech.Value != null)
            {
                return EntityManager.CurrentInstance.isTechUnlocked(mState.Tech.Value);
            }

            if (mState.Techs != null)
            {
                int length = mState.Techs.Length;
                // Every listed tech must be unlocked. The first locked one returns false, and an
                // empty array returns true.
                for (int i = 0; i < length; i++)
                {
                    if (!EntityManager.CurrentInstance.isTechUnlocked(mState.Techs[i].Value))
                    {
                        return false;
                    }
                }
                return true;
            }
            // Neither Tech nor Techs was given, so the condition never holds.
            return false;
        }

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        private class State
        {
            public EntityTypeRef<TechType> Tech = new EntityTypeRef<TechType>();
            public EntityTypeRef<TechType>[] Techs;
        }
    }
}

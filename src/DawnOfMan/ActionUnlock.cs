/*
 * A scenario action that unlocks technologies without a message and without granting knowledge
 * points. It unlocks either every tech up to a given era or one named tech type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class ActionUnlock : ScenarioAction
    {
        class State
        {
            public EntityTypeRef<TechType> TechType = new EntityTypeRef<TechType>();
            public Era TechEra = Era.Count;
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            // Era.Count marks the era as unset, and a set era takes precedence over TechType. The
            // era comparison relies on the enum order, so every tech at or before TechEra is
            // passed to unlockTech, including techs already unlocked.
            if (mState.TechEra != Era.Count)
            {
                List<EntityType> techs = TransientSingleton<EntityTypeManager>.CurrentInstance.getTypeEntities<TechType>();
                for (int j = 0; j < techs.Count; ++j)
                {
                    TechType tech = (TechType)techs[j];
                    if (tech.getEra() <= mState.TechEra)
                    {
                        TransientSingleton<KnowledgeManager>.CurrentInstance.unlockTech(tech, UnlockTechFlags.NoMessage | UnlockTechFlags.NoKnowledgePoints);
                    }
                }
            }
            else if (mState.TechType.Value != null)
            {
                TransientSingleton<KnowledgeManager>.CurrentInstance.unlockTech(mState.TechType.Value, UnlockTechFlags.NoMessage | UnlockTechFlags.NoKnowledgePoints);
            }
            else
            {
                // With neither field set, the scenario data is invalid and the action throws.
                throw new ScenarioDefinitionError("No tech type in unlock action");
            }
        }
    }
}

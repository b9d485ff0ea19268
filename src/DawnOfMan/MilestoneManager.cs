/*
 * Unlocks scenario milestones one per tick, cycling through all of them. Unlocked ids are saved
 * with the game and also recorded in the player profile. The profile marks the scenario complete
 * once its milestone count for this scenario equals the scenario's count, and the profile is then
 * saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{
    public class MilestoneManager : TransientSingleton<MilestoneManager>, SelfSerializable
    {
        class SaveState
        {
            /// <summary>
            /// Stays null when the scenario has no milestones, which makes tick do nothing.
            /// isMilestoneUnlocked expects it to be set.
            /// </summary>
            public List<string> MilestonesUnlocked;
        }

        private SaveState mSaveState = new SaveState();        
        /// <summary>
        /// Round-robin cursor into the scenario's milestones. It is not in the save state, so a new
        /// instance starts again at zero.
        /// </summary>
        public int mNextMilestoneToEvaluate = 0;

        public void initState()
        {
            int milestoneCount = TransientSingleton<Scenario>.CurrentInstance.getMilestoneCount();
            if (milestoneCount > 0)
            {
                mSaveState.MilestonesUnlocked = new List<string>();
            }
        }

        public void tick()
        {
            if(mSaveState.MilestonesUnlocked != null)
            {
                Milestone milestone = TransientSingleton<Scenario>.CurrentInstance.getMilestone(mNextMilestoneToEvaluate);

                if(!isMilestoneUnlocked(milestone) && milestone.evaluate())
                {
                    onMilestoneUnlocked(milestone, mNextMilestoneToEvaluate);
                }

                // With 4 milestones the cursor runs 0, 1, 2, 3, 0, so each milestone is checked
                // once every 4 ticks.
                mNextMilestoneToEvaluate = (mNextMilestoneToEvaluate + 1) % TransientSingleton<Scenario>.CurrentInstance.getMilestoneCount();
            }
        }
        
        private void onMilestoneUnlocked(Milestone milestone, int i)
        {
            mSaveState.MilestonesUnlocked.Add(milestone.getId());

            Profile profile = Singleton<Profile>.Instance;
            profile.unlockMilestone(TransientSingleton<Scenario>.CurrentInstance.getId(), milestone.getId(), TransientSingleton<GameModeManager>.CurrentInstance.getGameModeType());
            // Completion compares against the profile's count for this scenario, not this game's
            // unlocked list.
            if (TransientSingleton<Scenario>.CurrentInstance.getMilestoneCount() == profile.getMilestoneCount(TransientSingleton<Scenario>.CurrentInstance.getId()))
            {
                profile.completeScenario(TransientSingleton<Scenario>.CurrentInstance.getId(), TransientSingleton<GameModeManager>.CurrentInstance.getGameModeType());
            }

            TransientSingleton<KnowledgeManager>.CurrentInstance.onMilestoneUnlocked(milestone);

            profile.save();
        }

        public bool isMilestoneUnlocked(Milestone milestone)
        {
            return mSaveState.MilestonesUnlocked.Contains(milestone.getId());
        }

        public override void destroy()
        {
            base.destroy();

            mSaveState = null;
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            serializer.serialize(mSaveState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mSaveState, deserializerState);
        }
    }
}

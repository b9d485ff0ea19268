/*
 * Runs a human's mining inside a mine structure. At first init the human is stored into the mine
 * and the tool speed factor is read. The same scaled 30-unit timer as surface mining then drives
 * each cycle: with a tool and an operational mine, one resource is created at the human, reported
 * as acquired, stored and locked in the mine, and recorded. Work ends on the tool's usage result,
 * three produced resources, full mine slots, an exhausted mine, a missing tool or mine, or a
 * pressing need. Ending extracts the human and sets it idle, and an exhausted mine is emptied and
 * destroyed. Produced resources are unlocked on end and before destruction.
 */
using MeldeMex;
using System.Collections.Generic;

namespace DawnOfMan
{
    public class BeingStateMiningUnderground : BeingState
    {
        private class MiningUndergroundSaveState
        {
            public float TimeLeft;
            public EntityRef<Structure> Mine;
            /// <summary>
            /// It has no default, so it stays 0 until onFirstInit; a tick before that makes no
            /// progress.
            /// </summary>
            public float SpeedFactor;
            /// <summary>
            /// Created on the first produced resource; null means nothing has been produced yet.
            /// </summary>
            public List<EntityRef<Resource>> ProducedResources;
        }

        private MiningUndergroundSaveState mMiningSaveState = new MiningUndergroundSaveState();

        public BeingStateMiningUnderground()
        {
            mSaveState.DerivedState = mMiningSaveState;
        }

        public static BeingStateMiningUnderground create(Structure mine)
        {
            BeingStateMiningUnderground state = new BeingStateMiningUnderground();
            state.initState(mine);
            return state;
        }

        private void initState(Structure mine)
        {
            mMiningSaveState.TimeLeft = 30.0f;
            mMiningSaveState.Mine = new EntityRef<Structure>(mine);
        }

        public override void end()
        {
            unlockItems();
        }

        public override void onFirstInit()
        {
            Human human = (Human)mBeing;

            // The human is placed in the mine's slots; cancelMining extracts it again.
            mMiningSaveState.Mine.Value.storeItem(mBeing);
            mMiningSaveState.SpeedFactor = human.getToolSpeedFactor(ResourceAttribute.Mining); ;
        }

        public override void tick(float timeStep)
        {
            Human  human  = (Human)mBeing;
            Structure mine = mMiningSaveState.Mine.Value;
            bool  endWork = false;
            bool  destroy = false;

            mMiningSaveState.TimeLeft -= timeStep * mMiningSaveState.SpeedFactor * human.getEfficiencyRatio();

            if (mMiningSaveState.TimeLeft <= 0.0f)
            {
                mMiningSaveState.TimeLeft = 30.0f;

                Resource tool = mBeing.findTool(ResourceAttribute.Mining, false);

                if (tool != null && mine != null && mine.isOperational() == true)
                {
                    if (mine.getResourcesLeft() > 0)
                    {
                        // The resource is created on the floor first; if storing fails it stays
                        // there unlocked.
                        Resource resource = EntityManager.CurrentInstance.createResourceOnFloor(mMiningSaveState.Mine.Value.getStructureType().getProducedResource().getResourceType(), mBeing.getPosition());
                        KnowledgeManager.CurrentInstance.onResourceAcquired(resource.getResourceType(), resource.getPosition(), 1);

                        if (mine.storeItem(resource) == true)
                        {
                            resource.setLocked(true);
                        }
                        
                        mine.decreaseResourceAmount();
                        // Recorded whether or not it was stored, so it still counts toward the
                        // limit of three.
                        addProducedResource(resource);
                    }
                   
                    // tool and mine are non-null here because of the outer check; onUsage(2) runs
                    // first on every expired cycle.
                    if (tool.onUsage(2) == true || (mMiningSaveState.ProducedResources != null && mMiningSaveState.ProducedResources.Count >= 3) ||
                        mine.anySpaceLeft(SlotType.Resource) == false || mine.getResourcesLeft() <= 0)
                    {
                        endWork = true;

                        if (mine.getResourcesLeft() <= 0)
                        {
                            destroy = true;
                        }
                    }
                }
                else
                {
                    endWork = true;
                }
            }

            // Needs are checked on every tick, not only when the timer runs out, so a need can end
            // work mid-cycle.
            if (human.hasToEat() == true || human.hasToDrink() == true || human.hasToRest() == true || human.hasToShelter() == true)
            {
                endWork = true;
            }

            if (endWork == true)
            {
                // Extraction happens before destroyMine, so the human is out of the mine before
                // its slots are emptied.
                cancelMining(human);
            }

            if (destroy == true)
            {
                // destroy is only set inside the branch that required a non-null mine.
                destroyMine(mine);
            }
        }

        private void addProducedResource(Resource resource)
        {
            if (mMiningSaveState.ProducedResources == null)
            {
                mMiningSaveState.ProducedResources = new List<EntityRef<Resource>>();
            }

            mMiningSaveState.ProducedResources.Add(new EntityRef<Resource>(resource));
        }

        private void destroyMine(Structure mine)
        {
            unlockItems();

            mine.emptySlots();
            EntityManager.CurrentInstance.destroyPhysicalEntity(mine);
            // The destroyed mine object still supplies the name, icon and target for the message.
            MessageLog.CurrentInstance.add(StringList.get("message_mine_exhausted", mine.getName()), mine.getIcon(), null, mine);
        }

        private void unlockItems()
        {
            if (mMiningSaveState.ProducedResources != null)
            {
                for (int i = 0; i < mMiningSaveState.ProducedResources.Count; i++)
                {
                    // Unlocks every recorded resource, including any that were never stored and
                    // locked.
                    mMiningSaveState.ProducedResources[i].Value.setLocked(false);
                }
            }
        }

        private void cancelMining(Human human)
        {
            // The being must be inactive while stored in the mine; an active one throws
            // GameException naming it and its state.
            if (mBeing.isActive() == true)
            {
                throw new GameException("Miner is already active: " + mBeing + ", state: " + mBeing.getStateName());
            }

            mMiningSaveState.Mine.Value.extractItem(mBeing);
            human.setIdle(AnimationType.Count, 0.0f);
        }
    }
}

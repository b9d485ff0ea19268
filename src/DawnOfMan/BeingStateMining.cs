/*
 * Runs a human's surface mining cycle. Each tick burns down a 30-unit timer, scaled by the tool
 * speed factor read at first init and by the human's efficiency ratio. When the timer runs out it
 * is reset, and if a mining tool is found, one unit is taken from the minable and spawned beside
 * the human. The human keeps mining only while the tool's usage result allows it, fewer than three
 * units have been mined, the minable still has some left, there is resource slot space and no need
 * is pressing; otherwise the human is set idle.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class BeingStateMining : BeingState
    {
        private class MiningSaveState
        {
            public MinableRef MinableRef;
            public float TimeLeft;
            public EntityTypeRef<ResourceType> ResourceType;
            public int MinedResources;
            /// <summary>
            /// Defaults to 1, so a tick before onFirstInit runs at unscaled speed.
            /// </summary>
            public float SpeedFactor = 1.0f;
        }

        private MiningSaveState mMiningSaveState = new MiningSaveState();

        public BeingStateMining()
        {
            mSaveState.DerivedState = mMiningSaveState;
        }

        public static BeingStateMining create(MinableRef minableRef, ResourceType resourceType)
        {
            BeingStateMining state = new BeingStateMining();
            state.initState(minableRef, resourceType);
            return state;
        }

        private void initState(MinableRef minableRef, ResourceType resourceType)
        {
            mMiningSaveState.TimeLeft = 30.0f;
            mMiningSaveState.MinableRef = minableRef;
            mMiningSaveState.ResourceType = new EntityTypeRef<ResourceType>(resourceType);
        }

        public override void onInit()
        {
            Human human = (Human)mBeing;

            human.playAnimation(AnimationType.Mining, UnityEngine.WrapMode.Loop, AudioList<AudioListGame>.Instance.Mining);
            // The prop shown is the tool type the being finds for mining.
            human.setActiveProp(mBeing.findToolType(ResourceAttribute.Mining));
        }

        public override void onFirstInit()
        {
            Human human = (Human)mBeing;
            
            mMiningSaveState.SpeedFactor = human.getToolSpeedFactor(ResourceAttribute.Mining);
        }

        public override void tick(float timeStep)
        {
            Human human = (Human) mBeing;

            // Example: timeStep 0.1, speed factor 2 and efficiency 0.5 remove 0.1 per tick, so one
            // unit takes 300 ticks.
            mMiningSaveState.TimeLeft -= timeStep * mMiningSaveState.SpeedFactor * human.getEfficiencyRatio();

            if (mMiningSaveState.TimeLeft <= 0.0f)
            {
                // Reset to a full 30 instead of carrying the overshoot, so a TimeLeft of -0.3
                // becomes 30, not 29.7.
                mMiningSaveState.TimeLeft = 30.0f;

                Minable minable = mMiningSaveState.MinableRef.getMinable();
                Resource tool = mBeing.findTool(ResourceAttribute.Mining, false);

                if (tool != null)
                {
                    if (minable.getAmount() > 0)
                    {
                        UnityEngine.Vector3 positionOffset = Constants.Vector3Zero;
                        ResourceType resourceType = mMiningSaveState.ResourceType.Value;

                        // Very heavy resources get no offset and spawn at the human's position.
                        if (resourceType.hasAnyFlag(EntityFlags.VeryHeavy) == false)
                        {
                            // Integer division spreads the pieces to alternating sides: count 0
                            // gives 1 to the left after the negation below, 1 gives 1 to the
                            // right, 2 gives 2 to the left, 3 gives 2 to the right.
                            positionOffset = mBeing.getRight() * (mMiningSaveState.MinedResources / 2 + 1);

                            if (mMiningSaveState.MinedResources % 2 == 0)
                            {
                                positionOffset = -positionOffset;
                            }
                        }

                        EntityManager.CurrentInstance.generateEntities(new EntityAmounts(resourceType), mBeing.getPosition() + positionOffset, mBeing, GenerationFlags.None);

                        minable.decreaseAmount();
                        mMiningSaveState.MinedResources++;

                        // If the decrease left the minable inactive, it is dropped from the
                        // selection before the GUI refresh.
                        if (minable.isActive() == false)
                        {
                            Selection.CurrentInstance.deselect(mMiningSaveState.MinableRef);
                        }

                        GameGuiManager.CurrentInstance.requestRefresh(mMiningSaveState.MinableRef);
                    }

                    // onUsage(2) is evaluated first, so the tool is charged on every expired
                    // cycle, even when the minable was already empty; a true result ends the work.
                    // MinedResources is read after its increment, so the third unit ends it.
                    if (tool.onUsage(2) == false && mMiningSaveState.MinedResources < 3 &&
                        minable.getAmount() > 0 && human.anySpaceLeft(SlotType.Resource) == true && 
                        human.hasToDrink() == false && human.hasToEat() == false && human.hasToRest() == false && human.hasToShelter() == false)
                    {
                        // continue mining.
                    }
                    else
                    {
                        human.setIdle(AnimationType.Count, 0.0f);
                    }
                }
                else
                {
                    // Without a mining tool the cycle ends at once and nothing is mined.
                    human.setIdle(AnimationType.Count, 0.0f);
                }
            }
        }
    }
}

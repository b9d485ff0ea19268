/*
 * Adds build progress to a Buildable during each building spell of the base class, and finishes
 * the job when increaseBuildProgress returns true.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class BeingStateBuilding : BeingStateBuildableOperation
    {
        public BeingStateBuilding()
        {
        }

        public static BeingStateBuilding create(Buildable buildable)
        {
            BeingStateBuilding beingStateResting = new BeingStateBuilding();

            beingStateResting.initState(buildable);

            return beingStateResting;
        }

        protected override void increaseBuildingOperation(float timeStep)
        {
            Human builderHuman = (Human)mBeing;
            Buildable buildable = getBuildable();

            if (buildable != null && !buildable.isBuilt())
            {
                // Progress per update is efficiency times timeStep over the type's build time. For
                // example, 1 × 0.1 / 60 ≈ 0.00167, so 600 such updates add 1.0.
                float buildRate = builderHuman.getEfficiencyRatio() * timeStep / buildable.getBuildableType().getBuildTime();

                if (buildable.increaseBuildProgress(buildRate))
                {
                    // On completion, the knowledge manager is notified, the builder is set idle
                    // with zero wander time, and its done voice plays.
                    TransientSingleton<KnowledgeManager>.CurrentInstance.onBuildableBuilt(buildable);
                    builderHuman.setWanderTime(0.0f);
                    builderHuman.setIdle(AnimationType.Count);

                    Singleton<SfxPlayer>.Instance.play3D(builderHuman.getDoneVoice(), builderHuman.getPosition());
                }
            }
            else
            {
                builderHuman.setIdle(AnimationType.Count);
            }
        }

        protected override AnimationType getAnimationType()
        {
            // Buildables taller than 2 units use the standard building animation, and lower ones
            // use the low variant.
            return (mBuildableOperationSaveState.Buildable.Value.getHeight() > 2.0f ? AnimationType.Building : AnimationType.BuildingLow);
        }
    }
}

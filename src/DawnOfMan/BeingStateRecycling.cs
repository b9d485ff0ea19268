/*
 * Drives a human dismantling a structure through the buildable-operation base, which calls
 * increaseBuildingOperation each step. Progress advances by efficiency times time over the
 * structure type's build time. When the structure reports that recycling is complete, its nodes
 * are restored, it is destroyed, and the human goes idle. If Upgrade is set, a new buildable of
 * the upgrade type is placed at the same position and rotation with a build task. Recycled
 * resources that the new buildable still needs are then added to it as construction material.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  public class BeingStateRecycling : BeingStateBuildableOperation
  {
    public BeingStateRecycling()
    {
      // Attaches the upgrade flag to the base operation's save state.
      mBuildableOperationSaveState.DerivedState = mRecyclingSaveState;
    }

    public static BeingStateRecycling create(Buildable buildable, bool upgrade = false)
    {
      BeingStateRecycling stateTansition = new BeingStateRecycling();
      stateTansition.initState(buildable, upgrade);
      return stateTansition;
    }

    public void initState(Buildable buildable, bool upgrade)
    {
      initState(buildable);
      mRecyclingSaveState.Upgrade = upgrade;
    }

    protected override void increaseBuildingOperation(float timeStep)
    {
      Human human = (Human)mBeing;
      Structure structure = (Structure)getBuildable();
      // The human stops if the structure is null, already recycled or destroyed, or still has
      // craft recipes queued.
      if (structure != null && !structure.isRecycled() && !structure.isDestroyed() && structure.getCraftRecipeCount() == 0)
      {
        // Slots are emptied only at zero progress, which is before the first increase is applied.
        if (structure.getRecycleProgress() == 0.0f)
        {
          structure.emptySlots();
        }
        // For example, efficiency 1, a 0.5 s step and a 50 s build time give 0.01 per step, so 100
        // such steps add up to 1.0.
        float buildIncrease = human.getEfficiencyRatio() * timeStep / structure.getStructureType().getBuildTime();
        List<Resource> mResourceList = null;
        // The returned resources are written through ref into the list, and the upgrade branch
        // below reads them.
        if (structure.increaseRecycleProgress(buildIncrease, ref mResourceList))
        {
          structure.restoreNodes();
          TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(structure);
          human.setIdle(AnimationType.Count);

          if (mRecyclingSaveState.Upgrade)
          {
            StructureType structureType = (StructureType) structure.getStructureType().getUpgrade();
            // The old variant is wrapped into the upgrade type's range; for example, variant 5
            // with 3 variants gives 2.
            Buildable buildable = TransientSingleton<EntityManager>.CurrentInstance.createBuildable(typeof(Structure), structureType, structure.getPosition(), structure.getRotation(), structure.getVariant() % structureType.getVariantCount(), 0.0f, structureType.getCosts(), WallModel.Count);
            TransientSingleton<TaskManager>.CurrentInstance.createEntityTask<TaskBuild>(buildable);

            // Only resource types the new buildable still lists as pending are added, so any
            // surplus is not fed in.
            for (int i = 0; i < mResourceList.Count; i++)
            {
              if (buildable.isPendingConstructionMaterial(mResourceList[i].getResourceType()))
              {
                buildable.addMaterial(null, mResourceList[i], MaterialPurpose.Construction);
              }
            }
          }
        }
      }
      else
      {
        // If the structure is gone, already recycled or destroyed, or still has queued recipes,
        // the human stops work instead of recycling.
        human.setIdle(AnimationType.Count);
      }
    }

    protected override AnimationType getAnimationType()
    {
      return AnimationType.Building;
    }

    public override bool isFinalizingTask()
    {
      return true;
    }

    private class RecyclingSaveState
    {
      public bool Upgrade;
    }

    private RecyclingSaveState mRecyclingSaveState = new RecyclingSaveState();
  }
}

/*
 * Has a human restore condition on a built structure through the buildable-operation base, adding
 * efficiency times time over the build time each step. The state ends when increaseCondition
 * returns true or once this session has added more than 0.5 in total, and repair materials are
 * then reset. A destroyed or unbuilt structure ends the state at once.
 */
using System;
using System.Linq;

namespace DawnOfMan
{
  public class BeingStateRepairing: BeingStateBuildableOperation
  {
    public BeingStateRepairing()
    {
      mBuildableOperationSaveState.DerivedState = mRepairingSaveState;
    }

    public static BeingStateRepairing create(Structure structure)
    {
      BeingStateRepairing stateTansition = new BeingStateRepairing();
      stateTansition.initState(structure);
      return stateTansition;
    }

    protected override void increaseBuildingOperation(float timeStep)
    {
      Human human = (Human)mBeing;
      Structure structure = (Structure)getBuildable();
      if (!structure.isDestroyed() && structure.isBuilt())
      {
        float buildIncrease = human.getEfficiencyRatio() * timeStep / structure.getStructureType().getBuildTime();
        // The total for this session is kept in the save state and compared with MaxRepairAmount
        // below.
        mRepairingSaveState.RepairAmount += buildIncrease;
        // Abort if repaired enough or repairs by some other causes
        if (structure.increaseCondition(buildIncrease) || mRepairingSaveState.RepairAmount > MaxRepairAmount)
        {
          human.setIdle(AnimationType.Count);
          structure.resetRepairMaterials();
        }
      }
      else
      {
        // A destroyed or unbuilt structure ends the state without resetting repair materials.
        human.setIdle(AnimationType.Count);
      }
    }

    protected override AnimationType getAnimationType()
    {
      return AnimationType.Repairing;
    }

    private class RepairingSaveState
    {
      public float   RepairAmount;
    }

    private const float MaxRepairAmount = 0.5f; // Repairable condition
    private RepairingSaveState mRepairingSaveState = new RepairingSaveState();
  }
}

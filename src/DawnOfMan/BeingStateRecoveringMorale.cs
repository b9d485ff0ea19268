/*
 * Lets a human regain morale at a structure, adding a fixed amount per second of tick time. The
 * state ends when the structure stops operating, when morale.increase returns true, or when the
 * total recovered passes the structure type's restore limit. The structure is kept in a save-state
 * object that the constructor hangs on the base save state. The being is registered as a targeter
 * on first init and unregistered in destroy. On ending, the human gets a morale cooldown for that
 * structure type.
 */
using System;
using System.Linq;
using MeldeMex;

namespace DawnOfMan
{
  public class BeingStateRecoveringMorale: BeingState
  {
    /// <summary>
    /// Per-second rate of 1/360; for example, a 60 s stay adds 60/360, about 0.167.
    /// </summary>
    public const float MoraleIncrease = 1.0f / (6.0f * 60.0f); // 6 minutes

    public BeingStateRecoveringMorale()
    {
      // Attaches this state's fields to the base save state's DerivedState slot.
      mSaveState.DerivedState = mRecoveringMoraleSaveState;
    }

    public static BeingStateRecoveringMorale create(Structure structure)
    {
      BeingStateRecoveringMorale stateTansition = new BeingStateRecoveringMorale();
      stateTansition.initState(structure);
      return stateTansition;
    }

    public void initState(Structure structure)
    {
      mRecoveringMoraleSaveState.Structure = new EntityRef<Structure>(structure);
    }

    public override void onInit()
    {
      mBeing.playAnimation(AnimationType.RecoveringMorale);
      mBeing.setActiveProp(null);
    }

    public override void onFirstInit()
    {
      // Assumes the structure reference still resolves at first init.
      mRecoveringMoraleSaveState.Structure.Value.addTargeter(mBeing);
    }

    public override void destroy()
    {
      Structure structure = mRecoveringMoraleSaveState.Structure.Value;
      // The structure may already be gone by destroy time, so the targeter is removed only when
      // the reference still resolves.
      if (structure != null)
      {
        structure.removeTargeter(mBeing);
      }
      base.destroy();
    }

    public override void tick(float timeStep)
    {
      Human human = (Human)mBeing;
      Stat morale = human.getMorale();
      float moraleIncrease = MoraleIncrease * timeStep;
      // The running total counts the full amount each tick, whether or not the morale stat
      // absorbed it.
      mRecoveringMoraleSaveState.MoraleRecovered += moraleIncrease;

      Structure structure = mRecoveringMoraleSaveState.Structure.Value;
      // Short-circuit order matters: morale is increased only while the structure is operational,
      // and a true result from increase also ends the state.
      if (!structure.isOperational() || morale.increase(moraleIncrease) || mRecoveringMoraleSaveState.MoraleRecovered > structure.getStructureType().getMoraleRestore())
      {
        human.addMoraleCooldown(structure.getStructureType());
        mBeing.setIdle(AnimationType.Count);
      }
    }

    public override bool isRecovering()
    {
      return true;
    }

    public override bool areTasksAllowed()
    {
      return false;
    }

    private class RecoveringMoraleSaveState
    {
      public float            MoraleRecovered;
      public EntityRef<Structure>    Structure;
    }

    private RecoveringMoraleSaveState mRecoveringMoraleSaveState = new RecoveringMoraleSaveState();
  }

}

/*
 * Puts a human inside a rest structure. On first init, the human moves its carried resources into
 * the structure, drops any that remain, and stores itself there, throwing if storage fails. Each
 * tick while the being is not active, rest rises by time over 180. The human is extracted and
 * idled once increase returns true, or when an alert is raised while rest is not low.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  public class BeingStateResting: BeingState
  {
    public BeingStateResting()
    {
      mSaveState.DerivedState = mRestingSaveState;
    }

    public static BeingStateResting create(Structure restStructure) 
    {
      BeingStateResting stateTansition = new BeingStateResting();
      stateTansition.initState(restStructure);
      return stateTansition;
    }

    private void initState(Structure restStructure)
    {
      mRestingSaveState.RestStructure = new EntityRef<Structure>(restStructure);
    }

    public override void onFirstInit()
    {
      mBeing.storeAllResources(mRestingSaveState.RestStructure.Value, SlotType.Resource);
      // Whatever storeAllResources left in resource slots is dropped before the being itself is
      // stored.
      mBeing.dropItems(SlotType.Resource);
      if (!mRestingSaveState.RestStructure.Value.storeItem(mBeing))
      {
        throw new Exception("Could not store resting being: " + mBeing);  
      }
    }

    public override void tick(float timeStep)
    {
      // An active being ends the state at once, without being extracted from the structure.
      if (mBeing.isActive())
      {
        mBeing.setIdle(AnimationType.Count);
      }
      else
      {
        bool changeState = false;
        Human human = (Human)mBeing;
        // This is 180 s per unit of rest; for example, 30 s adds 30/180, about 0.167.
        if (human.getRest().increase(timeStep / (60.0f * 3.0f)))
        {
          changeState = true;
        }
        if(TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == AlertLevel.Alert && !human.getRest().isLow())
        {
          changeState = true;
        }

        if (changeState)
        {
          mRestingSaveState.RestStructure.Value.extractItem(mBeing);
          // Wander time is cleared on leaving, before the human goes idle.
          mBeing.setWanderTime(0.0f);
          mBeing.setIdle(AnimationType.Count);
        }
      }
    }

    public override bool isRecovering()
    {
      return true;
    }

    private class RestingSaveState
    {
      public EntityRef<Structure>    RestStructure;
    }

    private RestingSaveState        mRestingSaveState = new RestingSaveState();
  }
}

/*
 * Shelters a human inside a structure. On first init, the human moves its resources into the
 * structure and stores itself there, throwing on failure. The fire is lit if it is below 15
 * degrees and the structure is a fireplace with fuel. Each tick accumulates time, and after the
 * first 3 s it decides whether to leave. During an alert, shouldExitShelterOnAlert decides;
 * otherwise, hasToExitShelter does. Leaving extracts the being, clears its wander time and idles
 * it.
 */
using System;
using System.Linq;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
  public class BeingStateSheltering : BeingState
  {
    public BeingStateSheltering()
    {
      mSaveState.DerivedState = mShelteringSaveState;
    }

    public static BeingStateSheltering create(Structure restStructure) 
    {
      BeingStateSheltering stateTansition = new BeingStateSheltering();
      stateTansition.initState(restStructure);
      return stateTansition;
    }

    private void initState(Structure restStructure)
    {
      mShelteringSaveState.ShelterStructure = new EntityRef<Structure>(restStructure);
    }

    public override void onInit()
    {
      // This guard matters because tick casts the being to Human.
      if (!(mBeing is Human))
      {
        throw new Exception("Trying to human shelter non-human: " + mBeing.getName());
      }
    }

    public override void onFirstInit()
    {
      Structure shelterStructure = mShelteringSaveState.ShelterStructure.Value;
      mBeing.storeAllResources(shelterStructure, SlotType.Resource);
      if (!mShelteringSaveState.ShelterStructure.Value.storeItem(mBeing))
      {
        throw new Exception("Could not store sheltering being: " + mBeing);  
      }

      if (TransientSingleton<SeasonManager>.CurrentInstance.getTemperature() < 15.0f && shelterStructure.hasAnyFlag(EntityFlags.Fireplace) && shelterStructure.hasAnyFuel())
      {
        shelterStructure.startFire();
      }
    }

    public override void tick(float timeStep)
    {
      mShelteringSaveState.Time += timeStep;
      bool changeState = false;
      // Sets a minimum stay of 3 s before any exit check runs.
      if (mShelteringSaveState.Time > 3.0f)
      {
        Human human = (Human) mBeing;
        if (TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == AlertLevel.Alert)
        {
          if (human.shouldExitShelterOnAlert(mShelteringSaveState.ShelterStructure.Value))
          {
            changeState = true;
          }
        }
        else if (human.hasToExitShelter())
        {
          changeState = true;
        }
      }

      if (changeState)
      {
        mShelteringSaveState.ShelterStructure.Value.extractItem(mBeing);
        mBeing.setWanderTime(0.0f);
        mBeing.setIdle(AnimationType.Count);
      }
    }

    private class ShelteringSaveState
    {
      public EntityRef<Structure>    ShelterStructure;
      public float      Time;
    }

    private ShelteringSaveState        mShelteringSaveState = new ShelteringSaveState();
  }
}

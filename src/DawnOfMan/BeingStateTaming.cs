/*
 * Has a being tame a wild animal over 60 s. Creating the state stores the animal and puts it in
 * its being-tamed state. First init places the animal in front of the tamer, separated by both
 * half-sizes plus 1, facing the tamer, and snaps it to the ground. Once more than 60 s have
 * passed, the animal is morphed into its domesticated variant, spawned, and reported to the
 * knowledge manager as a resident, and the tamer goes idle. Ending the state idles the animal if
 * it is still alive.
 */
using System;
using System.Linq;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  public class BeingStateTaming: BeingState
  {
    public BeingStateTaming()
    {
      mSaveState.DerivedState = mTamingSaveState;
    }

    public static BeingStateTaming create(Animal animal)
    {
      BeingStateTaming stateTansition = new BeingStateTaming();
      stateTansition.initState(animal);
      return stateTansition;
    }

    public void initState(Animal animal)
    {
      mTamingSaveState.TamedAnimal = new EntityRef<Animal>(animal);
      animal.setState(BeingStateBeingTamed.create());
    }

    public override void end()
    {
      base.end();

      Animal animal = mTamingSaveState.TamedAnimal.Value;
      if (animal != null && animal.isAlive())
      {
        animal.setIdle(AnimationType.Count);
      }
    }

    public override void onInit()
    {
      mBeing.setActiveProp(null);
      mBeing.playAnimation(AnimationType.Taming);
    }

    public override void onFirstInit()
    {
      Animal animal = mTamingSaveState.TamedAnimal.Value;
      // For example, half-sizes of 0.5 and 1.0 put the animal 2.5 ahead of the tamer.
      animal.setTransform(mBeing.getPosition() + mBeing.getDirection() * (mBeing.getMaxHalfSize() + animal.getMaxHalfSize() + 1.0f), -mBeing.getDirection());
      animal.snapToFloor();
    }

    public override void tick(float timeStep)
    {
      mTamingSaveState.Time += timeStep;

      Animal targetAnimal = mTamingSaveState.TamedAnimal.Value;
      if (targetAnimal != null)
      {
        // Completion fires on the first tick after 60 s of accumulated time.
        if (mTamingSaveState.Time > 60.0f)
        {
          Animal domesticated = (Animal) TransientSingleton<EntityManager>.CurrentInstance.morphBeing(targetAnimal, targetAnimal.getAnimalType().getDomesticatedVariant());
          domesticated.onSpawn();
          mBeing.setIdle(AnimationType.Count);

          TransientSingleton<KnowledgeManager>.CurrentInstance.onNewResidentAnimal(domesticated);
        }
      }
      else
      {
        // If the animal reference no longer resolves, the tamer stops.
        mBeing.setIdle(AnimationType.Count);
      }
    }

    public override PhysicalEntity getTargetEntity()
    {
      return mTamingSaveState.TamedAnimal.Value;
    }

    private class TamingSaveState
    {
      public float      Time;
      public EntityRef<Animal>    TamedAnimal;
    }
    private TamingSaveState        mTamingSaveState = new TamingSaveState();
  }
}

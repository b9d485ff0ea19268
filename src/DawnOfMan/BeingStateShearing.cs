/*
 * Has a being shear an animal. Creating the state switches the animal into its being-sheared
 * state, and first init places the animal one unit ahead of the shearer, facing back toward it.
 * Each tick adds time while the animal lives; after 50 s, the animal produces for the shearer, a
 * butchering tool the shearer carries is worn by one use, and the shearer goes idle. Ending the
 * state returns a still living, active animal to idle.
 */
using System;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
  public class BeingStateShearing : BeingState
  {
    public BeingStateShearing()
    {
      mSaveState.DerivedState = mShrearingSaveState;
    }

    public static BeingStateShearing create(Animal animal)
    {
      BeingStateShearing stateTansition = new BeingStateShearing();
      stateTansition.initState(animal);
      return stateTansition;
    }

    public void initState(Animal animal)
    {
      // The animal is switched to its sheared state as soon as this state is created, before this
      // state runs.
      animal.setState(BeingStateBeingSheared.create());
      mShrearingSaveState.ShearedAnimal = new EntityRef<Animal>(animal);
    }

    public override void onInit()
    {
      mBeing.playAnimation(AnimationType.Shearing);
    }

    public override void onFirstInit()
    {
      Animal animal = mShrearingSaveState.ShearedAnimal.Value;
      // The animal faces the opposite way from the shearer, so the two face each other.
      animal.setTransform(mBeing.getPosition() + mBeing.getDirection() * 1.0f, -mBeing.getDirection());
    }

    public override void end()
    {
      base.end();

      Animal animal = mShrearingSaveState.ShearedAnimal.Value;
      // The animal is idled only if it is still alive and active, so a dead or inactive animal
      // keeps its current state.
      if (animal != null && animal.isAlive() && animal.isActive())
      {
        animal.setIdle(AnimationType.Count);
      }
    }

    public override void tick(float timeStep)
    {
      base.update(timeStep);
      Animal animal = mShrearingSaveState.ShearedAnimal.Value;
      if (animal != null && animal.isAlive())
      {
        mShrearingSaveState.Time += timeStep;
        // The time counter lives in the save state; completion fires on the first tick after it
        // exceeds 50 s.
        if (mShrearingSaveState.Time > 50.0f)
        {
          animal.produce(mBeing);
          Resource knife = mBeing.findTool(ResourceAttribute.Butchering);
          if (knife != null)
          {
            knife.onUsage(1);
          }
          mBeing.setIdle(AnimationType.Count);
        }
      }
      else
      {
        // A missing or dead animal stops the shearer immediately.
        mBeing.setIdle(AnimationType.Count);
      }
    }

    public override PhysicalEntity getTargetEntity()
    {
      return mShrearingSaveState.ShearedAnimal.Value;
    }
        
    private class ShrearingSaveState
    {
      public float     Time;
      public EntityRef<Animal>    ShearedAnimal;
    }

    private ShrearingSaveState        mShrearingSaveState = new ShrearingSaveState();
  }
}

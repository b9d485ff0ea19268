/*
 * Runs a being milking an animal. Creating the state puts the animal into a being-milked state and
 * keeps a reference to it, and the first init moves the being onto the animal's human anchor. Each
 * tick adds the elapsed time while the animal is alive and the human needs neither drink nor
 * shelter; once the total passes 50 the animal produces for the being and the being is set idle.
 * Ending the state sets a living, active animal idle again.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class BeingStateMilking : BeingState
    {
        private class MilkingSaveState
        {
            public float Time;
            public EntityRef<Animal> MilkedAnimal;
        }

        private MilkingSaveState mMilkingSaveState = new MilkingSaveState();

        public BeingStateMilking()
        {
            // Attaches the nested record as the base save state's derived part, so these fields
            // live alongside the base data.
            mSaveState.DerivedState = mMilkingSaveState;
        }

        public static BeingStateMilking create(Animal animal)
        {
            BeingStateMilking state = new BeingStateMilking();
            state.initState(animal);
            return state;
        }

        public void initState(Animal animal)
        {
            // The animal's own state is switched before the reference is stored.
            animal.setState(BeingStateBeingMilked.create());
            mMilkingSaveState.MilkedAnimal = new EntityRef<Animal>(animal);
        }

        public override void onInit()
        {
            mBeing.playAnimation(AnimationType.Milking, WrapMode.Loop, null);
        }

        public override void onFirstInit()
        {
            Animal animal = mMilkingSaveState.MilkedAnimal.Value;
            GameObject anchor = animal.getHumanAnchor();

            // With no anchor the being stays where it is.
            if (anchor != null)
            {
                mBeing.setTransform(anchor.transform.position, anchor.transform.forward);
            }
        }

        public override void end()
        {
            base.end();

            Animal animal = mMilkingSaveState.MilkedAnimal.Value;

            if (animal != null && animal.isAlive() && animal.isActive() == true)
            {
                animal.setIdle(AnimationType.Count, 0.0f);
            }
        }

        public override void tick(float timeStep)
        {
            base.update(timeStep);

            Animal animal = mMilkingSaveState.MilkedAnimal.Value;

            if (animal != null && animal.isAlive() == true && canPerform() == true)
            {
                mMilkingSaveState.Time += timeStep;

                // The check is strictly greater than 50, and Time is not reset in this class: with
                // timeStep 0.5 it is passed on the 101st counted tick.
                if (mMilkingSaveState.Time > 50.0f)
                {
                    animal.produce(mBeing);
                    mBeing.setIdle(AnimationType.Count, 0.0f);
                }
            }
            else
            {
                mBeing.setIdle(AnimationType.Count, 0.0f);
            }
        }

        public bool canPerform()
        {
            // The cast requires mBeing to be a Human; any other being throws InvalidCastException.
            Human human = (Human)mBeing;

            return human.hasToDrink() == false && human.hasToShelter() == false;
        }

        public override PhysicalEntity getTargetEntity()
        {
            return mMilkingSaveState.MilkedAnimal.Value;
        }
    }
}

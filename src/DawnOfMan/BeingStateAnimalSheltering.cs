/*
 * Keeps an animal stored inside a shelter structure while it recovers. The first init moves the
 * animal's resources and then the animal itself into the structure. Each tick lets the animal
 * consume food and drink items stored there. The animal is set idle either when there is no alert
 * and it wants to leave, which also extracts it from the structure, or when the structure no
 * longer exists.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class BeingStateAnimalSheltering : BeingState
    {
        public BeingStateAnimalSheltering()
        {
            mSaveState.DerivedState = mRestingSaveState;
        }

        public static BeingStateAnimalSheltering create(Structure restStructure)
        {
            BeingStateAnimalSheltering beingStateResting = new BeingStateAnimalSheltering();

            beingStateResting.initState(restStructure);

            return beingStateResting;
        }

        private void initState(Structure shelterStructure)
        {
            mRestingSaveState.ShelterStructure = new EntityRef<Structure>(shelterStructure);
        }

        public override void onInit()
        {
            if (!(mBeing is Animal))
            {
                throw new System.Exception("Trying to animal shelter non-animal: " + mBeing.getName());
            }

            // BeingStored is part of the save state, so a repeated onInit, such as after loading,
            // does not store the animal a second time.
            if (!mRestingSaveState.BeingStored)
            {
                Structure Structure = mRestingSaveState.ShelterStructure.Value;

                // Resources go in first, into resource slots. The animal is then stored with
                // SlotType.Count, and failure to store it throws an exception.
                mBeing.storeAllResources(Structure, SlotType.Resource);

                if (!mRestingSaveState.ShelterStructure.Value.storeItem(mBeing, SlotType.Count))
                {
                    throw new System.Exception("Could not store sheltering being: " + mBeing);
                }

                mRestingSaveState.BeingStored = true;
            }
        }

        public override bool isRecovering()
        {
            return true;
        }

        public override void tick(float timeStep)
        {
            if (canShelter())
            {
                Structure shelterStructure = mRestingSaveState.ShelterStructure.Value;

                Animal animal = (Animal)mBeing;

                // Each tick consumes at most one food item and at most one drink item, and food is
                // taken only by animals whose type can eat plants.
                if (hasToEat(animal) && animal.getAnimalType().canEatPlants())
                {
                    Resource foodItem = shelterStructure.findItem(EntityFlags.HerbivoreEdible) as Resource;
                    if (foodItem != null)
                    {
                        TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(foodItem);

                        // One food item raises nutrition by 0.5, and one drink item in the branch
                        // below raises hydration by 0.75.
                        animal.getNutrition().increase(0.5f);
                    }
                }

                if (hasToDrink(animal))
                {
                    Resource drinkItem = shelterStructure.findItem(EntityFlags.Drink) as Resource;
                    if (drinkItem != null)
                    {
                        TransientSingleton<EntityManager>.CurrentInstance.destroyPhysicalEntity(drinkItem);

                        animal.getHydration().increase(0.75f);
                    }
                }

                // The animal never leaves while any alert level other than NoAlert is active. On
                // exit, its wander time is reset and it is set idle with zero delay.
                if (TransientSingleton<SettlementManager>.CurrentInstance.getAlertLevel() == AlertLevel.NoAlert)
                {
                    if (animal.hasToExitShelter())
                    {
                        shelterStructure.extractItem(mBeing);

                        animal.setWanderTime(0.0f);

                        animal.setIdle(AnimationType.Count, 0.0f);
                    }
                }
            }
            else
            {
                mBeing.setIdle(AnimationType.Count, 0.0f);
            }
        }

        private bool hasToDrink(Animal animal)
        {
            Structure shelterStructure = mRestingSaveState.ShelterStructure.Value;
            if (shelterStructure != null)
            {
                // The animal drinks when hydration is critical regardless of stock, or when
                // hydration is merely low and the structure holds at least one water-type item.
                // hasToEat applies the same rule to nutrition and straw.
                return animal.getHydration().isCritical() || (animal.getHydration().isLow() && shelterStructure.countOfType(TransientSingleton<EntityTypeConstants>.CurrentInstance.getWaterType()) > 0);
            }

            return false;
        }

        private bool hasToEat(Animal animal)
        {
            Structure shelterStructure = mRestingSaveState.ShelterStructure.Value;
            if (shelterStructure != null)
            {
                return animal.getNutrition().isCritical() || (animal.getNutrition().isLow() && shelterStructure.countOfType(TransientSingleton<EntityTypeConstants>.CurrentInstance.getStrawType()) > 0);
            }

            return false;
        }

        private bool canShelter()
        {
            return mRestingSaveState.ShelterStructure.Value != null;
        }

        private ShelteringSaveState mRestingSaveState = new ShelteringSaveState();

        private class ShelteringSaveState
        {
            public EntityRef<Structure> ShelterStructure;
            public bool BeingStored;
        }
    }
}

/*
 * Schedules random outbreaks of animal and crop disease for the player. tick counts down to the
 * next outbreak and picks animal or crop disease at random, each with equal chance. Animal disease
 * infects each player animal of one random domestic type with IndividualDiseaseChance. Crop
 * disease marks one cultivable harvest tree prototype as diseased for a fixed time. Other code
 * reads that mark through getDiseasedCropIndex. initState must run for a new game to set the first
 * countdown. A loaded game gets it from deserialize instead.
 */
namespace DawnOfMan
{
  using MeldeMex;
  using System.Collections.Generic;
  using UnityEngine;

  public class DiseaseManager : TransientSingleton<DiseaseManager>, SelfSerializable
  {
    private State mState = new State();

    private class State
    {
      public float NextDiseaseTime;
      public float DiseasedCropTime;
      /// <summary>
      /// Tree prototype index of the diseased crop, or -1 when no crop is diseased.
      /// </summary>
      public int DiseasedCrop = -1;

      /// <summary>
      /// Default spacing between outbreaks; setDiseaseParameters can override it, and a value of 0
      /// or less stops all disease ticking.
      /// </summary>
      public float DiseasePeriod = 7200;
      public float DiseaseVariance = 2400;

      public float IndividualDiseaseChance = 0.5f;
    }

    public DiseaseManager()
    {
    }

    public void initState()
    {
      mState.NextDiseaseTime = generateRandomDiseaseTime();
    }

    public void init()
    {
    }

    public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
      deserializer.deserialize(mState, deserializerState);
    }

    public void serialize(Serializer serializer, SerializerState serializerState)
    {
      serializer.serialize(mState, serializerState);
    }

    public void tick(float timeStep)
    {
      if (mState.DiseasePeriod > 0)
      {
        mState.NextDiseaseTime -= timeStep;
        // A running crop disease blocks new outbreaks, but the countdown still runs, so an overdue
        // outbreak fires on the first tick after the crop recovers.
        if (mState.DiseasedCrop == -1 && mState.NextDiseaseTime < 0)
        {
          triggerDisease();
          mState.NextDiseaseTime = generateRandomDiseaseTime();
        }

        // Animal disease sets no state here, so only crop disease has a duration to count down.
        if( mState.DiseasedCrop != -1 )
        {
          mState.DiseasedCropTime -= timeStep;
          if ( mState.DiseasedCropTime < 0 )
          {
            mState.DiseasedCrop = -1;
          }
        }
      }
    }

    private void triggerDisease()
    {
      if( Singleton<RandomGenerator>.Instance.randomBool() )
      {
        triggerAnimalDisease();
      }
      else
      {
        triggerCropDisease();
      }
    }

    private void triggerAnimalDisease()
    {
      var types = TransientSingleton<EntityTypeManager>.CurrentInstance.findTagged<AnimalType>(EntityFlags.Domestic);
      // The upper bound types.Count is passed as an exclusive index limit, so an index within the
      // list is picked.
      var animalType = types[Singleton<RandomGenerator>.Instance.range(0, types.Count)];

      triggerAnimalDisease(animalType);
    }

    public void triggerAnimalDisease(AnimalType animalType)
    {
      var animals = TransientSingleton<EntityManager>.CurrentInstance.getTeamEntities(Team.Player).getTypeEntities(animalType);

      var random = Singleton<RandomGenerator>.Instance;
      // A null result means the player owns no animals of this type, and nothing happens.
      if (animals != null)
      {
        for (int n = 0; n < animals.Count; n++)
        {
          if (random.randomBool(mState.IndividualDiseaseChance))
          {
            // The cast relies on every entity returned for an AnimalType being an Animal.
            var animal = (Animal)animals[n];
            animal.setCondition(Condition.Disease);
          }
        }
      }
    }

    private void triggerCropDisease()
    {
      var terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;

      var treeIndexes = new List<int>();
      for (int n = 0, cnt = terrainManager.getTreePrototypeCount(); n < cnt; n++)
      {
        var prototype = terrainManager.getTreePrototype(n);
        // Only prototypes that are harvested and can be cultivated qualify as crops.
        if (prototype.GameplayParameters.ProductionMode == ProductionMode.Harvesting && prototype.CultivationParameters.CanBeCultivated)
        {
          treeIndexes.Add(n);
        }
      }

      // An empty list throws here.
      triggerCropDisease(treeIndexes[Singleton<RandomGenerator>.Instance.range(0, treeIndexes.Count)]);
    }

    public void triggerCropDisease(int treeIndex)
    {
      mState.DiseasedCrop = treeIndex;
      // Overwrites any running crop disease and gives the new crop the full 4800 time units.
      mState.DiseasedCropTime = 4800;
    }

    private float generateRandomDiseaseTime()
    {
      // With the defaults 7200 and 2400, the next outbreak comes between 4800 and 9600 time units
      // later.
      return Singleton<RandomGenerator>.Instance.range(mState.DiseasePeriod - mState.DiseaseVariance, mState.DiseasePeriod + mState.DiseaseVariance);
    }

    public int getDiseasedCropIndex()
    {
      return mState.DiseasedCrop;
    }

    public void setDiseaseParameters(float period, float variance, float individualDiseaseChance)
    {
      // Changing the period here does not reschedule the current countdown; the new range applies
      // from the next outbreak.
      mState.DiseasePeriod = period;
      mState.DiseaseVariance = variance;
      mState.IndividualDiseaseChance = individualDiseaseChance;
    }

    public float getIndividualDiseaseChance()
    {
      return mState.IndividualDiseaseChance;
    }
  }
}

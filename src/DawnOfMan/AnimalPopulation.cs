/*
 * Holds an animal type's population bounds plus per-era multipliers, where getEraFactor reads the
 * multiplier at the era's integer value.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class AnimalPopulation
    {
        public EntityTypeRef<AnimalType> AnimalType;
        public int Min;
        public int Max;
        public float[] EraFactors;

        public AnimalPopulation()
        {
        }

        public AnimalPopulation(AnimalType animalType, int min, int max, float[] eraFactors)
        {
            AnimalType = new EntityTypeRef<AnimalType>(animalType);
            Min = min;
            Max = max;
            EraFactors = eraFactors;
        }

        public float getEraFactor(Era era)
        {
            // A null array or one too short for this era falls back to a neutral factor of 1.
            if (EraFactors != null && EraFactors.Length > (int)era)
            {
                return EraFactors[(int)era];
            }
            return 1.0f;
        }
    }
}

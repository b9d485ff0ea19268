using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that sets the wild population range of one animal type, with an optional
    /// factor per era.
    /// </summary>
    public class ActionSetAnimalPopulation : ScenarioAction
    {
        private AnimalPopulation mState = new AnimalPopulation();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<FaunaManager>.CurrentInstance.setAnimalPopulation(mState.AnimalType.Value, mState.Min, mState.Max, mState.EraFactors);
        }
    }
}

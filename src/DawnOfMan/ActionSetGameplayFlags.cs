using MeldeMex;

namespace DawnOfMan
{
    /// <summary>
    /// Scenario action that replaces the settlement's gameplay flags, and sets the animal type
    /// that AnimalControl lets the player command.
    /// </summary>
    public class ActionSetGameplayFlags : ScenarioAction
    {
        class State
        {
            public GameplayFlags Flags = GameplayFlags.None;
            public EntityTypeRef<AnimalType> ControllableAnimal = new EntityTypeRef<AnimalType>();
        }

        private State mState = new State();

        public override void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
        }

        public override void run(Scenario scenario)
        {
            TransientSingleton<SettlementManager>.CurrentInstance.setGameplayFlags(mState.Flags, mState.ControllableAnimal.Value);
        }
    }
}
